/*
 * Moves, animates and draws the player's avatar, and runs its dash, attack and projectiles; it is
 * stepped once per frame. Update reads the keyboard or a clicked destination, lets HandleInput
 * start a dash, moves the avatar with tile collision checked one axis at a time, picks a
 * directional animation and advances the projectiles. Shoot fires toward the mouse on a cooldown,
 * and Render draws the current frame and the projectiles. RefreshStats rebuilds stats from fixed
 * base values plus the Perks list, then rebuilds Labels. Much of the input gating, camera, grid
 * and dialog state is read from the GameSession singleton.
 */
using App.Rendering;
using App.Strings;
using Core;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace Effects2;

public class Hero
{
	public int Rank;

	private int level = 1;

	/// <summary>
	/// Stored and exposed through Mode only; nothing else in this class reads it.
	/// </summary>
	private Facing mode;

	public int Score;

	public int SkillPoints = 50;

	/// <summary>
	/// The constructor overwrites the initial values of energy, wealth and reserve (energy becomes
	/// 100, reserve becomes 10).
	/// </summary>
	private long energy;

	private long maxEnergy = 100L;

	private int wealth;

	private long reserve = 30L;

	private int strength;

	private int defense;

	public float Scale;

	public float Rotation;

	private float vigor;

	private bool isAttacking;

	/// <summary>
	/// Minimum seconds between shots, read by Shoot. RefreshStats recomputes it from 0.3 minus each
	/// perk's MinDamage, with a floor of 0.1.
	/// </summary>
	private float attackCooldown = 0.3f;

	/// <summary>
	/// Counts down every Update and may go below zero; Shoot fires only once it is at or below
	/// zero.
	/// </summary>
	private float attackTimer;

	public int Gold = 6000;

	public Vector2 Position;

	private Texture2D texture;

	public float MoveSpeed = 900f;

	private FrameAnimation currentAnimation;

	/// <summary>
	/// Holds one of four StringTable values, each paired with an up, down, left or right animation
	/// set. Comparisons against anything else fall back to the down animations.
	/// </summary>
	private string direction = StringTable.aEL();

	private FrameAnimation idleDown;

	private FrameAnimation idleLeft;

	private FrameAnimation idleRight;

	private FrameAnimation idleUp;

	private FrameAnimation walkDown;

	private FrameAnimation walkLeft;

	private FrameAnimation walkRight;

	private FrameAnimation walkUp;

	private FrameAnimation attackDown;

	private FrameAnimation attackLeft;

	private FrameAnimation attackRight;

	private FrameAnimation attackUp;

	private FrameAnimation dashDown;

	private FrameAnimation dashLeft;

	private FrameAnimation dashRight;

	private FrameAnimation dashUp;

	private bool isMoving;

	/// <summary>
	/// Point set by a click through SetDestination. Update walks toward it and clears it on
	/// arrival, on keyboard movement, when blocked, or while fading or a layout is open.
	/// </summary>
	private Vector2? destination;

	private bool facingLeft;

	public float ViewRange;

	public int HealingDone;

	/// <summary>
	/// Projectiles remove themselves when their Update returns true; Render draws those that
	/// remain.
	/// </summary>
	internal List<Projectile> projectiles = new List<Projectile>();

	private ArtCatalog artCatalog;

	public const int MaxItems = 50;

	private List<IItem> items = new List<IItem>();

	/// <summary>
	/// Text snapshots of the stats at the time they were built. They go stale until RefreshStats
	/// rebuilds them.
	/// </summary>
	public Dictionary<Texture2D, string> Labels;

	public const int SlotCount = 6;

	private List<IItem> perks = new List<IItem>();

	/// <summary>
	/// Not read or written by this class apart from the Tallies property.
	/// </summary>
	private Dictionary<string, int> tallies = new Dictionary<string, int>();

	private bool isDashing;

	private float dashTimer;

	private float dashDuration = 0.1f;

	/// <summary>
	/// During a dash, speed is 4000 per second for 0.1 s, about 400 units per dash versus 900 per
	/// second when walking.
	/// </summary>
	private float dashSpeed = 4000f;

	private float dashCooldown = 1f;

	private float dashCooldownTimer;

