/*
 * Handles typed chat commands and keyboard text entry for the main game, and builds creatures from
 * given stats. HandleCommand takes prefixed input, matches the first word against localized
 * command names, and either changes state directly (flags, hero level, target values, lighting) or
 * hands off to StartBossFight and SpawnBoss. Feedback goes into Messages, paired with a 0f entry
 * in LogTimes. HandleTextInput edits currentMapName from key presses, using the stored previous
 * Keyboard state so each press counts once. Pressing Enter turns that name into a new Battle. The
 * remaining helpers turn Keys into text, create creatures from SlotTable data, build the settings
 * menu, look up the local IPv4 address and filter strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TextCopy;
using EvvaBex;
using EvvaBex.Bosses;
using EvvaBex.Settings;
using Game;
using Game.Ui;
using Gameplay.Ui;
using Boss;
using Color = Microsoft.Xna.Framework.Color;
using Point = Microsoft.Xna.Framework.Point;

namespace Gameplay;
public partial class MainGame : Microsoft.Xna.Framework.Game
{
	/// <summary>
	/// P/Invoke binding to the Win32 SystemParametersInfo function. The rect is passed by reference
	/// so the native call can write into the caller's WorkAreaRect.
	/// </summary>
	[DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
	private static extern bool SystemParametersInfo(int action, int param, ref WorkAreaRect rect, int winIni);

	/// <summary>
	/// Returns true for every recognized command name, even when its arguments are missing or
	/// invalid, so the caller can treat the input as consumed. Returns false for input without the
	/// prefix or with an unknown command name.
	/// </summary>
	private bool HandleCommand(string input)
	{
		if (string.IsNullOrEmpty(input) || !input.StartsWith(Localization.LocalizedText.bS()))
		{
			return false;
		}
		// Drops exactly one leading character and splits on single spaces, so repeated spaces give
		// empty tokens. For example, "xcmd  5" with two spaces gives array[1] == "", and TryParse
		// then fails.
		string[] array = input.Substring(1).Split(' ');
		// Only the command word is lowercased. Arguments keep their case unless a branch
		// lowercases them itself.
		string text = array[0].ToLower();
		if (text == Localization.LocalizedText.Gp())
		{
			SpawnBoss(array);
			return true;
		}
		if (text == Localization.LocalizedText.Gq())
		{
			if (!IsWorldReady())
			{
				Messages.Add(Localization.LocalizedText.Gx());
			}
			else
			{
				isHealingLocked = true;
				Messages.Add(Localization.LocalizedText.GY());
			}
			// Added on both the success and failure paths, matching the single message each path
			// adds.
			LogTimes.Add(0f);
			return true;
		}
		if (text == Localization.LocalizedText.GR())
		{
			if (!IsWorldReady())
			{
				Messages.Add(Localization.LocalizedText.Gy());
			}
			else
			{
				isReady = true;
				Messages.Add(Localization.LocalizedText.GZ());
			}
			LogTimes.Add(0f);
			return true;
		}
		// Three command names share this branch. The inner checks pick which flag to set, and the
		// third name falls through to the final else.
		if (text == Localization.LocalizedText.Gr() || text == Localization.LocalizedText.GS() || text == Localization.LocalizedText.aq())
		{
			if (!IsWorldReady())
			{
				Messages.Add(Localization.LocalizedText.Gz() + text + Localization.LocalizedText.gA());
			}
			else
			{
				if (text == Localization.LocalizedText.Gr())
				{
					isConnected = true;
				}
				else if (text == Localization.LocalizedText.aq())
				{
					isPublic = true;
				}
				else
				{
					isRecording = true;
				}
				// Echoes the matched command name in upper case, whichever of the three flags was
				// set.
				Messages.Add(Localization.LocalizedText.ga() + text.ToUpperInvariant() + Localization.LocalizedText.gB());
			}
			LogTimes.Add(0f);
			return true;
		}
		if (text == Localization.LocalizedText.Gt())
		{
			// When the amount is missing or not an int, this command adds no message and no
			// LogTimes entry, yet still reports the command as handled.
			if (array.Length > 1 && int.TryParse(array[1], out int gold))
			{
				Player.ltd += gold;
				Messages.Add(Localization.LocalizedText.gb() + gold + Localization.LocalizedText.Bm());
				LogTimes.Add(0f);
			}
			return true;
		}
		if (text == Localization.LocalizedText.GU())
		{
			// Teleporting needs a ready world and a living Hero. A missing or dead hero gets the
			// same message as a world that is not ready.
			if (!IsWorldReady() || Hero == null || Hero.IsDead())
			{
				Messages.Add(Localization.LocalizedText.gC());
			}
			else
			{
				Hero.Teleport(tileMap.Offset2());
				// The null-conditional call skips the camera update when there is no Camera, while
				// the hero still moves.
				Camera?.a(Hero.Position);
				Messages.Add(Localization.LocalizedText.gc());
			}
			LogTimes.Add(0f);
			return true;
		}
		if (text == Localization.LocalizedText.Gu())
		{
			// An argument that does not parse gets the usage message here. Range checks such as
			// wave < 1 are left to StartBossFight, which logs its own message.
			if (array.Length > 1 && int.TryParse(array[1], out int value4))
			{
				StartBossFight(value4);
			}
			else
			{
				Messages.Add(Localization.LocalizedText.gD());
				LogTimes.Add(0f);
			}
			return true;
		}
		if (text == Localization.LocalizedText.GQ() || text == Localization.LocalizedText.Gs() || text == Localization.LocalizedText.Gw())
		{
			int value;
			DefaultInterpolatedStringHandler defaultInterpolatedStringHandler;
			if (Hero == null)
			{
				Messages.Add(Localization.LocalizedText.gd());
				LogTimes.Add(0f);
			}
			else if (array.Length > 1 && int.TryParse(array[1], out value))
			{
				// TierLevel, ArmorTier and SkillPoints are read after SetLevel, so the message
				// shows the values that result from the new level.
				Hero.SetLevel(value);
				List<string> list = Messages;
				// The constructor numbers are only a capacity hint for the literal length and the
				// count of formatted holes. The actual text comes from the localized strings.
				defaultInterpolatedStringHandler = new DefaultInterpolatedStringHandler(53, 3);
				defaultInterpolatedStringHandler.AppendLiteral(Localization.LocalizedText.gE());
				defaultInterpolatedStringHandler.AppendFormatted(Hero.TierLevel());
				defaultInterpolatedStringHandler.AppendLiteral(Localization.LocalizedText.DK());
				defaultInterpolatedStringHandler.AppendLiteral(Localization.LocalizedText.ge());
				defaultInterpolatedStringHandler.AppendFormatted(Hero.ArmorTier());
				defaultInterpolatedStringHandler.AppendLiteral(Localization.LocalizedText.gF());
				defaultInterpolatedStringHandler.AppendFormatted(Hero.SkillPoints());
				defaultInterpolatedStringHandler.AppendLiteral(Localization.LocalizedText.gf());
				list.Add(defaultInterpolatedStringHandler.ToStringAndClear());
				LogTimes.Add(0f);
			}
			else
			{
				Messages.Add(Localization.LocalizedText.gG());
				LogTimes.Add(0f);
			}
			return true;
		}
		if (text == Localization.LocalizedText.GX())
		{
			long value2;
			DefaultInterpolatedStringHandler defaultInterpolatedStringHandler2;
			// Target() is called again for each use below rather than cached. A null check here
			// guards only the first call.
			if (Target() == null)
			{
				Messages.Add(Localization.LocalizedText.gg());
				LogTimes.Add(0f);
			}
			else if (array.Length > 1 && long.TryParse(array[1], out value2))
			{
				Target().b(value2);
				List<string> list2 = Messages;
				defaultInterpolatedStringHandler2 = new DefaultInterpolatedStringHandler(39, 3);
				defaultInterpolatedStringHandler2.AppendLiteral(Localization.LocalizedText.gH());
				defaultInterpolatedStringHandler2.AppendFormatted(Target().myh);
				defaultInterpolatedStringHandler2.AppendLiteral(Localization.LocalizedText.gh());
				// value2 and bf() are both formatted with the string returned by DN() as the
				// format specifier.
				defaultInterpolatedStringHandler2.AppendFormatted(value2, Localization.LocalizedText.DN());
				defaultInterpolatedStringHandler2.AppendLiteral(Localization.LocalizedText.gI());
				defaultInterpolatedStringHandler2.AppendFormatted(Target().bf(), Localization.LocalizedText.DN());
				defaultInterpolatedStringHandler2.AppendLiteral(Localization.LocalizedText.gi());
				list2.Add(defaultInterpolatedStringHandler2.ToStringAndClear());
				LogTimes.Add(0f);
			}
			else
			{
				Messages.Add(Localization.LocalizedText.gJ());
				LogTimes.Add(0f);
			}
			return true;
		}
		if (text == Localization.LocalizedText.GT())
		{
			long value3;
			DefaultInterpolatedStringHandler defaultInterpolatedStringHandler3;
			if (Target() == null)
			{
				Messages.Add(Localization.LocalizedText.gg());
				LogTimes.Add(0f);
			}
			else if (array.Length > 1 && long.TryParse(array[1], out value3))
			{
				Target().B(value3);
				// e() is read only after B(value3) has run, so both a(...) and the message below
				// use the value as it stands after B.
				Target().a(Target().e());
				List<string> list3 = Messages;
				defaultInterpolatedStringHandler3 = new DefaultInterpolatedStringHandler(59, 3);
				defaultInterpolatedStringHandler3.AppendLiteral(Localization.LocalizedText.gH());
				defaultInterpolatedStringHandler3.AppendFormatted(Target().myh);
				defaultInterpolatedStringHandler3.AppendLiteral(Localization.LocalizedText.gj());
				defaultInterpolatedStringHandler3.AppendFormatted(value3, Localization.LocalizedText.DN());
				defaultInterpolatedStringHandler3.AppendLiteral(Localization.LocalizedText.gK());
				defaultInterpolatedStringHandler3.AppendFormatted(Target().e(), Localization.LocalizedText.DN());
				defaultInterpolatedStringHandler3.AppendLiteral(Localization.LocalizedText.gk());
				list3.Add(defaultInterpolatedStringHandler3.ToStringAndClear());
				LogTimes.Add(0f);
			}
			else
			{
				Messages.Add(Localization.LocalizedText.gL());
				LogTimes.Add(0f);
			}
			return true;
		}
		if (text == Localization.LocalizedText.GV())
		{
			// Three mutually exclusive outcomes: no trigger, c() returning true, or c() returning
			// false. Each outcome adds exactly one message.
			if (bossTrigger == null)
			{
				Messages.Add(Localization.LocalizedText.gl());
				LogTimes.Add(0f);
			}
			else if (bossTrigger.c())
			{
				Messages.Add(Localization.LocalizedText.gM());
				LogTimes.Add(0f);
			}
			else
			{
				Messages.Add(Localization.LocalizedText.gm());
				LogTimes.Add(0f);
			}
			return true;
		}
		if (text == Localization.LocalizedText.Gv())
		{
			// With no argument the mode falls back to the string from t(), which goes through the
			// same comparisons and can end in the usage message.
			string text2 = ((array.Length > 1) ? array[1].ToLower() : Localization.LocalizedText.t());
			if (text2 == Localization.LocalizedText.gN())
			{
				ambientLight.lyn = global::Game.s.bhy.a;
				Messages.Add(Localization.LocalizedText.go());
			}
			else if (text2 == Localization.LocalizedText.gn())
			{
				ambientLight.lyn = global::Game.s.bhy.B;
				Messages.Add(Localization.LocalizedText.gP());
			}
			else if (text2 == Localization.LocalizedText.gO())
			{
				ambientLight.lyn = global::Game.s.bhy.A;
				Messages.Add(Localization.LocalizedText.gp());
			}
			else
			{
				Messages.Add(Localization.LocalizedText.gQ());
			}
			// For the first two modes in a ready world, an extra message is added. The condition
			// is evaluated again below so that a second LogTimes entry matches that extra message.
			bool flag = IsWorldReady() && (text2 == Localization.LocalizedText.gN() || text2 == Localization.LocalizedText.gn());
			if (flag)
			{
				Messages.Add(Localization.LocalizedText.gq());
			}
			LogTimes.Add(0f);
			flag = IsWorldReady() && (text2 == Localization.LocalizedText.gN() || text2 == Localization.LocalizedText.gn());
			if (flag)
			{
				LogTimes.Add(0f);
			}
			return true;
		}
		if (text == Localization.LocalizedText.GW())
		{
			// Seven messages followed by seven LogTimes entries keep both lists the same length.
			Messages.Add(Localization.LocalizedText.gR());
			Messages.Add(Localization.LocalizedText.gr());
			Messages.Add(Localization.LocalizedText.gS());
			Messages.Add(Localization.LocalizedText.gs());
			Messages.Add(Localization.LocalizedText.gT());
			Messages.Add(Localization.LocalizedText.gt());
			Messages.Add(Localization.LocalizedText.gU());
			LogTimes.Add(0f);
			LogTimes.Add(0f);
			LogTimes.Add(0f);
			LogTimes.Add(0f);
			LogTimes.Add(0f);
			LogTimes.Add(0f);
			LogTimes.Add(0f);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Resets the wave and spawn state and then calls AdvanceWave with the requested stage. The
	/// fields are assigned before that call, so AdvanceWave sees the new stage and the cleared
	/// flags.
	/// </summary>
	private void StartBossFight(int wave)
	{
		if (wave < 1)
		{
			Messages.Add(Localization.LocalizedText.gu());
			LogTimes.Add(0f);
			return;
		}
		// Refuses to start while an ActiveBattle exists whose pbw is false. A null battle, or one
		// with pbw true, lets the fight start.
		if (ActiveBattle != null && !ActiveBattle.pbw)
		{
			Messages.Add(Localization.LocalizedText.gV());
			LogTimes.Add(0f);
			return;
		}
		// Both calls are null-conditional, so a missing enemy list or effect container does not
		// stop the reset.
		Enemies?.n();
		effects2?.b();
		currentStage = wave;
		ComboCount = 0;
		CanSpawn = true;
		IsEndless = false;
		CanSpawn2 = false;
		// Timer restarts at 10.0 on every forced start, independent of the wave number.
		bossTimer = 10.0;
		isBossPaused = false;
		hasRolledItems = false;
		hasShield = false;
		AdvanceWave(currentStage);
		List<string> list = Messages;
		DefaultInterpolatedStringHandler defaultInterpolatedStringHandler = new DefaultInterpolatedStringHandler(24, 1);
		defaultInterpolatedStringHandler.AppendLiteral(Localization.LocalizedText.gv());
		defaultInterpolatedStringHandler.AppendFormatted(currentStage);
		defaultInterpolatedStringHandler.AppendLiteral(Localization.LocalizedText.BL());
		list.Add(defaultInterpolatedStringHandler.ToStringAndClear());
		LogTimes.Add(0f);
	}

	/// <summary>
	/// Spawns a single boss creature next to the player. The boss type comes from an optional name
	/// argument, and missing or unknown names fall back to Golem.
	/// </summary>
	private void SpawnBoss(string[] args)
	{
		if (Enemies == null)
		{
			Messages.Add(Localization.LocalizedText.gW());
			LogTimes.Add(0f);
			return;
		}
		BossType bossType = BossType.Golem;
		if (args.Length > 1)
		{
			string text = args[1].ToLower();
			if (text == Localization.LocalizedText.gw() || text == Localization.LocalizedText.gX())
			{
				bossType = BossType.Golem;
			}
			else if (text == Localization.LocalizedText.gY())
			{
				bossType = BossType.Crystal;
			}
			else if (text == Localization.LocalizedText.gx())
			{
				bossType = BossType.Stone;
			}
			else if (text == Localization.LocalizedText.gZ() || text == Localization.LocalizedText.gz())
			{
				bossType = BossType.Tree;
			}
			else if (text == Localization.LocalizedText.gy())
			{
				bossType = BossType.Ancient;
			}
			else
			{
				bossType = BossType.Golem;
			}
		}
		Texture2D texture = bossType switch
		{
			BossType.Golem => pixelTexture2.aD(), 
			BossType.Crystal => pixelTexture2.aV(), 
			BossType.Stone => pixelTexture2.av(), 
			BossType.Tree => pixelTexture2.aW(), 
			BossType.Ancient => pixelTexture2.aw(), 
			_ => pixelTexture2.aD(), 
		};
		// The spawn point is 200 units along +X from Player.lte. The particle burst below is
		// offset a further (125, 125) from that point.
		Vector2 vector = Player.lte + new Vector2(200f, 0f);
		// Ancient uses (400, 400, 8, 100, 100) for the constructor arguments, and every other type
		// uses (400, 400, 6, 128, 128).
		var (num, num2, num3, num4, num5) = ((bossType == BossType.Ancient) ? (400, 400, 8, 100, 100) : (400, 400, 6, 128, 128));
		Creature creature = new Creature(vector, texture, num, num2, num3, num4, num5);
		// Every type gets the same fixed stats. Only the texture, the constructor tuple, the boss
		// effect and the name differ per type.
		creature.SetStats(5000L, 100, 50L, 10L);
		creature.OwnerId = -1;
		creature.ApplyBossEffect(bossType);
		Enemies.a(creature);
		string text2;
		switch (bossType)
		{
		case BossType.Golem:
			text2 = Localization.LocalizedText.HA();
			break;
		case BossType.Crystal:
			text2 = Localization.LocalizedText.Ha();
			break;
		case BossType.Stone:
			text2 = Localization.LocalizedText.HB();
			break;
		case BossType.Tree:
			text2 = Localization.LocalizedText.Hb();
			break;
		case BossType.Ancient:
			text2 = Localization.LocalizedText.HC();
			break;
		default:
			text2 = Localization.LocalizedText.Fs();
			break;
		}
		string text3 = text2;
		Messages.Add(Localization.LocalizedText.Hc() + text3 + Localization.LocalizedText.HD());
		LogTimes.Add(0f);
		Particles().SpawnExplosionParticles(vector + new Vector2(125f, 125f), 30, Color.Purple, 1.5f);
	}

	/// <summary>
	/// Runs once per call against the previous KeyboardState held in Keyboard. Keys already down
	/// last time are skipped, so holding a key appends its character only once.
	/// </summary>
	private void HandleTextInput()
	{
		KeyboardState state = Microsoft.Xna.Framework.Input.Keyboard.GetState();
		Keys[] pressedKeys = state.GetPressedKeys();
		bool flag = state.IsKeyDown(Keys.LeftShift) || state.IsKeyDown(Keys.RightShift);
		bool flag2 = state.IsKeyDown(Keys.LeftControl) || state.IsKeyDown(Keys.RightControl);
		Keys[] array = pressedKeys;
		foreach (Keys keys in array)
		{
			if (Keyboard.IsKeyDown(keys))
			{
				continue;
			}
			// Ctrl+C copies the name only when it is non-empty. Clipboard exceptions are swallowed
			// and the key is simply ignored.
			if (flag2 && keys == Keys.C && currentMapName.Length > 0)
			{
				try
				{
					ClipboardService.SetText(currentMapName);
					Messages.Add(Localization.LocalizedText.Hd());
					LogTimes.Add(0f);
					continue;
				}
				catch (Exception)
				{
					continue;
				}
			}
			if (flag2 && keys == Keys.V)
			{
				try
				{
					// Clipboard text is filtered through ItemSorting.instance.IsAllowedChar. A
					// null clipboard falls back to the string from t() before filtering.
					string text = new string((ClipboardService.GetText() ?? Localization.LocalizedText.t()).Where(ItemSorting.instance.IsAllowedChar).ToArray());
					// A paste is all-or-nothing. If name plus pasted text would exceed 255
					// characters, nothing is appended. For example, 250 + 6 = 256 is rejected.
					if (!string.IsNullOrEmpty(text) && currentMapName.Length + text.Length <= 255)
					{
						currentMapName += text;
						Messages.Add(Localization.LocalizedText.HE());
						LogTimes.Add(0f);
					}
					continue;
				}
				catch (Exception)
				{
					continue;
				}
			}
			if (keys == Keys.Enter && currentMapName.Length > 0)
			{
				Messages.Add(Localization.LocalizedText.He() + currentMapName);
				LogTimes.Add(0f);
				// Pressing Enter with a non-empty name creates a new Battle, hands it the tile map
				// and then the name, in that order.
				ActiveBattle = new Battle(false, hasAccount);
				ActiveBattle.A(tileMap);
				ActiveBattle.a(currentMapName);
				if (tileMap.Hotspots != null && tileMap.Hotspots.Count > 0)
				{
					// Uses Player.A() as an index into Hotspots and moves the player to the screen
					// position of the nearest open tile found from that hotspot, passing 12 as the
					// second argument.
					Point point = tileMap.Hotspots[Player.A()];
					Point tile = tileMap.FindNearestOpenTile(point, 12);
					Player.lte = TileToScreen(tile);
				}
				// After the battle starts, chat is shown, the menu is closed and isInitialized is
				// cleared.
				chatVisible = true;
				isMenuOpen = false;
				isInitialized = false;
			}
			else if (keys == Keys.Back && currentMapName.Length > 0)
			{
				currentMapName = currentMapName.Substring(0, currentMapName.Length - 1);
			}
			else if (!flag2)
			{
				string text2 = GetTypedCharacter(keys, flag);
				// Single-key typing stops at 255 characters because the check is < 255 before
				// appending.
				if (text2.Length > 0 && currentMapName.Length < 255)
				{
					currentMapName += text2;
				}
			}
		}
		// Must run after the loop. Storing this frame's state is what makes the next call's
		// IsKeyDown check detect fresh presses.
		Keyboard = state;
	}

	/// <summary>
	/// Maps a key to the character it types in a name. Shift only affects letters here. Keys with
	/// no mapping give the string from t(), which the caller's length check then rejects if it is
	/// empty.
	/// </summary>
	private string GetTypedCharacter(Keys key, bool shift)
	{
		// In XNA the top-row digit keys D0 to D9 are 48 to 57. For example, D7 (55) gives
		// (char)(48 + 7) = '7'.
		if ((int)key >= 48 && (int)key <= 57)
		{
			return ((char)(48 + ((int)key - 48))).ToString();
		}
		// Numpad digits NumPad0 to NumPad9 are 96 to 105 and map to the same characters. For
		// example, NumPad3 (99) gives '3'.
		if ((int)key >= 96 && (int)key <= 105)
		{
			return ((char)(48 + ((int)key - 96))).ToString();
		}
		if ((int)key >= 65 && (int)key <= 90)
		{
			// Keys A to Z are 65 to 90. For example, Keys.B (66) gives (char)(97 + 1) = 'b',
			// upper-cased to 'B' when Shift is held.
			char c = (char)(97 + ((int)key - 65));
			if (!shift)
			{
				return c.ToString();
			}
			return char.ToUpper(c).ToString();
		}
		if (key == Keys.OemPeriod || key == Keys.Decimal)
		{
			return Localization.LocalizedText.BL();
		}
		if (key == Keys.OemMinus || key == Keys.Subtract)
		{
			return Localization.LocalizedText.bZ();
		}
		if (key == Keys.OemSemicolon && shift)
		{
			return Localization.LocalizedText.Fa();
		}
		return Localization.LocalizedText.t();
	}

	/// <summary>
	/// Gives the label a key should show, with Shift choosing between paired symbols. Unlike
	/// GetTypedCharacter, it gives Shift variants for the top-row digits and the Oem keys.
	/// </summary>
	internal string GetKeyLabel(Keys key, bool shift)
	{
		if (key == Keys.Space)
		{
			return Localization.LocalizedText.DK();
		}
		string name = key.ToString();
		char c;
		// Checked first. Only the letter keys have single-character enum names that are letters,
		// so names like "D1" or "Space" fall through.
		if (name.Length == 1 && char.IsLetter(name[0]))
		{
			c = name[0];
			if (!shift)
			{
				return c.ToString().ToLower();
			}
			return c.ToString();
		}
		if ((int)key >= 48 && (int)key <= 57)
		{
			string result;
			if (shift)
			{
				switch (key)
				{
				default:
					result = Localization.LocalizedText.t();
					break;
				case Keys.D0:
					result = Localization.LocalizedText.cd();
					break;
				case Keys.D1:
					result = Localization.LocalizedText.bS();
					break;
				case Keys.D2:
					result = Localization.LocalizedText.HF();
					break;
				case Keys.D3:
					result = Localization.LocalizedText.Hf();
					break;
				case Keys.D4:
					result = Localization.LocalizedText.HG();
					break;
				case Keys.D5:
					result = Localization.LocalizedText.DQ();
					break;
				case Keys.D6:
					result = Localization.LocalizedText.Hg();
					break;
				case Keys.D7:
					result = Localization.LocalizedText.HH();
					break;
				case Keys.D8:
					result = Localization.LocalizedText.Hh();
					break;
				case Keys.D9:
					result = Localization.LocalizedText.ge();
					break;
				}
			}
			else
			{
				result = ((char)(48 + ((int)key - 48))).ToString();
			}
			return result;
		}
		// Numpad digits ignore Shift and always give the digit itself.
		if ((int)key >= 96 && (int)key <= 105)
		{
			return ((char)(48 + ((int)key - 96))).ToString();
		}
		switch (key)
		{
		case Keys.Subtract:
			return Localization.LocalizedText.bZ();
		case Keys.Add:
			return Localization.LocalizedText.bm();
		case Keys.Divide:
			return Localization.LocalizedText.cp();
		case Keys.Multiply:
			return Localization.LocalizedText.Hh();
		case Keys.Decimal:
			return Localization.LocalizedText.BL();
		default:
			// Oem keys return whichever of the two strings matches the Shift state. Any key not
			// listed returns the string from t().
			switch (key)
			{
			default:
				return Localization.LocalizedText.t();
			case Keys.OemPeriod:
				name = (shift ? Localization.LocalizedText.HI() : Localization.LocalizedText.BL());
				break;
			case Keys.OemComma:
				name = (shift ? Localization.LocalizedText.Hi() : Localization.LocalizedText.ce());
				break;
			case Keys.OemMinus:
				name = (shift ? Localization.LocalizedText.FZ() : Localization.LocalizedText.bZ());
				break;
			case Keys.OemPlus:
				name = (shift ? Localization.LocalizedText.bm() : Localization.LocalizedText.HJ());
				break;
			case Keys.OemQuestion:
				name = (shift ? Localization.LocalizedText.cl() : Localization.LocalizedText.cp());
				break;
			case Keys.OemSemicolon:
				name = (shift ? Localization.LocalizedText.Fa() : Localization.LocalizedText.Hj());
				break;
			case Keys.OemQuotes:
				name = (shift ? Localization.LocalizedText.Da() : Localization.LocalizedText.HK());
				break;
			case Keys.OemOpenBrackets:
				name = (shift ? Localization.LocalizedText.Hk() : Localization.LocalizedText.GN());
				break;
			case Keys.OemCloseBrackets:
				name = (shift ? Localization.LocalizedText.Hl() : Localization.LocalizedText.HL());
				break;
			case Keys.OemPipe:
				name = (shift ? Localization.LocalizedText.EK() : Localization.LocalizedText.HM());
				break;
			case Keys.OemTilde:
				name = (shift ? Localization.LocalizedText.cF() : Localization.LocalizedText.Hm());
				break;
			}
			return name;
		}
	}

	/// <summary>
	/// Returns the key's numeric value as text. For example, D5 (53) gives "5" and NumPad9 (105)
	/// gives "9". The period and decimal keys give BL(), and anything else gives t().
	/// </summary>
	private string GetDigitText(Keys key)
	{
		if ((int)key >= 48 && (int)key <= 57)
		{
			return ((int)key - 48).ToString();
		}
		if ((int)key >= 96 && (int)key <= 105)
		{
			return ((int)key - 96).ToString();
		}
		if (key == Keys.OemPeriod || key == Keys.Decimal)
		{
			return Localization.LocalizedText.BL();
		}
		return Localization.LocalizedText.t();
	}

	/// <summary>
	/// Creates a creature from the SlotTable entry for typeId and the given stats, then registers
	/// it with Enemies in the given slot. It returns silently when Enemies is null.
	/// </summary>
	public void SpawnEntity(int typeId, Vector2 position, long health, int attack, long armor, int level, int bounty, int ownerId, int slot, float critChance = 0f, bool marked = false, long lastHit = 0L, bool isBoss = false, int bossType = 0, int specialType = 0, bool isSmall = false, int primaryElement = 0, int secondaryElement = 0, int aura = -1)
	{
		if (Enemies == null)
		{
			return;
		}
		SlotData slotData = SlotTable.FindSlot(typeId);
		// An unknown type id adds a message naming the id but, unlike the command handlers, no
		// LogTimes entry.
		if ((object)slotData.A == null)
		{
			Messages.Add(Localization.LocalizedText.HN() + typeId);
			return;
		}
		// Small creatures are scaled to 60% with a floor of 40. For example, 100 becomes 60, while
		// 50 would become 30 and is raised to 40.
		int num = (isSmall ? Math.Max(40, (int)((float)slotData.b * 0.6f)) : slotData.b);
		int num2 = (isSmall ? Math.Max(40, (int)((float)slotData.C * 0.6f)) : slotData.C);
		Creature creature = new Creature(position, slotData.A, num, num2, slotData.lra, slotData.a, slotData.B);
		creature.SortOrder = typeId;
		creature.OwnerId = ownerId;
		creature.IsFixed = isSmall;
		creature.SetStats(health, attack, armor, 0L);
		creature.Level2 = level;
		creature.Bounty = bounty;
		creature.SetCritChance(critChance);
		creature.SetMarked(marked);
		creature.SetLastHit(lastHit);
		// bossType and specialType are cast straight to their enums. Boss effects apply only when
		// isBoss is set, whereas the special type and the elements are always applied.
		if (isBoss)
		{
			creature.ApplyBossEffect((BossType)bossType);
		}
		// The default aura of -1 means no aura is applied. Any value from 0 upward is passed on.
		if (aura >= 0)
		{
			creature.ApplyAura(aura);
		}
		creature.ApplySpecialType((Creature.SpecialType)specialType);
		creature.SetElements((ElementType)primaryElement, (ElementType)secondaryElement);
		Enemies.A(creature, slot);
		// Targeting is assigned after the creature has been added to Enemies.
		AssignCreepTarget(creature, position);
		if (ActiveBattle != null && !ActiveBattle.pbw)
		{
			Enemies.A(position, (ElementType)primaryElement);
		}
	}

	/// <summary>
	/// Returns the first IPv4 address listed for this host's name. If the lookup throws or finds no
	/// IPv4 address, it returns the string from Hn().
	/// </summary>
	private string GetLocalIPAddress()
	{
		try
		{
			string hostName = Dns.GetHostName();
			IPAddress[] addressList = Dns.GetHostEntry(hostName).AddressList;
			foreach (IPAddress iPAddress in addressList)
			{
				if (iPAddress.AddressFamily == AddressFamily.InterNetwork)
				{
					return iPAddress.ToString();
				}
			}
		}
		catch
		{
			return Localization.LocalizedText.Hn();
		}
		return Localization.LocalizedText.Hn();
	}

	/// <summary>
	/// Runs once until isSuspended is cleared elsewhere. With a profile present, it calls the
	/// profile with the current sound value and the music-mute setting instead of building buttons.
	/// </summary>
	private void BuildSettingsMenu()
	{
		if (isSuspended)
		{
			return;
		}
		if (profile != null)
		{
			profile.A(SoundPlayer.a());
			profile.a(SettingsManager.Current.IsMusicMuted);
			profile.B(false);
			isSuspended = true;
			return;
		}
		int num = 378;
		int num2 = 100;
		// Three 378x100 buttons are centered horizontally, offset -60, +60 and +180 from the
		// vertically centered top. For example, on a 1280x720 screen x = 451 and the buttons sit
		// at y = 250, 370 and 490.
		int x = (ScreenWidth - num) / 2;
		int num3 = (ScreenHeight - num2) / 2;
		menuButtons = new List<MenuButton>
		{
			new MenuButton(buttonTexture, Font, Localization.LocalizedText.fx(), new Vector2(x, num3 - 60), num, num2, false),
			new MenuButton(buttonTexture, Font, Localization.LocalizedText.HO(), new Vector2(x, num3 + 60), num, num2, false),
			new MenuButton(buttonTexture, Font, Localization.LocalizedText.Ho(), new Vector2(x, num3 + 180), num, num2, false)
		};
		// Handlers are bound by list index, so reordering the buttons above changes which step
		// each one runs.
		menuButtons[0].A(RunCWStep);
		menuButtons[1].A(RunAkStep);
		menuButtons[2].A(RunByStep);
		isSuspended = true;
	}

	[AsyncStateMachine(typeof(SubmitScoreStateMachine))]
	private void InitializeAsync()
	{
		// Standard async-void startup: the struct state machine gets an AsyncVoidMethodBuilder,
		// this instance as Owner and the initial state -1, then Start runs it synchronously until
		// its first await.
		SubmitScoreStateMachine stateMachine = default(SubmitScoreStateMachine);
		stateMachine.Builder = AsyncVoidMethodBuilder.Create();
		stateMachine.Owner = this;
		stateMachine.State = -1;
		stateMachine.Builder.Start(ref stateMachine);
	}

	/// <summary>
	/// Null or empty input is returned unchanged. If every character lies between space and '~'
	/// inclusive, the same instance is returned without allocating.
	/// </summary>
	internal static string StripNonPrintable(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return value;
		}
		bool flag = true;
		for (int i = 0; i < value.Length; i++)
		{
			char c = value[i];
			if (c < ' ' || c > '~')
			{
				flag = false;
				break;
			}
		}
		if (flag)
		{
			return value;
		}
		// Otherwise the string is rebuilt, keeping only the characters that
		// ItemSorting.instance.IsPrintableAscii accepts.
		return new string(value.Where(ItemSorting.instance.IsPrintableAscii).ToArray());
	}
}
