/*
 * Draws a HUD tooltip with a SpriteBatch: outlined text, rows of icons with labels, a row of
 * element stacks for the current actor, a framed panel and captioned dividers. The constructor
 * supplies the font and a solid pixel texture. Every rectangle is drawn by stretching that pixel
 * texture, and every string is drawn and measured with that font. Icons stay null until
 * RefreshTextures pulls them from the current GameSession, and the draw helpers skip any null
 * icon. SetProgress must supply a non-null actor before DrawProgressRow runs. That row keeps its
 * header strings in fields and rebuilds them only when the actor's stacks or element change.
 */
using System;
using System.Collections.Generic;
using System.Text;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using Effects2;
using Items;
using ItemDefinition = Items.ItemDefinition;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Hud;
internal partial class TooltipRenderer
{
	private SpriteFont font;

	private string title;

	private Texture2D PixelTexture;

	private Vector2 panelOrigin;

	private Texture2D iconTexture;

	private Vector2 padding = new Vector2(15f, 10f);

	private Building Actor;

	private global::Effects2.Enemy activeSource;

	private Vector2 iconSize = new Vector2(20f, 20f);

	private Texture2D iconFirst;

	private Texture2D iconSecond;

	private Texture2D iconThird;

	private Texture2D iconFourth;

	private Texture2D iconFifth;

	private Texture2D iconSixth;

	private Texture2D iconSeventh;

	private Texture2D iconEighth;

	private float intensity;

	private const float scrollSpeed = 100f;

	private const int maxLabelWidth = 90;

	private const int iconPadding = 5;

	private const float outlineThickness = 2f;

	private readonly Color BackColor = new Color(10, 16, 30);

	private readonly Color accentColor = new Color(64, 132, 222);

	private readonly Color BorderColor = new Color(120, 205, 255);

	private readonly List<ItemDefinition> messages = new List<ItemDefinition>();

	private readonly List<(string, Color)> coloredLines = new List<(string, Color)>();

	private readonly List<(string, ElementType, string)> Rows = new List<(string, ElementType, string)>();

	private readonly List<string> plainLines = new List<string>();

	private readonly StringBuilder measureBuffer = new StringBuilder(128);

	private string localizedTitle = StringTable.t();

	private Color textColor = Color.White;

	private bool hasText;

	private string[] lines = Array.Empty<string>();

	private string lastLabel;

	private string lastValue;

	private Building secondaryProgress;

	private string pendingText;

	private ElementType primaryElement;

	private int frameCounter;

	private int lastTotal;

	private int lastRank;

	private bool isVisible;

	private bool isDirty;

	private int lastHealth = int.MinValue;

	private string cachedStatus;

	private ElementType secondaryElement;

	private ElementType tertiaryElement;

	private string cachedLevelHeader;

	/// <summary>
	/// Starts at int.MinValue, and DrawProgressRow also checks cachedLevelHeader for null, so the
	/// header is built on the first draw whatever this value is.
	/// </summary>
	private int cachedLevel = int.MinValue;

	private ElementType cachedElement;

	private string cachedDepthHeader;

	/// <summary>
	/// Together with cachedDepthHeader, this is keyed only on the stack count, because the
	/// two-element header text does not include either element.
	/// </summary>
	private int cachedDepth = int.MinValue;

	private int lastScore = int.MinValue;

	private int lastGold = int.MinValue;

	private string cachedFooter;

	private string cachedCaption;

	private float lastScale = float.NaN;

	private readonly TooltipRenderer.ChangeTracker trackerHealth = new TooltipRenderer.ChangeTracker();

	private readonly TooltipRenderer.ChangeTracker trackerScore = new TooltipRenderer.ChangeTracker();

	private readonly TooltipRenderer.ChangeTracker trackerGold = new TooltipRenderer.ChangeTracker();

	private readonly TooltipRenderer.ChangeTracker trackerLevel = new TooltipRenderer.ChangeTracker();

	private readonly TooltipRenderer.ChangeTracker trackerDepth = new TooltipRenderer.ChangeTracker();

	private readonly TooltipRenderer.ChangeTracker trackerRank = new TooltipRenderer.ChangeTracker();

	private readonly TooltipRenderer.ChangeTracker trackerLives = new TooltipRenderer.ChangeTracker();

	private readonly TooltipRenderer.ChangeTracker trackerAmmo = new TooltipRenderer.ChangeTracker();

	private readonly TooltipRenderer.ChangeTracker trackerKeys = new TooltipRenderer.ChangeTracker();

