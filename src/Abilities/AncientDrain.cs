/*
 * Drains up to 50 armor from each living player within 700 units of the boss and heals the boss by
 * twice the total taken. Each drained player gets a trail of particles toward the boss. Trigger
 * returns false when nobody lost anything, so the caller treats the use as failed. Otherwise it
 * posts a message with the totals and plays a sound at the boss.
 */
using Bosses = EvvaBex.Bosses;

namespace Abilities;

/// <summary>
/// Boss ability that drains energy from nearby players and heals the boss by twice the amount drained
/// </summary>
public class AncientDrain : Menus.Ability
{
    // Constants
    private const float MantraRadius = 700f;
    /// <summary>
    /// Per-player cap on the drain. The Min below limits it further to the armor the player has.
    /// </summary>
    private const int BonusHealth = 50;
    private const float HealMultiplier = 2.0f;

    public AncientDrain()
    {
        this.Name = App.Strings.StringTable.GetString6781();
        this.Description = App.Strings.StringTable.GetString6782();
        this.Cooldown = 8;
        this.Tint = new Microsoft.Xna.Framework.Color(75, 0, 130); // Deep purple
    }

    public override bool Trigger(Effects2.Enemy bossObstacleData, System.Collections.Generic.List<Effects2.Creature> players)
    {
        int totalSiphoned = 0;
        int playersAffected = 0;

        foreach (Effects2.Creature player in players)
        {
            // Players with no Vitality would throw at the armor read below, so they are skipped,
            // along with players who have no life left.
            if (player.Vitality == null || player.RemainingLife() <= 0) continue;

            float distance = Microsoft.Xna.Framework.Vector2.Distance(bossObstacleData.Position, player.Position);

            if (distance <= MantraRadius)
            {
                App.Rendering.Building playerData = player.Vitality;
                // A player with 30 armor loses 30; a player with 120 loses 50.
                int healthToSiphon = System.Math.Min(BonusHealth, playerData.ArmorValue());

                // Players with zero armor are neither drained nor counted, so they get no trail.
                if (healthToSiphon > 0)
                {
                    playerData.ArmorValue(playerData.ArmorValue() - healthToSiphon);
                    totalSiphoned += healthToSiphon;
                    playersAffected++;

                    // Visual siphon effect from player to boss
                    Microsoft.Xna.Framework.Vector2 playerCenter = player.Position + new Microsoft.Xna.Framework.Vector2(150f, 150f);
                    // The boss and player positions are offset by different amounts, so the trail
                    // runs between two separate anchor points rather than the raw positions.
                    Microsoft.Xna.Framework.Vector2 bossCenter = bossObstacleData.Position + new Microsoft.Xna.Framework.Vector2(125f, 125f);

                    // Draw spiritual energy transferring
                    for (int i = 0, particleSteps = 8; i < particleSteps; i++)
                    {
                        // t takes the values 0, 0.125, …, 0.875. The first puff sits on the player
                        // and the last stops one step short of the boss.
                        float t = i / (float)particleSteps;
                        Microsoft.Xna.Framework.Vector2 stepPos = Microsoft.Xna.Framework.Vector2.Lerp(playerCenter, bossCenter, t);
                        Core.GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(stepPos, 3, this.Tint, 0.4f);
                    }

                    // Drain effect on player
                    Core.GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(playerCenter, 8, new Microsoft.Xna.Framework.Color(100, 50, 150), 40f, 1.0f);
                }
            }
        }

        if (totalSiphoned > 0)
        {
            // Two players losing 50 and 30 give 80 drained and a heal of 160.
            long healAmount = (long)(totalSiphoned * HealMultiplier);
            bossObstacleData.Heal(healAmount);

            // Powerful purple healing burst
            Core.GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(bossObstacleData.Position + new Microsoft.Xna.Framework.Vector2(125f, 125f), 30, this.Tint, 1.0f);

            // Dark ability particles
            for (int i = 0; i < 12; i++)
            {
                // Twelve angles 30 degrees apart place the puffs in a ring of radius 80 around the
                // boss anchor.
                float angle = i * System.MathF.PI * 2f / 12f;
                Microsoft.Xna.Framework.Vector2 spawnOffset = new Microsoft.Xna.Framework.Vector2(
                    (float)System.Math.Cos(angle),
                    (float)System.Math.Sin(angle)
                ) * 80f;
                Core.GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(
                    bossObstacleData.Position + new Microsoft.Xna.Framework.Vector2(125f, 125f) + spawnOffset,
                    4,
                    Microsoft.Xna.Framework.Color.DarkMagenta,
                    0.6f
                );
            }

            Core.GameSession.GetInstance().Messages.Add($"{App.Strings.StringTable.GetString6783()}{totalSiphoned}{App.Strings.StringTable.GetString6784()}{playersAffected}{App.Strings.StringTable.GetString6785()}{healAmount}{App.Strings.StringTable.GetMessageSuffix()}");
            Core.GameSession.GetInstance().MessageTimes.Add(0f);
        }

        // Both counters rise together, so this holds only when nothing was drained. Returning
        // false also skips the sound.
        if (playersAffected == 0 && totalSiphoned == 0)
        {
            return false;
        }

        // Play sound from boss position
        Effects2.AudioManager.PlaySoundAt(Core.GameSession.GetInstance().EffectHost.Effect14(), 1.5f, bossObstacleData.Position, Core.GameSession.GetInstance().Camera2.GetCenter(), 5000f);

        return true;
    }
}
