/*
 * Mirrors the native version 2 definition record: string pointers, an int hidden flag, and a
 * thresholds pointer with a uint count. Get starts from default(DefinitionV2) and copies each
 * field through Helper.Get into the managed struct. Struct fields keep their declaration order in
 * memory by default, so adding or moving a field changes the layout that is read.
 */
using System;

namespace Epic.OnlineServices.Achievements
{
	internal struct DefinitionV2Internal : IGettable<DefinitionV2>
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
		private int m_bIsHidden;
		private uint m_StatThresholdsCount;
		private IntPtr m_StatThresholds;
		public void Get(out DefinitionV2 output)
		{
			output = default(DefinitionV2);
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
			Helper.Get(m_bIsHidden, out bool to9);
			output.IsHidden = to9;
			// m_StatThresholdsCount fixes how many StatThresholdsInternal records are converted
			// into StatThresholds elements.
			Helper.Get<StatThresholdsInternal, StatThresholds>(m_StatThresholds, out StatThresholds[] to10, m_StatThresholdsCount, false);
			output.StatThresholds = to10;
		}
	}
}
