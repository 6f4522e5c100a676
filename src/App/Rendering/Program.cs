/*
 * Draws animated 3D models each frame for enemies, heroes, the local builder and particle frames,
 * and keeps smoothed motion for each entity between frames. DrawCreatures fills a RenderContext
 * with the device, model library, tile map, per-tile height and light functions and timing, then
 * draws each group in turn. Most groups look up a model by sprite id and skip positions outside
 * the map. A CreatureState keyed by the entity object carries heading, angle, walk phase and
 * intensity across frames, updated through UpdateHeading, TurnTowards and UpdateMotion. Blending
 * switches to alpha only around translucent draws, and states unseen for a while are pruned every
 * 64th frame.
 */
namespace App.Rendering;

using App.Strings;
using Core;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.InteropServices;

internal static class CreatureRenderer
{
    public const string BuilderName = "Creature_Builder";
    /// <summary>
    /// Scales raw sizes before the 30-unit minimum is applied.
    /// </summary>
    private const float SizeFactor = 0.62f;
    /// <summary>
    /// Multiplies elevation offsets before the ground height is added.
    /// </summary>
    private const float ElevationFactor = 1.25f;

    /// <summary>
    /// Advances once per DrawCreatures call, even when no session exists. GetState stamps it on
    /// each state it touches, so pruning can measure age in frames.
    /// </summary>
    private static int frameIndex;

    /// <summary>
    /// Counts the models drawn in the current DrawCreatures call. It is reset at the start and does
    /// not include particle frames.
    /// </summary>
    public static int DrawnCount { get; private set; }

    /// <summary>
    /// Indexed by sprite id, so ids outside 0 to 26 have no name.
    /// </summary>
    private static readonly string[] spriteNames =
    [
        StringTable.Creature00(), StringTable.Creature01(), StringTable.Creature02(), StringTable.Creature03(),
        StringTable.Creature04(), StringTable.Creature05(), StringTable.Creature06(), StringTable.Creature07(),
        StringTable.Creature08(), StringTable.Creature09(), StringTable.Creature10(), StringTable.Creature11(),
        StringTable.Creature12(), StringTable.Creature13(), StringTable.Creature14(), StringTable.Creature15(),
        StringTable.Creature16(), StringTable.Creature17(), StringTable.Creature18(), StringTable.Creature19(),
        StringTable.Creature20(), StringTable.Creature21(), StringTable.Creature22(), StringTable.Creature23(),
        StringTable.Creature24(), StringTable.Creature25(), StringTable.Creature26()
    ];

    /// <summary>
    /// Entries are created on first sight by GetState and removed by the pruning pass at the end of
    /// DrawCreatures.
    /// </summary>
    private static readonly Dictionary<object, CreatureState> states = new(256);

    /// <summary>
    /// Keys to drop are gathered here during the scan and removed after it finishes; the list is
    /// reused between prunes.
    /// </summary>
    private static readonly List<object> staleKeys = new(64);

    public static string? GetSpriteName(int spriteId)
    {
        // Negative or too-large ids give null, and every caller here treats null as no model to
        // draw.
        if (spriteId < 0 || spriteId >= spriteNames.Length)
        {
            return null;
        }
        return spriteNames[spriteId];
    }

    private static bool IsHovering(int spriteId)
    {
        // Only id 15 hovers, which gives it extra lift, a bob and a fixed sample lift.
        return spriteId == 15;
    }

    private static float GetGlowStrength(int spriteId)
    {
        // Sets the glow strength passed in the enemy sample; ids not listed get 0.
        switch (spriteId)
        {
            case 15:
                return 26f;
            case 13:
            case 21:
            case 24:
            case 25:
                return 4.5f;
            default:
                return 0f;
        }
    }

    public static bool IsVisibleEntity(Enemy enemy)
    {
        // Returns false when there is no session, 3D renderer or model library, or when the enemy
        // or its controller is null.
        ModelLibrary? models = GameSession.GetInstance()?.Renderer3D?.Atlas;
        if (models == null || enemy?.Controller == null)
        {
            return false;
        }
        string? name = GetSpriteName(enemy.Controller.Index);
        return name != null && models.HasModel(name);
    }