	private readonly List<string> pendingLines = new List<string>();

	private readonly TooltipRenderer.ChangeTracker trackerTimer = new TooltipRenderer.ChangeTracker();

	private readonly TooltipRenderer.ChangeTracker trackerBonus = new TooltipRenderer.ChangeTracker();

	private string textLeft;

	private string textRight;

	private object pendingStateA;

	private object CachedKeys;

	private int CachedSetCount = -1;

	private Building CachedActor;

	private ElementType CachedStrength;

	private ElementType CachedWeakness;

	private long CachedTimeStamp;

	private long CachedHealth;

	private long CachedArmor;

	private long CachedMaxHealth;

	private long CachedAmmo;

	private long CachedMaxAmmo;

	private int CachedSize = int.MinValue;

	private int CachedTrait = int.MinValue;

	private int CachedBonus = int.MinValue;

	private int CachedLevel = int.MinValue;

	private bool CachedFlag = false;

	private bool CacheValid = false;

	internal Rectangle layoutBounds = new Rectangle(0, 0, 0, 0);

	private Texture2D borderTexture;

	private Texture2D cornerTexture;

	private Texture2D edgeTexture;

	private Texture2D fillTexture;

	private const float defaultScale = 1.6f;

	/// <summary>
	/// The font and pixel are stored as given.
	/// </summary>
	public TooltipRenderer(SpriteFont spriteFont, Texture2D pixel)
	{
		font = spriteFont;
		PixelTexture = pixel;
	}

	public void Update(GameTime gameTime)
	{
		// Adds 100 units per second of elapsed game time, so a 1/60 s frame adds about 1.67,
		// independent of frame rate.
		intensity += 100f * (float)gameTime.ElapsedGameTime.TotalSeconds;
	}

	private static long FloatToBits(float value)
	{
		// Returns the IEEE-754 bit pattern widened to long, so 1.0f gives 1065353216 and negative
		// floats give negative results through sign extension.
		return BitConverter.SingleToInt32Bits(value);
	}

	public void RefreshTextures()
	{
		// GetInstance is called again for each icon. Call this method only once the session's
		// textures exist, because until then every icon field stays null.
		iconFirst = GameSession.GetInstance().textures.GetSprite09();
		iconSecond = GameSession.GetInstance().textures.GetSprite10();
		iconThird = GameSession.GetInstance().textures.GetSprite11();
		iconFourth = GameSession.GetInstance().textures.GetSprite12();
		iconFifth = GameSession.GetInstance().textures.GetSprite13();
		iconSixth = GameSession.GetInstance().textures.GetSprite14();
		iconSeventh = GameSession.GetInstance().textures.GetTexture50();
		iconEighth = GameSession.GetInstance().textures.GetSprite10();
	}

	public void SetProgress(Building actor)
	{
		Actor = actor;
	}

	public void SetProfile(global::Effects2.Enemy source)
	{
		activeSource = source;
	}

	public void SetTitle(string text)
	{
		title = text;
	}

