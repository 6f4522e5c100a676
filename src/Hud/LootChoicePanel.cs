/*
 * Shows a modal reward panel of four item cards and lets the local player buy each card's item
 * once for a fixed gold cost. Open resets the animation and input state and rolls the items, which
 * stay cached in slots until the session stage changes. Each frame, Update advances the timers and
 * closes the panel when the owner reports no health or the session has no player. Otherwise it
 * recomputes the layout and turns a fresh left click into Close or TryUnlock. Draw recomputes the
 * same layout and paints from the bounds, hover and shake fields that Update maintains.
 */
using System;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using EvvaBex.Interfaces;
using Effects2;
using Items;
using ItemDefinition = Items.ItemDefinition;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DMath = System.Math;

namespace Hud;

/// <summary>
/// Reward panel with four item cards; each card can be unlocked once for <see cref="UnlockCost"/>.
/// </summary>
internal class LootChoicePanel {
  /// <summary>
  /// One fixed price for every card. It is checked in TryUnlock and DrawCard and formatted into the
  /// header, the card buttons and the not-enough-gold message.
  /// </summary>
  public const int UnlockCost = 3500;

  /// <summary>
  /// One entry per card, indexed by card position. Kind selects the card's background from the
  /// fallback frames (cards 1 and 2 share Kind 1). A non-null Pool means the item name is picked at
  /// random from it; a null Pool means RollChoices retries a single fixed name until the item has a
  /// model.
  /// </summary>
  private readonly static (string Title, string Subtitle, Color Accent, int Kind, string[]? Pool)[] Choices = [
    (StringTable.So(), StringTable.BEP(), new(120, 170, 255), 0, [StringTable.Fh(), StringTable.EM()]),
    (StringTable.BEp(), StringTable.BEQ(), new(255, 95, 85), 1, [StringTable.Em(), StringTable.aFC()]),
    (StringTable.BEq(), StringTable.BER(), new(120, 230, 150), 1, [StringTable.aFb(), StringTable.aeu()]),
    (StringTable.BEr(), StringTable.BES(), new(195, 120, 255), 2, null),
  ];

  private static readonly Color BackgroundBottom = new(12, 10, 22);
  private static readonly Color BackgroundTop = new(20, 16, 34);
  private static readonly Color Gold = new(255, 215, 0);
  private static readonly Color GoldLight = new(255, 240, 170);
  private static readonly Color GoldDark = new(120, 90, 10);
  private static readonly Color Violet = new(180, 100, 255);
  private static readonly Color TextSoft = new(200, 190, 230);
  private static readonly Color TextMuted = new(140, 130, 170);
  private static readonly Color CardBackground = new(18, 24, 44);

  /// <summary>
  /// Parallel to Choices, cardBounds and buttonBounds. Entries stay null until the first
  /// RollChoices, and a null entry is treated as taken everywhere.
  /// </summary>
  private readonly ChoiceSlot?[] slots = new ChoiceSlot?[4];
  /// <summary>
  /// Stage value the current slots were rolled for. Starting at -1 guarantees the first call rolls,
  /// because the rolled value is never below 1.
  /// </summary>
  private int rolledFor = -1;
  private bool isOpen;
  private Building? owner;
  private float time;
  private float openTime;
  /// <summary>
  /// Set on Open so the click that opened the panel is not also read as a card or close click.
  /// </summary>
  private bool waitForRelease;
  private MouseState previousMouse;
  /// <summary>
  /// Strength of the "can't afford" jiggle, from 1 down to 0. shakeIndex names the card it applies
  /// to, with -1 meaning none.
  /// </summary>
  private float shake;
  private int shakeIndex = -1;
  private float closeHover;
  /// <summary>
  /// Per-button hover blend from 0 to 1, eased by StepHover and used to brighten affordable
  /// buttons.
  /// </summary>
  private readonly float[] buttonHover = new float[4];
  private readonly Rectangle[] cardBounds = new Rectangle[4];
  private readonly Rectangle[] buttonBounds = new Rectangle[4];
  private Rectangle panelBounds;
  private Rectangle closeBounds;

