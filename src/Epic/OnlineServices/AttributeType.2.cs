/*
 * Lists four attribute value types: Boolean at 0, Int64 at 1, Double at 2 and String at 3.
 */
using Epic.OnlineServices;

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
