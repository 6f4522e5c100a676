/*
 * Bridges native version 2 unlock notifications to OnAchievementsUnlockedCallbackV2. The delegate
 * is created on first access and cached in s_Delegate, which keeps one reachable instance for
 * native code. OnAchievementsUnlockedV2 looks up the handler and its converted info with
 * Helper.TryGetCallback, calls the handler only if the lookup succeeds, and otherwise does
 * nothing.
 */
namespace Epic.OnlineServices.Achievements
{
	internal static class OnAchievementsUnlockedCallbackV2InternalImplementation
	{
		private static OnAchievementsUnlockedCallbackV2Internal s_Delegate;
		public static OnAchievementsUnlockedCallbackV2Internal Callback
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnAchievementsUnlockedCallbackV2Internal(OnAchievementsUnlockedV2);
				}
				return s_Delegate;
			}
		}
		[MonoPInvokeCallback(typeof(OnAchievementsUnlockedCallbackV2Internal))]
		public static void OnAchievementsUnlockedV2(ref OnAchievementsUnlockedCallbackV2InfoInternal data)
		{
			if (Helper.TryGetCallback<OnAchievementsUnlockedCallbackV2InfoInternal, OnAchievementsUnlockedCallbackV2, OnAchievementsUnlockedCallbackV2Info>(ref data, out var callback, out var callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