    public static bool IsNameVisible(string name)
    {
        ModelLibrary? models = GameSession.GetInstance()?.Renderer3D?.Atlas;
        return models != null && name != null && models.HasModel(name);
    }

    private static CreatureState GetState(object key)
    {
        // Creates the state on first use and stamps the current frame on every call. An entity
        // that is merely considered, even if culled, is therefore not pruned.
        if (!states.TryGetValue(key, out CreatureState? state))
        {
            state = new CreatureState();
            states[key] = state;
        }
        state.LastFrame = frameIndex;
        return state;
    }

    internal static Weight MapHeroClass(EvvaBex.HeroClass heroClass)
    {
        // Any class not listed maps to Weight.Default.
        return heroClass switch
        {
            EvvaBex.HeroClass.Tank => Weight.Tank,
            EvvaBex.HeroClass.Holy => Weight.Holy,
            EvvaBex.HeroClass.Archer => Weight.Archer,
            EvvaBex.HeroClass.Shadow => Weight.Shadow,
            EvvaBex.HeroClass.Warrior => Weight.Warrior,
            _ => Weight.Default
        };
    }

    private static float AngleFromDegrees(float degrees)
    {
        // Converts degrees to radians mirrored around pi and wraps the result into the -pi to pi
        // range. For example, 0° gives pi, 90° gives pi/2 and 180° gives 0. Callers pass a count
        // times 22.5, so 16 steps make a full turn.
        return MathHelper.WrapAngle(MathHelper.Pi - MathHelper.ToRadians(degrees));
    }

    private static float AngleFromDirection(Vector2 direction)
    {
        // The direction is converted to grid space first. Atan2(X, Y) then measures the angle from
        // the grid Y axis, matching the other Atan2(X, Y) headings here.
        Vector2 grid = IsoGrid.ScreenToGrid(direction);
        return MathF.Atan2(grid.X, grid.Y);
    }

    private static void UpdateHeading(CreatureState state, Vector2 movement, float deltaSeconds)
    {
        // Blend is the share moved toward the target this frame. At 0.016 s it is 0.128, and any
        // step of 0.125 s or more jumps the whole way.
        float blend = System.Math.Min(1f, deltaSeconds * 8f);
        // Movement is the per-frame displacement, so the threshold is 0.1 units of travel. Below
        // it, the heading decays toward zero instead.
        if (movement.LengthSquared() > 0.01f)
        {
            movement.Normalize();
            state.Heading = Vector2.Lerp(state.Heading, movement, blend);
            return;
        }
        state.Heading *= 1f - blend;
    }

    private static void TurnTowards(CreatureState state, float targetAngle, float deltaSeconds)
    {
        // The first call snaps to the target, so a new entity does not ease in from angle 0.
        if (!state.HasAngle)
        {
            state.Angle = targetAngle;
            state.HasAngle = true;
            return;
        }
        // Wrapping the difference picks the shorter way round. The 1 - e^(-10·dt) factor closes
        // about 15% of the gap at 0.016 s, giving a similar rate at any frame time.
        float difference = MathHelper.WrapAngle(targetAngle - state.Angle);
        state.Angle = MathHelper.WrapAngle(state.Angle + difference * (1f - MathF.Exp(-10f * deltaSeconds)));
    }

    private static void UpdateMotion(CreatureState state, Vector2 position, float size, float deltaSeconds)
    {
        // On first sight, or with a zero time step, only the position is recorded, so phase and
        // intensity keep their values.
        if (state.HasLastPosition && deltaSeconds > 0f)
        {
            float speed = Vector2.Distance(position, state.LastPosition) / deltaSeconds;
            // Intensity aims for speed divided by 220, capped at 1, and eases toward it with
            // factor min(1, 10·dt).
            float targetIntensity = MathHelper.Clamp(speed / 220f, 0f, 1f);
            state.Intensity = MathHelper.Lerp(state.Intensity, targetIntensity, System.Math.Min(1f, deltaSeconds * 10f));
            // Phase advances 2π·0.55 per stride travelled. For example, size 200 gives a stride of
            // 180, so at 220 units/s and 0.016 s it adds about 0.068.
            float stride = System.Math.Max(40f, size * 0.9f);
            state.Phase += speed / stride * MathHelper.TwoPi * deltaSeconds * 0.55f;
        }
        state.LastPosition = position;
        state.HasLastPosition = true;
    }

