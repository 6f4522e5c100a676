/*
 * Draws a bottom-of-screen inspection panel for one Enemy that slides up and down as a reveal
 * value eases toward a target. Show and Hide set the unit and that target. Update must run each
 * frame before Draw: it hides the panel once the unit stops being alive, steps the reveal and
 * recomputes the rectangles Draw reads. Draw paints the backdrop, then the sprite frame, then the
 * identity column (tags, health meter, stat chips), then the description column (element lines,
 * lore). Most strings are cached beside the values they were built from, and all text passes
 * through Sanitize so characters the font lacks become '?'.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

using App.Strings;

using Core;

using EvvaBex;

using Effects2;

using Menus;

namespace App.Rendering;

/// <summary>
/// The unit inspection panel along the bottom of the screen: a big sprite, identity, stats and description.
/// The owner supplies the font and a 1x1 white texture.
/// Opens on <see cref="Show"/>, closes on <see cref="Hide"/> or if the displayed unit is gone.
/// </summary>
public class UnitInfoPanel
{
    /// <summary>
    /// Widest the panel's content gets.
    /// </summary>
    private const int MaxContentWidth = 1280;

    /// <summary>
    /// The only font for all text; its Characters list also decides what Sanitize keeps.
    /// </summary>
    private readonly SpriteFont _font;
    /// <summary>
    /// Tinted per call for every fill, border, bar and bullet, so all flat shapes are this one
    /// texture times a color.
    /// </summary>
    private readonly Texture2D _pixel;

    /// <summary> The unit currently on show, or null while closed. </summary>
    private Enemy _unit;

    /// <summary> Current and target reveal progress in [0,1]. </summary>
    private float _reveal, _revealTarget;

    /// <summary> Panel rectangle, sprite frame and the two text columns. </summary>
    private Rectangle _panelRect, _spriteRect, _infoRect, _descriptionRect;

    /// <summary> Values no real element or special has, so the first lookup always builds its text. </summary>
    private const ElementType NoElement = (ElementType)(-1);

    /// <summary>
    /// Cast from -1 for the same reason as NoElement, so the first headline lookup never matches a
    /// real special type.
    /// </summary>
    private const Enemy.SpecialType NoSpecial = (Enemy.SpecialType)(-1);

    private readonly Color _panelTop = new(22, 30, 52);
    private readonly Color _panelBottom = new(9, 13, 24);
    private readonly Color _frameColor = new(64, 132, 222);
    private readonly Color _highlight = new(120, 205, 255);
    private readonly Color _insetFill = new(16, 22, 40);
    private readonly Color _chipFill = new(28, 38, 62);
    private readonly Color _mutedText = new(150, 165, 195);

    /// <summary> The rendered strings, each kept with the values it was built from - the panel draws every frame it's open. </summary>
    private string _nameLabel;

    /// <summary>
    /// Both keys start at NoElement and the label starts null, so the first GetNameLabel call
    /// always builds the text.
    /// </summary>
    private ElementType _nameLabelPrimary = NoElement, _nameLabelSecondary = NoElement;

    private string _headline;
    private ElementType _headlineElement = NoElement;
    private Enemy.SpecialType _headlineSpecial = NoSpecial;
    /// <summary>
    /// The headline keys include plain bools whose defaults could equal real values, so
    /// _headlineReady is the only guard that forces the first build.
    /// </summary>
    private bool _headlineMarked, _headlineRanked, _headlineReady;

    private string _assigneeText;
    private Color _assigneeColor;
    /// <summary>
    /// The local player's Level is part of the key because DescribeAssignee compares the unit's
    /// Lane against it; a change on either side rebuilds the tag.
    /// </summary>
    private int _assigneeId = int.MinValue, _playerId = int.MinValue;

    private string _rankTag;
    private int _rankTagKey = int.MinValue;
    private string _rankLine;
    private int _rankLineKey = int.MinValue;

    private string _meterText;
    /// <summary>
    /// long.MinValue keys make a mismatch with real health values on first use, though the null
    /// text check forces that build anyway.
    /// </summary>
    private long _meterCurrent = long.MinValue, _meterMaximum = long.MinValue;

    private string _powerText;
    private long _powerValue = long.MinValue;
    private string _armorText;
    private int _armorValue = int.MinValue;
    private string _rateText;
    /// <summary>
    /// Float keys are compared with Equals, which treats NaN as equal to NaN, so the null-text or
    /// ready-flag check is what forces the first build rather than the NaN start value.
    /// </summary>
    private float _rateValue = float.NaN;
    private string _rewardText;
    private long _rewardBase = long.MinValue, _rewardTotal = long.MinValue;
    private string _chanceText;
    private float _chanceValue = float.NaN;
    /// <summary>
    /// Needed because _chanceValue is compared with Equals and could otherwise match a stale NaN.
    /// </summary>
    private bool _chanceReady;
    private string _regenText;
    private int _regenValue = int.MinValue;
    private string _durationText;
    private float _durationValue = float.NaN;
    private bool _durationReady;
    private string _countText;
    private int _countValue = int.MinValue;

    private LoreKey _loreKey;
    /// <summary>
    /// Left false after a lookup made with no active level, so the next call tries again instead of
    /// keeping the empty placeholder.
    /// </summary>
    private bool _loreReady;

    /// <summary> The chip grid's entries for this frame - a field so the display doesn't allocate a list every frame. </summary>
    private readonly List<(Texture2D Icon, string Label, string Value, Color Color)> _chips = new(8);

    /// <summary> The lore lines of the unit on show - same reason. </summary>
    private readonly List<string> _loreLines = [];

    /// <summary> The element detail line per element id, built once. </summary>
    private static readonly string[] ElementDetails = new string[16];

    /// <param name="font">The font used for all the panel's text.</param>
    /// <param name="whitePixel">A 1x1 white texture, used as the tint base for all the panel's fills.</param>
    public UnitInfoPanel(SpriteFont font, Texture2D whitePixel)
    {
        _font = font;
        _pixel = whitePixel;
    }

    /// <summary> True while a unit is on show and still there. </summary>
    public bool IsVisible => _unit != null && _unit.IsAlive();

    /// <summary> The unit currently on show, or null. </summary>
    public Enemy CurrentUnit => _unit;

    /// <summary>
    /// Opens the inspection panel on a unit; it slides in over the next frames.
    /// </summary>
    public void Show(Enemy unit)
    {
        // The reveal is not reset, so switching units while open shows the new one at once with no
        // slide. Caches are keyed by values rather than by unit, so text with equal values is
        // reused across units.
        _unit = unit;
        _revealTarget = 1f;
    }

    /// <summary>Starts the panel's close animation.</summary>
    public void Hide()
    {
        // Clearing _unit makes IsVisible false immediately, so Draw returns early from the next
        // frame; the reveal still eases back to 0, so a later Show slides in from below.
        _unit = null;
        _revealTarget = 0f;
    }

    /// <returns>True if <paramref name="point"/> is over the currently visible panel.</returns>
    public bool ContainsPoint(Point point)
    {
        // The 0.05 threshold keeps a barely revealed panel, still mostly off screen, from taking
        // clicks.
        return IsVisible && _reveal > 0.05f && _panelRect.Contains(point);
    }

    /// <summary> Advances the reveal animation and notices when the displayed unit is gone. </summary>
    public void Update(GameTime gameTime)
    {
        // This runs before the reveal step, so a dead unit starts closing on the same frame it is
        // noticed.
        if (_unit != null && !_unit.IsAlive())
        {
            Hide();
        }

        //Slides in and out in about a sixth of a second
        var step = (float)gameTime.ElapsedGameTime.TotalSeconds * 6f;

        // Step is elapsed seconds times 6, so a full 0 to 1 slide takes about a sixth of a second;
        // at 60 fps that is 0.1 per frame. Min and Max clamp to the target so it never overshoots
        // or oscillates.
        if (_reveal < _revealTarget)
        {
            _reveal = Math.Min(_revealTarget, _reveal + step);
        }
        else if (_reveal > _revealTarget)
        {
            _reveal = Math.Max(_revealTarget, _reveal - step);
        }

        // Rectangles are rebuilt every update because both screen size and reveal can change; Draw
        // only reads them, so it depends on Update having run first.
        LayoutRects();
    }

    /// <summary>
    /// Computes the panel and its columns for the current screen size and reveal progress.
    /// </summary>
    private void LayoutRects()
    {
        var screenW = GameSession.GetInstance().ScreenWidth;
        var screenH = GameSession.GetInstance().ScreenHeight;
        var margin = 16;
        var width = screenW - margin * 2;
        // Height is 34% of the screen, capped at 220: a 1080 px tall screen gives 220, a 600 px
        // one gives 204.
        var height = Math.Min(220, (int)(screenH * 0.34f));

        var rectX = margin;
        var rectY = screenH - height - margin;

        // Quadratic ease-out: reveal 0.5 gives eased 0.75, so the panel moves fast at first and
        // settles gently.
        var eased = 1f - (1f - _reveal) * (1f - _reveal);
        // At reveal 0 the offset is height plus margin, which places the panel's top exactly at
        // the screen bottom; with height 220 and reveal 0.5 the offset is 0.25 * 236 = 59 px.
        var resultY = (int)((1f - eased) * (height + margin));

        _panelRect = new Rectangle(rectX, rectY + resultY, width, height);

        //The big sprite: square, inset, left-centered
        var pad = 16;
        var textX = pad + 6;
        var textWidth = _panelRect.Width - textX - pad;
        // Content is capped at 1280 px and centered: on a 1920 px screen the panel is 1888 wide,
        // textWidth is 1850, and the content starts (1850 - 1280) / 2 = 285 px further right.
        var textW = Math.Min(textWidth, 1280);
        var textLeft = _panelRect.X + textX + (textWidth - textW) / 2;
        var innerTop = height - pad * 2;

        // With height 220 the sprite square is 220 - 32 - 22 = 166 px.
        var size = innerTop - 22; //leave a strip for the name under the sprite

        _spriteRect = new Rectangle(textLeft, _panelRect.Y + pad, size, size);

        //Two text columns to the right of the sprite.
        var colWidth = (int)(textW * 0.34f);

        // The description column takes the right 34% of the content width, about 435 px when
        // content is 1280 wide.
        _descriptionRect = new Rectangle(textLeft + textW - colWidth, _panelRect.Y + pad, colWidth, height - pad * 2);
        var col1X = _spriteRect.Right + pad + 6;

        // The info column fills whatever lies between the sprite and the description column, less
        // padding.
        _infoRect = new Rectangle(col1X, _panelRect.Y + pad, _descriptionRect.X - pad - col1X, height - pad * 2);
    }

    /// <summary>
    /// Draws the whole panel: backdrop and border, the sprite frame with the element label, and two text
    /// columns (identity and stats; description).
    /// </summary>
    public void Draw(SpriteBatch spriteBatch)
    {
        // Hidden, or revealed under 1%, draws nothing; this also keeps Draw from running on
        // rectangles Update has not laid out yet.
        if (!IsVisible || _reveal <= 0.01f)
        {
            return;
        }

        // Units with no primary element fall back to the panel highlight color for their accent.
        var accent = _unit.GetPrimaryElement() != ElementType.None ? ElementSpread.ElementColor(_unit.GetPrimaryElement()) : _highlight;

        // The shadow is drawn first and offset 4 by 5 px, so only its right and bottom edges show
        // past the gradient.
        spriteBatch.Draw(_pixel, new Rectangle(_panelRect.X + 4, _panelRect.Y + 5, _panelRect.Width, _panelRect.Height), Color.Black * 0.35f);
        DrawGradient(spriteBatch, _panelRect, _panelTop, _panelBottom);
        DrawBorder(spriteBatch, _panelRect, 2, _frameColor * 0.9f);
        // The top strip and the left accent bar are drawn after the border so they sit over it.
        spriteBatch.Draw(_pixel, new Rectangle(_panelRect.X, _panelRect.Y, _panelRect.Width, 3), _highlight);
        spriteBatch.Draw(_pixel, new Rectangle(_panelRect.X, _panelRect.Y, 5, _panelRect.Height), accent);

        // Later calls draw over earlier ones, so this order sets the layering of the three
        // regions.
        DrawSpriteFrame(spriteBatch, accent);
        DrawIdentity(spriteBatch, accent);
        DrawStats(spriteBatch, accent);
    }

    /// <summary> The sprite frame with the unit drawn inside and its element label centered under it. </summary>
    /// <param name="accent">The element accent of the unit.</param>
    private void DrawSpriteFrame(SpriteBatch spriteBatch, Color accent)
    {
        var frame = _spriteRect;
        // Inflate grows the copy 5 px on every side, so the dim accent fill shows as a 5 px ring
        // around the inset.
        frame.Inflate(5, 5);
        spriteBatch.Draw(_pixel, frame, accent * 0.35f);
        spriteBatch.Draw(_pixel, _spriteRect, _insetFill);
        DrawBorder(spriteBatch, _spriteRect, 2, accent);

        var center = new Vector2(_spriteRect.Center.X, _spriteRect.Center.Y);

        // The sprite is sized to 84% of the frame width so it stays inside the 2 px border.
        _unit.DrawSprite(spriteBatch, center, _spriteRect.Width * 0.84f, Color.White);
        // The label sits 4 px under the frame, in the 22 px strip LayoutRects left below the
        // sprite square.
        DrawCenteredText(spriteBatch, GetNameLabel(), new Vector2(_spriteRect.Center.X, _spriteRect.Bottom + 4), accent, 0.8f);
    }

    /// <summary> The middle column: headline, tags, health meter, then the stat chips. </summary>
    /// <param name="accent">The element accent of the unit.</param>
    private void DrawIdentity(SpriteBatch spriteBatch, Color accent)
    {
        // The texture set may be null; the ?. calls below then give null icons and the chips are
        // drawn without them.
        var assets = GameSession.GetInstance().textures;

        var x = _infoRect.X;
        var y = _infoRect.Y;

        // The five-argument DrawText overload draws shadowed plain text; the four-argument one
        // draws a pill and returns its width.
        DrawText(spriteBatch, GetHeadline(), new Vector2(x, y), accent, 1.4f);
        y += (int)(_font.LineSpacing * 1.4f) + 4;

        // Must run before the next line, which reads _assigneeText and _assigneeColor.
        ResolveAssignee();

        var chipX = x;
        // Tags are chained along one row: each pill returns its width, and the next starts 8 px
        // after it.
        var assigneeWidth = DrawText(spriteBatch, _assigneeText, new Vector2(chipX, y), _assigneeColor);

        chipX += assigneeWidth + 8;

        if (_unit.HasTier())
        {
            chipX +=
                DrawText(spriteBatch, GetRankTag(), new Vector2(chipX, y), new Color(230, 170, 60)) + 8;
        }

        if (_unit.GetIsBoss())
        {
            chipX += DrawText(
                         spriteBatch,
                         StringTable.ajp(),
                         new Vector2(chipX, y),
                         new Color(210, 90, 70)
                     ) +
                     8;
        }

        if (_unit.GetSpecialType() != Enemy.SpecialType.None)
        {
            chipX +=
                DrawText(
                    spriteBatch,
                    SpecialLabel(_unit.GetSpecialType()),
                    new Vector2(chipX, y),
                    new Color(150, 110, 200)
                ) +
                8;
        }

        // Moves below the tag row; pills are 0.72-scale text plus 6 px of padding, so this leaves
        // a small gap under them.
        y += (int)(_font.LineSpacing * 0.8f) + 14;

        if (_unit.HasTier())
        {
            spriteBatch.DrawString(
                _font,
                GetRankLine(),
                new Vector2(x, y),
                new Color(230, 200, 130),
                0f,
                Vector2.Zero,
                0.8f,
                SpriteEffects.None,
                0f
            );

            y += (int)(_font.LineSpacing * 0.8f) + 6;
        }

        // The meter and the divider above the chips are both capped at 300 px wide.
        var descWidth = Math.Min(_infoRect.Width, 300);

        // DrawMeter turns these two values into the fill fraction and the centered number text.
        DrawMeter(spriteBatch, new Rectangle(x, y, descWidth, 18), _unit.get_Health(), _unit.MaxHealth);
        y += 28;

        //The stat grid: an icon for the stats that have one, optional stats only when they apply.
        var chips = _chips;

        // The list is cleared and refilled each frame, reusing its storage; capacity 8 covers the
        // four fixed chips plus the four optional ones.
        chips.Clear();
        chips.Add((assets?.GetSprite10(), StringTable.Do(), GetPowerText(), new Color(231, 96, 80)));
        chips.Add((assets?.GetSprite13(), StringTable.ajQ(), GetRateText(), new Color(120, 190, 255)));
        chips.Add((null, StringTable.ajq(), GetArmorText(), new Color(150, 220, 255)));
        chips.Add((assets?.GetSprite09(), StringTable.DR(), GetRewardText(), new Color(200, 205, 215)));

        // Each optional chip is added only when its value is positive, so zero or negative values
        // leave the chip out entirely.
        if (_unit.Weight > 0)
        {
            chips.Add((assets?.GetSprite14(), StringTable.Dp(), GetChanceText(), new Color(234, 143, 0)));
        }

        if (_unit.BonusScore > 0)
        {
            chips.Add((null, StringTable.ajR(), GetRegenText(), new Color(120, 220, 140)));
        }

        if (_unit.GetEtherealBonus() > 0)
        {
            chips.Add((null, StringTable.ajr(), GetDurationText(), new Color(120, 220, 140)));
        }

        if (_unit.Resistance > 0)
        {
            chips.Add((null, StringTable.ajS(), GetCountText(), new Color(220, 180, 120)));
        }

        // A 1 px divider 4 px above the grid, as wide as the meter.
        spriteBatch.Draw(_pixel, new Rectangle(x, y - 4, Math.Min(_infoRect.Width, 300), 1), _frameColor * 0.4f);

        // The info column's bottom bounds the grid; chips that would fall past it are dropped.
        DrawChipGrid(spriteBatch, chips, x, y, _infoRect.Width, _infoRect.Bottom);
    }

    /// <summary> The element name(s) under the sprite, rebuilt only when the elements change. </summary>
    private string GetNameLabel()
    {
        var primary = _unit.GetPrimaryElement();
        var secondary = _unit.GetSecondaryElement();

        // Rebuilds only when either element differs from the cached pair.
        if (_nameLabel != null && _nameLabelPrimary == primary && _nameLabelSecondary == secondary)
        {
            return _nameLabel;
        }

        // No primary element gives a fixed string; two different elements are joined with the DA
        // separator; a secondary equal to the primary is shown once.
        _nameLabel = primary == ElementType.None
            ? StringTable.ajs()
            : secondary != ElementType.None && secondary != primary
                ? ElementLabel(primary) + StringTable.DA() + ElementLabel(secondary)
                : ElementLabel(primary);

        _nameLabelPrimary = primary;
        _nameLabelSecondary = secondary;

        return _nameLabel;
    }

    /// <summary> The headline, rebuilt only when the values it shows change. </summary>
    private string GetHeadline()
    {
        var element = _unit.GetPrimaryElement();
        var special = _unit.GetSpecialType();
        var marked = _unit.GetIsBoss();
        var ranked = _unit.HasTier();

        // All four inputs BuildHeadline reads are compared, so a change in any of them rebuilds
        // the text.
        if (_headlineReady &&
            _headlineElement == element &&
            _headlineSpecial == special &&
            _headlineMarked == marked &&
            _headlineRanked == ranked)
        {
            return _headline;
        }

        _headline = BuildHeadline();
        _headlineElement = element;
        _headlineSpecial = special;
        _headlineMarked = marked;
        _headlineRanked = ranked;
        _headlineReady = true;

        return _headline;
    }

    /// <summary> Refreshes the assignee tag when the unit's assignee or the player changes. </summary>
    private void ResolveAssignee()
    {
        // Reads the same two values DescribeAssignee compares, so the cache key matches what the
        // text depends on.
        var assigneeId = _unit.Lane;
        var playerId = GameSession.GetInstance().LocalPlayer.Level;

        if (_assigneeText != null && _assigneeId == assigneeId && _playerId == playerId)
        {
            return;
        }

        var (text, color) = DescribeAssignee();

        _assigneeText = text;
        _assigneeColor = color;
        _assigneeId = assigneeId;
        _playerId = playerId;
    }

    private string GetRankTag()
    {
        // The key is the current tier while the text shows GetNextTier; a new string is built only
        // when GetTier changes.
        var key = _unit.GetTier();

        if (_rankTag == null || _rankTagKey != key)
        {
            _rankTag = $"{StringTable.ajT()}{_unit.GetNextTier()}";
            _rankTagKey = key;
        }

        return _rankTag;
    }

    private string GetRankLine()
    {
        var rank = _unit.GetTier();

        if (_rankLine == null || _rankLineKey != rank)
        {
            // One of two fragments is chosen depending on whether rank equals 1; the rest of the
            // line is fixed fragments around the rank and the next tier.
            _rankLine =
                $"{StringTable.ajt()}{rank}{StringTable.ajU()}{(rank == 1 ? StringTable.t() : StringTable.Is())}{StringTable.FJ()}{_unit.GetNextTier()}{StringTable.aju()}";

            _rankLineKey = rank;
        }

        return _rankLine;
    }

    private string GetPowerText()
    {
        // Rebuilt only when BaseDamage changes; ToString uses the current culture.
        var value = _unit.BaseDamage;

        if (_powerText == null || _powerValue != value)
        {
            _powerText = value.ToString();
            _powerValue = value;
        }

        return _powerText;
    }

    private string GetArmorText()
    {
        // The text shown is BaseSpeed, cached by its int value.
        var value = _unit.BaseSpeed;

        if (_armorText == null || _armorValue != value)
        {
            _armorText = value.ToString();
            _armorValue = value;
        }

        return _armorText;
    }

    private string GetRateText()
    {
        var value = _unit.CurrentAttackInterval();

        // Equals instead of != so that a NaN interval compares equal to a cached NaN and is not
        // rebuilt every frame.
        if (_rateText == null || !_rateValue.Equals(value))
        {
            _rateText = TimeFormatter.FormatRate(value);
            _rateValue = value;
        }

        return _rateText;
    }

    private string GetRewardText()
    {
        var baseValue = _unit.GetLastHitTick();
        var total = _unit.NetValue();

        if (_rewardText == null || _rewardBase != baseValue || _rewardTotal != total)
        {
            // If the totals match only the base is shown; otherwise both appear, e.g. base 10 and
            // total 15 give 10, the FJ fragment, 15, then the cd fragment.
            _rewardText = total == baseValue
                ? baseValue.ToString()
                : $"{baseValue}{StringTable.FJ()}{total}{StringTable.cd()}";

            _rewardBase = baseValue;
            _rewardTotal = total;
        }

        return _rewardText;
    }

    private string GetChanceText()
    {
        var value = _unit.Weight;

        if (!_chanceReady || !_chanceValue.Equals(value))
        {
            // Weight is scaled by 100 before formatting: 0.25 becomes 25, formatted with the DS
            // format string and followed by the Dq suffix.
            _chanceText = $"{(value * 100f).ToString(StringTable.DS())}{StringTable.Dq()}";
            _chanceValue = value;
            _chanceReady = true;
        }

        return _chanceText;
    }

    private string GetRegenText()
    {
        var value = _unit.BonusScore;

        if (_regenText == null || _regenValue != value)
        {
            // Uses the same Dq suffix as the chance chip, appended to the integer value.
            _regenText = $"{value}{StringTable.Dq()}";
            _regenValue = value;
        }

        return _regenText;
    }

    private string GetDurationText()
    {
        var value = _unit.GetEtherealBonus();

        if (!_durationReady || !_durationValue.Equals(value))
        {
            // Formatted with the DQ format string and followed by the aHf suffix.
            _durationText = $"{value.ToString(StringTable.DQ())}{StringTable.aHf()}";
            _durationValue = value;
            _durationReady = true;
        }

        return _durationText;
    }

    private string GetCountText()
    {
        var value = _unit.Resistance;

        if (_countText == null || _countValue != value)
        {
            // Shown as the plain integer, cached by value.
            _countText = value.ToString();
            _countValue = value;
        }

        return _countText;
    }

    /// <summary> The display name of an element. </summary>
    private static string ElementLabel(ElementType element)
    {
        // Unlisted values fall back to the enum's ToString, which for a value with no named member
        // is its number.
        return element switch
        {
            ElementType.None => StringTable.et(),
            ElementType.Fire => StringTable.bg(),
            ElementType.Ice => StringTable.bf(),
            ElementType.Poison => StringTable.bI(),
            ElementType.Lightning => StringTable.eU(),
            ElementType.Radiation => StringTable.bQ(),
            ElementType.Energy => StringTable.eu(),
            ElementType.Ethereal => StringTable.eV(),
            ElementType.Spirit => StringTable.ev(),
            ElementType.Earth => StringTable.eW(),
            ElementType.Blood => StringTable.ajV(),
            ElementType.Holy => StringTable.bk(),
            _ => element.ToString(),
        };
    }

    /// <summary> The display name of a special ability. </summary>
    private static string SpecialLabel(Enemy.SpecialType special)
    {
        // Unlisted special types fall back to their enum name in upper case.
        return special switch
        {
            Enemy.SpecialType.None => StringTable.ahO(),
            Enemy.SpecialType.ShadowBlink => StringTable.ajv(),
            Enemy.SpecialType.FlameDasher => StringTable.ajW(),
            Enemy.SpecialType.Juggernaut => StringTable.Sn(),
            _ => special.ToString().ToUpperInvariant(),
        };
    }

    /// <summary> The lore text for <paramref name="key"/>, split into lines and kept until the key changes. </summary>
    private List<string> GetLoreLines(LoreKey key)
    {
        // Cached per key; the list is shared and returned directly, so callers must not keep or
        // change it across calls.
        if (_loreReady && _loreKey == key)
        {
            return _loreLines;
        }

        var spawner = GameSession.GetInstance().ActiveLevel;

        _loreLines.Clear();

        // With no active level a single empty line is returned; DrawStats skips blank lines, so
        // nothing shows, and the flag stays false so the next frame retries.
        if (spawner == null)
        {
            _loreLines.Add(string.Empty);
            _loreReady = false;

            return _loreLines;
        }

        // The active level's text for the key is split on '\n' alone, one list entry per line.
        foreach (var line in spawner.KeyLabel(key).Split('\n'))
        {
            _loreLines.Add(line);
        }

        _loreKey = key;
        _loreReady = true;

        return _loreLines;
    }

    /// <summary>
    /// Lays the chips out left to right, wrapping onto new rows, each chip exactly as wide as its
    /// icon, label and value need. Chips that would run past the column's bottom are left out.
    /// </summary>
    /// <param name="chips">The stats to show, with optional icon, label, value and accent.</param>
    private void DrawChipGrid(SpriteBatch spriteBatch, List<(Texture2D Icon, string Label, string Value, Color Color)> chips, int gridX, int gridY, int gridWidth, int screenBottom)
    {
        if (chips.Count == 0)
        {
            return;
        }

        //Label and value are vertically centered on the chip's box at their own scales.
        const int box = 25;
        const float scale = 0.56f;
        const float valueScale = 0.78f;

        // Each offset centers text of one scale in the 25 px box; the one built from scale
        // positions the label and the one built from valueScale positions the value. With
        // LineSpacing 30 they come to about 5.1 and 0.8.
        var valueY = (box - (_font.LineSpacing * scale)) / 2f + 1f;
        var labelY = (box - (_font.LineSpacing * valueScale)) / 2f;

        var x = gridX;
        var y = gridY;

        for (var i = 0; i < chips.Count; i++)
        {
            var chip = chips[i];
            var value = Sanitize(chip.Value);
            var labelWidth = _font.MeasureString(chip.Label).X * scale;
            var valueWidth = _font.MeasureString(value).X * valueScale;
            var iconWidth = chip.Icon != null ? box - 5 : 0;
            // Width is 10 px lead, a 20 px icon if present, the label, 7 px, the value, then 7 px:
            // a 40 px label and 30 px value with an icon give 114.
            var chipWidth = 10 + iconWidth + (int)labelWidth + 7 + (int)valueWidth + 7;

            // Wraps only when the chip is not already at the row start, so a chip wider than the
            // grid still gets a row of its own instead of wrapping forever.
            if (x + chipWidth > gridX + gridWidth && x > gridX)
            {
                x = gridX;
                y += box + 6;
            }

            // Stops once a row would end more than 4 px past the bottom; break drops every later
            // chip too, even narrower ones.
            if (y + box > screenBottom + 4)
            {
                break;
            }

            var rect = new Rectangle(x, y, chipWidth, box);

            // Four layers: base fill, a 6% wash of the chip color, a faint top highlight and a 3
            // px accent bar on the left.
            spriteBatch.Draw(_pixel, rect, _chipFill * 0.92f);
            spriteBatch.Draw(_pixel, rect, chip.Color * 0.06f);
            spriteBatch.Draw(_pixel, new Rectangle(rect.X, rect.Y, rect.Width, 1), Color.White * 0.07f);
            spriteBatch.Draw(_pixel, new Rectangle(rect.X, rect.Y, 3, rect.Height), chip.Color);

            // Content starts after the 3 px accent bar and 7 px padding.
            var contentX = rect.X + 3 + 7;

            if (chip.Icon != null)
            {
                spriteBatch.Draw(chip.Icon, new Rectangle(contentX, rect.Y + 5, 15, 15), Color.White);
                // Icon is 15 px plus a 5 px gap, matching the 20 px that iconWidth reserved.
                contentX += 20;
            }

            spriteBatch.DrawString(
                _font,
                chip.Label,
                new Vector2(contentX, rect.Y + valueY),
                _mutedText,
                0f,
                Vector2.Zero,
                scale,
                SpriteEffects.None,
                0f
            );

            contentX += (int)labelWidth + 7;
            // The value uses the shadowed overload at valueScale, in the chip's accent color.
            DrawText(spriteBatch, value, new Vector2(contentX, rect.Y + labelY), chip.Color, valueScale);
            x += chipWidth + 8;
        }
    }

    /// <summary> The description column: the minion header if any, the heading, the element lines and the lore lines. </summary>
    /// <param name="accent">The element accent of the unit.</param>
    private void DrawStats(SpriteBatch spriteBatch, Color accent)
    {
        spriteBatch.Draw(_pixel, _descriptionRect, _insetFill);
        DrawBorder(spriteBatch, _descriptionRect, 1, _frameColor * 0.6f);

        var textX = _descriptionRect.X + 12;
        var y = _descriptionRect.Y + 10;

        // Units whose Label has no registry entry get no minion header and start with the heading.
        var minion = MinionRegistry.Find(_unit.Label);

        if (minion != null)
        {
            spriteBatch.DrawString(
                _font,
                Sanitize(StringTable.ajw() + minion.Title),
                new Vector2(textX, y),
                Color.Lerp(minion.Color, Color.White, 0.25f),
                0f,
                Vector2.Zero,
                0.8f,
                SpriteEffects.None,
                0f
            );

            y += (int)(_font.LineSpacing * 0.8f) + 4;

            spriteBatch.Draw(
                _pixel,
                new Rectangle(textX, y, _descriptionRect.Width - 24, 1),
                minion.Color * 0.6f
            );

            y += 6;

            spriteBatch.DrawString(
                _font,
                Sanitize(minion.Text),
                new Vector2(textX, y),
                Color.White * 0.92f,
                0f,
                Vector2.Zero,
                0.72f,
                SpriteEffects.None,
                0f
            );

            y += (int)(_font.LineSpacing * 0.72f) + 3;

            spriteBatch.DrawString(
                _font,
                StringTable.ajX(),
                new Vector2(textX, y),
                minion.Color * 0.85f,
                0f,
                Vector2.Zero,
                0.72f,
                SpriteEffects.None,
                0f
            );

            y += (int)(_font.LineSpacing * 0.72f) + 10;
        }

        spriteBatch.DrawString(
            _font,
            StringTable.ajx(),
            new Vector2(textX, y),
            _highlight,
            0f,
            Vector2.Zero,
            0.8f,
            SpriteEffects.None,
            0f
        );

        y += (int)(_font.LineSpacing * 0.8f) + 4;

        spriteBatch.Draw(
            _pixel,
            new Rectangle(textX, y, _descriptionRect.Width - 24, 1),
            _frameColor * 0.5f
        );

        y += 8;

        const float loreScale = 0.78f;
        const float noElementScale = 0.82f;

        // With no primary element the column shows one fixed line and returns, so no element lines
        // or lore are drawn.
        if (_unit.GetPrimaryElement() == ElementType.None)
        {
            spriteBatch.DrawString(
                _font,
                StringTable.ajY(),
                new Vector2(textX, y),
                _mutedText,
                0f,
                Vector2.Zero,
                noElementScale,
                SpriteEffects.None,
                0f
            );

            return;
        }

        y = DrawElementLine(
            spriteBatch,
            _unit.GetPrimaryElement(),
            textX,
            y,
            _descriptionRect.Width - 24
        );

        // The secondary element gets its own line only when set and different from the primary.
        if (_unit.GetSecondaryElement() != ElementType.None && _unit.GetSecondaryElement() != _unit.GetPrimaryElement())
        {
            y = DrawElementLine(
                spriteBatch,
                _unit.GetSecondaryElement(),
                textX,
                y,
                _descriptionRect.Width - 24
            );
        }

        // A default lore key means the unit has none, so the lore section is skipped.
        if (_unit.GetElementStatus() == default)
        {
            return;
        }

        y += 4;

        var lines = GetLoreLines(_unit.GetElementStatus());

        for (var i = 0; i < lines.Count; i++)
        {
            var line = lines[i];

            // Blank lines are skipped without using vertical space.
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // Stops at the first line whose height would cross 4 px above the column bottom; later
            // lines are dropped.
            if (y + (_font.LineSpacing * loreScale) > _descriptionRect.Bottom - 4)
            {
                break;
            }

            //Lines starting with the warning marker get a red bullet, the rest a green one
            var warning = line.StartsWith(StringTable.ajy());
            var bullet = warning ? new Color(230, 110, 90) : new Color(120, 210, 140);

            spriteBatch.Draw(_pixel, new Rectangle(textX, y + 5, 6, 6), bullet);

            spriteBatch.DrawString(
                _font,
                line,
                new Vector2(textX + 12, y),
                _mutedText,
                0f,
                Vector2.Zero,
                loreScale,
                SpriteEffects.None,
                0f
            );

            // Each lore line advances by its scaled line height plus 3 px.
            y += (int)(_font.LineSpacing * loreScale) + 3;
        }
    }

    /// <summary>
    /// One labelled element line of the description, in the element's color. Returns the next line's y,
    /// or <paramref name="y"/> unchanged when the element has no detail text.
    /// </summary>
    private int DrawElementLine(SpriteBatch spriteBatch, ElementType element, int x, int y, int width)
    {
        const float scale = 0.82f;

        var name = Enemy.GetElementLabel(element);

        // An element without a label draws nothing and returns y unchanged, so the caller's layout
        // is unaffected.
        if (name == null)
        {
            return y;
        }

        var color = ElementSpread.ElementColor(element);
        // The band is one scaled line tall plus 4 px above and below the text.
        var height = (int)(_font.LineSpacing * scale) + 8;
        var rect = new Rectangle(x, y, width, height);

        spriteBatch.Draw(_pixel, rect, color * 0.18f);
        spriteBatch.Draw(_pixel, new Rectangle(rect.X, rect.Y, 3, rect.Height), color);

        var label = ElementLabel(element);
        var pos = new Vector2(x + 10, y + 4);

        spriteBatch.DrawString(
            _font,
            label,
            pos,
            color,
            0f,
            Vector2.Zero,
            scale,
            SpriteEffects.None,
            0f
        );

        // The detail text starts right where the colored label ends, drawn in white at the same
        // scale.
        var labelWidth = _font.MeasureString(label).X * scale;

        spriteBatch.DrawString(
            _font,
            ElementDetail(element, name),
            new Vector2(pos.X + labelWidth, pos.Y),
            Color.White,
            0f,
            Vector2.Zero,
            scale,
            SpriteEffects.None,
            0f
        );

        return y + height + 5;
    }

    /// <summary> The element's detail text after its label, cached per element id. </summary>
    private static string ElementDetail(ElementType element, string name)
    {
        // The element id indexes a static cache shared by every panel; ids outside 0 to 15 build a
        // fresh string on each call.
        var index = (int)element;

        if (index < 0 || index >= ElementDetails.Length)
        {
            return StringTable.ajZ() + name;
        }

        var text = ElementDetails[index];

        if (text == null)
        {
            // Once cached, the text for an element is reused even if a different name is passed
            // later.
            text = StringTable.ajZ() + name;
            ElementDetails[index] = text;
        }

        return text;
    }

    /// <summary> A fraction meter: a fill over a dark track, with "current / maximum" drawn on the bar. </summary>
    private void DrawMeter(SpriteBatch spriteBatch, Rectangle rect, long current, long maximum)
    {
        // A maximum of zero or less gives an empty bar instead of dividing by zero; the clamp
        // keeps health above maximum or below zero inside the bar.
        var fill = maximum > 0
            ? MathHelper.Clamp((float)((double)current / maximum), 0, 1)
            : 0;

        spriteBatch.Draw(_pixel, rect, new Color(30, 12, 14));

        //Green when healthy, amber when wounded, red when critical.
        var barColor = fill > 0.5f
            ? new Color(80, 200, 110)
            : fill > 0.25f
                ? new Color(220, 190, 70)
                : new Color(220, 80, 70);

        spriteBatch.Draw(
            _pixel,
            new Rectangle(rect.X, rect.Y, (int)(rect.Width * fill), rect.Height),
            barColor
        );

        spriteBatch.Draw(
            _pixel,
            new Rectangle(rect.X, rect.Y, (int)(rect.Width * fill), 2),
            Color.White * 0.25f
        );

        DrawBorder(spriteBatch, rect, 1, _frameColor * 0.7f);

        string text;
        Vector2 size, textPos;

        // The number text is rebuilt only when current or maximum changes.
        if (_meterText == null || _meterCurrent != current || _meterMaximum != maximum)
        {
            _meterText = $"{current}{StringTable.DA()}{maximum}";
            _meterCurrent = current;
            _meterMaximum = maximum;
        }

        text = _meterText;
        // Measured at the drawing scale of 0.8 so the text centers exactly on the bar.
        size = _font.MeasureString(text) * 0.8f;
        textPos = new Vector2(
            rect.Center.X - (size.X / 2),
            rect.Center.Y - (size.Y / 2)
        );

        // The dark copy one pixel down-right is drawn first and acts as a shadow under the white
        // text.
        spriteBatch.DrawString(
            _font,
            text,
            textPos + new Vector2(1, 1),
            Color.Black * 0.6f,
            0f,
            Vector2.Zero,
            0.8f,
            SpriteEffects.None,
            0f
        );

        spriteBatch.DrawString(
            _font,
            text,
            textPos,
            Color.White,
            0f,
            Vector2.Zero,
            0.8f,
            SpriteEffects.None,
            0f
        );
    }

    /// <summary> Draws a "pill" tag - a colored fill with the label on it - and returns the pill's total width so callers can chain tags along a line. </summary>
    private int DrawText(SpriteBatch spriteBatch, string text, Vector2 pos, Color color)
    {
        text = Sanitize(text);

        var scale = 0.72f;
        var textSize = _font.MeasureString(text) * scale;
        var padX = 8;
        var padY = 3;
        // The pill is the scaled text plus 8 px each side and 3 px top and bottom: text 50 by 20
        // px gives a 66 by 26 pill.
        var pillRect = new Rectangle(
            (int)pos.X,
            (int)pos.Y,
            (int)textSize.X + (padX * 2),
            (int)textSize.Y + (padY * 2)
        );

        spriteBatch.Draw(_pixel, pillRect, color * 0.9f);

        spriteBatch.DrawString(
            _font,
            text,
            new Vector2(pillRect.X + padX, pillRect.Y + padY),
            Color.White,
            0f,
            Vector2.Zero,
            scale,
            SpriteEffects.None,
            0f
        );

        // Callers add this width and their own gap to place the next pill.
        return pillRect.Width;
    }

    /// <summary> Fills <paramref name="rect"/> with a vertical gradient from <paramref name="top"/> to <paramref name="bottom"/>, stepped in horizontal bands. </summary>
    private void DrawGradient(SpriteBatch spriteBatch, Rectangle rect, Color top, Color bottom)
    {
        var steps = 24;

        // Integer division with a minimum of 1 px: a 220 px rect gives 9 px bands, so 23 bands
        // cover 207 px.
        var bandHeight = Math.Max(1, rect.Height / steps);

        for (var i = 0; i < steps; i++)
        {
            // f runs from 0 on the first band to exactly 1 on the last.
            var f = i / (float)(steps - 1);
            var color = Color.Lerp(top, bottom, f);
            var y = rect.Y + (i * bandHeight);
            // The last band stretches to the rect's bottom to cover the division remainder; in the
            // 220 px case it is 13 px tall.
            var h = i == steps - 1 ? rect.Bottom - y : bandHeight;

            spriteBatch.Draw(_pixel, new Rectangle(rect.X, y, rect.Width, h), color);
        }
    }

    /// <summary> Draws a drop-shadowed text line - a slight dark offset under a colored pass. </summary>
    private void DrawText(SpriteBatch spriteBatch, string text, Vector2 pos, Color color, float scale)
    {
        text = Sanitize(text);

        spriteBatch.DrawString(
            _font,
            text,
            pos + new Vector2(1.5f, 1.5f),
            Color.Black * 0.55f,
            0f,
            Vector2.Zero,
            scale,
            SpriteEffects.None,
            0f
        );

        spriteBatch.DrawString(
            _font,
            text,
            pos,
            color,
            0f,
            Vector2.Zero,
            scale,
            SpriteEffects.None,
            0f
        );
    }

    /// <summary> Draws text centered horizontally on the given x. </summary>
    private void DrawCenteredText(SpriteBatch spriteBatch, string text, Vector2 pos, Color color, float scale)
    {
        text = Sanitize(text);

        var size = _font.MeasureString(text) * scale;
        var position = new Vector2(pos.X - (size.X / 2), pos.Y);

        spriteBatch.DrawString(
            _font,
            text,
            position,
            color,
            0f,
            Vector2.Zero,
            scale,
            SpriteEffects.None,
            0f
        );
    }

    /// <summary>
    /// Replaces any character the panel's font can't draw with '?' instead of letting it throw inside
    /// DrawString. Returns the string untouched in the common case.
    /// </summary>
    private string Sanitize(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        // Characters lists what the font can draw; Contains scans it, so each character costs time
        // in proportion to the font's size.
        ReadOnlyCollection<char> supported = _font.Characters;
        StringBuilder builder = null;

        for (var i = 0; i < text.Length; i++)
        {
            var known = supported.Contains(text[i]);

            if (!known && builder == null)
            {
                // The builder is created only at the first unsupported character, seeded with the
                // valid prefix, so text that is fully supported allocates nothing.
                builder = new StringBuilder(text.Substring(0, i));
            }

            // From then on every character is copied, unsupported ones as '?'; a string with one
            // bad character in the middle comes back with just that character replaced.
            builder?.Append(known ? text[i] : '?');
        }

        return builder?.ToString() ?? text;
    }

    /// <summary> Composes the headline: the element, then the ability or behavior readout. </summary>
    private string BuildHeadline()
    {
        // Named special types map to their own strings; any other falls back to one of two strings
        // depending on GetIsBoss.
        var ability = _unit.GetSpecialType() switch
        {
            Enemy.SpecialType.ShadowBlink => StringTable.ajz(),
            Enemy.SpecialType.FlameDasher => StringTable.aKA(),
            Enemy.SpecialType.Juggernaut => StringTable.Bv(),
            _ => _unit.GetIsBoss() ? StringTable.aKB() : StringTable.aKa(),
        };

        var text = ability;

        if (_unit.HasTier())
        {
            // A tiered unit with a special keeps the ability text behind the aKC prefix; a tiered
            // unit without one has it replaced by aKb entirely.
            text = _unit.GetSpecialType() != Enemy.SpecialType.None
                ? StringTable.aKC() + text
                : StringTable.aKb();
        }

        if (_unit.GetPrimaryElement() == ElementType.None)
        {
            return text;
        }

        // The element enters through string concatenation, so this is its enum name rather than
        // the ElementLabel display name.
        return _unit.GetPrimaryElement() + StringTable.DL() + text;
    }

    /// <summary>
    /// The tag text and color for the unit's assignee: the player, a hostile assignee, none, or a numbered one.
    /// </summary>
    private (string, Color) DescribeAssignee()
    {
        var id = _unit.Lane;

        // Order matters: a match with the local player is checked first, so it wins even if the id
        // would also pass the later checks.
        if (id == GameSession.GetInstance().LocalPlayer.Level)
        {
            return (StringTable.aKc(), new Color(60, 180, 110));
        }

        if (AutoBuilder.IsAutoTeam(id))
        {
            return (StringTable.aKD(), new Color(205, 75, 70));
        }

        // Negative ids that are neither the player nor an auto team get the grey tag.
        if (id < 0)
        {
            return (StringTable.aKd(), new Color(150, 150, 160));
        }

        // Any other id is shown as its number between the aKE and aKe fragments.
        return ($"{StringTable.aKE()}{id}{StringTable.aKe()}", new Color(90, 140, 220));
    }

    /// <summary> Strokes a rect outline with <paramref name="thickness"/>. </summary>
    private void DrawBorder(SpriteBatch spriteBatch, Rectangle rect, int thickness, Color color)
    {
        // All four strips lie inside rect, so the outline never extends past it and the corners
        // are painted twice.
        spriteBatch.Draw(_pixel, new Rectangle(rect.X, rect.Y, rect.Width, thickness), color);
        spriteBatch.Draw(_pixel, new Rectangle(rect.X, rect.Bottom - thickness, rect.Width, thickness), color);
        spriteBatch.Draw(_pixel, new Rectangle(rect.X, rect.Y, thickness, rect.Height), color);
        spriteBatch.Draw(_pixel, new Rectangle(rect.Right - thickness, rect.Y, thickness, rect.Height), color);
    }
}
