/*
 * Runs a single boss encounter from static state that every method shares. StartEncounter clears
 * the previous fight through Reset, binds a creature and sets its sprite sheet, scale, starting
 * cooldowns and banner. Update, called each frame, first advances the shared hazard and effect
 * lists, then ticks the living boss's cooldown, checks its half-health triggers and enrage trails,
 * and dispatches on attackMode to the intro, idle or attack step. Idle runs a kind-specific
 * movement machine (dive, blink or attack state) that can hold the turn, otherwise counts down
 * Tension and picks a random pattern for BeginAttack; EnterIdle later brings control back to idle
 * with a fresh randomized delay.
 */
using System;
using Game;
using Gameplay;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boss
{
    internal static partial class BossAttacks
    {
        /// <summary>
        /// Backing store for Current; null means no encounter is bound, and most per-frame work in
        /// Update stops there.
        /// </summary>
        private static Creature caster;
        private static Quality bossKind;
        private static int level;
        /// <summary>
        /// Seconds spent in the current attackMode; every switch between intro, idle and attack
        /// sets it back to zero, and UpdateIntro's stage timings are measured against it.
        /// </summary>
        private static float ElapsedTime;
        /// <summary>
        /// Idle countdown before the next pattern is picked; StartEncounter seeds it with 2.5 and
        /// EnterIdle with a randomized delay.
        /// </summary>
        private static float Tension;
        private static Tile currentPattern;
        private static bool IsEnraged;
        private static bool defeated;
        /// <summary>
        /// Index of the next intro cue (0 to 4); UpdateIntro advances it by exactly one per cue so
        /// each cue fires once.
        /// </summary>
        private static int novaStage;
        private const float IntroDuration = 3f;
        private const float PatternWindup = 1.55f;
        private static Vector2 startPoint;
        private static Vector2 LastAnchor;
        private static bool BurstFired;
        private const float BurstRange = 950f;
        private const float BurstMinRadius = 130f;
        private const float BurstSpacing = 280f;
        private const float OrbitRadius = 300f;
        private const float OrbitDelay = 0.9f;
        private const float OrbitDuration = 4.6f;
        private const int OrbitShotCount = 3;
        private const float OrbitShotSpeed = 110f;
        private static float OrbitAngle;
        private static float OrbitSpeed;
        private static float OrbitShotTimer;
        private const float OrbitShotInterval = 0.85f;
        private const float ChargeRange = 2700f;
        private static Vector2 chargeDirection;
        private static float chargeDistance;
        private static float chargeProgress;
        private static float waveTimer;
        private static bool playerPushed;
        private static bool chargeImpacted;
        private const float WaveInterval = 1.5f;
        private static int StageIndex;
        private static float diveElapsed;
        private static float diveCooldown;
        private static Vector2 diveTarget;
        private const float DiveRiseTime = 0.8f;
        private const float DiveFallTime = 0.8f;
        private const float DiveHeight = 320f;
        private const float DiveSpeed = 1050f;
        private const float FlameDelay = 0.9f;
        private static float flameTimer;
        private static float flameCooldown;
        private const float BreathDelay = 0.9f;
        private const float BreathDuration = 1.7f;
        private const float BreathRange = 2300f;
        private const float BreathInterval = 0.5f;
        private static Vector2 breathOrigin;
        private static float breathAngle;
        private static float breathSweep;
        private static float breathElapsed;
        private static Tint currentTint;
        private static float tintTimer;
        private static int tintStep;
        private const float BlizzardDelay = 1.05f;
        private const float BlizzardRadius = 280f;
        private static Vector2 blizzardCenter;
        private const float BlizzardInterval = 0.75f;
        private const float BlizzardRange = 900f;
        private static bool blizzardActive;
        private const float LaneDelay = 1.1f;
        private const float driftSpeed = 2.3f;
        private static float SpareTimer;
        private static float timer;
        private const float trailWidth = 1.25f;
        private const float EnrageNovaRadius = 1500f;
        private const int LaneCount = 5;
        private static Vector2 arenaCenter;
        private static float accumulator;
        private static bool arenaReady;
        private const float NovaScale = 1.5f;
        private const int NovaRingCount = 10;
        private static int NovaStage;
        private static float chainCooldown;
        private const float MinChaseDistance = 250f;
        private const float PullDelay = 1f;
        private const float PullRadius = 300f;
        private static Vector2 safeZone;
        private const float SafeZoneDelay = 0.5f;
        private const float ChargeSpeed = 3000f;
        private static int safeZoneCount;
        private static bool safeZoneActive;
        private static bool safeZoneResolved;
        private static float safeZoneTimer;
        private static float safeZoneRadius;
        private static float safeZoneShrink;
        private static float safeZoneElapsed;
        private const float ShieldDelay = 1.3f;
        private const float ArcMinRadius = 130f;
        private const int ShieldPulseCount = 5;
        private static int shieldPulses;
        private const float PullDuration = 1.25f;
        private const float PullStrength = 7f;
        private static float globalCooldown;
        private static Vector2 shieldPoint;
        private static Vector2 pullPoint;
        private static bool pullActive;
        private const float HealDelay = 0.8f;
        private static float healTimer;
        private const float HealInterval = 0.4f;
        private const float HealDuration = 2f;
        private static float leapElapsed;
        private static float leapCooldown;
        private static Vector2 leapTarget;
        private const float BlinkOutTime = 0.55f;
        private const float SlowFactor = 0.35f;
        private const float HalfwayMark = 0.7f;
        private const float RootDuration = 0.55f;
        private const float BeamLength = 340f;
        private static int beamCount;
        private static Vector2 beamOrigin;
        private const float BeamInterval = 0.4f;
        private const float BeamRange = 3400f;
        private static int beamIndex;
        private static bool beamFiring;
        private static bool beamDone;
        private static float beamTimer;
        private static float beamAngle;
        private static float beamSweep;
        private static float beamElapsed;
        private const float LungeDistance = 950f;
        private const float LungeWidth = 100f;
        private static int lungeCount;
        private const float StunDuration = 1.3f;
        private static bool lungeActive;
        private const float FanWidth = 1.1f;
        private const float FanRange = 2800f;
        private const float ProjectileOffset = 260f;
        private const int FanShotCount = 4;
        private static int fanIndex;
        private const float VolleyDelay = 1f;
        private const float SafeRadius = 380f;
        private static Vector2 dashStart;
        private static Vector2 dashEnd;
        private static bool dashActive;
        private const float SweepOffset = 1.05f;
        private const float ProjectileSpeed = 300f;
        private static Vector2 healPoint;
        private const float ShockThreshold = 0.75f;
        private const float LargeRadius = 900f;
        private static bool healActive;
        private const float SummonDelay = 1.45f;
        private const float ShockwaveRadius = 420f;
        private const float PulseScale = 0.9f;
        private static float scorchTimer;
        private static float frostCooldown;
        public const float HolyBossScale = 3.2f;
        private static bool IsPhaseTwo;
        private const float StompDelay = 0.8f;
        private const float ChargeLifetime = 2400f;
        private static int stompCount;
        private static bool stompActive;
        private static bool stompLanded;
        private static float stompTimer;
        private static float stompRadius;
        private static float stompElapsed;
        private static float stompInterval;
        private const float QuakeDuration = 2.3f;
        private const float ImplosionRadius = 460f;
        private const float ImplosionDelay = 1f;
        private const float ImplosionPull = 330f;
        private static Vector2 ImplosionCenter;
        private const int NovaWaveMax = 5;
        private static int NovaWaveCount;
        public const float ArcSpread = 1.2f;
        private static float StateTimer;
        private static float DashCooldown;
        private static Vector2 DashTarget;
        private static float AttackCooldown;
        private const float DashWindup = 0.5f;
        private const float DashRecovery = 0.4f;
        private const float DashRange = 1500f;
        private const float DashSpeedScale = 3.2f;
        private static float SpinAngle;
        private static float SpinTick;
        private const float OrbitUnlockTime = 0.85f;
        private const float SpinDuration = 2.3f;
        private static float ShotTimer;
        private static int ChargePhase;
        private static Vector2 ChargeCenter;
        private static bool ChargeFired;
        private const float ArcSweep = 2.1f;
        private const float RecoverySeconds = 2.5f;
        private const float HitRadius = 320f;
        private const int PillarCount = 6;
        private const int PillarMax = 10;
        private const float PillarLifetime = 7f;
        private static float PillarTimer;
        private static float PillarAngle;
        private static float PillarCooldown;
        private static int StompStage;
        private const float SlamThreshold = 1.15f;
        private const float SlamRadius = 330f;
        private static Vector2 SlamCenter;
        private static int burstCount;
        private static float phaseTimer;
        private static int chargesLeft;
        private static int chainCount;
        private static float stageElapsed;
        private static bool stageTriggered;
        private const float StageDuration = 8f;
        private const float StageInterval = 3f;
        private static bool spiralTriggered;
        private static float burstTimer;
        private static float spawnTimer;
        private static float homingTimer;
        private static float crystalSpawnTimer;
        private static string bannerText;
        private static float bannerTime;
        private static Color bannerColor;
        private static string pendingText;
        private static bool showLabel;
        private const float ShotSpeedScale = 1.18f;
        private const float ShotInterval = 2.5f;
        private const float ChargeTime = 1.4f;

        /// <summary>
        /// Only this class can bind or unbind the boss, through StartEncounter, Reset and Update.
        /// </summary>
        public static Creature Current
        {
            get => caster;
            private set => caster = value;
        }

        /// <summary>
        /// True only while a creature is bound and still reports health; with nothing bound it is
        /// false rather than throwing.
        /// </summary>
        public static bool IsActive
        {
            get
            {
                if (Current != null)
                    return Current.HasHealth();
                return false;
            }
        }

        /// <summary>
        /// Multiples of 30 always give HighAlt; other levels cycle through six kinds with integer
        /// division, e.g. 5 gives (1-1-0)%6=0 Low, 10 gives 1 Medium, 25 gives 4 High, 35 gives
        /// (7-1-1)=5 Ultra, 40 gives 6%6=0 Low. Subtracting level/30 shifts the cycle after each
        /// multiple of 30, so no kind in the cycle is skipped. Levels below 5 give -1, which C#
        /// keeps negative, so they fall to the default Ultra.
        /// </summary>
        public static Quality GetKindForLevel(int levelNumber)
        {
            if (levelNumber % 30 == 0)
                return Quality.HighAlt;
            switch ((levelNumber / 5 - 1 - levelNumber / 30) % 6)
            {
                case 0:
                    return Quality.Low;
                case 1:
                    return Quality.Medium;
                case 2:
                    return Quality.LowAlt;
                case 3:
                    return Quality.MediumAlt;
                case 4:
                    return Quality.High;
                default:
                    return Quality.Ultra;
            }
        }

        /// <summary>
        /// Kinds without their own case, Low included, share the default localized name.
        /// </summary>
        public static string GetKindName(Quality kind)
        {
            switch (kind)
            {
                case Quality.LowAlt:
                    return Localization.LocalizedText.aPI();
                case Quality.Medium:
                    return Localization.LocalizedText.aPi();
                case Quality.MediumAlt:
                    return Localization.LocalizedText.aPJ();
                case Quality.High:
                    return Localization.LocalizedText.aPj();
                case Quality.HighAlt:
                    return Localization.LocalizedText.aPK();
                case Quality.Ultra:
                    return Localization.LocalizedText.aPk();
                default:
                    return Localization.LocalizedText.aPL();
            }
        }

        /// <summary>
        /// Same mapping as GetKindName, with the same default for Low and any unlisted kind.
        /// </summary>
        public static string GetKindDescription(Quality kind)
        {
            switch (kind)
            {
                case Quality.LowAlt:
                    return Localization.LocalizedText.aPl();
                case Quality.Medium:
                    return Localization.LocalizedText.aPM();
                case Quality.MediumAlt:
                    return Localization.LocalizedText.aPm();
                case Quality.High:
                    return Localization.LocalizedText.aPN();
                case Quality.HighAlt:
                    return Localization.LocalizedText.aPn();
                case Quality.Ultra:
                    return Localization.LocalizedText.aPO();
                default:
                    return Localization.LocalizedText.aPo();
            }
        }

        /// <summary>
        /// Null whenever IsActive is false; otherwise the name cached by StartEncounter, with the
        /// elite prefix when the encounter was started as elite.
        /// </summary>
        public static string ActiveBossName
        {
            get
            {
                if (!IsActive)
                    return null;
                return bossNamePrefix;
            }
        }

        public static void StartEncounter(Creature creature, int bossLevel, Quality kind, bool elite = false)
        {
            // Reset runs first so hazards, phase flags and the previous creature's opacity from an
            // earlier fight do not carry over before the new creature is bound.
            Reset();
            Current = creature;
            bossKind = kind;
            showLabel = elite;
            // The cached display name is the optional elite prefix followed by the kind name;
            // ActiveBossName, the start banner and the intro's floating text all reuse it.
            bossNamePrefix = (elite ? Localization.LocalizedText.aPP() : "") + GetKindName(kind);
            level = bossLevel;
            footerText = $"{Localization.LocalizedText.CT()}{bossLevel}";
            defeated = false;
            IsEnraged = false;
            // Minus one matches no table index, so UpdateIdle's first pick is unrestricted.
            lastPatternIndex = -1;
            int spriteSheet;
            // Low and any unlisted kind fall to sheet 20.
            switch (kind)
            {
                case Quality.LowAlt:
                    spriteSheet = 21;
                    break;
                case Quality.Medium:
                    spriteSheet = 22;
                    break;
                case Quality.MediumAlt:
                    spriteSheet = 23;
                    break;
                case Quality.High:
                    spriteSheet = 24;
                    break;
                case Quality.HighAlt:
                    spriteSheet = 25;
                    break;
                case Quality.Ultra:
                    spriteSheet = 61;
                    break;
                default:
                    spriteSheet = 20;
                    break;
            }
            float scale;
            // HighAlt uses the same 3.2 as HolyBossScale; Ultra is drawn smaller and every other
            // kind at 2.5.
            switch (kind)
            {
                case Quality.Ultra:
                    scale = 1.2f;
                    break;
                case Quality.HighAlt:
                    scale = 3.2f;
                    break;
                default:
                    scale = 2.5f;
                    break;
            }
            creature.CalculateCellSpan(spriteSheet, scale);
            MainGame game = MainGame.Instance();
            creature.Position = game.tileMap.p();
            creature.ResetPath();
            // The three-second cooldown matches the intro length; UpdateIntro sets it to zero when
            // the intro hands over to idle.
            creature.CooldownTimer = 3f;
            creature.Opacity = 1f;
            // The override animation is chosen by kind and lasts 3 seconds, spanning the intro.
            creature.ActiveSprite()?.PlayOverride(kind == Quality.LowAlt || kind == Quality.High ? Localization.LocalizedText.aBg() : (kind == Quality.MediumAlt ? Localization.LocalizedText.aBj() : (kind == Quality.HighAlt ? Localization.LocalizedText.aAb() : (kind == Quality.Ultra ? Localization.LocalizedText.aAa() : Localization.LocalizedText.zj()))), 3f, false);
            FocusTarget();
            // BackAlt routes the following Update calls to UpdateIntro.
            attackMode = Layer.BackAlt;
            ElapsedTime = 0f;
            novaStage = 0;
            Tension = 2.5f;
            // Starting cooldowns for the movement machines, so the first dive, blink or dash does
            // not start the moment idle begins.
            diveCooldown = 6f;
            leapCooldown = 4f;
            currentShape = Shape.Round;
            IsPhaseTwo = false;
            DashCooldown = 5f;
            AttackCooldown = 4f;
            // Start banner shown for 4.5 seconds in the accent color.
            SetBannerText(bossNamePrefix + Localization.LocalizedText.aPp(), AccentColor, 4.5f);
            // Each kind gets the same prefix and the level followed by its own suffix; unlisted
            // kinds use the last suffix.
            game.Messages.Add(kind == Quality.LowAlt ? $"{Localization.LocalizedText.Je()}{bossLevel}{Localization.LocalizedText.aPQ()}" : (kind == Quality.Medium ? $"{Localization.LocalizedText.Je()}{bossLevel}{Localization.LocalizedText.aPq()}" : (kind == Quality.MediumAlt ? $"{Localization.LocalizedText.Je()}{bossLevel}{Localization.LocalizedText.aPR()}" : (kind == Quality.High ? $"{Localization.LocalizedText.Je()}{bossLevel}{Localization.LocalizedText.aPr()}" : (kind == Quality.HighAlt ? $"{Localization.LocalizedText.Je()}{bossLevel}{Localization.LocalizedText.aPS()}" : (kind == Quality.Ultra ? $"{Localization.LocalizedText.Je()}{bossLevel}{Localization.LocalizedText.aPs()}" : $"{Localization.LocalizedText.Je()}{bossLevel}{Localization.LocalizedText.aPT()}"))))));
            // Each message added here and in the phase-two trigger is paired with a LogTimes entry
            // of zero.
            game.LogTimes.Add(0f);
        }

        public static void Reset()
        {
            // Restores full opacity in case a blink left the old creature partly faded before it
            // is released.
            if (Current != null)
                Current.Opacity = 1f;
            Current = null;
            // Back has no case in Update's dispatch, so nothing is driven until StartEncounter
            // sets BackAlt.
            attackMode = Layer.Back;
            // Empties every shared hazard, effect and cell collection so nothing from the last
            // fight keeps dealing damage or drawing.
            PendingBursts.Clear();
            hazards.Clear();
            PendingWaves.Clear();
            cellWeights.Clear();
            flakes.Clear();
            EmberSpots.Clear();
            cellDensity.Clear();
            cellHeat.Clear();
            ActiveBolts.Clear();
            orbs.Clear();
            FrameCount = 0L;
            showLabel = false;
            globalCooldown = 0f;
            currentPhase = Phase.Idle;
            currentShape = Shape.Round;
            IsPhaseTwo = false;
            phaseState = Mood.Calm;
            PillarTimer = 0f;
            spiralTriggered = false;
            ChargePhase = 0;
            StompStage = 0;
            burstCount = 0;
            chainCount = 0;
            bannerTime = 0f;
            pendingText = null;
            lastHealTick = long.MinValue;
        }

        public static void Update(float delta)
        {
            // These updaters run before the null check on Current, so existing hazards keep
            // animating and expire even after the boss dies or is unbound.
            UpdateShockwaves(delta);
            UpdateMeteors(delta);
            UpdateSpikes(delta);
            UpdateHazardZones(delta);
            UpdateScorchMarks(delta);
            UpdateOrbs(delta);
            UpdateDangerTiles(delta);
            DecayTimedCells(delta);
            UpdateSpikeParticles(delta);
            UpdatePillars(delta);
            if (globalCooldown > 0f)
                globalCooldown -= delta;
            // Drops bolts that no longer report health so the list holds only live ones.
            if (ActiveBolts.Count > 0)
                ActiveBolts.RemoveAll(bolt => !bolt.HasHealth());
            // The banner timer counts down every frame, with or without a boss.
            if (bannerTime > 0f)
                bannerTime -= delta;
            if (Current == null)
                return;
            MainGame game = MainGame.Instance();
            // A boss without health is unbound at once; TriggerCataclysm runs only when health has
            // actually reached zero and the defeated flag is still clear.
            if (!Current.HasHealth())
            {
                if (!defeated && Current.GetHealth() <= 0L)
                    TriggerCataclysm();
                Current.Opacity = 1f;
                Current = null;
                attackMode = Layer.Back;
            }
            else if (!game.CanSpawn)
            {
                Reset();
            }
            else
            {
                // Ticks the boss's own cooldown down, clamped at zero so it never goes negative.
                if (Current.CooldownTimer > 0f)
                    Current.CooldownTimer = Math.Max(0f, Current.CooldownTimer - delta);
                // HighAlt enters phase two once, at or below half health using integer halving
                // (MaxHealth 1001 gives a threshold of 500). The MaxHealth check stops a zero
                // maximum from triggering it, because 0 <= 0 would hold.
                if (bossKind == Quality.HighAlt && !IsPhaseTwo && Current.MaxHealth > 0L && Current.GetHealth() <= Current.MaxHealth / 2L)
                {
                    IsPhaseTwo = true;
                    game.Particles()?.SpawnNovaPulse(Current.Position, 1500f, AccentColor, 100, 600f, 70, NovaScale);
                    game.Particles()?.SpawnShockwaveRing(Current.Position, 1800f, LightColor, 1f, 20f);
                    game.Particles()?.SpawnDivinePillar(Current.Position, 80, Color.White, AccentColor, 1500f, 200f);
                    game.Camera?.A(18f, 0.8f);
                    Current.ActiveSprite()?.PlayOverride(Localization.LocalizedText.aAb(), 1.2f, false);
                    // Phase two refocuses the target and shows a banner alongside the particle and
                    // camera effects.
                    FocusTarget();
                    SetBannerText(Localization.LocalizedText.aPt(), LightColor, 3f);
                    game.Messages.Add(Localization.LocalizedText.aPU());
                    game.LogTimes.Add(0f);
                }
                // Ultra's half-health switch needs the boss to be idle and calm. If it crosses
                // half health during an attack, the check fails and repeats every frame until
                // those conditions hold, then fires once.
                if (bossKind == Quality.Ultra && !spiralTriggered && Current.MaxHealth > 0L && Current.GetHealth() <= Current.MaxHealth / 2L && attackMode == Layer.Middle && phaseState == Mood.Calm)
                {
                    spiralTriggered = true;
                    // Forces the Cedar pattern straight into the attack mode, bypassing the random
                    // pick in UpdateIdle.
                    currentPattern = Tile.Cedar;
                    // Minus one means the next random pick is not restricted by this forced
                    // pattern.
                    lastPatternIndex = -1;
                    attackMode = Layer.MiddleAlt;
                    ElapsedTime = 0f;
                    BeginAttack();
                }
                // While enraged, a LowAlt boss leaves a warning mark every 0.4 seconds, but only
                // near the ground (FallHeight at most 1), so no marks drop while a dive has it
                // airborne.
                if (IsEnraged && bossKind == Quality.LowAlt && Current.FallHeight <= 1f)
                {
                    flameCooldown -= delta;
                    if (flameCooldown <= 0f)
                    {
                        flameCooldown = 0.4f;
                        MarkWarningAt(Current.Position, 2.2f);
                    }
                }
                // The High counterpart of the LowAlt trail, marking cells instead of warnings at
                // the same rate and height limit.
                if (IsEnraged && bossKind == Quality.High && Current.FallHeight <= 1f)
                {
                    frostCooldown -= delta;
                    if (frostCooldown <= 0f)
                    {
                        frostCooldown = 0.4f;
                        MarkCellAt(Current.Position, 2.2f);
                    }
                }
                // An enraged Medium boss summons every 6 seconds, with no height condition.
                if (IsEnraged && bossKind == Quality.Medium)
                {
                    chainCooldown -= delta;
                    if (chainCooldown <= 0f)
                    {
                        chainCooldown = 6f;
                        SpawnSummon(Current.Position);
                    }
                }
                // Time advances before dispatch, so stage thresholds compare against time that
                // includes this frame.
                ElapsedTime += delta;
                switch (attackMode)
                {
                    case Layer.BackAlt:
                        UpdateIntro();
                        break;
                    case Layer.Middle:
                        UpdateIdle(delta);
                        break;
                    case Layer.MiddleAlt:
                        UpdateAttack(delta);
                        break;
                }
            }
        }

        /// <summary>
        /// Plays a timed sequence of cues at 0.05, 0.9, 1.8 and 2.85 seconds, then hands over to
        /// idle at 3 seconds. The else-if chain fires at most one cue per frame, so a long frame
        /// that passes several thresholds fires them on consecutive frames in order.
        /// </summary>
        private static void UpdateIntro()
        {
            MainGame game = MainGame.Instance();
            ParticleSystem particleSystem = game.Particles();
            Vector2 center = Current.Position;
            Color color1;
            // Picks the intro's theme color by kind; any unlisted kind uses LightColor.
            switch (bossKind)
            {
                case Quality.LowAlt:
                    color1 = MainColor;
                    break;
                case Quality.Medium:
                    color1 = FlashColor;
                    break;
                case Quality.MediumAlt:
                    color1 = mintGreen;
                    break;
                case Quality.High:
                    color1 = FlashColor;
                    break;
                case Quality.HighAlt:
                    color1 = AccentColor;
                    break;
                case Quality.Ultra:
                    color1 = DarkColor;
                    break;
                default:
                    color1 = LightColor;
                    break;
            }
            Color color2 = color1;
            if (novaStage == 0 && ElapsedTime >= 0.05f)
            {
                novaStage = 1;
                particleSystem?.SpawnImplosion(center, 1300f, 90, color2);
                particleSystem?.SpawnGlowingUpwardParticles(center, 40, AccentColor, 4f);
                game.Camera?.A(8f, 0.5f);
            }
            else if (novaStage == 1 && ElapsedTime >= 0.9f)
            {
                novaStage = 2;
                particleSystem?.SpawnDivinePillar(center, 90, Color.White, AccentColor, 1400f, 220f);
                for (int index = 0; index < 5; ++index)
                {
                    // Five points evenly spaced on a circle 1500 units out, rotated 0.4 radians;
                    // index 0 sits at angle 0.4, index 1 at about 1.657.
                    float angle = MathF.PI * 2f * index / 5f + 0.4f;
                    Vector2 end = center + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * 1500f;
                    // LowAlt drops meteors onto each point from 500 units up and left; every other
                    // kind draws lightning arcs from the points to the center.
                    if (bossKind == Quality.LowAlt)
                        particleSystem?.SpawnMeteorFallParticles(end + new Vector2(-500f, -500f), end, 16, Color.White, MainColor);
                    else
                        particleSystem?.SpawnLightningArc(end, center, color2, 1.3f);
                }
            }
            else if (novaStage == 2 && ElapsedTime >= 1.8f)
            {
                novaStage = 3;
                particleSystem?.SpawnNovaPulse(center, 1600f, MainColor, 110, 620f, 70, NovaScale);
                particleSystem?.SpawnShockwaveRing(center, 1200f, AccentColor, 0.9f, 18f);
            }
            else if (novaStage == 3 && ElapsedTime >= 2.85f)
            {
                novaStage = 4;
                particleSystem?.SpawnMeteorShockwave(center, 1100f, MainColor, new Color(90, 30, 15), 1.6f);
                particleSystem?.SpawnShockwaveRing(center, 1800f, Color.White, 0.7f, 12f);
                game.Camera?.A(20f, 0.8f);
                FloatingText.A(Localization.LocalizedText.aPu(), bossNamePrefix, center + new Vector2(0f, -650f), AccentColor, false, false, (Texture2D) null, false, false, 2.6f, false, 0f);
                // The final cue leaves a ring of warning marks for LowAlt or cells for High, with
                // radii 700 to 1000.
                if (bossKind == Quality.LowAlt)
                    MarkWarningRing(center, 700f, 1000f, 5f);
                else if (bossKind == Quality.High)
                    MarkRing(center, 700f, 1000f, 5f);
            }
            // The handover happens on the first frame at or past 3 seconds; the cooldown is zeroed
            // there so the boss can act right away.
            if (ElapsedTime < 3f)
                return;
            attackMode = Layer.Middle;
            ElapsedTime = 0f;
            Current.CooldownTimer = 0f;
        }

        /// <summary>
        /// The kind's movement machine runs first; while it returns true, the function returns
        /// before touching Tension, so the pattern countdown pauses during a dive, blink or attack
        /// state.
        /// </summary>
        private static void UpdateIdle(float delta)
        {
            if ((bossKind == Quality.LowAlt || bossKind == Quality.High) && UpdateDive(delta) || bossKind == Quality.MediumAlt && UpdateBlink(delta) || bossKind == Quality.Ultra && UpdateAttackState(delta))
                return;
            // Once Tension reaches zero, a pattern table is chosen by kind, with the default table
            // for Low and any unlisted kind.
            Tension -= delta;
            if (Tension > 0f)
                return;
            Tile[] source;
            switch (bossKind)
            {
                case Quality.LowAlt:
                    source = patternsFireA;
                    break;
                case Quality.Medium:
                    source = patternsFrostA;
                    break;
                case Quality.MediumAlt:
                    source = patternsStormA;
                    break;
                case Quality.High:
                    source = patternsNatureA;
                    break;
                case Quality.HighAlt:
                    source = patternsHolyA;
                    break;
                case Quality.Ultra:
                    source = patternsVoidA;
                    break;
                default:
                    source = patternsDefault;
                    break;
            }
            int index;
            // Re-rolls until the index differs from the previous pick, so the same pattern never
            // runs twice in a row.
            do
            {
                index = random.Next(source.Length);
            }
            while (index == lastPatternIndex);
            lastPatternIndex = index;
            currentPattern = source[index];
            // Switching to MiddleAlt with a zeroed clock hands control to UpdateAttack, and
            // BeginAttack sets up the chosen pattern.
            attackMode = Layer.MiddleAlt;
            ElapsedTime = 0f;
            BeginAttack();
        }

        /// <summary>
        /// Dive machine: Idle waits on a cooldown, IdleAlt rises for 0.8 seconds, Active flies to
        /// the target at height 320, and ActiveAlt falls for 0.8 seconds before landing. It returns
        /// true throughout a dive so UpdateIdle holds pattern selection; it returns false only
        /// while waiting.
        /// </summary>
        private static bool UpdateDive(float delta)
        {
            MainGame game = MainGame.Instance();
            switch (currentPhase)
            {
                case Phase.Idle:
                    diveCooldown -= delta;
                    Hero hero = game.Hero;
                    if (diveCooldown > 0f || hero == null || hero.IsDead())
                        return false;
                    // When not enraged, a dive is refused if the hero is closer than 900 and
                    // retried after 2.5 seconds; when enraged, it dives at any range.
                    if (!IsEnraged && Vector2.Distance(Current.Position, hero.Position) < 900f)
                    {
                        diveCooldown = 2.5f;
                        return false;
                    }
                    currentPhase = Phase.IdleAlt;
                    diveElapsed = 0f;
                    // The cooldown is set to 99 during the dive; landing sets it back to zero.
                    Current.CooldownTimer = 99f;
                    Current.ActiveSprite()?.PlayOverride(Localization.LocalizedText.aBH(), 0.8f, false);
                    float angle = (float) random.NextDouble() * 6.28318548f;
                    // Lands at a random angle 500 to 800 units from the hero, clamped into the
                    // arena with a margin of 350.
                    diveTarget = ClampToArena(hero.Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * (500f + (float) random.NextDouble() * 300f), 350f);
                    SetFocusOffset(diveTarget);
                    game.Particles()?.SpawnShockwaveRing(Current.Position, 500f, MainColor, 0.5f, 10f);
                    return true;
                case Phase.IdleAlt:
                    diveElapsed += delta;
                    // Eased rise: at 0.4 seconds the ratio is 0.5, SmoothStep gives 0.5, so the
                    // height is 160.
                    Current.FallHeight = 320f * SmoothStep(diveElapsed / 0.8f);
                    if (diveElapsed >= 0.8f)
                    {
                        currentPhase = Phase.Active;
                        Current.ActiveSprite()?.PlayOverride(Localization.LocalizedText.aBh(), 0.8f, true);
                    }
                    return true;
                case Phase.Active:
                    Current.FallHeight = 320f;
                    Vector2 offset = diveTarget - Current.Position;
                    float distance = offset.Length();
                    // At 1050 units per second and a 1/60 second frame, the step is 17.5; if the
                    // remaining distance is within one step, it snaps to the target instead of
                    // overshooting.
                    float step = 1050f * delta;
                    if (distance <= step)
                    {
                        Current.Position = diveTarget;
                        currentPhase = Phase.ActiveAlt;
                        diveElapsed = 0f;
                        Current.ActiveSprite()?.PlayOverride(Localization.LocalizedText.aBI(), 0.8f, false);
                    }
                    else
                    {
                        Vector2 direction = offset / distance;
                        Current.Position += direction * step;
                        // Points the focus one unit ahead along the flight direction.
                        SetFocusOffset(Current.Position + direction);
                        if (random.Next(3) == 0)
                            game.Particles()?.SpawnParticles(Current.Position, 1, MainColor, 0.8f);
                    }
                    return true;
                case Phase.ActiveAlt:
                    diveElapsed += delta;
                    // Mirror of the rise: the height eases from 320 back to 0 over 0.8 seconds.
                    Current.FallHeight = 320f * (1f - SmoothStep(diveElapsed / 0.8f));
                    if (diveElapsed >= 0.8f)
                    {
                        Current.FallHeight = 0f;
                        currentPhase = Phase.Idle;
                        // Landing sets the next dive 8 to 13 seconds away and leaves a fire nova,
                        // a camera shake and a warning mark at the landing spot.
                        diveCooldown = 8f + (float) random.NextDouble() * 5f;
                        Current.CooldownTimer = 0f;
                        Current.ActiveSprite()?.ClearOverride();
                        game.Particles()?.SpawnFireNova(Current.Position, 420f, 40);
                        game.Camera?.A(9f, 0.35f);
                        MarkWarningAt(Current.Position, 3f);
                    }
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Clamps to 0..1 and returns 3t²−2t³: 0 gives 0, 0.5 gives 0.5, 1 gives 1, with zero slope
        /// at both ends so motion starts and stops gently.
        /// </summary>
        private static float SmoothStep(float value)
        {
            value = MathHelper.Clamp(value, 0f, 1f);
            return value * value * (3f - 2f * value);
        }

        /// <summary>
        /// Blink machine: Round waits on a cooldown, RoundAlt fades out over 0.55 seconds and then
        /// teleports, and Square (the default case) fades back in over 0.35 seconds. It returns
        /// true from the start of the fade until the fade-in ends, holding pattern selection.
        /// </summary>
        private static bool UpdateBlink(float delta)
        {
            MainGame game = MainGame.Instance();
            Hero hero = game.Hero;
            switch (currentShape)
            {
                case Shape.Round:
                    leapCooldown -= delta;
                    if (leapCooldown > 0f || hero == null || hero.IsDead())
                        return false;
                    // A hero closer than 600 postpones the blink by NovaScale, which is 1.5
                    // seconds.
                    if (Vector2.Distance(Current.Position, hero.Position) < 600f)
                    {
                        leapCooldown = NovaScale;
                        return false;
                    }
                    currentShape = Shape.RoundAlt;
                    leapElapsed = 0f;
                    Current.CooldownTimer = 99f;
                    float angle = (float) random.NextDouble() * 6.28318548f;
                    // The teleport target is 330 to 450 units from the hero at a random angle,
                    // clamped with a margin of 300.
                    leapTarget = ClampToArena(hero.Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * (330f + (float) random.NextDouble() * 120f), 300f);
                    return true;
                case Shape.RoundAlt:
                    leapElapsed += delta;
                    // Opacity falls linearly: at 0.275 seconds it is 0.5, and at 0.55 it is 0.
                    Current.Opacity = 1f - MathHelper.Clamp(leapElapsed / 0.55f, 0f, 1f);
                    if (random.Next(2) == 0)
                        game.Particles()?.SpawnCustomParticle(Current.Position + new Vector2(((float) random.NextDouble() - 0.5f) * 260f, ((float) random.NextDouble() - 0.5f) * 260f), new Vector2(0f, -70f), 0.5f, seaFoam, 9f, 1f, 0f);
                    if (leapElapsed >= 0.55f)
                    {
                        PlayBlinkOutEffect(Current.Position);
                        // Both effects play, one at the old position and one at the new; the path
                        // is reset so the creature does not resume its old route from the new
                        // spot.
                        Current.Position = leapTarget;
                        Current.ResetPath();
                        FocusTarget();
                        PlayBlinkInEffect(Current.Position);
                        currentShape = Shape.Square;
                        leapElapsed = 0f;
                    }
                    return true;
                default:
                    leapElapsed += delta;
                    Current.Opacity = MathHelper.Clamp(leapElapsed / 0.35f, 0f, 1f);
                    if (leapElapsed >= 0.35f)
                    {
                        Current.Opacity = 1f;
                        Current.CooldownTimer = 0f;
                        currentShape = Shape.Round;
                        // Next blink in 2.2 to 3.7 seconds when enraged, otherwise 4.5 to 6
                        // seconds.
                        leapCooldown = (IsEnraged ? 2.2f : 4.5f) + (float) random.NextDouble() * NovaScale;
                    }
                    return true;
            }
        }

        private static void PlayBlinkOutEffect(Vector2 position)
        {
            ParticleSystem particleSystem = MainGame.Instance().Particles();
            particleSystem?.SpawnShockwaveRing(position, 620f, mintGreen, 0.6f, 12f);
            particleSystem?.SpawnShockwaveRing(position, 380f, seaFoam, 0.45f, 8f);
            particleSystem?.SpawnGlowingUpwardParticles(position, 22, mintGreen, 2.2f);
            particleSystem?.SpawnGlowingUpwardParticles(position, 10, seaFoam, 3f);
        }

        private static void PlayBlinkInEffect(Vector2 position)
        {
            ParticleSystem particleSystem = MainGame.Instance().Particles();
            particleSystem?.SpawnImplosion(position, 480f, 26, mintGreen);
            particleSystem?.SpawnGlowingSpiralParticles(position, 10, seaFoam, 1.1f);
        }

        /// <summary>
        /// Heals 40% of the damage, capped by missing health. With damage 500, maximum 10000 and
        /// current health 9900, min(200, 100) gives 100. At full health the cap is 0, so it returns
        /// with no effects, and the long cast truncates, so damage 2 gives 0.8, then 0, and no
        /// heal.
        /// </summary>
        private static void DrainHeal(long damage, Vector2 source)
        {
            if (Current == null || !Current.HasHealth() || damage <= 0L)
                return;
            long healed = (long) Math.Min(damage * 0.4000000059604645, (double) (Current.MaxHealth - Current.GetHealth()));
            if (healed <= 0L)
                return;
            Current.Heal(healed);
            ParticleSystem particleSystem = MainGame.Instance().Particles();
            // The bolt particles travel from the given source to the boss, followed by a floating
            // "+amount" label above it.
            particleSystem?.SpawnHealingBoltParticles(source, Current.Position, 8, Color.LimeGreen);
            particleSystem?.SpawnGlowingSpiralParticles(Current.Position, 10, mintGreen, 1.2f);
            FloatingText.A(Localization.LocalizedText.aPV(), '+', healed, Current.Position + new Vector2(0f, -420f), Color.LimeGreen, false, false, (Texture2D) null, false, false, 1f, false);
        }

        private static void ChillHero()
        {
            Hero hero = MainGame.Instance().Hero;
            // A hero with any active effect is skipped, so frost is never reapplied on top of an
            // existing effect.
            if (hero == null || hero.IsDead() || hero.HasActiveEffect())
                return;
            // The frost value is scaled through ComputeScaledDamage with a factor of 0.12.
            hero.ApplyFrost(ComputeScaledDamage(0.12), 2f);
        }

        /// <summary>
        /// Public entry point for damage-based drain. It does nothing unless a MediumAlt boss is
        /// bound and the hero is alive; it then chills the hero and heals the boss, with the bolt
        /// drawn from the hero's position.
        /// </summary>
        public static void ApplyLifeDrain(long damage)
        {
            if (Current == null || bossKind != Quality.MediumAlt)
                return;
            Hero hero = MainGame.Instance().Hero;
            if (hero == null || hero.IsDead())
                return;
            ChillHero();
            DrainHeal(damage, hero.Position);
        }

        /// <summary>
        /// Returns to idle with a zeroed clock and cooldown. The next pattern comes after 3.8 to
        /// 6.5 seconds, scaled by 0.6 when enraged and by 0.75 in phase two; with both, a roll of 5
        /// becomes 5 × 0.6 × 0.75 = 2.25.
        /// </summary>
        private static void EnterIdle()
        {
            attackMode = Layer.Middle;
            ElapsedTime = 0f;
            Current.CooldownTimer = 0f;
            float delay = 3.8f + (float) random.NextDouble() * 2.7f;
            if (IsEnraged)
                delay *= 0.6f;
            if (IsPhaseTwo)
                delay *= 0.75f;
            Tension = delay;
        }
    }
}