    /// <summary>
    /// Draws one hero-like entity. A positive action marks it as acting. angleDegrees and facing
    /// are used only when no movement gives a heading, and they are applied again every frame while
    /// acting.
    /// </summary>
    private static void DrawHero(object entity, EvvaBex.HeroClass heroClass, Vector2 position, float angleDegrees, float action, bool dead, float size, Color tint, float alpha, float elevationOffset, Vector2 facing, ref RenderContext context)
    {
        bool acting = action > 0f;
        // The model is chosen through the class portrait id, which indexes the same sprite name
        // table as enemies.
        string? name = GetSpriteName(Caster.GetPortraitId(heroClass));
        if (name == null || !context.Atlas.HasModel(name))
        {
            return;
        }
        int tileX = (int)(position.X / context.TileSize);
        int tileY = (int)(position.Y / context.TileSize);
        if (tileX >= 0 && tileY >= 0 && tileX < context.Grid.Width() && tileY < context.Grid.Height())
        {
            float light = context.CellLight(tileX, tileY);
            // Unlike enemies, a hero on an unlit tile is drawn at full light instead of being
            // skipped.
            if (light <= 0.001f)
            {
                light = 1f;
            }
            float scale = System.Math.Max(30f, size * SizeFactor);
            CreatureState state = GetState(entity);
            // Movement must be read here, before UpdateMotion overwrites LastPosition further
            // down; read afterwards, it would always be zero.
            Vector2 movement = state.HasLastPosition ? position - state.LastPosition : Vector2.Zero;
            // Heading sources are checked in order: a Caster's own last move direction, then
            // observed movement, then the passed facing or degrees only when no angle exists yet
            // or the hero is acting. Dead heroes skip the first two sources.
            if (!dead && entity is Caster caster && caster.GetLastMoveDirection().LengthSquared() > 0.0001f)
            {
                TurnTowards(state, MathF.Atan2(caster.GetLastMoveDirection().X, caster.GetLastMoveDirection().Y), context.Time);
            }
            else if (!dead && movement.LengthSquared() > 0.0001f)
            {
                TurnTowards(state, MathF.Atan2(movement.X, movement.Y), context.Time);
            }
            else if (!state.HasAngle || acting)
            {
                TurnTowards(state, facing != Vector2.Zero ? AngleFromDirection(facing) : AngleFromDegrees(angleDegrees), context.Time);
            }
            UpdateMotion(state, position, scale, context.Time);
            float elevation = context.CellHeight(tileX, tileY) + elevationOffset * ElevationFactor;
            Sample sample = new()
            {
                Animated = true,
                Phase = state.Phase,
                Intensity = state.Intensity,
                Action = action,
                Time = context.Pulse,
                Mode = MapHeroClass(heroClass)
            };
            // Dead heroes are laid on a tilted matrix 4 units higher, drawn without the animation
            // sample and given no shadow.
            Matrix world = dead
                ? context.Atlas.GetTiltedWorldMatrix(name, position.X, position.Y, elevation + 4f, scale, state.Angle, 1f)
                : context.Atlas.GetWorldMatrix(name, position.X, position.Y, elevation, scale, state.Angle);
            // Translucent heroes switch to alpha blending just for this draw. The state is set
            // back to opaque afterwards so later models draw opaque.
            if (alpha < 1f)
            {
                context.Device.BlendState = BlendState.AlphaBlend;
            }
            context.Atlas.DrawModel(name, world, context.View, context.Projection, tint.ToVector3() * light, Vector3.Zero, context.Pulse, 0.3f, null, alpha, dead ? default : sample, default);
            if (alpha < 1f)
            {
                context.Device.BlendState = BlendState.Opaque;
            }
            if (!dead)
            {
                ParticleRenderer.QueueShadow(position, scale * 0.26f, 0.4f * light);
            }
            DrawnCount++;
        }
    }

