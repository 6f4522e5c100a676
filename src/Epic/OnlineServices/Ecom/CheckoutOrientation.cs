/*
 * Holds the orientation choice as a 32-bit int; implicit numbering gives Default 0, Portrait 1 and
 * Landscape 2.
 */
namespace Epic.OnlineServices.Ecom
{
	public enum CheckoutOrientation : int
	{
		Default = 0,
		Portrait,
		Landscape
	}
}
