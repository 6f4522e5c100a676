/*
 * Gives a building its one-shot burst effect and its floating name label. It sets per-kind
 * starting stats through a family of Configure and Apply methods, each of which overwrites only
 * the fields it names. It saves and reapplies stat gains through StatusSnapshot, and fires a
 * multi-target lightning volley. It also runs the gold-paid upgrades. Every upgrade follows the
 * same path: check LocalPlayer.Gold or the free flag, deduct the cost, post a message with a
 * paired time entry, apply the change, and when paid with an ActiveDialog present, send an object
 * tag keyed by the building's cell. All of this reads and writes the shared GameSession singleton,
 * and FireVolley also reuses the static Building.Candidates list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Strings;
using Core;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace App.Rendering
{
	public partial class Building
	{
		/// <summary>
		/// Plays one sound at the building center, heard relative to the camera center with a 5000
		/// distance argument. It then spawns 22 rising sparks and 4 fast white streaks. If no
		/// particle system exists it returns before the sound, so neither sound nor particles
		/// appear.
		/// </summary>
		internal void SpawnBurstEffect()
		{
			ParticleSystem particleSystem = GameSession.GetInstance().GetParticleSystem();
			if (particleSystem == null)
			{
				return;
			}
			Random random = GameSession.GetInstance().random;
			Vector2 center = this.GetCenter();
			AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect16(), 0.7f, new Vector2?(center), new Vector2?(GameSession.GetInstance().Camera2.GetCenter()), 5000f);
			for (int i = 0; i < 22; i++)
			{
				// NextDouble() is in [0,1), so subtracting 0.5 and scaling by 240 spreads each
				// spark within [-120,120) on both axes around the center.
				Vector2 position = center + new Vector2(((float)random.NextDouble() - 0.5f) * 240f, ((float)random.NextDouble() - 0.5f) * 240f);
				// Lift ranges from 220 to just under 460 and is negated in the velocity, so every
				// spark starts with negative Y speed. The small x drift lies within [-18,18).
				float lift = 220f + (float)random.NextDouble() * 240f;
				float x = ((float)random.NextDouble() - 0.5f) * 36f;
				Color tint;
				// i % 3 cycles amber, orange and white, so the 22 sparks split 8, 7 and 7.
				switch (i % 3)
				{
				case 0:
					tint = new Color(255, 214, 120);
					break;
				case 1:
					tint = new Color(255, 150, 60);
					break;
				default:
					tint = Color.White;
					break;
				}
				Color color = tint;
				particleSystem.SpawnCustomParticle(position, new Vector2(x, -lift), 0.55f + (float)random.NextDouble() * 0.4f, color, 5f + (float)random.NextDouble() * 5f, 1f, 0f);
			}
			for (int j = 0; j < 4; j++)
			{
				// These four streaks start within 30 pixels either side of the center with no
				// vertical offset. Their upward speed is 420 to 580, their third argument is 0.3
				// to 0.45 and their fifth is 9 to 14, all larger or shorter than the sparks above.
				particleSystem.SpawnCustomParticle(center + new Vector2(((float)random.NextDouble() - 0.5f) * 60f, 0f), new Vector2(0f, -(420f + (float)random.NextDouble() * 160f)), 0.3f + (float)random.NextDouble() * 0.15f, Color.White, 9f + (float)random.NextDouble() * 5f, 1f, 0f);
			}
		}

		/// <summary>
		/// Label text is chosen in this order: CustomLabel, then FallbackLabel for one kind, then
		/// one of three table strings for three other kinds, which apply only while
		/// HasActiveLayout() is true. Anything else yields null, and the method draws nothing. It
		/// also returns early when HasHealth() is false, when the building's tile holds cell value
		/// 0, or when there is no font.
		/// </summary>
		internal void DrawLabel(SpriteBatch spriteBatch)
		{
			// isBobbing is used twice: once to pick the label text and once to add the vertical
			// sine motion further down.
			bool isBobbing = this.Kind == StringTable.ee() && GameSession.GetInstance().HasActiveLayout();
			string text = !string.IsNullOrEmpty(this.CustomLabel) ? this.CustomLabel : ((this.Kind == StringTable.fc()) ? this.FallbackLabel : (isBobbing ? StringTable.ahs() : ((this.Kind == StringTable.ed() && GameSession.GetInstance().HasActiveLayout()) ? StringTable.ahS() : ((this.Kind == StringTable.eE() && GameSession.GetInstance().HasActiveLayout()) ? StringTable.ahr() : null))));
			if (string.IsNullOrEmpty(text) || !this.HasHealth())
			{
				return;
			}
			GameSession session = GameSession.GetInstance();
			TileMap currentMapData = session.Grid;
			if (currentMapData != null && currentMapData.Cells != null)
			{
				Point point = this.TilePoint();
				// The bounds check guards the Cells indexing. A building whose tile lies outside
				// the grid skips the zero-cell test and still draws its label.
				if (point.X >= 0 && point.Y >= 0 && point.X < currentMapData.Cells.GetLength(0) && point.Y < currentMapData.Cells.GetLength(1) && (int)currentMapData.Cells[point.X, point.Y] == 0)
				{
					return;
				}
			}
			SpriteFont font = session.Font;
			if (font == null)
			{
				return;
			}
			// Without a grid, a tile size of 300 is assumed, so the anchor sits 150 pixels right
			// of and below Position.
			float tileSize = ((currentMapData != null) ? currentMapData.GetTileSize() : 300);
			Vector2 anchor = this.Position + new Vector2((float)tileSize / 2f, (float)tileSize / 2f);
			// The anchor is the tile center. In isometric mode it is projected with
			// IsoGrid.WorldToScreen and raised 187.2; otherwise it is raised 140 in world units.
			Vector2 labelPosition = IsoGrid.IsometricEnabled ? (IsoGrid.WorldToScreen(anchor.X, anchor.Y) - new Vector2(0f, 187.2f)) : (anchor - new Vector2(0f, 140f));
			if (isBobbing)
			{
				// The sine runs at 2.1 rad/s with amplitude 6, so the label swings ±6 pixels with
				// a period of about 3 seconds (2π / 2.1 ≈ 2.99).
				labelPosition.Y += (float)(Math.Sin(GameSession.GetInstance().GetElapsedTime().TotalSeconds * 2.1) * 6.0);
			}
			float textScale = 2.85f;
			Vector2 textSize = font.MeasureString(text) * textScale;
			// The text is centered horizontally on labelPosition, and its bottom edge rests on it.
			Vector2 textPosition = labelPosition - new Vector2(textSize.X / 2f, textSize.Y);
			// The box pads the text by 10 pixels on each side and 5 above and below. For example,
			// a string measuring 40×12 becomes 114×34.2 at scale 2.85, giving a 134×44 box.
			Rectangle background = new Rectangle((int)textPosition.X - 10, (int)textPosition.Y - 5, (int)textSize.X + 20, (int)textSize.Y + 10);
			Rectangle destinationRectangle = background;
			// The order matters. The 1-pixel-larger gold box is drawn first and the dark box over
			// it, leaving a thin gold border. Then the shadow is drawn 1,1 down-right, and the
			// gold text goes on top.
			destinationRectangle.Inflate(1, 1);
			spriteBatch.Draw(session.textures.GetTexture01(), destinationRectangle, Color.Gold * 0.55f);
			spriteBatch.Draw(session.textures.GetTexture01(), background, Color.Black * 0.6f);
			spriteBatch.DrawString(font, text, textPosition + new Vector2(1f, 1f), Color.Black * 0.8f, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
			spriteBatch.DrawString(font, text, textPosition, Color.Gold, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
		}

		/// <summary>
		/// Baseline values: no attack range, 1500 health and max health, 10 experience, 0 regen,
		/// Scale 999, Level 1000, no special attack. ApplyDefaultStats and ApplyFallbackStats
		/// assign exactly the same values, so an edit here is not reflected in them.
		/// </summary>
		private void ApplyBaselineStats()
		{
			this.AttackRange(0f);
			this.MaxHealth(1500L);
			this.Health(1500L);
			this.Experience(10L);
			this.Regen(0L);
			this.Scale = 999f;
			this.IsHiddenState(false);
			this.IsSelected(false);
			this.PrimaryElement(EvvaBex.ElementType.None);
			this.Level(1000);
			this.HasSpecialAttack = false;
		}

		/// <summary>
		/// Same assignments as ApplyBaselineStats; it leaves IsBlocking and projectileTexture
		/// untouched.
		/// </summary>
		private void ApplyDefaultStats()
		{
			this.AttackRange(0f);
			this.MaxHealth(1500L);
			this.Health(1500L);
			this.Experience(10L);
			this.Regen(0L);
			this.Scale = 999f;
			this.IsHiddenState(false);
			this.IsSelected(false);
			this.PrimaryElement(EvvaBex.ElementType.None);
			this.Level(1000);
			this.HasSpecialAttack = false;
		}

		/// <summary>
		/// Same assignments as ApplyBaselineStats and ApplyDefaultStats.
		/// </summary>
		private void ApplyFallbackStats()
		{
			this.AttackRange(0f);
			this.MaxHealth(1500L);
			this.Health(1500L);
			this.Experience(10L);
			this.Regen(0L);
			this.Scale = 999f;
			this.IsHiddenState(false);
			this.IsSelected(false);
			this.PrimaryElement(EvvaBex.ElementType.None);
			this.Level(1000);
			this.HasSpecialAttack = false;
		}

		/// <summary>
		/// Health is clamped to at least 1, so even a large negative delta leaves the building
		/// alive. MaxHealth is then set equal to the result, so the building ends at full health.
		/// Example: health 100 with delta -150 gives max(1, -50) = 1, and max health becomes 1.
		/// </summary>
		internal void ApplyDelta(long delta)
		{
			this.Health(Math.Max(1L, this.Health() + delta));
			this.MaxHealth(this.Health());
		}

		/// <summary>
		/// Copies Effects2, BasePower, DamageLevel and EnhanceCount as they are. Numeric stats are
		/// stored as gains above fixed floors, each clamped at 0: Regen above baseRegen, Health
		/// above baseHealth, Experience above 5, AttackRange above 1200, and how far Scale sits
		/// below 1.2. Example: AttackRange 1500 gives RangeBonus 300; AttackRange 1000 gives 0.
		/// </summary>
		internal Building.StatusSnapshot CaptureSnapshot(long baseRegen, long baseHealth)
		{
			return new Building.StatusSnapshot
			{
				Targets = this.Effects2,
				Depth = this.BasePower,
				Tier = this.DamageLevel,
				Slot = this.EnhanceCount,
				Elapsed = Math.Max(0L, this.Regen() - baseRegen),
				Duration = Math.Max(0L, this.Health() - baseHealth),
				Cooldown = Math.Max(0L, this.Experience() - 5L),
				RangeBonus = Math.Max(0f, this.AttackRange() - 1200f),
				Offset = Math.Max(0f, 1.2f - this.Scale)
			};
		}

		/// <summary>
		/// A null snapshot is ignored. Counters are overwritten, and Effects2 is replaced only by a
		/// non-null list. The stored gains are added on top of the building's current values, so
		/// restoring the same snapshot twice applies them twice. Regen, Experience and Health use
		/// EnemySpawner.SaturatingAdd; range uses plain addition.
		/// </summary>
		internal void RestoreSnapshot(Building.StatusSnapshot snapshot)
		{
			if (snapshot == null)
			{
				return;
			}
			if (snapshot.Targets != null)
			{
				this.Effects2 = snapshot.Targets;
			}
			this.BasePower = snapshot.Depth;
			this.DamageLevel = snapshot.Tier;
			this.EnhanceCount = snapshot.Slot;
			this.Regen(EnemySpawner.SaturatingAdd(this.Regen(), snapshot.Elapsed));
			this.Experience(EnemySpawner.SaturatingAdd(this.Experience(), snapshot.Cooldown));
			this.AttackRange(this.AttackRange() + snapshot.RangeBonus);
			// Scale is reduced by the stored offset but never below 0.2.
			this.Scale = Math.Max(0.2f, this.Scale - snapshot.Offset);
			// Health and MaxHealth change only for a positive gain; MaxHealth then matches Health,
			// so the building is left at full health.
			if (snapshot.Duration > 0L)
			{
				this.Health(EnemySpawner.SaturatingAdd(this.Health(), snapshot.Duration));
				this.MaxHealth(this.Health());
			}
		}

		/// <summary>
		/// Level2 counts as at least 1, giving 3 targets at level 1 or below and one more per
		/// level. The cap of 8 is reached at Level2 6.
		/// </summary>
		internal int MaxTargets()
		{
			return Math.Min(8, 2 + Math.Max(1, this.Level2));
		}

		/// <summary>
		/// The result is 0.05 per Level2, with a minimum of 0.05; for example, Level2 4 gives 0.2.
		/// FireVolley uses it as the slow strength.
		/// </summary>
		internal float DamageScale()
		{
			return 0.05f * (float)Math.Max(1, this.Level2);
		}

		/// <summary>
		/// Targets are enemies that are alive, not allied by lane, within range of the tile center,
		/// and standing on a TileKind.B cell. They are sorted by the comparer and shot from origin,
		/// which can differ from the comparer's center. Grid and its Cells must be set, because
		/// they are read without a null check.
		/// </summary>
		private void FireVolley(Enemy target, List<Enemy> enemies, Vector2 origin)
		{
			DistanceComparer comparer = new DistanceComparer();
			TileMap currentMapData = GameSession.GetInstance().Grid;
			float tilePixelSize = (float)currentMapData.GetTileSize();
			comparer.Origin = this.Position + new Vector2(tilePixelSize / 2f, tilePixelSize / 2f);
			// The EffectiveRange value serves as the radius here. It is squared so it can be
			// compared with DistanceSquared without a square root.
			float rangeSquared = this.EffectiveRange() * this.EffectiveRange();
			int width = currentMapData.Cells.GetLength(0);
			int height = currentMapData.Cells.GetLength(1);
			// Candidates is static and shared by every building, so it is cleared before use and
			// again after the shots.
			Building.Candidates.Clear();
			foreach (Enemy enemy in enemies)
			{
				if (enemy.IsAlive() && !AutoBuilder.AreAllies(enemy.Lane, this.Group) && Vector2.DistanceSquared(comparer.Origin, enemy.Position) <= rangeSquared)
				{
					// The cell index is the pixel position divided by tile size and truncated.
					// Example: tile 300 and enemy at (650, 120) give cell (2, 0).
					int cellX = (int)(enemy.Position.X / tilePixelSize);
					int cellY = (int)(enemy.Position.Y / tilePixelSize);
					if (cellX >= 0 && cellY >= 0 && cellX < width && cellY < height && currentMapData.Cells[cellX, cellY] == TileKind.B)
					{
						Building.Candidates.Add(enemy);
					}
				}
			}
			// When nothing qualifies, the passed target is used without any range, alive or cell
			// check, so a volley always fires at least one shot.
			if (Building.Candidates.Count == 0)
			{
				Building.Candidates.Add(target);
			}
			Building.Candidates.Sort(new Comparison<Enemy>(comparer.Compare));
			int shotCount = Math.Min(this.MaxTargets(), Building.Candidates.Count);
			// Each uncharged volley adds 0.125 up to 1. A volley that begins at 1 or more is
			// charged and resets progress to 0. Starting from 0, eight volleys reach 1 and the
			// ninth is charged.
			bool charged = this.ChargeProgress >= 1f;
			this.ChargeProgress = (charged ? 0f : Math.Min(1f, this.ChargeProgress + 0.125f));
			for (int i = 0; i < shotCount; i++)
			{
				Enemy candidate = Building.Candidates[i];
				Vector2 direction = candidate.Position - origin;
				// Normalizing a zero vector would produce NaN components, so a target exactly at
				// the origin gets a fixed rightward direction instead.
				if (direction == Vector2.Zero)
				{
					direction = new Vector2(1f, 0f);
				}
				direction.Normalize();
				bool isCrit;
				// Damage and the crit flag are computed separately for each candidate, so shots in
				// one volley can differ.
				long damage = this.ComputeDamageFull(this.Damage(), out isCrit, candidate);
				Projectile item = new Projectile(origin, direction, 800f, this.GetScaledRange(), damage, this.projectileTexture, this);
				item.A(false);
				item.d(true);
				item.E(true);
				item.A(this.PrimaryElement());
				item.D(isCrit);
				item.IsLightning = true;
				item.UseCustomColor = true;
				item.BeamColor = Building.GlowColor;
				// Only charged volleys slow; the strength is DamageScale() and the duration value
				// is 4.
				item.ApplySlow = charged;
				item.SlowFactor = this.DamageScale();
				item.SlowDuration = 4f;
				this.Projectiles.Add(item);
				// When an ActiveDialog exists, every shot is also sent through it with this
				// building's CurrentIndex.
				GameSession.GetInstance().ActiveDialog?.SendWaveSpawn(this.CurrentIndex, origin, direction, damage, true, false, 0f, (int)this.PrimaryElement(), 0, isCrit);
			}
			Building.Candidates.Clear();
			// A charged volley gets a larger burst (26 particles at 1.4 instead of 12 at 0.8), the
			// extra charge-static effect and a louder sound (1.0 instead of 0.7).
			GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(origin, charged ? 26 : 12, Building.GlowColor, charged ? 1.4f : 0.8f);
			if (charged)
			{
				GameSession.GetInstance().GetParticleSystem().SpawnTowerChargeStatic(origin, 1f);
			}
			AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect12(), charged ? 1f : 0.7f, new Vector2?(origin), new Vector2?(GameSession.GetInstance().Camera2.GetCenter()), 5000f);
		}

		/// <summary>
		/// Lightning setup: range 1200, 50 health, regen 105, Scale 0.8, Speed 0.25, blocking,
		/// Level 5000.
		/// </summary>
		private void ConfigureLightningSpell()
		{
			this.AttackRange(1200f);
			this.MaxHealth(50L);
			this.Health(50L);
			this.Experience(0L);
			this.Regen(105L);
			this.Scale = 0.8f;
			this.Speed(0.25f);
			this.IsSelected(false);
			this.IsHiddenState(true);
			this.projectileTexture = GameSession.GetInstance().textures.GetTexture282();
			this.PrimaryElement(EvvaBex.ElementType.Lightning);
			this.HasSpecialAttack = true;
			this.IsBlocking = true;
			this.Level(5000);
		}

		/// <summary>
		/// Ice setup differs from Lightning in health 60, regen 109, Scale 1.2, non-blocking, and
		/// it does not set Speed, so the previous Speed is kept.
		/// </summary>
		private void ConfigureIceSpell()
		{
			this.AttackRange(1200f);
			this.MaxHealth(60L);
			this.Health(60L);
			this.Experience(0L);
			this.Regen(109L);
			this.Scale = 1.2f;
			this.IsHiddenState(true);
			this.projectileTexture = GameSession.GetInstance().textures.GetTexture282();
			this.IsSelected(false);
			this.PrimaryElement(EvvaBex.ElementType.Ice);
			this.Level(5000);
			this.HasSpecialAttack = true;
			this.IsBlocking = false;
		}

		/// <summary>
		/// Holy setup has a much lower regen of 12 and Level 500, the lowest level among the spell
		/// kinds.
		/// </summary>
		private void ConfigureHolySpell()
		{
			this.AttackRange(1200f);
			this.MaxHealth(90L);
			this.Health(90L);
			this.Experience(0L);
			this.Regen(12L);
			this.Scale = 0.9f;
			this.IsHiddenState(true);
			this.projectileTexture = GameSession.GetInstance().textures.GetTexture282();
			this.IsSelected(false);
			this.PrimaryElement(EvvaBex.ElementType.Holy);
			this.Level(500);
			this.HasSpecialAttack = true;
			this.IsBlocking = true;
		}

		/// <summary>
		/// Archer setup: range 1000, 120 health, no element, visible, non-blocking.
		/// </summary>
		private void ConfigureArcher()
		{
			this.AttackRange(1000f);
			this.MaxHealth(120L);
			this.Health(120L);
			this.Experience(0L);
			this.Regen(0L);
			this.Scale = 1f;
			this.IsHiddenState(false);
			this.IsSelected(false);
			this.PrimaryElement(EvvaBex.ElementType.None);
			this.Level(1000);
			this.HasSpecialAttack = true;
			this.IsBlocking = false;
		}

		/// <summary>
		/// Sentry setup: short range 300, 500 health, Level 0, and no special attack.
		/// </summary>
		private void ConfigureSentry()
		{
			this.AttackRange(300f);
			this.MaxHealth(500L);
			this.Health(500L);
			this.Experience(0L);
			this.Regen(0L);
			this.Scale = 1f;
			this.IsHiddenState(false);
			this.IsSelected(false);
			this.PrimaryElement(EvvaBex.ElementType.None);
			this.Level(0);
			this.HasSpecialAttack = false;
			this.IsBlocking = false;
		}

		/// <summary>
		/// Nature setup leaves Scale, IsSelected, projectileTexture and IsBlocking as they were
		/// before the call.
		/// </summary>
		private void ConfigureNatureSpell()
		{
			this.PrimaryElement(EvvaBex.ElementType.Nature);
			this.AttackRange(900f);
			this.IsHiddenState(false);
			this.MaxHealth(100L);
			this.Health(100L);
			this.Experience(0L);
			this.Regen(5L);
			this.Level(0);
			this.HasSpecialAttack = true;
		}

		/// <summary>
		/// Beacon setup has no range but 1350 health and 8 experience; it leaves element, Scale and
		/// blocking unchanged.
		/// </summary>
		private void ConfigureBeacon()
		{
			this.AttackRange(0f);
			this.IsHiddenState(false);
			this.MaxHealth(1350L);
			this.Health(1350L);
			this.Experience(8L);
			this.Regen(0L);
			this.Level(150);
			this.HasSpecialAttack = true;
		}

		/// <summary>
		/// Spirit setup has the largest health among the Configure methods, 3000, with range 600.
		/// </summary>
		private void ConfigureSpiritSpell()
		{
			this.AttackRange(600f);
			this.IsHiddenState(false);
			this.MaxHealth(3000L);
			this.Health(3000L);
			this.Experience(8L);
			this.Regen(0L);
			this.PrimaryElement(EvvaBex.ElementType.Spirit);
			this.Level(600);
			this.HasSpecialAttack = true;
		}

		/// <summary>
		/// Earth setup does not set IsBlocking, so that flag keeps its earlier value.
		/// </summary>
		private void ConfigureEarthSpell()
		{
			this.AttackRange(600f);
			this.MaxHealth(1500L);
			this.Health(1500L);
			this.Experience(18L);
			this.Regen(5L);
			this.Scale = 1.2f;
			this.IsHiddenState(true);
			this.projectileTexture = GameSession.GetInstance().textures.GetSprite20();
			this.IsSelected(false);
			this.PrimaryElement(EvvaBex.ElementType.Earth);
			this.Level(800);
			this.HasSpecialAttack = true;
		}

		/// <summary>
		/// Barricade setup has the longest range, 1800, but sets no element, Scale or texture.
		/// </summary>
		private void ConfigureBarricade()
		{
			this.AttackRange(1800f);
			this.MaxHealth(80L);
			this.Health(80L);
			this.Experience(0L);
			this.Regen(0L);
			this.Level(5000);
			this.IsHiddenState(false);
			this.HasSpecialAttack = true;
		}

		/// <summary>
		/// The only public Configure method; it sets health 300, experience 4 and Level 2000.
		/// </summary>
		public void ConfigureCannon()
		{
			this.AttackRange(0f);
			this.IsHiddenState(false);
			this.MaxHealth(300L);
			this.Health(300L);
			this.Experience(4L);
			this.Regen(0L);
			this.Level(2000);
			this.HasSpecialAttack = true;
		}

		/// <summary>
		/// Mortar setup: no range, 250 health, experience 1, Level 800.
		/// </summary>
		private void ConfigureMortar()
		{
			this.AttackRange(0f);
			this.IsHiddenState(false);
			this.MaxHealth(250L);
			this.Health(250L);
			this.Experience(1L);
			this.Regen(0L);
			this.Level(800);
			this.HasSpecialAttack = true;
		}

		/// <summary>
		/// ChargeBonus is read from Level2 at call time, so Level2 must already be set. Example:
		/// Level2 20 gives 10 + 2 = 12.
		/// </summary>
		private void ConfigureSniper()
		{
			this.AttackRange(1000f);
			this.MaxHealth(60L);
			this.Health(60L);
			this.Experience(0L);
			this.Regen(118L);
			this.Scale = 1.5f;
			this.IsHiddenState(true);
			this.projectileTexture = GameSession.GetInstance().textures.GetSprite20();
			this.IsSelected(true);
			this.PrimaryElement(EvvaBex.ElementType.None);
			this.HasSpecialAttack = true;
			this.Level(5000);
			this.IsBlocking = false;
			this.ChargeBonus = 10f + (float)this.Level2 * 0.1f;
		}

		/// <summary>
		/// Energy setup: range 1200, regen 6, selected and blocking.
		/// </summary>
		private void ConfigureEnergySpell()
		{
			this.AttackRange(1200f);
			this.MaxHealth(50L);
			this.Health(50L);
			this.Experience(0L);
			this.Regen(6L);
			this.Scale = 1f;
			this.IsHiddenState(true);
			this.projectileTexture = GameSession.GetInstance().textures.GetTexture282();
			this.IsSelected(true);
			this.PrimaryElement(EvvaBex.ElementType.Energy);
			this.Level(500);
			this.IsBlocking = true;
			this.HasSpecialAttack = true;
		}

		/// <summary>
		/// Poison setup pairs the widest spell range, 1300, with the small Scale 0.55 and Speed 0.
		/// </summary>
		private void ConfigurePoisonSpell()
		{
			this.AttackRange(1300f);
			this.MaxHealth(50L);
			this.Health(50L);
			this.Experience(0L);
			this.Regen(110L);
			this.Scale = 0.55f;
			this.IsHiddenState(true);
			this.projectileTexture = GameSession.GetInstance().textures.GetTexture01();
			this.IsSelected(true);
			this.PrimaryElement(EvvaBex.ElementType.Poison);
			this.Speed(0f);
			this.HasSpecialAttack = true;
			this.IsBlocking = false;
			this.Level(5000);
		}

		/// <summary>
		/// The only setup that calls DetectRange, setting it to 400; it also uses Scale 3.
		/// </summary>
		private void ConfigureChargedEnergy()
		{
			this.AttackRange(1100f);
			this.MaxHealth(50L);
			this.Health(50L);
			this.Experience(0L);
			this.Regen(120L);
			this.Scale = 3f;
			this.IsHiddenState(true);
			this.projectileTexture = GameSession.GetInstance().textures.GetTexture01();
			this.IsSelected(true);
			this.DetectRange(400f);
			this.PrimaryElement(EvvaBex.ElementType.Energy);
			this.Speed(0f);
			this.HasSpecialAttack = true;
			this.IsBlocking = true;
			this.Level(5000);
		}

		/// <summary>
		/// Chain lightning setup keeps Lightning's element but uses regen 5, Scale 0.7 and Speed
		/// 0.4.
		/// </summary>
		private void ConfigureChainLightning()
		{
			this.AttackRange(1200f);
			this.MaxHealth(50L);
			this.Health(50L);
			this.Experience(0L);
			this.Regen(5L);
			this.Scale = 0.7f;
			this.Speed(0.4f);
			this.IsSelected(false);
			this.IsHiddenState(true);
			this.projectileTexture = GameSession.GetInstance().textures.GetTexture282();
			this.PrimaryElement(EvvaBex.ElementType.Lightning);
			this.HasSpecialAttack = true;
			this.IsBlocking = true;
			this.Level(500);
		}

		/// <summary>
		/// Fire setup: regen 8, Scale 0.9, Speed 0, non-blocking.
		/// </summary>
		private void ConfigureFireSpell()
		{
			this.AttackRange(1200f);
			this.MaxHealth(50L);
			this.Health(50L);
			this.Experience(0L);
			this.Regen(8L);
			this.Scale = 0.9f;
			this.IsHiddenState(true);
			this.projectileTexture = GameSession.GetInstance().textures.GetSprite20();
			this.IsSelected(true);
			this.PrimaryElement(EvvaBex.ElementType.Fire);
			this.Speed(0f);
			this.HasSpecialAttack = true;
			this.IsBlocking = false;
			this.Level(500);
		}

		/// <summary>
		/// Frost setup uses the Ice element with Energy-like numbers: regen 6 and Scale 1.
		/// </summary>
		private void ConfigureFrostSpell()
		{
			this.AttackRange(1200f);
			this.MaxHealth(50L);
			this.Health(50L);
			this.Experience(0L);
			this.Regen(6L);
			this.Scale = 1f;
			this.IsHiddenState(true);
			this.projectileTexture = GameSession.GetInstance().textures.GetTexture282();
			this.IsSelected(true);
			this.PrimaryElement(EvvaBex.ElementType.Ice);
			this.Speed(0f);
			this.HasSpecialAttack = true;
			this.IsBlocking = false;
			this.Level(500);
		}

		/// <summary>
		/// Earth shard setup: regen 9, Scale 0.9, Earth element, non-blocking.
		/// </summary>
		private void ConfigureEarthShard()
		{
			this.AttackRange(1200f);
			this.MaxHealth(50L);
			this.Health(50L);
			this.Experience(0L);
			this.Regen(9L);
			this.Scale = 0.9f;
			this.IsHiddenState(true);
			this.projectileTexture = GameSession.GetInstance().textures.GetSprite20();
			this.IsSelected(true);
			this.PrimaryElement(EvvaBex.ElementType.Earth);
			this.Speed(0f);
			this.HasSpecialAttack = true;
			this.IsBlocking = false;
			this.Level(500);
		}

		/// <summary>
		/// Poison cloud setup: range 1100, regen 8, Scale 2.
		/// </summary>
		private void ConfigurePoisonCloud()
		{
			this.AttackRange(1100f);
			this.MaxHealth(50L);
			this.Health(50L);
			this.Experience(0L);
			this.Regen(8L);
			this.Scale = 2f;
			this.IsHiddenState(true);
			this.projectileTexture = GameSession.GetInstance().textures.GetTexture282();
			this.IsSelected(true);
			this.PrimaryElement(EvvaBex.ElementType.Poison);
			this.Speed(0f);
			this.HasSpecialAttack = true;
			this.IsBlocking = false;
			this.Level(500);
		}

		/// <summary>
		/// GoldPerTick becomes 100 only when a dialog is active and the session is not ready;
		/// otherwise it keeps its existing value.
		/// </summary>
		private void ConfigureWatchtower()
		{
			this.AttackRange(0f);
			this.IsHiddenState(false);
			this.MaxHealth(40L);
			this.Health(40L);
			this.Experience(0L);
			this.Regen(0L);
			this.Level(0);
			this.HasSpecialAttack = true;
			if (GameSession.GetInstance().ActiveDialog != null && !GameSession.GetInstance().GetIsReady())
			{
				this.GoldPerTick = 100;
			}
		}

		/// <summary>
		/// Energy pulse setup leaves Scale and projectileTexture unchanged.
		/// </summary>
		private void ConfigureEnergyPulse()
		{
			this.AttackRange(1100f);
			this.MaxHealth(100L);
			this.Health(100L);
			this.Experience(0L);
			this.Regen(115L);
			this.Level(5000);
			this.IsHiddenState(true);
			this.HasSpecialAttack = true;
			this.IsBlocking = true;
			this.PrimaryElement(EvvaBex.ElementType.Energy);
		}

		/// <summary>
		/// Radiation setup has the highest regen here, 175, and the largest Scale, 10.
		/// </summary>
		private void ConfigureRadiation()
		{
			this.AttackRange(1100f);
			this.MaxHealth(80L);
			this.Health(80L);
			this.Experience(1L);
			this.Regen(175L);
			this.Scale = 10f;
			this.IsHiddenState(true);
			this.projectileTexture = GameSession.GetInstance().textures.GetSprite20();
			this.IsSelected(true);
			this.PrimaryElement(EvvaBex.ElementType.Radiation);
			this.HasSpecialAttack = true;
			this.IsBlocking = false;
			this.Level(5000);
		}

		/// <summary>
		/// Fire blast setup, like Energy pulse, leaves Scale and projectileTexture unchanged.
		/// </summary>
		private void ConfigureFireBlast()
		{
			this.AttackRange(1100f);
			this.MaxHealth(100L);
			this.Health(100L);
			this.Experience(0L);
			this.Regen(118L);
			this.Level(5000);
			this.IsHiddenState(true);
			this.PrimaryElement(EvvaBex.ElementType.Fire);
			this.IsBlocking = true;
			this.HasSpecialAttack = true;
		}

		/// <summary>
		/// Level comes from the session's SpawnInterval at call time. HealAmount starts at 500, and
		/// UpgradeYield then raises it.
		/// </summary>
		private void ConfigureNatureGrowth()
		{
			this.PrimaryElement(EvvaBex.ElementType.Nature);
			this.AttackRange(1100f);
			this.IsHiddenState(false);
			this.MaxHealth(100L);
			this.Health(100L);
			this.Experience(0L);
			this.Regen(0L);
			this.Level(GameSession.GetInstance().SpawnInterval);
			this.HasSpecialAttack = true;
			this.HealAmount = 500f;
		}

		/// <summary>
		/// Sets IsDisabled, which makes UpgradeRange refuse this building; Alpha2 is set to 128.
		/// </summary>
		private void ConfigureIceShard()
		{
			this.AttackRange(300f);
			this.MaxHealth(1000L);
			this.Health(1000L);
			this.Experience(0L);
			this.Regen(3L);
			this.Scale = 1f;
			this.IsHiddenState(false);
			this.projectileTexture = GameSession.GetInstance().textures.GetTexture282();
			this.IsSelected(true);
			this.PrimaryElement(EvvaBex.ElementType.Ice);
			this.Speed(0f);
			this.HasSpecialAttack = true;
			this.Level(800);
			this.Alpha2 = 128;
			this.IsDisabled = true;
		}

		/// <summary>
		/// Same as ConfigureIceShard except for the Fire element.
		/// </summary>
		private void ConfigureFireShard()
		{
			this.AttackRange(300f);
			this.MaxHealth(1000L);
			this.Health(1000L);
			this.Experience(0L);
			this.Regen(3L);
			this.Scale = 1f;
			this.IsHiddenState(false);
			this.projectileTexture = GameSession.GetInstance().textures.GetTexture282();
			this.IsSelected(true);
			this.PrimaryElement(EvvaBex.ElementType.Fire);
			this.Speed(0f);
			this.HasSpecialAttack = true;
			this.Level(800);
			this.Alpha2 = 128;
			this.IsDisabled = true;
		}

		/// <summary>
		/// Costs 2000 unless free. It adds 25 × Level2 to both health and max health; for example,
		/// Level2 3 adds 75. Free skips both the charge and the messages, while silent hides only
		/// the success messages. The shortage message still shows when silent.
		/// </summary>
		public void UpgradeFirepower(bool free = false, bool silent = false)
		{
			if (GameSession.GetInstance().LocalPlayer.Gold >= 2000 || free)
			{
				int bonus = 25 * this.Level2;
				if (!free)
				{
					GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 2000;
					if (!silent)
					{
						// Each message is appended together with a 0 entry in MessageTimes,
						// keeping the two lists the same length.
						GameSession.GetInstance().Messages.Add(StringTable.ahT() + bonus);
						GameSession.GetInstance().MessageTimes.Add(0f);
						MouseState mouseState = ScaledMouse.GetScaledState();
						Vector2 origin = new Vector2((float)mouseState.X, (float)mouseState.Y);
						FloatingTextManager.Show(StringTable.aht(), StringTable.ahU(), origin, Color.LimeGreen, false, false, null, false, true, 1f, false, 0f);
					}
				}
				this.DetachChildren();
				this.Health(this.Health() + bonus);
				this.MaxHealth(this.MaxHealth() + bonus);
				if (this.Kind == StringTable.EL())
				{
					this.SpreadStatus(StringTable.Fh());
				}
				if (!free && GameSession.GetInstance().ActiveDialog != null)
				{
					// The key is the first BuildingsByCell entry that the predicate accepts. If
					// none matches, FirstOrDefault returns a default pair and the key is Point (0,
					// 0).
					Point key = GameSession.GetInstance().BuildingsByCell.FirstOrDefault(new Func<KeyValuePair<Point, Building>, bool>(this.IsOwnEntry)).Key;
					GameSession.GetInstance().ActiveDialog.SendObjectTag(key, StringTable.EN(), this.CurrentIndex);
					return;
				}
			}
			else
			{
				GameSession.GetInstance().Messages.Add(StringTable.ahu());
				GameSession.GetInstance().MessageTimes.Add(0f);
			}
		}

		/// <summary>
		/// Costs 2000 unless free and has no silent option. HealAmount grows by 100 × Level2.
		/// </summary>
		public void UpgradeYield(bool free = false)
		{
			if (GameSession.GetInstance().LocalPlayer.Gold >= 2000 || free)
			{
				if (!free)
				{
					GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 2000;
					// The message shows HealAmount before the increase below.
					GameSession.GetInstance().Messages.Add(StringTable.ahV() + this.HealAmount.ToString());
					GameSession.GetInstance().MessageTimes.Add(0f);
					MouseState mouseState = ScaledMouse.GetScaledState();
					Vector2 origin = new Vector2((float)mouseState.X, (float)mouseState.Y);
					FloatingTextManager.Show(StringTable.ahv(), StringTable.ahW(), origin, Color.LimeGreen, false, false, null, false, true, 1f, false, 0f);
				}
				this.HealAmount += (float)(100 * this.Level2);
				if (!free && GameSession.GetInstance().ActiveDialog != null)
				{
					Point key = GameSession.GetInstance().BuildingsByCell.FirstOrDefault(new Func<KeyValuePair<Point, Building>, bool>(this.IsOwnedBy)).Key;
					GameSession.GetInstance().ActiveDialog.SendObjectTag(key, StringTable.EO(), this.CurrentIndex);
					return;
				}
			}
			else
			{
				GameSession.GetInstance().Messages.Add(StringTable.ahw());
				GameSession.GetInstance().MessageTimes.Add(0f);
			}
		}

		/// <summary>
		/// Costs 2000 unless free. The item level is Level2 × 2, or Level2 × 10 when a dialog is
		/// active, and in that case the first item is discarded. No object tag is sent.
		/// </summary>
		public void LaunchMissile(bool free = false)
		{
			if (GameSession.GetInstance().LocalPlayer.Gold >= 2000 || free)
			{
				if (!free)
				{
					GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 2000;
					GameSession.GetInstance().Messages.Add(StringTable.ahX());
					GameSession.GetInstance().MessageTimes.Add(0f);
				}
				IItem element = ItemFactory.CreateItemForLevel(this.Level2 * 2);
				if (GameSession.GetInstance().ActiveDialog != null)
				{
					element = ItemFactory.CreateItemForLevel(this.Level2 * 10);
				}
				// element.Quantity is used as an index into the texture list, so it must lie
				// within that list's range.
				Texture2D tex = GameSession.GetInstance().textures.GetTextureList()[element.Quantity];
				LootBeacon item = new LootBeacon(element, this.Position, tex);
				GameSession.GetInstance().Rewards.Add(item);
				return;
			}
			GameSession.GetInstance().Messages.Add(StringTable.ahx());
			GameSession.GetInstance().MessageTimes.Add(0f);
		}

		/// <summary>
		/// Two kinds are refused outright, with a message only when the call is neither free nor
		/// silent. The cost rises by 200 per DamageLevel: level 3 costs 2600.
		/// </summary>
		public void UpgradeDamage(bool free = false, bool silent = false)
		{
			if (this.Kind == StringTable.Ek() || this.Kind == StringTable.EL())
			{
				if (!free && !silent)
				{
					GameSession.GetInstance().Messages.Add(StringTable.ahY());
					GameSession.GetInstance().MessageTimes.Add(0f);
				}
				return;
			}
			int cost = 2000 + this.DamageLevel * 200;
			if (GameSession.GetInstance().LocalPlayer.Gold >= cost || free)
			{
				// One kind takes its bonus from the stage (at least 1); all others use Level2. The
				// bonus is added to Regen.
				int bonus = (this.Kind == StringTable.fb()) ? Math.Max(1, GameSession.GetInstance().stage) : this.Level2;
				if (!free)
				{
					GameSession.GetInstance().LocalPlayer.Gold -= cost;
					if (!silent)
					{
						GameSession.GetInstance().Messages.Add(string.Concat(new object[]
						{
							StringTable.ahy(),
							bonus,
							StringTable.ahZ(),
							cost,
							StringTable.ahz()
						}));
						GameSession.GetInstance().MessageTimes.Add(0f);
						MouseState mouseState = ScaledMouse.GetScaledState();
						Vector2 origin = new Vector2((float)mouseState.X, (float)mouseState.Y);
						FloatingTextManager.Show(StringTable.aIA(), StringTable.aIa(), origin, Color.LimeGreen, false, false, null, false, true, 1f, false, 0f);
					}
				}
				this.Regen(this.Regen() + bonus);
				// Incrementing DamageLevel raises the next upgrade's cost by 200.
				this.DamageLevel++;
				this.DetachChildren();
				if (this.Kind == StringTable.EL())
				{
					this.SpreadStatus(StringTable.Em());
				}
				if (!free && GameSession.GetInstance().ActiveDialog != null)
				{
					Point key = GameSession.GetInstance().BuildingsByCell.FirstOrDefault(new Func<KeyValuePair<Point, Building>, bool>(this.IsSameElement)).Key;
					GameSession.GetInstance().ActiveDialog.SendObjectTag(key, StringTable.Em(), this.CurrentIndex);
					return;
				}
			}
			else
			{
				GameSession.GetInstance().Messages.Add(string.Concat(new object[]
				{
					StringTable.aIB(),
					cost,
					StringTable.Bm()
				}));
				GameSession.GetInstance().MessageTimes.Add(0f);
				return;
			}
		}

		/// <summary>
		/// Costs 750 unless free and adds 0.01 to Speed each time, with no cap.
		/// </summary>
		public void UpgradeSpeed(bool free = false, bool silent = false)
		{
			if (GameSession.GetInstance().LocalPlayer.Gold >= 750 || free)
			{
				if (!free)
				{
					GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 750;
					if (!silent)
					{
						GameSession.GetInstance().Messages.Add(StringTable.aIb());
						GameSession.GetInstance().MessageTimes.Add(0f);
						MouseState mouseState = ScaledMouse.GetScaledState();
						Vector2 origin = new Vector2((float)mouseState.X, (float)mouseState.Y);
						FloatingTextManager.Show(StringTable.aIC(), StringTable.aIc(), origin, Color.OrangeRed, false, false, null, false, true, 1f, false, 0f);
					}
				}
				this.DetachChildren();
				this.Speed(this.Speed() + 0.01f);
				if (!free && GameSession.GetInstance().ActiveDialog != null)
				{
					Point key = GameSession.GetInstance().BuildingsByCell.FirstOrDefault(new Func<KeyValuePair<Point, Building>, bool>(this.MatchesSelf)).Key;
					GameSession.GetInstance().ActiveDialog.SendObjectTag(key, StringTable.aFC(), this.CurrentIndex);
					return;
				}
			}
			else
			{
				GameSession.GetInstance().Messages.Add(StringTable.aID());
				GameSession.GetInstance().MessageTimes.Add(0f);
			}
		}

		/// <summary>
		/// The guards run in this order: heavy shield, ten upgrades already bought, IsDisabled,
		/// then gold. The shield message is skipped when the call is free or silent, and the next
		/// two are skipped only when silent.
		/// </summary>
		public void UpgradeRange(bool free = false, bool silent = false)
		{
			if (GameSession.GetInstance().HasHeavyShield())
			{
				if (!free && !silent)
				{
					GameSession.GetInstance().Messages.Add(StringTable.aId());
					GameSession.GetInstance().MessageTimes.Add(0f);
				}
				return;
			}
			if (this.EnhanceCount >= 10)
			{
				if (!silent)
				{
					GameSession.GetInstance().Messages.Add(StringTable.aIE());
					GameSession.GetInstance().MessageTimes.Add(0f);
				}
				return;
			}
			if (this.IsDisabled)
			{
				if (!silent)
				{
					GameSession.GetInstance().Messages.Add(StringTable.aIe());
					GameSession.GetInstance().MessageTimes.Add(0f);
				}
				return;
			}
			if (GameSession.GetInstance().LocalPlayer.Gold >= 500 || free)
			{
				if (!free)
				{
					GameSession.GetInstance().LocalPlayer.Gold = GameSession.GetInstance().LocalPlayer.Gold - 500;
					if (!silent)
					{
						GameSession.GetInstance().Messages.Add(StringTable.aIF());
						GameSession.GetInstance().MessageTimes.Add(0f);
						MouseState mouseState = ScaledMouse.GetScaledState();
						Vector2 origin = new Vector2((float)mouseState.X, (float)mouseState.Y);
						FloatingTextManager.Show(StringTable.aIf(), StringTable.aIG(), origin, Color.Orange, false, false, null, false, true, 1f, false, 0f);
					}
				}
				this.DetachChildren();
				// Each purchase adds 150 range, and EnhanceCount stops further purchases at 10, so
				// this upgrade adds at most 1500 range.
				this.EnhanceCount++;
				this.AttackRange(this.AttackRange() + 150f);
				if (!free && GameSession.GetInstance().ActiveDialog != null)
				{
					Point key = GameSession.GetInstance().BuildingsByCell.FirstOrDefault(new Func<KeyValuePair<Point, Building>, bool>(this.HasSelfValue)).Key;
					GameSession.GetInstance().ActiveDialog.SendObjectTag(key, StringTable.aIg(), this.CurrentIndex);
					return;
				}
			}
			else
			{
				GameSession.GetInstance().Messages.Add(StringTable.aIH());
				GameSession.GetInstance().MessageTimes.Add(0f);
			}
		}
	}
}
