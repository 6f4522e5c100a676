/*
 * Evaluates authored map triggers each frame and runs their actions when an event fires and every
 * condition passes. Load wraps each trigger in per-trigger runtime memory, and Update turns game
 * state into edges such as a level starting or ending, a hero entering a tile, or a unit dying. A
 * firing trigger goes through TryFire, then ConditionsMet, then Execute for each action. Visual
 * actions run locally and go out through SendFx as a kind byte, a position, two numbers and
 * optional text; ApplyNetworkedFx replays them through the same Fx helpers. All state is static
 * and reset by Load or Clear; RegisterUnit supplies the ids that unit events and conditions look
 * up.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Core;
using App.Rendering;
using Effects2;

namespace EvvaBex.MapEditor
{
    /// <summary>
    /// Runtime evaluation of authored map triggers. Runs on the host; clients replay
    /// the visual effects through ApplyNetworkedFx.
    /// </summary>
    internal static class TriggerRunner
    {
        // Network FX kinds.
        public const byte FX_EFFECT = 1, FX_SHOCKWAVE = 2, FX_SHAKE = 3, FX_FLASH = 4, FX_BUFF = 5, FX_CHAT = 6;

        /// <summary>
        /// Runtime memory paired with one authored trigger, so events fire on transitions rather
        /// than on every frame while a state holds.
        /// </summary>
        private class LiveTrigger
        {
            public MapTriggerData Data;
            public bool FiredOnce;       // one-shot guard
            public float Timer;          // EverySeconds accumulator
            public bool HeroInside;      // HeroEntersTile edge memory
            public bool UnitWasAlive;    // UnitDies edge memory
            /// <summary>
            /// Stays false until the first evaluated frame samples the unit, so that sample only
            /// records aliveness; a unit already dead or not yet registered then cannot fire
            /// UnitDies at once.
            /// </summary>
            public bool UnitSeen;
        }

        private static readonly List<LiveTrigger> _live = new List<LiveTrigger>();
        /// <summary>
        /// Holds objects of several runtime types keyed by authoring id; IsUnitAlive picks its test
        /// by type, and re-registering an id replaces the earlier entry.
        /// </summary>
        private static readonly Dictionary<int, object> _units = new Dictionary<int, object>();
        private static readonly Random _rng = new Random();
        /// <summary>
        /// Counts only frames in which Update gets past its early returns, and restarts from zero
        /// on Load or Clear; AfterSeconds and TimeAtLeast both read it.
        /// </summary>
        private static float _elapsed;
        /// <summary>
        /// IsLevelActive as seen on the previous evaluated frame, used to detect a level starting
        /// or finishing.
        /// </summary>
        private static bool _lastInProgress;

        public static bool Active => _live.Count > 0;

        // ---- loading ---------------------------------------------------------

        public static void Load(List<MapTriggerData>? triggers)
        {
            // Clearing first makes a reload replace the old set, and a null list leaves the runner
            // inactive.
            Clear();
            if (triggers == null) return;
            foreach (var d in triggers)
            {
                if (d == null) continue;
                _live.Add(new LiveTrigger { Data = d });
            }
        }

        public static void Clear()
        {
            _live.Clear();
            _units.Clear();
            _elapsed = 0f;
            _lastInProgress = false;
        }

        /// <summary>Record a map-spawned unit's live reference under its authoring id.</summary>
        public static void RegisterUnit(int id, object entity)
        {
            // Ids of zero or below are dropped, matching IsUnitAlive, which reports them as not
            // alive.
            if (id > 0 && entity != null) _units[id] = entity;
        }

        public static bool IsUnitAlive(int id)
        {
            if (id <= 0 || !_units.TryGetValue(id, out var o)) return false;
            // A building counts as alive only while it has health and is still a value in
            // BuildingsByCell; any unrecognised type counts as dead.
            return o switch
            {
                Enemy m => m.IsAlive(),
                Building t => t.HasHealth() && GameSession.GetInstance().BuildingsByCell.ContainsValue(t),
                Caster p => !p.IsDead2(),
                Core.Hero np => !np.IsDead,
                _ => false
            };
        }

        // ---- per-frame evaluation -------------------------------------------

        public static void Update(float dt)
        {
            if (_live.Count == 0) return;
            var gs = GameSession.GetInstance();
            if (gs?.Grid == null) return;
            // Evaluation is skipped when a dialog exists that is not the host; with no dialog at
            // all, triggers still run locally.
            if (gs.ActiveDialog != null && !gs.ActiveDialog.IsHost) return; // host only

            _elapsed += dt;
            int wave = gs.stage;
            bool inProg = gs.IsLevelActive;
            // Because _lastInProgress starts false after Clear, a level that is already active at
            // load registers as a start on the first evaluated frame.
            bool waveStarted = inProg && !_lastInProgress;
            bool waveDone = !inProg && _lastInProgress;
            _lastInProgress = inProg;

            foreach (var live in _live)
            {
                var d = live.Data;
                // Skipped triggers keep their timers and edge memory frozen until they become
                // eligible again.
                if (!d.Enabled || d.Actions == null || d.Actions.Count == 0) continue;

                switch (d.Event)
                {
                    case "GameStart":
                        // FiredOnce is set before TryFire, so if the conditions fail the trigger
                        // is still spent and never retries; AfterSeconds behaves the same way.
                        if (live.FiredOnce) break; // one-shot
                        live.FiredOnce = true;
                        TryFire(d);
                        break;
                    case "AfterSeconds":
                        if (!live.FiredOnce && _elapsed >= d.EventSeconds)
                        {
                            live.FiredOnce = true;
                            TryFire(d);
                        }
                        break;
                    case "EverySeconds":
                        live.Timer += dt;
                        // The interval is floored at one second, so an EventSeconds of 0.2 fires
                        // once a second. Resetting to zero drops any overshoot: with dt 0.4 and a
                        // 1 s interval, it fires at 1.2 s and then at 2.4 s.
                        if (live.Timer >= Math.Max(1f, d.EventSeconds))
                        {
                            live.Timer = 0f;
                            TryFire(d);
                        }
                        break;
                    case "WaveStart":
                        // An EventWave of zero or less matches any wave; otherwise it must equal
                        // gs.stage on the frame of the edge.
                        if (waveStarted && (d.EventWave <= 0 || d.EventWave == wave)) TryFire(d);
                        break;
                    case "WaveComplete":
                        if (waveDone && (d.EventWave <= 0 || d.EventWave == wave)) TryFire(d);
                        break;
                    case "HeroEntersTile":
                    {
                        var hp = gs.player;
                        // The tile comes from truncating position over tile size, so with size 64
                        // an X of 130 gives tile 2. Firing needs an outside-to-inside change, so
                        // the hero must leave and re-enter to fire again.
                        bool inside = hp != null && !hp.IsDead2()
                            && (int)(hp.Position.X / gs.Grid.GetTileSize()) == d.EventTileX
                            && (int)(hp.Position.Y / gs.Grid.GetTileSize()) == d.EventTileY;
                        if (inside && !live.HeroInside) TryFire(d);
                        live.HeroInside = inside;
                        break;
                    }
                    case "UnitDies":
                    {
                        bool alive = IsUnitAlive(d.EventUnitId);
                        if (!live.UnitSeen)
                        {
                            live.UnitSeen = true;
                            live.UnitWasAlive = alive;
                        }
                        else
                        {
                            // Fires only on an alive-to-dead change; a unit that was never alive
                            // here never fires.
                            if (live.UnitWasAlive && !alive) TryFire(d);
                            live.UnitWasAlive = alive;
                        }
                        break;
                    }
                }
            }
        }

        private static void TryFire(MapTriggerData d)
        {
            // Conditions are checked when the event occurs, and a failed check consumes that
            // occurrence.
            if (!ConditionsMet(d)) return;
            Fire(d);
        }

        private static bool ConditionsMet(MapTriggerData d)
        {
            // Conditions combine with AND; null entries and unknown types pass.
            if (d.Conditions == null || d.Conditions.Count == 0) return true;
            var gs = GameSession.GetInstance();
            foreach (var c in d.Conditions)
            {
                if (c == null) continue;
                bool ok = c.Type switch
                {
                    "WaveAtLeast" => gs.stage >= c.A,
                    "WaveAtMost" => gs.stage <= c.A,
                    "GoldAtLeast" => gs.LocalPlayer != null && gs.LocalPlayer.Gold >= c.A,
                    "TimeAtLeast" => _elapsed >= c.A,
                    "UnitAlive" => IsUnitAlive(c.UnitId),
                    "UnitDead" => !IsUnitAlive(c.UnitId),
                    "HeroAlive" => gs.player != null && !gs.player.IsDead2(),
                    "HeroDead" => gs.player == null || gs.player.IsDead2(),
                    _ => true
                };
                if (!ok) return false;
            }
            return true;
        }

        // ---- actions ---------------------------------------------------------

        private static void Fire(MapTriggerData d)
        {
            foreach (var a in d.Actions)
            {
                // Each action runs in its own try, so one throwing action does not stop the later
                // ones; the exception is discarded.
                try { Execute(a); }
                catch (Exception) { }
            }
        }

        private static void Execute(TriggerActionData a)
        {
            var gs = GameSession.GetInstance();
            var host = gs.ActiveDialog;
            int ts = gs.Grid.GetTileSize();
            // The tile centre, so tile 3 with size 64 gives 3*64 + 32 = 224.
            Vector2 world = new Vector2(a.TileX * ts + ts / 2f, a.TileY * ts + ts / 2f);

            switch (a.Type)
            {
                case "SpawnMonster":
                {
                    // The count is bounded to 1 to 50, so a count of 0 still spawns one monster.
                    int n = Math.Clamp(a.Count, 1, 50);
                    for (int i = 0; i < n; i++)
                        CustomMapTowerSpawner.SpawnMonster(new PlacedMonsterData
                        {
                            TileX = a.TileX, TileY = a.TileY,
                            TypeId = a.MonsterTypeId, Health = a.Health, Damage = a.Damage
                        });
                    break;
                }
                case "PlayEffect":
                    TriggerEffects.Play(a.Text, world);
                    host?.SendFx(FX_EFFECT, world, 0, 0, a.Text);
                    break;
                case "Shockwave":
                {
                    // The radius is raised to at least 200, so an A of 50 becomes 200; the raised
                    // value is also what is sent to clients.
                    long radius = Math.Max(200, a.A);
                    FxShockwave(world, radius);
                    host?.SendFx(FX_SHOCKWAVE, world, radius, 0, null);
                    break;
                }
                case "ScreenShake":
                {
                    long intensity = Math.Clamp(a.A, 1, 40);
                    FxShake(intensity);
                    host?.SendFx(FX_SHAKE, world, intensity, 0, null);
                    break;
                }
                case "LightFlash":
                {
                    long radius = Math.Max(400, a.A);
                    FxFlash(world, radius);
                    host?.SendFx(FX_FLASH, world, radius, 0, null);
                    break;
                }
                case "GiveGold":
                {
                    long amt = Math.Max(0, a.A);
                    // The sum is formed in long and capped at int.MaxValue before the cast, so a
                    // large bonus saturates instead of wrapping negative; a negative A adds
                    // nothing.
                    gs.LocalPlayer.Gold = (int)Math.Min(gs.LocalPlayer.Gold + amt, int.MaxValue);
                    gs.Messages.Add($"[Map] +{amt} gold");
                    gs.MessageTimes.Add(0);
                    host?.SendHeroGoldChange(-1, amt);
                    break;
                }
                case "ChatMessage":
                {
                    string msg = "[Map] " + GameSession.DecodeNewlines(a.Text ?? "");
                    FxChat(msg);
                    // Clients receive the message with its prefix already applied, and FxChat adds
                    // nothing further.
                    host?.SendFx(FX_CHAT, world, 0, 0, msg);
                    break;
                }
                case "TeleportMonsters":
                {
                    var mm = gs.ActiveLevel;
                    if (mm == null) break;
                    foreach (var kv in mm.GetEnemies())
                    {
                        var m = kv.Value;
                        if (m == null || !m.IsAlive()) continue;
                        // Each live monster lands within half a tile on each axis of the tile
                        // centre. This case makes no SendFx call.
                        m.Position = world + new Vector2((float)(_rng.NextDouble() - 0.5) * ts,
                                                         (float)(_rng.NextDouble() - 0.5) * ts);
                    }
                    break;
                }
                case "BuffMonsters":
                    FxBuffMonsters(a.A, a.B);
                    host?.SendFx(FX_BUFF, world, a.A, a.B, null);
                    break;
            }
        }

        // ---- FX executors (mirrored on clients) ------------------------------

        public static void ApplyNetworkedFx(byte kind, Vector2 world, long a, long b, string? text)
        {
            // Unknown kinds are ignored. FxShake and FxFlash bound their inputs again, so values
            // received from the network stay in range.
            if (GameSession.GetInstance() == null) return;
            switch (kind)
            {
                case FX_EFFECT: TriggerEffects.Play(text, world); break;
                case FX_SHOCKWAVE: FxShockwave(world, a); break;
                case FX_SHAKE: FxShake(a); break;
                case FX_FLASH: FxFlash(world, a); break;
                case FX_BUFF: FxBuffMonsters(a, b); break;
                case FX_CHAT: FxChat(text ?? ""); break;
            }
        }

        private static void FxShockwave(Vector2 world, long radius)
        {
            RippleSystem.AddShockwave(world, radius, 0.6f, 1f);
            GameSession.GetInstance().GetParticleSystem()?.SpawnShockwaveRing(world, radius,
                new Color(255, 170, 60), 0.85f, 16f);
        }

        private static void FxShake(long intensity)
        {
            GameSession.GetInstance().Camera2?.StartShake(Math.Clamp(intensity, 1, 40), 0.6f);
        }

        private static void FxFlash(Vector2 world, long radius)
        {
            GameSession.GetInstance().GetCamera()?.AddLight(world, Math.Max(400f, radius),
                new Color(255, 240, 200), 0.8f);
        }

        private static void FxChat(string msg)
        {
            GameSession.GetInstance().Messages.Add(msg);
            GameSession.GetInstance().MessageTimes.Add(0);
        }

        private static void FxBuffMonsters(long dmgPct, long hpPct)
        {
            var mm = GameSession.GetInstance().ActiveLevel;
            if (mm == null) return;
            // The percent is floored at -90, so the multiplier is at least 0.1: 50 gives 1.5 and
            // -200 gives 0.1. Each firing multiplies on top of any earlier buff.
            double dm = 1.0 + Math.Max(-90, dmgPct) / 100.0;
            double hm = 1.0 + Math.Max(-90, hpPct) / 100.0;
            foreach (var kv in mm.GetEnemies())
            {
                var m = kv.Value;
                if (m == null || !m.IsAlive()) continue;
                m.BaseDamage = Math.Max(0, (long)(m.BaseDamage * dm));
                m.MaxHealth = Math.Max(1, (long)(m.MaxHealth * hm));
                // Current health scales by the same factor as the maximum and is floored at 1, so
                // 80/100 with hpPct 25 becomes 100/125.
                m.set_Health(Math.Max(1, (long)(m.get_Health() * hm)));
            }
        }
    }
}
