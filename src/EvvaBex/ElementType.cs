/*
 * Element kinds; None is 0, so a default ElementType value is None.
 */
namespace EvvaBex
{
	public enum ElementType
	{
		None,
		Fire,
		Ice,
		Poison,
		Lightning,
		Radiation,
		Energy,
		Ethereal,
		Spirit,
		Earth,
		Blood,
		Holy,
		Nature
	}
}
