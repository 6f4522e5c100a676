/*
 * Lists three options numbered 0 to 2; a default value is Left.
 */
namespace Hud
{
	public enum Option
	{
		Left,
		Middle,
		Right
	}
}
