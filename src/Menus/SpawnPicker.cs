/*
 * Picks the next enemy name for an actor from its state and the wave settings, using costOf
 * against the actor's Budget to filter candidates.
 */
using System;
using System.Linq;
using App.Strings;

namespace Menus;

internal static class SpawnPicker
{
	/// <summary>
	/// Checks run in order and the first match wins. Disabled gives null, then come the not-ready
	/// and not-locked names, then the default name while Rank is below Repeats, with no budget
	/// check. Next is the first affordable tag while Limit is below Priority, then a random
	/// affordable exclusion, then a random affordable tag, and last the default name if affordable,
	/// else null.
	/// </summary>
	public static string ChooseEnemy(ActorState state, WaveSettings settings, Random random, Func<string, int> costOf)
	{
		if (!state.IsEnabled)
		{
			return null;
		}
		string text = (string.IsNullOrWhiteSpace(settings.Name) ? StringTable.Ek() : settings.Name);
		if (!state.IsReady)
		{
			return StringTable.fH();
		}
		if (!state.IsLocked)
		{
			return StringTable.eT();
		}
		if (state.Rank < settings.Repeats)
		{
			return text;
		}
		if (state.Limit < settings.Priority)
		{
			string text2 = settings.Tags.FirstOrDefault((string item) => costOf(item) <= state.Budget);
			if (!string.IsNullOrEmpty(text2))
			{
				return text2;
			}
		}
		var list = settings.Exclusions.Where((string item) => costOf(item) <= state.Budget).ToList();
		if (list.Count > 0)
		{
			return list[random.Next(list.Count)];
		}
		var list2 = settings.Tags.Where((string item) => costOf(item) <= state.Budget).ToList();
		if (list2.Count == 0)
		{
			if (state.Budget >= costOf(text))
			{
				return text;
			}
			return null;
		}
		return list2[random.Next(list2.Count)];
	}
}
