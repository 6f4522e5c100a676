using Bosses = EvvaBex.Bosses;

namespace Abilities;

/// <summary>
/// Boss ability that summons three totems in a triangle around the boss
/// </summary>
public class ThornVolley : Menus.Ability
{
    // Constants
    private const int TotemArraySize = 3; // 3 totems
    /// <summary>
    /// Share of the boss's MaxHealth passed to each totem as the first SetStats value.
    /// </summary>
    private const float HealRatio = 0.15f;
    /// <summary>
    /// Share of the boss's Damage passed as each totem's third SetStats value.
    /// </summary>
    private const float Padding = 0.2f;

    public ThornVolley()
    {
        this.Name = App.Strings.StringTable.GetString6779();
        this.Description = App.Strings.StringTable.GetString6780();
        this.Cooldown = 8;
        this.Tint = new Microsoft.Xna.Framework.Color(34, 139, 34); // Forest green
    }

    public override bool Trigger(Effects2.Enemy bossObstacleData, System.Collections.Generic.List<Effects2.Creature> players)
    {
        Effects2.EnemySpawner totemManager = Core.GameSession.GetInstance().ActiveLevel;
        // Returning false with no spawner makes the controller apply its failure penalty instead
        // of spending the charge.
        if (totemManager == null) return false;

        // Calculate totem health (15% of the boss's maximum health)
        long healAmount = System.Math.Max(50L, (long)(bossObstacleData.MaxHealth * HealRatio));
        // Clamped to at least 1 so a low-damage boss still yields a nonzero value; a Damage of 3
        // gives 0.6, raised to 1.
        long healPerSecond = System.Math.Max(1L, (long)(bossObstacleData.BaseDamage * Padding));
        // Derived from the boss's Speed, not its health, plus 50.
        int totemMaxHealth = bossObstacleData.BaseSpeed + 50;

        // Spawn 3 totems in a triangle pattern
        for (int i = 0; i < TotemArraySize; i++)
        {
            // Even spacing at 0, 120 and 240 degrees; changing TotemArraySize keeps the ring even.
            float angle = i * System.MathF.PI * 2f / TotemArraySize;
            Microsoft.Xna.Framework.Vector2 spawnOffset = new Microsoft.Xna.Framework.Vector2(
                (float)System.Math.Cos(angle),
                (float)System.Math.Sin(angle)
            ) * 150f;

            Microsoft.Xna.Framework.Vector2 spawnPosition = bossObstacleData.Position + spawnOffset;
            Effects2.Enemy totem = new Effects2.Enemy(
                spawnPosition,
                Core.GameSession.GetInstance().textures.GetSprite23(),
                200, 200,
                8,
                128, 128
            );

            // Each totem carries half the boss reward, so all three together give one and a half
            // times it.
            totem.SetBaseStats(healAmount, totemMaxHealth, healPerSecond, bossObstacleData.GetLastHitTick() / 2L);
            // A Lane of -1 and Kind 10 mark the totem apart from path-following enemies.
            totem.Lane = -1;
            totem.Kind = 10;

            // Totems are queued rather than added at once, so they join the enemy list through the
            // spawner.
            totemManager.QueueEnemy(totem);

            // Totem spawn effect
            Core.GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(spawnPosition, 10, this.Tint, 0.5f);
        }

        // Forest storm effect
        Core.GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(bossObstacleData.Position + new Microsoft.Xna.Framework.Vector2(125f, 125f), 20, this.Tint, 1.0f);

        // Play forest heal sound
        Effects2.AudioManager.PlaySoundAt(Core.GameSession.GetInstance().EffectHost.Effect25(), 1.8f, bossObstacleData.Position, Core.GameSession.GetInstance().Camera2.GetCenter(), 5000f);
        return true;
    }
}
