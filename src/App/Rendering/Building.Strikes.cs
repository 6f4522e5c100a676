/*
 * Runs a placed building's per-frame combat behaviour. This covers ambient particles by kind, area
 * hits and nova strikes on enemies standing on B tiles, ticking of item effects and tethers, and a
 * dispatch on the resolved display name that builds projectiles and reports each one to the active
 * dialog. Area strikes gather victims through CollectTargets into a shared list. A busy flag makes
 * any nested call use a fresh list instead. Damage in this file goes through ComputeDamageFull,
 * which adds criticals and item-trait effects, and can return 0 when the session's chill proc
 * fires for this building's group. Clone builds a moving copy with reduced health, regen and
 * experience.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using App.Strings;
using Core;
using EvvaBex;
using Effects;
using Effects2;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using ItemDefinition = Items.ItemDefinition;

namespace App.Rendering
{
	public partial class Building
	{
		/// <summary>
		/// Emits one upward particle each time the timer reaches 0.95 s of accumulated game time.
		/// The colour is chosen by Kind, and any kind not listed falls back to LightGray.
		/// </summary>
		internal void PulseKindParticles(GameTime gameTime)
		{
			// Buildings of either of these two kinds never pulse.
			if (!(this.Kind != StringTable.HV()) || !(this.Kind != StringTable.Hu()))
			{
				return;
			}
			TileMap grid = GameSession.GetInstance()?.Grid;
			// The tile check applies only when a grid with cells exists: the building's own tile
			// must be in bounds and of kind B. With no grid, the pulse goes ahead unchecked.
			if (((grid != null) ? grid.Cells : null) != null)
			{
				int tileX = this.TilePoint().X;
				int tileY = this.TilePoint().Y;
				if (tileX < 0 || tileY < 0 || tileX >= grid.Cells.GetLength(0) || tileY >= grid.Cells.GetLength(1) || grid.Cells[tileX, tileY] != TileKind.B)
				{
					return;
				}
			}
			this.statusTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
			// The timer resets to 0 instead of subtracting 0.95, so any overshoot is dropped. For
			// example, 0.98 s accumulated pulses once and the next pulse needs a full 0.95 s more.
			if (!(this.statusTimer < 0.95f))
			{
				this.statusTimer = 0f;
				Vector2 center = this.GetCenter();
				Color c = Color.White;
				string kind = this.Kind;
				// The first match wins, and several kinds share a colour (Gold, OrangeRed, Pink
				// each appear more than once).
				if (kind == StringTable.ja())
				{
					c = Color.Yellow;
				}
				else if (kind == StringTable.jj())
				{
					c = Color.Cyan;
				}
				else if (kind == StringTable.je())
				{
					c = Color.Aqua;
				}
				else if (kind == StringTable.jk())
				{
					c = Color.LimeGreen;
				}
				else if (kind == StringTable.jF())
				{
					c = Color.LightBlue;
				}
				else if (kind == StringTable.jD())
				{
					c = Color.OrangeRed;
				}
				else if (kind == StringTable.jJ())
				{
					c = Color.Purple;
				}
				else if (kind == StringTable.jf())
				{
					c = Color.RosyBrown;
				}
				else if (kind == StringTable.ER())
				{
					c = Color.BlueViolet;
				}
				else if (kind == StringTable.ee())
				{
					c = Color.Gold;
				}
				else if (kind == StringTable.ahf())
				{
					c = Color.Goldenrod;
				}
				else if (kind == StringTable.fa())
				{
					c = Color.Gold;
				}
				else if (kind == StringTable.jB())
				{
					c = Color.Pink;
				}
				else if (kind == StringTable.jb())
				{
					c = Color.SandyBrown;
				}
				else if (kind == StringTable.jG())
				{
					c = Color.OrangeRed;
				}
				else if (kind == StringTable.JZ())
				{
					c = Color.MediumPurple;
				}
				else if (kind == StringTable.Ek())
				{
					c = Color.SaddleBrown;
				}
				else if (kind == StringTable.EL())
				{
					c = Color.DarkOliveGreen;
				}
				else if (kind == StringTable.El())
				{
					c = Color.IndianRed;
				}
				else if (kind == StringTable.jd())
				{
					c = Color.Gray;
				}
				else if (kind == StringTable.jE())
				{
					c = Color.MediumSlateBlue;
				}
				else if (kind == StringTable.hP())
				{
					c = Color.SkyBlue;
				}
				else if (kind == StringTable.jC())
				{
					c = Color.DeepSkyBlue;
				}
				else if (kind == StringTable.jK())
				{
					c = Color.White;
				}
				else if (kind == StringTable.jg())
				{
					c = Color.Crimson;
				}
				else if (kind == StringTable.jh())
				{
					c = Color.Orange;
				}
				else if (kind == StringTable.jI())
				{
					c = Color.Pink;
				}
				else if (kind == StringTable.jA())
				{
					c = Color.Gold;
				}
				else
				{
					c = Color.LightGray;
				}
				GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(center, 1, c, 1.6f, 1f);
			}
		}

		/// <summary>
		/// Refills target with enemies from source that IsHostileProjectile accepts, that lie
		/// within AttackRange of center (a distance exactly equal still counts), and whose tile is
		/// B. The tile comes from truncating division: with tileSize 64, a position of (130, 70)
		/// maps to (2, 1). Because the cast truncates toward zero, a position of (-10, 5) maps to
		/// tile 0 as well.
		/// </summary>
		private void CollectTargets(List<Enemy> source, Vector2 center, TileMap map, int tileSize, List<Enemy> target)
		{
			// Cleared first so the caller's list holds only this call's results, even when source
			// is null.
			target.Clear();
			if (source == null)
			{
				return;
			}
			// Grid bounds come from the cell array, so map.Cells must be non-null here.
			int length = map.Cells.GetLength(0);
			int length2 = map.Cells.GetLength(1);
			for (int i = 0; i < source.Count; i++)
			{
				Enemy enemy = source[i];
				if (this.IsHostileProjectile(enemy) && !(Vector2.Distance(center, enemy.Position) > this.AttackRange()))
				{
					Point point = new Point((int)(enemy.Position.X / tileSize), (int)(enemy.Position.Y / tileSize));
					if (point.X >= 0 && point.Y >= 0 && point.X < length && point.Y < length2 && map.Cells[point.X, point.Y] == TileKind.B)
					{
						target.Add(enemy);
					}
				}
			}
		}

		/// <summary>
		/// Hits every enemy collected around Position with a fresh damage roll for each. Part of
		/// the health actually removed can be passed to ApplyIncomingDamage, and Ice buildings also
		/// chill the target.
		/// </summary>
		internal void ApplyHitsToTargets(GameTime gameTime, List<Enemy> enemies)
		{
			TileMap grid = GameSession.GetInstance().Grid;
			int tileSize = grid.GetTileSize();
			List<Enemy> list;
			// The outer call borrows the shared Foes list and marks it busy. A nested call made
			// while it is busy (for example from TakeHit) gets its own list, so the outer list is
			// not cleared mid-loop.
			bool flag = !isCollecting;
			if (flag)
			{
				isCollecting = true;
				list = (Foes ?? (Foes = new List<Enemy>()));
			}
			else
			{
				list = new List<Enemy>();
			}
			try
			{
				this.CollectTargets(enemies, this.Position, grid, tileSize, list);
				foreach (Enemy enemy in list)
				{
					// Damage dealt is measured from the health change, not from the computed
					// damage. It is clamped at 0 so a target whose health did not drop counts as
					// 0.
					long healthBefore = enemy.get_Health();
					long damage = this.ComputeDamageFull(this.Damage(), out var isCritical, enemy);
					enemy.TakeHit(damage, this.PrimaryElement(), this, false, null, 1f, isCritical, null, false);
					long num2 = System.Math.Max(0L, healthBefore - enemy.get_Health());
					// The fraction GetStatSpeed of dealt damage goes to ApplyIncomingDamage. For
					// example, 200 dealt at 0.1 gives 20, while 5 dealt at 0.1 truncates to 0 and
					// is skipped.
					if (this.GetStatSpeed() > 0f && num2 > 0)
					{
						long num3 = (long)(num2 * this.GetStatSpeed());
						if (num3 > 0)
						{
							this.ApplyIncomingDamage(num3);
						}
					}
					// The type is compared exactly, so only plain Enemy instances are chilled and
					// subclasses are not. The chill strength is 1 - Chance for 4 seconds.
					if (this.PrimaryElement() == ElementType.Ice && enemy.GetType() == typeof(Enemy))
					{
						enemy.ApplyChill(1f - Chance, 4f);
					}
				}
			}
			finally
			{
				// Only the call that took the shared list clears it and releases the flag.
				if (flag)
				{
					list.Clear();
					isCollecting = false;
				}
			}
		}

		internal void StrikeNova(GameTime gameTime, List<Enemy> enemies)
		{
			this.NovaStrike(enemies);
		}

		/// <summary>
		/// Runs the same hit-and-transfer loop as ApplyHitsToTargets, but centred at Position +
		/// (150, 150), without the Ice chill, and using the Allies list guarded by isChaining. The
		/// nova pulse and the sound follow even when nothing was hit.
		/// </summary>
		private void NovaStrike(List<Enemy> enemies)
		{
			TileMap grid = GameSession.GetInstance().Grid;
			int tileSize = grid.GetTileSize();
			SoundBank sounds = GameSession.GetInstance().EffectHost;
			GameCamera camera = GameSession.GetInstance().Camera2;
			Vector2 vector = this.Position + new Vector2(150f, 150f);
			// The visual pulse comes from the anchor point while moving, and otherwise from the
			// offset strike centre.
			Vector2 position = (IsMoving ? GetAnchorPoint() : vector);
			List<Enemy> list;
			bool flag = !isChaining;
			if (flag)
			{
				isChaining = true;
				list = (Allies ?? (Allies = new List<Enemy>()));
			}
			else
			{
				list = new List<Enemy>();
			}
			try
			{
				this.CollectTargets(enemies, vector, grid, tileSize, list);
				foreach (Enemy enemy in list)
				{
					long healthBefore = enemy.get_Health();
					long damage = this.ComputeDamageFull(this.Damage(), out var isCritical, enemy);
					enemy.TakeHit(damage, this.PrimaryElement(), this, false, null, 1f, isCritical, null, false);
					long num2 = System.Math.Max(0L, healthBefore - enemy.get_Health());
					if (this.GetStatSpeed() > 0f && num2 > 0)
					{
						long num3 = (long)(num2 * this.GetStatSpeed());
						if (num3 > 0)
						{
							this.ApplyIncomingDamage(num3);
						}
					}
				}
			}
			finally
			{
				if (flag)
				{
					list.Clear();
					isChaining = false;
				}
			}
			// The pulse radius is AttackRange, matching the distance CollectTargets used. The
			// sound plays at the strike centre relative to the camera position.
			GameSession.GetInstance().GetParticleSystem().SpawnNovaPulse(position, this.AttackRange(), Color.Orange, 72, 260f, 40, 1f);
			AudioManager.PlaySoundAt(sounds.Effect02(), 0.7f, vector, camera.Position, 5000f);
		}

		/// <summary>
		/// For each item with a model, counts CooldownTimer down by the frame time, floored at 0,
		/// then calls Activate on every frame. Items without a model are neither ticked nor
		/// activated.
		/// </summary>
		public void UpdateTethers(GameTime gameTime)
		{
			foreach (ItemDefinition item in this.Effects2)
			{
				if (item.HasModel && item.CooldownTimer > 0f)
				{
					item.CooldownTimer = item.CooldownTimer - (float)gameTime.ElapsedGameTime.TotalSeconds;
					if (item.CooldownTimer < 0f)
					{
						item.CooldownTimer = 0f;
					}
				}
				if (item.HasModel)
				{
					item.Activate(this);
				}
			}
		}

		private void FindLeechTarget(GameTime gameTime)
		{
			// Only the jB kind looks for a source.
			if (!(this.Kind != StringTable.jB()))
			{
				Building best = null;
				long num = 0L;
				// Picks the other living building within AttackRange that has the highest Damage.
				// A candidate must beat the best so far strictly, so ties keep the first one
				// found, and a Damage of 0 or less is never chosen.
				foreach (Building value in GameSession.GetInstance().BuildingsByCell.Values)
				{
					if (!((object)value == (object)this) && value.HasHealth() && !(Vector2.Distance(this.Position, value.Position) > this.AttackRange()))
					{
						long num2 = value.Damage();
						if (num2 > num)
						{
							num = num2;
							best = value;
						}
					}
				}
				if (best != null)
				{
					// Ammo becomes 1% of the source's Damage per Level2. For example, Damage 500
					// at Level2 3 gives 15. With no source found, Ammo and Label keep their old
					// values.
					this.Ammo = (int)(num * (0.01f * this.Level2));
					this.Label = best.Kind;
				}
			}
		}

		private void CheckParticleHook(GameTime gameTime)
		{
			_ = GameSession.GetInstance().ActiveDialog;
		}

		private void UpdateTether(GameTime gameTime)
		{
			// For the fa kind, a missing or dead Link is torn down. Peers are told first, if a
			// dialog is active, and then the board link is set to None.
			if (!(this.Kind != StringTable.fa()))
			{
				if (this.Link == null || !this.Link.HasHealth())
				{
					if (GameSession.GetInstance().ActiveDialog != null && this.Link != null)
					{
						// The cell keys are looked up by scanning BuildingsByCell. If no entry
						// matches, FirstOrDefault yields a default pair, so the key sent is Point
						// (0, 0).
						Point cache = GameSession.GetInstance().BuildingsByCell.FirstOrDefault(this.IsSelf).Key;
						Point cache2 = GameSession.GetInstance().BuildingsByCell.FirstOrDefault(this.IsLinkedEntry).Key;
						GameSession.GetInstance().ActiveDialog.SendTileLink(cache, cache2, LinkType.None);
					}
					GameSession.GetInstance().Board.ApplyLink(this, this.Link, LinkType.None);
					this.Link = null;
					// Both Link and ActiveArena are cleared so later frames see no tether.
					this.ActiveArena = LinkType.None;
				}
			}
			// Alternate-type buildings redraw their tether each time the shrink timer reaches
			// Multiplier. The timer then resets to 0, dropping any overshoot.
			if (this.IsAlternateType() && this.HasHealth())
			{
				this.shrink += (float)gameTime.ElapsedGameTime.TotalSeconds;
				if (!(this.shrink < this.Multiplier))
				{
					this.shrink = 0f;
					if (this.HasOwner() && this.Link.HasHealth())
					{
						// Both endpoints sit half a tile right and a third of a tile down from
						// each building's Position.
						Vector2 vector = this.Position + new Vector2(GameSession.GetInstance().Grid.GetTileSize() / 2f, GameSession.GetInstance().Grid.GetTileSize() / 3f);
						Vector2 vector2 = this.Link.Position + new Vector2(GameSession.GetInstance().Grid.GetTileSize() / 2f, GameSession.GetInstance().Grid.GetTileSize() / 3f);
						// The colour follows ActiveArena: Regen is pink, Health green, Speed
						// yellow, and anything else white.
						if (this.ActiveArena == LinkType.Regen)
						{
							GameSession.GetInstance().GetParticleSystem().SpawnTetherParticles(vector, vector2, Color.LightPink, 0.1f, 0.6f);
						}
						else if (this.ActiveArena == LinkType.Health)
						{
							GameSession.GetInstance().GetParticleSystem().SpawnTetherParticles(vector, vector2, Color.LightGreen, 0.1f, 0.6f);
						}
						else if (this.ActiveArena == LinkType.Speed)
						{
							GameSession.GetInstance().GetParticleSystem().SpawnTetherParticles(vector, vector2, Color.Yellow, 0.1f, 0.6f);
						}
						else
						{
							GameSession.GetInstance().GetParticleSystem().SpawnTetherParticles(vector, vector2, Color.White, 0.1f, 0.6f);
						}
					}
					else
					{
						// If the owner check or the linked building's health fails, the link is
						// dropped without drawing.
						this.Link = null;
					}
				}
			}
		}

		private void SpawnSpiralHit(Enemy enemy)
		{
			// Only the ER kind shows this spiral, placed at the enemy.
			if (!(this.Kind != StringTable.ER()))
			{
				Vector2 position = enemy.Position;
				GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(position, 10, Color.BlueViolet, 1f);
			}
		}

		/// <summary>
		/// Draws effects at this building and at the enemy, then fires six projectiles outward from
		/// the enemy in random directions. Each uses half of Damage with its own crit roll, and
		/// each is reported to the dialog. The method resets attackCooldown itself.
		/// </summary>
		private void FireProjectileBurst(Enemy enemy)
		{
			Vector2 mageCenter = this.GetCenter();
			GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(mageCenter, 20, Color.OrangeRed, 2f);
			GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(enemy.Position, 40, Color.OrangeRed, 2.5f);
			Vector2 cache = mageCenter;
			Vector2 targetPosition = enemy.Position;
			// The bolt particle count is AttackRange / 10 held within 50..100. A range of 300
			// gives 50, and a range of 1200 gives 100.
			int count = (int)System.Math.Clamp(this.AttackRange() / 10f, 50f, 100f);
			GameSession.GetInstance().GetParticleSystem().SpawnHealingBoltParticles(cache, targetPosition, count, Color.Orange);
			for (int i = 0; i < 6; i++)
			{
				float num = (float)(GameSession.GetInstance().random.NextDouble() * MathHelper.TwoPi);
				Vector2 vector = new Vector2((float)System.Math.Cos(num), (float)System.Math.Sin(num));
				vector.Normalize();
				// Halving is integer division, so Damage 7 gives 3. ComputeDamageFull raises
				// anything below 1 to 1.
				long damage = this.ComputeDamageFull(this.Damage() / 2, out var isCritical, enemy);
				Projectile projectile = new Projectile(enemy.Position, vector, 800f, this.GetScaledRange(), damage, GameSession.GetInstance().textures.GetSprite20(), this);
				projectile.A(false);
				projectile.Duration(150f);
				projectile.A(this.PrimaryElement());
				projectile.D(isCritical);
				this.Projectiles.Add(projectile);
				GameSession.GetInstance().ActiveDialog?.SendWaveSpawn(CurrentIndex, enemy.Position, vector, damage, false, false, 150f, (int)this.PrimaryElement(), 0, isCritical);
			}
			this.attackCooldown = this.AttackInterval();
		}

		/// <summary>
		/// Fires one attack at target, chosen by the resolved display name rather than Kind; the
		/// first matching branch wins. The FireBeamFan, FireNova and NovaStrike branches reset
		/// attackCooldown here. The inline projectile branches do not touch it in this method.
		/// </summary>
		private void ExecuteAttack(Enemy target, List<Enemy> targets)
		{
			Vector2 vector = this.GetAnchorPoint();
			Vector2 value = target.Position - vector;
			// A target exactly at the anchor would leave a zero vector, which XNA normalizes to
			// NaN, so +X is used instead.
			if (value == Vector2.Zero)
			{
				value = new Vector2(1f, 0f);
			}
			value.Normalize();

			// The fb kind adds a burst effect on top of whichever attack follows.
			if (!(this.Kind != StringTable.fb()))
			{
				this.SpawnBurstEffect();
			}
			string attackType = this.ResolveDisplayName();

			if (attackType == StringTable.jG())
			{
				this.FireProjectileBurst(target);
			}
			else if (attackType == StringTable.jk())
			{
				this.FireSpreadVolley(target);
			}
			else if (attackType == StringTable.jB())
			{
				this.FireTripleVolley(target);
			}
			else if (attackType == StringTable.jb())
			{
				this.LaunchSeeker(target);
			}
			else if (attackType == StringTable.jC())
			{
				this.FireBeamFan(target, 1, 0f, 8f, 500f, 1000f, 150f);
				this.HealAllies();
				this.attackCooldown = this.AttackInterval();
			}
			else if (attackType == StringTable.jK())
			{
				this.LaunchExplosiveShell(target);
			}
			else if (attackType == StringTable.jA())
			{
				this.LaunchHomingOrb(target);
			}
			else if (attackType == StringTable.jg())
			{
				this.FireNova(target, 4, 80f, false, null);
				this.attackCooldown = this.AttackInterval();
			}
			else if (attackType == StringTable.jH())
			{
				// Same as the jg branch, except the flag is true and ChainColors is supplied.
				this.FireNova(target, 4, 80f, true, ChainColors);
				this.attackCooldown = this.AttackInterval();
			}
			else if (attackType == StringTable.jh())
			{
				this.LaunchPiercingBolt(target);
			}
			else if (attackType == StringTable.jE())
			{
				// NovaStrike ignores target and strikes the area around this building.
				this.NovaStrike(targets);
				this.attackCooldown = this.AttackInterval();
			}
			else if (attackType == StringTable.je())
			{
				bool isCritical2;
				long damage2 = this.ComputeDamageFull(this.Damage(), out isCritical2, target);
				// A chain tether at speed 700 from the anchor, lasting DetectRange. It is reported
				// with the flags true and DetectRange so peers can build the same element.
				ChainTetherElement item = new ChainTetherElement(vector, value, 700f, this.GetScaledRange(), damage2, this.projectileTexture, this);
				item.A(true);
				item.Duration(this.DetectRange());
				item.A(this.PrimaryElement());
				item.D(isCritical2);
				this.Projectiles.Add(item);
				GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(vector, 10, this.tint, 0.7f);
				GameSession.GetInstance().ActiveDialog?.SendWaveSpawn(this.CurrentIndex, vector, value, damage2, false, true, this.DetectRange(), (int)this.PrimaryElement(), 1, isCritical2);
			}
			else if (attackType == StringTable.jc())
			{
				this.FireVolley(target, targets, vector);
			}
			else if (attackType == StringTable.jj())
			{
				bool isCritical3;
				long damage3 = this.ComputeDamageFull(this.Damage(), out isCritical3, target);
				ChainTetherElement item2 = new ChainTetherElement(vector, value, 700f, this.GetScaledRange(), damage3, this.projectileTexture, this);
				// Same as the je branch apart from a chain length of 3 and slightly more launch
				// particles.
				item2.ChainLength = 3;
				item2.A(true);
				item2.Duration(this.DetectRange());
				item2.A(this.PrimaryElement());
				item2.D(isCritical3);
				this.Projectiles.Add(item2);
				GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(vector, 14, this.tint, 0.8f);
				GameSession.GetInstance().ActiveDialog?.SendWaveSpawn(this.CurrentIndex, vector, value, damage3, false, true, this.DetectRange(), (int)this.PrimaryElement(), 1, isCritical3);
			}
			else if (attackType == StringTable.jI())
			{
				bool isCritical4;
				long damage4 = this.ComputeDamageFull(this.Damage(), out isCritical4, target);
				// Chain lightning at speed 600 that can jump to 5 targets within 400 units. Unlike
				// the tether branches it gets no Duration call and is reported with false and 0.
				ChainLightningElement item3 = new ChainLightningElement(vector, value, 600f, this.GetScaledRange(), damage4, this.projectileTexture, this);
				item3.MaxChainTargets = 5;
				item3.ChainRange = 400f;
				((Projectile)item3).A(false);
				((Projectile)item3).A(this.PrimaryElement());
				item3.D(isCritical4);
				this.Projectiles.Add(item3);
				GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(vector, 12, this.tint, 0.7f);
				GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(vector, 6, this.tint, 1.2f, 1f);
				GameSession.GetInstance().ActiveDialog?.SendWaveSpawn(this.CurrentIndex, vector, value, damage4, false, false, 0f, (int)this.PrimaryElement(), 1, isCritical4);
			}
			else if (this.IsSelected())
			{
				float num = 1f;
				if (this.PrimaryElement() == ElementType.Ice)
				{
					num = this.GetFinisherMultiplier(target);
				}
				bool isCritical5;
				// Bonus is added before the Ice finisher multiplier and before crit. For example,
				// Damage 100 + Bonus 20 at multiplier 1.5 passes 180 to ComputeDamageFull.
				long num2 = this.ComputeDamageFull((long)((this.Damage() + this.Bonus) * num), out isCritical5, target);
				Projectile l2 = new Projectile(vector, value, 800f, this.GetScaledRange(), num2, this.projectileTexture, this);
				l2.A(true);
				l2.Duration(this.DetectRange());
				l2.A(this.PrimaryElement());
				l2.D(isCritical5);
				bool flag = false;
				// These three names turn the shot into a beam. Its colour comes from the element,
				// and when the element has value 0 it is AliceBlue for hP and Yellow otherwise.
				if (attackType == StringTable.jj() || attackType == StringTable.ja() || attackType == StringTable.hP())
				{
					l2.d(true);
					l2.E(true);
					flag = true;
					if (this.PrimaryElement() != 0)
					{
						l2.BeamColor = ElementSpread.ElementColor(this.PrimaryElement());
					}
					else if (attackType == StringTable.hP())
					{
						l2.BeamColor = Color.AliceBlue;
					}
					else
					{
						l2.BeamColor = Color.Yellow;
					}
				}
				this.Projectiles.Add(l2);
				// Buffs and follow-up fire projectiles are applied only after the main projectile
				// is in the Projectiles list.
				this.ApplyProjectileBuffs(l2);
				this.SpawnFireProjectiles(l2, vector, value, num2, true, this.DetectRange());
				this.ApplyTickEffects();
				GameSession.GetInstance().ActiveDialog?.SendWaveSpawn(this.CurrentIndex, vector, value, num2, flag, true, this.DetectRange(), (int)this.PrimaryElement(), 0, isCritical5);
			}
			else
			{
				float num3 = 1f;
				if (this.PrimaryElement() == ElementType.Ice)
				{
					num3 = this.GetFinisherMultiplier(target);
				}
				bool isCritical6;
				long num4 = this.ComputeDamageFull((long)((this.Damage() + this.Bonus) * num3), out isCritical6, target);
				Projectile item5 = new Projectile(vector, value, 800f, this.GetScaledRange(), num4, this.projectileTexture, this);
				item5.A(false);
				item5.A(this.PrimaryElement());
				item5.D(isCritical6);
				Projectile l2 = item5;
				bool flag = false;
				if (attackType == StringTable.jj() || attackType == StringTable.ja() || attackType == StringTable.hP())
				{
					// For ja the already-built projectile is replaced with one using the sprite-20
					// texture. Damage and crit stay the same, so only the new one is added.
					if (attackType == StringTable.ja())
					{
						Projectile item6 = new Projectile(vector, value, 800f, this.GetScaledRange(), num4, GameSession.GetInstance().textures.GetSprite20(), this);
						item6.A(false);
						item6.A(this.PrimaryElement());
						item6.D(isCritical6);
						l2 = item6;
					}
					l2.d(true);
					l2.E(true);
					flag = true;
					if (this.PrimaryElement() != 0)
					{
						l2.BeamColor = ElementSpread.ElementColor(this.PrimaryElement());
					}
					else if (attackType == StringTable.hP())
					{
						l2.BeamColor = Color.AliceBlue;
					}
					else
					{
						l2.BeamColor = Color.Yellow;
					}
				}
				this.Projectiles.Add(l2);
				this.ApplyProjectileBuffs(l2);
				this.SpawnFireProjectiles(l2, vector, value, num4, false, 0f);
				this.ApplyTickEffects();
				GameSession.GetInstance().ActiveDialog?.SendWaveSpawn(this.CurrentIndex, vector, value, num4, flag, false, 0f, (int)this.PrimaryElement(), 0, isCritical6);
			}
		}

		/// <summary>
		/// Turns Attack into a reduction factor 100 / (100 + value). The value is doubled for
		/// Spirit with the ahG skill, and cut by the enemy's Resistance percent held to 0..40. For
		/// example, Attack 125 with resistance 20 gives 100, a factor of 0.5, so 300 damage becomes
		/// 150. With no enemy, resistance is ignored.
		/// </summary>
		internal long ResistedDamage(long damage, Enemy enemy = null)
		{
			double num = this.Attack();
			if (this.HasElement(ElementType.Spirit) && SpellKeys.HasSkill(this, StringTable.ahG()))
			{
				num *= 2.0;
			}
			if (enemy != null)
			{
				double num2 = System.Math.Clamp((float)enemy.Resistance, 0f, 40f);
				num *= 1.0 - num2 / 100.0;
			}
			double num3 = 100.0 / (100.0 + num);
			return (long)((double)damage * num3);
		}

		/// <summary>
		/// This overload and the two after it forward to ComputeDamageFull. Passing no enemy skips
		/// every item-trait effect there.
		/// </summary>
		public long ComputeDamage(long damage)
		{
			bool isCritical;
			return this.ComputeDamageFull(damage, out isCritical, null);
		}

		public long ComputeDamageAgainst(long damage, Enemy enemy)
		{
			bool isCritical;
			return this.ComputeDamageFull(damage, out isCritical, enemy);
		}

		public long ComputeDamageWithCrit(long damage, out bool isCritical)
		{
			return this.ComputeDamageFull(damage, out isCritical, null);
		}

		/// <summary>
		/// With the chill proc, returns 0 and no crit before anything else runs. Otherwise damage
		/// is floored at 1 and then rolled for crit. After that, when an enemy is given and
		/// Effects2 is non-empty, the trait effects apply: HeavyBlow scaling, a self-hit on forced
		/// crits, a TitansResolve burn, and Ricochet splash.
		/// </summary>
		public long ComputeDamageFull(long damage, out bool isCritical, Enemy enemy)
		{
			if (GameSession.GetInstance().TryChillProc(this.Group))
			{
				isCritical = false;
				return 0L;
			}
			if (damage < 1)
			{
				damage = 1L;
			}
			bool flag = enemy != null && Effects2 != null && Effects2.Count > 0;
			bool flag2 = false;
			if (flag)
			{
				// The RhythmCrit stack can force a crit regardless of the AuraPower roll. The
				// Momentum streak is keyed by enemy.Id plus a fixed offset.
				flag2 = TraitUtility.TickThreeStack(StateMachine, this.CountItemTrait(ItemTrait.RhythmCrit));
				TraitUtility.UpdateStreak(StateMachine, this.CountItemTrait(ItemTrait.Momentum), 8589934592L + enemy.Id);
			}
			long num;
			if (flag2 || GameSession.GetInstance().random.NextDouble() < this.AuraPower())
			{
				isCritical = true;
				// A crit scales damage by ComputeOutgoingDamage. A non-crit keeps the floored
				// input.
				num = (long)((double)damage * (double)this.ComputeOutgoingDamage());
			}
			else
			{
				isCritical = false;
				num = damage;
			}
			if (flag)
			{
				num = (long)((float)num * TraitUtility.TickFiveMultiplier(StateMachine, this.CountItemTrait(ItemTrait.HeavyBlow)));
				if (flag2 && num > 0)
				{
					// Only a crit forced by RhythmCrit feeds 20% of the final damage, at least 1,
					// to ApplyIncomingDamage.
					this.ApplyIncomingDamage(System.Math.Max(1L, (long)((double)num * (double)0.2f)));
				}
				if (isCritical)
				{
					int num2 = this.CountItemTrait(ItemTrait.TitansResolve);
					if (num2 > 0 && this.ArmorRating() > 0f)
					{
						// The burn lasts 3 s with strength damage × ArmorRating × TitansResolve
						// count, at least 1. It needs a crit and a positive armor rating.
						enemy.ApplyBurn(3f, System.Math.Max(1L, (long)((double)num * (double)this.ArmorRating() * (double)num2)), null, int.MinValue);
					}
				}
				int num3 = this.CountItemTrait(ItemTrait.Ricochet);
				if (num3 > 0)
				{
					// Splash is dealt at full damage and the direct hit keeps 40% per Ricochet
					// item, capped at 100%. With one item, 250 splashes at 250 and the direct hit
					// becomes 100. With three or more, the direct hit is unchanged.
					float num4 = System.Math.Min(1f, 0.4f * (float)num3);
					this.SplashDamage(num, enemy, num4);
					num = System.Math.Max(1L, (long)((float)num * num4));
				}
			}
			return num;
		}

		/// <summary>
		/// Shows the damage 20 px below the building centre. Crits use popupCritText in orange-red
		/// with a texture, and normal hits use nameText in khaki. Labels are refreshed first so the
		/// text is current.
		/// </summary>
		public void ShowDamagePopup(long damage, bool isCritical)
		{
			Vector2 mageCenter = this.GetCenter();
			if (isCritical)
			{
				this.RefreshLabels();
				FloatingTextManager.Show(popupCritText, '\0', damage, mageCenter + new Vector2(0f, 20f), Color.OrangeRed, true, true, GameSession.GetInstance().textures.GetTexture272(), false, false, 1f, false);
			}
			else
			{
				this.RefreshLabels();
				FloatingTextManager.Show(nameText, '\0', damage, mageCenter + new Vector2(0f, 20f), Color.Khaki, true, false, null, false, false, 1f, false);
			}
		}

		/// <summary>
		/// Without the external projector this is the anchor point. With it, the point is the tile
		/// centre at half a tile, so with 64-px tiles +32 instead of the anchor's +6.4. Moving
		/// buildings with an orbit radius get a height offset.
		/// </summary>
		public Vector2 GetCenter()
		{
			if (!IsoGrid.ExternalProjectorEnabled)
			{
				return GetAnchorPoint();
			}
			float num = GameSession.GetInstance().Grid.GetTileSize();
			Vector2 vector = this.Position + new Vector2(num * 0.5f, num * 0.5f);
			if (IsMoving && OrbitRadius > 0f)
			{
				return Projectile.ApplyHeightOffset(vector, OrbitRadius);
			}
			return vector;
		}

		public Vector2 GetAnchorPoint()
		{
			float num = GameSession.GetInstance().Grid.GetTileSize();
			// The anchor sits a tenth of a tile in from Position. Attacks in ExecuteAttack start
			// from here.
			Vector2 vector = this.Position + new Vector2(num * 0.1f, num * 0.1f);
			if (IsMoving && OrbitRadius > 0f)
			{
				return Projectile.ApplyHeightOffset(vector, OrbitRadius);
			}
			return vector;
		}

		internal bool CanBeTargeted()
		{
			// Alive, not disabled and able to attack are all required, and six kinds are excluded
			// outright.
			return this.HasHealth() && !IsDisabled && CanAttack() && Kind != StringTable.HO() && Kind != StringTable.HP() && Kind != StringTable.fa() && Kind != StringTable.fB() && Kind != StringTable.fb() && Kind != StringTable.fC();
		}

		/// <summary>
		/// Builds a moving copy in the same group with the same tile, levels, elements, ranges,
		/// flags and textures. Regen, experience and health are scaled to 10%, with regen and
		/// health kept at 1 or above. For example, Health 5 scales to 0.5 and ends as 1, while
		/// Health 1000 gives 100.
		/// </summary>
		internal Building Clone()
		{
			Building clone = new Building((int)Position.X, (int)Position.Y, Kind, Sprite, null)
			{
				IsMoving = true,
				Group = Group
			};
			clone.TilePoint(this.TilePoint());
			clone.Level2 = Level2;
			clone.Level3 = Level3;
			clone.PrimaryElement(this.PrimaryElement());
			clone.SecondaryElement(this.SecondaryElement());
			clone.Stacks(this.Stacks());
			clone.DisplayName = DisplayName;
			clone.Speed(this.Speed());
			clone.Power = Power;
			clone.AttackRange(this.AttackRange());
			clone.DetectRange(this.DetectRange());
			clone.IsSelected(this.IsSelected());
			clone.IsHiddenState(this.IsHiddenState());
			clone.Scale = Scale;
			clone.projectileTexture = projectileTexture;
			if (clone.Sprite == null)
			{
				// A clone whose constructor left Sprite null falls back to the session texture for
				// its Kind.
				clone.Sprite = GameSession.GetInstance().GetBuildingTexture(Kind);
			}
			clone.Regen(System.Math.Max(1L, ToSafeLong(this.Regen() * 0.1)));
			clone.Experience(ToSafeLong(this.Experience() * 0.1));
			clone.Health(System.Math.Max(1L, ToSafeLong(this.Health() * 0.1)));
			if (Effects2 != null)
			{
				// The same Effects2 entries are appended to the clone's list.
				clone.Effects2.AddRange(Effects2);
			}
			// MaxHealth is set last, after every stat and item has been copied onto the clone.
			clone.MaxHealth(clone.ComputeSurvivability());
			return clone;
		}
	}

}
