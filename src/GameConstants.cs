/// <summary>
/// Tuning values shared by the game's classes.
/// </summary>
public static class GameConstants
{
	public const float NEW_PRODUCT_EFFECT_THRESHOLD = 0.05f;	// 5 percent
}