	private Vector2 dashDirection;

	public int Level
	{
		get { return level; }
		set { level = value; }
	}

	public Facing Mode
	{
		get { return mode; }
		set { mode = value; }
	}

	public long Energy
	{
		get { return energy; }
		set { energy = value; }
	}

	public long MaxEnergy
	{
		get { return maxEnergy; }
		set { maxEnergy = value; }
	}

	public int Wealth
	{
		get { return wealth; }
		set { wealth = value; }
	}

	public long Reserve
	{
		get { return reserve; }
		set { reserve = value; }
	}

	public int Strength
	{
		get { return strength; }
		set { strength = value; }
	}

	public int Defense
	{
		get { return defense; }
		set { defense = value; }
	}

	public float Vigor
	{
		get { return vigor; }
		set { vigor = value; }
	}

	public bool IsMoving
	{
		get { return isMoving; }
	}

	public int Width
	{
		// Falls back to 96 only before an animation exists. After construction every animation
		// frame is 96 by 80.
		get { return currentAnimation?.FrameWidth ?? 96; }
	}

	public int Height
	{
		get { return currentAnimation?.FrameHeight ?? 96; }
	}

	public bool FacingLeft
	{
		get { return facingLeft; }
	}

	public List<IItem> Items
	{
		get { return items; }
		private set { items = value; }
	}

	public List<IItem> Perks
	{
		get { return perks; }
		set { perks = value; }
	}

	public Dictionary<string, int> Tallies
	{
		get { return tallies; }
		set { tallies = value; }
	}

	public Hero(Texture2D texture, Vector2 position, ArtCatalog artCatalog)
	{
		this.texture = texture;
		Position = position;
		this.artCatalog = artCatalog;
		// All frames are 96 by 80 at 0.1 s each: eight frames for idle, walk and attack, seven for
		// dash. Attack therefore lasts about 0.8 s.
		idleDown = new FrameAnimation(this.artCatalog.GetTile50(), 96, 80, 8, 0.1f);
		idleLeft = new FrameAnimation(this.artCatalog.GetTile51(), 96, 80, 8, 0.1f);
		idleRight = new FrameAnimation(this.artCatalog.GetTile52(), 96, 80, 8, 0.1f);
		idleUp = new FrameAnimation(this.artCatalog.GetTile53(), 96, 80, 8, 0.1f);
		walkDown = new FrameAnimation(this.artCatalog.GetTile54(), 96, 80, 8, 0.1f);
		walkLeft = new FrameAnimation(this.artCatalog.GetTile55(), 96, 80, 8, 0.1f);
		walkRight = new FrameAnimation(this.artCatalog.GetTile56(), 96, 80, 8, 0.1f);
		walkUp = new FrameAnimation(this.artCatalog.GetTile57(), 96, 80, 8, 0.1f);
		attackDown = new FrameAnimation(this.artCatalog.GetTile26(), 96, 80, 8, 0.1f);
		attackLeft = new FrameAnimation(this.artCatalog.GetTile27(), 96, 80, 8, 0.1f);
		attackRight = new FrameAnimation(this.artCatalog.GetTile28(), 96, 80, 8, 0.1f);
		attackUp = new FrameAnimation(this.artCatalog.GetTile29(), 96, 80, 8, 0.1f);
		dashDown = new FrameAnimation(this.artCatalog.GetTile34(), 96, 80, 7, 0.1f);
		dashLeft = new FrameAnimation(this.artCatalog.GetTile35(), 96, 80, 7, 0.1f);
		dashRight = new FrameAnimation(this.artCatalog.GetTile36(), 96, 80, 7, 0.1f);
		dashUp = new FrameAnimation(this.artCatalog.GetTile37(), 96, 80, 7, 0.1f);
		currentAnimation = idleDown;
		// Labels below read these values, so they must be set before the dictionary is built.
		Energy = 100L;
		Wealth = 50;
		Reserve = 10L;
		Vigor = 0.1f;
		Labels = new Dictionary<Texture2D, string>
		{
			{ GameSession.GetInstance().textures.GetSprite11(), $"{StringTable.aEl()}{Energy}{StringTable.cp()}{MaxEnergy}" },
			{ GameSession.GetInstance().textures.GetSprite10(), $"{StringTable.aEM()}{Reserve}" },
			{ GameSession.GetInstance().textures.GetSprite13(), $"{StringTable.aEm()}{attackCooldown}" },
			{ GameSession.GetInstance().textures.GetSprite14(), $"{StringTable.aEN()}{Vigor * 100f}" },
			{ GameSession.GetInstance().textures.GetSprite09(), $"{StringTable.aEn()}{Strength}" },
			{ GameSession.GetInstance().textures.GetSprite12(), $"{StringTable.aEO()}{Wealth}" }
		};
	}