	private void DrawOutlinedText(SpriteBatch batch, string text, Vector2 position, Color color, float scale = 1f)
	{
		// Null or empty text returns before anything is drawn, including the outline.
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		// Draws four copies in 85% black, shifted one pixel left, right, up and down, as an
		// outline. They come before the fill so that the fill lands on top.
		for (int i = 0; i < 4; i++)
		{
			Vector2 offset = i switch
			{
				0 => new Vector2(-1f, 0f), 
				1 => new Vector2(1f, 0f), 
				2 => new Vector2(0f, -1f), 
				_ => new Vector2(0f, 1f), 
			};
			batch.DrawString(font, text, position + offset, Color.Black * 0.85f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
		}
		// The fill colour goes through EnsureReadable with 0.62 instead of being drawn as passed in.
		batch.DrawString(font, text, position, EnsureReadable(color, 0.62f), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
	}

	private void DrawPanelBackground(SpriteBatch batch, Vector2 position, int width, float height)
	{
		// Widens the rectangle by 6 px on each side and moves it up 4 px, but adds no extra
		// height. For example, position (100,50), width 80 and height 30 give (94,46,92,30).
		Rectangle rectangle = new Rectangle((int)position.X - 6, (int)position.Y - 4, width + 12, (int)height);
		// Skips drawing when the width or height would be zero or negative.
		if (rectangle.Width > 0 && rectangle.Height > 0)
		{
			batch.Draw(PixelTexture, rectangle, Color.Black * 0.45f);
		}
	}

	private void DrawIconLabel(SpriteBatch batch, Texture2D icon, string label, Color labelColor, Vector2 position, float rowHeight, float labelOffset, float valueOffset = 0f, string value = null, Color? valueColor = null)
	{
		if (icon != null)
		{
			// An icon taller than the row is squeezed into a rowHeight square whatever its aspect
			// ratio. A shorter icon keeps its own size and is centred vertically: a 16 px icon in
			// a 24 px row sits 4 px down.
			if (icon.Height > rowHeight)
			{
				int num = (int)rowHeight;
				batch.Draw(icon, new Rectangle((int)position.X, (int)position.Y, num, num), Color.White);
			}
			else
			{
				Vector2 vector = new Vector2(position.X, position.Y + (rowHeight - (float)icon.Height) / 2f);
				batch.Draw(icon, vector, Color.White);
			}
		}
		// Both label and value share one baseline that centres the font's line spacing in the row.
		float num2 = position.Y + (rowHeight - font.LineSpacing) / 2f;
		DrawOutlinedText(batch, label, new Vector2(position.X + labelOffset, num2), labelColor);
		if (value != null)
		{
			// The value's X offset defaults to 0, so it starts at the icon's left edge unless the
			// caller passes an offset.
			DrawOutlinedText(batch, value, new Vector2(position.X + valueOffset, num2), valueColor ?? Color.White);
		}
	}

	private void DrawIconText(SpriteBatch batch, Texture2D icon, string text, Vector2 position, Color color, bool drawText = true)
	{
		if (icon != null)
		{
			Vector2 vector = position;
			batch.Draw(icon, vector, Color.White);
			// Text starts 5 px to the right of the icon and is centred against the icon's height,
			// not against any row height.
			Vector2 vector2 = new Vector2(vector.X + (float)icon.Width + 5f, vector.Y + ((float)icon.Height - font.LineSpacing) / 2f);
			// When drawText is false, only the icon is drawn.
			if (drawText)
			{
				DrawOutlinedText(batch, text, vector2, color);
			}
		}
		else
		{
			DrawOutlinedText(batch, text, position, color);
		}
	}

	private void DrawProgressRow(SpriteBatch batch, Texture2D icon, Vector2 position, float rowHeight, float textOffset)
	{
		if (icon != null)
		{
			Vector2 vector = new Vector2(position.X, position.Y + (rowHeight - (float)icon.Height) / 2f);
			batch.Draw(icon, vector, Color.White);
		}
		Vector2 vector2 = new Vector2(position.X + textOffset, position.Y + (rowHeight - font.LineSpacing) / 2f);
		// A secondary element of 0 selects the single-element header. Any other value selects the
		// two-element layout below.
		if ((int)Actor.SecondaryElement() == 0)
		{
			// Rebuilds the header only when the stack count or primary element differs from the
			// cached values, which avoids a string.Format on every frame.
			if (cachedLevelHeader == null || cachedLevel != Actor.Stacks() || cachedElement != Actor.PrimaryElement())
			{
				cachedLevel = Actor.Stacks();
				cachedElement = Actor.PrimaryElement();
				cachedLevelHeader = string.Format("{0}{1}{2}{3}", StringTable.BeX(), Actor.Stacks(), StringTable.DL(), Actor.PrimaryElement());
			}
			DrawOutlinedText(batch, cachedLevelHeader, vector2, GetElementColor(Actor.PrimaryElement()));
			return;
		}
		// The cached part holds only the stack count. Both element names are turned into strings
		// again on every call.
		if (cachedDepthHeader == null || cachedDepth != Actor.Stacks())
		{
			cachedDepth = Actor.Stacks();
			cachedDepthHeader = string.Format("{0}{1}{2}", StringTable.BeX(), Actor.Stacks(), StringTable.Bfo());
		}
		string text = cachedDepthHeader;
		string text2 = Actor.PrimaryElement().ToString();
		string text3 = StringTable.BfP();
		string text4 = Actor.SecondaryElement().ToString();
		DrawOutlinedText(batch, text, vector2, Color.White);
		// Each segment is drawn at the default scale of 1, and X then moves forward by that
		// segment's unscaled measured width. This lets the four differently coloured pieces read
		// as one line.
		vector2.X += font.MeasureString(text).X;
		DrawOutlinedText(batch, text2, vector2, GetElementColor(Actor.PrimaryElement()));
		vector2.X += font.MeasureString(text2).X;
		DrawOutlinedText(batch, text3, vector2, Color.White);
		vector2.X += font.MeasureString(text3).X;
		DrawOutlinedText(batch, text4, vector2, GetElementColor(Actor.SecondaryElement()));
	}

	private void DrawFrame(SpriteBatch batch, Rectangle bounds, Color glowColor)
	{
		// The outer glow is drawn at 35% alpha, and the fill is the background colour moved 6%
		// toward white.
		Color color = glowColor * 0.35f;
		Color color2 = Color.Lerp(BackColor, Color.White, 0.06f);
		Rectangle rectangle = bounds;
		// The glow layer is grown by 1 px, so it shows as a 1 px rim around the fill.
		rectangle.Inflate(1, 1);
		// Two overlapping rectangles, each inset 4 px on one axis, form a cross that leaves 4 px
		// notches at the corners. For example, bounds (0,0,100,40) inflate to (-1,-1,102,42),
		// giving (3,-1,94,42) and (-1,3,102,34).
		batch.Draw(PixelTexture, new Rectangle(rectangle.X + 4, rectangle.Y, rectangle.Width - 8, rectangle.Height), color);
		batch.Draw(PixelTexture, new Rectangle(rectangle.X, rectangle.Y + 4, rectangle.Width, rectangle.Height - 8), color);
		batch.Draw(PixelTexture, new Rectangle(bounds.X + 4, bounds.Y, bounds.Width - 8, bounds.Height), color2);
		batch.Draw(PixelTexture, new Rectangle(bounds.X, bounds.Y + 4, bounds.Width, bounds.Height - 8), color2);
		// Adds a faint 6% glow wash inset 4 px horizontally and 1 px vertically.
		batch.Draw(PixelTexture, new Rectangle(bounds.X + 4, bounds.Y + 1, bounds.Width - 8, bounds.Height - 2), glowColor * 0.06f);
	}

	private void DrawDivider(SpriteBatch batch, Vector2 position, int width, string caption = null)
	{
		DrawContext context = default(DrawContext);
		context.Batch = batch;
		context.Owner = this;
		// The line spans 30 px less than the width passed in.
		int lineWidth = width - 30;
		context.Y = (int)position.Y;
		// The divider colour is the accent colour moved 40% toward the border colour.
		context.Tint = Color.Lerp(accentColor, BorderColor, 0.4f);
		UnderlineStyle style = default(UnderlineStyle);
		if (!string.IsNullOrEmpty(caption))
		{
			Vector2 vector = font.MeasureString(caption) * 0.8f;
			// Each side segment gets half of what remains after the caption and a 20 px gap. For
			// example, width 230 gives lineWidth 200, and a caption 60 px wide after scaling gives
			// segments of 60. The right segment then starts at X+140 and the caption at X+70.
			style.Width = (lineWidth - (int)vector.X - 20) / 2;
			int num = (int)position.X;
			int num2 = (int)position.X + style.Width + (int)vector.X + 20;
			DrawUnderline(num, ref context, ref style);
			DrawUnderline(num2, ref context, ref style);
			style.Tint = Color.Lerp(context.Tint, Color.White, 0.5f) * 0.9f;
			// The two bullets sit 4 px inside the gaps on either side of the caption, in a lighter
			// version of the line tint.
			DrawBullet((float)num + (float)style.Width + 4f, ref context, ref style);
			DrawBullet((float)num2 - 4f, ref context, ref style);
			Vector2 textPosition = new Vector2(position.X + (float)style.Width + 10f, position.Y);
			// Outlines the caption the same way as DrawOutlinedText, but at 0.8 scale so it
			// matches the width measured above.
			for (int i = 0; i < 4; i++)
			{
				Vector2 vector2 = i switch
				{
					0 => new Vector2(-1f, 0f), 
					1 => new Vector2(1f, 0f), 
					2 => new Vector2(0f, -1f), 
					_ => new Vector2(0f, 1f), 
				};
				context.Batch.DrawString(font, caption, textPosition + vector2, Color.Black * 0.85f, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
			}
			context.Batch.DrawString(font, caption, textPosition, Color.Lerp(BorderColor, Color.White, 0.25f), 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
		}
		else
		{
			// Without a caption, the divider is a 1 px tinted line with a 50% black line one pixel
			// below it as a shadow.
			context.Batch.Draw(PixelTexture, new Rectangle((int)position.X, context.Y + 1, lineWidth, 1), Color.Black * 0.5f);
			context.Batch.Draw(PixelTexture, new Rectangle((int)position.X, context.Y, lineWidth, 1), context.Tint * 0.45f);
		}
	}
}
