/*
 * Lists elements with None at 0 and Fire through Nature at 1 to 12.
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
