/*
 * Holds the run-progression side of the main game: level and tier lookups gated on account-session
 * and screen state, per-run pickup multipliers, active slots, stage and wave setup, difficulty
 * selection, and end-of-run handling. Most of these methods both change fields and append a line
 * to Messages. Every such line is paired with a 0f entry in LogTimes, so the two lists stay
 * index-aligned. SetDifficulty stores CurrentProfile and then calls ApplyDifficulty and
 * RefreshEncounter, and StartLevel later reads that profile when it scales enemy stats for a
 * stage.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using EvvaBex.Interfaces;

namespace Gameplay
{
	public partial class MainGame : Microsoft.Xna.Framework.Game
	{
		/// <summary>
		/// Binds the Win32 SystemParametersInfo call, passing a WorkAreaRect by reference so the
		/// native side can fill it in.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
		private static extern bool SystemParametersInfo(int action, int param, ref MainGame.WorkAreaRect rect, int winIni);

		public void OnActiveChanged(bool active)
		{
			// The loading screen follows the active flag in both directions, before the
			// deactivation check below runs.
			SetLoadingScreen(active);
			// Losing activity with a battle in progress resets the game, unless AccountSession.B()
			// holds.
			if (!active && ActiveBattle != null && !global::Game.Ui.AccountSession.B())
			{
				Messages.Add(Localization.LocalizedText.de());
				LogTimes.Add(0f);
				ResetGame();
			}
		}

		internal int GetPrestigeLevel()
		{
			// Any single failed condition returns 0. Only when every check passes is the session
			// value read.
			if (!HasNoScreen() || !HasAnyBonus() || !global::Game.Ui.AccountSession.B() || tileMap?.IsVisible() == true || HasLevel() || IsWorldReady() || HasActiveBoard())
			{
				return 0;
			}
			// Clamped to 0..5, so a session value of 9 yields 5 and -2 yields 0.
			return Math.Clamp(global::Game.Ui.AccountSession.pqg, 0, 5);
		}

		internal int GetBaseLevel()
		{
			if (!IsTutorialRunning() || !global::Game.Ui.AccountSession.B())
			{
				return 0;
			}
			return Math.Clamp(global::Game.Ui.AccountSession.A(), 0, 5);
		}

		internal double GetDamageMultiplier()
		{
			// With a base level of 3, the result is 1.1 + 0.05 * 3 = 1.25. Level 0 gives exactly
			// 1.0, with no jump to 1.1.
			if (GetBaseLevel() > 0)
			{
				return 1.1 + 0.05 * GetBaseLevel();
			}
			return 1.0;
		}

		internal int GetTierLevel()
		{
			// Uses the same clamped session value as GetBaseLevel, but it is gated on IsWorldReady
			// instead of IsTutorialRunning.
			if (!IsWorldReady() || !global::Game.Ui.AccountSession.B())
			{
				return 0;
			}
			return Math.Clamp(global::Game.Ui.AccountSession.A(), 0, 5);
		}

		/// <summary>
		/// The HasTier checks are cumulative thresholds, so a tier level of 3 makes tiers one to
		/// three true and tiers four and five false.
		/// </summary>
		internal bool HasTierOne()
		{
			return GetTierLevel() >= 1;
		}

		internal bool HasTierTwo()
		{
			return GetTierLevel() >= 2;
		}

		internal bool HasTierThree()
		{
			return GetTierLevel() >= 3;
		}

		internal bool HasTierFour()
		{
			return GetTierLevel() >= 4;
		}

		internal bool HasTierFive()
		{
			return GetTierLevel() >= 5;
		}

		/// <summary>
		/// Counts true entries whatever the tutorial state, unlike IsSlotActive.
		/// </summary>
		internal int CountActiveSlots()
		{
			int num = 0;
			for (int i = 0; i < ActiveSlots.Length; i++)
			{
				if (ActiveSlots[i])
				{
					num++;
				}
			}
			return num;
		}

		internal bool IsSlotActive(int slot)
		{
			// Out-of-range indices and a tutorial that is not running both read as inactive rather
			// than throwing.
			if (IsTutorialRunning() && slot >= 0 && slot < ActiveSlots.Length)
			{
				return ActiveSlots[slot];
			}
			return false;
		}

		internal int GetNextLevel()
		{
			// Adds one to the clamped value and caps it at 5: 2 gives 3, 5 stays 5, and a negative
			// value gives 1.
			return Math.Min(5, Math.Clamp(global::Game.Ui.AccountSession.A(), 0, 5) + 1);
		}

		internal void ClearSlots()
		{
			for (int i = 0; i < ActiveSlots.Length; i++)
			{
				ActiveSlots[i] = false;
			}
		}

		internal int GetRewardCount()
		{
			if (!global::Game.Ui.AccountSession.B())
			{
				return 0;
			}
			// The session field is converted by ScoreCalculator.B. QueueRewardMessage multiplies
			// this count by 5.
			return Boss.ScoreCalculator.B(global::Game.Ui.AccountSession.pqm);
		}

		internal int GetItemCount(string key)
		{
			if (ItemCounts.TryGetValue(key, out var value))
			{
				return value;
			}
			return 0;
		}

		/// <summary>
		/// Returns every pickup-driven stat to its neutral value. The multipliers go back to 1,
		/// while the additive bonuses, ArmorMult, HealthMult and FogDensity, go back to 0.
		/// </summary>
		internal void ResetRunState2()
		{
			RankTreePoints = 0;
			IsLoading = false;
			ItemCounts.Clear();
			RankHealthMult = 1f;
			AttackSpeedMult = 1f;
			DamageMult = 1f;
			ArmorMult = 0f;
			ElapsedTime = 0L;
			FogDensity = 0f;
			HealthMult = 0f;
			Charges = 0;
			HasBlade = (HasShield = (HasBoots = (HasCloak = false)));
			Achievements?.B();
		}

		internal void QueueRewardMessage()
		{
			if (!IsWorldReady() || !global::Game.Ui.AccountSession.B())
			{
				return;
			}
			// For example, a reward count of 3 gives 15 points. A count of zero leaves the points
			// at 0 and posts no message.
			RankTreePoints = 5 * GetRewardCount();
			if (RankTreePoints > 0)
			{
				Messages.Add(string.Concat(string.Concat(Localization.LocalizedText.dF(), global::Game.Ui.AccountSession.C(), Localization.LocalizedText.df()), RankTreePoints.ToString(), Localization.LocalizedText.dG()));
				LogTimes.Add(0f);
				// IsLoading is set only when points were granted. ResetRunState2 clears it again.
				IsLoading = true;
			}
		}

		internal void ApplyPickup(string key)
		{
			// The count rises for every key, including ones that match none of the cases below.
			ItemCounts[key] = GetItemCount(key) + 1;
			if (key != null)
			{
				// The key's length, then one of its characters, picks a single candidate string.
				// The full comparison then decides. A key that passes the character test but not
				// the comparison changes nothing beyond its count.
				switch (key.Length)
				{
				case 8:
					switch (key[0])
					{
					case 'v':
						if (key == Localization.LocalizedText.dg())
						{
							RankHealthMult += 0.06f;
						}
						break;
					case 'f':
						if (key == Localization.LocalizedText.dH())
						{
							AttackSpeedMult += 0.05f;
						}
						break;
					case 'm':
						if (key == Localization.LocalizedText.dh())
						{
							HealthMult += 0.1f;
						}
						break;
					case 'w':
						if (key == Localization.LocalizedText.dI())
						{
							// This pickup grants 5000 to Player.ltd and rolls a legendary item at
							// the current stage, using at least stage 1.
							Player.ltd += 5000;
							global::f.Item item = Gameplay.Ui.ItemFactory.A(Math.Max(1, currentStage), EvvaBex.Interfaces.rarity.LEGENDARY, false) as global::f.Item;
							if (item != null)
							{
								// If Player.A rejects the item, it is dropped at the hero's
								// position, or at Player.lte when there is no hero.
								if (!Player.A(item))
								{
									DroppedItems.Add(new DroppedItem(item, Hero?.Position ?? Player.lte, item.A()));
								}
								Messages.Add(string.Concat(Localization.LocalizedText.dO(), item.b(), Localization.LocalizedText.@do()));
								LogTimes.Add(0f);
								// StopArena runs only when the factory returned an item.
								StopArena();
							}
						}
						break;
					}
					break;
				case 9:
					// All keys of this length share their first character, so the second one is
					// used to tell them apart.
					switch (key[1])
					{
					case 'r':
						if (key == Localization.LocalizedText.dJ())
						{
							ArmorMult += 0.03f;
						}
						break;
					case 'w':
						if (key == Localization.LocalizedText.di())
						{
							DamageMult += 0.04f;
						}
						break;
					case 'a':
						if (key == Localization.LocalizedText.dj())
						{
							Player.ltd += 1500;
						}
						break;
					case 'c':
						if (key == Localization.LocalizedText.dK())
						{
							FogDensity += 0.15f;
						}
						break;
					case 'b':
						if (key == Localization.LocalizedText.dk())
						{
							FrameIndex++;
						}
						break;
					}
					break;
				case 4:
					switch (key[0])
					{
					case 'n':
						if (key == Localization.LocalizedText.dM())
						{
							HasBlade = true;
						}
						break;
					case 'w':
						if (key == Localization.LocalizedText.dm())
						{
							HasBoots = true;
						}
						break;
					}
					break;
				case 6:
					switch (key[0])
					{
					case 'v':
						if (key == Localization.LocalizedText.dN())
						{
							HasShield = true;
						}
						break;
					case 'a':
						if (key == Localization.LocalizedText.dn())
						{
							HasCloak = true;
						}
						break;
					}
					break;
				case 10:
					if (key == Localization.LocalizedText.dL())
					{
						// A single pickup that raises both rank health and attack speed by 0.15.
						RankHealthMult += 0.15f;
						AttackSpeedMult += 0.15f;
					}
					break;
				case 7:
					if (key == Localization.LocalizedText.dl())
					{
						Charges++;
					}
					break;
				}
			}
			// Runs after every pickup, so the hero's stats reflect the updated multipliers and
			// flags.
			Hero?.RecalculateStats();
		}

		internal void SetActiveSlots(IEnumerable<int> slots)
		{
			// Replaces the previous selection instead of merging with it. Indices out of range are
			// skipped without error.
			ClearSlots();
			foreach (int item in slots)
			{
				if (item >= 0 && item < ActiveSlots.Length)
				{
					ActiveSlots[item] = true;
				}
			}
			// Slot 0 pins both current and max health to 1.
			if (ActiveSlots[0])
			{
				HealthCurrent = 1;
				HealthMax = 1;
			}
		}

		internal void ApplyDifficulty(DifficultyLevel level)
		{
			// Does nothing once a level exists or the world is ready. The trigger is created
			// lazily on first use.
			if (!HasLevel() && !IsWorldReady())
			{
				if (bossTrigger == null)
				{
					bossTrigger = new Gameplay.Ui.BossTrigger(this);
				}
				bossTrigger.A(level);
				bossTrigger.A(GetPrestigeLevel());
				RefreshEncounter();
			}
		}

		internal void RefreshEncounter()
		{
			// Every gate must pass, including an endless difficulty state. During a loading screen
			// with a battle present, the battle's pbw flag must also be set.
			if (!HasLevel() && !IsWorldReady() && IsIdleOrLoading() && (!IsLoadingScreen() || ActiveBattle == null || ActiveBattle.pbw) && tileMap != null && Enemies != null && DifficultyState != null && DifficultyState.IsEndless())
			{
				if (bossTrigger == null)
				{
					bossTrigger = new Gameplay.Ui.BossTrigger(this);
				}
				if (DifficultyState != null && DifficultyState.IsEndless())
				{
					bossTrigger.A(DifficultyState.GetSelectedDifficulty());
				}
				bossTrigger.A(GetPrestigeLevel());
				bossTrigger.b();
			}
		}

		internal void EndGame()
		{
			// isBusy lets only the first call through. This method and ExpireRun share the flag,
			// so whichever runs first blocks the other.
			if (!isBusy)
			{
				isBusy = true;
				Enemies?.n();
				IsEndless = false;
				CanSpawn = false;
				IsBattleOpen = false;
				Messages.Add(Localization.LocalizedText.dP());
				LogTimes.Add(0f);
				// Unlike ExpireRun, this path also switches mode and tries a refresh.
				SwitchModeAsync(true);
				TryRefresh();
			}
		}

		internal void ExpireRun()
		{
			if (!isBusy)
			{
				isBusy = true;
				Enemies?.n();
				IsEndless = false;
				CanSpawn = false;
				IsBattleOpen = false;
				Messages.Add(string.Concat(string.Concat(Localization.LocalizedText.dp(), 300.ToString(), Localization.LocalizedText.dQ())));
				LogTimes.Add(0f);
			}
		}

		internal void ShowTutorialHint()
		{
			// ReachedVictory makes this a one-time action. The 30 in the message matches the value
			// passed to AchievementTracker.
			if (!ReachedVictory)
			{
				ReachedVictory = true;
				Messages.Add(string.Concat(string.Concat(Localization.LocalizedText.dp(), 30.ToString(), Localization.LocalizedText.dq())));
				LogTimes.Add(0f);
				ProcessWaveAsync(false);
				AchievementTracker?.A(30);
			}
		}

		private void TryRefresh(bool force = false)
		{
			// Each guard returns silently. force bypasses only the hudReady check, not the screen,
			// session or tile-map checks.
			if (!HasNoScreen() || !HasAnyBonus())
			{
				return;
			}
			if (!global::Game.Ui.AccountSession.B())
			{
				return;
			}
			if (tileMap != null && (tileMap.IsVisible() || tileMap.IsFocused() || tileMap.IsPreview() || tileMap.IsDragging()))
			{
				return;
			}
			if (hudReady && !force)
			{
				return;
			}
			InitializeAsync();
		}

		public void RemoveTile(Point tile, bool endGame)
		{
			// The tile is removed from the map's rectangles and from the enemy system before the
			// log line is written.
			tileMap?.AltRects.Remove(tile);
			Enemies?.A(tile);
			List<string> list = Messages;
			// The constructor arguments are only a literal-length hint and a count of two
			// formatted values.
			DefaultInterpolatedStringHandler defaultInterpolatedStringHandler = new DefaultInterpolatedStringHandler(33, 2);
			defaultInterpolatedStringHandler.AppendLiteral(Localization.LocalizedText.dR());
			defaultInterpolatedStringHandler.AppendFormatted(tile.X);
			defaultInterpolatedStringHandler.AppendLiteral(Localization.LocalizedText.ce());
			defaultInterpolatedStringHandler.AppendFormatted(tile.Y);
			defaultInterpolatedStringHandler.AppendLiteral(Localization.LocalizedText.dr());
			list.Add(defaultInterpolatedStringHandler.ToStringAndClear());
			LogTimes.Add(0f);
			if (endGame)
			{
				EndGame();
			}
		}

		public void StartLevel(int stage, Boss.ModifierStack modifiers, int minCombo)
		{
			currentStage = stage;
			CanSpawn = true;
			IsEndless = false;
			IsBattleOpen = true;
			ComboCount = 0;
			ControlsLocked = false;
			MinCombo = minCombo;
			MoveHeroToTarget();
			ShowIncomePopup();
			ApplyGoldInterest();
			if (Enemies != null && modifiers != null)
			{
				fadeTimer = 1f;
				// For example, a Player.lsp of 20 scales all enemy stats by 1.2.
				float num = 1f + (float)Player.lsp * 0.01f;
				// The compounding loop stops at stage 180. Stage 1 skips it and keeps fadeTimer at
				// 1, and stage 5 gives 1.06^4, about 1.262.
				int num2 = Math.Min(stage, 180);
				for (int i = 2; i <= num2; i++)
				{
					if (i <= 5)
					{
						fadeTimer *= 1.06f;
					}
					else if (i <= 10)
					{
						fadeTimer *= 1.06f;
					}
					else if (i <= 20)
					{
						fadeTimer *= 1.09f;
					}
					else if (i <= 30)
					{
						fadeTimer *= 1.09f;
					}
					else if (i <= 40)
					{
						fadeTimer *= 1.09f;
					}
					else
					{
						fadeTimer *= 1.07f;
					}
				}
				float num3 = 1f;
				int num4 = 0;
				// Beyond stage 120, an extra chain count and a second speed factor grow. At stage
				// 125, num5 is 5, num4 is (int)((50 + 60) * 1.04^5), which is 133, and num3 is
				// 1.03^5, about 1.159.
				if (stage > 120)
				{
					int num5 = stage - 120;
					float num6 = 50f;
					float num7 = 12f;
					float num8 = 1.04f;
					float num9 = num6 + (float)num5 * num7;
					float num10 = (float)Math.Pow(num8, num5);
					num4 = (int)(num9 * num10);
					num3 = (float)Math.Pow(1.03f, num5);
				}
				// Base power stops growing at stage 120, so stage 125 gives 1210. Speed, 1 +
				// stage, and rate, 430 + 4 per stage, keep growing.
				int num11 = 10 + Math.Min(stage, 120) * 10;
				int num12 = 1 + stage;
				int num13 = 430 + (stage - 1) * 4;
				// With no profile, both profile factors default to 1.
				float num14 = CurrentProfile?.C() ?? 1f;
				float num15 = CurrentProfile?.c() ?? 1f;
				double n = (double)num11 * (double)fadeTimer * (double)num * (double)num14 * GetSpeedMultiplier();
				double n2 = (double)num12 * (double)fadeTimer * (double)num * (double)num15 * (double)num3;
				long num16 = ToTicks(n);
				long num17 = ToTicks(n2);
				int num18 = num13;
				// The modifier multipliers are applied after the first tick conversion, and the
				// results are converted again.
				double n3 = (double)num16 * (double)modifiers.PowerMultiplier();
				double num19 = (double)num17 * (double)modifiers.SpeedMultiplier();
				long num20 = ToTicks(n3);
				int num21 = (int)((float)num18 * modifiers.RateMultiplier());
				long num22 = ToTicks(num19);
				// Clamped so a negative modifier chain count can never bring the total below zero.
				long num23 = Math.Max(0L, (long)num4 + (long)modifiers.ChainCount());
				Enemies.A(num20, num21, num22, num23);
				Enemies.A(modifiers.PierceCount());
				Enemies.A(modifiers.DamageOverTime());
				Enemies.A(modifiers.IsStunning());
				Enemies.A(modifiers.Duration());
				Enemies.a(modifiers.IsSilencing());
			}
			// Runs even when Enemies or modifiers is null, which skips the scaling block above.
			effects2?.A(modifiers, false);
			Boss.SoundPlayer.A(Hud.Effect03(), 1f, null, null, 5000f);
			List<string> list = Messages;
			DefaultInterpolatedStringHandler defaultInterpolatedStringHandler = new DefaultInterpolatedStringHandler(23, 1);
			defaultInterpolatedStringHandler.AppendLiteral(Localization.LocalizedText.dS());
			defaultInterpolatedStringHandler.AppendFormatted(stage);
			defaultInterpolatedStringHandler.AppendLiteral(Localization.LocalizedText.ds());
			list.Add(defaultInterpolatedStringHandler.ToStringAndClear());
			LogTimes.Add(0f);
		}

		public void AdvanceWave(int wave, int stage, int reward)
		{
			currentStage = stage;
			IsEndless = true;
			bossTimer = 10.0;
			CanSpawn = false;
			ControlsLocked = false;
			hasRolledItems = false;
			ComboCount = 0;
			effects2?.b();
			Enemies?.n();
			Hero?.LevelUp();
			RemoveDeadUnits();
			TickRitual();
			ResetTimedBoosts();
			Player.ltd += reward;
			// Wave 0 also passes the modulo test, so it opens the choices as well as waves 5, 10
			// and so on.
			if (extraPanelOne != null && wave % 5 == 0)
			{
				hasRolledItems = true;
				List<Buffers.Offer> list = extraPanelOne.BuildMainChoices();
				extraPanelOne.Open(list);
			}
			if (wave > 0)
			{
				// Only waves after 0 add 5 to Player.lsq and post the extra message.
				Player.lsq += 5;
				Messages.Add(Localization.LocalizedText.dT());
				LogTimes.Add(0f);
			}
			List<string> list2 = Messages;
			DefaultInterpolatedStringHandler defaultInterpolatedStringHandler = new DefaultInterpolatedStringHandler(26, 2);
			defaultInterpolatedStringHandler.AppendLiteral(Localization.LocalizedText.dS());
			defaultInterpolatedStringHandler.AppendFormatted(wave);
			defaultInterpolatedStringHandler.AppendLiteral(Localization.LocalizedText.dt());
			defaultInterpolatedStringHandler.AppendFormatted(reward);
			defaultInterpolatedStringHandler.AppendLiteral(Localization.LocalizedText.dU());
			list2.Add(defaultInterpolatedStringHandler.ToStringAndClear());
			LogTimes.Add(0f);
		}

		public void SetDifficulty(DifficultyLevel level, float multiplier, float secondaryMultiplier, float tertiaryMultiplier, int tier = 1)
		{
			Gameplay.Ui.DifficultyProfile profile = new Gameplay.Ui.DifficultyProfile();
			profile.A(level.ToString());
			profile.A(multiplier);
			profile.a(secondaryMultiplier);
			profile.B(tertiaryMultiplier);
			HasBonusLevel = level == DifficultyLevel.Impossible;
			// The tier is clamped to 1..5 only for Impossible and to 1..7 only for Legendary. Any
			// other level sets both values to 1.
			BonusLevel = ((level == DifficultyLevel.Impossible) ? Math.Clamp(tier, 1, 5) : 1);
			HasBonusTier = level == DifficultyLevel.Legendary;
			BonusTier = ((level == DifficultyLevel.Legendary) ? Math.Clamp(tier, 1, 7) : 1);
			// The profile must be stored before ApplyDifficulty, because StartLevel reads
			// CurrentProfile for its power and speed factors.
			CurrentProfile = profile;
			ApplyDifficulty(level);
			// Scaling happens once per hasScaledTimer lifetime. For example, 1000 with a
			// multiplier of 1.5 becomes 1500, and fractions are truncated by the int cast.
			if (Player != null && !hasScaledTimer)
			{
				hasScaledTimer = true;
				Player.ltd = (int)((float)Player.ltd * multiplier);
			}
			DifficultyState?.Hide();
			// The first call with a panel present either shows the dialog, when CanDeploy holds,
			// or opens the extra choices.
			if (!HasSaveLoaded && extraPanelOne != null)
			{
				HasSaveLoaded = true;
				IsEnemyAlive = true;
				if (CanDeploy())
				{
					DialogBox.B();
				}
				else
				{
					List<Buffers.Offer> list = extraPanelOne.BuildExtraChoices();
					extraPanelOne.Open(list);
				}
			}
			List<string> list2 = Messages;
			DefaultInterpolatedStringHandler defaultInterpolatedStringHandler = new DefaultInterpolatedStringHandler(34, 1);
			defaultInterpolatedStringHandler.AppendLiteral(Localization.LocalizedText.du());
			defaultInterpolatedStringHandler.AppendFormatted(level);
			defaultInterpolatedStringHandler.AppendLiteral(Localization.LocalizedText.dV());
			list2.Add(defaultInterpolatedStringHandler.ToStringAndClear());
			LogTimes.Add(0f);
		}

		private void MeasureLabels()
		{
			// Measurements are cached after the first call, so Font must already be loaded by
			// then.
			if (!areLabelsMeasured)
			{
				line1Size = Font.MeasureString(Localization.LocalizedText.dv());
				headerTextSize = Font.MeasureString(Localization.LocalizedText.dW());
				exitPoint = Font.MeasureString(Localization.LocalizedText.dw());
				labelSize = Font.MeasureString(Localization.LocalizedText.dX());
				activeLabelSize = Font.MeasureString(Localization.LocalizedText.dx());
				buttonLabelSize = Font.MeasureString(Localization.LocalizedText.dY());
				acceleration = Font.MeasureString(Localization.LocalizedText.dy());
				hintSize = Font.MeasureString(Localization.LocalizedText.dZ());
				areLabelsMeasured = true;
			}
		}

		private Vector2 TileToScreen(Point tile)
		{
			// Returns the pixel center of a tile. With a tile size of 32, tile (2,3) maps to
			// (80,112). tileMap must be non-null.
			return new Vector2(tile.X * tileMap.TileSize() + tileMap.TileSize() / 2f, tile.Y * tileMap.TileSize() + tileMap.TileSize() / 2f);
		}
	}
}
