/*
 * Caller-side options holding only a session name, which EndSessionOptionsInternal.Set converts
 * for native use.
 */
namespace Epic.OnlineServices.Sessions
{
	public struct EndSessionOptions
	{
		public global::Epic.OnlineServices.Utf8String SessionName { get; set; }
	}
}