	public Rectangle Bounds()
	{
		// Insets the frame by 10 on each side horizontally and 5 vertically; with a 96 by 80 frame
		// this is 76 by 70.
		return new Rectangle((int)Position.X + 10, (int)Position.Y + 5, Width - 20, Height - 10);
	}

	public Rectangle BoundsAt(Vector2 position)
	{
		// Collision box used by Update. With a 96 by 80 frame it is 6 wide and 40 tall at an
		// offset of (8, 5), so only a small footprint near the top left is tested against tiles.
		return new Rectangle((int)position.X + 8, (int)position.Y + 5, Width - 90, Height - 40);
	}

	public void SetDestination(Vector2 target)
	{
		destination = target;
	}

	public void HandleInput(KeyboardState keyboard, GameTime gameTime)
	{
		// Dash input is ignored while the board is enabled, a prompt is active, or the mouse is
		// over an Actions target. The cooldown also counts down only inside this check, so it
		// pauses while any of these hold.
		if (!GameSession.GetInstance().Board.IsEnabled && !GameSession.GetInstance().Board.HasActivePrompt() && (GameSession.GetInstance().Actions == null || !GameSession.GetInstance().Actions.HasTarget || !GameSession.GetInstance().Actions.ContainsPoint(ScaledMouse.GetScaledState().Position)))
		{
			// A dash starts only when none is running and the cooldown has run out, so holding
			// Shift repeats a dash about once a second.
			if (!isDashing && !(dashCooldownTimer > 0f) && keyboard.IsKeyDown(Keys.LeftShift))
			{
				isDashing = true;
				dashTimer = dashDuration;
				dashCooldownTimer = dashCooldown;
				dashDirection = Vector2.Zero;
				if (keyboard.IsKeyDown(Keys.W))
				{
					dashDirection.Y--;
				}
				if (keyboard.IsKeyDown(Keys.S))
				{
					dashDirection.Y++;
				}
				if (keyboard.IsKeyDown(Keys.A))
				{
					dashDirection.X--;
				}
				if (keyboard.IsKeyDown(Keys.D))
				{
					dashDirection.X++;
				}
				// Keys give screen-space directions; in projected modes they are converted into
				// grid space before use, as walking input is.
				if (IsoGrid.ExternalProjectorEnabled || IsoGrid.IsometricEnabled)
				{
					if (dashDirection != Vector2.Zero)
					{
						dashDirection = IsoGrid.ScreenToGrid(dashDirection);
					}
				}
				// With no direction key held, the dash goes the way the hero is facing. This
				// fallback is converted in either mode, like the keyboard direction above.
				if (dashDirection == Vector2.Zero)
				{
					Vector2 fallback;
					if (direction == StringTable.aEo())
					{
						fallback = new Vector2(0f, -1f);
					}
					else if (direction == StringTable.aEL())
					{
						fallback = new Vector2(0f, 1f);
					}
					else if (direction == StringTable.aEP())
					{
						fallback = new Vector2(-1f, 0f);
					}
					else if (direction == StringTable.aEp())
					{
						fallback = new Vector2(1f, 0f);
					}
					else
					{
						fallback = new Vector2(0f, 1f);
					}
					dashDirection = fallback;
					if (IsoGrid.ExternalProjectorEnabled || IsoGrid.IsometricEnabled)
					{
						dashDirection = IsoGrid.ScreenToGrid(dashDirection);
					}
				}
				// Normalizing makes diagonal dashes as fast as straight ones; the vector is never
				// zero here because of the fallback.
				dashDirection.Normalize();
			}
			if (dashCooldownTimer > 0f)
			{
				dashCooldownTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
			}
		}
	}

