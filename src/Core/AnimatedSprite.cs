using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core;

public class AnimatedSprite
{
    private const float ActiveFrameInterval = 0.07f; // frame interval of every sheet but the idle one

    private const float IdleFrameInterval = 0.09f; // idle sheet frame interval

    private const float DefaultPlayDuration = 1.1f; // default duration of a single play pass

    private const float FastSpeedThreshold = 300f; // speed from which the fast moving sheet is used

    private readonly int index; // sprite set index

    private readonly SpriteSetData spriteSet;

    private AnimationState state;

    private string currentSheet; // sheet currently being played

    private int frame; // frame index within the current sheet

    private float frameTimer; // accumulated time toward the next frame

    private int direction; // direction index (0..15)

    // Override action state; null when no action is playing.
    private string overrideSheet;

    private float overrideDuration; // total action duration in seconds

    private float overrideElapsed; // elapsed time within the current action

    private bool overrideLoops; // true => repeat the action until it is cleared; false => one pass

    private float playElapsed; // elapsed seconds of the current play pass

    private Vector2 position;

    public int Index
    {
        get { return this.index; }
    }

    public int Direction
    {
        get { return this.direction; }
    }

    public bool IsPlaying
    {
        get { return this.state == AnimationState.Playing; }
    }

    public float DirectionAngle
    {
        get { return this.spriteSet.ValueAt(this.direction); }
    }

    // 0..1 progress of the current play pass; 0 when not playing.
    public float Progress
    {
        get
        {
            if (this.state != AnimationState.Playing)
            {
                return 0f;
            }
            // The 0.05 floor keeps a zero or tiny playDuration from dividing toward infinity; e.g.
            // 0.55 s into a 1.1 s pass gives 0.5.
            return Math.Clamp(this.playElapsed / Math.Max(0.05f, this.playDuration), 0f, 1f);
        }
    }

    // Whether an override action is currently playing.
    public bool HasOverride
    {
        get { return this.overrideSheet != null; }
    }

    public SpriteSetData Sheet
    {
        get { return this.spriteSet; }
    }

    public float Scale
    {
        get { return this.spriteSet.PixelScale; }
    }

    private float playDuration = 1.1f;

    public AnimatedSprite(int index)
    {
        this.index = index;
        this.spriteSet = SpriteCache.Sprites[index];
        this.currentSheet = this.spriteSet.TitleKey;
        this.direction = this.spriteSet.NearestIndex(180f);
        SpriteCache.QueueSpriteFiles(index);
    }

    public Vector2 Position
    {
        get { return this.position; }
        private set { this.position = value; }
    }

    public void FaceTowards(Vector2 target)
    {
        // A zero target leaves Position unchanged, and a near-zero target (squared length under
        // 0.01) also keeps the current direction, since its angle would be meaningless.
        if (target != Vector2.Zero)
        {
            this.Position = target;
        }
        if (target.LengthSquared() < 0.01f)
        {
            return;
        }
        this.direction = this.spriteSet.NearestIndex(SpriteCache.AngleDegrees(target));
    }

    // Pin the frame to a fixed direction index.
    public void SetDirection(int value)
    {
        // Wraps any integer into 0..15, negatives included: -1 becomes 15 and 17 becomes 1.
        this.direction = (value % 16 + 16) % 16;
    }

    public void Restart()
    {
        // Picks a random event sheet; EventNames must not be empty or Next(0) yields 0 and the
        // index throws.
        this.currentSheet = this.spriteSet.EventNames[GameSession.GetInstance().random.Next(this.spriteSet.EventNames.Length)];
        this.state = AnimationState.Playing;
        this.frame = 0;
        this.frameTimer = 0f;
        this.playElapsed = 0f;
        this.playDuration = 1.1f;
    }

    public void StartMoving(Vector2 target, float duration = 1.1f)
    {
        this.FaceTowards(target);
        this.currentSheet = this.spriteSet.EventNames[GameSession.GetInstance().random.Next(this.spriteSet.EventNames.Length)];
        this.state = AnimationState.Playing;
        this.frame = 0;
        this.frameTimer = 0f;
        this.playElapsed = 0f;
        // The 0.1 s floor keeps the per-frame interval in Update above zero, so its while loop
        // always ends.
        this.playDuration = Math.Max(0.1f, duration);
    }

    // Play the sheet 'sheet' as an override action spanning 'duration' seconds, then return to idle.
    public void PlayOverride(string sheet, float duration, bool loop = false)
    {
        this.overrideSheet = sheet;
        this.overrideDuration = Math.Max(0.1f, duration);
        this.overrideElapsed = 0f;
        this.overrideLoops = loop;
        // State is reset to Idle so that, once the override clears, Update falls through to the
        // speed-based idle or moving sheet instead of resuming a play pass.
        this.state = AnimationState.Idle;
        this.currentSheet = sheet;
        this.frame = 0;
        this.frameTimer = 0f;
    }

    // Stop the current override action and return to idle.
    public void ClearOverride()
    {
        if (this.overrideSheet == null)
        {
            return;
        }
        this.overrideSheet = null;
        this.currentSheet = this.spriteSet.TitleKey;
        this.state = AnimationState.Idle;
        this.frame = 0;
        this.frameTimer = 0f;
    }