    /// <summary>
    /// Draws the models of enemies, heroes, other players, the builder and fading remains over the tile map.
    /// </summary>
    /// <param name="device">The graphics device to render to</param>
    /// <param name="models">The model library to draw from</param>
    /// <param name="map">The tile map the creatures stand on</param>
    /// <param name="heightAt">Function accepting a tile X and Y, returning the ground height</param>
    /// <param name="lightAt">Function that returns a light value for a given tile X and Y</param>
    /// <param name="pulse">Running time used for animation</param>
    /// <param name="deltaSeconds">Time since the last frame, used for smoothing</param>
    public static void DrawCreatures(GraphicsDevice device, ModelLibrary models, Core.TileMap map, Func<int, int, float> heightAt, Func<int, int, float> lightAt, float pulse, float deltaSeconds)
    {
        // Time holds the frame delta used for smoothing, and Pulse holds the running animation
        // time.
        RenderContext context = default;
        context.Atlas = models;
        context.Grid = map;
        context.CellLight = lightAt;
        context.Time = deltaSeconds;
        context.CellHeight = heightAt;
        context.Pulse = pulse;
        context.Device = device;
        // The reset and frame advance happen before the session check, so frames with nothing to
        // draw still age the stored states.
        DrawnCount = 0;
        frameIndex++;
        GameSession? session = GameSession.GetInstance();
        if (session == null || context.Grid == null)
        {
            return;
        }
        context.TileSize = context.Grid.GetTileSize();
        context.View = OrbitCamera.View;
        context.Projection = OrbitCamera.ShadowProjection;
        BoundingFrustum frustum = OrbitCamera.Frustum;
        // Point-sampled wrapping textures, opaque blending and default depth testing are set once;
        // later groups change only the blend state.
        context.Device.SamplerStates[0] = SamplerState.PointWrap;
        context.Device.BlendState = BlendState.Opaque;
        context.Device.DepthStencilState = DepthStencilState.Default;
        EnemySpawner? spawner = session.ActiveLevel;
        if (spawner != null)
        {
            foreach (Enemy enemy in spawner.ActiveEnemies)
            {
                // Dead enemies, enemies without a controller and those flagged IsFrozen2 are
                // skipped before any state is touched, so their entries age out.
                if (enemy == null || !enemy.IsAlive() || enemy.Controller == null || enemy.IsFrozen2)
                {
                    continue;
                }
                string? name = GetSpriteName(enemy.Controller.Index);
                if (name == null || !context.Atlas.HasModel(name))
                {
                    continue;
                }
                int tileX = (int)(enemy.Position.X / context.TileSize);
                int tileY = (int)(enemy.Position.Y / context.TileSize);
                if (tileX < 0 || tileY < 0 || tileX >= context.Grid.Width() || tileY >= context.Grid.Height())
                {
                    continue;
                }
                float light = context.CellLight(tileX, tileY);
                // Enemies on unlit tiles are skipped unless a dialog is active; in that case they
                // are drawn at full light.
                if (!(light <= 0.001f) || session.ActiveDialog != null)
                {
                    if (light <= 0.001f)
                    {
                        light = 1f;
                    }
                    // For example, level 5, 3 charges, controller scale 40 and multipliers of 1
                    // give 220. Times 0.62 that is 136.4, and the 0.6 factor leaves about 81.8.
                    // The 30 floor comes before the last factor, so the smallest enemy size is 15
                    // or 18.
                    float rawSize = System.Math.Max(enemy.Level, enemy.Charges) * enemy.Controller.Scale * 1.1f * enemy.GetScaleMultiplier() * enemy.FervorMultiplier();
                    float size = System.Math.Max(30f, rawSize * SizeFactor);
                    size *= enemy.IsSlowed() || enemy.IsBoosted() ? 0.5f : 0.6f;
                    CreatureState state = GetState(enemy);
                    Vector2 movement = state.HasLastPosition ? enemy.Position - state.LastPosition : Vector2.Zero;
                    // The heading takes the displacement since the last frame, read before
                    // UpdateMotion replaces LastPosition.
                    UpdateHeading(state, movement, context.Time);
                    Vector2 facing = enemy.Controller.Position;
                    // Facing sources are checked in order: the controller facing while it plays,
                    // then the smoothed heading when not playing and moving briskly (intensity
                    // above 0.2, heading length above about 0.63), then any non-zero facing, then
                    // the controller's degree angle.
                    if (enemy.Controller.IsPlaying && facing != Vector2.Zero)
                    {
                        TurnTowards(state, AngleFromDirection(facing), context.Time);
                    }
                    else if (!enemy.Controller.IsPlaying && state.Intensity > 0.2f && state.Heading.LengthSquared() > 0.4f)
                    {
                        TurnTowards(state, MathF.Atan2(state.Heading.X, state.Heading.Y), context.Time);
                    }
                    else if (facing != Vector2.Zero)
                    {
                        TurnTowards(state, AngleFromDirection(facing), context.Time);
                    }
                    else
                    {
                        TurnTowards(state, AngleFromDegrees(enemy.Controller.DirectionAngle), context.Time);
                    }
                    UpdateMotion(state, enemy.Position, size, context.Time);
                    float lift = enemy.Elevation * ElevationFactor;
                    // Hovering adds 0.45 of the size plus a bob of ±0.06 size at 3 rad/s. The bob
                    // is offset by walk phase, so hovering enemies do not bob in step.
                    if (IsHovering(enemy.Controller.Index))
                    {
                        lift += size * 0.45f + MathF.Sin(context.Pulse * 3.0f + state.Phase) * size * 0.06f;
                    }
                    float elevation = context.CellHeight(tileX, tileY) + lift;
                    // Culling comes after the state updates, so an off-screen enemy keeps its
                    // heading, phase and frame stamp current.
                    BoundingSphere bounds = context.Atlas.GetBoundingSphereForHeight(name, enemy.Position.X, enemy.Position.Y, elevation, size);
                    if (frustum.Contains(bounds) == ContainmentType.Disjoint)
                    {
                        continue;
                    }
                    // The sample lift is 0.7 when hovering. Otherwise it is 0.35 plus up to 0.5 as
                    // lift rises to 300, so a lift of 150 gives 0.6.
                    Sample sample = new()
                    {
                        Animated = true,
                        Phase = state.Phase,
                        Intensity = state.Intensity,
                        Action = enemy.Controller.Progress,
                        Time = context.Pulse,
                        Glow = GetGlowStrength(enemy.Controller.Index),
                        Lift = IsHovering(enemy.Controller.Index) ? 0.7f : 0.35f + 0.5f * MathHelper.Clamp(lift / 300f, 0f, 1f)
                    };
                    Matrix world = context.Atlas.GetWorldMatrix(name, enemy.Position.X, enemy.Position.Y, elevation, size, state.Angle);
                    // Only boosted enemies can be translucent, using FadeAmount clamped to 0 to 1.
                    float alpha = enemy.IsBoosted() ? MathHelper.Clamp(enemy.FadeAmount, 0f, 1f) : 1f;
                    if (alpha < 1f)
                    {
                        context.Device.BlendState = BlendState.AlphaBlend;
                    }
                    Vector3 color = enemy.GetTint().ToVector3() * light;
                    context.Atlas.DrawModel(name, world, context.View, context.Projection, color, Vector3.Zero, context.Pulse, state.Phase * 0.1f, null, alpha, sample, default);
                    if (alpha < 1f)
                    {
                        context.Device.BlendState = BlendState.Opaque;
                    }
                    // The shadow weakens as the enemy rises: a lift of 450 gives a factor of 0.5,
                    // and from 630 upward it stays at 0.3.
                    ParticleRenderer.QueueShadow(enemy.Position, size * 0.28f, 0.42f * light * (lift > 1f ? MathHelper.Clamp(1f - lift / 900f, 0.3f, 1f) : 1f));
                    DrawnCount++;
                }
            }
        }
        Caster? caster = session.GetCurrentScreen();
        if (caster != null && !caster.IsStealthed())
        {
            // These arguments fill DrawHero's heading, action, size, alpha and elevation slots.
            // Once dead, the caster fades by its health fraction.
            DrawHero(caster, caster.GetHeroClass(), caster.Position, caster.GetResourceCount() * 22.5f, caster.GetDefense(), caster.IsDead2(), 497f * caster.GetClassScale(), Color.White, caster.IsDead2() ? caster.ComputeHealthFraction() : 1f, caster.ComputeShieldArc(), default, ref context);
        }
        if (session.ActiveDialog != null)
        {
            // Dialog heroes are tinted red when highlighted and gold otherwise. Pending heroes and
            // agents are always red, and the opponent is red only when ForceHighlight is set.
            foreach (HeroActor actor in session.ActiveDialog.GetHeroesById().Values)
            {
                DrawHero(actor, actor.GetHeroClass(), actor.Position, actor.GetFacing() * 22.5f, actor.GetSpriteScale(), actor.IsDead, 497f, actor.IsHighlighted() ? Color.Lerp(Color.White, new Color(255, 90, 90), 0.35f) : Color.Lerp(Color.White, Color.Gold, 0.3f), 1f, 0f, actor.GetSpritePosition(), ref context);
            }
            foreach (HeroActor rival in session.ActiveDialog.GetPendingHeroes().Values)
            {
                DrawHero(rival, rival.GetHeroClass(), rival.Position, rival.GetFacing() * 22.5f, rival.GetSpriteScale(), rival.IsDead, 497f, Color.Lerp(Color.White, new Color(255, 90, 90), 0.35f), 1f, 0f, rival.GetSpritePosition(), ref context);
            }
        }
        foreach (Core.Hero hero in session.Agents)
        {
            DrawHero(hero, hero.Class, hero.Position, hero.Frame * 22.5f, hero.ClipDuration, hero.IsDead, 497f, Color.Lerp(Color.White, new Color(255, 90, 90), 0.35f), 1f, 0f, hero.VisualOffset, ref context);
        }
        HeroActor? opponent = session.ActiveDialog2?.Hero();
        if (opponent != null)
        {
            DrawHero(opponent, opponent.GetHeroClass(), opponent.Position, opponent.GetFacing() * 22.5f, opponent.GetSpriteScale(), opponent.IsDead, 497f, opponent.ForceHighlight ? Color.Lerp(Color.White, new Color(255, 90, 90), 0.35f) : Color.Lerp(Color.White, Color.Gold, 0.3f), 1f, 0f, opponent.GetSpritePosition(), ref context);
        }
        Effects2.Hero? builder = session.LocalPlayer;
        // The builder is drawn only when no layout is active and its model exists. It uses a fixed
        // size of 215 and untinted colour that ignores tile light.
        if (builder != null && !session.HasActiveLayout() && context.Atlas.HasModel(StringTable.BuilderModel()))
        {
            CreatureState state = GetState(builder);
            Vector2 position = builder.Position;
            int tileX = (int)(position.X / context.TileSize);
            int tileY = (int)(position.Y / context.TileSize);
            if (tileX >= 0 && tileY >= 0 && tileX < context.Grid.Width() && tileY < context.Grid.Height())
            {
                float size = 215f;
                // Movement is compared against LastPosition before UpdateMotion replaces it.
                if (state.HasLastPosition)
                {
                    Vector2 movement = position - state.LastPosition;
                    if (movement.LengthSquared() > 0.0001f)
                    {
                        TurnTowards(state, MathF.Atan2(movement.X, movement.Y), context.Time);
                    }
                }
                // With no movement seen yet, the builder faces ±pi/2 according to FacingLeft
                // instead of angle 0.
                if (!state.HasAngle)
                {
                    state.Angle = builder.FacingLeft ? -MathHelper.PiOver2 : MathHelper.PiOver2;
                    state.HasAngle = true;
                }
                UpdateMotion(state, position, size, context.Time);
                Sample sample = new()
                {
                    Animated = true,
                    Phase = state.Phase,
                    Intensity = state.Intensity,
                    Time = context.Pulse
                };
                Matrix world = context.Atlas.GetWorldMatrix(StringTable.BuilderModel(), position.X, position.Y, context.CellHeight(tileX, tileY), size, state.Angle);
                context.Atlas.DrawModel(StringTable.BuilderModel(), world, context.View, context.Projection, Vector3.One, Vector3.Zero, context.Pulse, 0.7f, null, 1f, sample, default);
                ParticleRenderer.QueueShadow(position, 55f, 0.4f);
                DrawnCount++;
            }
        }
        // All particle frames draw with alpha blending, which is set once for the loop and reset
        // to opaque after it.
        context.Device.BlendState = BlendState.AlphaBlend;
        // Each tuple supplies, in item order: sprite id, heading in degrees, position, size, tilt,
        // alpha and colour.
        foreach (var frame in ParticleSystem2.EnumerateFrames())
        {
            string? name = GetSpriteName(frame.Item1);
            if (name == null || !context.Atlas.HasModel(name))
            {
                continue;
            }
            int tileX = (int)(frame.Item3.X / context.TileSize);
            int tileY = (int)(frame.Item3.Y / context.TileSize);
            if (tileX >= 0 && tileY >= 0 && tileX < context.Grid.Width() && tileY < context.Grid.Height())
            {
                float light = context.CellLight(tileX, tileY);
                // Frames on unlit tiles are skipped even during a dialog, and lit frames are
                // dimmed to 85%.
                if (!(light <= 0.001f))
                {
                    float size = System.Math.Max(30f, frame.Item4 * 1.1f * SizeFactor);
                    // Tilt is clamped to 0 to 1, and the matrix is raised 4 units as it is for
                    // dead heroes.
                    float tilt = MathHelper.Clamp(frame.Item5, 0f, 1f);
                    float angle = AngleFromDegrees(frame.Item2);
                    Matrix world = context.Atlas.GetTiltedWorldMatrix(name, frame.Item3.X, frame.Item3.Y, context.CellHeight(tileX, tileY) + 4f, size, angle, tilt);
                    context.Atlas.DrawModel(name, world, context.View, context.Projection, frame.Item7.ToVector3() * light * 0.85f, Vector3.Zero, context.Pulse, 0f, null, frame.Item6, default, default);
                }
            }
        }
        context.Device.BlendState = BlendState.Opaque;
        // Pruning runs every 64th frame and drops states not stamped in over 120 frames. An entity
        // that stops being drawn therefore loses its entry within 184 frames.
        if ((frameIndex & 63) == 0)
        {
            staleKeys.Clear();
            foreach (KeyValuePair<object, CreatureState> entry in states)
            {
                if (frameIndex - entry.Value.LastFrame > 120)
                {
                    staleKeys.Add(entry.Key);
                }
            }
            foreach (object key in staleKeys)
            {
                states.Remove(key);
            }
        }
    }

