// Stand-in for UVAnimation (SpriteManager 2): the animation a sprite is playing and the frame it
// shows. Without art an animation ends at once, so it only keeps its name and current frame.
public class UVAnimation
{
	public string name;
	public int index;
	int m_curFrame;

	public UVAnimation(string name, int index)
	{
		this.name = name;
		this.index = index;
	}

	public int GetCurPosition()
	{
		return m_curFrame;
	}

	internal void SetCurrentFrame(int f)
	{
		m_curFrame = f;
	}
}
