/*
 * Gives one boss a single ability chosen by its BossType and builds charge over time. Update fires
 * the ability once charge reaches the ability's Cooldown, then a charge bar and a fading
 * ability-name banner are drawn. Update must run each frame before Draw, because it advances the
 * charge, the post-use delay, the failure penalty and the banner timer that Draw reads. A
 * successful Trigger spends charge, starts a two-second delay and shows the name. A failed Trigger
 * blocks further attempts for half a second.
 */
using Bosses = EvvaBex.Bosses;

namespace Menus;

/// <summary>
/// Manages boss abilities, cooldowns, and special attacks
/// </summary>
public class BossController
{
    private float charge; // Current ability charge
    /// <summary>
    /// Charge is clamped to this value, so an ability whose Cooldown exceeds it could never fire.
    /// With a chargeRate of 1 per second, a Cooldown of 8 takes eight seconds to reach from zero.
    /// </summary>
    private float maxCharge = 8.0f; // Charge needed to use the ability
    private float chargeRate = 1f; // How fast the boss builds ability points

    /// <summary>
    /// Read only while displayTimer is positive; DrawAbilityName also skips empty text.
    /// </summary>
    private string displayedName = App.Strings.StringTable.GetBlankText(); // Current ability being displayed
    private float displayTimer = 0f; // Display timer
    private Bosses.BossType kind; // Type of boss this system manages
    private Ability? attack; // Currently selected ability for this boss type
    /// <summary>
    /// Scale applied to the banner text; UpdateDisplay animates it between about 1.4 and 2.0.
    /// </summary>
    private float glowScale = 1f; // Glow effect multiplier

    public float GetCharge() => this.charge;

    public float GetMaxCharge() => this.maxCharge;

    public float GetChargeRate() => this.chargeRate;

    public Bosses.BossType GetKind() => this.kind;
    
    private void SetKind(Bosses.BossType value) => this.kind = value;
    
    public Ability? GetAttack() => this.attack;

    private void SetAttack(Ability? value) => this.attack = value;

    private const float ShowDuration = 2.5f; // How long notification shows
    /// <summary>
    /// Angle for the sine pulses in UpdateDisplay and DrawAbilityName; advanced at 8 radians per
    /// second.
    /// </summary>
    private float glowPhase;
    private Effects2.Enemy boss;
    /// <summary>
    /// While positive, Update returns straight away. That pauses charging, the penalty countdown,
    /// the ability's own Update and the banner's timer and glow until the delay ends.
    /// </summary>
    private float abilityDelay = 0f; // Ability delay timer - if greater than 0, can't use abilities
    private const float StandardDelay = 2f; // Standard ability delay time
    private float penaltyTimer = 0f; // Ability failure penalty timer
    private const float FailurePenalty = 0.5f; // Penalty time for ability failure

    public BossController(Effects2.Enemy boss, EvvaBex.Bosses.BossType bossType)
    {
        this.boss = boss;
        this.SetKind(bossType);
        // Starting at zero means the first use waits for a full charge to accumulate.
        this.charge = 0f; // Start with 0 ability points

        // Select the ability for this boss type
        Ability? ability = null;
        // Any BossType not listed leaves the ability null. Update then never triggers anything and
        // Draw returns before drawing.
        switch (bossType)
        {
            case EvvaBex.Bosses.BossType.Golem:
                ability = new Abilities.ProximityBlast();
                break;
            case EvvaBex.Bosses.BossType.Crystal:
                ability = new Abilities.SpiralBurst();
                break;
            case EvvaBex.Bosses.BossType.Stone:
                ability = new Abilities.StoneQuake();
                break;
            case EvvaBex.Bosses.BossType.Tree:
                ability = new Abilities.ThornVolley();
                break;
            case EvvaBex.Bosses.BossType.Ancient:
                ability = new Abilities.AncientDrain();
                break;
        }

        this.SetAttack(ability);
    }

