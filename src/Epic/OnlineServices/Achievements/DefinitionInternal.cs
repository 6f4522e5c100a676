/*
 * Mirrors the native definition record, with each string as a pointer, the hidden flag as an int
 * and the thresholds as a pointer plus a count. Get resets output to default, then reads each
 * pointer through Helper.Get into the matching Definition property. The struct implements only
 * IGettable and has no Dispose, so reading through it never calls Helper.Dispose.
 */
using System;

namespace Epic.OnlineServices.Achievements
{
	internal struct DefinitionInternal : IGettable<Definition>
	{
		private int m_ApiVersion;
		private IntPtr m_AchievementId;
		private IntPtr m_DisplayName;
		private IntPtr m_Description;
		private IntPtr m_LockedDescription;
		private IntPtr m_FlavorText;
		private IntPtr m_UnlockedIconUrl;
		private IntPtr m_LockedIconUrl;
		private IntPtr m_UnlockedTitle;
		private IntPtr m_LockedTitle;
		private int m_bIsHidden;
		/// <summary>
		/// This count is a signed int here, whereas DefinitionV2Internal declares its count as
		/// uint.
		/// </summary>
		private int m_StatThresholdsCount;
		private IntPtr m_StatThresholds;
		public void Get(out Definition output)
		{
			output = default(Definition);
			Utf8String to;
			Helper.Get(m_AchievementId, out to);
			output.AchievementId = to;
			Utf8String to2;
			Helper.Get(m_DisplayName, out to2);
			output.DisplayName = to2;
			Utf8String to3;
			Helper.Get(m_Description, out to3);
			output.Description = to3;
			Utf8String to4;
			Helper.Get(m_LockedDescription, out to4);
			output.LockedDescription = to4;
			Utf8String to5;
			Helper.Get(m_FlavorText, out to5);
			output.FlavorText = to5;
			Utf8String to6;
			Helper.Get(m_UnlockedIconUrl, out to6);
			output.UnlockedIconUrl = to6;
			Utf8String to7;
			Helper.Get(m_LockedIconUrl, out to7);
			output.LockedIconUrl = to7;
			Utf8String to8;
			Helper.Get(m_UnlockedTitle, out to8);
			output.UnlockedTitle = to8;
			Utf8String to9;
			Helper.Get(m_LockedTitle, out to9);
			output.LockedTitle = to9;
			Helper.Get(m_bIsHidden, out bool to10);
			output.IsHidden = to10;
			// The count tells Helper.Get how many StatThresholdsInternal elements to read from the
			// pointer. For example, a count of 3 gives a three-element StatThresholds array.
			Helper.Get<StatThresholdsInternal, StatThresholds>(m_StatThresholds, out StatThresholds[] to11, m_StatThresholdsCount, false);
			output.StatThresholds = to11;
		}
	}
}