	public void Update(GameTime gameTime, Dictionary<Point, Rectangle> tileRects, List<Enemy> enemies)
	{
		KeyboardState keyboard = Keyboard.GetState();
		// A default KeyboardState reports every key as up, which turns off keyboard walking and
		// dashing. Fading or an open layout also drops any click destination.
		if (GameSession.GetInstance().GetIsFading() || GameSession.GetInstance().HasActiveLayout())
		{
			keyboard = default(KeyboardState);
			destination = null;
		}
		else if (GameSession.GetInstance().Camera2 != null && !GameSession.GetInstance().Camera2.FollowEnabled)
		{
			// With camera follow off, keys are ignored but a click destination is kept and still
			// walked toward.
			keyboard = default(KeyboardState);
		}
		HandleInput(keyboard, gameTime);
		bool leftDown = keyboard.IsKeyDown(Keys.A);
		bool rightDown = keyboard.IsKeyDown(Keys.D);
		Vector2 input = Vector2.Zero;
		if (leftDown)
		{
			input.X--;
			facingLeft = true;
		}
		if (rightDown)
		{
			input.X++;
			facingLeft = false;
		}
		if (keyboard.IsKeyDown(Keys.W))
		{
			input.Y--;
		}
		if (keyboard.IsKeyDown(Keys.S))
		{
			input.Y++;
		}
		// Movement is in world or grid space, while input stays in screen space to choose the
		// facing, so in isometric mode the sprite faces the way the player pressed.
		Vector2 movement = ((IsoGrid.ExternalProjectorEnabled || IsoGrid.IsometricEnabled) ? IsoGrid.ScreenToGrid(input) : input);
		// Keyboard movement takes priority and cancels any click destination.
		if (movement != Vector2.Zero)
		{
			destination = null;
		}
		else if (destination.HasValue)
		{
			Vector2 toTarget = destination.Value - Position;
			// The arrival radius is at least one frame's travel, so the avatar does not overshoot
			// and oscillate. At 900 per second and 1/60 s a frame that is 15, so the radius
			// becomes 20.
			float arriveDistance = Math.Max(20f, MoveSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds);
			if (toTarget.Length() <= arriveDistance)
			{
				destination = null;
			}
			else
			{
				movement = toTarget;
				// In isometric mode the facing comes from the on-screen offset to the target, not
				// the world offset.
				input = (IsoGrid.IsometricEnabled ? (IsoGrid.WorldToScreen(destination.Value.X, destination.Value.Y) - IsoGrid.WorldToScreen(Position.X, Position.Y)) : toTarget);
			}
		}
		isMoving = movement != Vector2.Zero;
		if (isMoving)
		{
			movement.Normalize();
			Vector2 facingVector = input;
			// Ties favor horizontal: for input (1, 1) the facing becomes the right-hand value.
			// When input is zero, direction is left unchanged.
			if (Math.Abs(facingVector.X) >= Math.Abs(facingVector.Y) && facingVector.X != 0f)
			{
				if (facingVector.X > 0f)
				{
					direction = StringTable.aEp();
					facingLeft = false;
				}
				else
				{
					direction = StringTable.aEP();
					facingLeft = true;
				}
			}
			else if (facingVector.Y != 0f)
			{
				direction = ((facingVector.Y > 0f) ? StringTable.aEL() : StringTable.aEo());
			}
		}
		Vector2 next = Position;
		if (isDashing)
		{
			// While dashing, walking movement is ignored and the dash vector alone moves the
			// avatar.
			next += dashDirection * dashSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
			dashTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
			FrameAnimation dashAnimation;
			if (direction == StringTable.aEo())
			{
				dashAnimation = dashUp;
			}
			else if (direction == StringTable.aEL())
			{
				dashAnimation = dashDown;
			}
			else if (direction == StringTable.aEP())
			{
				dashAnimation = dashLeft;
			}
			else if (direction == StringTable.aEp())
			{
				dashAnimation = dashRight;
			}
			else
			{
				dashAnimation = dashDown;
			}
			currentAnimation = dashAnimation;
			currentAnimation.Update(gameTime);
			// The dash ends on the first frame dashTimer reaches zero, so its length is rounded up
			// to whole frames.
			if (dashTimer <= 0f)
			{
				isDashing = false;
			}
		}
		else
		{
			next += movement * MoveSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
		}
		MouseState mouseState = ScaledMouse.GetScaledState();
		if (mouseState.LeftButton == ButtonState.Pressed)
		{
			GameSession.GetInstance().Board.HasActivePrompt();
		}
		TileMap map = GameSession.GetInstance().Grid;
		// Collision is skipped entirely while a dialog is active or no grid is loaded.
		if (GameSession.GetInstance().ActiveDialog != null || map == null)
		{
			Position = next;
		}
		else
		{
			Vector2 resolved = Position;
			// X and Y are tested separately, so a diagonal move into a wall still slides along the
			// free axis.
			if (!Collides(new Vector2(next.X, resolved.Y)))
			{
				resolved.X = next.X;
			}
			if (!Collides(new Vector2(resolved.X, next.Y)))
			{
				resolved.Y = next.Y;
			}
			// If a click-driven move advanced less than 0.1 units (0.01 squared), the target is
			// treated as unreachable and dropped, which stops the walk against a wall.
			if (destination.HasValue && isMoving && Vector2.DistanceSquared(resolved, Position) < 0.01f)
			{
				destination = null;
			}
			Position = resolved;
		}
		// isAttacking is set only by Shoot.
		attackTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
		// Animation priority is attack, then walk, then idle. A dash with no attack keeps the dash
		// animation chosen above.
		if (isAttacking)
		{
			FrameAnimation attackAnimation;
			if (direction == StringTable.aEo())
			{
				attackAnimation = attackUp;
			}
			else if (direction == StringTable.aEL())
			{
				attackAnimation = attackDown;
			}
			else if (direction == StringTable.aEP())
			{
				attackAnimation = attackLeft;
			}
			else if (direction == StringTable.aEp())
			{
				attackAnimation = attackRight;
			}
			else
			{
				attackAnimation = attackDown;
			}
			currentAnimation = attackAnimation;
			currentAnimation.Update(gameTime);
			if (currentAnimation.IsFinished)
			{
				isAttacking = false;
				// Rewinds the attack animation so the next shot starts from its first frame.
				currentAnimation.Restart();
			}
		}
		else if (isMoving && !isDashing)
		{
			FrameAnimation walkAnimation;
			if (direction == StringTable.aEo())
			{
				walkAnimation = walkUp;
			}
			else if (direction == StringTable.aEL())
			{
				walkAnimation = walkDown;
			}
			else if (direction == StringTable.aEP())
			{
				walkAnimation = walkLeft;
			}
			else if (direction == StringTable.aEp())
			{
				walkAnimation = walkRight;
			}
			else
			{
				walkAnimation = walkDown;
			}
			currentAnimation = walkAnimation;
			currentAnimation.Update(gameTime);
		}
		else if (!isDashing)
		{
			FrameAnimation idleAnimation;
			if (direction == StringTable.aEo())
			{
				idleAnimation = idleUp;
			}
			else if (direction == StringTable.aEL())
			{
				idleAnimation = idleDown;
			}
			else if (direction == StringTable.aEP())
			{
				idleAnimation = idleLeft;
			}
			else if (direction == StringTable.aEp())
			{
				idleAnimation = idleRight;
			}
			else
			{
				idleAnimation = idleDown;
			}
			currentAnimation = idleAnimation;
			currentAnimation.Update(gameTime);
		}
		// Iterates backwards so RemoveAt does not skip the element that slides into the freed
		// index.
		for (int i = projectiles.Count - 1; i >= 0; i--)
		{
			if (projectiles[i].Update(gameTime, enemies, tileRects))
			{
				projectiles.RemoveAt(i);
			}
		}

		// Local function that reads map from the enclosing Update, so it is only called after map
		// is known to be non-null.
		bool Collides(Vector2 position)
		{
			Rectangle rectangle = BoundsAt(position);
			float left = rectangle.Left;
			// Rectangle Right and Bottom are one past the last pixel, so 1 is subtracted to test
			// the last pixel inside.
			float right = rectangle.Right - 1;
			float top = rectangle.Top;
			float bottom = rectangle.Bottom - 1;
			float centerX = (left + right) * 0.5f;
			float centerY = (top + bottom) * 0.5f;
			// The four corners are tested first and the center last. The center catches a blocked
			// tile smaller than the box that lies between the corners.
			if (!map.IsBlockedAt(left, top) && !map.IsBlockedAt(right, top) && !map.IsBlockedAt(left, bottom) && !map.IsBlockedAt(right, bottom))
			{
				return map.IsBlockedAt(centerX, centerY);
			}
			return true;
		}
	}

