/*
 * Runs a real-time battle between a fixed party and numbered waves of four enemies. Update reads
 * edge-triggered input and gives every frame to an open DeckBuilderDialog. Otherwise it either
 * handles loadout clicks and Space while Idle, or, while Fighting, ticks per-combatant attack
 * timers, applies strikes, and then checks for a wiped-out side. Combo serves as current health
 * and Damage as its maximum, as the strike and health-bar code show. Draw recomputes the board
 * from the screen size into _board, and CellBounds reuses that same layout for Update's click
 * hit-tests.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using EvvaBex.Interfaces;
using Hud;
using HudEnemy = Hud.Enemy;

namespace Menus;

/// <summary>
/// Battle mode: the heroes stand on the left half of the 12×12 grid and each wave of enemies on
/// the right half. Between waves (Idle) a right-click on a hero opens its loadout in the
/// DeckBuilderDialog; Space starts the next wave. Every combatant attacks the first living
/// opponent each time its Duration (milliseconds) has passed.
/// </summary>
internal class BattleScreen
{
    /// <summary>
    /// Only Battle lets the fight advance. Paused and Defeat freeze it, and nothing in this class
    /// ever leaves Defeat.
    /// </summary>
    public enum ScreenState
    {
        Battle,
        Paused,
        Defeat
    }

    /// <summary>
    /// Idle accepts loadout clicks and the Space key. Fighting runs attack timers until one side
    /// has no health left.
    /// </summary>
    public enum ScreenPhase
    {
        Idle,
        Fighting
    }

    private const int GridSize = 12;
    /// <summary>
    /// Enemies per wave. The boss is always the last index, and EnemyCell puts the four enemies on
    /// rows 3 to 6.
    /// </summary>
    private const int WaveSize = 4;

    private readonly List<HeroUnit> _heroes = new List<HeroUnit>();
    private readonly List<HudEnemy> _enemies = new List<HudEnemy>();
    /// <summary>
    /// Milliseconds accumulated toward each combatant's next attack, keyed by instance. StartWave
    /// empties it, so every wave starts everyone from zero.
    /// </summary>
    private readonly Dictionary<Combatant, float> _attackTimers = new Dictionary<Combatant, float>();
    private readonly DeckBuilderDialog _deckBuilder = new DeckBuilderDialog();
    private readonly Random _random = new Random();
    /// <summary>
    /// Last frame's input, so a press counts only on the frame the key or button goes down.
    /// </summary>
    private KeyboardState _prevKeyboard;
    private MouseState _prevMouse;
    /// <summary>
    /// Set by Draw. Before the first Draw it is all zero, so CellBounds yields zero-size cells and
    /// no right-click can hit a hero.
    /// </summary>
    private Rectangle _board;
    /// <summary>
    /// Waves started so far. It is 0 before the first wave, and this number is the only text shown
    /// above the board.
    /// </summary>
    private int _wave;

    public ScreenState State { get; private set; } = ScreenState.Battle;

    public ScreenPhase Phase { get; private set; } = ScreenPhase.Idle;

    public BattleScreen()
    {
        // One hero of each class; the party keeps its levels and loadouts for the whole battle.
        foreach (HeroClass heroClass in Enum.GetValues(typeof(HeroClass)))
        {
            _heroes.Add(new HeroUnit(heroClass));
        }
        // Seeding the previous input keeps a key or button already held when the screen opens from
        // reading as a fresh press.
        _prevKeyboard = Keyboard.GetState();
        _prevMouse = ScaledMouse.GetScaledState();
    }

    /// <summary>
    /// A lost battle stays lost; otherwise the fight freezes or resumes.
    /// </summary>
    public void TogglePause()
    {
        if (State == ScreenState.Defeat)
            return;
        State = State == ScreenState.Paused ? ScreenState.Battle : ScreenState.Paused;
    }

    public void Update(GameTime gameTime)
    {
        KeyboardState keyboard = Keyboard.GetState();
        MouseState mouse = ScaledMouse.GetScaledState();
        bool spacePressed = keyboard.IsKeyDown(Keys.Space) && !_prevKeyboard.IsKeyDown(Keys.Space);
        bool rightClicked = mouse.RightButton == ButtonState.Pressed && _prevMouse.RightButton == ButtonState.Released;
        _prevKeyboard = keyboard;
        _prevMouse = mouse;

        // The open dialog consumes the frame even while paused or after defeat, and the battle
        // does not advance meanwhile.
        if (_deckBuilder.IsOpen)
        {
            _deckBuilder.Update(gameTime, this);
            return;
        }
        if (State != ScreenState.Battle)
            return;

        float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        // Item animation runs in both phases but stops with the pause.
        foreach (HeroUnit hero in _heroes)
            hero.Items?.Update(elapsed, 1f);
        foreach (HudEnemy enemy in _enemies)
            enemy.Items?.Update(elapsed, 1f);

        if (Phase == ScreenPhase.Idle)
        {
            if (rightClicked)
            {
                // Cells come from the last Draw. The first hero whose cell holds the cursor opens,
                // and the break ignores the rest.
                for (int i = 0; i < _heroes.Count; i++)
                {
                    if (CellBounds(HeroCell(i)).Contains(mouse.Position))
                    {
                        _deckBuilder.Open(_heroes[i]);
                        break;
                    }
                }
            }
            if (spacePressed)
                StartWave();
            return;
        }

        // Heroes act before enemies. An enemy killed here is marked Dead in the next loop before
        // it can strike, and fallen heroes never reach Ready, so their timers stop.
        foreach (HeroUnit hero in _heroes)
        {
            if (hero.Combo > 0 && Ready(hero, elapsed))
                Strike(hero, FirstAlive(_enemies));
        }
        foreach (HudEnemy enemy in _enemies)
        {
            if (enemy.Phase == HudEnemy.EnemyPhase.Dead)
                continue;
            if (enemy.Combo <= 0)
            {
                enemy.Phase = HudEnemy.EnemyPhase.Dead;
                continue;
            }
            // Setting this every frame turns the Idle enemies from StartWave into attackers on
            // their first Fighting frame.
            enemy.Phase = HudEnemy.EnemyPhase.Attacking;
            if (Ready(enemy, elapsed))
                Strike(enemy, FirstAlive(_heroes));
        }

        if (FirstAlive(_heroes) == null)
        {
            State = ScreenState.Defeat;
            Phase = ScreenPhase.Idle;
        }
        else if (FirstAlive(_enemies) == null)
        {
            // A cleared wave levels every surviving hero.
            foreach (HeroUnit hero in _heroes)
            {
                if (hero.Combo > 0)
                    hero.DamageReduction();
            }
            // Only the enemy list is emptied here. The wave count stays, and the timers are reset
            // by the next StartWave.
            _enemies.Clear();
            Phase = ScreenPhase.Idle;
        }
    }

    public void Draw(SpriteBatch spriteBatch)
    {
        GameSession session = GameSession.GetInstance();
        Texture2D pixel = session.textures?.GetTexture01();
        SpriteFont font = session.Font;
        if (pixel == null || font == null)
            return;

        // For example, 1280×720 gives 720*3/4 = 540, then /12 = 45 px cells, and a 540 px board
        // centred at (370, 90).
        int cell = Math.Min(session.ScreenWidth, session.ScreenHeight) * 3 / 4 / GridSize;
        _board = new Rectangle((session.ScreenWidth - cell * GridSize) / 2, (session.ScreenHeight - cell * GridSize) / 2, cell * GridSize, cell * GridSize);
        for (int x = 0; x < GridSize; x++)
        {
            for (int y = 0; y < GridSize; y++)
            {
                Color tile = (x + y) % 2 == 0 ? new Color(28, 24, 44) : new Color(22, 19, 36);
                // Columns 0 to 5 are the hero side. The enemy side blends each tile 25% toward
                // dark red.
                spriteBatch.Draw(pixel, CellBounds(new Point(x, y)), x < GridSize / 2 ? tile : Color.Lerp(tile, new Color(60, 20, 20), 0.25f));
            }
        }

        for (int i = 0; i < _heroes.Count; i++)
            DrawCombatant(spriteBatch, pixel, font, _heroes[i], CellBounds(HeroCell(i)), new Color(90, 200, 255));
        // Dead enemies are hidden, while fallen heroes are still drawn, greyed out.
        for (int i = 0; i < _enemies.Count; i++)
        {
            if (_enemies[i].Phase != HudEnemy.EnemyPhase.Dead)
                DrawCombatant(spriteBatch, pixel, font, _enemies[i], CellBounds(EnemyCell(i)), new Color(240, 85, 75));
        }

        string waveText = _wave.ToString();
        spriteBatch.DrawString(font, waveText, new Vector2(_board.X, _board.Y - font.LineSpacing - 8), State == ScreenState.Defeat ? new Color(240, 85, 75) : new Color(255, 215, 0));
        if (State == ScreenState.Paused)
            spriteBatch.Draw(pixel, _board, Color.Black * 0.5f);

        // Drawn last so the dialog sits above the board and the pause shade.
        _deckBuilder.Draw(spriteBatch, this);
    }

    private void StartWave()
    {
        // The counter rises before scaling. Wave 1 has scale 1.0 and wave 5 has 1.6, with its boss
        // at 4.8: third argument (long)(120*4.8) = 576, fourth 57.6.
        _wave++;
        _enemies.Clear();
        _attackTimers.Clear();
        // Enemies grow by 15% a wave; every fifth wave closes with a boss at triple strength.
        float scale = 1f + 0.15f * (_wave - 1);
        for (int i = 0; i < WaveSize; i++)
        {
            bool boss = _wave % 5 == 0 && i == WaveSize - 1;
            float strength = boss ? scale * 3f : scale;
            // The integer argument 2 + _wave / 3 steps up every third wave: 2 for waves 1–2, 3 for
            // waves 3–5, 4 at wave 6.
            HudEnemy enemy = new HudEnemy(_random.Next(SpriteCache.Sprites.Length), StringTable.t(), (long)(120 * strength), 12.0 * strength, 2 + _wave / 3, 0.05f, boss ? 900f : 700f)
            {
                IsBoss = boss,
                Phase = HudEnemy.EnemyPhase.Idle
            };
            _enemies.Add(enemy);
        }
        Phase = ScreenPhase.Fighting;
    }

    /// <summary>
    /// Adds the frame's milliseconds to the combatant's timer and fires once the total reaches
    /// Duration. The timer then returns to 0, dropping any overshoot, so with 20 ms frames a 700 ms
    /// Duration fires about every 35th call. A combatant not yet in the dictionary starts from 0.
    /// </summary>
    private bool Ready(Combatant combatant, float elapsed)
    {
        _attackTimers.TryGetValue(combatant, out float timer);
        timer += elapsed * 1000f;
        bool ready = timer >= combatant.Duration;
        _attackTimers[combatant] = ready ? 0f : timer;
        return ready;
    }

    /// <summary>
    /// Evasion is a percent chance to dodge; a critical hit doubles the blow before armour.
    /// </summary>
    private void Strike(Combatant attacker, Combatant target)
    {
        if (target == null)
            return;
        // Next(100) is 0 to 99, so Evasion 0 never dodges and 100 or more always does.
        if (_random.Next(100) < target.Evasion)
            return;
        double blow = attacker.Power();
        // NextDouble is in [0, 1), so CritChance 0 never crits and 1 always does.
        if (_random.NextDouble() < attacker.CritChance)
            blow *= 2.0;
        // A landed hit always does at least 1. For example, Power 50 doubled to 100 against a
        // reduction of 0.25 gives 75, and a reduction of 1 or more still gives 1.
        long damage = Math.Max(1L, (long)(blow * (1f - target.DamageReduction())));
        // Health is floored at 0, so FirstAlive and the health bar never see a negative value.
        target.Combo = Math.Max(0L, target.Combo - damage);
    }

    /// <summary>
    /// Targets are picked by list order: the earliest entry with health left, or null. Strike
    /// treats null as no attack, and Update treats it as that side being wiped out.
    /// </summary>
    private static T FirstAlive<T>(List<T> combatants) where T : Combatant
    {
        foreach (T combatant in combatants)
        {
            if (combatant.Combo > 0)
                return combatant;
        }
        return null;
    }

    /// <summary>
    /// Heroes stand in column 2, one row each starting at row 3, so the 12-row grid fits at most
    /// nine of them.
    /// </summary>
    private static Point HeroCell(int index) => new Point(2, 3 + index);

    private static Point EnemyCell(int index) => new Point(GridSize - 3, 3 + index);

    /// <summary>
    /// Cell size is the board width over 12, taken from the last Draw.
    /// </summary>
    private Rectangle CellBounds(Point cell)
    {
        int size = _board.Width / GridSize;
        return new Rectangle(_board.X + cell.X * size, _board.Y + cell.Y * size, size, size);
    }

    private static void DrawCombatant(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, Combatant combatant, Rectangle bounds, Color accent)
    {
        bool alive = combatant.Combo > 0;
        combatant.Items?.Draw(spriteBatch, new Vector2(bounds.Center.X, bounds.Bottom), bounds.Width * 1.6f, alive ? Color.White : Color.Gray * 0.5f);
        // The fill fraction is Combo over Damage, or 0 when Damage is not positive. For example,
        // 60 of 120 fills half the bar.
        float health = combatant.Damage > 0 ? (float)combatant.Combo / combatant.Damage : 0f;
        Rectangle bar = new Rectangle(bounds.X + 2, bounds.Bottom - 6, bounds.Width - 4, 4);
        spriteBatch.Draw(pixel, bar, Color.Black * 0.7f);
        spriteBatch.Draw(pixel, new Rectangle(bar.X, bar.Y, (int)(bar.Width * health), bar.Height), accent);
        // The title is drawn at half scale, half a line above the cell, and is dimmed once the
        // combatant is down.
        if (!string.IsNullOrEmpty(combatant.Title))
            spriteBatch.DrawString(font, combatant.Title, new Vector2(bounds.X, bounds.Y - font.LineSpacing * 0.5f), Color.White * (alive ? 0.9f : 0.4f), 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);
    }
}
