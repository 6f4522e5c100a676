/*
 * Runs the transition between waves and converts a run to and from a serializable save record.
 * RunTick resets the per-wave systems, ticks ability cooldowns, readies the hero and starts the
 * next wave; a skipped wave bypasses gold drain, cooldowns and turn effects. ApplyLoadedSave is
 * polled until the account lookup task finishes, then deserializes the returned JSON and hands it
 * to RestoreFromSave, which rebuilds difficulty, rank tree, hero, items, buildings and towers.
 * BuildSaveData writes those fields back, with ToSavedItem and ToItem as the per-item pair.
 * RelocateTowers moves towers off tiles that became blocked, and DrawRangeOverlays queues lights
 * for the creatures, the hero, effects and battle allies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using f;

namespace Gameplay
{
	public partial class MainGame : Microsoft.Xna.Framework.Game
	{
		public Ui.Battle ActiveBattle;
		internal Atlas pixelTexture2;
		internal Game.DungeonMap tileMap;
		internal Game.PlayerState Player;
		internal Game.EnemySpawner Enemies;
		internal bool CanSpawn;
		public int ComboCount;
		internal CameraView Camera;
		internal Ui.DifficultySelectMenu DifficultyState;
		public Hero Hero;
		/// <summary>
		/// Holds a hero that is not yet active. RunTick promotes it to Hero when Hero is null, and
		/// BuildSaveData and the Hastening count fall back to it.
		/// </summary>
		private Hero PendingHero;
		internal int AttackDamage;
		/// <summary>
		/// Set by RestoreFromSave as soon as a save starts applying, even if the restore later
		/// returns false.
		/// </summary>
		private bool HasSaveLoaded;
		internal int RankTreePoints;
		internal float ArmorMult;
		internal long ElapsedTime;
		internal float FogDensity;
		internal float HealthMult;
		internal int Charges;
		internal bool HasBlade;
		internal bool HasShield;
		internal bool HasBoots;
		internal bool HasCloak;
		private bool IsLoading;
		private bool ShowTimer;
		private float TimerSeconds;
		private bool SkipNextTick;
		internal Game.Ui.EnemySpawner2 LootTable;
		private bool ReachedVictory;
		internal Game.Ui.Ambience Compass;
		internal Game.Ui.EnemySpawner Dispatcher;
		internal Game.Ui.Selection EmoteWheel;
		/// <summary>
		/// Reported only when a wave is skipped, as part of the skip message.
		/// </summary>
		internal int PendingSpawns;
		internal int CooldownAvatar;
		internal int CooldownNova;
		internal int CooldownVolley;
		internal int CooldownWard;
		internal int CooldownRally;
		internal int CooldownShield;
		internal int CooldownBlink;
		/// <summary>
		/// Kept within 0..50 when loaded from a save; the saved value is written back unclamped.
		/// </summary>
		internal int Corruption;
		private int SelectionCount;
		private bool IsRestored;
		private long CharacterId;
		private bool IsRanked;
		private bool IsFallen;
		private long CharacterPoints;
		/// <summary>
		/// Polled by ApplyLoadedSave each call until IsCompleted; it is set to null once its result
		/// has been consumed.
		/// </summary>
		private Task<EvvaBex.Leaderboard.AccountApiResult> AccountLookupTask;

		[DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
		private static extern bool SystemParametersInfo(int action, int param, ref WorkAreaRect rect, int winIni);

		/// <summary>
		/// Messages and LogTimes are parallel lists: every message added in this file is paired
		/// with a LogTimes entry of 0.
		/// </summary>
		public List<string> Messages;
		public List<float> LogTimes;
		internal int currentStage;
		internal bool IsEndless;
		internal bool CanSpawn2;
		public readonly List<AbilityEffect> Abilities;
		/// <summary>
		/// Restored with a floor of 1000, so a save holding 0 or a negative value yields 1000.
		/// </summary>
		internal int GoldMineCost;
		internal List<DroppedItem> DroppedItems;
		public Dictionary<Point, Boss.GameContext> Cells;
		/// <summary>
		/// Saved as the Contracts list of indices whose slot is true, and restored through
		/// SetActiveSlots only on Legendary difficulty.
		/// </summary>
		internal readonly bool[] ActiveSlots;
		/// <summary>
		/// Round-trips through the save's RankTreeRanks; BuildSaveData copies it into a new
		/// dictionary, so later edits do not change a built save.
		/// </summary>
		internal readonly Dictionary<string, int> ItemCounts;
		internal float RankHealthMult;
		internal float AttackSpeedMult;
		internal float DamageMult;
		internal int HealthCurrent;
		/// <summary>
		/// The life cap, restored within 1..6 when the save has a positive LifeCap; HealthCurrent
		/// is then clamped to 1..HealthMax.
		/// </summary>
		internal int HealthMax;
		internal int TalentPoints;
		private int SelectedSlot;
		/// <summary>
		/// Latch that makes ApplyLoadedSave apply a save or fallback at most once.
		/// </summary>
		private bool LeaderboardApplied;

		/// <summary>
		/// Order matters here: per-wave systems are cleared first, the skip flag is consumed,
		/// cooldowns and gold drain run only for a wave that was actually played, and the hero is
		/// placed before ProcessWaveAsync starts the next wave.
		/// </summary>
		private void RunTick()
		{
			this.ShowTimer = false;
			this.TimerSeconds = 0f;
			Boss.Achievements.ResetWave();
			Boss.ImplosionEffects.Clear();
			Boss.TrapSystem.Clear();
			Game.ResetHelper.Reset();
			Boss.BossAttacks.Clear();
			CameraShaker.Reset();
			this.ClearSelection2();
			// The flag is read and cleared together so a skip affects only this one transition.
			bool skipped = this.SkipNextTick;
			this.SkipNextTick = false;
			// When the emote wheel is on Choice16, every cooldown gets a second decrement this
			// tick; a skipped wave never gets it.
			bool doubleTick = !skipped && this.EmoteWheel == Game.Ui.Selection.Choice16;
			// The wave just finished is one below the current stage; a skip counts as wave 0, so
			// no milestone or turn effect fires.
			int clearedWave = (skipped ? 0 : (this.currentStage - 1));
			// Example: currentStage 11 gives clearedWave 10, and 10 % 5 == 0 grants one talent
			// point; stage 12 gives 11 and nothing.
			bool milestone = clearedWave > 0 && clearedWave % 5 == 0;
			if (milestone)
			{
				this.TalentPoints++;
				this.Messages.Add(Localization.LocalizedText.MilestonePrefix() + clearedWave + Localization.LocalizedText.MilestoneSuffix());
				this.LogTimes.Add(0f);
			}
			if (!skipped)
			{
				Boss.ItemDefinition biome = Boss.ProfileStore.Current();
				// The drain is a fraction of current gold rounded up, at least 1 and never below
				// 0. Example: 250 gold at 0.1 loses 25; 3 gold at 0.1 gives ceil(0.3) = 1, leaving
				// 2.
				if (biome != null && biome.GoldDrain > 0f && this.Player != null && this.Player.Gold > 0)
				{
					int drained = Math.Max(1, (int)Math.Ceiling((double)((float)this.Player.Gold * biome.GoldDrain)));
					this.Player.Gold = Math.Max(0, this.Player.Gold - drained);
					this.Messages.Add(string.Concat(new object[]
					{
						Localization.LocalizedText.DrainPrefix(),
						biome.Name,
						Localization.LocalizedText.DrainMiddle(),
						drained,
						Localization.LocalizedText.DrainSuffix()
					}));
					this.LogTimes.Add(0f);
				}
				// The first pass lowers six cooldowns by one each, stopping at 0; CooldownAvatar
				// is absent from this pass.
				if (this.CooldownNova > 0)
				{
					this.CooldownNova--;
				}
				if (this.CooldownVolley > 0)
				{
					this.CooldownVolley--;
				}
				if (this.CooldownWard > 0)
				{
					this.CooldownWard--;
				}
				if (this.CooldownRally > 0)
				{
					this.CooldownRally--;
				}
				if (this.CooldownShield > 0)
				{
					this.CooldownShield--;
				}
				if (this.CooldownBlink > 0)
				{
					this.CooldownBlink--;
				}
				// This second pass also includes CooldownAvatar, so Avatar is lowered only on a
				// double tick or by Hastening.
				if (doubleTick)
				{
					if (this.CooldownNova > 0)
					{
						this.CooldownNova--;
					}
					if (this.CooldownVolley > 0)
					{
						this.CooldownVolley--;
					}
					if (this.CooldownWard > 0)
					{
						this.CooldownWard--;
					}
					if (this.CooldownAvatar > 0)
					{
						this.CooldownAvatar--;
					}
					if (this.CooldownRally > 0)
					{
						this.CooldownRally--;
					}
					if (this.CooldownShield > 0)
					{
						this.CooldownShield--;
					}
					if (this.CooldownBlink > 0)
					{
						this.CooldownBlink--;
					}
				}
				Hero current = this.Hero ?? this.PendingHero;
				// Each Hastening trait on the hero adds one extra pass over Nova, Volley, Ward and
				// Avatar. Example: two Hastening items turn a cooldown of 5 into 2 after the first
				// pass (5 to 4) plus two extra passes.
				int extraTicks = (current != null) ? current.CountTrait(EvvaBex.ItemTrait.Hastening) : 0;
				for (int i = 0; i < extraTicks; i++)
				{
					bool reduced = false;
					if (this.CooldownNova > 0)
					{
						this.CooldownNova--;
						reduced = true;
					}
					if (this.CooldownVolley > 0)
					{
						this.CooldownVolley--;
						reduced = true;
					}
					if (this.CooldownWard > 0)
					{
						this.CooldownWard--;
						reduced = true;
					}
					if (this.CooldownAvatar > 0)
					{
						this.CooldownAvatar--;
						reduced = true;
					}
					// The message is logged at most once per tick, and only when the first extra
					// pass lowered at least one cooldown.
					if (reduced && i == 0)
					{
						this.Messages.Add(Localization.LocalizedText.CooldownsHastened());
						this.LogTimes.Add(0f);
					}
				}
				// Stone Pact bonus grows by the stack count every played wave, so stats must be
				// recalculated after the change.
				if (this.Hero != null && this.Hero.StonePactStacks > 0)
				{
					this.Hero.StonePactBonus += this.Hero.StonePactStacks;
					this.Hero.RecalculateStats();
				}
			}
			// Promoting the pending hero here lets the placement and healing below apply to it.
			if (this.Hero == null && this.PendingHero != null)
			{
				this.Hero = this.PendingHero;
				this.PendingHero = null;
			}
			if (this.Hero != null)
			{
				Vector2 spawnPoint = this.tileMap.Offset2();
				this.Hero.ClearTransientEffects();
				// A dead hero is fully reset at the spawn point and announced; a living hero is
				// only moved there.
				if (this.Hero.IsDead())
				{
					this.Hero.ResetState(spawnPoint);
					this.Messages.Add(Localization.LocalizedText.HeroRevivedPrefix() + this.Hero.ClassTitle() + Localization.LocalizedText.HeroRevivedSuffix());
					this.LogTimes.Add(0f);
				}
				else
				{
					this.Hero.Teleport(spawnPoint);
				}
				// The heal requests the full missing amount, but the amount shown is measured from
				// health before and after, and no effects spawn when nothing was restored.
				if (!this.Hero.IsDead() && this.Hero.GetHealth() < this.Hero.GetMaxHealth())
				{
					long healthBefore = this.Hero.GetHealth();
					this.Hero.ApplyHealing(this.Hero.GetMaxHealth() - this.Hero.GetHealth());
					long healed = this.Hero.GetHealth() - healthBefore;
					if (healed > 0L)
					{
						Color color = new Color(255, 235, 150);
						this.Particles()?.SpawnDivinePillar(this.Hero.Position, 30, Color.White, color, 520f, 60f);
						this.Particles()?.SpawnGlowingUpwardParticles(this.Hero.Position, 20, color, 1.8f);
						Ui.FloatingText.Spawn(Localization.LocalizedText.LevelLabel() + this.Hero.GetLevel(), Localization.LocalizedText.HealPrefix() + healed, this.Hero.Position + new Vector2(0f, -160f), Color.LightGreen, false, false, null, false, false, 1.4f, false, 0f);
					}
				}
				// Placement mode is switched on before the wave-started message, so the player can
				// build when the next wave begins.
				this.SetPlacementMode(true);
				this.Messages.Add(Localization.LocalizedText.WaveStarted());
				this.LogTimes.Add(0f);
			}
			// A skipped wave logs the pending spawns, resets modifiers, refreshes the compass and
			// starts processing without turn effects or loot advancement.
			if (skipped)
			{
				if (this.PendingSpawns > 0)
				{
					this.Messages.Add(Localization.LocalizedText.SpawnsPrefix() + this.PendingSpawns.ToString(Localization.LocalizedText.CountFormat()) + Localization.LocalizedText.SpawnsSuffix());
					this.LogTimes.Add(0f);
				}
				this.ResetModifiers();
				Game.Ui.Ambience compass = this.Compass;
				if (compass != null)
				{
					compass.Refresh();
				}
				this.Messages.Add(Localization.LocalizedText.WaveSkippedPrefix() + this.currentStage + Localization.LocalizedText.WaveSkippedSuffix());
				this.LogTimes.Add(0f);
				this.ProcessWaveAsync(false);
				return;
			}
			// Turn effects receive the number of the wave just cleared, not the current stage.
			this.ApplyTurnEffects(clearedWave);
			this.ProcessWaveAsync(false);
			// From cleared wave 30 onward in the tutorial, the hint replaces the loot table
			// advance for this tick.
			if (this.IsTutorialRunning() && clearedWave >= 30)
			{
				this.ShowTutorialHint();
				return;
			}
			Game.Ui.EnemySpawner2 lootTable = this.LootTable;
			if (lootTable == null)
			{
				return;
			}
			lootTable.Advance();
		}

		internal bool IsActive()
		{
			return this.IsWorldReady();
		}

		internal bool IsRankedActive()
		{
			// Ranked status counts only while the world is ready.
			return this.IsWorldReady() && this.IsRanked;
		}

		internal long GetCharacterId()
		{
			return this.CharacterId;
		}

		/// <summary>
		/// Runs RefreshOverlay through the dispatcher when one exists; without one it falls back to
		/// showing the difficulty menu.
		/// </summary>
		private void SaveRun()
		{
			if (this.Dispatcher != null)
			{
				this.Dispatcher.Run(new Action(this.RefreshOverlay));
				return;
			}
			Ui.DifficultySelectMenu menu = this.DifficultyState;
			if (menu != null)
			{
				menu.Show();
			}
		}

		/// <summary>
		/// Meant to be called repeatedly: it returns early until the world and difficulty menu
		/// exist and the lookup task has completed, then runs once because of the latch.
		/// </summary>
		private void ApplyLoadedSave()
		{
			if (!this.IsWorldReady() || this.LeaderboardApplied)
			{
				return;
			}
			if (this.DifficultyState == null)
			{
				return;
			}
			// With no lookup task there is no save to read, so the latch is set and the run
			// proceeds through SaveRun.
			if (this.AccountLookupTask == null)
			{
				this.LeaderboardApplied = true;
				this.SaveRun();
				return;
			}
			if (!this.AccountLookupTask.IsCompleted)
			{
				return;
			}
			this.LeaderboardApplied = true;
			EvvaBex.Leaderboard.AccountApiResult accountApiResult = null;
			// A faulted or cancelled task leaves the result null instead of throwing, which then
			// falls into the load-failed path below.
			try
			{
				accountApiResult = this.AccountLookupTask.Result;
			}
			catch
			{
			}
			this.AccountLookupTask = null;
			EvvaBex.SaveLoad.RoguelikeSaveData saveData = null;
			// Only a successful lookup that reports a save is deserialized; malformed JSON leaves
			// saveData null.
			bool hasSave = accountApiResult != null && accountApiResult.Success && accountApiResult.HasSave;
			if (hasSave)
			{
				try
				{
					saveData = JsonSerializer.Deserialize<EvvaBex.SaveLoad.RoguelikeSaveData>(accountApiResult.SaveJson);
				}
				catch
				{
				}
				// A CharacterId of 0 or less keeps the id already held, while CharacterPoints is
				// always taken from the result.
				if (accountApiResult.CharacterId > 0L)
				{
					this.CharacterId = accountApiResult.CharacterId;
				}
				this.CharacterPoints = accountApiResult.CharacterPoints;
			}
			if (saveData == null || !this.RestoreFromSave(saveData))
			{
				// The failure text prefers the server error, then the no-save notice for a
				// successful empty lookup, then a generic unknown text.
				string text = ((accountApiResult != null && accountApiResult.Error.Length > 0) ? (Localization.LocalizedText.Separator() + accountApiResult.Error + Localization.LocalizedText.ErrorSuffix()) : ((accountApiResult != null && accountApiResult.Success && !accountApiResult.HasSave) ? Localization.LocalizedText.NoSaveFound() : Localization.LocalizedText.UnknownText()));
				this.Messages.Add(Localization.LocalizedText.LoadFailedPrefix() + text + Localization.LocalizedText.LoadFailedSuffix());
				this.LogTimes.Add(0f);
				this.ResetGame();
			}
		}

		/// <summary>
		/// Returns false when the save cannot be applied; the caller then resets the game. Planet,
		/// ranked and loaded flags are already set before either early return.
		/// </summary>
		private bool RestoreFromSave(EvvaBex.SaveLoad.RoguelikeSaveData save)
		{
			EvvaBex.Interfaces.DifficultyLevel difficulty = (EvvaBex.Interfaces.DifficultyLevel)save.Difficulty;
			// Impossible is never restored; such saves load as Normal.
			if (difficulty == EvvaBex.Interfaces.DifficultyLevel.Impossible)
			{
				difficulty = EvvaBex.Interfaces.DifficultyLevel.Normal;
			}
			this.HasSaveLoaded = true;
			this.IsRestored = true;
			Boss.ProfileStore.Planet = Boss.ProfileStore.FromIndex(save.Planet);
			if (Boss.ProfileStore.Current() != null && this.tileMap != null)
			{
				this.tileMap.Biome = Boss.ProfileStore.Current().Biome;
			}
			this.IsRanked = save.Ranked;
			// A ranked character that has fallen cannot be resumed.
			if (save.Ranked && save.Fallen)
			{
				return false;
			}
			if (save.Victory)
			{
				this.ReachedVictory = true;
			}
			if (difficulty == EvvaBex.Interfaces.DifficultyLevel.Legendary)
			{
				this.SetActiveSlots((save.Contracts != null) ? save.Contracts : new List<int>());
			}
			this.DifficultyState.ShowDifficulty(difficulty);
			this.ApplyDifficulty(difficulty);
			this.IsLoading = false;
			// The stage is at least 1, so a save with wave 0 resumes at stage 1.
			this.currentStage = Math.Max(1, save.Wave);
			this.CanSpawn = false;
			this.IsEndless = true;
			this.CanSpawn2 = true;
			this.ComboCount = 0;
			this.RankTreePoints = save.RankTreePoints;
			this.ItemCounts.Clear();
			if (save.RankTreeRanks != null)
			{
				foreach (KeyValuePair<string, int> keyValuePair in save.RankTreeRanks)
				{
					this.ItemCounts[keyValuePair.Key] = keyValuePair.Value;
				}
			}
			// These assignments mirror the ones in BuildSaveData, so each field reads back the
			// same save key it was written to.
			this.RankHealthMult = save.RankTreeHealthMult;
			this.AttackSpeedMult = save.RankTreeDamageMult;
			this.DamageMult = save.RankTreeAttackSpeedMult;
			this.ArmorMult = save.RankTreeCritBonus;
			this.ElapsedTime = save.RankTreeArmorFlat;
			this.FogDensity = save.RankTreeDropBonus;
			this.HealthMult = save.RankTreeShopDiscount;
			this.Charges = save.RankTreeEquipSlotBonus;
			this.HasBlade = save.RankAbilityNova;
			this.HasShield = save.RankAbilityVolley;
			this.HasBoots = save.RankAbilityWard;
			this.HasCloak = save.RankAbilityAvatar;
			this.TalentPoints = save.TalentPoints;
			this.Corruption = Math.Clamp(save.Corruption, 0, 50);
			this.SelectedSlot = -1;
			this.SelectionCount = 0;
			// SpawnHero must create Hero before its saved state can be read in; a null hero aborts
			// the restore.
			this.SpawnHero((EvvaBex.HeroClass)save.HeroClass, null);
			if (this.Hero == null)
			{
				return false;
			}
			this.Hero.ReadSave(save);
			if (save.Equipped != null)
			{
				List<Item> equipped = new List<Item>();
				foreach (EvvaBex.SaveLoad.RoguelikeSavedItem savedItem in save.Equipped)
				{
					Item item = this.ToItem(savedItem);
					if (item != null)
					{
						equipped.Add(item);
					}
				}
				// Items are sorted before equipping; any item the hero cannot take goes to the
				// bag, and if the bag is full it is dropped at the hero's position.
				equipped.Sort(ItemSorting.instance.CompareTowermancer);
				foreach (Item equippedItem in equipped)
				{
					if (!this.Hero.TryAddItem(equippedItem) && !this.Player.TryStore(equippedItem))
					{
						this.DroppedItems.Add(new DroppedItem(equippedItem, this.Hero.Position, equippedItem.GetIcon()));
					}
				}
			}
			// Bag items that do not fit are not kept.
			if (save.Bag != null && this.Player != null)
			{
				foreach (EvvaBex.SaveLoad.RoguelikeSavedItem savedBagItem in save.Bag)
				{
					Item bagItem = this.ToItem(savedBagItem);
					if (bagItem != null)
					{
						this.Player.TryStore(bagItem);
					}
				}
			}
			Boss.GameContext bank = this.FindTowerByType(Localization.LocalizedText.BankKey());
			if (bank != null)
			{
				if (save.BankItems != null)
				{
					// The bank is cleared only when the save carries bank items, and it is
					// refilled up to 100 items; the rest are discarded.
					bank.StoredItems.Clear();
					foreach (EvvaBex.SaveLoad.RoguelikeSavedItem savedBankItem in save.BankItems)
					{
						Item bankItem = this.ToItem(savedBankItem);
						if (bankItem != null && bank.StoredItems.Count < 100)
						{
							bank.StoredItems.Add(bankItem);
						}
					}
				}
				if (!string.IsNullOrEmpty(save.BankName))
				{
					bank.DisplayName = this.StripNonPrintable(save.BankName);
				}
			}
			Boss.GameContext shop = this.FindTowerByType(Localization.LocalizedText.ShopKey());
			if (shop != null)
			{
				// Shop tier is kept within 1..100 and mine tier is at least 1.
				shop.Tier = Math.Clamp(save.ShopTier, 1, 100);
			}
			Boss.GameContext mine = this.FindTowerByType(Localization.LocalizedText.MineKey());
			if (mine != null)
			{
				mine.Tier = Math.Max(1, save.MineTier);
			}
			if (save.PlacedTowers != null)
			{
				foreach (EvvaBex.SaveLoad.RoguelikeSavedTower savedTower in save.PlacedTowers)
				{
					if (savedTower != null && !string.IsNullOrEmpty(savedTower.Type))
					{
						Point tile = new Point(savedTower.TileX, savedTower.TileY);
						Boss.GameContext tower;
						// Placement first tries the saved tile, then the nearest open tile within
						// 24; a tower that fits neither is skipped.
						if (!this.TryPlaceUnit(tile, savedTower.Type, this.Player.OwnerId(), false, out tower, true) || tower == null)
						{
							tile = this.tileMap.FindNearestOpenTile(tile, 24);
							if (!this.TryPlaceUnit(tile, savedTower.Type, this.Player.OwnerId(), false, out tower, true) || tower == null)
							{
								continue;
							}
						}
						tower.SetOwner(this.Hero);
						// Upgrades repeat until the tier, clamped to 1..500, is reached or an
						// upgrade fails, which also ends the loop for towers that cannot upgrade.
						int targetTier = Math.Clamp(savedTower.Tier, 1, 500);
						while (tower.Tier < targetTier && tower.TryUpgrade(false, true))
						{
						}
					}
				}
			}
			// The saved gold mine count is stored in AttackDamage, and BuildSaveData writes it
			// back from there.
			this.AttackDamage = Math.Max(0, save.GoldMines);
			this.GoldMineCost = Math.Max(1000, save.GoldMineCost);
			if (save.LifeCap > 0)
			{
				// When LifeCap is 0 or less, the current HealthMax is kept.
				this.HealthMax = Math.Clamp(save.LifeCap, 1, 6);
			}
			Boss.TrialManager.LoadState(save);
			// Example: Lives 9 with a cap of 6 restores 6; Lives 0 restores 1.
			this.HealthCurrent = Math.Clamp(save.Lives, 1, Math.Max(1, this.HealthMax));
			if (this.Player != null)
			{
				this.Player.Gold = Math.Max(0, save.Gold);
			}
			// The hero is moved to the map spawn point instead of a saved position.
			this.Hero.Teleport(this.tileMap.Offset2());
			this.SetPlacementMode(true);
			this.Messages.Add(Localization.LocalizedText.RestorePrefix() + this.currentStage + Localization.LocalizedText.Separator() + difficulty + Localization.LocalizedText.RestoreSuffix());
			this.LogTimes.Add(0f);
			return true;
		}

		private EvvaBex.SaveLoad.RoguelikeSaveData BuildSaveData()
		{
			// Returns null when there is neither an active nor a pending hero, so callers must
			// handle having no save.
			Hero hero = this.Hero ?? this.PendingHero;
			if (hero == null)
			{
				return null;
			}
			EvvaBex.SaveLoad.RoguelikeSaveData roguelikeSaveData = new EvvaBex.SaveLoad.RoguelikeSaveData
			{
				Wave = Math.Max(1, this.currentStage),
				Difficulty = (int)((this.DifficultyState != null) ? this.DifficultyState.GetSelectedDifficulty() : EvvaBex.Interfaces.DifficultyLevel.Normal),
				Lives = this.HealthCurrent,
				Gold = ((this.Player != null) ? this.Player.Gold : 0),
				Planet = (int)Boss.ProfileStore.Planet,
				CharacterId = this.CharacterId,
				Ranked = this.IsRanked,
				Fallen = this.IsFallen,
				Victory = this.ReachedVictory,
				TalentPoints = this.TalentPoints,
				Corruption = this.Corruption,
				RankTreePoints = this.RankTreePoints,
				RankTreeRanks = new Dictionary<string, int>(this.ItemCounts),
				RankTreeHealthMult = this.RankHealthMult,
				RankTreeDamageMult = this.AttackSpeedMult,
				RankTreeAttackSpeedMult = this.DamageMult,
				RankTreeCritBonus = this.ArmorMult,
				RankTreeArmorFlat = this.ElapsedTime,
				RankTreeDropBonus = this.FogDensity,
				RankTreeShopDiscount = this.HealthMult,
				RankTreeEquipSlotBonus = this.Charges,
				RankAbilityNova = this.HasBlade,
				RankAbilityVolley = this.HasShield,
				RankAbilityWard = this.HasBoots,
				RankAbilityAvatar = this.HasCloak,
				GoldMines = this.AttackDamage,
				GoldMineCost = this.GoldMineCost
			};
			// Contract indices are the positions of true entries; Legendary restores read them
			// back.
			for (int i = 0; i < this.ActiveSlots.Length; i++)
			{
				if (this.ActiveSlots[i])
				{
					roguelikeSaveData.Contracts.Add(i);
				}
			}
			hero.WriteSave(roguelikeSaveData);
			roguelikeSaveData.LifeCap = this.HealthMax;
			Boss.TrialManager.SaveState(roguelikeSaveData);
			// The hero's Allies collection is what is saved as equipped items.
			foreach (Item equippedItem in hero.Allies)
			{
				roguelikeSaveData.Equipped.Add(MainGame.ToSavedItem(equippedItem));
			}
			if (this.Player != null)
			{
				foreach (object entry in this.Player.BagItems())
				{
					Item bagItem = entry as Item;
					if (bagItem != null)
					{
						roguelikeSaveData.Bag.Add(MainGame.ToSavedItem(bagItem));
					}
				}
			}
			Boss.GameContext bank = this.FindTowerByType(Localization.LocalizedText.BankKey());
			if (bank != null)
			{
				roguelikeSaveData.BankName = bank.DisplayName ?? Localization.LocalizedText.UnknownText();
				foreach (Item bankItem in bank.StoredItems)
				{
					roguelikeSaveData.BankItems.Add(MainGame.ToSavedItem(bankItem));
				}
			}
			Boss.GameContext shop = this.FindTowerByType(Localization.LocalizedText.ShopKey());
			if (shop != null)
			{
				roguelikeSaveData.ShopTier = shop.Tier;
			}
			Boss.GameContext mine = this.FindTowerByType(Localization.LocalizedText.MineKey());
			if (mine != null)
			{
				roguelikeSaveData.MineTier = mine.Tier;
			}
			// These map tiles are left out of PlacedTowers, so towers on them are not saved.
			HashSet<Point> reserved = new HashSet<Point>
			{
				this.tileMap.Anchor(),
				this.tileMap.Origin(),
				this.tileMap.Cursor2(),
				this.tileMap.Target(),
				this.tileMap.Start(),
				this.tileMap.End()
			};
			foreach (KeyValuePair<Point, Boss.GameContext> keyValuePair in this.Cells)
			{
				Boss.GameContext value = keyValuePair.Value;
				// Only placed towers are saved, with their tile, type name and tier.
				if (value != null && value.IsPlaced() && !reserved.Contains(keyValuePair.Key))
				{
					roguelikeSaveData.PlacedTowers.Add(new EvvaBex.SaveLoad.RoguelikeSavedTower
					{
						TileX = keyValuePair.Key.X,
						TileY = keyValuePair.Key.Y,
						Type = value.TypeName,
						Tier = value.Tier
					});
				}
			}
			return roguelikeSaveData;
		}

		/// <summary>
		/// Copies the item and ability fields and reduces the bank and talent ranks to counts,
		/// which are 0 when those collections are null.
		/// </summary>
		private static EvvaBex.SaveLoad.RoguelikeCharacterSummary Summarize(EvvaBex.SaveLoad.RoguelikeSaveData save)
		{
			return new EvvaBex.SaveLoad.RoguelikeCharacterSummary
			{
				Equipped = save.Equipped,
				Bag = save.Bag,
				BankCount = ((save.BankItems != null) ? save.BankItems.Count : 0),
				TalentRanks = ((save.TalentRanks != null) ? save.TalentRanks.Count : 0),
				Xp = save.Xp,
				Hotbar = save.Hotbar,
				AbilityRanks = save.AbilityRanks,
				UnlockedAbilities = save.UnlockedAbilities,
				AbilityPoints = save.AbilityPoints
			};
		}

		/// <summary>
		/// Finds towers inside the map bounds whose tile is no longer empty or has content, and
		/// moves each to a free tile nearby.
		/// </summary>
		private void RelocateTowers()
		{
			if (this.tileMap == null || this.Cells.Count == 0)
			{
				return;
			}
			Rectangle rectangle = this.tileMap.Bounds();
			List<ValueTuple<Point, Boss.GameContext>> list = null;
			// Affected towers are collected first because changing Cells while enumerating it
			// would throw.
			foreach (KeyValuePair<Point, Boss.GameContext> keyValuePair in this.Cells)
			{
				if (rectangle.Contains(keyValuePair.Key))
				{
					if (this.tileMap.Tiles[keyValuePair.Key.X, keyValuePair.Key.Y] != 0 || this.tileMap.HasContent(keyValuePair.Key))
					{
						List<ValueTuple<Point, Boss.GameContext>> list2;
						if ((list2 = list) == null)
						{
							list2 = (list = new List<ValueTuple<Point, Boss.GameContext>>());
						}
						list2.Add(new ValueTuple<Point, Boss.GameContext>(keyValuePair.Key, keyValuePair.Value));
					}
				}
			}
			if (list == null)
			{
				return;
			}
			foreach (ValueTuple<Point, Boss.GameContext> valueTuple in list)
			{
				Point oldTile = valueTuple.Item1;
				Boss.GameContext tower = valueTuple.Item2;
				// The search starts from FindNearestOpenTile and then scans squares of growing
				// radius up to 5 around that tile; radius 0 tests that tile itself.
				Point nearest = this.tileMap.FindNearestOpenTile(oldTile, 24);
				Point target = nearest;
				bool found = false;
				for (int radius = 0; radius <= 5 && !found; radius++)
				{
					for (int dx = -radius; dx <= radius && !found; dx++)
					{
						for (int dy = -radius; dy <= radius && !found; dy++)
						{
							Point candidate = new Point(nearest.X + dx, nearest.Y + dy);
							// A candidate must be inside the grid, have tile value 0, hold no
							// content and have no tower in Cells.
							if (candidate.X >= 0 && candidate.Y >= 0 && candidate.X < this.tileMap.Rows() && candidate.Y < this.tileMap.Columns() && this.tileMap.Tiles[candidate.X, candidate.Y] == 0 && !this.tileMap.HasContent(candidate) && !this.Cells.ContainsKey(candidate))
							{
								target = candidate;
								found = true;
							}
						}
					}
				}
				// A tower with no free tile found stays where it is.
				if (found && !this.Cells.ContainsKey(target))
				{
					this.Cells.Remove(oldTile);
					tower.SetTile(target);
					// The world position is the tile index times the tile size. Example: size 64
					// and tile (3,5) give (192,320).
					tower.Position = new Vector2((float)(target.X * this.tileMap.TileSize()), (float)(target.Y * this.tileMap.TileSize()));
					this.Cells[target] = tower;
					this.Particles()?.SpawnGlowingUpwardParticles(tower.GetCenter(), 8, new Color(180, 220, 255), 1.1f);
				}
			}
		}

		/// <summary>
		/// Returns the first tower whose type name matches in the dictionary's order, or null when
		/// there is none.
		/// </summary>
		internal Boss.GameContext FindTowerByType(string typeName)
		{
			foreach (KeyValuePair<Point, Boss.GameContext> keyValuePair in this.Cells)
			{
				Boss.GameContext value = keyValuePair.Value;
				if (value != null && value.TypeName == typeName)
				{
					return value;
				}
			}
			return null;
		}

		/// <summary>
		/// A missing ability id is stored as -1, which ToItem treats as no ability; a null name is
		/// stored as the unknown text.
		/// </summary>
		private static EvvaBex.SaveLoad.RoguelikeSavedItem ToSavedItem(Item item)
		{
			return new EvvaBex.SaveLoad.RoguelikeSavedItem
			{
				ItemId = item.GetId(),
				IconIndex = item.GetIconIndex(),
				Name = (item.GetName() ?? Localization.LocalizedText.UnknownText()),
				Rarity = (int)item.GetRarity(),
				Damage = item.GetDamage(),
				Crit = item.GetCrit(),
				Armor = item.GetArmor(),
				Health = item.GetHealth(),
				AttackSpeed = item.GetAttackSpeed(),
				DamagePct = item.GetDamagePct(),
				HealthPct = item.GetHealthPct(),
				DoTPct = item.GetDoTPct(),
				AbilityPct = item.GetAbilityPct(),
				Trait = (byte)item.GetTrait(),
				Curse = (byte)item.GetCurse(),
				Element = (byte)item.GetElement(),
				WaveLevel = item.GetWaveLevel(),
				TowerType = item.GetTowerType(),
				AbilityId = item.GetAbilityId().GetValueOrDefault(-1),
				IsUniqueAbility = item.IsUniqueAbility(),
				ManaCost = item.GetManaCost(),
				Cooldown = item.GetCooldown(),
				AbilityName = item.GetAbilityName(),
				Description = item.GetDescription()
			};
		}

		internal Item ToItem(EvvaBex.SaveLoad.RoguelikeSavedItem saved)
		{
			if (saved == null)
			{
				return null;
			}
			Texture2D texture2D = null;
			// The icon comes from the registry entry for the tower type, else from the atlas index
			// if it is in range, else stays null.
			if (!string.IsNullOrEmpty(saved.TowerType))
			{
				texture2D = Game.Ui.ItemRegistry.Find(saved.TowerType)?.IconFactory?.Invoke();
			}
			if (texture2D == null)
			{
				List<Texture2D> list = this.pixelTexture2.ItemIcons();
				if (saved.IconIndex >= 0 && saved.IconIndex < list.Count)
				{
					texture2D = list[saved.IconIndex];
				}
			}
			EvvaBex.Interfaces.rarity itemRarity = (EvvaBex.Interfaces.rarity)saved.Rarity;
			Item item = new Item(saved.ItemId, this.StripNonPrintable(saved.Name ?? Localization.LocalizedText.UnknownText()), itemRarity, saved.Damage, texture2D, saved.Crit, saved.Armor, saved.Health, saved.AttackSpeed, saved.ManaCost, saved.Cooldown, null, null, null, saved.DamagePct, saved.HealthPct, saved.DoTPct);
			// Each loaded item gets a new serial, so the saved serial is not reused.
			item.SetSerial(Ui.ItemFactory.NextSerial());
			item.SetIconIndex(saved.IconIndex);
			item.SetAbilityPct(saved.AbilityPct);
			// The trait is checked against the rarity before being applied.
			item.SetTrait(Game.Core.ValidateTraitForRarity((EvvaBex.ItemTrait)saved.Trait, itemRarity));
			item.SetCurse(Item.CurseFromCode(saved.Curse));
			item.SetElement(ElementMath.FromCode(saved.Element));
			item.SetWaveLevel(saved.WaveLevel);
			item.SetTowerType((string.IsNullOrEmpty(saved.TowerType) ? null : saved.TowerType));
			// An ability is rebuilt only when both an id of 0 or more and a name were saved.
			if (saved.AbilityId >= 0 && !string.IsNullOrEmpty(saved.AbilityName))
			{
				Game.AbilityEntry ability = null;
				// Lookup goes unique, then class, then generic abilities by name; a missing match
				// gives a default tuple whose Item1 is null.
				ValueTuple<Func<Game.AbilityEntry>, string, string> uniqueEntry = Ui.ItemFactory.UniqueAbilities.FirstOrDefault((ValueTuple<Func<Game.AbilityEntry>, string, string> g) => g.Item2 == saved.AbilityName);
				if (uniqueEntry.Item1 != null)
				{
					ability = uniqueEntry.Item1();
					// Only a unique match marks the item as unique.
					item.SetUniqueAbility(true);
				}
				else
				{
					ValueTuple<Func<Game.AbilityEntry>, string, string> classEntry = Ui.ItemFactory.ClassAbilities.FirstOrDefault((ValueTuple<Func<Game.AbilityEntry>, string, string> g) => g.Item2 == saved.AbilityName);
					if (classEntry.Item1 != null)
					{
						ability = classEntry.Item1();
					}
					else
					{
						ValueTuple<Func<Game.AbilityEntry>, string, string> genericEntry = Ui.ItemFactory.GenericAbilities.FirstOrDefault((ValueTuple<Func<Game.AbilityEntry>, string, string> g) => g.Item2 == saved.AbilityName);
						if (genericEntry.Item1 != null)
						{
							ability = genericEntry.Item1();
						}
					}
				}
				// The saved name, description, id, mana cost and cooldown are applied even when no
				// ability matched and ability stays null.
				item.SetAbility(ability, saved.AbilityName, saved.Description);
				item.SetAbilityId(new int?(saved.AbilityId));
				item.SetManaCost(saved.ManaCost);
				item.SetCooldown(saved.Cooldown);
			}
			else if (!string.IsNullOrEmpty(saved.Description))
			{
				item.SetDescription(saved.Description);
			}
			return item;
		}

		private void DrawRangeOverlays()
		{
			// The visible area is widened by 260 on each side so creatures just off screen still
			// add light.
			Rectangle rectangle = this.Camera.VisibleArea();
			rectangle.Inflate(260, 260);
			Game.EnemySpawner enemies = this.Enemies;
			if (enemies != null)
			{
				foreach (Game.Creature creature in enemies.Creatures())
				{
					if (creature.HasHealth())
					{
						Vector2 vector = Game.Camera.WorldToScreen(creature.Position.X, creature.Position.Y);
						if (rectangle.Contains((int)vector.X, (int)vector.Y))
						{
							float power = creature.GetSpellPower();
							// Light radius scales with spell power, clamped to 70..420. Example:
							// power 500 gives radius 210, placed 140 below the creature.
							Game.LightRenderer.AddLight(new Vector2(vector.X, vector.Y + power * 0.28f), MathHelper.Clamp(power * 0.42f, 70f, 420f), 1f);
						}
					}
				}
			}
			Hero hero = this.Hero;
			if (hero != null && !hero.IsDead())
			{
				// The hero, active effects and battle allies all use the same fixed offset, radius
				// 135 and intensity 1.2; only a living hero adds a light.
				Game.LightRenderer.AddLight(Game.Camera.WorldToScreen(this.Hero.Position.X, this.Hero.Position.Y) + new Vector2(0f, 119.28f), 135f, 1.2f);
			}
			foreach (AbilityEffect effect in this.Abilities)
			{
				if (!effect.IsFinished())
				{
					// Finished effects add no light.
					Game.LightRenderer.AddLight(Game.Camera.WorldToScreen(effect.Position.X, effect.Position.Y) + new Vector2(0f, 119.28f), 135f, 1.2f);
				}
			}
			Ui.Battle battle = this.ActiveBattle;
			if (battle != null)
			{
				foreach (Hero2 ally in battle.Heroes().Values)
				{
					Game.LightRenderer.AddLight(Game.Camera.WorldToScreen(ally.Position.X, ally.Position.Y) + new Vector2(0f, 119.28f), 135f, 1.2f);
				}
			}
		}
	}
}