	private bool ShouldFlip()
	{
		// Only the right-hand facing value can produce a flipped draw; every other facing draws
		// unflipped.
		if (direction == StringTable.aEp())
		{
			return facingLeft;
		}
		return false;
	}

	public void DrawHud(SpriteBatch spriteBatch, SpriteFont font, Texture2D pixel)
	{
		int barWidth = 200;
		int barHeight = 20;
		int margin = 40;
		long currentEnergy = Energy;
		long currentMaxEnergy = MaxEnergy;
		int screenWidth = GameSession.GetInstance().ScreenWidth;
		// Clamped so the bar never overdraws. For example, 50 of 100 fills 100 of the 200 pixels,
		// and energy above the maximum fills the bar exactly.
		float fill = MathHelper.Clamp((float)currentEnergy / (float)currentMaxEnergy, 0f, 1f);
		// Anchored to the top-right corner. With a 1280-wide screen the bar starts at x = 1280 -
		// 200 - 40 = 1040.
		Vector2 barPosition = new Vector2(screenWidth - barWidth - margin, margin);
		spriteBatch.Draw(pixel, new Rectangle((int)barPosition.X, (int)barPosition.Y, barWidth, barHeight), Color.DarkGray);
		spriteBatch.Draw(pixel, new Rectangle((int)barPosition.X, (int)barPosition.Y, (int)((float)barWidth * fill), barHeight), Color.LimeGreen);
		string energyText = $"{StringTable.aEl()}{currentEnergy}{StringTable.cp()}{currentMaxEnergy}";
		Vector2 energySize = font.MeasureString(energyText);
		// The energy text is centered over the bar, 5 pixels above it, and the gold text below is
		// centered 5 pixels under it.
		Vector2 energyPosition = new Vector2(barPosition.X + ((float)barWidth - energySize.X) / 2f, barPosition.Y - energySize.Y - 5f);
		spriteBatch.DrawString(font, energyText, energyPosition, Color.Beige);
		string targetText = $"{StringTable.aEQ()}{Gold}";
		Vector2 targetSize = font.MeasureString(targetText);
		Vector2 targetPosition = new Vector2(barPosition.X + ((float)barWidth - targetSize.X) / 2f, barPosition.Y + (float)barHeight + 5f);
		spriteBatch.DrawString(font, targetText, targetPosition, Color.Gold);
	}

