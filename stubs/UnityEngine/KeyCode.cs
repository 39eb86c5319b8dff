// Stand-in for Unity's KeyCode (UnityEngine): Unity's values for the keys the game reads; on Android
// the back key is Escape and the menu key is Menu.
namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27,
		Menu = 319
	}
}
