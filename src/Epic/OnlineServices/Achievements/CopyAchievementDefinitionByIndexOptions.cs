/*
 * Carries the achievement index a caller supplies when copying one achievement definition by its
 * position.
 */
namespace Epic.OnlineServices.Achievements
{
	public struct CopyAchievementDefinitionByIndexOptions
	{
		private uint m_AchievementIndex;
		public uint Index
		{
			readonly get { return m_AchievementIndex; }
			set { m_AchievementIndex = value; }
		}
	}
}
