/*
 * Turns a boss-spawn command, typed keys and mouse clicks into game actions. Text entry builds
 * Caption key by key and starts a network connection on Enter. Clicks pass through a chain of
 * per-kind limits, range and cell checks before a Building is paid for (or taken from the held
 * item), stored in BuildingsByCell under its cell and sent to ActiveDialog. The trailing methods
 * update per-id tables and sets. Most outcomes post a StringTable message to Messages together
 * with a 0f entry in MessageTimes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using App.Rendering;
using App.Strings;
using EvvaBex;
using EvvaBex.Bosses;
using EvvaBex.Settings;
using Effects2;
using Hud;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Enemy = Effects2.Enemy;

namespace Core;

public partial class GameSession : Microsoft.Xna.Framework.Game
{
    /// <summary>
    /// Needs ActiveLevel; without it a message is posted and nothing spawns. The boss type comes
    /// from args[1], and a missing or unmatched name falls back to Golem.
    /// </summary>
    private void SpawnBossFromCommand(string[] args) {
        if (ActiveLevel == null) {
            Messages.Add(StringTable.gs());
            MessageTimes.Add(0f);
            return;
        }
        BossType bossType = BossType.Golem;
        // Only the input is lowercased, so each StringTable value is compared exactly as stored.
        // Two of the types accept either of two names.
        if (args.Length > 1)
            bossType = args[1].ToLower() switch {
                var name when name == StringTable.gt() || name == StringTable.gT() => BossType.Golem,
                var name when name == StringTable.gu() => BossType.Crystal,
                var name when name == StringTable.gU() => BossType.Stone,
                var name when name == StringTable.gv() || name == StringTable.gW() => BossType.Tree,
                var name when name == StringTable.gV() => BossType.Ancient,
                _ => BossType.Golem,
            };
        // Texture is chosen per boss type. The default arm reuses the Golem texture for any other
        // enum value.
        Texture2D texture = bossType switch {
            BossType.Golem => textures.GetTexture59(),
            BossType.Crystal => textures.GetSprite21(),
            BossType.Stone => textures.GetSprite22(),
            BossType.Tree => textures.GetSprite23(),
            BossType.Ancient => textures.GetSprite24(),
            _ => textures.GetTexture59(),
        };
        // The boss appears 200 world units to the right of the local player.
        Vector2 position = LocalPlayer.Position + new Vector2(200f, 0f);
        (int width, int height, int frameCount, int frameWidth, int frameHeight) size = bossType == BossType.Ancient ? (400, 400, 8, 100, 100) : (400, 400, 6, 128, 128);
        int width = size.width;
        int height = size.height;
        int frameCount = size.frameCount;
        int frameWidth = size.frameWidth;
        int frameHeight = size.frameHeight;
        Enemy boss = new Enemy(position, texture, width, height, frameCount, frameWidth, frameHeight);
        // Fixed stats, in the same argument order SpawnEnemy uses for health, attack and reward.
        // The last value is 10 here, where SpawnEnemy passes 0.
        boss.SetBaseStats(5000L, 100, 50L, 10L);
        // Lane is forced to -1 rather than given an index as SpawnEnemy does.
        boss.Lane = -1;
        boss.InitializeBoss(bossType);
        ActiveLevel.AddEnemyDirect(boss);
        string bossName = bossType switch {
            BossType.Golem => StringTable.gw(),
            BossType.Crystal => StringTable.gX(),
            BossType.Stone => StringTable.gx(),
            BossType.Tree => StringTable.gY(),
            BossType.Ancient => StringTable.gy(),
            _ => StringTable.Fq(),
        };
        Messages.Add(StringTable.gZ() + bossName + StringTable.gz());
        MessageTimes.Add(0f);
        // The burst is centred 125 units right of and below the spawn position, with 30 purple
        // particles.
        this.GetParticleSystem().SpawnExplosionParticles(position + new Vector2(125f, 125f), 30, Color.Purple, 1.5f);
    }
    /// <summary>
    /// Keys act only on the frame they go down, judged against previousKeyboard. Ctrl+C copies
    /// Caption, Ctrl+V appends clipboard text, Enter connects, Backspace trims, and other keys
    /// without Control type a character. Caption never grows past 255 characters through this
    /// method.
    /// </summary>
    private void HandleTextInput() {
        KeyboardState keyboard = Keyboard.GetState();
        Keys[] pressedKeys = keyboard.GetPressedKeys();
        bool shift = keyboard.IsKeyDown(Keys.LeftShift) || keyboard.IsKeyDown(Keys.RightShift);
        bool control = keyboard.IsKeyDown(Keys.LeftControl) || keyboard.IsKeyDown(Keys.RightControl);
        foreach (Keys key in pressedKeys) {
            // Held keys are skipped. This depends on previousKeyboard being replaced after the
            // loop; without that, a held key would repeat every frame.
            if (previousKeyboard.IsKeyDown(key))
                continue;
            if (control && key == Keys.C && Caption.Length > 0) {
                // Clipboard failures are swallowed, leaving Caption unchanged and posting no
                // message.
                try {
                    TextCopy.ClipboardService.SetText(Caption);
                    Messages.Add(StringTable.HA());
                    MessageTimes.Add(0f);
                }
                catch (Exception) {
                }
            }
            else if (control && key == Keys.V) {
                try {
                    // Keeps only ' ' through '~' (codes 32 to 126), so tabs and newlines in copied
                    // text are dropped. A null clipboard result falls back to StringTable.t().
                    string pasted = new string((TextCopy.ClipboardService.GetText() ?? StringTable.t()).Where(c => c >= ' ' && c <= '~').ToArray());
                    // Pasting is all or nothing. A 250-character Caption plus 10 pasted characters
                    // gives 260, which is over 255, so nothing is appended and no message is
                    // posted.
                    if (!string.IsNullOrEmpty(pasted) && Caption.Length + pasted.Length <= 255) {
                        Caption += pasted;
                        Messages.Add(StringTable.Ha());
                        MessageTimes.Add(0f);
                    }
                }
                catch (Exception) {
                }
            }
            else if (key == Keys.Enter && Caption.Length > 0) {
                Messages.Add(StringTable.HB() + Caption);
                MessageTimes.Add(0f);
                // A new GameNetwork replaces ActiveDialog and gets Grid before ConnectAsync
                // receives Caption as its argument.
                ActiveDialog = new GameNetwork(false, pendingResize);
                ActiveDialog.SetHostMap(Grid);
                ActiveDialog.ConnectAsync(Caption);
                // The spawn point is picked by LocalPlayer.Level. FindNearestOpenCell is called
                // with 12 from that point, and the player is moved to the centre of the returned
                // cell.
                if (Grid.GetSpawnPoints() != null && Grid.GetSpawnPoints().Count > 0) {
                    Point spawnPoint = Grid.GetSpawnPoints()[LocalPlayer.Level];
                    Point openCell = Grid.FindNearestOpenCell(spawnPoint, 12);
                    LocalPlayer.Position = this.CellCenter(openCell);
                }
                chatPanelVisible = true;
                wasSuspended = false;
                showMessage = false;
            }
            else if (key == Keys.Back && Caption.Length > 0) {
                Caption = Caption.Substring(0, Caption.Length - 1);
            }
            else if (!control) {
                string text = this.KeyToCharacter(key, shift);
                if (text.Length > 0 && Caption.Length < 255)
                    Caption += text;
            }
        }
        previousKeyboard = keyboard;
    }
    /// <summary>
    /// Maps a narrow key set for caption typing: digits from both rows, letters with shift for
    /// capitals, and three punctuation cases. Everything else returns StringTable.t(). It relies on
    /// D0..D9, NumPad0..NumPad9 and A..Z being contiguous in the Keys enum.
    /// </summary>
    private string KeyToCharacter(Keys key, bool shift) {
        if (key >= Keys.D0 && key <= Keys.D9)
            return ((char)(48 + (key - Keys.D0))).ToString();
        if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
            return ((char)(48 + (key - Keys.NumPad0))).ToString();
        if (key >= Keys.A && key <= Keys.Z) {
            // 97 is the code of 'a', so Keys.C gives 97 + 2 = 99, which is 'c', or 'C' with shift.
            char letter = (char)(97 + (key - Keys.A));
            return !shift ? letter.ToString() : char.ToUpper(letter).ToString();
        }
        if (key == Keys.OemPeriod || key == Keys.Decimal)
            return StringTable.BL();
        if (key == Keys.OemMinus || key == Keys.Subtract)
            return StringTable.bZ();
        if (key == Keys.OemSemicolon && shift)
            return StringTable.ey();
        return StringTable.t();
    }
    /// <summary>
    /// A wider mapping than KeyToCharacter, covering shifted symbols on the digit row and the OEM
    /// keys. Numpad digits and numpad operators ignore shift. Any key not listed returns
    /// StringTable.t().
    /// </summary>
    internal string KeyToText(Microsoft.Xna.Framework.Input.Keys key, bool shift) {
        if (key == Microsoft.Xna.Framework.Input.Keys.Space)
            return StringTable.DL();
        string keyName = key.ToString();
        // Letter keys are found by name: Keys.A prints as "A", one letter. "D1" or "Space" is
        // longer and falls through.
        if (keyName.Length == 1 && char.IsLetter(keyName[0])) {
            char letter = keyName[0];
            return !shift ? letter.ToString().ToLower() : letter.ToString();
        }
        // With shift each digit key maps to its own StringTable entry; without it the digit is
        // built from 48 plus the offset.
        if (key >= Microsoft.Xna.Framework.Input.Keys.D0 && key <= Microsoft.Xna.Framework.Input.Keys.D9) {
            string digitText = null;
            if (shift)
                switch (key) {
                    case Microsoft.Xna.Framework.Input.Keys.D1:
                        digitText = StringTable.bS();
                        break;
                    case Microsoft.Xna.Framework.Input.Keys.D2:
                        digitText = StringTable.Hb();
                        break;
                    case Microsoft.Xna.Framework.Input.Keys.D3:
                        digitText = StringTable.HC();
                        break;
                    case Microsoft.Xna.Framework.Input.Keys.D4:
                        digitText = StringTable.Hc();
                        break;
                    case Microsoft.Xna.Framework.Input.Keys.D5:
                        digitText = StringTable.Dq();
                        break;
                    case Microsoft.Xna.Framework.Input.Keys.D6:
                        digitText = StringTable.HD();
                        break;
                    case Microsoft.Xna.Framework.Input.Keys.D7:
                        digitText = StringTable.Hd();
                        break;
                    case Microsoft.Xna.Framework.Input.Keys.D8:
                        digitText = StringTable.HE();
                        break;
                    case Microsoft.Xna.Framework.Input.Keys.D9:
                        digitText = StringTable.gB();
                        break;
                    case Microsoft.Xna.Framework.Input.Keys.D0:
                        digitText = StringTable.cd();
                        break;
                    default:
                        digitText = StringTable.t();
                        break;
                }
            else
                digitText = ((char)(48 + (key - Microsoft.Xna.Framework.Input.Keys.D0))).ToString();
            return digitText;
        }
        if (key >= Microsoft.Xna.Framework.Input.Keys.NumPad0 && key <= Microsoft.Xna.Framework.Input.Keys.NumPad9)
            return ((char)(48 + (key - Microsoft.Xna.Framework.Input.Keys.NumPad0))).ToString();
        // Numpad operators return at once. Several share an entry with an OEM key: Subtract with
        // unshifted OemMinus, Add with shifted OemPlus, Divide with unshifted OemQuestion, Decimal
        // with unshifted OemPeriod. Multiply shares its entry with shifted D8.
        switch (key) {
            case Microsoft.Xna.Framework.Input.Keys.Subtract:
                return StringTable.bZ();
            case Microsoft.Xna.Framework.Input.Keys.Add:
                return StringTable.bm();
            case Microsoft.Xna.Framework.Input.Keys.Multiply:
                return StringTable.HE();
            case Microsoft.Xna.Framework.Input.Keys.Divide:
                return StringTable.cp();
            case Microsoft.Xna.Framework.Input.Keys.Decimal:
                return StringTable.BL();
        }
        string symbol;
        // Each OEM key picks one of two StringTable entries by shift.
        switch (key) {
            case Microsoft.Xna.Framework.Input.Keys.OemPeriod:
                symbol = shift ? StringTable.He() : StringTable.BL();
                break;
            case Microsoft.Xna.Framework.Input.Keys.OemComma:
                symbol = shift ? StringTable.HF() : StringTable.ce();
                break;
            case Microsoft.Xna.Framework.Input.Keys.OemMinus:
                symbol = shift ? StringTable.FX() : StringTable.bZ();
                break;
            case Microsoft.Xna.Framework.Input.Keys.OemPlus:
                symbol = shift ? StringTable.bm() : StringTable.Hf();
                break;
            case Microsoft.Xna.Framework.Input.Keys.OemQuestion:
                symbol = shift ? StringTable.cl() : StringTable.cp();
                break;
            case Microsoft.Xna.Framework.Input.Keys.OemSemicolon:
                symbol = shift ? StringTable.ey() : StringTable.HG();
                break;
            case Microsoft.Xna.Framework.Input.Keys.OemQuotes:
                symbol = shift ? StringTable.Db() : StringTable.Hg();
                break;
            case Microsoft.Xna.Framework.Input.Keys.OemOpenBrackets:
                symbol = shift ? StringTable.HH() : StringTable.GL();
                break;
            case Microsoft.Xna.Framework.Input.Keys.OemCloseBrackets:
                symbol = shift ? StringTable.HI() : StringTable.Hh();
                break;
            case Microsoft.Xna.Framework.Input.Keys.OemPipe:
                symbol = shift ? StringTable.EK() : StringTable.Hi();
                break;
            case Microsoft.Xna.Framework.Input.Keys.OemTilde:
                symbol = shift ? StringTable.cF() : StringTable.HJ();
                break;
            default:
                symbol = StringTable.t();
                break;
        }
        return symbol;
    }
    /// <summary>
    /// Returns the digit as a number string, for example D5 gives 5 and then "5". Period and
    /// Decimal share one entry, and any other key returns StringTable.t().
    /// </summary>
    private string KeyToDigitText(Microsoft.Xna.Framework.Input.Keys key) {
        if (key >= Microsoft.Xna.Framework.Input.Keys.D0 && key <= Microsoft.Xna.Framework.Input.Keys.D9)
            return ((int)(key - Microsoft.Xna.Framework.Input.Keys.D0)).ToString();
        if (key >= Microsoft.Xna.Framework.Input.Keys.NumPad0 && key <= Microsoft.Xna.Framework.Input.Keys.NumPad9)
            return ((int)(key - Microsoft.Xna.Framework.Input.Keys.NumPad0)).ToString();
        return key == Microsoft.Xna.Framework.Input.Keys.OemPeriod || key == Microsoft.Xna.Framework.Input.Keys.Decimal ? StringTable.BL() : StringTable.t();
    }
    /// <summary>
    /// Does nothing without ActiveLevel. The sprite comes from EntryTable.Find(monsterId), and a
    /// missing texture posts the id and returns before an Enemy is built. The int arguments for
    /// boss type, special type and elements are cast straight to their enums.
    /// </summary>
    public void SpawnEnemy(int monsterId, Vector2 position, long health, int attack, long reward, int resistance, int bonusScore, int lane, int waveIndex, float etherealBonus = 0f, bool held = false, long cooldownTicks = 0, bool isBoss = false, int bossType = 0, int specialType = 0, bool isAirborne = false, int primaryElement = 0, int secondaryElement = 0, int spellIndex = -1) {
        if (ActiveLevel != null) {
            MonsterSprite sprite = EntryTable.Find(monsterId);
            if (sprite.Texture == null) {
                Messages.Add(StringTable.Hj() + monsterId);
                return;
            }
            // Airborne enemies are drawn at 60% size, but never under 40. A width of 128 gives 76,
            // and a width of 50 gives 30, which is raised to 40.
            int spriteWidth = isAirborne ? Math.Max(40, (int)(sprite.Width * 0.6f)) : sprite.Width;
            int spriteHeight = isAirborne ? Math.Max(40, (int)(sprite.Height * 0.6f)) : sprite.Height;
            Enemy enemy = new Enemy(position, sprite.Texture, spriteWidth, spriteHeight, sprite.FrameCount, sprite.FrameWidth, sprite.FrameHeight);
            enemy.targetIndex = monsterId;
            enemy.Lane = lane;
            enemy.IsAirborne = isAirborne;
            enemy.SetBaseStats(health, attack, reward, 0L);
            enemy.Resistance = resistance;
            enemy.BonusScore = bonusScore;
            enemy.SetEtherealBonus(etherealBonus);
            enemy.SetHeld(held);
            enemy.SetCooldownTicks(cooldownTicks);
            // bossType is read only when isBoss is set. The default spellIndex of -1 means no
            // spell is equipped.
            if (isBoss)
                enemy.InitializeBoss((BossType)bossType);
            if (spellIndex >= 0)
                enemy.EquipSpell(spellIndex);
            enemy.ApplySpecialType((Enemy.SpecialType)specialType);
            enemy.SetElements((ElementType)primaryElement, (ElementType)secondaryElement);
            // waveIndex goes with the enemy into ActiveLevel.AddEnemyWithId.
            ActiveLevel.AddEnemyWithId(enemy, waveIndex);
            // The implosion effect plays only when connected and not the host. Offline play and
            // the host skip it.
            if (ActiveDialog != null && !ActiveDialog.IsHost)
                ActiveLevel.PlayImplosion(position, (ElementType)primaryElement);
        }
    }
    /// <summary>
    /// Resolves the machine's own host name and returns the first IPv4 (InterNetwork) address. If
    /// none is found or resolution throws, it returns StringTable.HK().
    /// </summary>
    private string GetLocalIpAddress() {
        try {
            foreach (IPAddress item in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                if (item.AddressFamily == AddressFamily.InterNetwork)
                    return item.ToString();
        }
        catch {
            return StringTable.HK();
        }
        return StringTable.HK();
    }
    /// <summary>
    /// isDialogPending makes this a one-shot until the flag is cleared. If NameInputDialog exists,
    /// it is synced with the sfx volume and music mute setting and opened instead of building
    /// buttons.
    /// </summary>
    private void BuildMainMenu() {
        if (isDialogPending)
            return;
        if (NameInputDialog != null) {
            NameInputDialog.SliderValue(global::Effects2.AudioManager.GetSfxVolume());
            NameInputDialog.IsToggled(SettingsManager.Current.IsMusicMuted);
            NameInputDialog.Open(false);
            isDialogPending = true;
            return;
        }
        int buttonWidth = 378;
        int buttonHeight = 100;
        // The buttons are 378x100, centred horizontally, with their tops 120 units apart. On a
        // 1920-wide screen, x = (1920 - 378) / 2 = 771.
        int x = (ScreenWidth - buttonWidth) / 2;
        int y = (ScreenHeight - buttonHeight) / 2;
        Embers = new List<HoverButton> {
            new HoverButton(blankTexture, Font, StringTable.fv(), new Vector2(x, y - 60), buttonWidth, buttonHeight, false),
            new HoverButton(blankTexture, Font, StringTable.Hk(), new Vector2(x, y + 60), buttonWidth, buttonHeight, false),
            new HoverButton(blankTexture, Font, StringTable.HL(), new Vector2(x, y + 180), buttonWidth, buttonHeight, false)
        };
        // Handlers follow list order: continue, fullscreen, back to the main menu.
        Embers[0].AddClicked(OnResetSessionClicked);
        Embers[1].AddClicked(OnFullscreenClicked);
        Embers[2].AddClicked(OnRestartClicked);
        isDialogPending = true;
    }
    /// <summary>
    /// Null or empty input is returned as is. A first scan lets text that is already printable be
    /// returned as the same instance with no allocation. Otherwise only ' ' through '~' are kept,
    /// so "ab\tc" becomes "abc".
    /// </summary>
    internal static string StripNonPrintable(string text) {
        if (string.IsNullOrEmpty(text))
            return text;
        bool allPrintable = true;
        foreach (char c in text)
            if (c < ' ' || c > '~') {
                allPrintable = false;
                break;
            }
        return allPrintable ? text : new string(text.Where(c => c >= ' ' && c <= '~').ToArray());
    }
    /// <summary>
    /// Places the selected Board item at the clicked grid cell. Every rule is checked before gold
    /// changes or the building is stored. Board.Loaded works as a latch: while it is set, clicks
    /// are ignored until the left button is released.
    /// </summary>
    public void HandleMouseClick() {
        if (!Board.IsEnabled)
            return;
        MouseState mouse = ScaledMouse.GetScaledState();
        // Scaled screen coordinates are turned into world space through Camera2 and then into a
        // grid cell.
        Vector2 world = Camera2.ScreenToWorld(new Vector2(mouse.X, mouse.Y));
        Point cell = this.ToCellPoint(world);
        // Clicks outside the grid return before the latch check, so a release there does not clear
        // Board.Loaded.
        if (cell.X < 0 || cell.X >= Grid.GetWidth() || cell.Y < 0 || cell.Y >= Grid.GetHeight())
            return;
        if (Board.Loaded) {
            if (mouse.LeftButton == ButtonState.Released)
                Board.Loaded = false;
            return;
        }
        // Placement runs only on the press edge against PreviousMouse, so holding the button does
        // not place repeatedly.
        if (mouse.LeftButton == ButtonState.Pressed && PreviousMouse.LeftButton == ButtonState.Released) {
            KeyboardState keyboard = Keyboard.GetState();
            bool shiftHeld = keyboard.IsKeyDown(Keys.LeftShift) || keyboard.IsKeyDown(Keys.RightShift);
            if (Board.Caption == StringTable.fH()) {
                // During a transition, a different predicate decides whether an existing core
                // blocks the placement, and a different message is shown.
                bool blocked = IsTransitionActive()
                    ? BuildingsByCell.Values.Any(DelegateCache.Instance.IsLivingCoreWithGroup)
                    : BuildingsByCell.Values.Any(IsOwnLivingCore);
                if (blocked) {
                    string message = IsTransitionActive() ? StringTable.HM() : StringTable.Hl();
                    Messages.Add(message);
                    MessageTimes.Add(0f);
                    Board.ClearSelection(false);
                    return;
                }
            }
            if (Board.Caption == StringTable.ee() && BuildingsByCell.Values.Any(IsOwnBase)) {
                Messages.Add(StringTable.Hm());
                MessageTimes.Add(0f);
                Board.ClearSelection(false);
                return;
            }
            // Barrier pieces are capped by GetThreatLevel for the player's level. A cap of exactly
            // 1 gets its own message.
            int barrierPieces = BuildingsByCell.Values.Count(IsOwnLivingTower);
            int barrierPieceCap = GetThreatLevel(LocalPlayer.Level);
            if (Board.Caption == StringTable.eT() && barrierPieces >= barrierPieceCap) {
                Messages.Add((barrierPieceCap == 1) ? StringTable.Hn() : StringTable.HN());
                MessageTimes.Add(0f);
                Board.ClearSelection(false);
                return;
            }
            int limitedCount = BuildingsByCell.Values.Count(IsOwnLivingSupport);
            // At most 3 of the buildings counted by IsOwnLivingSupport are allowed.
            if (Board.Caption == StringTable.HO() && limitedCount >= 3) {
                Messages.Add(StringTable.Ho());
                MessageTimes.Add(0f);
                Board.ClearSelection(false);
                return;
            }
            if (Board.Caption == StringTable.HP() && BuildingsByCell.Values.Any(IsOwnLivingDefense)) {
                Messages.Add(StringTable.Hp());
                MessageTimes.Add(0f);
                Board.ClearSelection(false);
                return;
            }
            // Special-key items are refused entirely while HasBoard() is true. Otherwise at most 3
            // of them are allowed.
            if (HasBoard() && IsSpecialKey(Board.Caption)) {
                Messages.Add(StringTable.HQ());
                MessageTimes.Add(0f);
                Board.ClearSelection(false);
                return;
            }
            if (IsSpecialKey(Board.Caption) && BuildingsByCell.Values.Count(IsOwnLivingCaptioned) >= 3) {
                Messages.Add(StringTable.Hq() + ResolveKey(Board.Caption) + StringTable.HR());
                MessageTimes.Add(0f);
                Board.ClearSelection(false);
                return;
            }
            // The player's cell comes from integer division by the tile size. The Manhattan
            // distance must be 10 or less: from (5,5), a click on (12,8) gives 7 + 3 = 10 and is
            // allowed, while (12,9) gives 11 and does nothing with no message.
            Point playerCell = new Point((int)(LocalPlayer.Position.X / Grid.GetTileSize()), (int)(LocalPlayer.Position.Y / Grid.GetTileSize()));
            if (Math.Abs(cell.X - playerCell.X) + Math.Abs(cell.Y - playerCell.Y) <= 10 && Grid.IsFree(cell.X, cell.Y) && !BuildingsByCell.ContainsKey(cell)) {
                // These rejections post a message but keep the current selection, unlike the limit
                // checks above.
                if (IsBoardCell(cell)) {
                    Messages.Add(StringTable.Hr());
                    MessageTimes.Add(0f);
                    return;
                }
                if (CanSpawnEnemies() && !isAutoPlay) {
                    Messages.Add(StringTable.HS());
                    MessageTimes.Add(0f);
                    return;
                }
                if (IsWalkable(cell, LocalPlayer.Level)) {
                    Messages.Add(StringTable.Hs());
                    MessageTimes.Add(0f);
                    return;
                }
                if (IsOutsideBoard(cell)) {
                    Messages.Add(StringTable.HT());
                    MessageTimes.Add(0f);
                    return;
                }
                if (HasBoard() || CanSpawnEnemies()) {
                    if (Board.Caption == StringTable.HP()) {
                        Messages.Add(CanSpawnEnemies() ? StringTable.HU() : StringTable.Ht());
                        MessageTimes.Add(0f);
                        Board.ClearSelection(false);
                        return;
                    }
                }
                // The building's top-left world position is the cell times the tile size.
                Vector2 cellPosition = new Vector2(cell.X * Grid.GetTileSize(), cell.Y * Grid.GetTileSize());
                Building building;
                // For these two captions Board.Icon goes in the fifth constructor argument; for
                // all others it goes in the fourth.
                if (Board.Caption == StringTable.Hu() || Board.Caption == StringTable.HV())
                    building = new Building((int)cellPosition.X, (int)cellPosition.Y, Board.Caption, null, Board.Icon);
                else
                    building = new Building((int)cellPosition.X, (int)cellPosition.Y, Board.Caption, Board.Icon, null);
                // The held item is used only if its Tags match the selected caption.
                bool placingHeld = Held != null && Held.Tags == Board.Caption;
                // building.Level() is the gold cost. Placing the held item costs nothing.
                if (placingHeld || LocalPlayer.Gold >= building.Level()) {
                    if (building.Kind == StringTable.eT() && previousWheel < barrierPieceCap)
                        previousWheel++;
                    // This kind also needs gold of at least SpawnInterval, which rises by 1000
                    // after each paid placement. Only building.Level() is subtracted. With
                    // SpawnInterval at 2000 and 1500 gold, the placement is refused even if its
                    // cost is lower.
                    if (!placingHeld && building.Kind == StringTable.ER()) {
                        if (LocalPlayer.Gold < SpawnInterval) {
                            Messages.Add(StringTable.Hv());
                            MessageTimes.Add(0f);
                            return;
                        }
                        SpawnInterval += 1000;
                    }
                    if (!placingHeld)
                        LocalPlayer.Gold = LocalPlayer.Gold - building.Level();
                    // The cell and id are set before the building is stored and before
                    // CurrentIndex is sent to peers.
                    building.TilePoint(cell);
                    building.AssignId();
                    // AmplifyUnlocked and AmplifyFactor are also sent to peers below, so they apply
                    // the same amplification.
                    if (AmplifyUnlocked)
                        building.Amplify(AmplifyFactor);
                    // Dictionary.Add throws on a duplicate key. The ContainsKey check above keeps
                    // the cell unused.
                    BuildingsByCell.Add(cell, building);
                    if (HasActiveLayout())
                        building.ApplyScaledReset(player);
                    if (placingHeld) {
                        LocalPlayer.Items.Remove(Held);
                        Messages.Add($"{StringTable.HW()}{Held.Name}{StringTable.Hw()}{building.Kind}{StringTable.HX()}");
                        int salvageLevel = player?.CountTrait(ItemTrait.GreedyHands) ?? 0;
                        // Salvage chance is min(0.9, 0.3 x GreedyHands count): 30% at 1, 60% at 2,
                        // 90% at 3 and still 90% at 4 or more.
                        if (salvageLevel > 0 && random.NextDouble() < Math.Min(0.9, 0.3f * salvageLevel)) {
                            LootTable.LootEntry entry = LootTable.FindEntry(Held.Tags);
                            if (entry != null) {
                                // The new item comes from the loot entry matching Held.Tags, at
                                // Held.Rank but never below 1. If the inventory refuses it, it
                                // drops as a LootBeacon.
                                global::Items.ItemDefinition item = LootTable.CreateItem(entry, Math.Max(1, Held.Rank));
                                Vector2 dropPosition = player?.Position ?? LocalPlayer.Position;
                                if (!LocalPlayer.TryAddItem(item))
                                    Rewards.Add(new LootBeacon(item, dropPosition, item.Icon));
                                CloseOverlay();
                                this.GetParticleSystem()?.SpawnGlowingSpiralParticles(dropPosition, 10, new Color(255, 215, 90), 1f);
                                FloatingTextManager.Show(StringTable.Hx(), StringTable.HY(), dropPosition + new Vector2(0f, -170f), new Color(255, 215, 90), false, false, null, false, false, 1.3f, false, 0f);
                                Messages.Add(StringTable.Hy() + item.Name + StringTable.HZ());
                                MessageTimes.Add(0f);
                            }
                        }
                        MessageTimes.Add(0f);
                        // Held is cleared only after the salvage step, which still reads
                        // Held.Tags, Held.Rank and Held.Name.
                        Held = null;
                        CloseOverlay();
                        Board.ClearSelection(false);
                        int relicLevel = player?.EngineerStacks ?? 0;
                        if (relicLevel > 0) {
                            // TryRunAction runs 3 times per EngineerStacks stack, so 2 stacks give
                            // 6 calls on the new building.
                            for (int i = 0; i < relicLevel * 3; i++)
                                building.TryRunAction(false, true);
                            Vector2 anchor = building.GetAnchorPoint();
                            this.GetParticleSystem()?.SpawnDivinePillar(anchor, 40, Color.White, new Color(255, 200, 90), 560f, 60f);
                            this.GetParticleSystem()?.SpawnShockwaveRing(anchor, 400f, new Color(255, 200, 90), 0.7f, 12f);
                            Messages.Add($"{StringTable.Hz()}{building.Kind}{StringTable.hA()}{building.Level2}{StringTable.bS()}");
                            MessageTimes.Add(0f);
                        }
                    }
                    else if (!shiftHeld) {
                        Board.ClearSelection(false);
                    }
                    global::Effects2.AudioManager.PlaySoundAt(GetInstance().EffectHost.Effect25(), 3.7f, building.Position, Camera2.Position, 5000f);
                    // Peers get the cell, caption, level and the building's CurrentIndex. With no
                    // ActiveDialog, nothing is sent.
                    ActiveDialog?.SendObjectDamage(cell, Board.Caption, LocalPlayer.Level, building.CurrentIndex, AmplifyUnlocked, AmplifyFactor);
                    return;
                }
                // Reached only when gold is short. The caption is appended to the message and the
                // selection is kept.
                Messages.Add(StringTable.ha() + Board.Caption);
                MessageTimes.Add(0f);
            }
        }
    }
    /// <summary>
    /// Non-zero only for HoverIndex: -50 while the StartTimedEffect countdown runs, then 100 once
    /// TickTimedEffect sets HintPending. Sentinel ids and all other ids get 0.
    /// </summary>
    internal int GetTimedModifier(int id) {
        if (IsSentinel(id))
            return 0;
        if (id != HoverIndex)
            return 0;
        if (HintLimit > 0)
            return -50;
        return HintPending ? 100 : 0;
    }
    /// <summary>
    /// Only the first call has effect. Once set, HintDismissed turns away every later call.
    /// </summary>
    internal void StartTimedEffect(int id) {
        if (HintDismissed)
            return;
        HintDismissed = true;
        HoverIndex = id;
        // After this, ten TickTimedEffect calls pass with GetTimedModifier returning -50 for this
        // id.
        HintLimit = 10;
        HintPending = false;
        Messages.Add(StringTable.hB());
        MessageTimes.Add(0f);
    }
    /// <summary>
    /// Each call counts HintLimit down by one. On the call that reaches 0, it sets HintPending and
    /// posts a message once; later calls return at the guard.
    /// </summary>
    private void TickTimedEffect() {
        if (HintLimit <= 0)
            return;
        HintLimit--;
        if (HintLimit == 0) {
            HintPending = true;
            Messages.Add(StringTable.hb());
            MessageTimes.Add(0f);
        }
    }
    /// <summary>
    /// Ignores id -500. The entry becomes GetCount's value for the id, raised to at least 1, so a
    /// value of 3 stays 3 and calling again does not stack. The other UpgradeSkill methods follow
    /// the same pattern on their own tables.
    /// </summary>
    internal void UpgradeSkillOne(int id) {
        if (id == -500)
            return;
        ArmorByCell[id] = Math.Max(GetCount(ArmorByCell, id), 1);
        Messages.Add(StringTable.hC());
        MessageTimes.Add(0f);
    }
    internal void UpgradeSkillTwo(int id) {
        if (id == -500)
            return;
        FreezeTimers[id] = Math.Max(GetCount(FreezeTimers, id), 1);
        Messages.Add(StringTable.hc());
        MessageTimes.Add(0f);
    }
    internal void UpgradeSkillThree(int id) {
        if (id == -500)
            return;
        BurnTimers[id] = Math.Max(GetCount(BurnTimers, id), 1);
        Messages.Add(StringTable.hD());
        MessageTimes.Add(0f);
    }
    internal void UpgradeSkillFour(int id) {
        if (id == -500)
            return;
        ShockTimers[id] = Math.Max(GetCount(ShockTimers, id), 1);
        Messages.Add(StringTable.hd());
        MessageTimes.Add(0f);
    }
    internal void UpgradeSkillFive(int id) {
        if (id == -500)
            return;
        RangeByCell[id] = Math.Max(GetCount(RangeByCell, id), 1);
        Messages.Add(StringTable.hE());
        MessageTimes.Add(0f);
    }
    /// <summary>
    /// Ignores id -500. The id is added to Attackers and its next attack time is reset to 0. Each
    /// building in the group with experience loses 10%, rounded up and at least 1, never going
    /// below 0: 25 becomes 22, and 5 becomes 4.
    /// </summary>
    internal void ApplyDecay(int id) {
        if (id == -500)
            return;
        Attackers.Add(id);
        NextAttackTimes[id] = 0.0;
        foreach (Building item in BuildingsByCell.Values)
            if (item.Group == id && item.Experience() > 0L) {
                int amount = Math.Max(1, (int)Math.Ceiling(item.Experience() * 0.1f));
                item.Experience(Math.Max(0L, item.Experience() - amount));
            }
        Messages.Add(StringTable.he());
        MessageTimes.Add(0f);
    }
    /// <summary>
    /// Same pattern as UpgradeSkillOne, on CostByCell.
    /// </summary>
    internal void UpgradeSkillSix(int id, int level) {
        if (id == -500)
            return;
        CostByCell[id] = Math.Max(GetCount(CostByCell, id), 1);
        Messages.Add(StringTable.hF());
        MessageTimes.Add(0f);
    }
    /// <summary>
    /// Runs for any id and changes only building experience, by 15% rounded up: 20 becomes 17, and
    /// 1 becomes 0.
    /// </summary>
    internal void ApplyErosion(int id) {
        foreach (Building item in BuildingsByCell.Values)
            if (item.Group == id && item.Experience() > 0L) {
                int amount = Math.Max(1, (int)Math.Ceiling(item.Experience() * 0.15f));
                item.Experience(Math.Max(0L, item.Experience() - amount));
            }
        Messages.Add(StringTable.hf());
        MessageTimes.Add(0f);
    }
    /// <summary>
    /// Sentinel ids are ignored. Otherwise the id goes into SeenIds and a message is posted. The
    /// other Register methods do the same, each with its own collection.
    /// </summary>
    internal void RegisterMoat(int id) {
        if (IsSentinel(id))
            return;
        SeenIds.Add(id);
        Messages.Add(StringTable.hG());
        MessageTimes.Add(0f);
    }
    internal void RegisterSpike(int id) {
        if (IsSentinel(id))
            return;
        BlockedIds.Add(id);
        Messages.Add(StringTable.hg());
        MessageTimes.Add(0f);
    }
    internal void RegisterPortal(int id) {
        if (IsSentinel(id))
            return;
        TaggedIds.Add(id);
        Messages.Add(StringTable.hH());
        MessageTimes.Add(0f);
    }
    internal void RegisterMine(int id) {
        if (IsSentinel(id))
            return;
        MarkedIds.Add(id);
        Messages.Add(StringTable.hh());
        MessageTimes.Add(0f);
    }
    internal void RegisterRune(int id) {
        if (IsSentinel(id))
            return;
        HiddenIds.Add(id);
        Messages.Add(StringTable.hI());
        MessageTimes.Add(0f);
    }
    internal void RegisterBeacon(int id) {
        if (IsSentinel(id))
            return;
        LockedIds.Add(id);
        Messages.Add(StringTable.hi());
        MessageTimes.Add(0f);
    }
}
