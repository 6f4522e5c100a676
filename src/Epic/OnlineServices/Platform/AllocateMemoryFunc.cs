/*
 * Defines a Cdecl allocator signature whose UIntPtr size and alignment match the process pointer
 * width; it returns an IntPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Platform
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate IntPtr AllocateMemoryFunc(UIntPtr sizeInBytes, UIntPtr alignment);
}
