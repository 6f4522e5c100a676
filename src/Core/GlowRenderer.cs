/*
 * Draws elliptical glow markers and picks their colors from lane state, registry definitions or
 * display names. Four glow textures are built procedurally on first use from the session's
 * graphics device and cached in static fields. Each draw calls EnsureTextures first and draws
 * nothing if they could not be made. When IsoGrid.ExternalProjectorEnabled is set, positions are
 * converted to world space and rings are queued on ParticleRenderer instead of drawing sprites.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core;

internal static class GlowRenderer
{
	private const int GlowSize = 256;

	private const int DiscSize = 128;

	/// <summary>
	/// Created together by EnsureTextures; only _softGlow is checked for disposal, so the other
	/// three are assumed to share its lifetime.
	/// </summary>
	private static Texture2D _softGlow;

	private static Texture2D _sharpGlow;

	private static Texture2D _disc;

	private static Texture2D _ring;

	private static readonly Color LocalMarker = new Color(90, 255, 130);
	private static readonly Color LocalPeerMarker = new Color(90, 170, 255);
	private static readonly Color RemoteMarker = new Color(255, 70, 60);
	/// <summary>
	/// Indexer initializer: if two StringTable names are equal, the later color overwrites the
	/// earlier one instead of throwing.
	/// </summary>
	private static readonly Dictionary<string, Color> ColorsByName = new Dictionary<string, Color>
	{
		[StringTable.UnitName1()] = Color.Orange,
		[StringTable.UnitName2()] = Color.LightBlue,
		[StringTable.UnitName3()] = Color.White,
		[StringTable.UnitName4()] = Color.YellowGreen,
		[StringTable.UnitName5()] = Color.Cyan,
		[StringTable.UnitName6()] = Color.Gold,
		[StringTable.UnitName7()] = Color.Purple,
		[StringTable.UnitName8()] = Color.MediumPurple,
		[StringTable.UnitName9()] = Color.Cyan,
		[StringTable.UnitName10()] = Color.Orange,
	};

	/// <summary>
	/// Negative Lane gives RemoteMarker. Otherwise the lane is compared with the local player's
	/// Level, which falls back to 0 when there is no session or player; with no session, lane 0
	/// gets LocalMarker and lane 2 gets LocalPeerMarker.
	/// </summary>
	public static Color GetStateColor(Enemy enemy)
	{
		if (enemy.Lane >= 0)
		{
			int? localLane = GameSession.GetInstance()?.LocalPlayer?.Level;
			if (enemy.Lane != localLane.GetValueOrDefault())
			{
				return LocalPeerMarker;
			}
			return LocalMarker;
		}
		return RemoteMarker;
	}

	/// <summary>
	/// A MinionRegistry definition takes precedence over the name table; null means neither source
	/// matched.
	/// </summary>
	public static Color? GetOverrideColor(Enemy enemy)
	{
		MinionDefinition definition = MinionRegistry.Find(enemy.Label);
		if (definition != null)
		{
			return definition.Color;
		}
		if (!string.IsNullOrEmpty(enemy.GetDisplayName()) && ColorsByName.TryGetValue(enemy.GetDisplayName(), out var value))
		{
			return value;
		}
		return null;
	}

	/// <summary>
	/// Layers a marker glow at 0.8 of the diameter, a soft glow pulsing between 0.72 and 1.0
	/// brightness, and a ring that grows while it fades; different salt values keep neighbouring
	/// markers out of step.
	/// </summary>
	public static void DrawPulsingGlow(SpriteBatch sb, Vector2 screenPos, float diameter, Color color, Color markerColor, int salt)
	{
		EnsureTextures();
		if (_softGlow == null)
		{
			return;
		}
		if (IsoGrid.ExternalProjectorEnabled)
		{
			Vector2 worldPos = IsoGrid.ScreenToWorld(screenPos.X, screenPos.Y);
			float seconds = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
			float f = diameter * 0.5f;
			ParticleRenderer.QueueRing(worldPos, f * 0.8f, Math.Max(4f, f * 0.12f), markerColor * 0.8f, 0.2f);
			float sharpPulse = 0.86f + 0.14f * (float)Math.Sin((double)seconds * 2.0 + (double)salt);
			ParticleRenderer.QueueRing(worldPos, f, Math.Max(5f, f * 0.16f), color * sharpPulse, 0f);
			// Phase cycles every 2.5 seconds; at 1 second with salt 0 it is 0.4, giving ring alpha
			// 0.36 * 0.45 = 0.162 and size 1.14 times the base, fading quadratically as it grows
			// toward 1.35 times.
			float phase = (seconds * 0.4f + (float)salt * 0.618034f) % 1f;
			float ringAlpha = (1f - phase) * (1f - phase) * 0.45f;
			ParticleRenderer.QueueRing(worldPos, f * (1f + 0.35f * phase), Math.Max(3f, f * 0.08f), color * ringAlpha, 0f);
			return;
		}
		float seconds2 = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
		DrawGlow(sb, screenPos, diameter * 0.8f, markerColor);
		float sharpPulse2 = 0.86f + 0.14f * (float)Math.Sin((double)seconds2 * 2.0 + (double)salt);
		DrawTexture(sb, _softGlow, screenPos, diameter, color * sharpPulse2);
		float phase2 = (seconds2 * 0.4f + (float)salt * 0.618034f) % 1f;
		float ringAlpha2 = (1f - phase2) * (1f - phase2) * 0.45f;
		DrawTexture(sb, _ring, screenPos, diameter * (1f + 0.35f * phase2), color * ringAlpha2);
	}

	public static void DrawGlow(SpriteBatch sb, Vector2 screenPos, float diameter, Color color)
	{
		EnsureTextures();
		if (_sharpGlow != null && _disc != null)
		{
			if (IsoGrid.ExternalProjectorEnabled)
			{
				ParticleRenderer.QueueRing(IsoGrid.ScreenToWorld(screenPos.X, screenPos.Y), diameter * 0.5f, Math.Max(4f, diameter * 0.07f), color * 0.85f, 0.22f);
				return;
			}
			DrawTexture(sb, _disc, screenPos, diameter, color * 0.5f);
			DrawTexture(sb, _sharpGlow, screenPos, diameter, color * 0.85f);
		}
	}

	private static void DrawTexture(SpriteBatch sb, Texture2D texture, Vector2 screenPos, float diameter, Color color)
	{
		// Textures are 256 by 128, so scaling by diameter/256 makes the width equal the diameter
		// and the height half of it; origin (128, 64) centers the ellipse on screenPos.
		float scale = diameter / 256f;
		sb.Draw(texture, screenPos, null, color, 0f, new Vector2(128f, 64f), scale, SpriteEffects.None, 0f);
	}

	/// <summary>
	/// Returns early while the cached textures are alive; with no graphics device the fields stay
	/// null, which both draw methods check before drawing.
	/// </summary>
	private static void EnsureTextures()
	{
		if (_softGlow != null && !_softGlow.IsDisposed)
		{
			return;
		}
		GraphicsDevice graphicsDevice = GameSession.GetInstance()?.GraphicsDevice;
		if (graphicsDevice == null)
		{
			return;
		}
		Color[] softData = new Color[32768];
		Color[] sharpData = new Color[32768];
		Color[] discData = new Color[32768];
		Color[] ringData = new Color[32768];
		float cx = 127.5f;
		float cy = 63.5f;
		// The radius is 0.46 of the width and the vertical radius half of it, so d is 1 on a 2:1
		// ellipse inside the texture.
		float radius = 117.76f;
		float ryRadius = radius * 0.5f;
		for (int y = 0; y < 128; y++)
		{
			for (int x = 0; x < 256; x++)
			{
				float dx = ((float)x - cx) / radius;
				float dy = ((float)y - cy) / ryRadius;
				float d = (float)Math.Sqrt(dx * dx + dy * dy);
				float soft = Shelf(d, 0.94f, 0.035f) + Shelf(d, 0.94f, 0.16f) * 0.3f + Shelf(d, 0.62f, 0.03f) * 0.22f;
				if (soft > 1f)
				{
					soft = 1f;
				}
				float sharp2 = Shelf(d, 0.94f, 0.045f) * 0.9f + Shelf(d, 0.94f, 0.11f) * 0.25f;
				if (sharp2 > 1f)
				{
					sharp2 = 1f;
				}
				// Solid inside d 0.84, then a linear fade to zero at 0.94; at d 0.89 it is 0.5.
				float disc = ((!(d <= 0.84f)) ? ((!(d >= 0.94f)) ? ((0.94f - d) / 0.1f) : 0f) : 1f);
				float ring = Shelf(d, 0.94f, 0.06f);
				int i = y * 256 + x;
				softData[i] = Color.White * soft;
				sharpData[i] = Color.White * sharp2;
				discData[i] = Color.White * disc;
				ringData[i] = Color.White * ring;
			}
		}
		_softGlow = new Texture2D(graphicsDevice, 256, 128);
		_softGlow.SetData(softData);
		_sharpGlow = new Texture2D(graphicsDevice, 256, 128);
		_sharpGlow.SetData(sharpData);
		_disc = new Texture2D(graphicsDevice, 256, 128);
		_disc.SetData(discData);
		_ring = new Texture2D(graphicsDevice, 256, 128);
		_ring.SetData(ringData);
	}

	/// <summary>
	/// Smooth bump that peaks at 1 where d equals r0 and reaches 0 at distance s on either side;
	/// for t 0.5 it returns 0.25 * (3 - 1) = 0.5.
	/// </summary>
	private static float Shelf(float d, float r0, float s)
	{
		float t = Math.Abs(d - r0) / s;
		if (t >= 1f)
		{
			return 0f;
		}
		float u = 1f - t;
		return u * u * (3f - 2f * u);
	}
}