	private void Shoot()
	{
		if (attackTimer <= 0f)
		{
			// Aim runs from the avatar's top-left Position to the mouse in world space. A zero
			// vector defaults to pointing right so that Normalize has a direction.
			Vector2 aim = GameSession.GetInstance().Camera2.ScreenToWorld(ScaledMouse.GetScaledState().Position.ToVector2()) - Position;
			if (aim == Vector2.Zero)
			{
				aim = new Vector2(1f, 0f);
			}
			aim.Normalize();
			if (Math.Abs(aim.X) > Math.Abs(aim.Y))
			{
				direction = ((aim.X > 0f) ? StringTable.aEp() : StringTable.aEP());
				if (direction == StringTable.aEP())
				{
					facingLeft = true;
				}
				else
				{
					facingLeft = false;
				}
			}
			else
			{
				direction = ((aim.Y > 0f) ? StringTable.aEL() : StringTable.aEo());
			}
			Texture2D projectileTexture = artCatalog.GetTexture282();
			// Projectiles spawn at the frame center; with a 96 by 80 frame that is Position plus
			// (48, 40).
			Vector2 spawn = new Vector2(Position.X + (float)(Width / 2), Position.Y + (float)(Height / 2));
			projectiles.Add(new Projectile(spawn, aim, 1100f, 5500f, Reserve, projectileTexture, null));
			// Passes the same origin, aim and Reserve to an active dialog, if there is one.
			GameSession.GetInstance().ActiveDialog?.SendBeam(spawn, aim, Reserve);
			isAttacking = true;
			currentAnimation.Restart();
			// Restarting the cooldown here together with the per-frame countdown in Update limits
			// shots to one per attackCooldown seconds.
			attackTimer = attackCooldown;
		}
	}