    /// <summary>
    /// Holds the smoothed motion carried between frames for one entity.
    /// </summary>
    private sealed class CreatureState
    {
        /// <summary>
        /// The facing in radians, kept within -pi to pi by TurnTowards.
        /// </summary>
        public float Angle;

        /// <summary>
        /// False until the first TurnTowards or the builder default; the first turn snaps instead
        /// of easing.
        /// </summary>
        public bool HasAngle;

        /// <summary>
        /// The walk-cycle phase in radians, advanced by distance moved and not wrapped.
        /// </summary>
        public float Phase;

        public Vector2 LastPosition;

        public bool HasLastPosition;

        /// <summary>
        /// A smoothed 0 to 1 speed measure; 220 units/s and above map to 1.
        /// </summary>
        public float Intensity;

        /// <summary>
        /// A smoothed movement direction, set only for enemies. Its length shrinks toward zero when
        /// the enemy stops.
        /// </summary>
        public Vector2 Heading;

        /// <summary>
        /// The frameIndex value at the last GetState call.
        /// </summary>
        public int LastFrame;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct RenderContext
    {
        public ModelLibrary Atlas;
        public float TileSize;
        public Core.TileMap Grid;
        public Func<int, int, float> CellLight;
        /// <summary>
        /// The frame delta in seconds, not the running time.
        /// </summary>
        public float Time;
        public Func<int, int, float> CellHeight;
        public float Pulse;
        public GraphicsDevice Device;
        public Matrix View;
        public Matrix Projection;
    }
}