    public void Update(Microsoft.Xna.Framework.GameTime gameTime, System.Collections.Generic.List<Effects2.Creature> players)
    {
        float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

        // Update ability timers
        if (this.abilityDelay > 0)
        {
            // The delay can go slightly negative on its last frame; the check above treats any
            // value at or below zero as finished.
            this.abilityDelay -= deltaTime;
            return; // Can't use abilities while delayed
        }

        // Charge ability points
        if (this.charge < this.maxCharge)
        {
            this.charge += this.chargeRate * deltaTime;
            // Clamping keeps a long frame from overshooting the cap shown on the bar.
            this.charge = Microsoft.Xna.Framework.MathHelper.Min(this.charge, this.maxCharge);
        }

        // Update failure penalty
        if (this.penaltyTimer > 0)
        {
            // The penalty only counts down while no delay is active.
            this.penaltyTimer -= deltaTime;
        }

        // Try to use ability if charged enough and not in penalty
        if (this.GetAttack() != null && this.charge >= this.GetAttack()!.Cooldown && this.penaltyTimer <= 0)
        {
            // The penalty is checked only after charge is full enough. A failed attempt keeps the
            // charge and retries half a second later as long as charge still meets the Cooldown.
            if (this.GetAttack()!.Trigger(this.boss, players))
            {
                // Successfully used ability
                this.charge -= this.GetAttack()!.Cooldown;
                this.abilityDelay = StandardDelay; // Standard cooldown
                this.ShowAbilityName(this.GetAttack()!.Name);

                Core.GameSession.GetInstance().Messages.Add($"{App.Strings.StringTable.GetBossPrefix()}{this.GetBossName()}{App.Strings.StringTable.GetAbilityInfix()}{this.GetAttack()!.Name}{App.Strings.StringTable.GetMessageSuffix()}");
                Core.GameSession.GetInstance().MessageTimes.Add(0f);
            }
            else
            {
                // Failed to use ability - apply penalty
                this.penaltyTimer = FailurePenalty;
            }
        }

        // Update selected ability
        this.GetAttack()?.Update(gameTime, this.boss);
        
        // Update display timer for fade effect
        this.UpdateDisplay(deltaTime);
    }

    /// <summary>
    /// Resets the banner timer to its full length and starts the glow at its largest scale, so
    /// UpdateDisplay begins its fade-in from 2.0.
    /// </summary>
    private void ShowAbilityName(string abilityName)
    {
        this.displayedName = abilityName;
        this.displayTimer = ShowDuration;
        this.glowScale = 2f; // Start with glow effect
        this.glowPhase = 0f;
    }
    
    /// <summary>
    /// Updates the display timer and handles fade effects
    /// </summary>
    private void UpdateDisplay(float deltaTime)
    {
        if (displayTimer > 0)
        {
            displayTimer -= deltaTime;
            
            // Update glow effect
            this.glowPhase += deltaTime * 8f; // Glow animation speed
            
            // Progress runs from 0 at show time to 1 when the timer expires. With 2.5 seconds
            // total and 2.0 left, progress is 0.2 and the steady phase begins.
            float progress = 1f - (displayTimer / ShowDuration);
            if (progress < 0.2f) // First 20% - Fast fade in
            {
                // Over the first half second the scale shrinks from 2.0 to 1.5.
                glowScale = Microsoft.Xna.Framework.MathHelper.Lerp(2.0f, 1.5f, progress / 0.2f);
            }
            else if (progress < 0.8f) // Middle 60% - Steady glow
            {
                // Sine of the phase swings the scale between 1.4 and 1.6.
                glowScale = 1.5f + (float)System.Math.Sin(this.glowPhase) * 0.1f; // Pulsating glow
            }
            else // Last 20% - Gradually increase text size
            {
                // In the last half second the scale grows from 1.5 to 1.8 while DrawAbilityName
                // fades the alpha out.
                glowScale = Microsoft.Xna.Framework.MathHelper.Lerp(1.5f, 1.8f, (progress - 0.8f) / 0.2f);
            }
        }
    }
    
    /// <summary>
    /// Unlisted types fall back to a generic name, matching the null-ability case in the
    /// constructor.
    /// </summary>
    private string GetBossName()
    {
        return this.GetKind() switch
        {
            Bosses.BossType.Golem => App.Strings.StringTable.GetGolemName(),
            Bosses.BossType.Crystal => App.Strings.StringTable.GetCrystalName(),
            Bosses.BossType.Stone => App.Strings.StringTable.GetStoneName(),
            Bosses.BossType.Tree => App.Strings.StringTable.GetTreeName(),
            Bosses.BossType.Ancient => App.Strings.StringTable.GetAncientName(),
            _ => App.Strings.StringTable.GetUnknownBossName()
        };
    }

