/*
 * Holds one KeyCombination for UIInterface.SetToggleFriendsKey. The value is stored exactly as
 * given, without validation.
 */
namespace Epic.OnlineServices.UI
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
	public struct SetToggleFriendsKeyOptions
	{
		private KeyCombination m_KeyCombination;

		public readonly KeyCombination GetKey()
		{
			return m_KeyCombination;
		}

		public void SetKey(KeyCombination value)
		{
			m_KeyCombination = value;
		}
	}
}
