/*
 * Holds one snapshot of controller and mouse input in private fields, each behind a get and set
 * pair, with no validation or clamping on any value. ReportInputStateOptionsInternal.Set reads
 * every getter to build the native copy. UIInterface.ReportInputState does that conversion on each
 * call, so every report sends whatever the struct holds at that moment. A default instance has the
 * enum's zero flags, false for both booleans, and zero for all counts and axes.
 */
namespace Epic.OnlineServices.UI
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
	public struct ReportInputStateOptions
	{
		private InputStateButtonFlags m_ButtonFlags;
		/// <summary>
		/// GetFirstFlag and SetFirstFlag read and write the field above. GetSecondFlag and
		/// SetSecondFlag use this one.
		/// </summary>
		private bool m_IsMouseButtonDownPrimary;
		private bool m_IsMouseButtonDownSecondary;
		/// <summary>
		/// The three uint counts map in order to X, Y and wheel delta. Being unsigned, none of them
		/// can hold a negative value.
		/// </summary>
		private uint m_MousePositionX;
		private uint m_MousePositionY;
		private uint m_MouseWheelDelta;
		/// <summary>
		/// The six float axes map in order: left thumb X and Y, right thumb X and Y, then the left
		/// and right triggers.
		/// </summary>
		private float m_AnalogThumbLeftX;
		private float m_AnalogThumbLeftY;
		private float m_AnalogThumbRightX;
		private float m_AnalogThumbRightY;
		private float m_AnalogTriggerLeft;
		private float m_AnalogTriggerRight;

		public readonly InputStateButtonFlags GetButtonFlags()
		{
			return m_ButtonFlags;
		}

		public void SetButtonFlags(InputStateButtonFlags value)
		{
			m_ButtonFlags = value;
		}

		public readonly bool GetFirstFlag()
		{
			return m_IsMouseButtonDownPrimary;
		}

		public void SetFirstFlag(bool value)
		{
			m_IsMouseButtonDownPrimary = value;
		}

		public readonly bool GetSecondFlag()
		{
			return m_IsMouseButtonDownSecondary;
		}

		public void SetSecondFlag(bool value)
		{
			m_IsMouseButtonDownSecondary = value;
		}

		public readonly uint GetFirstCount()
		{
			return m_MousePositionX;
		}

		public void SetFirstCount(uint value)
		{
			m_MousePositionX = value;
		}

		public readonly uint GetSecondCount()
		{
			return m_MousePositionY;
		}

		public void SetSecondCount(uint value)
		{
			m_MousePositionY = value;
		}

		public readonly uint GetThirdCount()
		{
			return m_MouseWheelDelta;
		}

		public void SetThirdCount(uint value)
		{
			m_MouseWheelDelta = value;
		}

		public readonly float GetFirstAxis()
		{
			return m_AnalogThumbLeftX;
		}

		public void SetFirstAxis(float value)
		{
			m_AnalogThumbLeftX = value;
		}

		public readonly float GetSecondAxis()
		{
			return m_AnalogThumbLeftY;
		}

		public void SetSecondAxis(float value)
		{
			m_AnalogThumbLeftY = value;
		}

		public readonly float GetThirdAxis()
		{
			return m_AnalogThumbRightX;
		}

		public void SetThirdAxis(float value)
		{
			m_AnalogThumbRightX = value;
		}

		public readonly float GetFourthAxis()
		{
			return m_AnalogThumbRightY;
		}

		public void SetFourthAxis(float value)
		{
			m_AnalogThumbRightY = value;
		}

		public readonly float GetFifthAxis()
		{
			return m_AnalogTriggerLeft;
		}

		public void SetFifthAxis(float value)
		{
			m_AnalogTriggerLeft = value;
		}

		public readonly float GetSixthAxis()
		{
			return m_AnalogTriggerRight;
		}

		public void SetSixthAxis(float value)
		{
			m_AnalogTriggerRight = value;
		}
	}
}
