/*
 * Bridges native unlock notifications to the managed OnAchievementsUnlockedCallback. Callback
 * creates the delegate once and keeps it in a static field, so the same instance stays reachable
 * while native code may call it. OnAchievementsUnlocked asks Helper.TryGetCallback for the
 * registered handler and its converted info, and invokes the handler only when that lookup
 * succeeds.
 */
namespace Epic.OnlineServices.Achievements
{
	internal static class OnAchievementsUnlockedCallbackInternalImplementation
	{
		private static OnAchievementsUnlockedCallbackInternal s_Delegate;
		public static OnAchievementsUnlockedCallbackInternal Callback
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnAchievementsUnlockedCallbackInternal(OnAchievementsUnlocked);
				}
				return s_Delegate;
			}
		}
		[MonoPInvokeCallback(typeof(OnAchievementsUnlockedCallbackInternal))]
		public static void OnAchievementsUnlocked(ref OnAchievementsUnlockedCallbackInfoInternal data)
		{
			if (Helper.TryGetCallback<OnAchievementsUnlockedCallbackInfoInternal, OnAchievementsUnlockedCallback, OnAchievementsUnlockedCallbackInfo>(ref data, out var callback, out var callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
