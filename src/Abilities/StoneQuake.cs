using Bosses = EvvaBex.Bosses;

namespace Abilities;

/// <summary>
/// Boss ability that caps the damage the boss takes for a short time and heals a share of its maximum health
/// </summary>
public class StoneQuake : Menus.Ability
{
    // Constants
    private const float ObstacleDuration = 3f; // 3 seconds
    /// <summary>
    /// Passed to CapDamage as the cap on damage the boss takes, for ObstacleDuration seconds.
    /// </summary>
    private const int ObstacleSize = 50;
    /// <summary>
    /// Share of MaxHealth healed per trigger; 5% of a 20000 max heals 1000.
    /// </summary>
    private const float Padding = 0.05f;

    public StoneQuake()
    {
        this.Name = App.Strings.StringTable.GetString6776();
        this.Description = App.Strings.StringTable.GetString6777();
        this.Cooldown = 8;
        this.Tint = new Microsoft.Xna.Framework.Color(128, 128, 128); // Stone gray
    }

    public override bool Trigger(Effects2.Enemy obstacleData, System.Collections.Generic.List<Effects2.Creature> players)
    {
        // Cap damage at 50
        obstacleData.SetBoost(ObstacleSize, ObstacleDuration);

        // The cast to long truncates, so a MaxHealth below 20 heals 0 while the damage cap still
        // applies.
        long healAmount = (long)(obstacleData.MaxHealth * Padding);
        obstacleData.Heal(healAmount);

        // Ground erupts with stone debris!
        Core.GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(obstacleData.Position + new Microsoft.Xna.Framework.Vector2(125f, 200f), 10, this.Tint, 60f, 1.0f);
        Core.GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(obstacleData.Position + new Microsoft.Xna.Framework.Vector2(125f, 125f), 8, new Microsoft.Xna.Framework.Color(100, 80, 60), 0.6f);

        // Add notification
        Core.GameSession.GetInstance().Messages.Add($"{App.Strings.StringTable.GetString6778()}{healAmount.ToString(App.Strings.StringTable.GetNumberFormat())}{App.Strings.StringTable.GetMessageSuffix()}");
        Core.GameSession.GetInstance().MessageTimes.Add(0f);

        // Play stone sound effect
        Effects2.AudioManager.PlaySoundAt(Core.GameSession.GetInstance().EffectHost.Effect25(), 2f, obstacleData.Position, Core.GameSession.GetInstance().Camera2.GetCenter(), 5000f);

        // Always reports success, so the controller spends the charge every time the ability is
        // ready.
        return true;
    }
}
