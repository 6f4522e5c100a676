/*
 * Managed form of one achievement definition: its identifier, display texts for the locked and
 * unlocked states, both icon URLs, titles, a hidden flag and an array of stat thresholds.
 * DefinitionInternal.Get builds it by reading each native field in turn into the matching
 * property.
 */
namespace Epic.OnlineServices.Achievements
{
	public struct Definition
	{
		private Utf8String m_AchievementId;
		private Utf8String m_DisplayName;
		private Utf8String m_Description;
		private Utf8String m_LockedDescription;
		private Utf8String m_FlavorText;
		private Utf8String m_UnlockedIconUrl;
		private Utf8String m_LockedIconUrl;
		private Utf8String m_UnlockedTitle;
		/// <summary>
		/// Unlike DefinitionV2, this struct also carries a LockedTitle.
		/// </summary>
		private Utf8String m_LockedTitle;
		/// <summary>
		/// Filled from the int m_bIsHidden of DefinitionInternal, converted to bool by Helper.Get.
		/// </summary>
		private bool m_IsHidden;
		/// <summary>
		/// The array length comes from the count field stored next to the native thresholds
		/// pointer.
		/// </summary>
		private StatThresholds[] m_StatThresholds;
		public Utf8String AchievementId
		{
			readonly get { return m_AchievementId; }
			set { m_AchievementId = value; }
		}
		public Utf8String DisplayName
		{
			readonly get { return m_DisplayName; }
			set { m_DisplayName = value; }
		}
		public Utf8String Description
		{
			readonly get { return m_Description; }
			set { m_Description = value; }
		}
		public Utf8String LockedDescription
		{
			readonly get { return m_LockedDescription; }
			set { m_LockedDescription = value; }
		}
		public Utf8String FlavorText
		{
			readonly get { return m_FlavorText; }
			set { m_FlavorText = value; }
		}
		public Utf8String UnlockedIconUrl
		{
			readonly get { return m_UnlockedIconUrl; }
			set { m_UnlockedIconUrl = value; }
		}
		public Utf8String LockedIconUrl
		{
			readonly get { return m_LockedIconUrl; }
			set { m_LockedIconUrl = value; }
		}
		public Utf8String UnlockedTitle
		{
			readonly get { return m_UnlockedTitle; }
			set { m_UnlockedTitle = value; }
		}
		public Utf8String LockedTitle
		{
			readonly get { return m_LockedTitle; }
			set { m_LockedTitle = value; }
		}
		public bool IsHidden
		{
			readonly get { return m_IsHidden; }
			set { m_IsHidden = value; }
		}
		public StatThresholds[] StatThresholds
		{
			readonly get { return m_StatThresholds; }
			set { m_StatThresholds = value; }
		}
	}
}
