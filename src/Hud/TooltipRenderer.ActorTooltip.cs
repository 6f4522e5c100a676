/*
 * Builds and draws a tooltip panel for the current Actor, returning early when tooltips are off or
 * there is no actor. Text that depends on actor values is cached in fields next to the values it
 * came from. It is rebuilt only when one of those values differs or a tracker's Update returns
 * true, and most lists are reused fields cleared and refilled in place. The method first gathers
 * text and lists, measures a panel width from them and asks MeasureHeight for the height, then
 * fits the panel on screen near the given position. It then draws sections top to bottom by moving
 * a cursor relative to the panel origin, so the draw order here has to stay in step with what
 * MeasureHeight counts.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hud;

/// <summary>Draws the actor tooltip panel with its stats, element bonuses, buffs, traits and footer.</summary>
internal partial class TooltipRenderer
{
    public void Draw(SpriteBatch spriteBatch, Vector2 position)
    {
        // The settings check and null check come before RefreshTextures, so nothing is loaded or
        // measured when no panel will be drawn.
        if (!EvvaBex.Settings.SettingsManager.Current.ShowTooltips) return;
        if (Actor == null) return;
        // Runs before any icon field or the font is used below.
        this.RefreshTextures();

        Extent extent;
        // Both gaps are used for drawing and are also passed to MeasureHeight, so the measured
        // height follows any change to them.
        const float spacing = 10f;
        const float sectionGap = 14f;
        // An active dialog decides whether Group is appended to the heading, and this flag is part
        // of the heading cache key, so opening or closing a dialog forces a rebuild.
        bool showRank = global::Core.GameSession.GetInstance().ActiveDialog != null;

        // The heading is rebuilt when any value it was last built from differs: the actor
        // reference, Kind, primary element, Level2, IsInvulnerable, Level3, Group and the rank
        // flag. The actor and Kind are compared by reference, so an equal string in a new instance
        // still triggers a rebuild. Level3 is only a cache key; it does not appear in the text.
        if (lastValue == null || (object)secondaryProgress != (object)Actor || (object)pendingText != (object)Actor.Kind || primaryElement != Actor.PrimaryElement()
            || frameCounter != Actor.Level2 || isVisible != Actor.IsInvulnerable || lastTotal != Actor.Level3 || lastRank != Actor.Group || isDirty != showRank)
        {
            secondaryProgress = Actor;
            pendingText = Actor.Kind;
            primaryElement = Actor.PrimaryElement();
            frameCounter = Actor.Level2;
            isVisible = Actor.IsInvulnerable;
            lastTotal = Actor.Level3;
            lastRank = Actor.Group;
            isDirty = showRank;

            // A default-type actor is named by DescribeElement; any other actor passes Kind
            // through ResolveAlias.
            string name = Actor.IsDefaultType() ? Actor.DescribeElement() : ResolveAlias(Actor.Kind);
            string heading = $"{name}{App.Strings.StringTable.aUA()}{Actor.Level2}";
            // Invulnerable actors get the rarity name in front of the name and Level2 built just
            // above.
            if (Actor.IsInvulnerable)
                heading = $"{Actor.GetRarityName()}{App.Strings.StringTable.DL()}{name}{App.Strings.StringTable.aUA()}{Actor.Level2}";
            if (showRank)
                heading += $"{App.Strings.StringTable.Bfp()}{Actor.Group}{App.Strings.StringTable.cd()}";
            lastValue = heading;
        }
        string title = lastValue;

        // The status line is keyed on Stacks and both elements; with no secondary element it shows
        // only the primary one, otherwise both with their own separators.
        if (cachedStatus == null || lastHealth != Actor.Stacks() || secondaryElement != Actor.PrimaryElement() || tertiaryElement != Actor.SecondaryElement())
        {
            lastHealth = Actor.Stacks();
            secondaryElement = Actor.PrimaryElement();
            tertiaryElement = Actor.SecondaryElement();
            cachedStatus = Actor.SecondaryElement() == EvvaBex.ElementType.None
                ? $"{App.Strings.StringTable.BeX()}{Actor.Stacks()}{App.Strings.StringTable.DL()}{Actor.PrimaryElement()}"
                : $"{App.Strings.StringTable.BeX()}{Actor.Stacks()}{App.Strings.StringTable.Bfo()}{Actor.PrimaryElement()}{App.Strings.StringTable.BfP()}{Actor.SecondaryElement()}";
        }
        string status = cachedStatus;
        string description = Actor.GetDescription();

        // Ice actors replace their description with a generated footer. The first value is Stacks() *
        // 0.5 capped at 55, so Stacks() = 80 gives 40 and Stacks() = 200 gives 55. The second is 5 * Level2
        // capped at 80, so Level2 = 10 gives 50 and Level2 = 20 gives 80.
        if (Actor.PrimaryElement() == EvvaBex.ElementType.Ice)
        {
            // The footer cache is keyed on Stacks and Level2, the only two inputs to its numbers.
            if (cachedFooter == null || lastScore != Actor.Stacks() || lastGold != Actor.Level2)
            {
                lastScore = Actor.Stacks();
                lastGold = Actor.Level2;
                cachedFooter = $"{App.Strings.StringTable.BfQ()}{System.Math.Min(55f, Actor.Stacks() * 0.5f).ToString(App.Strings.StringTable.DQ())}{App.Strings.StringTable.Bfq()}{System.Math.Min(5f * Actor.Level2, 80f).ToString(App.Strings.StringTable.DS())}{App.Strings.StringTable.ajb()}";
            }
            description = cachedFooter;
        }

        // The reused messages list is cleared every frame and refilled with effects that have a
        // Model, while Speed is summed over every non-null effect, with or without a Model.
        // speedPercent scales the sum by 100, so speeds 0.1 and 0.15 give 25.
        double speedTotal = 0.0;
        System.Collections.Generic.List<global::Items.ItemDefinition> buffs = messages;
        buffs.Clear();
        System.Collections.Generic.List<global::Items.ItemDefinition> items = Actor.Effects2;
        for (int i = 0; i < items.Count; i++)
        {
            global::Items.ItemDefinition item = items[i];
            speedTotal += item?.Speed ?? 0;
            if (item != null && item.Model != null) buffs.Add(item);
        }
        double speedPercent = (float)speedTotal * 100f;

        // hasText is read only after RefreshLines has run, so it reflects whatever that call
        // leaves.
        this.RefreshLines();
        bool showDescription = hasText;
        string hint = App.Strings.StringTable.BfR();

        global::Core.ElementSpread.ElementProfile profile = Actor.Stats();
        System.Collections.Generic.List<(string, Color)> bonusLines = coloredLines;
        // The Stats() result is compared by reference, so bonus lines are rebuilt only when a
        // different profile object comes back. Each level above zero adds one colored line, mostly
        // scaled by 100, so FireLevel 0.25 shows 25; levels at or below zero add nothing.
        if (pendingStateA != (object)profile)
        {
            pendingStateA = profile;
            bonusLines.Clear();
            if (profile.FireLevel > 0f) bonusLines.Add(($"{App.Strings.StringTable.bm()}{(profile.FireLevel * 100f).ToString(App.Strings.StringTable.DO())}{App.Strings.StringTable.aLg()}", GetElementColor(EvvaBex.ElementType.Fire)));
            if (profile.IceLevel > 0f) bonusLines.Add(($"{App.Strings.StringTable.bm()}{(profile.IceLevel * 100f).ToString(App.Strings.StringTable.DO())}{App.Strings.StringTable.Bfr()}", GetElementColor(EvvaBex.ElementType.Ice)));
            if (profile.PoisonLevel > 0f) bonusLines.Add(($"{App.Strings.StringTable.bm()}{(profile.PoisonLevel * 100f).ToString(App.Strings.StringTable.DO())}{App.Strings.StringTable.BfS()}", GetElementColor(EvvaBex.ElementType.Poison)));
            if (profile.EarthLevel > 0f) bonusLines.Add(($"{App.Strings.StringTable.bm()}{(profile.EarthLevel * 100f).ToString(App.Strings.StringTable.DO())}{App.Strings.StringTable.Bfs()}", GetElementColor(EvvaBex.ElementType.Earth)));
            if (profile.LightningLevel > 0f) bonusLines.Add(($"{App.Strings.StringTable.bm()}{(profile.LightningLevel * 100f).ToString(App.Strings.StringTable.DO())}{App.Strings.StringTable.BfT()}", GetElementColor(EvvaBex.ElementType.Lightning)));
            if (profile.RadiationLevel > 0f) bonusLines.Add(($"{App.Strings.StringTable.bm()}{(profile.RadiationLevel * 100f).ToString(App.Strings.StringTable.DO())}{App.Strings.StringTable.Bft()}", GetElementColor(EvvaBex.ElementType.Radiation)));
            if (profile.EtherealLevel > 0f) bonusLines.Add(($"{App.Strings.StringTable.bm()}{profile.EtherealLevel.ToString(App.Strings.StringTable.DO())}{App.Strings.StringTable.BfU()}", GetElementColor(EvvaBex.ElementType.Ethereal)));
            if (profile.SpiritLevel > 0f) bonusLines.Add(($"{App.Strings.StringTable.bm()}{(profile.SpiritLevel * 100f).ToString(App.Strings.StringTable.DO())}{App.Strings.StringTable.aLf()}", GetElementColor(EvvaBex.ElementType.Spirit)));
            if (profile.BloodLevel > 0f) bonusLines.Add(($"{App.Strings.StringTable.bm()}{(profile.BloodLevel * 100f).ToString(App.Strings.StringTable.DO())}{App.Strings.StringTable.Bfu()}", GetElementColor(EvvaBex.ElementType.Blood)));
            if (profile.EnergyLevel > 0f) bonusLines.Add(($"{App.Strings.StringTable.bm()}{(profile.EnergyLevel * 100f).ToString(App.Strings.StringTable.DO())}{App.Strings.StringTable.BfV()}", GetElementColor(EvvaBex.ElementType.Energy)));
            if (profile.NatureLevel > 0f) bonusLines.Add(($"{App.Strings.StringTable.bm()}{(profile.NatureLevel * 100f).ToString(App.Strings.StringTable.DQ())}{App.Strings.StringTable.Bfv()}", GetElementColor(EvvaBex.ElementType.Nature)));
        }

        // When Kind equals this table entry, the bonus and buff lists are emptied for this frame.
        // pendingStateA still holds the profile, so the bonus list stays empty on later frames
        // until Stats() returns another object.
        bool hideExtras = Actor.Kind == App.Strings.StringTable.fc();
        if (hideExtras) { bonusLines.Clear(); buffs.Clear(); }

        System.Collections.Generic.List<(string, EvvaBex.ElementType, string)> entries = this.CollectEntries();
        int bonusLevel = global::Core.GameSession.GetInstance().HintIndex;

        // Width starts at 380 and grows to fit the widest content: title plus 80, status plus 40,
        // each description line plus 40, and each entry as 18 plus its text at 0.9 scale, plus 8
        // and its note at 0.9 scale when present, plus 40. An entry text measuring 300 with a
        // 100-wide note gives 18 + 270 + 8 + 90 + 40 = 426.
        float width = 380f;
        width = System.Math.Max(width, font.MeasureString(title).X + 80f);
        width = System.Math.Max(width, font.MeasureString(status).X + 40f);
        if (showDescription) for (int i = 0; i < lines.Length; i++) width = System.Math.Max(width, font.MeasureString(lines[i]).X + 40f);
        foreach (var (entryText, _, entryNote) in entries)
        {
            float entryWidth = 18f + font.MeasureString(entryText).X * 0.9f;
            if (!string.IsNullOrEmpty(entryNote)) entryWidth += 8f + font.MeasureString(entryNote).X * 0.9f;
            width = System.Math.Max(width, entryWidth + 40f);
        }

        // Text wraps 30 pixels inside the panel width; the description is rewrapped into the
        // reused plainLines list only when this width or the description text changes.
        float wrapWidth = width - 30f;
        System.Collections.Generic.List<string> descriptionLines = plainLines;

        if (cachedCaption == null || lastScale != wrapWidth || !string.Equals(cachedCaption, description))
        {
            cachedCaption = description ?? App.Strings.StringTable.t();
            lastScale = wrapWidth;
            this.WrapInto(descriptionLines, description, wrapWidth, font, 0.85f);
        }

        // Each trait that is not None adds one to the count and (t + 7) * (t + 13) to the hash, so
        // trait value 1 adds 8 * 14 = 112. The trait text is rebuilt only when trackerKeys.Update
        // returns true for this hash and count.
        long traitHash = 0;
        int traitCount = 0;
        if (Actor.Effects2 != null)
        {
            for (int i = 0; i < Actor.Effects2.Count; i++)
            {
                var trait = Actor.Effects2[i]?.Traits ?? EvvaBex.ItemTrait.None;
                if (trait != EvvaBex.ItemTrait.None) { traitCount++; traitHash += ((byte)trait + 7) * ((byte)trait + 13); }
            }
        }
        bool showTraits = traitCount > 0 && !hideExtras;
        if (showTraits && trackerKeys.Update(traitHash, traitCount, 0L))
        {
            System.Text.StringBuilder traitText = new System.Text.StringBuilder(App.Strings.StringTable.BfW());
            bool first = true;
            // Walks trait values 1 through 113 and lists each one the effects carry, adding a
            // separator and the count when it appears more than once; the first flag puts
            // separators between entries only.
            for (int i = 1; i < 114; i++)
            {
                int count = global::Core.TraitUtility.CountTrait(Actor.Effects2, (EvvaBex.ItemTrait)(byte)i);
                if (count != 0)
                {
                    if (!first) traitText.Append(App.Strings.StringTable.r());
                    traitText.Append(global::Core.TraitUtility.GetTraitName((EvvaBex.ItemTrait)(byte)i));
                    if (count > 1) { traitText.Append(App.Strings.StringTable.azz()); traitText.Append(count); }
                    first = false;
                }
            }
            trackerKeys.label = traitText.ToString();
            this.WrapInto(pendingLines, trackerKeys.label, wrapWidth, font, 1.0f);
        }
        // When traits are shown, at least one row is reserved even if wrapping produced no lines.
        int traitLineCount = showTraits ? System.Math.Max(1, pendingLines.Count) : 0;

        // The height passed here must cover the same sections drawn below, so adding or removing a
        // section needs a matching change in MeasureHeight.
        float contentHeight = this.MeasureHeight(spacing, sectionGap, buffs, showDescription, descriptionLines.Count, bonusLines.Count, entries.Count, bonusLevel > 0, traitLineCount);
        Vector2 origin = position + iconSize;
        Viewport viewport = global::Core.GameSession.GetScreenViewport();
        int screenWidth = viewport.Width; viewport = global::Core.GameSession.GetScreenViewport();
        int screenHeight = viewport.Height;
        // The panel adds 30 to the width, 15 on each side, and 25 to the content height.
        int panelWidth = (int)(width + 30f);
        int panelHeight = (int)(contentHeight + 25f);

        // A panel that would come within 10 pixels of the right edge flips to the left of the
        // position and ends 10 pixels before it; one that would pass the bottom moves up to end 10
        // pixels above it. On a 1280-wide screen with origin.X 1000 and panelWidth 410, 1410 >
        // 1270, so origin.X becomes position.X - 420. The final clamps keep both coordinates at
        // least 10, so a panel taller than the screen stays at the top.
        if (origin.X + panelWidth > screenWidth - 10) origin.X = position.X - panelWidth - 10f;
        if (origin.Y + panelHeight > screenHeight - 10) origin.Y = screenHeight - panelHeight - 10;
        origin.X = System.Math.Max(10f, origin.X);
        origin.Y = System.Math.Max(10f, origin.Y);

        Rectangle bounds = new Rectangle((int)origin.X, (int)origin.Y, panelWidth, panelHeight);
        // The placed rectangle is stored in layoutBounds before anything is drawn.
        layoutBounds = bounds;
        this.DrawFrame(spriteBatch, bounds);

        // From here on, cursor is an offset from origin; the 15-pixel X start matches innerWidth
        // being the panel width minus 30.
        Vector2 cursor = new Vector2(15f, 12f);
        int innerWidth = bounds.Width - 30;

        Color titleColor = Actor.IsInvulnerable ? Actor.GetRarityColor() : Color.YellowGreen;
        Vector2 titlePosition = origin + cursor;
        this.DrawIconText(spriteBatch, iconEighth, title, titlePosition, titleColor, true);
        cursor.Y += font.LineSpacing + sectionGap;

        this.DrawDivider(spriteBatch, origin + cursor, bounds.Width, null);
        cursor.Y += sectionGap;

        int barWidth = innerWidth, barHeight = 14, barBorder = 2;
        // The bar ratio is MaxHealth over ComputeSurvivability clamped to 0..1. Above 0.5 the bar
        // is LimeGreen and above 0.25 Yellow, otherwise OrangeRed, so 30 of 100 gives 0.3 and a
        // yellow bar.
        float healthRatio = MathHelper.Clamp((float)Actor.MaxHealth() / (float)Actor.ComputeSurvivability(), 0.0f, 1.0f);
        Vector2 healthPosition = origin + cursor;
        // The label is rebuilt only when trackerHealth.Update returns true for the two current
        // values.
        if (trackerHealth.Update(Actor.MaxHealth(), Actor.ComputeSurvivability(), 0L)) trackerHealth.label = $"{App.Strings.StringTable.aEl()}{Actor.MaxHealth().ToString(App.Strings.StringTable.DO())}{App.Strings.StringTable.DA()}{Actor.ComputeSurvivability().ToString(App.Strings.StringTable.DO())}";
        string healthLabel = trackerHealth.label;
        this.DrawBar(spriteBatch, healthPosition, barWidth, barHeight, barBorder, healthRatio, healthRatio > 0.5f ? Color.LimeGreen : healthRatio > 0.25f ? Color.Yellow : Color.OrangeRed, healthLabel, false, Actor.NextActionTick(), Actor.GetHalfSurvivability());
        cursor.Y += barHeight + 6;

        // The second bar uses ArmorValue over Damage2 with the same clamp, a fixed blue and no
        // tick values.
        float manaRatio = MathHelper.Clamp((float)Actor.ArmorValue() / (float)Actor.Damage2(), 0.0f, 1.0f);
        Vector2 manaPosition = origin + cursor;
        if (trackerScore.Update(Actor.ArmorValue(), Actor.Damage2(), 0L)) trackerScore.label = $"{App.Strings.StringTable.aEO()}{Actor.ArmorValue().ToString(App.Strings.StringTable.DO())}{App.Strings.StringTable.DA()}{Actor.Damage2().ToString(App.Strings.StringTable.DO())}";
        this.DrawBar(spriteBatch, manaPosition, barWidth, barHeight, barBorder, manaRatio, new Color(70, 130, 220), trackerScore.label, false, 0L, 0L);
        cursor.Y += barHeight + sectionGap;

        this.DrawDivider(spriteBatch, origin + cursor, bounds.Width, App.Strings.StringTable.Bfw());
        cursor.Y += font.LineSpacing * 0.8f + spacing;

        float halfWidth = innerWidth / 2f;
        // The extent collects the largest size among the six row icons. Labels start 6 pixels past
        // the widest icon, and values start 8 pixels past the widest of the five labels.
        extent.Width = 0f; extent.Height = 0f;
        ExpandExtent(iconFirst, ref extent);
        ExpandExtent(iconSecond, ref extent);
        ExpandExtent(iconSixth, ref extent);
        ExpandExtent(iconFifth, ref extent);
        ExpandExtent(iconSeventh, ref extent);
        ExpandExtent(iconFourth, ref extent);

        float labelOffset = extent.Width + 6f;
        float labelWidth = System.Math.Max(System.Math.Max(font.MeasureString(App.Strings.StringTable.BfX()).X, font.MeasureString(App.Strings.StringTable.Bfx()).X),
                           System.Math.Max(System.Math.Max(font.MeasureString(App.Strings.StringTable.BfY()).X, font.MeasureString(App.Strings.StringTable.Bfy()).X),
                           font.MeasureString(App.Strings.StringTable.BfZ()).X));
        float valueOffset = labelOffset + labelWidth + 8f;
        float rowHeight = font.LineSpacing + spacing;
        float iconHeight = System.Math.Max((float)font.LineSpacing, extent.Height);

        // The four fixed rows are element, attack and aura, interval and chance, and progress,
        // plus one when HintIndex is positive and one per trait line. The background spans (rows -
        // 1) full rows plus one icon height and 8 pixels of padding.
        int rowCount = 4 + (bonusLevel > 0 ? 1 : 0) + traitLineCount;
        this.DrawPanelBackground(spriteBatch, origin + cursor, innerWidth, (rowCount - 1) * rowHeight + iconHeight + 8f);

        // Centers text against the icon: an icon height of 32 with line spacing 20 gives an offset
        // of 6.
        float textOffsetY = (iconHeight - font.LineSpacing) / 2f;
        // With no primary element, or when no texture comes back for it, the first icon is used.
        Texture2D elementIcon = Actor.PrimaryElement() == EvvaBex.ElementType.None ? iconFirst : (global::Core.GameSession.GetInstance()?.textures?.GetTextureByElement(Actor.PrimaryElement()) ?? iconFirst);
        this.DrawIconLabel(spriteBatch, elementIcon, App.Strings.StringTable.BfX(), Color.OrangeRed, origin + cursor, iconHeight, labelOffset, 0f, null, null);

        {
            var element = Actor.PrimaryElement();
            string elementName = element.ToString();
            Vector2 elementPosition = origin + cursor + new Vector2(valueOffset, textOffsetY);
            this.DrawOutlinedText(spriteBatch, elementName, elementPosition, GetElementColor(Actor.PrimaryElement()), 1.0f);

            Vector2 pointsPosition = elementPosition + new Vector2(font.MeasureString(elementName).X + 6f, 0f);
            // The Damage value is drawn 6 pixels after the element name, on the same line.
            if (trackerGold.Update(Actor.Damage(), 0L, 0L)) trackerGold.label = $"{Actor.Damage().ToString(App.Strings.StringTable.DO())}";
            this.DrawOutlinedText(spriteBatch, trackerGold.label, pointsPosition, Color.White, 1.0f);

            cursor.Y += rowHeight;

            // bonusPercent is HintIndex times 10, and bonusAmount is Regen times that percent
            // truncated to a long, so HintIndex 3 and Regen 250 give 30 and 75. manaFull needs
            // Damage2 above zero and ArmorValue at least Damage2; otherwise the row is drawn at 55
            // percent of the blue with a different closing text.
            if (bonusLevel > 0)
            {
                bool manaFull = Actor.Damage2() > 0 && Actor.ArmorValue() >= Actor.Damage2();
                float bonusPercent = bonusLevel * 10f;
                long bonusAmount = (long)(Actor.Regen() * (bonusPercent / 100f));
                Color bonusColor = manaFull ? new Color(80, 170, 255) : new Color(80, 170, 255) * 0.55f;
                if (trackerLevel.Update(manaFull ? 1 : 0, FloatToBits(bonusPercent), bonusAmount)) trackerLevel.label = manaFull ? $"{App.Strings.StringTable.Bfz()}{bonusPercent.ToString(App.Strings.StringTable.DQ())}{App.Strings.StringTable.BGA()}{bonusAmount}{App.Strings.StringTable.BGB()}" : $"{App.Strings.StringTable.Bfz()}{bonusPercent.ToString(App.Strings.StringTable.DQ())}{App.Strings.StringTable.BGA()}{bonusAmount}{App.Strings.StringTable.BGa()}";
                this.DrawOutlinedText(spriteBatch, trackerLevel.label, origin + cursor + new Vector2(labelOffset, textOffsetY), bonusColor, 1.0f);
                cursor.Y += rowHeight;
            }

            if (trackerDepth.Update(Actor.Attack(), 0L, 0L)) trackerDepth.label = $"{Actor.Attack()}";
            this.DrawIconLabel(spriteBatch, iconSecond, App.Strings.StringTable.Bfx(), Color.SandyBrown, origin + cursor, iconHeight, labelOffset, valueOffset, trackerDepth.label, Color.White);

            // The second column starts at half the inner width, on the same row.
            Vector2 rankPosition = origin + cursor + new Vector2(halfWidth, 0f);
            // AuraPower is shown scaled by 100, so 0.35 shows 35.
            if (trackerRank.Update(FloatToBits(Actor.AuraPower()), 0L, 0L)) trackerRank.label = $"{(Actor.AuraPower() * 100f).ToString(App.Strings.StringTable.DO())}{App.Strings.StringTable.Dq()}";
            this.DrawIconLabel(spriteBatch, iconSixth, App.Strings.StringTable.Bfy(), Color.Crimson, rankPosition, iconHeight, labelOffset, valueOffset, trackerRank.label, Color.White);
            cursor.Y += rowHeight;

            if (trackerLives.Update(FloatToBits(Actor.AttackInterval()), 0L, 0L)) trackerLives.label = global::Effects2.TimeFormatter.FormatRate(Actor.AttackInterval());
            this.DrawIconLabel(spriteBatch, iconFifth, App.Strings.StringTable.BfY(), Color.Wheat, origin + cursor, iconHeight, labelOffset, valueOffset, trackerLives.label, Color.White);

            Vector2 chancePosition = origin + cursor + new Vector2(halfWidth, 0f);
            element = Actor.PrimaryElement();
            // Only Fire, Poison and Blood have a base chance. The bonus adds speedPercent and
            // PoisonLevel times 100, then chance = base * (1 + bonus / 100) * 100, so Fire with
            // speedPercent 20 and PoisonLevel 0.1 gives 0.15 * 1.3 * 100 = 19.5. Other elements
            // show fixed gray text and leave trackerAmmo untouched.
            float baseChance = element switch { EvvaBex.ElementType.Fire => 0.15f, EvvaBex.ElementType.Poison => 0.10f, EvvaBex.ElementType.Blood => 0.50f, _ => 0.0f };
            float chanceBonus = (float)(speedPercent + profile.PoisonLevel * 100f);
            float chance = baseChance * (1f + chanceBonus / 100f) * 100f;
            string chanceText;
            Color chanceColor;
            if (baseChance > 0f)
            {
                if (trackerAmmo.Update(FloatToBits(chance), 0L, 0L)) trackerAmmo.label = $"{chance.ToString(App.Strings.StringTable.DQ())}{App.Strings.StringTable.Dq()}";
                chanceText = trackerAmmo.label;
                chanceColor = Color.White;
            }
            else
            {
                chanceText = App.Strings.StringTable.BGb();
                chanceColor = Color.Gray;
            }
            this.DrawIconLabel(spriteBatch, iconSeventh, App.Strings.StringTable.BfZ(), Color.MediumPurple, chancePosition, iconHeight, labelOffset, valueOffset, chanceText, chanceColor);
            cursor.Y += rowHeight;

            // Each wrapped trait line takes one full row, matching the traitLineCount rows counted
            // in the background height.
            if (showTraits)
            {
                for (int i = 0; i < pendingLines.Count; i++)
                {
                    this.DrawOutlinedText(spriteBatch, pendingLines[i], origin + cursor + new Vector2(labelOffset, textOffsetY), new Color(140, 220, 255), 1.0f);
                    cursor.Y += rowHeight;
                }
            }

            this.DrawProgressRow(spriteBatch, iconFourth, origin + cursor, iconHeight, labelOffset);
            cursor.Y += rowHeight;

            if (descriptionLines.Count > 0)
            {
                // Each description line is 0.85 of the line spacing plus 2, and the box adds 12.
                // With line spacing 20, that is 19 per line, so three lines make a 69-pixel box;
                // frame and text both take the primary element's color.
                float lineHeight = font.LineSpacing * 0.85f + 2f;
                Rectangle descriptionBounds = new Rectangle((int)(origin.X + cursor.X), (int)(origin.Y + cursor.Y), innerWidth, (int)(descriptionLines.Count * lineHeight) + 12);
                Color descriptionColor = GetElementColor(Actor.PrimaryElement());
                this.DrawFrame(spriteBatch, descriptionBounds, descriptionColor);
                Vector2 linePosition = origin + cursor + new Vector2(10f, 6f);
                foreach (string line in descriptionLines)
                {
                    this.DrawOutlinedText(spriteBatch, line, linePosition, descriptionColor, 0.85f);
                    linePosition.Y += lineHeight;
                }
                cursor.Y += descriptionBounds.Height + 4;
            }

            cursor.Y += sectionGap;

            // Bonus lines are laid out two per row, even indices on the left and odd ones at
            // halfWidth; with an odd count, only the left entry is drawn on the last row.
            if (bonusLines.Count > 0)
            {
                this.DrawDivider(spriteBatch, origin + cursor, bounds.Width, App.Strings.StringTable.BGC());
                cursor.Y += font.LineSpacing * 0.8f + spacing;
                float columnWidth = halfWidth - 8f;
                for (int i = 0; i < bonusLines.Count; i += 2)
                {
                    this.DrawBonusEntry(spriteBatch, origin + cursor, bonusLines[i].Item1, bonusLines[i].Item2, 0f, columnWidth);
                    if (i + 1 < bonusLines.Count) this.DrawBonusEntry(spriteBatch, origin + cursor + new Vector2(halfWidth, 0f), bonusLines[i + 1].Item1, bonusLines[i + 1].Item2, 0f, columnWidth);
                    cursor.Y += font.LineSpacing + spacing * 0.5f;
                }
                cursor.Y += spacing;
            }

            // Each buff is a 22-pixel square of the texture tinted by ColorFor on its Tooltip. Its
            // text sits 5 pixels to the right, centered on the square, and rows advance 27 pixels.
            if (buffs.Count > 0)
            {
                this.DrawDivider(spriteBatch, origin + cursor, bounds.Width, App.Strings.StringTable.aYw());
                cursor.Y += font.LineSpacing * 0.8f + spacing;
                Texture2D buffTexture = global::Core.GameSession.GetInstance().textures.GetTexture46();
                int buffSize = 22;
                foreach (var buff in buffs)
                {
                    Color buffColor = buff.ColorFor(buff.Tooltip);
                    Vector2 buffPosition = origin + cursor;
                    spriteBatch.Draw(buffTexture, new Rectangle((int)buffPosition.X, (int)buffPosition.Y, buffSize, buffSize), buffColor);
                    Vector2 buffTextPosition = buffPosition + new Vector2(buffSize + 5, (buffSize - font.LineSpacing) / 2f);
                    string buffText = $"{buff.Tooltip}{App.Strings.StringTable.FJ()}{buff.Tier}{App.Strings.StringTable.BGc()}{buff.Radius}{App.Strings.StringTable.aiC()}";
                    spriteBatch.DrawString(font, buffText, buffTextPosition, Color.LightPink);
                    cursor.Y += buffSize + 5;
                }
                cursor.Y += spacing;
            }

            if (showDescription)
            {
                this.DrawDivider(spriteBatch, origin + cursor, bounds.Width, App.Strings.StringTable.BGD());
                cursor.Y += font.LineSpacing * 0.8f + spacing;
                // The parameterless MeasureHeight is used to move the cursor past what DrawText
                // drew.
                this.DrawText(spriteBatch, origin + cursor);
                cursor.Y += this.MeasureHeight() + spacing;
            }

            // A note starts at the same 18 plus text width at 0.9 plus 8 used in the width pass,
            // and its width is passed so DrawBonusEntry can allow for it.
            if (entries.Count > 0)
            {
                this.DrawDivider(spriteBatch, origin + cursor, bounds.Width, App.Strings.StringTable.BGd());
                cursor.Y += font.LineSpacing * 0.8f + spacing;
                foreach (var (entryText, entryElement, entryNote) in entries)
                {
                    float noteWidth = string.IsNullOrEmpty(entryNote) ? 0f : 8f + font.MeasureString(entryNote).X * 0.9f;
                    this.DrawBonusEntry(spriteBatch, origin + cursor, entryText, GetElementColor(entryElement), noteWidth, 0f);
                    if (!string.IsNullOrEmpty(entryNote))
                    {
                        Vector2 notePosition = origin + cursor + new Vector2(18f + font.MeasureString(entryText).X * 0.9f + 8f, 0f);
                        // The note gets a black outline from four one-pixel offsets, drawn before
                        // the LightGreen text on top.
                        for (int i = 0; i < 4; i++)
                        {
                            Vector2 outlineOffset = i == 0 ? new Vector2(-1f, 0f) : i == 1 ? new Vector2(1f, 0f) : i == 2 ? new Vector2(0f, -1f) : new Vector2(0f, 1f);
                            spriteBatch.DrawString(font, entryNote, notePosition + outlineOffset, Color.Black * 0.9f, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
                        }
                        spriteBatch.DrawString(font, entryNote, notePosition, Color.LightGreen, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
                    }
                    cursor.Y += font.LineSpacing + spacing * 0.5f;
                }
                cursor.Y += spacing;
            }

            this.DrawDivider(spriteBatch, origin + cursor, bounds.Width, null);
            cursor.Y += spacing;

            // Shows startTick - endTick as a remaining count, then endTick beside it, offset by the first
            // label's width at 0.9 scale.
            if (trackerTimer.Update(Actor.startTick - Actor.endTick, 0L, 0L)) trackerTimer.label = $"{App.Strings.StringTable.BGE()}{(Actor.startTick - Actor.endTick).ToString(App.Strings.StringTable.DO())}{App.Strings.StringTable.cf()}";
            string remainingText = trackerTimer.label;
            this.DrawOutlinedText(spriteBatch, remainingText, origin + cursor, Color.OrangeRed, 0.9f);

            if (trackerBonus.Update(Actor.endTick, 0L, 0L)) trackerBonus.label = $"{App.Strings.StringTable.S()}{Actor.endTick.ToString(App.Strings.StringTable.DO())}{App.Strings.StringTable.BGe()}";
            string bonusText = trackerBonus.label;
            Vector2 bonusPosition = origin + cursor + new Vector2(font.MeasureString(remainingText).X * 0.9f, 0f);
            this.DrawOutlinedText(spriteBatch, bonusText, bonusPosition, Color.MediumPurple, 0.9f);

            cursor.Y += font.LineSpacing * 0.9f + spacing;

            // Shown only for invulnerable actors with a non-empty MergedFromType. textLeft is
            // rebuilt only when that string's reference differs from the one kept in textRight.
            if (Actor.IsInvulnerable && !string.IsNullOrEmpty(Actor.MergedFromType))
            {
                if ((object)textRight != (object)Actor.MergedFromType) { textRight = Actor.MergedFromType; textLeft = string.Concat(App.Strings.StringTable.BGF(), Actor.MergedFromType); }
                spriteBatch.DrawString(font, textLeft, origin + cursor, Color.LightSlateGray * 0.8f, 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
                cursor.Y += font.LineSpacing * 0.85f + spacing;
            }

            cursor.Y += spacing;

            // pulse swings between 0.4 and 1.0 as intensity changes, scaling the hint's
            // BorderColor.
            float pulse = 0.7f + 0.3f * (float)System.Math.Sin(intensity * 0.05f);
            Vector2 hintSize = font.MeasureString(hint) * 0.9f;
            // The hint is centered across the panel width, with a half-opacity black shadow drawn
            // one pixel down and right before it.
            Vector2 hintPosition = new Vector2(origin.X + (bounds.Width - hintSize.X) / 2f, origin.Y + cursor.Y);
            spriteBatch.DrawString(font, hint, hintPosition + new Vector2(1f, 1f), Color.Black * 0.5f, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, hint, hintPosition, BorderColor * pulse, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
        }
    }
}
