/*
 * Defines a Cdecl reallocator signature that takes an existing pointer plus UIntPtr size and
 * alignment and returns an IntPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Platform
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate IntPtr ReallocateMemoryFunc(IntPtr pointer, UIntPtr sizeInBytes, UIntPtr alignment);
}