	public void TakeDamage(int amount)
	{
		// Damage is floored at zero. A negative amount raises Energy with no cap at MaxEnergy.
		Energy -= amount;
		if (Energy <= 0)
		{
			Energy = 0L;
		}
	}

	public bool AddItem(global::Items.ItemDefinition item)
	{
		// Both add methods refuse to add once 50 items are held and return false; otherwise the
		// item is appended.
		if (Items.Count >= 50)
		{
			return false;
		}
		Items.Add(item);
		return true;
	}

	public bool TryAddItem(global::Items.ItemDefinition item)
	{
		if (Items.Count >= 50)
		{
			return false;
		}
		Items.Add(item);
		return true;
	}

	public void Render(SpriteBatch spriteBatch)
	{
		Vector2 worldPosition = Position;
		if (IsoGrid.IsometricEnabled)
		{
			// Position is swapped into screen space only for the draw call and restored below.
			// Code reading Position during the draw sees screen coordinates.
			Position = IsoGrid.WorldToScreen(worldPosition.X, worldPosition.Y);
		}
		// When the external projector is on, the avatar's own sprite is not drawn here, but its
		// projectiles still are.
		if (!IsoGrid.ExternalProjectorEnabled)
		{
			currentAnimation.Draw(spriteBatch, Position, ShouldFlip(), 200f, null, 1f);
		}
		Position = worldPosition;
		foreach (Projectile projectile in projectiles)
		{
			projectile.Draw(spriteBatch);
		}
	}

	public void RefreshStats()
	{
		// Base values are restored before perks are summed, so calling this repeatedly does not
		// stack bonuses. Energy itself is not reset and can end up above the new MaxEnergy.
		MaxEnergy = 100L;
		Reserve = 10L;
		Strength = 0;
		Vigor = 0.1f;
		attackCooldown = 0.3f;
		foreach (IItem item in Perks)
		{
			Reserve += (long)item.Weight;
			Vigor += item.Value;
			Strength += item.MaxStack;
			MaxEnergy += item.Durability;
			attackCooldown -= item.MinDamage;
		}
		Vigor = MathHelper.Clamp(Vigor, 0f, 1f);
		// With two perks of MinDamage 0.15, the cooldown would be 0.3 - 0.3 = 0, so it is raised
		// to the 0.1 floor.
		attackCooldown = Math.Max(attackCooldown, 0.1f);
		// Labels are rebuilt so the text matches the recomputed stats.
		Labels = new Dictionary<Texture2D, string>
		{
			{ GameSession.GetInstance().textures.GetSprite11(), $"{StringTable.aEl()}{Energy}{StringTable.cp()}{MaxEnergy}" },
			{ GameSession.GetInstance().textures.GetSprite10(), $"{StringTable.aEM()}{Reserve}" },
			{ GameSession.GetInstance().textures.GetSprite13(), $"{StringTable.aEm()}{attackCooldown}" },
			{ GameSession.GetInstance().textures.GetSprite14(), $"{StringTable.aEN()}{Vigor * 100f}" },
			{ GameSession.GetInstance().textures.GetSprite09(), $"{StringTable.aEn()}{Strength}" },
			{ GameSession.GetInstance().textures.GetSprite12(), $"{StringTable.aEO()}{Wealth}" }
		};
	}

	// Short names that other classes read the avatar by. Level holds the player's id.

	internal int Credits => Gold;

	internal List<Projectile> Projectiles => projectiles;

	internal Dictionary<Texture2D, string> StatusIcons => Labels;

	/// <summary>
	/// Reports whether a dash is currently in progress.
	/// </summary>
	internal bool GetState() => isDashing;

}
