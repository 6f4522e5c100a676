/*
 * Wraps one InputStateButtonFlags combination for UIInterface.SetToggleFriendsButton. No validity
 * check happens here; IsValidButtonCombination is a separate call.
 */
namespace Epic.OnlineServices.UI
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
	public struct SetToggleFriendsButtonOptions
	{
		private InputStateButtonFlags m_ButtonCombination;

		public readonly InputStateButtonFlags GetButtonFlags()
		{
			return m_ButtonCombination;
		}

		public void SetButtonFlags(InputStateButtonFlags value)
		{
			m_ButtonCombination = value;
		}
	}
}
