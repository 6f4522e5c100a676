/*
 * Draws the game world in depth order and builds the per-frame list of entity draw commands. A
 * depth-limited loop takes the nearer of two depth-sorted sources, the tile map and the depth
 * renderer. It restarts the shared spriteBatch whenever tiles need a stencil-writing alpha-test
 * mode. DrawScene queues commands tagged with an index from 0 to 6, and DrawCommand uses that
 * index to pick the matching draw call. SetBatchMode ends the batch before beginning it again, so
 * the batch must already be begun when it is called.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gameplay;

public partial class MainGame : Microsoft.Xna.Framework.Game
{
	/// <summary>
	/// Merges two depth-sorted sources by always drawing the nearer next depth, and a tie goes to
	/// the map. For example, with map 0.3, renderer 0.2 and maxDepth 0.25, the renderer item draws;
	/// the map item waits for a later call with a larger budget. Both sources report float.MaxValue
	/// when exhausted, which ends the loop.
	/// </summary>
	private void RenderWithinBudget(float maxDepth)
	{
		for (;;)
		{
			float naturalDelta = this.tileMap.NextDepth();
			float hudDelay = global::Boss.DepthRenderer.NextDepth();
			float nearest = Math.Min(naturalDelta, hudDelay);
			if (nearest == float.MaxValue || nearest > maxDepth)
			{
				break;
			}
			bool isMapPass = naturalDelta <= hudDelay;
			if (isMapPass)
			{
				// Stencil mode is wanted only when the lit flag is set and the next cell is
				// visible. The batch restarts only when the wanted mode differs from the current
				// one, which avoids an End/Begin pair per tile.
				bool wantStencil = particles3.HasLitFlag() && tileMap.TryGetNextCell(out var cell) && particles3.IsTileVisible(cell);
				if (wantStencil != isBatchOpen)
				{
					SetBatchMode(wantStencil);
				}
				this.tileMap.DrawNext(this.spriteBatch);
			}
			else
			{
				// Items from the depth renderer are always drawn in plain alpha-blend mode.
				if (isBatchOpen)
					SetBatchMode(false);
				global::Boss.DepthRenderer.DrawNext(this.spriteBatch);
			}
		}
		// Leaves the batch in plain mode on exit so that later drawing does not inherit the
		// stencil state.
		if (isBatchOpen)
			SetBatchMode(false);
	}

	/// <summary>
	/// Ends the batch and begins it again with either plain alpha blending or the alpha-test effect
	/// plus the stencilWriteTwo state. isBatchOpen records which mode is active.
	/// </summary>
	private void SetBatchMode(bool alphaTest)
	{
		spriteBatch.End();
		isBatchOpen = alphaTest;
		if (!alphaTest)
		{
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, null, null, Camera.GetTransform());
		}
		else
		{
			// The effect is created once and reused. Greater with ReferenceAlpha 24 passes only
			// pixels whose alpha exceeds 24 of 255, so nearly transparent texels write no stencil.
			if (alphaEffect2 == null)
			{
				alphaEffect2 = new AlphaTestEffect(this.GraphicsDevice)
				{
					VertexColorEnabled = true,
					AlphaFunction = CompareFunction.Greater,
					ReferenceAlpha = 24
				};
			}
			Viewport viewport = GraphicsDevice.Viewport;
			alphaEffect2.World = Matrix.Identity;
			alphaEffect2.View = Camera.GetTransform();
			// Maps pixel coordinates with y pointing down into clip space, matching SpriteBatch's
			// own projection so that sprites land in the same place.
			alphaEffect2.Projection = Matrix.CreateOrthographicOffCenter(0f, viewport.Width, viewport.Height, 0f, 0f, 1f);
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, global::Game.LightField.stencilWriteTwo, null, alphaEffect2, Camera.GetTransform());
		}
	}

	private void UpdateRender3DState()
	{
		// The 3D view requires the setting, an enabled projection, a mode other than Editor, and
		// no active board.
		bool view3D = EvvaBex.Settings.SettingsManager.Current.Render3D && global::Game.Camera.ProjectionEnabled && Mode != GameMode.Editor && !this.HasActiveBoard();
		if (view3D == global::Game.Camera.Is3DView)
		{
			return;
		}
		global::Game.Camera.Is3DView = view3D;
		// Re-following the player lets the camera recompute its position under the newly chosen
		// view.
		if (Camera != null && Player != null)
		{
			Camera.Follow(Player);
		}
	}

	private void DrawScene(GameTime gameTime)
	{
		DrawContext2 ctx = default(DrawContext2);
		ctx.Owner = this;
		commands.Clear();
		// Falls back to 300 when there is no map or its tile size is not positive.
		ctx.Alpha = tileMap != null && tileMap.TileSize() > 0 ? tileMap.TileSize() : 300;
		ctx.IsFading = global::Game.Camera.Is3DView;
		foreach (global::Boss.GameContext obstacle in nearbyBuffer)
		{
			AddDrawCommand(6, obstacle, obstacle.Position, false, 0.99f, ref ctx);
		}
		if (Enemies != null)
		{
			// Creatures are culled only when the world is ready, projection is on, the 3D view is
			// off, and a camera exists.
			bool cullMobs = IsWorldReady() && global::Game.Camera.ProjectionEnabled && !ctx.IsFading && Camera != null;
			Rectangle cullBox = default(Rectangle);
			if (cullMobs)
			{
				cullBox = Camera.GetViewBounds();
				// Grows the view bounds by 520 on each side so that creatures just off screen are
				// still drawn.
				cullBox.Inflate(520, 520);
			}
			bool isPvp = particles3.IsFullyLit();
			float livePlayerNearRadius = particles3.GetRadius() + 700f;
			float livePlayerNearRadiusSq = livePlayerNearRadius * livePlayerNearRadius;
			Vector2 playerPosition = particles3.GetOrigin();
			foreach (global::Game.Creature mob in Enemies.GetCreatures())
			{
				// Stunned, empowered, dashing, highlighted or shrunk creatures skip the screen
				// test. Every other creature must project inside the inflated box.
				if (!cullMobs || mob.IsStunned() || mob.IsEmpowered() || mob.IsDashing || mob.IsHighlighted() || mob.IsShrunk() || (global::Game.Camera.Project(mob.Position.X, mob.Position.Y) is var screenPos && screenPos.X >= cullBox.Left && screenPos.X <= cullBox.Right && screenPos.Y >= cullBox.Top && screenPos.Y <= cullBox.Bottom))
				{
					// When fully lit, a creature is hidden only if it can move, is not
					// highlighted, lies beyond radius+700 and stands on an unlit point. For
					// example, a radius of 300 gives a limit of 1000, compared as a squared
					// distance of 1,000,000.
					if (!isPvp || !mob.CanMove() || mob.IsHighlighted() || !(Vector2.DistanceSquared(mob.Position, playerPosition) > livePlayerNearRadiusSq) || particles3.IsPointLit(mob.Position))
					{
						AddDrawCommand(0, mob, mob.Position, false, 0.0f, ref ctx);
					}
				}
			}
		}
		if (Player != null && !this.IsInteractionLocked())
		{
			Rectangle center = Player.GetBounds();
			AddDrawCommand(1, null, new Vector2(center.Center.X, center.Center.Y), false, 0.02f, ref ctx);
		}
		if (ActiveBattle != null && ActiveBattle.Markers.Count > 0 && !IsEndlessMode())
		{
			highlights.Update(gameTime);
			particles2.Update(gameTime);
			foreach (KeyValuePair<int, ValueTuple<Vector2, bool, bool>> entry in ActiveBattle.Markers)
			{
				// A marker whose Item3 is true gets sharedMarker as its tag, and DrawCommand later
				// turns a non-null tag into DrawMarker's shared flag.
				AddDrawCommand(2, entry.Value.Item3 ? sharedMarker : null, entry.Value.Item1, entry.Value.Item2, 0.02f, ref ctx);
			}
		}
		if (Hero != null)
		{
			AddDrawCommand(3, Hero, Hero.Position, false, 0.01f + Hero.DepthFactor(), ref ctx);
		}
		if (PendingHero != null)
		{
			AddDrawCommand(3, PendingHero, PendingHero.Position, false, 0.01f + PendingHero.DepthFactor(), ref ctx);
		}
		if (ActiveBattle != null)
		{
			foreach (Hero2 hunter in ActiveBattle.GetPrimaryHeroes().Values)
			{
				// Primary heroes for which CanTarget returns true are left out of the list.
				if (CanTarget(hunter))
					continue;
				AddDrawCommand(4, hunter, hunter.Position, false, 0.01f + global::Gameplay.Hero.ClassDepth(hunter.GetHeroClass()), ref ctx);
			}
			foreach (Hero2 hunter in ActiveBattle.GetSecondaryHeroes().Values)
			{
				AddDrawCommand(4, hunter, hunter.Position, false, 0.01f + global::Gameplay.Hero.ClassDepth(hunter.GetHeroClass()), ref ctx);
			}
		}
		foreach (AbilityUnit healer in Abilities)
		{
			AddDrawCommand(5, healer, healer.Position, false, 0.01f + global::Gameplay.Hero.ClassDepth(healer.GetHeroClass()), ref ctx);
		}
		if (Animator?.LocalHero() != null)
		{
			AddDrawCommand(4, Animator.LocalHero(), Animator.LocalHero().Position, false, 0.01f + global::Gameplay.Hero.ClassDepth(Animator.LocalHero().GetHeroClass()), ref ctx);
		}
	}

	/// <summary>
	/// Casts Tag according to Index, so each index must be queued with the type its case expects.
	/// </summary>
	private void DrawCommand(SpriteBatch batch, in ParticleData e)
	{
		switch (e.Index)
		{
		case 0:
			((global::Game.Creature)e.Tag).Draw(batch);
			break;
		case 1:
			Player.Draw(batch);
			break;
		case 2:
			DrawMarker(batch, e.Position, e.IsVisible, e.Tag != null);
			break;
		case 3:
			((global::Gameplay.Hero)e.Tag).Render(batch);
			break;
		case 4:
			((Hero2)e.Tag).Draw(batch);
			break;
		case 5:
			((AbilityUnit)e.Tag).Draw(batch);
			break;
		case 6:
			DrawSelection((global::Boss.GameContext)e.Tag);
			break;
		}
	}

	private void DrawMarker(SpriteBatch batch, Vector2 position, bool highlighted, bool shared)
	{
		// Highlighted markers use highlights and all others use particles2. The position is
		// projected only while projection is enabled.
		var mob = (highlighted ? this.highlights : this.particles2);
		Vector2 pos = (global::Game.Camera.ProjectionEnabled ? global::Game.Camera.Project(position.X, position.Y) : position);
		mob.Draw(batch, pos, shared, 200f);
	}

	/// <summary>
	/// Updates both marker sets and draws every marker straight to spriteBatch, doing nothing when
	/// there are no markers.
	/// </summary>
	private void DrawEffects(GameTime gameTime)
	{
		if (ActiveBattle == null || ActiveBattle.Markers.Count == 0)
		{
			return;
		}
		highlights.Update(gameTime);
		particles2.Update(gameTime);
		foreach (KeyValuePair<int, (Vector2, bool, bool)> entry in ActiveBattle.Markers)
		{
			DrawMarker(spriteBatch, entry.Value.Item1, entry.Value.Item2, entry.Value.Item3);
		}
	}

	public void ApplyCategory(int category)
	{
		// Selects a texture from the tens digit; 57 gives 5, which uses CreepTexture5. A negative
		// category yields a negative remainder, falls to default, and changes nothing.
		switch (category / 10 % 10)
		{
		default:
			return;
		case 0:
			Enemies.SetCreepTexture(this.pixelTexture2.CreepTexture0());
			return;
		case 1:
			Enemies.SetCreepTexture(this.pixelTexture2.CreepTexture1());
			return;
		case 2:
			Enemies.SetCreepTexture(this.pixelTexture2.CreepTexture2());
			return;
		case 3:
			Enemies.SetCreepTexture(this.pixelTexture2.CreepTexture3());
			return;
		case 4:
			Enemies.SetCreepTexture(this.pixelTexture2.CreepTexture4());
			return;
		case 5:
			Enemies.SetCreepTexture(this.pixelTexture2.CreepTexture5());
			return;
		case 6:
			Enemies.SetCreepTexture(this.pixelTexture2.CreepTexture6());
			return;
		case 7:
			Enemies.SetCreepTexture(this.pixelTexture2.CreepTexture7());
			return;
		case 8:
			Enemies.SetCreepTexture(this.pixelTexture2.CreepTexture8());
			return;
		case 9:
			Enemies.SetCreepTexture(this.pixelTexture2.CreepTexture9());
			return;
		}
	}

	[DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
	private static extern bool SystemParametersInfo(int p0, int p1, ref MainGame.WorkAreaRect p2, int p3);

	public bool IsPaused()
	{
		return isShadowEnabled;
	}

	private void SetPaused(bool value)
	{
		isShadowEnabled = value;
	}

	public bool IsSelecting()
	{
		return isVisible;
	}

	private void SetSelecting(bool value)
	{
		isVisible = value;
	}

	public bool IsTrackingEnabled()
	{
		return isDisabled;
	}

	private void SetTrackingEnabled(bool value)
	{
		isDisabled = value;
	}

	public Vector2? TargetCenter()
	{
		if (focus == null || tileMap == null)
		{
			return null;
		}
		// Offsets the focus position by half a tile on each axis; a 32-pixel tile adds (16, 16).
		// The method returns null when either the focus or the map is missing.
		return focus.Position + new Vector2((float)this.tileMap.TileSize() / 2f, (float)tileMap.TileSize() / 2f);
	}

	public bool IsHovered()
	{
		return hovered;
	}

	private void SetHovered(bool value)
	{
		hovered = value;
	}

	public bool IsInteractive2()
	{
		// Requires the world to be ready and CanSpawn to be set, plus either a hover or an active
		// profile.
		return this.IsWorldReady() && CanSpawn && (IsHovered() || global::Boss.ProfileStore.HasActiveProfile());
	}

	public bool IsOverlayVisible()
	{
		return isFriendsOnly;
	}

	private void SetOverlayVisible(bool value)
	{
		isFriendsOnly = value;
	}
}
