/*
 * Lists four attribute value kinds, implicitly numbered 0 through 3.
 */
namespace Epic.OnlineServices
{
	public enum AttributeType
	{
		Boolean,
		Int64,
		Double,
		String
	}
}
