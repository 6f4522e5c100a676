/*
 * Native-layout copy of ReportInputStateOptions. Set stamps a version and then copies every public
 * value in declaration order into these sequential, 8-byte-packed fields.
 */
namespace Epic.OnlineServices.UI
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
	internal struct ReportInputStateOptionsInternal : ISettable<ReportInputStateOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private InputStateButtonFlags m_ButtonFlags;
		/// <summary>
		/// The two mouse-button values are held as int fields here. Helper.Set writes the public
		/// struct's bool values into them instead of assigning them directly.
		/// </summary>
		private int m_IsMouseButtonDownPrimary_DEPRECATED;
		private int m_IsMouseButtonDownSecondary_DEPRECATED;
		private uint m_MousePositionX;
		private uint m_MousePositionY;
		private uint m_MouseWheelDelta;
		private float m_AnalogThumbLeftX;
		private float m_AnalogThumbLeftY;
		private float m_AnalogThumbRightX;
		private float m_AnalogThumbRightY;
		private float m_AnalogTriggerLeft;
		private float m_AnalogTriggerRight;

		public void Set(ref ReportInputStateOptions other)
		{
			// Every field is a value type, so Dispose has nothing to release and this call has no
			// effect. Set then writes 2 into m_ApiVersion on every call.
			Dispose();

			m_ApiVersion = 2;
			m_ButtonFlags = other.GetButtonFlags();
			Helper.Set(other.GetFirstFlag(), ref m_IsMouseButtonDownPrimary_DEPRECATED);
			Helper.Set(other.GetSecondFlag(), ref m_IsMouseButtonDownSecondary_DEPRECATED);
			m_MousePositionX = other.GetFirstCount();
			m_MousePositionY = other.GetSecondCount();
			m_MouseWheelDelta = other.GetThirdCount();
			m_AnalogThumbLeftX = other.GetFirstAxis();
			m_AnalogThumbLeftY = other.GetSecondAxis();
			m_AnalogThumbRightX = other.GetThirdAxis();
			m_AnalogThumbRightY = other.GetFourthAxis();
			m_AnalogTriggerLeft = other.GetFifthAxis();
			m_AnalogTriggerRight = other.GetSixthAxis();
		}

		public void Dispose()
		{
		}
	}
}
