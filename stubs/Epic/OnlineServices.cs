// Stand-in for the online sign-in and session service's native library and the core types of its
// C# wrapper, none of which is in the tree. It carries only what the game's session code calls;
// the service itself is never reached: the platform cannot be created here.
using System.Text;

namespace Epic.OnlineServices
{
    public enum Result
    {
        Success = 0,
        NotConfigured = 14
    }

    public interface ICallbackInfo
    {
        object GetClientData();

        Result? GetResultCode();
    }

    internal interface ISettable<T> where T : struct
    {
        void Set(ref T other);
    }

    /// <summary>A UTF-8 string as the service's calls take and give it.</summary>
    public sealed class Utf8String
    {
        public Utf8String(string text)
        {
            Bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        public byte[] Bytes { get; }

        public int Length => Bytes.Length;

        public static implicit operator Utf8String(string text) => text == null ? null : new Utf8String(text);

        public static explicit operator string(Utf8String text) => text == null ? null : Encoding.UTF8.GetString(text.Bytes);
    }

    /// <summary>A handle to an object that lives in the service's library.</summary>
    public abstract class Handle
    {
    }

    public sealed class ProductUserId : Handle
    {
        private readonly string id;

        public ProductUserId(string id)
        {
            this.id = id;
        }

        public bool IsValid() => !string.IsNullOrEmpty(id);

        public Result ToString(out Utf8String outBuffer)
        {
            outBuffer = id;
            return Result.Success;
        }
    }

    /// <summary>Marshals managed values to the native library; there is none here, so nothing is kept.</summary>
    internal static class Helper
    {
        internal static void Set<T>(T from, ref IntPtr to)
        {
            to = IntPtr.Zero;
        }

        internal static void Dispose(ref IntPtr value)
        {
            value = IntPtr.Zero;
        }
    }
}

namespace Epic.OnlineServices.Platform
{
    public struct Options
    {
        public Utf8String ProductId { get; set; }
    }

    public sealed class PlatformInterface : Handle
    {
        /// <summary>The service's library is not here: no platform can be created, as when it is unavailable.</summary>
        public static PlatformInterface Create(ref Options options) => null;

        public Sessions.SessionsInterface GetSessionsInterface() => null;

        public void Tick()
        {
        }
    }
}
