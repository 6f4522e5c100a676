using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Achievements
{
	/// <summary>
	/// Structure containing the achievement identifier for Copy AchievementDefinition calls
	/// </summary>
	public struct CopyAchievementDefinitionByAchievementIdOptions
	{
		/// <summary>
		/// Unique identifier of the Achievement definition that we are retrieving
		/// </summary>
		public Utf8String AchievementId { get; set; }
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct CopyAchievementDefinitionByAchievementIdOptionsInternal : ISettable<CopyAchievementDefinitionByAchievementIdOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_AchievementId;

		public void Set(ref CopyAchievementDefinitionByAchievementIdOptions other)
		{
			// Releases any string from an earlier Set before allocating a new one.
			Dispose();
			m_ApiVersion = 1;
			// The identifier is marshalled to a native UTF-8 pointer owned by this struct.
			Helper.Set(other.AchievementId, ref m_AchievementId);
		}

		public void Dispose()
		{
			// Frees the identifier string. Call this after the copy call returns.
			Helper.Dispose(ref m_AchievementId);
		}
	}
}
