/*
 * Part of the GameSession game class, covering three jobs: small nested data and filter types, the
 * step-by-step setup for each level mode, and the handlers that menus and panels call back into.
 * The nested filter classes keep one value, such as an owner group, a saved item or a target
 * building, that their predicate methods read. Each mode (standard, room, tutorial, skirmish, run,
 * battle) splits setup into reset, map build, tile allocation, spawner, UI and menu steps. Later
 * steps read the Grid built earlier, so they must run in that order. MapLoader runs the same
 * sequence from a CustomMapData rather than a generated map. The handlers mostly set flags such as
 * pendingResize, isConfirmShown or loadedMap and then hand off to another GameSession method.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using EvvaBex;
using EvvaBex.Interfaces;
using EvvaBex.MapEditor;
using EvvaBex.SaveLoad;
using EvvaBex.Settings;
using LiteNetLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Myra;
using Myra.Graphics2D;
using Myra.Graphics2D.UI;
using App.Strings;

namespace Core;

public partial class GameSession : Game
{
	/// <summary>
	/// Plain mutable sprite data with no behaviour; whatever creates a particle fills in all the
	/// fields.
	/// </summary>
	private class Particle
	{
		public Vector2 Position;

		public Vector2 Origin;

		public float rotation;

		public Color tint;

		public float depth;

		public float scaleX;

		public float scaleY;

		public float velocityX;

		public float velocityY;
	}

	private class Spark
	{
		public Vector2 Anchor;

		public float width;

		public float height;

		public float offsetX;

		public float offsetY;

		public Color textColor;
	}

	private class Ember
	{
		public Vector2 Center;

		public float radius;

		public float startAngle;

		public float sweep;

		public float thickness;

		public float speed;

		public int segments;
	}

	private sealed class LabelData
	{
		public string title;

		public string subtitle;

		public float scale;

		public bool isVisible;

		public string footer;

		public Color labelColor;

		public Vector2 labelPosition;

		public string[] lines;

		public Color[] lineColors;

		public Vector2[] linePositions;
	}

	[Serializable]
	private sealed class DelegateCache
	{
		/// <summary>
		/// A single shared instance whose instance methods get bound into the static delegate
		/// fields below.
		/// </summary>
		public static readonly DelegateCache Instance = new DelegateCache();

		/// <summary>
		/// These static fields cache delegates so a bound method is created once and reused;
		/// ToggleMusicMute shows the pattern with onSettingsUpdated.
		/// </summary>
		public static Action<float> onVolumeChanged;

		public static Action<GameSettings> onSettingsUpdated;

		public static Action onPlain;

		public static Func<global::App.Rendering.Building, bool> matchActor;

		public static Action<GameSettings> onToggleMusic;

		public static Predicate<global::App.Rendering.Building> matchActorPredicate;

		public static Action<string> onTextChanged;

		public static Action<bool> onFlagChanged;

		public static Action<string> onTextUpdated;

		public static Action<bool> onFlagUpdated;

		public static Func<char, bool> isCharPrintable;

		public static Func<char, bool> isCharValid;

		public static Func<global::App.Rendering.Building, bool> matchActorAlt;

		public static Func<global::App.Rendering.Building, bool> matchActorOther;

		public static Func<global::App.Rendering.Building, bool> matchActorThird;

		public static Func<global::Effects2.LoreKey, bool> hasFlag;

		public static Comparison<global::Items.ItemDefinition> compareItems;

		internal void SetSfxVolume(float volume)
		{
			global::Effects2.AudioManager.SetSfxVolume(volume);
		}

		internal void ToggleMusicMute()
		{
			// On the first call the ?? assignment binds FlipMusicMuted into onSettingsUpdated, and
			// later calls reuse the stored delegate.
			SettingsManager.UpdateSetting(onSettingsUpdated ?? (onSettingsUpdated = Instance.FlipMusicMuted), false);
		}

		internal void FlipMusicMuted(GameSettings settings)
		{
			settings.IsMusicMuted = !settings.IsMusicMuted;
		}

		internal bool IsTower(global::App.Rendering.Building building)
		{
			// Compares Kind with the value StringTable.eT() returns; the building must not be
			// null.
			return building.Kind == StringTable.eT();
		}

		internal void FlipMusicMutedAlt(GameSettings settings)
		{
			settings.IsMusicMuted = !settings.IsMusicMuted;
		}

		internal bool IsMissingOrDead(global::App.Rendering.Building building)
		{
			// A null building counts as missing and returns true; otherwise the result is the
			// inverse of HasHealth.
			if (building != null)
			{
				return !building.HasHealth();
			}
			return true;
		}

		/// <summary>
		/// Accepts its argument and does nothing, so it can be passed wherever a callback of this
		/// signature is needed.
		/// </summary>
		internal void IgnoreText(string text)
		{
		}

		internal void IgnoreFlag(bool flag)
		{
		}

		internal void IgnoreTextAlt(string text)
		{
		}

		internal void IgnoreFlagAlt(bool flag)
		{
		}

		internal bool IsAddressChar(char c)
		{
			// Accepts anything char.IsLetterOrDigit accepts, plus '.', ':' and '-'; for example
			// 'a' and '7' pass and '_' or ' ' fail.
			if (!char.IsLetterOrDigit(c) && c != '.' && c != ':')
			{
				return c == '-';
			}
			return true;
		}

		internal bool IsPrintableAscii(char c)
		{
			// Inclusive range from space (0x20) to '~' (0x7E); control characters such as '\t' and
			// every character above '~' return false.
			if (c >= ' ')
			{
				return c <= '~';
			}
			return false;
		}

		internal bool IsLivingCoreWithGroup(global::App.Rendering.Building building)
		{
			// All three must hold: matching Kind, HasHealth, and a Group of zero or more, so
			// negative groups never match. No null check, so the building must be non-null.
			if (building.Kind == StringTable.fH() && building.HasHealth())
			{
				return building.Group >= 0;
			}
			return false;
		}

		internal bool IsLivingTower(global::App.Rendering.Building building)
		{
			if (building.HasHealth())
			{
				return building.Kind == StringTable.eT();
			}
			return false;
		}

		internal bool IsLivingCoreOrGate(global::App.Rendering.Building building)
		{
			// Null or dead buildings return false; a living one matches when Kind equals either
			// StringTable.fH() or StringTable.ahH().
			if (building != null && building.HasHealth())
			{
				if (building.Kind != StringTable.fH())
				{
					return building.Kind == StringTable.ahH();
				}
				return true;
			}
			return false;
		}

		internal bool IsNotDefault(global::Effects2.LoreKey key)
		{
			// True for every key except LoreKey.A.
			return key != global::Effects2.LoreKey.A;
		}

		internal int CompareTowermancerFirst(global::Items.ItemDefinition first, global::Items.ItemDefinition second)
		{
			// Returns second's flag minus first's flag, so items whose Traits equal exactly
			// ItemTrait.Towermancer sort first. For example, first Towermancer and second not
			// gives 0 - 1 = -1; two of the same kind give 0.
			return ((second.Traits == ItemTrait.Towermancer) ? 1 : 0) - ((first.Traits == ItemTrait.Towermancer) ? 1 : 0);
		}

		internal int CompareDrawEntries(DrawEntry first, DrawEntry second)
		{
			// Ascending by Scale, the value QueueDrawEntry computes for each entry.
			return first.Scale.CompareTo(second.Scale);
		}

		internal int CompareTileEntries(TileEntry first, TileEntry second)
		{
			// Ascending by Weight, with ties broken by Index; for example (Weight 2, Index 5) vs
			// (Weight 2, Index 3) returns positive, so the second comes first.
			if (first.Weight == second.Weight)
			{
				return first.Index.CompareTo(second.Index);
			}
			return first.Weight.CompareTo(second.Weight);
		}
	}

	/// <summary>
	/// savedItem must be set before any predicate runs; each one compares the tuple's second string
	/// with savedItem.AbilityName.
	/// </summary>
	private sealed class AbilityFilter
	{
		public RoguelikeSavedItem savedItem;

		internal bool MatchesAbility((Func<Callback>, string, string) a)
		{
			return a.Item2 == savedItem.AbilityName;
		}

		internal bool MatchesAbilityAlt((Func<Callback>, string, string) a)
		{
			return a.Item2 == savedItem.AbilityName;
		}

		internal bool MatchesAbilityThird((Func<Callback>, string, string) a)
		{
			return a.Item2 == savedItem.AbilityName;
		}
	}

	private sealed class OwnerFilter
	{
		/// <summary>
		/// ownerGroup and abilityName are set by the code that builds the filter; every predicate
		/// also requires HasHealth and a Group equal to ownerGroup.
		/// </summary>
		public int ownerGroup;

		public string abilityName;

		internal bool IsOwnedTower(global::App.Rendering.Building building)
		{
			if (building.HasHealth() && building.Kind == StringTable.eT())
			{
				return building.Group == ownerGroup;
			}
			return false;
		}

		internal bool IsOwnedSupport(global::App.Rendering.Building building)
		{
			if (building.HasHealth() && building.Kind == StringTable.HO())
			{
				return building.Group == ownerGroup;
			}
			return false;
		}

		internal bool IsOwnedDefense(global::App.Rendering.Building building)
		{
			if (building.HasHealth() && building.Kind == StringTable.HP())
			{
				return building.Group == ownerGroup;
			}
			return false;
		}

		internal bool IsOwnedSpecial(global::App.Rendering.Building building)
		{
			if (building.HasHealth() && building.Group == ownerGroup)
			{
				// The Kind test here is delegated to IsSpecialKey instead of a single StringTable
				// value.
				return IsSpecialKey(building.Kind);
			}
			return false;
		}

		internal bool IsOwnedNamed(global::App.Rendering.Building building)
		{
			// Uses the stored abilityName as the Kind to match, so one filter can select any named
			// building kind.
			if (building.HasHealth() && building.Kind == abilityName)
			{
				return building.Group == ownerGroup;
			}
			return false;
		}
	}

	private sealed class SequenceStep
	{
		public Action onComplete;

		public string statusValue;

		public GameSession owner;

		/// <summary>
		/// Sets owner.Footer before running the callback, so onComplete already sees the new footer
		/// text. onComplete is invoked without a null check, so it must be set.
		/// </summary>
		internal void Run()
		{
			owner.Footer = statusValue;
			onComplete();
		}
	}

	private sealed class AutoStartSetter
	{
		public bool autoStart;

		/// <summary>
		/// Copies the stored flag into the settings object when the settings update runs this
		/// callback.
		/// </summary>
		internal void Apply(GameSettings settings)
		{
			settings.AutoStartWaves = autoStart;
		}
	}

	private sealed class InstanceMatch
	{
		public global::App.Rendering.Building target;

		internal bool Matches(KeyValuePair<Point, global::App.Rendering.Building> entry)
		{
			// Compares the dictionary entry's value with target using ==, so it finds the map slot
			// that holds this building.
			return entry.Value == target;
		}
	}

	private sealed class InstanceMatchTarget
	{
		public global::App.Rendering.Building target;

		internal bool Matches(KeyValuePair<Point, global::App.Rendering.Building> entry)
		{
			return entry.Value == target;
		}
	}

	private sealed class DuplicateCheck
	{
		public global::App.Rendering.Building reference;

		public InstanceMatchTarget targetHolder;

		internal bool IsDuplicateLink(global::App.Rendering.Building building)
		{
			// Matches buildings of Kind StringTable.fa() linked to the same target as
			// targetHolder.target, leaving out the reference building itself. targetHolder must be
			// non-null.
			if (building.Kind == StringTable.fa() && building.Link == targetHolder.target)
			{
				return building != reference;
			}
			return false;
		}

		internal bool Matches(KeyValuePair<Point, global::App.Rendering.Building> entry)
		{
			return entry.Value == reference;
		}
	}

	private sealed class InstanceMatchOther
	{
		public global::App.Rendering.Building reference;

		internal bool Matches(KeyValuePair<Point, global::App.Rendering.Building> entry)
		{
			return entry.Value == reference;
		}
	}

	private sealed class InstanceMatchAlt
	{
		public global::App.Rendering.Building reference;

		internal bool Matches(KeyValuePair<Point, global::App.Rendering.Building> entry)
		{
			return entry.Value == reference;
		}
	}

	private sealed partial class MapLoader
	{
		/// <summary>
		/// Owner and MapData must both be set before any step runs. PrepareGrid has to come first
		/// because every later step reads Owner.Grid.
		/// </summary>
		public GameSession Owner;

		public CustomMapData MapData;

		internal void PrepareGrid()
		{
			// Clears the previous level state and makes a camera sized to the current viewport
			// before the new TileMap replaces the old grid.
			Owner.Mode = Alignment.Default;
			Owner.mapEditor?.Hide();
			Owner.ResetLevel();
			Owner.Effects.Clear();
			Owner.Camera2 = new GameCamera(Owner.GraphicsDevice.Viewport);
			Owner.Embers.Clear();
			Owner.showMessage = false;
			Owner.Grid = new TileMap(Owner.Content, Owner.GraphicsDevice);
			// Both the main grid and the sub-grid come from the saved map data; the grid is then
			// marked built and its tiles reset.
			Owner.Grid.LoadTilesWithObstacles(MapData.GetGridAsArray(), MapData.GetSubGridAsArray());
			Owner.Grid.IsBuilt = true;
			Owner.Grid.ResetTiles();
		}

		internal void LoadTmx()
		{
			// An empty or whitespace TmxPath skips the TMX load; the result of TryLoadMap is not
			// checked.
			if (!string.IsNullOrWhiteSpace(MapData.TmxPath))
			{
				Owner.Grid.TryLoadMap(MapData.TmxPath, Owner.GraphicsDevice);
			}
		}

		internal void PlaceMobSpawners()
		{
			// Clears the old spawner areas so only this map's points remain.
			Owner.Grid.DecorBounds.Clear();
			foreach (PointData mobSpawner in MapData.MobSpawners)
			{
				Point point = mobSpawner.ToPoint();
				if (point.X >= 0 && point.Y >= 0)
				{
					// Turns a tile coordinate into a pixel rectangle one tile in size; with a tile
					// size of 32, point (3, 5) becomes Rectangle(96, 160, 32, 32). A repeated
					// point overwrites the same key, and points with a negative coordinate are
					// skipped.
					Owner.Grid.DecorBounds[point] = new Rectangle(point.X * Owner.Grid.GetTileSize(), point.Y * Owner.Grid.GetTileSize(), Owner.Grid.GetTileSize(), Owner.Grid.GetTileSize());
				}
			}
			if (Owner.Grid.DecorBounds.Count != 0)
			{
				return;
			}
			// Fallback when the map lists no usable spawner: scans the interior (border columns
			// and rows left out) column by column and takes the first cell whose grid value is 0.
			// The inner break ends the row loop and the count check ends the column loop. If no
			// cell is 0, DecorBounds stays empty.
			for (int i = 1; i < Owner.Grid.GetWidth() - 1; i++)
			{
				for (int j = 1; j < Owner.Grid.GetHeight() - 1; j++)
				{
					if (Owner.Grid.grid[i, j] == 0)
					{
						Point key = new Point(i, j);
						Owner.Grid.DecorBounds[key] = new Rectangle(i * Owner.Grid.GetTileSize(), j * Owner.Grid.GetTileSize(), Owner.Grid.GetTileSize(), Owner.Grid.GetTileSize());
						break;
					}
				}
				if (Owner.Grid.DecorBounds.Count > 0)
				{
					break;
				}
			}
		}

		internal void PlacePlayerSpawns()
		{
			// Connectors is cleared first, so only this map's non-negative spawn points are kept.
			Owner.Grid.Connectors.Clear();
			foreach (PointData playerSpawn in MapData.PlayerSpawns)
			{
				Point point = playerSpawn.ToPoint();
				if (point.X >= 0 && point.Y >= 0)
				{
					Owner.Grid.Connectors.Add(point);
				}
			}
			// Decorations are applied only when the map has some; a null or empty list leaves the
			// grid's decorations as they are.
			if (MapData.Decorations != null && MapData.Decorations.Count > 0)
			{
				Owner.Grid.SetDecorations(MapData.Decorations);
			}
		}

		internal void CreateSpawner()
		{
			// tileKinds is sized from the grid's width and height. The spawner takes DecorBounds,
			// so PlaceMobSpawners must run before this step.
			Owner.tileKinds = new global::Effects2.TileKind[Owner.Grid.GetWidth(), Owner.Grid.GetHeight()];
			Owner.Grid.BuildRoomRects();
			Owner.ActiveLevel = new global::Effects2.EnemySpawner(Owner.Grid.DecorBounds);
			Owner.RefreshEncounter();
		}

		internal void CreateInterface()
		{
			// A one-pixel white texture, passed to InventoryPanel as overlayTexture.
			Owner.overlayTexture = new Texture2D(Owner.GraphicsDevice, 1, 1);
			Owner.overlayTexture.SetData(new Color[1] { Color.White });
			Owner.chatPanelVisible = true;
			// Unlike the generated-level UI steps, this one creates no Minimap or
			// LeaderboardOverlay.
			Owner.Board = new global::Menus.InventoryPanel(Owner.overlayTexture, Owner.ScreenWidth, Owner.ScreenHeight, new Color(33, 28, 28), Owner.textures, Owner.Font);
			Owner.Quest = new global::Menus.DifficultyMenu(Owner.Font, Owner.textures, false, false);
			Owner.Quest.Open();
			Owner.IsBossSpawned = false;
		}
	}

	/// <summary>
	/// First step of the standard chain, followed by BuildStandardMap, AllocateStandardTiles,
	/// CreateStandardSpawner, CreateStandardUi and CreateStandardMenu.
	/// </summary>
	private void ResetStandardLevel()
	{
		Mode = Alignment.Default;
		ResetLevel();
		Effects.Clear();
		Camera2 = new GameCamera(base.GraphicsDevice.Viewport);
		Embers.Clear();
		showMessage = false;
	}

	private void BuildStandardMap()
	{
		Grid = new TileMap(base.Content, base.GraphicsDevice);
		Grid.Generate();
		// LocalPlayer is optional here; when present it moves to the grid's center position.
		if (LocalPlayer != null)
		{
			LocalPlayer.Position = Grid.GetCenterPosition();
		}
	}

	private void AllocateStandardTiles()
	{
		// Dimension 0 of Grid.grid sizes the first index and dimension 1 the second, so tileKinds
		// lines up cell for cell with the grid.
		tileKinds = new global::Effects2.TileKind[Grid.grid.GetLength(0), Grid.grid.GetLength(1)];
		Grid.BuildRoomRects();
	}

	private void CreateStandardSpawner()
	{
		// Built from whatever DecorBounds holds after the map has been generated.
		ActiveLevel = new global::Effects2.EnemySpawner(Grid.DecorBounds);
		RefreshEncounter();
	}

	private void CreateStandardUi()
	{
		overlayTexture = new Texture2D(base.GraphicsDevice, 1, 1);
		overlayTexture.SetData(new Color[1] { Color.White });
		chatPanelVisible = true;
		Board = new global::Menus.InventoryPanel(overlayTexture, ScreenWidth, ScreenHeight, new Color(33, 28, 28), textures, Font);
		// The minimap reads Grid, so the map must be built before this step.
		Minimap = new global::Effects2.MinimapPanel(Grid, textures.GetTexture01());
		Minimap.UpdateLayout(ScreenWidth, ScreenHeight);
		AudioManager = new global::Hud.LeaderboardOverlay();
		AudioManager.SetAssets(textures.GetTexture01(), Font);
	}

	private void CreateStandardMenu()
	{
		Quest = new global::Menus.DifficultyMenu(Font, textures, false, false);
		Quest.Open();
		IsBossSpawned = false;
		IsSuspended = false;
	}

	private void ResetRoomLevel()
	{
		Mode = Alignment.Default;
		ResetLevel();
		Effects.Clear();
		Camera2 = new GameCamera(base.GraphicsDevice.Viewport);
		Embers.Clear();
		showMessage = false;
	}

	private void BuildRoomMap()
	{
		Grid = new TileMap(base.Content, base.GraphicsDevice);
		// Room levels use the same chain as the standard mode, only with GenerateRoomLevel.
		Grid.GenerateRoomLevel();
		if (LocalPlayer != null)
		{
			LocalPlayer.Position = Grid.GetCenterPosition();
		}
	}

	private void AllocateRoomTiles()
	{
		tileKinds = new global::Effects2.TileKind[Grid.grid.GetLength(0), Grid.grid.GetLength(1)];
		Grid.BuildRoomRects();
	}

	private void CreateRoomSpawner()
	{
		ActiveLevel = new global::Effects2.EnemySpawner(Grid.DecorBounds);
		RefreshEncounter();
	}

	private void CreateRoomUi()
	{
		overlayTexture = new Texture2D(base.GraphicsDevice, 1, 1);
		overlayTexture.SetData(new Color[1] { Color.White });
		chatPanelVisible = true;
		Board = new global::Menus.InventoryPanel(overlayTexture, ScreenWidth, ScreenHeight, new Color(33, 28, 28), textures, Font);
		Minimap = new global::Effects2.MinimapPanel(Grid, textures.GetTexture01());
		Minimap.UpdateLayout(ScreenWidth, ScreenHeight);
		AudioManager = new global::Hud.LeaderboardOverlay();
		AudioManager.SetAssets(textures.GetTexture01(), Font);
	}

	private void CreateRoomMenu()
	{
		Quest = new global::Menus.DifficultyMenu(Font, textures, false, false);
		Quest.Open();
		IsBossSpawned = false;
		IsSuspended = false;
	}

	private void ResetTutorialLevel()
	{
		Mode = Alignment.Default;
		ResetLevel();
		Effects.Clear();
		Camera2 = new GameCamera(base.GraphicsDevice.Viewport);
		Embers.Clear();
		showMessage = false;
	}

	private void BuildTutorialMap()
	{
		Grid = new TileMap(base.Content, base.GraphicsDevice);
		Grid.GenerateRoomLevel();
		if (LocalPlayer != null)
		{
			LocalPlayer.Position = Grid.GetCenterPosition();
		}
	}

	private void AllocateTutorialTiles()
	{
		tileKinds = new global::Effects2.TileKind[Grid.grid.GetLength(0), Grid.grid.GetLength(1)];
		Grid.BuildRoomRects();
	}

	private void CreateTutorialSpawner()
	{
		ActiveLevel = new global::Effects2.EnemySpawner(Grid.DecorBounds);
		RefreshEncounter();
	}

	private void CreateTutorialUi()
	{
		overlayTexture = new Texture2D(base.GraphicsDevice, 1, 1);
		overlayTexture.SetData(new Color[1] { Color.White });
		chatPanelVisible = true;
		Board = new global::Menus.InventoryPanel(overlayTexture, ScreenWidth, ScreenHeight, new Color(33, 28, 28), textures, Font);
		Minimap = new global::Effects2.MinimapPanel(Grid, textures.GetTexture01());
		Minimap.UpdateLayout(ScreenWidth, ScreenHeight);
		AudioManager = new global::Hud.LeaderboardOverlay();
		AudioManager.SetAssets(textures.GetTexture01(), Font);
	}

	private void CreateTutorialMenu()
	{
		Quest = new global::Menus.DifficultyMenu(Font, textures, false, false);
		// The difficulty is fixed to Easy on both the menu and the session, and the menu is not
		// opened.
		Quest.SelectDifficulty(DifficultyLevel.Easy);
		SetDifficulty(DifficultyLevel.Easy);
		IsBossSpawned = true;
		IsSuspended = false;
		IsWavePaused = true;
		if (LocalPlayer != null)
		{
			// Raises gold to at least 5000 without lowering it: 1200 becomes 5000, 8000 stays
			// 8000.
			LocalPlayer.Gold = Math.Max(LocalPlayer.Gold, 5000);
		}
		Tutorial = new global::App.Rendering.TutorialOverlay();
	}

	private void ResetSkirmishLevel()
	{
		Mode = Alignment.Default;
		ResetLevel();
		Effects.Clear();
		Camera2 = new GameCamera(base.GraphicsDevice.Viewport);
		Embers.Clear();
		showMessage = false;
	}

	private void BuildSkirmishMap()
	{
		Grid = new TileMap(base.Content, base.GraphicsDevice);
		Grid.GenerateMazeLevel();
		if (LocalPlayer != null)
		{
			LocalPlayer.Position = Grid.GetCenterPosition();
		}
	}

	private void AllocateSkirmishTiles()
	{
		tileKinds = new global::Effects2.TileKind[Grid.grid.GetLength(0), Grid.grid.GetLength(1)];
		Grid.BuildRoomRects();
	}

	private void CreateSkirmishSpawner()
	{
		// Unlike the standard and room spawners, RefreshEncounter is not called here.
		ActiveLevel = new global::Effects2.EnemySpawner(Grid.DecorBounds);
	}

	private void CreateSkirmishUi()
	{
		overlayTexture = new Texture2D(base.GraphicsDevice, 1, 1);
		overlayTexture.SetData(new Color[1] { Color.White });
		chatPanelVisible = true;
		Board = new global::Menus.InventoryPanel(overlayTexture, ScreenWidth, ScreenHeight, new Color(33, 28, 28), textures, Font);
		Minimap = new global::Effects2.MinimapPanel(Grid, textures.GetTexture01());
		Minimap.UpdateLayout(ScreenWidth, ScreenHeight);
		AudioManager = new global::Hud.LeaderboardOverlay();
		AudioManager.SetAssets(textures.GetTexture01(), Font);
		// Reads LocalPlayer.Level with no null check, so LocalPlayer must exist by this step; the
		// placed entity belongs to the player's group.
		TryPlaceEntity(Grid.GetAnchor(), StringTable.fH(), LocalPlayer.Level, false, out var _, false);
	}

	private void CreateSkirmishMenu()
	{
		Quest = new global::Menus.DifficultyMenu(Font, textures, true, false);
		Quest.Open();
		IsBossSpawned = false;
		IsSuspended = false;
		// Messages and MessageTimes are parallel lists, so each message is added with its time to
		// keep indices aligned. The integer 300 is turned into text by string concatenation.
		Messages.Add(StringTable.jw() + 300 + StringTable.jX());
		MessageTimes.Add(0f);
	}

	private void ResetRunLevel()
	{
		Mode = Alignment.Default;
		ResetLevel();
		Effects.Clear();
		Camera2 = new GameCamera(base.GraphicsDevice.Viewport);
		Embers.Clear();
		showMessage = false;
	}

	private void BuildRunMap()
	{
		Grid = new TileMap(base.Content, base.GraphicsDevice);
		Grid.GenerateLavaLevel();
		if (LocalPlayer != null)
		{
			LocalPlayer.Position = Grid.GetCenterPosition();
		}
	}

	private void AllocateRunTiles()
	{
		tileKinds = new global::Effects2.TileKind[Grid.grid.GetLength(0), Grid.grid.GetLength(1)];
		Grid.BuildRoomRects();
	}

	private void CreateRunSpawner()
	{
		ActiveLevel = new global::Effects2.EnemySpawner(Grid.DecorBounds);
	}

	private void CreateRunUi()
	{
		overlayTexture = new Texture2D(base.GraphicsDevice, 1, 1);
		overlayTexture.SetData(new Color[1] { Color.White });
		chatPanelVisible = true;
		Board = new global::Menus.InventoryPanel(overlayTexture, ScreenWidth, ScreenHeight, new Color(33, 28, 28), textures, Font);
		Minimap = new global::Effects2.MinimapPanel(Grid, textures.GetTexture01());
		Minimap.UpdateLayout(ScreenWidth, ScreenHeight);
		AudioManager = new global::Hud.LeaderboardOverlay();
		AudioManager.SetAssets(textures.GetTexture01(), Font);
		// Places six entities at fixed grid tiles, all in the player's group; only the last
		// placement's result is kept.
		TryPlaceEntity(Grid.GetBaseTile(), StringTable.ee(), LocalPlayer.Level, false, out var _, false);
		TryPlaceEntity(Grid.GetLastTile(), StringTable.eT(), LocalPlayer.Level, false, out var _, false);
		TryPlaceEntity(Grid.GetMinTile(), StringTable.fc(), LocalPlayer.Level, false, out var _, false);
		TryPlaceEntity(Grid.GetMaxTile(), StringTable.ed(), LocalPlayer.Level, false, out var _, false);
		TryPlaceEntity(Grid.GetFocusTile(), StringTable.eE(), LocalPlayer.Level, false, out var _, false);
		TryPlaceEntity(Grid.GetAnchorTile(), StringTable.ER(), LocalPlayer.Level, false, out var marker, false);
		// The marker is made visible and labelled only if placement produced one, but
		// focusedBuilding is set either way and can be null.
		if (marker != null)
		{
			marker.IsVisible = true;
			marker.CustomLabel = StringTable.jx();
		}
		focusedBuilding = marker;
		MaxLives = 3;
		isTurnLocked = false;
		Held = null;
		helmet = new global::Hud.LootPicker();
		AnimationPlayer = new global::Hud.ResultDialog();
		Sound = new global::Hud.RewardDialog();
		ScoreBoard = new global::Hud.DeathScreen();
		OverlayMenu = new global::Hud.UpgradeScreen();
		BannerOverlay = new global::Hud.CombinePanel();
		MusicPlayer = new global::Hud.LootSpinPanel();
		EventBanner = new global::Hud.LootChoicePanel();
		CommandBar = new global::Hud.ShrinePanel();
		HintPanel = new global::Hud.ChoiceOverlay();
		Sidebar = new global::Menus.SidePanel();
		// Choosing a path in the hint panel calls OnPathChosen.
		HintPanel.Confirmed = OnPathChosen;
		// Runs last, after every run panel has been created.
		ResetRound2();
	}

	private void OnPathChosen(int stage, global::Effects2.LevelPlanner.Slot slot)
	{
		// The checkpoint records the stage and the chosen slot's lane.
		Lighting.SetCheckpoint(stage, slot.Lane);
		// Milestone stages apply Setting.Milestone in place of the slot's own kind; CommandBar may
		// be null, and then nothing is applied.
		CommandBar?.Apply(global::Effects2.LevelPlanner.IsMilestone(stage) ? global::Hud.Setting.Milestone : slot.Kind, stage);
	}

	private void CreateRunMenu()
	{
		// The last argument is true here, unlike the other modes, and the menu is not opened at
		// this point.
		Quest = new global::Menus.DifficultyMenu(Font, textures, false, true);
		IsBossSpawned = false;
		IsSuspended = false;
		// A stored character (positive id) only shows a message and returns, skipping the dirty
		// flag, the save request and the welcome text; its save is loaded by HandleLoadResult.
		if (sessionStartTicks > 0)
		{
			Messages.Add(StringTable.jY());
			MessageTimes.Add(0f);
			return;
		}
		// Only a new character marks the session dirty and requests a save/load. The welcome
		// message then varies with the ranked flag.
		IsDirty = true;
		RequestSaveLoad();
		Messages.Add(StringTable.HW() + (sessionChecked ? StringTable.jZ() : StringTable.jy()) + StringTable.jz());
		MessageTimes.Add(0f);
	}

	private void ResetBattleLevel()
	{
		// Battle is the only mode shown that sets Mode to Alignment.Main.
		Mode = Alignment.Main;
		ResetLevel();
		Effects.Clear();
		Camera2 = new GameCamera(base.GraphicsDevice.Viewport);
		Embers.Clear();
		showMessage = false;
	}

	private void BuildBattleMap()
	{
		Grid = new TileMap(base.Content, base.GraphicsDevice);
		// Combines map building and tile allocation in one step, using ResetTiles2 in place of a
		// generator.
		Grid.ResetTiles2();
		if (LocalPlayer != null)
		{
			LocalPlayer.Position = Grid.GetCenterPosition();
		}
		tileKinds = new global::Effects2.TileKind[Grid.grid.GetLength(0), Grid.grid.GetLength(1)];
		Grid.BuildRoomRects();
	}

	private void CreateBattleInput()
	{
		chatPanelVisible = true;
		Held = null;
		InputController = new global::Menus.BattleScreen();
	}

	private void AnnounceBattle()
	{
		IsSuspended = false;
		Messages.Add(StringTable.KA());
		MessageTimes.Add(0f);
	}

	private void OnBrowseLevels()
	{
		// Browser paths set pendingResize to true, while the editor and blank-level paths clear
		// it.
		pendingResize = true;
		ShowLevelBrowser(false, false);
	}

	private void OnEditorMenu()
	{
		pendingResize = false;
		ShowEditorMenu();
	}

	private void OnBlankLevel()
	{
		pendingResize = false;
		InitializeBlankLevel();
	}

	private void OnResetGame()
	{
		ResetGame();
	}

	private void OnNewGameConfirmed()
	{
		isConfirmShown = false;
		// A null loadedMap marks a default new game; the custom path below stores the chosen map
		// instead.
		loadedMap = null;
		InitializeNewGame();
	}

	private void OnCustomMapConfirmed(CustomMapData map)
	{
		isConfirmShown = false;
		loadedMap = map;
		// The new-game flow loads custom maps through LoadCustomMap2, while OnCustomLevelConfirmed
		// uses LoadCustomMap.
		LoadCustomMap2(map);
	}

	private void OnConfirmCancelled()
	{
		isConfirmShown = false;
		ShowTitleMenu();
	}

	private void OnBrowseLevelsAlt()
	{
		pendingResize = true;
		ShowLevelBrowser(true, false);
	}

	private void OnEditorMapsFromBrowser()
	{
		pendingResize = true;
		ShowEditorMapsMenu();
	}

	private void OnStartEditorMap()
	{
		pendingResize = true;
		StartEditorMap();
	}

	private void OnEditorMaps()
	{
		pendingResize = false;
		ShowEditorMapsMenu();
	}

	private void OnStartBlankMap()
	{
		pendingResize = false;
		StartBlankMap();
	}

	private void OnAbandon()
	{
		SetTransitionActive(false);
		ResetGame();
	}

	private void OnDefaultLevelConfirmed()
	{
		isConfirmShown = false;
		loadedMap = null;
		StartDefaultLevel();
	}

	private void OnCustomLevelConfirmed(CustomMapData map)
	{
		isConfirmShown = false;
		loadedMap = map;
		LoadCustomMap(map);
	}

	private void OnExtendedMenuCancelled()
	{
		isConfirmShown = false;
		ShowExtendedMenu();
	}

	private void OnVersusRefresh()
	{
		// SaveSlotSource may be null, but the panel is marked busy either way, so versusPanel
		// itself must exist.
		SaveSlotSource?.RefreshPeerList();
		versusPanel.SetBusy(true);
	}

	private void OnTraceSelected(global::App.Rendering.TraceRecord trace)
	{
		versusPanel.Close();
		versusOpen = false;
		// A pending dialog trigger takes priority. A null trace then opens nothing and leaves the
		// trigger set, and without a trigger OnItemChosen receives the trace even when it is null.
		if (pendingDialogTrigger.HasValue)
		{
			if (trace != null)
			{
				OpenDialog(pendingDialogTrigger.Value.Item1, pendingDialogTrigger.Value.Item2, false, trace.Source);
			}
		}
		else
		{
			OnItemChosen(trace);
		}
	}

	private void OnMapNameEntered(string name)
	{
		versusPanel.Close();
		versusOpen = false;
		if (pendingDialogTrigger.HasValue)
		{
			// A blank or whitespace name opens no dialog while a trigger is pending; without a
			// trigger the name goes to OpenTemplateMap unchecked.
			if (!string.IsNullOrWhiteSpace(name))
			{
				OpenDialog(pendingDialogTrigger.Value.Item1, pendingDialogTrigger.Value.Item2, false, name);
			}
		}
		else
		{
			OpenTemplateMap(name);
		}
	}

	private void OnVersusCancel()
	{
		versusPanel.Close();
		versusOpen = false;
		if (pendingDialogTrigger.HasValue)
		{
			// Cancelling with a trigger pending still opens the dialog, passing true and a null
			// source; the trigger is not cleared here.
			OpenDialog(pendingDialogTrigger.Value.Item1, pendingDialogTrigger.Value.Item2, true, (string)null);
			return;
		}
		pendingResize = true;
		if (IsTransitionActive())
		{
			ShowEditorMapsMenu();
		}
		else
		{
			ShowEditorMenu();
		}
	}

	private void OnVersusClosed()
	{
		versusPanel.Close();
		versusOpen = false;
		if (pendingDialogTrigger.HasValue)
		{
			// Closing the panel clears a pending trigger and returns to character select.
			// Otherwise the menu shown depends on IsTransitionActive.
			pendingDialogTrigger = null;
			ShowCharacterSelect();
		}
		else if (IsTransitionActive())
		{
			ShowExtendedMenu();
		}
		else
		{
			ShowTitleMenu();
		}
	}

	private void OnLogMessage(string message)
	{
		// The null check on versusPanel runs first, so message is only read when a panel exists;
		// only messages containing StringTable.Ka() are logged.
		if (versusPanel != null && message.Contains(StringTable.Ka()))
		{
			versusPanel.AppendLog(message);
		}
	}

	private void OnConnectionChanged(bool connected)
	{
		// A connection while the panel is closed does nothing. SetStatus is called without a null
		// check in this branch, so versusPanel must exist while versusOpen is true.
		if (connected && versusOpen)
		{
			versusPanel.SetStatus(StringTable.KB());
			versusPanel?.AppendLog(StringTable.Kb());
		}
		else if (!connected)
		{
			versusPanel?.SetStatus(StringTable.KC());
			versusPanel?.AppendLog(StringTable.Kc());
		}
	}

	private void OnTracesReceived(List<global::App.Rendering.TraceRecord> traces)
	{
		versusPanel.SetItems(traces);
	}

	private void OnSettingsApplied()
	{
		// The changed flag is cleared before ApplySettings runs.
		settingsChanged = false;
		SettingsManager.ApplySettings();
	}

	private void OnNoticeClosed()
	{
		creditsOpen = false;
	}

	private void OnAlertClosed()
	{
		accountMenuOpen = false;
	}

	private void OnInputReceived()
	{
		isWaitingInput = false;
	}

	private void OnStartRun(long seed, bool resume)
	{
		StartRoguelikeRun(seed, resume);
	}

	private void OnScheduleDialog(long id, bool flag)
	{
		ScheduleDialog(id, flag);
	}

	private void OnStartNewRun(bool resume)
	{
		// A new run always passes seed 0.
		StartRoguelikeRun(0L, resume);
	}

	private void OnMainMenuClicked()
	{
		WireMainMenu();
	}

	private void OnStartClicked()
	{
		ShowStartMenu();
	}

	private void OnResetClicked()
	{
		ResetAndShowMenu();
	}

	private void OnMapListClicked()
	{
		ShowMapList();
	}

	private void OnInfoClicked()
	{
		ShowInfoScreen();
	}

	private void OnIntroClicked()
	{
		ShowIntroScreen();
	}

	private void OnQuitClicked()
	{
		QuitGame();
	}

	private void OnResetSessionClicked()
	{
		ResetSession();
	}

	private void OnFullscreenClicked()
	{
		ToggleFullscreen();
	}

	private void OnRestartClicked()
	{
		ResetGame();
	}

	/// <summary>
	/// The ownership predicates compare Group with LocalPlayer.Level, so LocalPlayer must be
	/// non-null whenever they are used.
	/// </summary>
	private bool IsOwnLivingCore(global::App.Rendering.Building building)
	{
		if (building.Kind == StringTable.fH() && building.HasHealth())
		{
			return building.Group == LocalPlayer.Level;
		}
		return false;
	}

	private bool IsOwnBase(global::App.Rendering.Building building)
	{
		// Unlike the other ownership checks, this one does not require HasHealth.
		if (building.Kind == StringTable.ee())
		{
			return building.Group == LocalPlayer.Level;
		}
		return false;
	}

	private bool IsOwnLivingTower(global::App.Rendering.Building building)
	{
		if (building.Kind == StringTable.eT() && building.Group == LocalPlayer.Level)
		{
			return building.HasHealth();
		}
		return false;
	}

	private bool IsOwnLivingSupport(global::App.Rendering.Building building)
	{
		if (building.Kind == StringTable.HO() && building.Group == LocalPlayer.Level)
		{
			return building.HasHealth();
		}
		return false;
	}

	private bool IsOwnLivingDefense(global::App.Rendering.Building building)
	{
		if (building.Kind == StringTable.HP() && building.Group == LocalPlayer.Level)
		{
			return building.HasHealth();
		}
		return false;
	}

	private bool IsOwnLivingCaptioned(global::App.Rendering.Building building)
	{
		// Compares against Board.Caption, so Board must exist before this predicate is used.
		if (building.Kind == Board.Caption && building.Group == LocalPlayer.Level)
		{
			return building.HasHealth();
		}
		return false;
	}

	private void QueueDrawEntry(byte layer, object tag, Vector2 offset, bool isVisible, float bias, ref RenderState state)
	{
		// Scale is the sort key for CompareDrawEntries. With Timer 32, offset (64, 96) and bias
		// 0.5, an active state gives 96/32 + 0.5 = 3.5 and an inactive one gives 160/32 - 1 + 0.5
		// = 4.5. The division is floating-point, so a zero Timer yields an infinite or NaN Scale
		// rather than an exception.
		Projectiles.Add(new DrawEntry
		{
			Scale = (state.IsActive ? (offset.Y / state.Timer + bias) : ((offset.X + offset.Y) / state.Timer - 1f + bias)),
			Layer = layer,
			Tag = tag,
			Offset = offset,
			IsVisible = isVisible
		});
	}

	private int RollLoreIndex(global::Effects2.LoreKey key)
	{
		// Returns a non-negative int below int.MaxValue from the shared random generator.
		return random.Next();
	}

	private bool IsOwnLivingDefenseAlt(global::App.Rendering.Building building)
	{
		if (building.Kind == StringTable.HP() && building.HasHealth())
		{
			return building.Group == LocalPlayer.Level;
		}
		return false;
	}

	private void ReopenDifficultyMenu()
	{
		// Does nothing when Quest has not been created.
		Quest?.Open();
	}
}
