/*
 * Holds the item kind as a 32-bit int: Durable is 0, then Consumable 1 and Other 2.
 */
namespace Epic.OnlineServices.Ecom
{
	public enum EcomItemType : int
	{
		Durable = 0,
		Consumable,
		Other
	}
}
