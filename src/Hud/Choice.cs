/*
 * Lists three choices numbered 0 to 2; a default value is First.
 */
namespace Hud
{
	internal enum Choice
	{
		First,
		Second,
		Third
	}
}