  /// <summary>whether the panel is showing.</summary>
  public bool IsOpen => isOpen;

  /// <summary>
  /// opens the panel for the given owner and rolls the offered items.</summary>
  public void Open(Building player) {
    // Without an owner or an active layout the panel stays closed and no state is touched.
    if (player == null || !GameSession.GetInstance().HasActiveLayout()) return;

    owner = player;
    isOpen = true;

    time = openTime = 0;
    // Input stays ignored until both mouse buttons are up; see the release check in Update.
    waitForRelease = true;
    shake = 0;
    shakeIndex = -1;
    closeHover = 0;

    for (int i = 0; i < buttonHover.Length; i++) buttonHover[i] = 0;
    // Seeding previousMouse keeps the click edge detection from seeing a stale state.
    previousMouse = ScaledMouse.GetScaledState();

    // Rolls only if the stage changed or nothing was rolled yet, so reopening at the same stage
    // shows the same items and keeps already taken cards taken.
    RollChoices();

    GameSession.GetInstance().Hud?.Collapse();
    AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect15(), 0.8f, null, null, 5000f);
  }

  /// <summary>close the panel.</summary>
  public void Close() {
    // The slots are left intact, so a later Open at the same stage reuses them.
    isOpen = false;
    owner = null;
  }

  public bool IsOpenAt(Point mousePos) => isOpen;

  /// <summary>rolls the four offered items.</summary>
  private void RollChoices() {
    var dk = GameSession.GetInstance();
    // The stage is clamped to at least 1. For example, a stage of 0 or -3 counts as 1, which keeps
    // it distinct from the initial rolledFor of -1.
    int luck = DMath.Max(1, dk.stage);

    // The check on slots[0] also forces a roll if the array was never filled.
    if (rolledFor == luck && slots[0] != null) return; // already rolled for this value

    rolledFor = luck;

    for (int i = 0; i < 4; i++) {
      var slot = Choices[i];
      IItem? item;

      // Picks uniformly from the pool through the session's shared random, so with two names each
      // has a one in two chance.
      if (slot.Pool != null) item = ItemFactory.CreateItem(0, false, true, -1, ItemTrait.None, slot.Pool[dk.random.Next(slot.Pool.Length)], null);
      else {
        // After 30 attempts the last result is kept even if it still has no model, or is null.
        item = null;
        // retry until the item comes with a model
        for (int k = 0; k < 30 && (item as ItemDefinition)?.Model == null; k++) item = ItemFactory.CreateItem(0, false, true, -1, ItemTrait.None, StringTable.asL(), null);
      }

      // A failed roll leaves a card that is already taken, so it cannot be bought and draws greyed
      // out.
      slots[i] = new() { Item = item, Taken = item == null };
    }
  }

  public void Update(GameTime gameTime) {
    if (!isOpen) return;

    var dk = GameSession.GetInstance();
    float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

    time += dt;
    openTime += dt;
    // Decays at 2.5 per second, so a full shake of 1 fades out in 0.4 seconds.
    if (shake > 0) shake = DMath.Max(0, shake - dt * 2.5f);

    // The panel closes itself when the owner is gone or not valid, or when player is null. player also
    // supplies the drop position in TryUnlock.
    if (owner == null || !owner.HasHealth() || dk.player == null) { Close(); return; }

    // Called every frame so a stage change while the panel is open rerolls the cards.
    RollChoices();
    UpdateLayout();

    var mouse = ScaledMouse.GetScaledState();
    var mp = mouse.Position;

    StepHover(ref closeHover, closeBounds.Contains(mp), dt);

    // Taken and null slots never gain hover, so their buttons fade back to 0.
    for (int i = 0; i < 4; i++)
      StepHover(ref buttonHover[i], buttonBounds[i].Contains(mp) && !(slots[i]?.Taken ?? true), dt);

    // ignore the click that opened us, then wait for the next one
    if (waitForRelease) {
      // Both buttons must be released at once before input is accepted. previousMouse is still
      // tracked so the first press after that counts as a new edge.
      if (mouse.LeftButton == ButtonState.Released && mouse.RightButton == ButtonState.Released) waitForRelease = false;
      previousMouse = mouse;
      return;
    }

    // A click is only the frame where the left button goes from released to pressed, so holding
    // the button fires once.
    bool click = mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released;
    previousMouse = mouse;
    if (!click) return;

    // The close button is tested before the cards, so it wins if the bounds ever overlap.
    if (closeBounds.Contains(mp)) { Close(); return; }

    for (int i = 0; i < 4; i++)
      if (buttonBounds[i].Contains(mp)) { TryUnlock(i); return; }
  }

  private void TryUnlock(int index) {
    var dk = GameSession.GetInstance();
    var slot = slots[index];
    // Guards against double purchase and against empty or unrolled cards.
    if (slot is null || slot.Taken || slot.Item is null) return;

    // Nothing is charged on failure. A message is queued and the card is shaken to show the
    // refusal.
    if (dk.LocalPlayer.Gold < UnlockCost) {
      // Messages and MessageTimes are appended together so their entries stay paired.
      dk.Messages.Add(StringTable.BEl() + UnlockCost.ToString(StringTable.DO()) + StringTable.BL());
      dk.MessageTimes.Add(0f);
      shake = 1; shakeIndex = index;
      return;
    }

    // Gold is deducted and the card marked taken before the item is delivered, so it counts as
    // bought whether it lands in the player's items or on the ground.
    dk.LocalPlayer.Gold -= UnlockCost;
    slot.Taken = true;

    var item = slot.Item as ItemDefinition;
    // If AddItem refuses the item, it is dropped into the world as a LootBeacon instead.
    if (item != null && dk.LocalPlayer.AddItem(item))
      dk.Messages.Add(StringTable.BEM() + item.Name + StringTable.FJ() + item.Summarize() + StringTable.BEm());
    else if (item != null) {
      // The drop uses player's position when player exists and falls back to LocalPlayer.Position.
      Vector2 position = dk.player?.Position ?? dk.LocalPlayer.Position;
      // The beacon reuses the item's icon for its display.
      dk.Rewards.Add(new LootBeacon(item, position, item.Icon));
      dk.Messages.Add(StringTable.BEM() + item.Name + StringTable.BdZ());
    }

    // One time entry matches the single message added by the branch above.
    dk.MessageTimes.Add(0f);
    dk.CloseOverlay();
    AudioManager.PlaySoundAt(dk.EffectHost.Effect22(), 1f, null, null, 5000f);
  }

  private void UpdateLayout() {
    var dk = GameSession.GetInstance();
    int viewW = dk.ScreenWidth, viewH = dk.ScreenHeight;

    // The panel is capped at 1220x620 and keeps at least 40 px side and 30 px top/bottom margins.
    // For example, on 1920x1080 it is 1220x620 placed at (350, 230).
    int w = DMath.Min(1220, viewW - 80);
    int h = DMath.Min(620, viewH - 60);

    panelBounds = new(
      (viewW - w) / 2,
      (viewH - h) / 2,
      w, h);

    closeBounds = new(panelBounds.Right - 46, panelBounds.Y + 10, 36, 36);

    // Cards start 118 px below the panel top, leaving room for the header and divider. In the
    // 1920x1080 case cardTop is 348 and cardH is 850 - 26 - 348 = 476.
    int cardTop = panelBounds.Y + 118;
    int cardH = panelBounds.Bottom - 26 - cardTop;
    // 80 is the 40 px margin on each side and 48 is three 16 px gaps. For a 1220 px panel each
    // card is (1220 - 128) / 4 = 273 px wide.
    int cardW = (panelBounds.Width - 80 - 48) / 4; // 4 cards with 16px gaps

    for (int i = 0; i < 4; i++) {
      // Only the shaken card moves, oscillating horizontally by up to 5 px scaled by shake. The
      // button moves with it because it is derived from cardBounds.
      int offset = shake > 0 && shakeIndex == i ? (int)(MathF.Sin(time * 55) * 5 * shake) : 0;
      cardBounds[i] = new(panelBounds.X + 40 + i * (cardW + 16) + offset, cardTop, cardW, cardH);
      // The button is inset 14 px on each side and sits 14 px above the card bottom, with a 48 px
      // height.
      buttonBounds[i] = new(cardBounds[i].X + 14, cardBounds[i].Bottom - 62, cardBounds[i].Width - 28, 48);
    }
  }

  /// <summary>
  /// Eases at 7 units per second, so hover goes fully on or off in about 0.14 seconds.
  /// </summary>
  private static void StepHover(ref float value, bool up, float dt) => value = MathHelper.Clamp(value + (up ? dt * 7 : -dt * 7), 0, 1);

  public void Draw(SpriteBatch sb) {
    if (!isOpen) return;

    var dk = GameSession.GetInstance();

    var pixel = dk.textures.GetTexture01();
    var font = dk.Font;
    // Draw skips silently if the one-pixel texture or the font is not loaded yet.
    if (pixel is null || font is null) return;

    // Layout is recomputed here as well as in Update so the drawn bounds follow the current screen
    // size and shake phase.
    UpdateLayout();

    // Fades everything in over the first 0.25 seconds after Open; every color below is multiplied
    // by it.
    float appear = DMath.Min(1, openTime * 4);
    // Oscillates between 0 and 1 with a period of about 2.5 seconds to pulse the aura.
    float breathe = (float)(DMath.Sin(time * 2.5) * 0.5 + 0.5);

    // dim the world behind it
    sb.Draw(pixel, new Rectangle(0, 0, dk.ScreenWidth, dk.ScreenHeight), Color.Black * (0.62f * appear));

    var panel = panelBounds;

    // soft gold aura
    var aura = panel; aura.Inflate(18, 18);
    sb.Draw(pixel, aura, Gold * ((0.05f + 0.02f * breathe) * appear));

    var aura2 = panel; aura2.Inflate(8, 8);
    sb.Draw(pixel, aura2, Gold * ((0.12f + 0.04f * breathe) * appear));

    // panel body + gold frame
    var frame = panel; frame.Inflate(4, 4);
    sb.Draw(pixel, frame, Gold * (0.85f * appear));

    sb.Draw(pixel, new Rectangle(frame.X, frame.Y, frame.Width, 1), GoldLight * appear);
    sb.Draw(pixel, new Rectangle(frame.X, frame.Y, 1, frame.Height), GoldLight * appear);
    sb.Draw(pixel, new Rectangle(frame.X, frame.Bottom - 1, frame.Width, 1), GoldDark * appear);
    sb.Draw(pixel, new Rectangle(frame.Right - 1, frame.Y, 1, frame.Height), GoldDark * appear);

    // The gradient covers the panel rect, so only the 4 px inflated gold frame stays visible
    // around it.
    LootPicker.DrawVerticalGradient(sb, pixel, panel, Color.Lerp(BackgroundTop, Gold, 0.16f), BackgroundBottom, appear * 0.98f);
    LootPicker.DrawDotPattern(sb, pixel, panel, Color.White * (0.022f * appear), 18);
    LootPicker.DrawShadow(sb, pixel, panel, appear);

    // inner gold line + corner marks
    var inner = panel; inner.Inflate(-6, -6);
    LootPicker.DrawBorder(sb, pixel, inner, 1, GoldLight * (0.25f * appear));
    LootPicker.DrawGridLines(sb, pixel, inner, Gold * (0.45f * appear), 14);
    LootPicker.DrawCornerBrackets(sb, pixel, panel, 22, 2, GoldLight * appear);

    foreach (var corner in new Point[] {
      new(panel.X, panel.Y), new(panel.Right, panel.Y),
      new(panel.X, panel.Bottom), new(panel.Right, panel.Bottom) }) LootPicker.DrawDisc(sb, pixel, corner, 7, Gold * appear, Color.White * (0.85f * appear));

    LootPicker.DrawEmbers(sb, pixel, panel, Gold, time, 7, 18, appear * 0.8f);

    LootPicker.DrawSweepGlint(sb, pixel, panel, time * 0.6f, appear * 0.35f);

    // highlight band along the top edge
    sb.Draw(pixel, new Rectangle(panel.X + 1, panel.Y + 1, panel.Width - 2, 3), Gold * (0.7f * appear));
    sb.Draw(pixel, new Rectangle(panel.X + panel.Width / 4, panel.Y + 2, panel.Width / 2, 1), Color.White * (0.5f * appear));

    // ---- header ----

    string title = StringTable.ahr();
    float titleScale = 1.45f;

    var titleSize = font.MeasureString(title) * titleScale;
    // Centered horizontally using the scaled size, 16 px below the panel top. The shadow and
    // violet offset copies are drawn before it so the gold text ends up on top.
    var titlePos = new Vector2(panel.X + (panel.Width - titleSize.X) / 2f, panel.Y + 16);

    sb.DrawString(font, title, titlePos + new Vector2(3, 3), Color.Black * (0.7f * appear), 0, Vector2.Zero, titleScale, SpriteEffects.None, 0);
    sb.DrawString(font, title, titlePos + Vector2.One, Violet * (0.45f * appear), 0, Vector2.Zero, titleScale, SpriteEffects.None, 0);
    sb.DrawString(font, title, titlePos, Gold * appear, 0, Vector2.Zero, titleScale, SpriteEffects.None, 0);

    string keys = StringTable.BEN() + UnlockCost.ToString(StringTable.DO()) + StringTable.BEn();
    var keysSize = font.MeasureString(keys) * 0.75f;

    sb.DrawString(font, keys,
      new Vector2(panel.X + (panel.Width - keysSize.X) / 2f, titlePos.Y + titleSize.Y + 4),
      TextSoft * (0.85f * appear), 0, Vector2.Zero, 0.75f, SpriteEffects.None, 0);

    // divider
    int dividerY = panel.Y + 96;
    sb.Draw(pixel, new Rectangle(panel.X + 40, dividerY, panel.Width - 80, 1), Gold * (0.4f * appear));
    LootPicker.DrawDisc(sb, pixel, new(panel.X + 40, dividerY), 3, Gold * appear, GoldLight * appear);
    LootPicker.DrawDisc(sb, pixel, new(panel.Right - 40, dividerY), 3, Gold * appear, GoldLight * appear);

    CombinePanel.DrawGoldCounter(sb, pixel, font, new Vector2(panel.X + 22, panel.Y + 20), appear);

    // ---- close button ----

    var closeColor = Color.Lerp(TextMuted, Gold, closeHover);
    sb.Draw(pixel, closeBounds, CardBackground * (0.9f * appear));
    LootPicker.DrawBorder(sb, pixel, closeBounds, 1, closeColor * appear);

    string closeText = StringTable.awl();
    var closeSize = font.MeasureString(closeText) * 0.9f;
    sb.DrawString(font, closeText, new Vector2(closeBounds.Center.X - closeSize.X / 2f, closeBounds.Center.Y - closeSize.Y / 2f), closeColor * appear, 0, Vector2.Zero, 0.9f, SpriteEffects.None, 0);

    // ---- the four cards ----

    int hoveredIndex = -1;
    var mp = ScaledMouse.GetScaledState().Position;

    for (int i = 0; i < 4; i++) {
      DrawCard(sb, pixel, font, i, appear);
      // Hover on a card is only tracked for untaken slots, and the hovered card is remembered
      // while all four are drawn.
      if (cardBounds[i].Contains(mp) && !(slots[i]?.Taken ?? true)) hoveredIndex = i;
    }

    // The item detail is drawn after every card so it is never covered by a neighbouring card.
    if (hoveredIndex >= 0 && slots[hoveredIndex]?.Item is { } hovered) dk.SelectionController?.DrawInBounds(sb, cardBounds[hoveredIndex], hovered, appear);
  }

  private void DrawCard(SpriteBatch sb, Texture2D pixel, SpriteFont font, int index, float appear) {
    var dk = GameSession.GetInstance();
    var slot = Choices[index];
    var data = slots[index];
    var bounds = cardBounds[index];

    bool taken = data?.Taken ?? true;
    var item = data?.Item;
    var icons = dk.textures.GetFallbackFrames();
    // Kind indexes the fallback frames. If the array is missing or too short the card simply has
    // no background image.
    var texture = icons is not null && slot.Kind < icons.Length ? icons[slot.Kind] : null;
    // Card 2 gets a green tint on its background; a taken card overrides any tint with grey.
    var frame = index == 2 ? new Color(150, 235, 175) : Color.White;

    if (taken) frame = new(70, 70, 80);

    // card body: dark background + the category icon
    sb.Draw(pixel, bounds, CardBackground * (0.95f * appear));
    if (texture != null) sb.Draw(texture, bounds, frame * ((taken ? 0.35f : 0.6f) * appear));

    // soft shadow at the bottom
    LootPicker.DrawVerticalGradient(sb, pixel, new(bounds.X, bounds.Center.Y, bounds.Width, bounds.Height - bounds.Height / 2), Color.Transparent, Color.Black * 0.82f, appear);

    var frameColor = taken ? TextMuted : slot.Accent;
    LootPicker.DrawBorder(sb, pixel, bounds, 2, frameColor * ((taken ? 0.5f : 0.9f) * appear));
    sb.Draw(pixel, new Rectangle(bounds.X, bounds.Y, bounds.Width, 4), frameColor * ((taken ? 0.4f : 0.9f) * appear));

    // ---- titles ----

    string title = slot.Title;
    float titleScale = 0.95f;
    var titleSize = font.MeasureString(title) * titleScale;
    var titlePos = new Vector2(bounds.Center.X - titleSize.X / 2f, bounds.Y + 12);

    sb.DrawString(font, title, titlePos + Vector2.One, Color.Black * (0.8f * appear), 0, Vector2.Zero, titleScale, SpriteEffects.None, 0);
    sb.DrawString(font, title, titlePos, Color.Lerp(frameColor, Color.White, 0.35f) * appear, 0, Vector2.Zero, titleScale, SpriteEffects.None, 0);

    string subtitle = slot.Subtitle;
    var subSize = font.MeasureString(subtitle) * 0.62f;
    sb.DrawString(font, subtitle, new Vector2(bounds.Center.X - subSize.X / 2f, titlePos.Y + titleSize.Y + 2), TextSoft * (0.8f * appear), 0, Vector2.Zero, 0.62f, SpriteEffects.None, 0);

    // ---- the offered item ----
    if (item is not null) {
      var rarityColor = LootPicker.GetRarityColor(item.Rarity);
      // Godly items cycle hue once every 4 seconds, and each card is offset by 0.11 of a turn so
      // neighbours differ.
      if (item.Rarity == rarity.GODLY) rarityColor = LootPicker.HsvToColor((time * 0.25f + index * 0.11f) % 1f, 0.75f, 1f);

      // The icon is capped at 120 px and shrinks on narrow cards. A 273 px card still gets 120, a
      // 150 px card gets 80.
      int iconSize = DMath.Min(bounds.Width - 70, 120);
      var iconRect = new Rectangle(bounds.Center.X - iconSize / 2, bounds.Y + 74, iconSize, iconSize);

      if (!taken) {
        var aura = iconRect; aura.Inflate(6, 6);
        sb.Draw(pixel, aura, Color.Lerp(rarityColor, Color.White, 0.3f) * ((0.18f + 0.1f * MathF.Sin(time * 4 + index)) * appear));
      }

      sb.Draw(pixel, iconRect, CardBackground * (0.95f * appear));
      LootPicker.DrawBorder(sb, pixel, iconRect, 2, rarityColor * ((taken ? 0.4f : 1f) * appear));

      if (item.Icon != null) {
        var inner = iconRect; inner.Inflate(-12, -12);
        sb.Draw(item.Icon, inner, (taken ? new Color(90, 90, 100) : Color.White) * appear);
      }

      sb.Draw(pixel, new Rectangle(iconRect.X, iconRect.Bottom + 4, iconRect.Width, 5), rarityColor * ((taken ? 0.4f : 1f) * appear));

      string name = item.Name ?? StringTable.t();
      float nameScale = 0.66f;
      var nameSize = font.MeasureString(name) * nameScale;
      // For example, with a 273 px card the limit is 253. A name measuring 300 px at 0.66 drops to
      // a scale of about 0.557, which is re-measured below for vertical placement.
      if (nameSize.X > bounds.Width - 20) nameScale *= (bounds.Width - 20) / nameSize.X; // long names squeeze down instead of overlapping

      nameSize = font.MeasureString(name) * nameScale;
      sb.DrawString(font, name, new Vector2(bounds.Center.X - nameSize.X / 2f, iconRect.Bottom + 16), (taken ? TextMuted : Color.White) * appear, 0, Vector2.Zero, nameScale, SpriteEffects.None, 0);

      string summary = item.Summarize();
      var summarySize = font.MeasureString(summary) * 0.62f;
      sb.DrawString(font, summary, new Vector2(bounds.Center.X - summarySize.X / 2f, iconRect.Bottom + 16 + nameSize.Y + 2), (taken ? TextMuted : rarityColor) * appear, 0, Vector2.Zero, 0.62f, SpriteEffects.None, 0);
    }

    // ---- unlock button ----
    var button = buttonBounds[index];

    if (taken) {
      sb.Draw(pixel, button, new Color(30, 28, 38) * (0.9f * appear));
      LootPicker.DrawBorder(sb, pixel, button, 1, TextMuted * (0.6f * appear));

      string takenText = StringTable.BEO();
      var takenSize = font.MeasureString(takenText) * 0.85f;
      sb.DrawString(font, takenText, new Vector2(button.Center.X - takenSize.X / 2f, button.Center.Y - takenSize.Y / 2f), TextMuted * appear, 0, Vector2.Zero, 0.85f, SpriteEffects.None, 0);

      return;
    }

    bool canAfford = dk.LocalPlayer.Gold >= UnlockCost;

    // The affordable color moves 18 to 43 percent of the way from dark brown to gold as
    // buttonHover rises. Unaffordable buttons use a flat dull color and ignore hover.
    var buttonColor = canAfford ? Color.Lerp(new Color(55, 42, 14), Gold, 0.18f + 0.25f * buttonHover[index]) : new(45, 38, 26);
    sb.Draw(pixel, button, buttonColor * appear);
    LootPicker.DrawBorder(sb, pixel, button, 2, (canAfford ? Gold : TextMuted) * appear);

    // gold sweep along the button while it's affordable
    if (canAfford) LootPicker.DrawSweepGlint(sb, pixel, button, time * 0.9f + index * 0.4f, appear * 0.5f);

    string cost = StringTable.BEo() + UnlockCost.ToString(StringTable.DO());
    float costScale = 0.8f;
    var costSize = font.MeasureString(cost) * costScale;
    // The same squeeze as the item name, keeping 5 px of padding on each side of the button.
    if (costSize.X > button.Width - 10) {
      costScale *= (button.Width - 10) / costSize.X;
      costSize = font.MeasureString(cost) * costScale;
    }

    sb.DrawString(font, cost, new Vector2(button.Center.X - costSize.X / 2f, button.Center.Y - costSize.Y / 2f), (canAfford ? GoldLight : TextMuted) * appear, 0, Vector2.Zero, costScale, SpriteEffects.None, 0);
  }

  /// <summary>
  /// Mutable per-card state: the rolled item and whether it has been bought or was never available.
  /// </summary>
  private sealed class ChoiceSlot {
    public IItem? Item;
    public bool Taken;
  }
}