    public void Update(float elapsed, float speed)
    {
        // An override action spreads its frames over the whole action, then returns to idle.
        if (this.overrideSheet != null)
        {
            FrameTextureCache cache = SpriteCache.GetEntry(this.index, this.overrideSheet);
            int frameCount = Math.Max(1, cache.EnsureWidth());
            // Looping actions replay their frames until cleared; one-shots end after a single pass.
            this.overrideElapsed += elapsed;
            // A looping action subtracts one duration instead of zeroing, so time past the
            // boundary carries into the next pass.
            if (this.overrideElapsed >= this.overrideDuration)
            {
                if (this.overrideLoops) { this.overrideElapsed -= this.overrideDuration; }
                else { this.ClearOverride(); return; }
            }
            // Frames are spread evenly over the action: with 8 frames over 0.8 s, 0.35 s elapsed
            // gives frame 3. The Min keeps the exact end from indexing frame 8.
            this.frame = Math.Min(frameCount - 1, (int)(this.overrideElapsed / this.overrideDuration * frameCount));
            return;
        }

        int sheetFrames = SpriteCache.GetEntry(this.index, this.currentSheet).EnsureWidth();
        if (this.state == AnimationState.Playing)
        {
            this.frameTimer += elapsed;
            this.playElapsed += elapsed;
            // The pass's frames share its duration evenly, e.g. 1.1 s over 11 frames gives 0.1 s
            // per frame.
            float interval = this.playDuration / Math.Max(1, sheetFrames);
            // A long elapsed step can advance several frames at once; the loop stops at the
            // sheet's end and drops back to the idle sheet.
            while (this.frameTimer >= interval)
            {
                this.frameTimer -= interval;
                this.frame++;
                if (this.frame >= sheetFrames)
                {
                    this.state = AnimationState.Idle;
                    this.currentSheet = this.spriteSet.TitleKey;
                    this.frame = 0;
                    break;
                }
            }
            // A pass that just ended falls through in the same call so the speed-based sheet is
            // chosen without a one-frame gap.
            if (this.state == AnimationState.Playing)
            {
                return;
            }
        }
        // Speeds up to 1 count as standing still; from 300 the fast moving sheet (FooterKey)
        // replaces the normal one.
        bool moving = speed > 1f;
        string text = (!moving) ? this.spriteSet.TitleKey : ((speed < 300f) ? this.spriteSet.SubtitleKey : this.spriteSet.FooterKey);
        // Frame and timer reset only when the sheet changes, so a steady speed keeps the loop
        // running smoothly.
        if (text != this.currentSheet)
        {
            this.currentSheet = text;
            this.state = (moving ? AnimationState.Override : AnimationState.Idle);
            this.frame = 0;
            this.frameTimer = 0f;
            sheetFrames = SpriteCache.GetEntry(this.index, this.currentSheet).EnsureWidth();
        }
        float num = ((this.currentSheet == this.spriteSet.TitleKey) ? 0.09f : 0.07f);
        this.frameTimer += elapsed;
        while (this.frameTimer >= num)
        {
            this.frameTimer -= num;
            // Idle and moving sheets loop; Max guards against a sheet reporting zero frames before
            // it is loaded.
            this.frame = (this.frame + 1) % Math.Max(1, sheetFrames);
        }
    }

    private enum AnimationState : int
    {
        Idle,
        Override,
        Playing,
    }

    // Unscaled pixel size of one frame cell of the current sheet.
    public Vector2 FrameSize
    {
        get
        {
            FrameTextureCache cache = SpriteCache.GetEntry(this.index, this.currentSheet);
            cache.EnsureWidth();
            return new Vector2(cache.GetOffsetX(), cache.GetOffsetY());
        }
    }

    // Draw the current frame centred at 'position', scaled so its width is 'size' pixels.
    // 'heightScale' stretches the frame vertically while its top edge stays in place.
    public void Draw(SpriteBatch spriteBatch, Vector2 position, float size, Color? tint = null, float heightScale = 1f)
    {
        var (texture2D, cache, frameIndex) = this.GetFrameInfo();
        AnimatedSprite.DrawFrame(spriteBatch, texture2D, cache, frameIndex, position, size, tint ?? Color.White, heightScale);
    }

    public (Texture2D Texture, FrameTextureCache Cache, int Frame) GetFrameInfo()
    {
        FrameTextureCache cache = SpriteCache.GetEntry(this.index, this.currentSheet);
        return (cache.GetFrame(this.direction), cache, this.frame);
    }

    internal static void DrawFrame(SpriteBatch spriteBatch, Texture2D texture, FrameTextureCache cache, int frameIndex, Vector2 position, float size, Color tint, float heightScale)
    {
        int cellWidth = cache.GetOffsetX();
        int cellHeight = cache.GetOffsetY();
        // The frame index is clamped so a stale index from a longer sheet never reads outside the
        // texture.
        frameIndex = Math.Clamp(frameIndex, 0, Math.Max(0, cache.GetWidth() - 1));
        // Frames are laid out row by row with GetHeight() cells per row; e.g. 4 per row makes
        // frame 5 row 1, column 1.
        Rectangle value = new Rectangle(frameIndex % cache.GetHeight() * cellWidth, frameIndex / cache.GetHeight() * cellHeight, cellWidth, cellHeight);
        float scale = size / (float)cellWidth;
        Vector2 origin = new Vector2((float)cellWidth / 2f, (float)cellHeight / 2f);
        Vector2 drawPosition = position;
        if (heightScale != 1f)
        {
            // The origin is the cell centre, so stretching would grow both ways; moving down by
            // half the extra height keeps the top edge fixed. With a 64 px cell at scale 1 and
            // heightScale 1.5 the shift is 16 px.
            drawPosition.Y += (heightScale - 1f) * (float)cellHeight * scale / 2f;
        }
        spriteBatch.Draw(texture, drawPosition, value, tint, 0f, origin, new Vector2(scale, scale * heightScale), SpriteEffects.None, 0f);
    }
}
