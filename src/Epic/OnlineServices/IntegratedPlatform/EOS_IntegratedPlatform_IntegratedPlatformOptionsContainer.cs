using System;
using System.Runtime.InteropServices;

#pragma warning disable IDE1006 // Naming Styles

namespace Epic.OnlineServices.IntegratedPlatform
{
	/// <summary>
	/// Holds the options to add to an IntegratedPlatformOptionsContainer.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
	public struct IntegratedPlatformOptionsContainerAddOptions
	{
		private Options? m_ContainerOptions;
		public Options? ContainerOptions
		{
			readonly get { return m_ContainerOptions; }
			set { m_ContainerOptions = value; }
		}
	}

	/// <summary>
	/// Field order and packing mirror the native struct, so fields must not be reordered.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
	internal struct IntegratedPlatformOptionsContainerAddOptionsInternal : ISettable<IntegratedPlatformOptionsContainerAddOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_ContainerOptions;

		public void Set(ref IntegratedPlatformOptionsContainerAddOptions other)
		{
			// Frees anything marshalled by an earlier Set, so reusing the struct does not leak.
			Dispose();

			m_ApiVersion = IntegratedPlatformInterface.ContainerAddApiVersion;
			// A null ContainerOptions leaves the pointer unset, and the nested options are
			// marshalled into native memory that Dispose frees.
			Helper.Set<Options, OptionsInternal>(other.ContainerOptions, ref m_ContainerOptions);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_ContainerOptions);
		}
	}

	/// <summary>
	/// A container for holding multiple platform specific options.
	/// </summary>
	public sealed class IntegratedPlatformOptionsContainer : Handle
	{
		public IntegratedPlatformOptionsContainer()
		{
		}

		public IntegratedPlatformOptionsContainer(IntPtr innerHandle) : base(innerHandle)
		{
		}

		/// <summary>
		/// Add platform specific options to the IntegratedPlatformOptionsContainer container.
		/// </summary>
		public Result Add(ref IntegratedPlatformOptionsContainerAddOptions inOptions)
		{
			var inOptionsInternal = default(IntegratedPlatformOptionsContainerAddOptionsInternal);
			inOptionsInternal.Set(ref inOptions);

			// Native code reads only the marshalled copy; it is disposed right after the call, so
			// native code must not keep pointers into it.
			var funcResult = Bindings.EOS_IntegratedPlatformOptionsContainer_Add(InnerHandle, ref inOptionsInternal);

			Helper.Dispose(ref inOptionsInternal);

			return funcResult;
		}

		/// <summary>
		/// Releases the resources associated with the container.
		/// </summary>
		public void ReleaseContainer()
		{
			// The container is not usable after this call, and nothing here stops later use of the
			// same handle.
			Bindings.EOS_IntegratedPlatformOptionsContainer_Release(InnerHandle);
		}

		/// <summary>
		/// Add Windows Steam specific options to the IntegratedPlatformOptionsContainer container.
		/// </summary>
		public Result AddWindowsSteam(ref WindowsSteamIntegratedPlatformOptionsContainerAddOptions inOptions)
		{
			var inOptionsInternal = default(WindowsSteamIntegratedPlatformOptionsContainerAddOptionsInternal);
			inOptionsInternal.Set(ref inOptions);

			// Goes through the Windows-specific bindings, so this call only exists where those
			// bindings are loaded.
			var funcResult = WindowsBindings.EOS_IntegratedPlatformOptionsContainer_Add_WindowsSteam(InnerHandle, ref inOptionsInternal);

			Helper.Dispose(ref inOptionsInternal);

			return funcResult;
		}
	}
}