    /// <summary>
    /// Draws cooldown bar and ability effects
    /// </summary>
    public void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Vector2 screenPosition, int screenHeight)
    {
        // No bar or banner is drawn for a boss without an ability.
        if (this.GetAttack() == null) return;

        // Draw cooldown bar
        Microsoft.Xna.Framework.Graphics.SpriteFont font = Core.GameSession.GetInstance().Font;
        Microsoft.Xna.Framework.Graphics.Texture2D? pixel = Core.GameSession.GetInstance().textures.GetTexture01();

        Microsoft.Xna.Framework.Vector2 position = screenPosition;

        // Draw cooldown bar
        this.DrawChargeBar(spriteBatch, pixel, position, screenHeight);

        // Draw ability effect with glow
        if (displayTimer > 0)
        {
            this.DrawAbilityName(spriteBatch, font, position);
        }
    }

    private void DrawChargeBar(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Graphics.Texture2D pixel, Microsoft.Xna.Framework.Vector2 position, int screenHeight)
    {
        int barWidth = 80;
        int barHeight = 18;

        // With the other constants the bar offset works out to -(screenHeight/2 - 12). A
        // 720-pixel-high screen gives 417 - 69 = 348, so the bar sits 348 pixels above the given
        // position.
        int totalBottomOffset = screenHeight / 2 + 57;
        int cooldownHeight = 40;
        int notificationHeight = 24;
        int verticalPadding = 5;

        int barYOffset = -(totalBottomOffset - cooldownHeight - notificationHeight - verticalPadding);

        // Subtracting half the width centers the 80-pixel bar horizontally on the given position.
        Microsoft.Xna.Framework.Vector2 barPosition = position + new Microsoft.Xna.Framework.Vector2(-barWidth / 2f, barYOffset);

        // Background
        Microsoft.Xna.Framework.Rectangle barRect = new Microsoft.Xna.Framework.Rectangle(
            (int)barPosition.X - 2,
            (int)barPosition.Y - 2,
            barWidth + 4,
            barHeight + 4);
        // Black backing is 84 by 22 and the border rectangle is 82 by 20, so only a 1-pixel black
        // rim remains visible around the border.
        spriteBatch.Draw(pixel, barRect, Microsoft.Xna.Framework.Color.Black * 0.8f);

        // Border
        Microsoft.Xna.Framework.Rectangle borderRect = new Microsoft.Xna.Framework.Rectangle(
            (int)barPosition.X - 1,
            (int)barPosition.Y - 1,
            barWidth + 2,
            barHeight + 2);
        spriteBatch.Draw(pixel, borderRect, new Microsoft.Xna.Framework.Color(30, 30, 80));

        // Progress bar
        float progress = this.charge / this.maxCharge;
        // A charge of 4 out of 8 gives a fill 40 pixels wide; zero charge draws an empty fill.
        int fillWidth = (int)(barWidth * progress);

        Microsoft.Xna.Framework.Rectangle progressRect = new Microsoft.Xna.Framework.Rectangle(
            (int)barPosition.X,
            (int)barPosition.Y,
            fillWidth,
            barHeight);

        // The fill shifts from blue toward purple as charge approaches full.
        Microsoft.Xna.Framework.Color fillColor = Microsoft.Xna.Framework.Color.Lerp(
            new Microsoft.Xna.Framework.Color(50, 100, 200),
            new Microsoft.Xna.Framework.Color(150, 50, 255),
            progress);

        spriteBatch.Draw(pixel, progressRect, fillColor);

        // Top gradient
        Microsoft.Xna.Framework.Rectangle gradientRect = new Microsoft.Xna.Framework.Rectangle(
            (int)barPosition.X,
            (int)barPosition.Y,
            fillWidth,
            barHeight / 3);

        // A translucent white strip over the top third of the fill gives it a highlight.
        spriteBatch.Draw(pixel, gradientRect, Microsoft.Xna.Framework.Color.White * 0.3f);

        // Ability text on bar
        string text = $"{(int)this.charge}{App.Strings.StringTable.GetSeparator()}{(int)this.maxCharge}";
        // Measured at half scale because the text is drawn at scale 0.5. This centers it inside
        // the bar.
        Microsoft.Xna.Framework.Vector2 textSize = Core.GameSession.GetInstance().Font.MeasureString(text) * 0.5f;
        Microsoft.Xna.Framework.Vector2 textPosition = barPosition + new Microsoft.Xna.Framework.Vector2((barWidth - textSize.X) / 2, (barHeight - textSize.Y) / 2);

        // Shadow copy offset by one pixel, drawn before the white text so it sits underneath.
        spriteBatch.DrawString(Core.GameSession.GetInstance().Font, text, textPosition + Microsoft.Xna.Framework.Vector2.One, Microsoft.Xna.Framework.Color.Black * 0.8f, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.5f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
        spriteBatch.DrawString(Core.GameSession.GetInstance().Font, text, textPosition, Microsoft.Xna.Framework.Color.White, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.5f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
    }

    private void DrawAbilityName(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Graphics.SpriteFont font, Microsoft.Xna.Framework.Vector2 position)
    {
        if (string.IsNullOrEmpty(displayedName)) return;

        // Fade out over the last half second, shown 120 pixels above the given position
        float notificationAlpha = Microsoft.Xna.Framework.MathHelper.Clamp(displayTimer / 0.5f, 0f, 1f);
        // Size at the current glow scale, used to center the text horizontally and vertically
        // around a point 120 pixels above the position.
        Microsoft.Xna.Framework.Vector2 textSize = font.MeasureString(displayedName) * (this.glowScale);
        Microsoft.Xna.Framework.Vector2 actualTextPosition = position - new Microsoft.Xna.Framework.Vector2(textSize.X / 2f, 120f + textSize.Y / 2f);

        // Draw multi-layered glow effect
        Microsoft.Xna.Framework.Color glowColor = this.GetAttack()?.Tint ?? Microsoft.Xna.Framework.Color.Gold;

        // Outer glow layer
        for (int i = 3; i >= 0; i--)
        {
            // Layers are drawn from i = 3 down to 0. The widest and faintest go first (scale
            // +0.15, alpha factor 0.06) and the tightest and strongest last (scale +0, factor
            // 0.15).
            float layerScale = this.glowScale + (i * 0.05f);
            float layerAlpha = notificationAlpha * (0.15f - (i * 0.03f));
            Microsoft.Xna.Framework.Vector2 layerSize = font.MeasureString(displayedName) * layerScale;
            // Each layer is re-centered for its own size, so all the layers share one center.
            Microsoft.Xna.Framework.Vector2 layerPos = position - new Microsoft.Xna.Framework.Vector2(layerSize.X / 2f, 120f + layerSize.Y / 2f);

            spriteBatch.DrawString(font, displayedName, layerPos, glowColor * layerAlpha, 0f, Microsoft.Xna.Framework.Vector2.Zero, layerScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
        }

        // Main text with shadow
        spriteBatch.DrawString(font, displayedName, actualTextPosition + new Microsoft.Xna.Framework.Vector2(3, 3), Microsoft.Xna.Framework.Color.Black * notificationAlpha * 0.8f, 0f, Microsoft.Xna.Framework.Vector2.Zero, this.glowScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);

        // Main text with pulsing highlight
        float pulse = (float)System.Math.Sin(this.glowPhase * 2f) * 0.1f + 0.9f; // Pulsing effect
        // Mixes 30% white into the ability tint, then scales it by the fade alpha and a pulse
        // between 0.8 and 1.0.
        Microsoft.Xna.Framework.Color mainColor = Microsoft.Xna.Framework.Color.Lerp(glowColor, Microsoft.Xna.Framework.Color.White, 0.3f) * notificationAlpha * pulse;
        spriteBatch.DrawString(font, displayedName, actualTextPosition, mainColor, 0f, Microsoft.Xna.Framework.Vector2.Zero, this.glowScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);

        // Inner highlight
        Microsoft.Xna.Framework.Color highlightColor = Microsoft.Xna.Framework.Color.White * notificationAlpha * 0.5f;
        // A faint white copy one pixel up and left is drawn last, over the main text.
        spriteBatch.DrawString(font, displayedName, actualTextPosition - new Microsoft.Xna.Framework.Vector2(1, 1), highlightColor, 0f, Microsoft.Xna.Framework.Vector2.Zero, this.glowScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
    }
}
