/*
 * Runs the wave cycle of a game session, draws the building layer of the world each frame, and
 * manages the hero. UpdateWaves is called with the frame time. It first checks dialog and
 * headquarters state, then runs a countdown in which TimeLimit is held by several gates. After
 * that it waits for a start condition, and once the level has no enemies it advances stage, pays
 * gold and restarts the countdown. DrawWorld clears DirtyCells and the Buildings list, then walks
 * BuildingsByCell through DrawBuildingEntry, which handles dead buildings and queues their cells.
 * Those cells are removed from the dictionary only after all drawing is done. Level changes for
 * two building kinds go through ApplyLevel, which stores the level in Lives and applies only the
 * difference from the old level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Rendering;
using App.Strings;
using Effects2;
using Hud;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Enemy = Effects2.Enemy;
using BossController = App.Rendering.BossController;

namespace Core;

public partial class GameSession : Game
{
	/// <summary>
	/// Reads the old level from Lives before overwriting it and adds only the difference in
	/// bonuses. For example, going from level 2 to 3 on the first kind adds ComputeThreshold(3) -
	/// ComputeThreshold(2) to Regen and ScaleByLevel(750, 3) - ScaleByLevel(750, 2) through
	/// ApplyDelta. Lowering the level gives negative deltas, and repeating the same level adds
	/// nothing.
	/// </summary>
	private static void ApplyLevel(Building building, int level)
	{
		// Levels of 0 or below are treated as level 1, both for the target and for the stored
		// Lives.
		level = Math.Max(1, level);
		int previousLevel = Math.Max(1, building.Lives);
		if (building.Kind == StringTable.fb())
		{
			// Regen() with no argument is read here, and the sum is written back through
			// Regen(value).
			building.Regen(EnemySpawner.SaturatingAdd(building.Regen(), GameSession.ComputeThreshold(level) - GameSession.ComputeThreshold(previousLevel)));
			building.ApplyDelta(GameSession.ScaleByLevel(750L, level) - GameSession.ScaleByLevel(750L, previousLevel));
		}
		else if (building.Kind == StringTable.fC())
		{
			building.ApplyDelta(GameSession.ScaleByLevel(2000L, level) - GameSession.ScaleByLevel(2000L, previousLevel));
		}

		// Lives must be written last, because previousLevel above depends on its old value.
		building.Lives = level;
	}

	/// <summary>
	/// Skips the work and the network message when the clamped levels already match. Only a host
	/// dialog broadcasts the change with the building's tile.
	/// </summary>
	private void SetLevel(Building building, int level)
	{
		if (Math.Max(1, level) != Math.Max(1, building.Lives))
		{
			GameSession.ApplyLevel(building, level);
			if (ActiveDialog?.IsHost == true)
			{
				ActiveDialog.SendPointEffect(building.TilePoint(), level);
			}
		}
	}

	/// <summary>
	/// Applies a level without comparing or broadcasting. Empty cells, dead buildings and other
	/// kinds are ignored.
	/// </summary>
	internal void SetLevelAt(Point cell, int level)
	{
		if (BuildingsByCell.TryGetValue(cell, out var building) && building?.HasHealth() == true && (building.Kind == StringTable.fb() || building.Kind == StringTable.fC()))
		{
			GameSession.ApplyLevel(building, level);
		}
	}

	/// <summary>
	/// Called from DrawBuildingEntry when a building has lost its health.
	/// </summary>
	private void CacheTowerValue(Building building, Point cell)
	{
		// A null dialog lets this go on. Only a dialog whose IsHost is false skips it.
		if (!this.HasPlayerAgents() || building == null || building.Kind != StringTable.fb() || ActiveDialog?.IsHost == false)
		{
			return;
		}
		int level = Math.Max(1, building.Lives);
		// The snapshot uses the same threshold and 750-based value that ApplyLevel grants at this
		// level, keyed by the building's cell.
		CellOwners[cell] = building.CaptureSnapshot(GameSession.ComputeThreshold(level), GameSession.ScaleByLevel(750L, level));
	}

	/// <summary>
	/// For each building chosen by the cached predicate, adds a bonus of Level2 clamped to 1..5 to
	/// Regen on every other living building of the same Group within EffectiveRange of its center.
	/// Bonuses from several sources stack: a building in range of sources with Level2 8 and 2 gains
	/// 5 + 2 = 7. Each call adds again.
	/// </summary>
	private void ScaleNeighbors()
	{
		// The predicate delegate is created once and kept in a static field. ToList takes a
		// snapshot before the loops read the dictionary again.
		List<Building> sources = BuildingsByCell.Values.Where(DelegateCache.matchActorThird ?? (DelegateCache.matchActorThird = DelegateCache.Instance.IsLivingCoreOrGate)).ToList();
		if (sources.Count == 0)
		{
			return;
		}

		foreach (Building source in sources)
		{
			int bonus = Math.Clamp(source.Level2, 1, 5);
			Vector2 from = source.GetCenter2();
			foreach (Building neighbor in BuildingsByCell.Values)
			{
				if (neighbor != null && neighbor.HasHealth() && neighbor != source && neighbor.Group == source.Group && Vector2.Distance(from, neighbor.GetCenter2()) <= source.EffectiveRange())
				{
					neighbor.Regen(neighbor.Regen() + bonus);
				}
			}
		}
	}

	/// <summary>
	/// Fills Particles with the LoreKey values other than LoreKey.A, ordered by RollLoreIndex, and
	/// moves RoomIndex back to the start of the new order.
	/// </summary>
	private void LoadEnemyOrder()
	{
		Array values = Enum.GetValues(typeof(LoreKey));
		Particles = (from key in values.Cast<LoreKey>()
			where key != LoreKey.A && key != LoreKey.A && key != LoreKey.A && key != LoreKey.A
			orderby RollLoreIndex(key)
			select key).ToList();
		RoomIndex = 0;
	}

	private void UpdateWaves(GameTime gameTime)
	{
		// Does nothing unless there is no dialog or a transition is active, and stops entirely
		// once the game is over.
		if (!this.IsNoDialog() && !this.IsTransitionActive() || IsGameOver2)
		{
			return;
		}

		// With IsTransitionActive set and a dialog whose IsHost is false, only the countdown runs and
		// building counters are cleared. It never advances the turn, moves score or grants rewards.
		bool isRemoteClient = IsTransitionActive() && ActiveDialog != null && !ActiveDialog.IsHost;
		if (BuildingsByCell == null)
		{
			return;
		}

		bool levelFinished = false;
		// On every fifth stage, stage 0 included, the offer panel opens once per cycle.
		// IsDeckDealt blocks a second opening until it is cleared when the next countdown begins,
		// and IsWavePaused holds the wave. Remote clients never open it.
		if (!isRemoteClient && ActionPanel != null && !ActionPanel.IsOpen() && !IsDeckDealt && stage % 5 == 0)
		{
			IsDeckDealt = true;
			IsWavePaused = true;
			List<MenuItem2> items = (HasActiveLayout() ? ActionPanel.BuildShopOffers() : ActionPanel.BuildPrimaryOffers());
			ActionPanel.Open(items);
		}

		if (IsWavePaused && !IsNoDialog())
		{
			IsWavePaused = false;
			Messages.Add(StringTable.iI());
			MessageTimes.Add(0f);
		}

		// Waves stay paused while IsWavePaused is set and IsNoDialog holds. The flag is cleared
		// only by the branch above, once IsNoDialog turns false.
		if (IsWavePaused && IsNoDialog())
		{
			return;
		}

		// In layout mode the wave needs a hero from GetCurrentScreen. Otherwise it needs a living
		// headquarters of kind fH. IsPendingStart records whether that check passed this frame.
		if (HasActiveLayout())
		{
			if (GetCurrentScreen() == null)
			{
				IsPendingStart = false;
				return;
			}

			IsPendingStart = true;
		}
		else
		{
			bool hasHeadquarters = false;
			// During a transition a headquarters of any group 0 or above counts. Otherwise only
			// the local player's group counts, with LocalPlayer.Level used as the group number.
			if (IsTransitionActive())
			{
				foreach (Building building in BuildingsByCell.Values)
				{
					if (building.Kind == StringTable.fH() && building.HasHealth() && building.Group >= 0)
					{
						hasHeadquarters = true;
						break;
					}
				}
			}
			else
			{
				int playerGroup = LocalPlayer.Level;
				foreach (Building building in BuildingsByCell.Values)
				{
					if (building.Kind == StringTable.fH() && building.HasHealth() && building.Group == playerGroup)
					{
						hasHeadquarters = true;
						break;
					}
				}
			}

			if (!hasHeadquarters)
			{
				IsPendingStart = false;
				return;
			}

			IsPendingStart = true;
		}

		// While counting down, an actionable ActiveDialog2 freezes everything, including the
		// timer.
		if (IsLoading && ActiveDialog2 != null && ActiveDialog2.IsActionable())
		{
			return;
		}

		// IsCursorVisible is set when AutoStartWaves is off. With no dialog the countdown waits
		// while it stays set. With a dialog the flag is dropped at once and the countdown goes on.
		if (IsCursorVisible)
		{
			if (IsNoDialog() && IsLoading)
			{
				return;
			}

			IsCursorVisible = false;
		}

		if (IsLoading)
		{
			TimeLimit -= gameTime.ElapsedGameTime.TotalSeconds;
			// levelLoaded makes the warning sound play once when 4 seconds or less remain. It is
			// cleared when the countdown ends.
			if (TimeLimit <= 4.0 && !levelLoaded)
			{
				levelLoaded = true;
				global::Effects2.AudioManager.PlaySoundAt(EffectHost.Effect03(), 1f, null, null, 5000f);
			}

			if (TimeLimit <= 0.0)
			{
				// In layout mode from stage 2 on, the countdown waits at zero until the command
				// bar has a choice for this stage. Meanwhile the hint panel is opened, or, with no
				// hint panel, the hero wave starts directly, but only while no hint panel,
				// shockwave targets or command bar are active. This repeats every frame until a
				// choice is recorded.
				if (HasActiveLayout() && CommandBar != null && stage >= 2 && !CommandBar.WasChosenAt(stage))
				{
					TimeLimit = 0.0;
					if (HintPanel?.IsOpen != true && !ShockwaveEffect.HasTargets && !CommandBar.IsOpen)
					{
						if (HintPanel != null)
						{
							HintPanel.Open(stage);
							return;
						}

						StartHeroWave(stage);
					}

					return;
				}

				if (CommandBar?.IsOpen == true)
				{
					TimeLimit = 0.0;
					return;
				}

				// These per-building counters are cleared on remote clients as well.
				foreach (Building building in BuildingsByCell.Values)
				{
					building.startTick = 0L;
					building.endTick = 0L;
					building.Duration = 0L;
					building.ResetSpiritUse();
					building.Streak = 0;
				}

				if (!isRemoteClient)
				{
					AdvanceTurn(stage);
					IsLevelActive = true;
					// The wave's score is banked: a target of 3000 with a value of 500 becomes
					// 3500, and the value resets to 0.
					ScoreTarget += ScoreValue;
					ScoreValue = 0;
					SaveRoguelikeRun(false);
				}

				IsLoading = false;
				levelLoaded = false;
			}

			return;
		}

		if (isRemoteClient)
		{
			return;
		}

		// Before the wave starts, layout mode waits while CanDamage is set and Invulnerable is
		// not. Otherwise the wave starts when ScoreValue reaches ActionLimit or a tile is
		// unlocked, and SpawnCooldown restarts so the wave's length can be timed.
		if (!ActionTaken)
		{
			if (HasActiveLayout() && CanDamage && !Invulnerable)
			{
				return;
			}

			if (ScoreValue >= ActionLimit || HasUnlockedTile())
			{
				ActionTaken = true;
				SpawnCooldown = 0f;
				Messages.Add(StringTable.ii());
				MessageTimes.Add(0f);
			}

			return;
		}

		SpawnCooldown += (float)gameTime.ElapsedGameTime.TotalSeconds;
		// A missing ActiveLevel counts as finished. Outside layout mode, a level that still has
		// enemies after 120 seconds is reset and treated as finished.
		levelFinished = ActiveLevel == null || !ActiveLevel.HasEnemies;
		if (!levelFinished && SpawnCooldown >= 120f && !HasActiveLayout())
		{
			ActiveLevel?.Reset();
			levelFinished = true;
		}

		if (!levelFinished)
		{
			return;
		}

		int finishedStage = stage;
		int baseReward = 1000;
		// With a board, finishing stage 300 or later ends the run instead of advancing.
		if (HasBoard() && finishedStage >= 300)
		{
			EndRunTimeout();
			return;
		}

		// In layout mode with turnEnded set, the stage repeats: stage is not incremented, no gold
		// is paid, and a different message is posted.
		bool repeatStage = HasActiveLayout() && turnEnded;
		if (!repeatStage)
		{
			stage++;
		}

		// The milestone test uses the stage just finished, not the incremented one.
		if (!repeatStage && HasActiveLayout() && LevelPlanner.IsMilestone(finishedStage))
		{
			ActiveDialog2?.RequestRestart();
		}

		IsLoading = true;
		IsCursorVisible = !EvvaBex.Settings.SettingsManager.Current.AutoStartWaves;
		ActionTaken = false;
		// The next countdown lasts 15 seconds in layout mode and 10 otherwise.
		TimeLimit = (HasActiveLayout() ? 15 : 10);
		IsLevelActive = false;
		IsDeckDealt = false;
		TickTimedEffect();
		DecayEffects();
		if (HasActiveLayout())
		{
			BoltEffects.Clear();
			OrbEffects.Reset();
			SpellEffects.ClearAll();
			BossController.ResetBossState();
			// The lobby is skipped on a repeated stage, on every fifth stage (where the offer
			// panel opens instead), and when GetIsReady holds and the finished stage is 30 or
			// more. When skipped, ResetState runs now. Otherwise it is passed to the lobby
			// instead.
			bool skipLobby = GetIsReady() && finishedStage >= 30;
			if (!repeatStage && !skipLobby && stage % 5 != 0 && Lobby != null)
			{
				Lobby.Open(stage, 1, new Action(ResetState), false);
			}
			else
			{
				ResetState();
			}
		}

		Hud2?.Close();
		if (!repeatStage)
		{
			// The base reward of 1000 may be raised by the hero's BoostAttack. When it differs,
			// the message also shows the extra part, so a reward of 1200 shows 1200 and 200.
			int reward = ((HasActiveLayout() && player != null) ? player.BoostAttack(baseReward) : baseReward);
			LocalPlayer.Gold += reward;
			Messages.Add((reward == baseReward) ? (StringTable.iJ() + baseReward + StringTable.ij()) : (StringTable.iJ() + reward + StringTable.iK() + (reward - baseReward) + StringTable.cd()));
			MessageTimes.Add(0f);
			player?.LevelUp();
			// Skill points are not granted after stage 0, nor when a dialog is shown outside a
			// transition.
			if (finishedStage > 0 && (IsNoDialog() || IsTransitionActive()))
			{
				LocalPlayer.SkillPoints += 5;
				Messages.Add(StringTable.dT());
				MessageTimes.Add(0f);
			}
		}
		else
		{
			Messages.Add(StringTable.ik() + finishedStage + StringTable.iL());
			MessageTimes.Add(0f);
		}

		if (IsTransitionActive() && ActiveDialog?.IsHost == true)
		{
			// The host sends the finished stage, new stage and base reward so clients can follow.
			ActiveDialog.SendWaveSettings(finishedStage, stage, baseReward);
		}
	}

	/// <summary>
	/// With IsTransitionActive and a dialog, only IsHost and IsLevelActive together count.
	/// Otherwise a host dialog always counts as running, and a client dialog never does.
	/// </summary>
	private bool IsWaveRunning()
	{
		if (IsTransitionActive() && ActiveDialog != null)
		{
			return ActiveDialog.IsHost && IsLevelActive;
		}

		if (ActiveDialog?.IsHost == true)
		{
			return true;
		}

		if ((ActiveDialog == null || (ActiveDialog != null && ActiveDialog.IsHost)) && IsLevelActive)
		{
			return true;
		}

		return false;
	}

	public void AddLane(Vector2 from, Vector2 to, long damage)
	{
		// The projectile is added to the local player's list with fixed speed values.
		Projectile item = new Projectile(from, to, 1100f, 5500f, damage, textures.GetTexture282(), null);
		LocalPlayer.Projectiles.Add(item);
	}

	/// <summary>
	/// Answers true when the building or grid data is missing, and false when the position falls
	/// outside the kam array. Otherwise it checks whether the tile is TileKind.B. Position 130 with
	/// tile size 64 gives column 2. DrawBuildingEntry skips drawing living buildings for which this
	/// is false.
	/// </summary>
	private bool IsBlocked(Building building)
	{
		if (building == null || Grid == null || Grid.kam == null)
		{
			return true;
		}

		int column = (int)(building.Position.X / (float)Grid.GetTileSize());
		int row = (int)(building.Position.Y / (float)Grid.GetTileSize());
		if (column < 0 || row < 0 || column >= Grid.kam.GetLength(0) || row >= Grid.kam.GetLength(1))
		{
			return false;
		}

		return Grid.kam[column, row] == TileKind.B;
	}

	public void DrawWorld()
	{
		// Dead cells are only collected here and removed at the end. Removing entries from a
		// Dictionary while a foreach walks it throws InvalidOperationException.
		List<Point> removed = DirtyCells;
		removed.Clear();
		Buildings.Clear();
		// Tints each neighbor cell of a living, stationary pending entity that lies inside the
		// grid. A living neighbor with a nonzero element gets its element color. Other cells get a
		// faint white. pulse swings between 0.7 and 1.0.
		if (GetPendingEntity() != null && GetPendingEntity().HasHealth() && !GetPendingEntity().IsMoving)
		{
			Point origin = GetPendingEntity().TilePoint();
			TimeSpan elapsed = GetElapsedTime();
			float pulse = (float)(Math.Sin((float)elapsed.TotalSeconds * 3f) * 0.15 + 0.85);
			for (int i = 0; i < neighborOffsets.Length; i++)
			{
				Point offset = neighborOffsets[i];
				Point cell = new Point(origin.X + offset.X, origin.Y + offset.Y);
				if (cell.X < 0 || cell.Y < 0 || cell.X >= Grid.Width() || cell.Y >= Grid.Height())
				{
					continue;
				}

				if (BuildingsByCell.TryGetValue(cell, out var neighbor) && neighbor.HasHealth() && neighbor.PrimaryElement() != 0)
				{
					Color color = ElementSpread.ElementColor(neighbor.PrimaryElement());
					if (IsoGrid.IsometricEnabled)
					{
						IsoGrid.DrawTileFitted(spriteBatch, textures.GetTexture022(), cell.X, cell.Y, color * (0.35f * pulse));
						continue;
					}

					Rectangle cellRect = new Rectangle(cell.X * Grid.GetTileSize(), cell.Y * Grid.GetTileSize(), Grid.GetTileSize(), Grid.GetTileSize());
					spriteBatch.Draw(textures.GetTexture01(), cellRect, color * (0.25f * pulse));
					int border = 3;
					spriteBatch.Draw(textures.GetTexture01(), new Rectangle(cellRect.X, cellRect.Y, cellRect.Width, border), color * (0.6f * pulse));
					spriteBatch.Draw(textures.GetTexture01(), new Rectangle(cellRect.X, cellRect.Bottom - border, cellRect.Width, border), color * (0.6f * pulse));
					spriteBatch.Draw(textures.GetTexture01(), new Rectangle(cellRect.X, cellRect.Y, border, cellRect.Height), color * (0.6f * pulse));
					spriteBatch.Draw(textures.GetTexture01(), new Rectangle(cellRect.Right - border, cellRect.Y, border, cellRect.Height), color * (0.6f * pulse));
				}
				else if (IsoGrid.IsometricEnabled)
				{
					IsoGrid.DrawTileFitted(spriteBatch, textures.GetTexture022(), cell.X, cell.Y, Color.White * (0.1f * pulse));
				}
				else
				{
					Rectangle emptyRect = new Rectangle(cell.X * Grid.GetTileSize(), cell.Y * Grid.GetTileSize(), Grid.GetTileSize(), Grid.GetTileSize());
					spriteBatch.Draw(textures.GetTexture01(), emptyRect, Color.White * (0.08f * pulse));
				}
			}
		}

		if (IsoGrid.IsometricEnabled && GetPendingEntity() != null && GetPendingEntity().HasHealth() && !GetPendingEntity().IsMoving)
		{
			IsoGrid.DrawTileAtPosition(spriteBatch, textures.GetTexture022(), GetPendingEntity().Position.X, GetPendingEntity().Position.Y, Color.LimeGreen * 0.6f);
		}

		if (hoveredCell.HasValue && LocalPlayer != null)
		{
			TimeSpan highlightTime = GetElapsedTime();
			// glow runs from 0 to 1, so the gold alpha runs from 0.35 to 0.65.
			float glow = (float)(Math.Sin((float)highlightTime.TotalSeconds * 4f) * 0.5 + 0.5);
			Color highlightColor = Color.Gold * (0.35f + 0.3f * glow);
			// Highlights the local group's living buildings whose Destination lies in the hovered
			// cell.
			foreach (Building building in BuildingsByCell.Values)
			{
				if (building == null || !building.HasHealth() || building.Group != LocalPlayer.Level || !building.Destination.HasValue || !(new Point((int)(building.Destination.Value.X / (float)Grid.GetTileSize()), (int)(building.Destination.Value.Y / (float)Grid.GetTileSize())) == hoveredCell.Value))
				{
					continue;
				}

				if (IsoGrid.IsometricEnabled)
				{
					IsoGrid.DrawTileAtPosition(spriteBatch, textures.GetTexture022(), building.Position.X, building.Position.Y, highlightColor);
				}
				else
				{
					spriteBatch.Draw(textures.GetTexture01(), new Rectangle((int)building.Position.X, (int)building.Position.Y, Grid.GetTileSize(), Grid.GetTileSize()), highlightColor);
				}
			}
		}

		DrawTimedMarkers(spriteBatch);
		if (!IsoGrid.IsometricEnabled)
		{
			FenceRenderer.DrawLeadingEdges(spriteBatch);
		}

		if (ActiveLevel != null)
		{
			ActiveLevel.DrawShadows(spriteBatch);
		}

		// In isometric mode buildings are ordered by depth (X + Y) / tileSize. Index records the
		// insertion order for pieceComparer. Sequences and TileEntries are reused lists that are
		// cleared each frame.
		bool depthSorted = IsoGrid.IsometricEnabled && Grid != null;
		float drawnDepth = float.NegativeInfinity;
		if (depthSorted)
		{
			Sequences.Clear();
			float inverseTileSize = 1f / (float)Grid.GetTileSize();
			int index = 0;
			foreach (KeyValuePair<Point, Building> entry in BuildingsByCell)
			{
				if (entry.Value != null)
				{
					Sequences.Add(new TileEntry
					{
						Weight = (entry.Value.Position.X + entry.Value.Position.Y) * inverseTileSize,
						Index = index++,
						Entry = entry
					});
				}
			}

			Sequences.Sort(pieceComparer);
			TileEntries.Clear();
			foreach (TileEntry sorted in Sequences)
			{
				TileEntries.Add(sorted.Entry);
			}
		}

		if (depthSorted)
		{
			foreach (KeyValuePair<Point, Building> entry in TileEntries)
			{
				// drawnDepth tracks how far the grid boundary has been drawn, so boundary slices
				// interleave with buildings in depth order.
				DrawBuildingEntry(entry, true, removed, ref drawnDepth);
			}
		}
		else
		{
			foreach (KeyValuePair<Point, Building> entry in BuildingsByCell)
			{
				DrawBuildingEntry(entry, false, removed, ref drawnDepth);
			}
		}

		if (!IsoGrid.IsometricEnabled)
		{
			FenceRenderer.DrawTrailingEdges(spriteBatch);
		}

		if (depthSorted)
		{
			// Draws whatever boundary lies past the deepest building.
			Grid.DrawBoundaryRange(spriteBatch, drawnDepth, float.PositiveInfinity);
			drawnDepth = float.PositiveInfinity;
		}

		// Read before the loop, so a zero or negative wheelZoom is reset to 0.85 only after this
		// frame's blasts are flushed.
		bool resetGlow = wheelZoom <= 0f;
		foreach (Building building in BuildingsByCell.Values)
		{
			if (building.HasHealth() && (IsBlocked(building) || building.HasProjectiles()))
			{
				building.FlushBlasts(spriteBatch);
			}
		}

		if (resetGlow)
		{
			wheelZoom = 0.85f;
		}

		foreach (Point cell in removed)
		{
			// Each removed cell is announced through the dialog before it is deleted locally.
			if (GetInstance().ActiveDialog != null)
			{
				GetInstance().ActiveDialog.SendObjectRemove(cell);
			}

			BuildingsByCell.Remove(cell);
		}
	}

	private void DrawBuildingEntry(KeyValuePair<Point, Building> entry, bool depthSorted, List<Point> removed, ref float drawnDepth)
	{
		// A building with no health is released from the encounter, its tower value is cached and
		// its effect applied, stored items may be recovered, and its cell is queued for removal.
		if (!entry.Value.HasHealth())
		{
			Encounter?.ReleaseBuilding(entry.Value, entry.Key);
			CacheTowerValue(entry.Value, entry.Key);
			ApplyEffect(entry.Value, entry.Key);
			if (entry.Value.Kind == StringTable.fc() && entry.Value.Group == LocalPlayer.Level && entry.Value.Effects2.Count > 0)
			{
				int recovered = 0;
				foreach (global::Items.ItemDefinition item in entry.Value.Effects2)
				{
					// Recovery stops at 50 items: with 47 held and 5 stored, 3 are recovered and 2
					// are lost.
					if (LocalPlayer.Items.Count >= 50)
					{
						break;
					}

					LocalPlayer.Items.Add(item);
					recovered++;
				}

				int lost = entry.Value.Effects2.Count - recovered;
				entry.Value.Effects2.Clear();
				Hud?.J();
				Messages.Add((lost > 0) ? (StringTable.il() + entry.Value.FallbackLabel + StringTable.iM() + recovered + StringTable.iN() + lost + StringTable.@in()) : (StringTable.il() + entry.Value.FallbackLabel + StringTable.iM() + recovered + StringTable.im()));
				MessageTimes.Add(0f);
			}

			PopupEffect.Spawn(entry.Value);
			removed.Add(entry.Key);
			if (entry.Value.Kind == StringTable.ee())
			{
				entry.Value.IncomeMultiplier = 1f;
			}

			// Losing the local group's headquarters ends the game, submits the ranked result and
			// saves.
			if (entry.Value.Kind == StringTable.fH() && entry.Value.Group == LocalPlayer.Level)
			{
				Mode = Alignment.Ended;
				SubmitRankedResult(false);
				TrySave(IsGameOver2);
			}
		}
		else
		{
			if (!IsBlocked(entry.Value))
			{
				return;
			}

			// In depth-sorted mode the building goes into Buildings instead of being drawn here,
			// after the boundary is drawn up to its depth.
			if (depthSorted)
			{
				float depth = (entry.Value.Position.X + entry.Value.Position.Y) / (float)Grid.GetTileSize();
				if (depth > drawnDepth)
				{
					Grid.DrawBoundaryRange(spriteBatch, drawnDepth, depth);
					drawnDepth = depth;
				}

				Buildings.Add(entry.Value);
				return;
			}

			DrawBuilding(entry.Value);
		}
	}

	private void DrawBuilding(Building building)
	{
		// The pending entity gets a green overlay. In isometric mode kind fC gets none.
		building.Draw(spriteBatch);
		if (building == GetPendingEntity())
		{
			if (IsoGrid.IsometricEnabled)
			{
				if (building.Kind != StringTable.fC())
				{
					IsoGrid.DrawTileAtPosition(spriteBatch, textures.GetTexture022(), building.Position.X, building.Position.Y, Color.LimeGreen * 0.35f);
				}
			}
			else
			{
				Rectangle destinationRectangle = new Rectangle((int)building.Position.X, (int)building.Position.Y, Grid.GetTileSize(), Grid.GetTileSize());
				spriteBatch.Draw(textures.GetTexture01(), destinationRectangle, Color.LimeGreen * 0.1f);
			}
		}
	}

	public void AddTower(Point cell, string kind, int group, int index, bool amplify, float amount)
	{
		// Kinds fb and fC skip the board and walkability checks. Other kinds are refused on board
		// cells and on cells walkable for the group.
		bool isBase = kind == StringTable.fb() || kind == StringTable.fC();
		if (!isBase)
		{
			if (IsBoardCell(cell))
			{
				return;
			}

			if (IsWalkable(cell, group))
			{
				return;
			}
		}

		if (CanSpawnEnemies() && kind == StringTable.HP())
		{
			return;
		}

		// While enemies can spawn, buildings for groups 0 and up are refused unless autoplay is
		// on.
		if (CanSpawnEnemies() && !isAutoPlay && group >= 0)
		{
			return;
		}

		// An occupied cell is never replaced. The call simply does nothing.
		if (!BuildingsByCell.ContainsKey(cell))
		{
			// The building's position is the cell's top-left corner in pixels.
			Vector2 from = new Vector2(cell.X * Grid.GetTileSize(), cell.Y * Grid.GetTileSize());
			Texture2D texture = GetBuildingTexture(kind);
			Building value = new Building((int)from.X, (int)from.Y, kind, texture, null);
			value.Group = group;
			value.TilePoint(cell);
			value.CurrentIndex = index;
			if (amplify)
			{
				value.Amplify(amount);
			}

			ExtendLifetime(value);
			BuildingsByCell.Add(cell, value);
		}
	}

	public void RegisterTower(Building building)
	{
		AnimationQueue.Open(building);
	}

	/// <summary>
	/// True while the AnimationQueue that RegisterTower opens is still open. SpawnHero closes it.
	/// </summary>
	internal bool HasPendingAction()
	{
		return AnimationQueue.IsOpen;
	}

	/// <summary>
	/// Once the board is ready this always answers true. Panels that are null count as closed.
	/// </summary>
	internal bool AnyPanelOpen()
	{
		if (!IsBoardReady())
		{
			return AnimationQueue?.IsOpen == true || ClickHandler?.IsOpen == true || Collision?.IsOpen == true || Economy?.IsOpen() == true || Hud3?.IsOpen == true || OverlayMenu?.IsOpen == true || Leaderboard?.IsOpen == true || helmet?.IsOpen == true || Tutorial?.IsEnabled == true || AnimationPlayer?.IsOpen == true || BannerOverlay?.IsOpen() == true || MusicPlayer?.IsOpen == true || EventBanner?.IsOpen == true || CommandBar?.IsOpen == true || HintPanel?.IsOpen == true || Sound?.IsOpen() == true || ScoreBoard?.IsOpen() == true || quests?.IsActive == true || ActionPanel?.IsOpen() == true || (Lobby?.IsShowing).GetValueOrDefault();
		}

		return true;
	}

	public void QueueTower(Building building)
	{
		if (!HasBoard())
		{
			ClickHandler.Show(building);
		}
	}

	public void SpawnHero(EvvaBex.HeroClass heroClass, Building home)
	{
		// Needs a grid, and also a home building unless in layout mode. While enemies can spawn,
		// the call is refused with a message.
		if (Grid == null || (home == null && !HasActiveLayout()))
		{
			return;
		}

		if (CanSpawnEnemies())
		{
			Messages.Add(StringTable.Ei());
			MessageTimes.Add(0f);
			return;
		}

		Vector2 vector = ((home != null) ? HeroPosition(home) : Grid.GetCenterPosition());
		player = new Caster(heroClass, vector, home);
		player.SetLevel(LocalPlayer.Level);
		FallbackScreen = null;
		// retryCount (the pending hero level) is set by TryUpgradeHero and is used once. A value of 1 or less leaves
		// the level unchanged.
		if (retryCount > 1)
		{
			player.SetLevel2(retryCount);
			retryCount = 0;
		}

		if (HasActiveLayout())
		{
			ToastOverlay.Reset();
			player.UnlockReadyAbilities(false);
			Upgrade upgrade = ((player.AbilityKeys[0] != null) ? UpgradeCatalog.FindByName(player.AbilityKeys[0]) : null);
			if (upgrade != null)
			{
				Messages.Add(StringTable.iO() + upgrade.Description + StringTable.io());
				MessageTimes.Add(0f);
			}
		}

		Messages.Add(StringTable.iO() + player.GetClassName() + StringTable.iP());
		MessageTimes.Add(0f);
		// Sends the class, position and inventory so peers can mirror the new hero.
		ActiveDialog?.SendHeroClass(LocalPlayer.Level, (byte)heroClass, vector);
		ActiveDialog?.SendInventory(LocalPlayer.Level, player);
		if (HasActiveLayout())
		{
			AnimationQueue.Close();
			SetAimMode(true);
			// The first hero before any active level opens the lobby once. isClosing guards
			// repeats, and the lobby gets two waves when HasBossLevelFour holds.
			if (!isClosing && !IsLevelActive && stage <= 1)
			{
				isClosing = true;
				int waveCount = (HasBossLevelFour() ? 2 : 1);
				Messages.Add((waveCount > 1) ? StringTable.iQ() : StringTable.ip());
				MessageTimes.Add(0f);
				Lobby?.Open(Math.Max(1, stage), waveCount, null, true);
			}
		}
	}

	/// <summary>
	/// Costs 100000 coins. The hero's abilities go back to the inventory. Its level is kept in
	/// retryCount for the next SpawnHero.
	/// </summary>
	internal bool TryUpgradeHero()
	{
		Caster hero = GetCurrentScreen();
		if (hero == null)
		{
			Messages.Add(StringTable.iq());
			MessageTimes.Add(0f);
			return false;
		}

		if (LocalPlayer.Gold < 100000)
		{
			Messages.Add(StringTable.iR() + 100000.ToString(StringTable.DO()) + StringTable.Bm());
			MessageTimes.Add(0f);
			return false;
		}

		LocalPlayer.Gold -= 100000;
		// The level is read before the hero is dropped, and player is cleared so the next
		// SpawnHero creates a fresh hero.
		retryCount = hero.GetLevel2();
		foreach (global::Items.ItemDefinition item in hero.Abilities)
		{
			LocalPlayer.Items.Add(item);
		}

		CloseOverlay();
		player = null;
		FallbackScreen = null;
		Messages.Add(StringTable.iO() + hero.GetClassName() + StringTable.ir() + retryCount + StringTable.iS());
		MessageTimes.Add(0f);
		return true;
	}

	/// <summary>
	/// Searches from the cell just below home, with 12 as the search argument, and returns that
	/// cell's center. Cell (3,5) with tile size 64 gives (224, 352).
	/// </summary>
	internal Vector2 HeroPosition(Building home)
	{
		Point point = Grid.FindNearestOpenCell(new Point(home.TilePoint().X, home.TilePoint().Y + 1), 12);
		return new Vector2(point.X * Grid.GetTileSize() + (float)Grid.GetTileSize() / 2f, point.Y * Grid.GetTileSize() + (float)Grid.GetTileSize() / 2f);
	}

	public void PlaceHeroCandidate()
	{
		// In layout mode the stored hero returns at the grid offset, and nothing is sent to peers.
		if (FallbackScreen != null)
		{
			if (HasActiveLayout())
			{
				Vector2 start = Grid.GetOffset2();
				FallbackScreen.Respawn(start);
				player = FallbackScreen;
				FallbackScreen = null;
				SetAimMode(true);
				Messages.Add(StringTable.iO() + player.GetClassName() + StringTable.@is());
				MessageTimes.Add(0f);
				return;
			}

			Building home = FallbackScreen.GetCaster();
			// A home that died or left the dictionary is replaced by the first building passing
			// IsOwnLivingDefenseAlt. If none passes, FallbackScreen is kept for a later call.
			if (home == null || !home.HasHealth() || !BuildingsByCell.ContainsValue(home))
			{
				home = BuildingsByCell.Values.FirstOrDefault((Building building) => IsOwnLivingDefenseAlt(building));
				if (home == null)
				{
					return;
				}

				FallbackScreen.SetCaster(home);
			}

			Vector2 vector = HeroPosition(home);
			FallbackScreen.Respawn(vector);
			player = FallbackScreen;
			FallbackScreen = null;
			Messages.Add(StringTable.iO() + player.GetClassName() + StringTable.@is());
			MessageTimes.Add(0f);
			ActiveDialog?.SendHeroClass(LocalPlayer.Level, (byte)player.GetHeroClass(), vector);
			ActiveDialog?.SendInventory(LocalPlayer.Level, player);
		}
	}

	/// <summary>
	/// Works only while the hero is within 7 tiles of the focused building's center. Leaving that
	/// range clears both timers. focusTimer carries the fractional units between frames.
	/// focusDuration limits the floating text to once per second.
	/// </summary>
	private void UpdateHeroAura(float elapsed)
	{
		Building source = focusedBuilding;
		if (!HasActiveLayout() || source == null || !source.HasHealth())
		{
			return;
		}

		Caster hero = player;
		bool isCorrupted = BiomeData.CurrentBiome?.IsCorrupted ?? false;
		// Outside a corrupted biome nothing happens once elapsed ticks have reached spawn ticks.
		if (hero == null || hero.IsDead2() || (!isCorrupted && hero.GetElapsedTicks() >= hero.GetSpawnTicks()))
		{
			focusTimer = 0f;
			focusDuration = 0f;
			return;
		}

		float tileSize = Grid.GetTileSize();
		Vector2 center = source.Position + new Vector2(tileSize / 2f, tileSize / 2f);
		float radius = 7f * tileSize;
		if (Vector2.DistanceSquared(hero.Position, center) > radius * radius)
		{
			focusTimer = 0f;
			focusDuration = 0f;
			return;
		}

		if (isCorrupted)
		{
			// Corruption drains 2% of the current ticks per second but never below half the spawn
			// ticks, and never below 1. With 1000 ticks and 1200 spawn ticks, the floor is 600 and
			// about 20 ticks drain each second.
			long floor = Math.Max(1L, hero.GetSpawnTicks() / 2);
			if (hero.GetElapsedTicks() <= floor)
			{
				return;
			}

			focusTimer += (float)(hero.GetElapsedTicks() * 0.02) * elapsed;
			long drained = (long)focusTimer;
			if (drained > 0)
			{
				focusTimer -= drained;
				hero.SetElapsedTicks(Math.Max(floor, hero.GetElapsedTicks() - drained));
			}

			focusDuration -= elapsed;
			if (focusDuration <= 0f)
			{
				focusDuration = 1f;
				FloatingTextManager.Show(StringTable.iT(), StringTable.it(), hero.Position, new Color(200, 80, 235), false, false, null, false, false, 1f, false, 0f);
				ParticleSystem particleSystem = GetParticleSystem();
				particleSystem?.SpawnUpwardParticles(hero.Position, 6, new Color(160, 60, 200), 0.7f, 1f);
			}
		}
		else
		{
			// Adds 1000 units per second, capped at spawn ticks. A frame of 0.016 seconds adds 16.
			focusTimer += 1000f * elapsed;
			long healed = (long)focusTimer;
			if (healed > 0)
			{
				focusTimer -= healed;
				hero.SetElapsedTicks(Math.Min(hero.GetSpawnTicks(), hero.GetElapsedTicks() + healed));
			}

			focusDuration -= elapsed;
			if (focusDuration <= 0f)
			{
				focusDuration = 1f;
				FloatingTextManager.Show(StringTable.iT(), StringTable.iU(), hero.Position, Color.LimeGreen, false, false, null, false, false, 1f, false, 0f);
				GetParticleSystem()?.SpawnExplosionParticles(hero.Position, 8, new Color(120, 255, 150), 0.8f);
			}
		}
	}

	internal void ShowBlastEffect(Enemy enemy)
	{
		Building guard = GuardEnemy;
		if (guard != null && IsInventoryOpen && IsLevelActive)
		{
			// Gold never drops below zero. guardIndex gives each text a new key so texts don't
			// replace each other.
			LocalPlayer.Gold = Math.Max(0, LocalPlayer.Gold - 10);
			Vector2 center = guard.Position + new Vector2((float)Grid.GetTileSize() / 2f, (float)Grid.GetTileSize() / 2f);
			string key = StringTable.iu() + guardIndex++;
			string text = StringTable.bZ() + 10 + StringTable.iV();
			FloatingTextManager.Show(key, text, center + new Vector2(0f, -140f), new Color(255, 200, 60), false, false, null, false, false, 1.3f, false, 0f);
			GetParticleSystem()?.SpawnGlowingExplosionParticles(center, 6, Color.Gold, 0.7f);
		}
	}

	internal void StartHeroWave(int level)
	{
		// Runs only in layout mode with a grid in editing state.
		if (!HasActiveLayout() || Grid == null || !Grid.IsEditing())
		{
			return;
		}

		if (player == null || player.IsDead2())
		{
			// Without a living hero, the checkpoint goes to the first visible slot's lane, or lane
			// 3 when there are none.
			LevelPlanner.Slot[] slots = Lighting.GetVisibleSlots(level);
			Lighting.SetCheckpoint(level, (slots.Length != 0) ? slots[0].Lane : 3);
			CommandBar?.Apply(Setting.A, level);
			return;
		}

		BannerOverlay?.Close();
		MusicPlayer?.Close();
		EventBanner?.Close();
		// UpdateWaves does not start another hero wave while ShockwaveEffect has targets.
		ShockwaveEffect.Begin(level);
		player.Relocate(Grid.GetOffset());
		SetAimMode(true);
		Camera2?.MoveTo(player.Position);
		Messages.Add(LevelPlanner.IsMilestone(level) ? StringTable.iW() : StringTable.iv());
		MessageTimes.Add(0f);
	}
}
