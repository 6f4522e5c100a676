/*
 * Shows an overlay listing the player's saved roguelike characters, fetched from the account
 * service, with actions to create, continue or delete one. Update runs each frame: it advances the
 * fade and the timers, lays out the panel for the current screen, and collects finished list and
 * delete requests in Pump. It then sends Escape, wheel and left-click input either to the
 * confirmation modal or to the main panel. Draw lays out again for the size it is given, paints
 * the frame and header, draws the character cards in a scissor-clipped batch, then draws the
 * footer, item tooltip and modal. Results leave through the OnClose, OnPlay, OnDelete and OnCreate
 * callbacks, and Update and Draw do nothing until Open has made the panel visible.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using EvvaBex.Leaderboard;
using EvvaBex.SaveLoad;
using App.Rendering;
using App.Strings;
using Core;
using Effects2;
using Items;
using ItemDefinition = Items.ItemDefinition;

namespace Hud
{
    /// <summary>
    /// Overlay panel that lists the player's saved roguelike characters, lets them continue one,
    /// start a new one, open a lobby with one, or delete one.
    /// </summary>
    internal class CharacterSelectPanel
    {
        private readonly SpriteFont font;
        private readonly Texture2D pixel;
        /// <summary>
        /// Replaced as a whole on each successful list load and shrunk by id on each successful
        /// delete. A card's position in this list sets its vertical slot, so the cards below a
        /// removed entry move up one slot.
        /// </summary>
        private readonly List<RoguelikeCharacterInfo> characters = new List<RoguelikeCharacterInfo>();
        /// <summary>
        /// Keyed by character id and filled from each character's SummaryJson. A character whose
        /// JSON is missing or fails to parse has no entry, and its card then shows no equipped
        /// items and zero bag and bank counts.
        /// </summary>
        private readonly Dictionary<long, RoguelikeCharacterSummary> summaries = new Dictionary<long, RoguelikeCharacterSummary>();
        /// <summary>
        /// Built items are keyed by character id and equipment slot. A failed build is stored as
        /// null too, so GetItem does not retry it every frame. The cache is cleared together with
        /// summaries on each list load.
        /// </summary>
        private readonly Dictionary<(long characterId, int slot), ItemDefinition> itemCache = new Dictionary<(long, int), ItemDefinition>();

        private bool visible;
        private float fade;
        private float time;
        /// <summary>
        /// Set whenever the panel or modal opens or closes, so the click that caused that change is
        /// not read as a new click. Update clears it on the first frame in which the left button is
        /// up.
        /// </summary>
        private bool waitForRelease;
        /// <summary>
        /// Both requests are polled in Pump rather than awaited. A non-null task that is not yet
        /// complete blocks a second request of the same kind.
        /// </summary>
        private Task<AccountApiResult> listTask;
        private Task<AccountApiResult> deleteTask;
        private bool loading;
        /// <summary>
        /// Holds the value StringTable.t() returns when there is no error. Draw, Footer and the
        /// create check compare errorText against that same call.
        /// </summary>
        private string errorText = StringTable.t();
        private string statusText = StringTable.t();
        private float statusTimer;
        /// <summary>
        /// Kept until a list response reports a positive MaxCharacters.
        /// </summary>
        private int maxCharacters = 20;
        /// <summary>
        /// In list pixels. scroll eases toward scrollTarget each Update, and CardRect offsets the
        /// cards by scroll.
        /// </summary>
        private float scroll;
        private float scrollTarget;
        /// <summary>
        /// Counts down from 3 seconds after the first click on a delete button. When it runs out,
        /// pendingDeleteId returns to 0, which means no card is armed.
        /// </summary>
        private float deleteConfirmTimer;
        private long pendingDeleteId;
        /// <summary>
        /// Created on the first Draw and reused afterwards.
        /// </summary>
        private RasterizerState scissorState;
        /// <summary>
        /// Reset at the start of each Draw, set by DrawCard when the mouse is over an equipped
        /// item, and read later in the same Draw to show the tooltip.
        /// </summary>
        private ItemDefinition hoveredItem;
        private Rectangle hoveredItemRect;
        private Rectangle panelRect;
        private Rectangle listRect;
        private Rectangle rankedButton;
        private Rectangle casualButton;
        private Rectangle backButton;
        private Rectangle refreshButton;
        /// <summary>
        /// A non-null value means the modal is open and owns all input. For a new character it is a
        /// placeholder with Id 0, and modalIsNew is true.
        /// </summary>
        private RoguelikeCharacterInfo modalCharacter;
        private bool modalIsNew;
        private Rectangle modalRect;
        private Rectangle modalPlayButton;
        private Rectangle modalLobbyButton;
        private Rectangle modalCancelButton;
        private bool statusIsError;

        /// <summary>
        /// OnPlay receives a character id and its ranked flag. OnCreate receives only the ranked
        /// flag. The panel is closed before any of these is raised.
        /// </summary>
        public Action OnClose;
        public Action<long, bool> OnPlay;
        public Action<long, bool> OnDelete;
        public Action<bool> OnCreate;
        public bool IsOpen => visible;

        public CharacterSelectPanel(SpriteFont font, Texture2D pixel)
        {
            this.font = font;
            this.pixel = pixel;
        }

        /// <summary>
        /// Fade starts again from zero, the list scrolls back to the top, and any armed delete,
        /// open modal and messages are cleared. Then a fresh list request starts. waitForRelease
        /// swallows the click that opened the panel.
        /// </summary>
        public void Open()
        {
            visible = true;
            fade = 0f;
            waitForRelease = true;
            scroll = scrollTarget = 0f;
            pendingDeleteId = 0L;
            modalCharacter = null;
            statusText = StringTable.t();
            errorText = StringTable.t();
            Load();
        }

        /// <summary>
        /// Only hides the panel. A request still in flight is collected by Pump on the next Update
        /// that runs while the panel is visible.
        /// </summary>
        public void Close()
        {
            visible = false;
        }

        /// <summary>Requests the character list from the account service.</summary>
        private void Load()
        {
            // Without a token the panel shows an error and sends no request.
            if (!Menus.PlayerProfile.HasToken)
            {
                errorText = StringTable.Bbh();
                return;
            }

            // A list request still in flight is kept rather than repeated, so extra Refresh clicks
            // do nothing until it completes.
            if (listTask != null && !listTask.IsCompleted) return;

            // loading stays true until Pump sees the task complete. While it is set, the create
            // buttons are disabled and Refresh shows its busy label.
            loading = true;
            errorText = StringTable.t();
            listTask = EvvabexAccountApi.ListRoguelikeCharactersAsync(Menus.PlayerProfile.Token);
        }

        private void DeleteCharacter(long characterId)
        {
            // A delete already in flight makes this call a no-op. pendingDeleteId is cleared right
            // away, so the card's armed look disappears while the request runs.
            if (deleteTask != null && !deleteTask.IsCompleted) return;
            pendingDeleteId = 0L;
            deleteTask = EvvabexAccountApi.DeleteRoguelikeCharacterAsync(Menus.PlayerProfile.Token, characterId);
        }

        /// <summary>Harvest finished list/delete tasks on the update thread.</summary>
        private void Pump()
        {
            if (listTask != null && listTask.IsCompleted)
            {
                // If the task faulted or was cancelled, reading Result throws. The exception is
                // swallowed and the result stays null, which leads to the error branch and its
                // fallback message.
                AccountApiResult accountApiResult = null;
                try
                {
                    accountApiResult = listTask.Result;
                }
                catch { }
                listTask = null;
                loading = false;
                if (accountApiResult != null && accountApiResult.Success)
                {
                    characters.Clear();
                    characters.AddRange(accountApiResult.Characters);
                    // A non-positive MaxCharacters keeps the previous limit.
                    if (accountApiResult.MaxCharacters > 0)
                        maxCharacters = accountApiResult.MaxCharacters;
                    Menus.PlayerProfile.ApplyAccountInfo(accountApiResult);

                    // Summaries and cached items are rebuilt from scratch, because ids and slots
                    // from the previous list may no longer match.
                    summaries.Clear();
                    itemCache.Clear();
                    foreach (RoguelikeCharacterInfo item in characters)
                    {
                        // Characters with no summary JSON, or with JSON that fails to deserialize,
                        // get no summaries entry.
                        if (string.IsNullOrEmpty(item.SummaryJson)) continue;
                        try
                        {
                            summaries[item.Id] = JsonSerializer.Deserialize<RoguelikeCharacterSummary>(item.SummaryJson);
                        }
                        catch { }
                    }
                }
                else
                {
                    // Uses the server's error message when it is non-empty, otherwise a fallback
                    // string.
                    errorText = ((accountApiResult != null && accountApiResult.Error.Length > 0) ? accountApiResult.Error : StringTable.BbI());
                }
            }

            // A delete result is handled in the same call as a list result, so both can complete
            // in one frame.
            if (deleteTask == null || !deleteTask.IsCompleted) return;

            AccountApiResult result = null;
            try
            {
                result = deleteTask.Result;
            }
            catch { }
            deleteTask = null;

            if (result != null && result.Success)
            {
                // Removes by the CharacterId the server returns. The summaries and itemCache
                // entries for that id stay until the next list load.
                characters.RemoveAll((RoguelikeCharacterInfo x) => x.Id == result.CharacterId);
                Menus.PlayerProfile.ApplyAccountInfo(result);
                Notify(StringTable.Bbi(), isError: false);
            }
            else
            {
                Notify(result != null && result.Error.Length > 0 ? result.Error : StringTable.BbJ(), isError: true);
            }
        }

        /// <summary>
        /// The status line shows for 5 seconds, counted down in Update. A new message replaces the
        /// current one and restarts the timer.
        /// </summary>
        private void Notify(string text, bool isError)
        {
            statusText = text;
            statusIsError = isError;
            statusTimer = 5f;
        }

        /// <summary>
        /// A casual character always counts as playable. A ranked one is playable only when its
        /// Status differs from StringTable.Bbj(), the same status DrawCard marks in the danger
        /// color. A casual character with that status can still be opened.
        /// </summary>
        private static bool HasSavedWave(RoguelikeCharacterInfo c)
        {
            if (c.Ranked)
            {
                return c.Status != StringTable.Bbj();
            }
            return true;
        }

        /// <summary>
        /// Example at 1920x1080: the panel is 1140x860 at (390,110), and listRect is
        /// (414,260,1092,618). The four footer buttons span 190*4+16*3=808 px, centred on 960, so
        /// they start at x 556, 762, 968 and 1174 with y 904. The 560x300 modal sits at (680,390),
        /// its two choices at x 710 and 970 with y 498.
        /// </summary>
        private void Layout(int width, int height)
        {
            int num = Math.Min(1140, width - 60);
            int num2 = Math.Min(height - 50, 860);
            panelRect = new Rectangle((width - num) / 2, (height - num2) / 2, num, num2);
            listRect = new Rectangle(panelRect.X + 24, panelRect.Y + 150, panelRect.Width - 48, panelRect.Height - 150 - 92);
            int num3 = panelRect.Bottom - 66;
            int num4 = 190;
            int num5 = 46;
            int num6 = 16;
            int num7 = num4 * 4 + num6 * 3;
            int num8 = panelRect.Center.X - num7 / 2;
            rankedButton = new Rectangle(num8, num3, num4, num5);
            casualButton = new Rectangle(num8 + (num4 + num6), num3, num4, num5);
            refreshButton = new Rectangle(num8 + (num4 + num6) * 2, num3, num4, num5);
            backButton = new Rectangle(num8 + (num4 + num6) * 3, num3, num4, num5);
            modalRect = new Rectangle(panelRect.Center.X - 280, panelRect.Center.Y - 150, 560, 300);
            int num9 = modalRect.Y + 108;
            modalPlayButton = new Rectangle(modalRect.Center.X - 240 - 10, num9, 240, 74);
            modalLobbyButton = new Rectangle(modalRect.Center.X + 10, num9, 240, 74);
            modalCancelButton = new Rectangle(modalRect.Center.X - 80, modalRect.Bottom - 58, 160, 40);
        }

        private Rectangle CardRect(int index)
        {
            // Cards sit every 128 px and are 118 px tall, which leaves a 10 px gap. The width
            // leaves 14 px on the right for the scrollbar. Example: index 3 with scroll 200 puts
            // the card top at listRect.Y + 384 - 200 = listRect.Y + 184.
            return new Rectangle(listRect.X, listRect.Y + index * 128 - (int)scroll, listRect.Width - 14, 118);
        }

        private static Rectangle DeleteRect(Rectangle card)
        {
            // A 90x30 button placed 104 px in from the card's right edge and 12 px down from its
            // top.
            return new Rectangle(card.Right - 104, card.Y + 12, 90, 30);
        }

        public void Update(GameTime gameTime, MouseState mouse, MouseState prevMouse, KeyboardState keyState, KeyboardState prevKeys)
        {
            if (!visible) return;

            // Frame time in seconds. At 4 per second, fade reaches full opacity after 0.25 s.
            float num = (float)gameTime.ElapsedGameTime.TotalSeconds;
            time += num;
            fade = Math.Min(1f, fade + num * 4f);

            if (deleteConfirmTimer > 0f)
            {
                deleteConfirmTimer -= num;
                if (deleteConfirmTimer <= 0f)
                    pendingDeleteId = 0L;
            }
            if (statusTimer > 0f)
            {
                statusTimer -= num;
                if (statusTimer <= 0f)
                    statusText = StringTable.t();
            }

            // Layout runs here from the session's screen size, so the hit rectangles match the
            // screen before input is tested.
            Layout(GameSession.GetInstance().ScreenWidth, GameSession.GetInstance().ScreenHeight);
            Pump();

            // Escape first closes an open modal and returns. Only a second press closes the panel
            // and raises OnClose.
            if (keyState.IsKeyDown(Keys.Escape) && !prevKeys.IsKeyDown(Keys.Escape))
            {
                if (modalCharacter != null)
                {
                    modalCharacter = null;
                    return;
                }
                Close();
                OnClose?.Invoke();
                return;
            }

            // While the modal is open, clicks go only to it. The return below also skips the wheel
            // and scroll easing for those frames.
            if (modalCharacter != null)
            {
                if (waitForRelease)
                {
                    if (mouse.LeftButton == ButtonState.Released) waitForRelease = false;
                    return;
                }
                // A click counts only on the frame the left button goes from released to pressed.
                if (mouse.LeftButton != ButtonState.Pressed || prevMouse.LeftButton != ButtonState.Released) return;

                Point position = mouse.Position;
                // The character is captured before modalCharacter is cleared, so the callbacks
                // still receive its id and ranked flag.
                RoguelikeCharacterInfo roguelikeCharacterInfo = modalCharacter;
                if (modalPlayButton.Contains(position))
                {
                    modalCharacter = null;
                    Close();
                    // A placeholder from a create button raises OnCreate with its mode. An
                    // existing character raises OnPlay with its id and mode.
                    if (modalIsNew)
                        OnCreate?.Invoke(roguelikeCharacterInfo.Ranked);
                    else
                        OnPlay?.Invoke(roguelikeCharacterInfo.Id, roguelikeCharacterInfo.Ranked);
                }
                else if (modalLobbyButton.Contains(position))
                {
                    modalCharacter = null;
                    Close();
                    OnDelete?.Invoke(roguelikeCharacterInfo.Id, roguelikeCharacterInfo.Ranked);
                }
                else if (modalCancelButton.Contains(position) || !modalRect.Contains(position))
                {
                    modalCharacter = null;
                    waitForRelease = true;
                }
                return;
            }

            // Each wheel notch of 120 units moves the target one card pitch of 128 px. Scrolling
            // up gives a positive delta and lowers the target. The wheel counts only while the
            // pointer is over the list.
            int num2 = mouse.ScrollWheelValue - prevMouse.ScrollWheelValue;
            if (num2 != 0 && listRect.Contains(mouse.Position))
            {
                scrollTarget -= (float)num2 / 120f * 128f;
            }
            // The scroll limit is the content height (count*128 minus the final 10 px gap) less
            // the list height, and never below 0. Example: 10 characters with a 618 px list give
            // 1270 - 618 = 652.
            float num3 = Math.Max(0f, (float)(characters.Count * 128 - 10 - listRect.Height));
            scrollTarget = MathHelper.Clamp(scrollTarget, 0f, num3);
            // Exponential easing by min(1, dt*14) of the remaining distance. At 60 fps that is
            // about 23% per frame.
            scroll += (scrollTarget - scroll) * Math.Min(1f, num * 14f);

            // Scrolling has already been updated above, so the list keeps easing while a release
            // is awaited.
            if (waitForRelease)
            {
                if (mouse.LeftButton == ButtonState.Released) waitForRelease = false;
                return;
            }
            if (mouse.LeftButton != ButtonState.Pressed || prevMouse.LeftButton != ButtonState.Released)
                return;

            Point position2 = mouse.Position;
            if (backButton.Contains(position2))
            {
                Close();
                OnClose?.Invoke();
                return;
            }
            if (refreshButton.Contains(position2))
            {
                Load();
                return;
            }
            // Creating needs no load in progress, no error and room below the limit. Footer uses
            // the same test to enable the two create buttons.
            bool flag = !loading && errorText == StringTable.t() && characters.Count < maxCharacters;
            if (rankedButton.Contains(position2) || casualButton.Contains(position2))
            {
                if (!flag)
                {
                    // Only the limit case shows a message. A click during loading or after an
                    // error is ignored silently.
                    if (characters.Count >= maxCharacters)
                        Notify(StringTable.BbK() + maxCharacters + StringTable.Bbk(), isError: true);
                    return;
                }
                // A placeholder with Id 0, ranked when the ranked button was the one hit. The
                // modal then offers creation rather than continuing.
                modalCharacter = new RoguelikeCharacterInfo
                {
                    Id = 0L,
                    Ranked = rankedButton.Contains(position2)
                };
                modalIsNew = true;
                waitForRelease = true;
            }
            else if (listRect.Contains(position2))
            {
                // Cards are tested with the same scroll that Draw uses, so hits match what is
                // drawn. The outer listRect check means the part of a card scrolled outside the
                // list cannot be clicked.
                for (int index = 0; index < characters.Count; index++)
                {
                    Rectangle rect = CardRect(index);
                    if (!rect.Contains(position2)) continue;

                    RoguelikeCharacterInfo character = characters[index];
                    if (DeleteRect(rect).Contains(position2))
                    {
                        // Two-step delete: the first click arms the card for 3 seconds, and a
                        // second click on the same armed card sends the request. Clicking another
                        // card's delete button moves the armed state to that card.
                        if (pendingDeleteId == character.Id)
                            DeleteCharacter(character.Id);
                        else
                        {
                            pendingDeleteId = character.Id;
                            deleteConfirmTimer = 3f;
                        }
                        return;
                    }

                    // A ranked character that HasSavedWave rejects cannot be opened. It gets an
                    // error notice instead of the modal.
                    if (!HasSavedWave(character))
                    {
                        Notify(StringTable.BbL(), isError: true);
                        return;
                    }
                    modalCharacter = character;
                    modalIsNew = false;
                    waitForRelease = true;
                    return;
                }
            }
        }

        public void Draw(SpriteBatch batch, int width, int height)
        {
            MouseState mouse;
            // Without a font or pixel texture nothing is drawn.
            if (!visible || font == null || pixel == null) return;

            // Layout runs again from the size passed to Draw. Update's hit rectangles come from
            // the session's screen size instead.
            Layout(width, height);
            float num = fade;
            // Hover effects use the scaled mouse state read here, not the state passed to Update.
            mouse = ScaledMouse.GetScaledState();
            // Backdrop, outer glow, border, panel fill and title strip are all multiplied by fade,
            // so they fade in together.
            batch.Draw(pixel, new Rectangle(0, 0, width, height), Color.Black * (0.82f * num));
            Rectangle rect = panelRect;
            rect.Inflate(8, 8);
            batch.Draw(pixel, rect, AccentColor * (0.18f * num));
            Rectangle rect2 = panelRect;
            rect2.Inflate(2, 2);
            batch.Draw(pixel, rect2, AccentColor * (0.75f * num));
            batch.Draw(pixel, panelRect, BackgroundColor * (0.97f * num));
            batch.Draw(pixel, new Rectangle(panelRect.X + 1, panelRect.Y + 1, panelRect.Width - 2, 4), TitleColor * (0.3f * num));

            Corners(batch, panelRect, num);
            Header(batch, num);
            hoveredItem = null;

            GraphicsDevice graphicsDevice = batch.GraphicsDevice;
            // The batch must be ended before the rasterizer state and scissor rectangle can
            // change. It restarts below with scissorState and the UI scale matrix, so cards are
            // clipped to the list.
            batch.End();
            if (scissorState == null)
            {
                scissorState = new RasterizerState
                {
                    ScissorTestEnable = true,
                    CullMode = CullMode.None
                };
            }
            // The previous scissor rectangle is saved here and restored after the clipped batch.
            Rectangle scissorRectangle = graphicsDevice.ScissorRectangle;
            float num2 = GameSession.GetUiScale();
            // The list rectangle is scaled by GameSession.GetUiScale() and clipped to the viewport. Width
            // and height are rounded up so the clip never cuts off the last pixel row or column.
            graphicsDevice.ScissorRectangle = Rectangle.Intersect(new Rectangle((int)(listRect.X * num2), (int)(listRect.Y * num2), (int)Math.Ceiling(listRect.Width * num2), (int)Math.Ceiling(listRect.Height * num2)), graphicsDevice.Viewport.Bounds);
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, scissorState, null, GameSession.GetUiScaleMatrix());

            batch.Draw(pixel, listRect, PanelColor * (0.55f * num));

            // The loading text appears only while no characters are loaded, so cards stay visible
            // during a refresh. The dot count is 1 + (int)(time*2) % 3, cycling through 1 to 3
            // dots every 1.5 s.
            if (loading && characters.Count == 0)
            {
                DrawCentered(batch, StringTable.Bbl() + new string('.', 1 + (int)(time * 2f) % 3), listRect.Center.ToVector2(), MutedColor * num, 0.95f);
            }
            else if (errorText != StringTable.t())
            {
                DrawCentered(batch, errorText, listRect.Center.ToVector2() + new Vector2(0f, -14f), DangerColor * num, 0.9f);
                DrawCentered(batch, StringTable.BbM(), listRect.Center.ToVector2() + new Vector2(0f, 16f), MutedColor * num, 0.75f);
            }
            else if (characters.Count == 0)
            {
                DrawCentered(batch, StringTable.Bbm(), listRect.Center.ToVector2() + new Vector2(0f, -16f), TextColor * num, 1.1f);
                DrawCentered(batch, StringTable.BbN(), listRect.Center.ToVector2() + new Vector2(0f, 16f), MutedColor * num, 0.72f);
            }
            else
            {
                for (int i = 0; i < characters.Count; i++)
                {
                    Rectangle rectangle = CardRect(i);
                    // Cards lying wholly above or below the list are skipped, and the rest are
                    // clipped by the scissor.
                    if (rectangle.Bottom >= listRect.Y && rectangle.Y <= listRect.Bottom)
                        DrawCard(batch, characters[i], rectangle, i, mouse, num);
                }
                // A scrollbar appears only when the content overflows. The thumb is proportional
                // in size, at least 28 px. Example: content 1270, list 618, track 610 gives a
                // thumb of 610*618/1270 ≈ 296 px, placed at (610-296)*scroll/652 below the track
                // top.
                float val = characters.Count * 128 - 10;
                if (val > listRect.Height)
                {
                    Rectangle rectangle2 = new Rectangle(listRect.Right - 8, listRect.Y + 4, 5, listRect.Height - 8);
                    batch.Draw(pixel, rectangle2, FrameColor * (0.35f * num));
                    int num3 = Math.Max(28, (int)(rectangle2.Height * ((float)listRect.Height / val)));
                    int num4 = rectangle2.Y + (int)((float)(rectangle2.Height - num3) * (scroll / Math.Max(1f, val - (float)listRect.Height)));
                    batch.Draw(pixel, new Rectangle(rectangle2.X, num4, rectangle2.Width, num3), TitleColor * (0.6f * num));
                }
            }

            // The clipped batch ends, the saved scissor is restored, and drawing resumes with
            // default states under the UI scale.
            batch.End();
            graphicsDevice.ScissorRectangle = scissorRectangle;
            batch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, GameSession.GetUiScaleMatrix());

            DrawOutline(batch, listRect, AccentColor * (0.35f * num), 1);
            Footer(batch, mouse, num);

            // The tooltip is drawn after the footer so it lies on top. It is suppressed while the
            // modal is open, because DrawCard sets hoveredItem regardless of the modal.
            if (hoveredItem != null && modalCharacter == null)
                GameSession.GetInstance().SelectionController?.DrawInBounds(batch, hoveredItemRect, hoveredItem, num);
            // The modal is drawn last so it covers the panel and the cards.
            if (modalCharacter != null)
                Modal(batch, mouse, num);
        }

        private void Modal(SpriteBatch batch, MouseState mouse, float a)
        {
            // Dims the whole panel, then draws the modal box with the same glow, border and corner
            // style as the panel.
            RoguelikeCharacterInfo currentCharacter = modalCharacter;
            batch.Draw(pixel, panelRect, Color.Black * (0.72f * a));
            Rectangle rectangle = modalRect;
            rectangle.Inflate(6, 6);
            batch.Draw(pixel, rectangle, AccentColor * (0.22f * a));
            Rectangle rectangle2 = modalRect;
            rectangle2.Inflate(2, 2);
            batch.Draw(pixel, rectangle2, AccentColor * (0.85f * a));
            batch.Draw(pixel, modalRect, BackgroundColor * a);
            Corners(batch, modalRect, a);

            // A planet index outside BiomeData.Biomes leaves this null, and the description falls
            // back to a default name.
            Modifiers planetDefinition = currentCharacter.Planet >= 0 && currentCharacter.Planet < BiomeData.Biomes.Length ? BiomeData.Biomes[currentCharacter.Planet] : null;

            DrawCentered(batch, StringTable.Bbn(), new Vector2(modalRect.Center.X, modalRect.Y + 30), TitleColor * a, 1.15f);
            // An existing character is described by class, level, planet, wave and mode. A new one
            // gets a sentence built around its mode label.
            string text = !modalIsNew ? (HeroClassName(currentCharacter.HeroClass) + StringTable.BbO() + currentCharacter.Level + StringTable.agS() + (planetDefinition?.DisplayName ?? StringTable.Bbo()) + StringTable.BbP() + currentCharacter.Wave + StringTable.agS() + (currentCharacter.Ranked ? StringTable.aUO() : StringTable.Bbp())) : (StringTable.BbQ() + (currentCharacter.Ranked ? StringTable.aUO() : StringTable.Bbp()) + StringTable.Bbq());
            DrawCentered(batch, text, new Vector2(modalRect.Center.X, modalRect.Y + 66), TextColor * a, 0.72f);

            // The play choice takes the ranked or casual accent, and its subtitle depends on
            // whether the character is new.
            DrawChoice(batch, modalPlayButton, StringTable.aGP(), modalIsNew ? StringTable.Bbr() : StringTable.BbR(), mouse, currentCharacter.Ranked ? RankedColor : CasualColor, a);
            DrawChoice(batch, modalLobbyButton, StringTable.BbS(), StringTable.Bbs(), mouse, DangerColor, a);
            DrawCentered(batch, StringTable.BbT(), new Vector2(modalRect.Center.X, modalPlayButton.Bottom + 18), MutedColor * a, 0.58f);
            DrawCentered(batch, StringTable.Bbt(), new Vector2(modalRect.Center.X, modalPlayButton.Bottom + 36), MutedColor * a, 0.58f);
            DrawButton(batch, modalCancelButton, StringTable.BbU(), mouse, enabled: true, TextColor, a);
        }

        private void DrawChoice(SpriteBatch batch, Rectangle rect, string top, string sub, MouseState mouse, Color accent, float alpha)
        {
            // On hover the choice gets a 6 px glow in its accent, a stronger border and a lighter
            // fill, and its title turns white.
            bool flag = rect.Contains(mouse.Position);
            if (flag)
            {
                Rectangle rect2 = rect;
                rect2.Inflate(6, 6);
                batch.Draw(pixel, rect2, accent * (0.25f * alpha));
            }
            Rectangle rect3 = rect;
            rect3.Inflate(2, 2);
            batch.Draw(pixel, rect3, (flag ? accent : AccentColor) * ((flag ? 0.95f : 0.6f) * alpha));
            batch.Draw(pixel, rect, (flag ? HoverColor : PanelColor) * alpha);
            DrawCentered(batch, top, new Vector2(rect.Center.X, rect.Y + 26), (flag ? Color.White : accent) * alpha, 1f);
            DrawCentered(batch, sub, new Vector2(rect.Center.X, rect.Y + 54), MutedColor * alpha, 0.6f);
        }

        private void Header(SpriteBatch batch, float a)
        {
            string text = StringTable.Bbu();
            // The title is drawn at 1.35 scale with a black shadow offset by 2 px.
            Vector2 vector = font.MeasureString(text) * 1.35f;
            Vector2 value = new Vector2(panelRect.Center.X - vector.X / 2f, panelRect.Y + 22);
            batch.DrawString(font, text, value + new Vector2(2f, 2f), Color.Black * (0.6f * a), 0f, Vector2.Zero, 1.35f, SpriteEffects.None, 0f);
            batch.DrawString(font, text, value, TitleColor * a, 0f, Vector2.Zero, 1.35f, SpriteEffects.None, 0f);

            int num = (int)(value.Y + vector.Y / 2f);
            // Decorative rules on each side of the title, at least 20 px long. Example: a 1140 px
            // panel and a 300 px title give (1140-300)/2 - 60 = 360 px each.
            int num2 = Math.Max(20, (int)((panelRect.Width - vector.X) / 2f - 60f));
            batch.Draw(pixel, new Rectangle(panelRect.X + 30, num, num2, 2), AccentColor * (0.5f * a));
            batch.Draw(pixel, new Rectangle(panelRect.Right - 30 - num2, num, num2, 2), AccentColor * (0.5f * a));

            int num3 = (int)(value.Y + vector.Y + 14f);
            Texture2D iconAtlas = GameSession.GetInstance().GetParticleTexture();
            int num4 = panelRect.X + 36;
            // The rank icon is drawn only when the particle texture exists. It pushes the text 66
            // px to the right.
            if (iconAtlas != null)
            {
                Rectangle destRect = new Rectangle(num4, num3 - 4, 54, 54);
                GameSession.DrawFrame(batch, iconAtlas, Menus.PlayerProfile.RoguelikeLevel, destRect, a);
                num4 += 66;
            }

            long points = Menus.PlayerProfile.RoguelikePoints;
            long nextThreshold = ProgressionTable.NextThreshold(points);
            string text2 = StringTable.BbV() + Menus.PlayerProfile.RoguelikeLabel + StringTable.Ct() + points.ToString(StringTable.DO()) + StringTable.aUN();
            batch.DrawString(font, text2, new Vector2(num4, num3), TextColor * a, 0f, Vector2.Zero, 0.95f, SpriteEffects.None, 0f);

            // When NextThreshold returns a positive value, the next threshold is shown. Otherwise
            // an alternate line is shown.
            string value2 = ((nextThreshold > 0) ? (StringTable.BbW() + nextThreshold.ToString(StringTable.DO()) + StringTable.Bbw()) : StringTable.Bbv());
            batch.DrawString(font, value2, new Vector2(num4, num3 + 28), MutedColor * a, 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);

            // The count against the limit turns to the danger color once the limit is reached.
            string text3 = characters.Count + StringTable.DA() + maxCharacters + StringTable.BbX();
            Vector2 vector2 = font.MeasureString(text3) * 0.8f;
            batch.DrawString(font, text3, new Vector2(panelRect.Right - 36 - vector2.X, num3 + 4), ((characters.Count >= maxCharacters) ? DangerColor : MutedColor) * a, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
            string text4 = StringTable.Bbx();
            Vector2 vector3 = font.MeasureString(text4) * 0.66f;
            batch.DrawString(font, text4, new Vector2(panelRect.Right - 36 - vector3.X, num3 + 30), MutedColor * (0.8f * a), 0f, Vector2.Zero, 0.66f, SpriteEffects.None, 0f);
        }

        private void DrawCard(SpriteBatch batch, RoguelikeCharacterInfo c, Rectangle rect, int index, MouseState mouse, float a)
        {
            // flag marks the special status string (danger-colored wave label and tag), and flag2
            // marks the card as playable. flag3 is hover, which needs no open modal and the mouse
            // inside both the card and the list, because a card may extend past the list edges.
            bool flag = c.Status == StringTable.Bbj();
            bool flag2 = HasSavedWave(c);
            bool flag3 = modalCharacter == null && rect.Contains(mouse.Position) && listRect.Contains(mouse.Position);

            Modifiers planetDefinition = c.Planet >= 0 && c.Planet < BiomeData.Biomes.Length ? BiomeData.Biomes[c.Planet] : null;
            // Without a planet definition the card uses a neutral grey for its planet tint.
            Color color2 = planetDefinition != null ? planetDefinition.PrimaryColor : new Color(160, 160, 180);
            Color color3 = (flag2 ? (c.Ranked ? RankedColor : CasualColor) : DisabledColor);
            batch.Draw(pixel, rect, (flag3 && flag2 ? HoverColor : CardColor) * (0.96f * a));
            batch.Draw(pixel, new Rectangle(rect.X, rect.Y, 5, rect.Height), color3 * (0.9f * a));
            DrawOutline(batch, rect, ((flag3 && flag2) ? TitleColor : FrameColor) * ((flag3 ? 0.8f : 0.45f) * a), 1);
            // Unplayable cards get an extra dark layer over the fill.
            if (!flag2)
            {
                batch.Draw(pixel, rect, Color.Black * (0.35f * a));
            }

            Rectangle rectangle = new Rectangle(rect.X + 16, rect.Y + 14, 90, 90);
            Texture2D[] array = GameSession.GetInstance().textures?.IconFrames;
            Texture2D texture2D = ((array != null && c.Planet >= 0 && c.Planet < array.Length) ? array[c.Planet] : null);
            batch.Draw(pixel, new Rectangle(rectangle.X - 2, rectangle.Y - 2, rectangle.Width + 4, rectangle.Height + 4), color2 * (0.25f * a));
            if (texture2D != null)
            {
                (int size, int frames) tuple = ArtCatalog.GetStripLayout(texture2D);
                int item = tuple.size;
                int item2 = tuple.frames;
                // The frame index advances at 14 frames per second, offset by index*17 so
                // neighbouring cards are out of step. Frames are read 10 per row. Example: time
                // 2.0, index 1 and 40 frames give (28+17) % 40 = 5, which is column 5, row 0.
                int val = (int)(time * 14f + index * 17) % Math.Max(1, item2);
                Rectangle value = new Rectangle((val % 10) * item, (val / 10) * item, item, item);
                batch.Draw(texture2D, rectangle, value, ((flag2 ? Color.White : new Color(120, 120, 120))) * a);
            }
            else
            {
                // With no icon texture, a placeholder is drawn: 2 px horizontal strips form a disc
                // of radius 0.42 of the width, brighter toward the middle. Example: a 90 px box
                // gives a radius of 37.8, with strips at j = -37, -35, up to 37, and alpha from
                // about 0.18 at the rim to 0.40 at the centre.
                batch.Draw(pixel, rectangle, new Color(10, 8, 12) * a);
                Vector2 center = rectangle.Center.ToVector2();
                float num = (float)rectangle.Width * 0.42f;
                for (int j = -(int)num; (float)j <= num; j += 2)
                {
                    float num2 = MathF.Sqrt(Math.Max(0f, num * num - (float)(j * j)));
                    float num3 = 0.18f + 0.22f * (1f - Math.Abs((float)j) / num);
                    batch.Draw(pixel, new Rectangle((int)(center.X - num2), (int)(center.Y + (float)j), (int)(num2 * 2f), 2), FrameColor * (num3 * a));
                }
                Vector2 vector = font.MeasureString(StringTable.cl()) * 1.6f;
                batch.DrawString(font, StringTable.cl(), center - vector / 2f, MutedColor * (0.9f * a), 0f, Vector2.Zero, 1.6f, SpriteEffects.None, 0f);
            }

            int num4 = rectangle.Right + 18;
            string value2 = planetDefinition?.DisplayName ?? StringTable.BbY();
            batch.DrawString(font, value2, new Vector2(num4, rect.Y + 12), Color.Lerp(color2, Color.White, 0.25f) * a, 0f, Vector2.Zero, 1.05f, SpriteEffects.None, 0f);
            if (planetDefinition != null)
            {
                batch.DrawString(font, planetDefinition.Summary, new Vector2(num4, rect.Y + 40), MutedColor * a, 0f, Vector2.Zero, 0.66f, SpriteEffects.None, 0f);
            }
            string text = ((flag) ? StringTable.BbZ() : StringTable.Bby()) + c.Wave;
            batch.DrawString(font, text, new Vector2(num4, rect.Y + 62), ((flag) ? DangerColor : TitleColor) * a, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
            // The stats line uses a singular or plural lives suffix depending on whether Lives is
            // exactly 1.
            string value3 = HeroClassName(c.HeroClass) + StringTable.BbO() + c.Level + StringTable.Bbz() + c.Lives + ((c.Lives == 1) ? StringTable.agz() : StringTable.agZ()) + StringTable.Bbz() + c.Gold.ToString(StringTable.DO()) + StringTable.iV();
            batch.DrawString(font, value3, new Vector2(num4, rect.Y + 90), TextColor * (0.9f * a), 0f, Vector2.Zero, 0.68f, SpriteEffects.None, 0f);

            // Tags stack down a column 430 px in from the card's left edge. DrawTag returns the
            // bottom of each tag, and 6 px is added between them.
            int num5 = rect.X + 430;
            int dy = rect.Y + 14;
            dy = DrawTag(batch, c.Ranked ? StringTable.aUO() : StringTable.Bbp(), num5, dy, c.Ranked ? RankedColor : CasualColor, a) + 6;
            // A contracts suffix is added only when Contracts is positive, in plural form when it
            // is above 1.
            string difficultyLabel = ProgressionTable.GetCategoryName(c.Difficulty) + ((c.Contracts > 0) ? (StringTable.BCA() + c.Contracts + ((c.Contracts > 1) ? StringTable.BCa() : StringTable.atX())) : StringTable.t());
            dy = DrawTag(batch, difficultyLabel, num5, dy, new Color(200, 190, 230), a) + 6;
            // The special-status tag takes precedence over the victory tag.
            if (flag)
                DrawTag(batch, StringTable.cn(), num5, dy, DangerColor, a);
            else if (c.Victory)
                DrawTag(batch, StringTable.BCB(), num5, dy, SuccessColor, a);

            // Ranked cards show their points, casual cards a fixed label. The planet-type
            // multiplier line is shown only for ranked cards that have a planet.
            string value4 = c.Ranked ? (c.Points.ToString(StringTable.DO()) + StringTable.aUN()) : StringTable.aUn();
            float num6 = c.Ranked ? 0.95f : 0.72f;
            batch.DrawString(font, value4, new Vector2(num5 + 150, rect.Y + 16), (c.Ranked ? TitleColor : MutedColor) * a, 0f, Vector2.Zero, num6, SpriteEffects.None, 0f);
            if (c.Ranked && planetDefinition != null)
            {
                batch.DrawString(font, StringTable.Fg() + ProgressionTable.GetTypeMultiplier(planetDefinition.Behavior).ToString(StringTable.axT()) + StringTable.BCb(), new Vector2(num5 + 150, rect.Y + 44), MutedColor * a, 0f, Vector2.Zero, 0.62f, SpriteEffects.None, 0f);
            }

            // The equipment column starts 690 px in. It shows at most 10 items, 5 per row in 35 px
            // steps, and after the fifth item (num10 == 4) x resets and y moves down a row.
            int num7 = rect.X + 690;
            batch.DrawString(font, StringTable.Jx(), new Vector2(num7, rect.Y + 12), MutedColor * a, 0f, Vector2.Zero, 0.62f, SpriteEffects.None, 0f);
            summaries.TryGetValue(c.Id, out var value5);
            int num8 = num7;
            int num9 = rect.Y + 32;
            int num10 = 0;
            if (value5?.Equipped != null)
            {
                for (int k = 0; k < value5.Equipped.Count && num10 < 10; k++, num10++)
                {
                    RoguelikeSavedItem roguelikeSavedItem = value5.Equipped[k];
                    Rectangle rectangle2 = new Rectangle(num8, num9, 30, 30);
                    // Rarity is clamped to 0–5 before it is cast to pick the border color.
                    Color color4 = LootPicker.GetRarityColor((EvvaBex.Interfaces.rarity)Math.Clamp(roguelikeSavedItem.Rarity, 0, 5));
                    batch.Draw(pixel, new Rectangle(rectangle2.X - 1, rectangle2.Y - 1, rectangle2.Width + 2, rectangle2.Height + 2), color4 * (0.9f * a));
                    batch.Draw(pixel, rectangle2, new Color(12, 9, 12) * a);
                    ItemDefinition item3 = GetItem(c.Id, k, roguelikeSavedItem);
                    if (item3?.Icon != null)
                    {
                        batch.Draw(item3.Icon, rectangle2, Color.White * a);
                    }
                    // The tooltip is armed only when the icon is also inside the list and the item
                    // was built.
                    if (rectangle2.Contains(mouse.Position) && listRect.Contains(mouse.Position) && item3 != null)
                    {
                        hoveredItem = item3;
                        hoveredItemRect = rectangle2;
                        batch.Draw(pixel, new Rectangle(rectangle2.X - 2, rectangle2.Y - 2, rectangle2.Width + 4, rectangle2.Height + 4), Color.White * (0.35f * a));
                    }
                    num8 += 35;
                    if (num10 == 4)
                    {
                        num8 = num7;
                        num9 += 35;
                    }
                }
            }
            // Shown when no equipped items were drawn, whether there is no summary or its Equipped
            // list is empty.
            if (num10 == 0)
            {
                batch.DrawString(font, StringTable.BCC(), new Vector2(num7, num9 + 6), MutedColor * (0.8f * a), 0f, Vector2.Zero, 0.66f, SpriteEffects.None, 0f);
            }

            // Bag and bank counts fall back to 0 when there is no summary.
            int num11 = value5?.Bag?.Count ?? 0;
            int num12 = value5?.BankCount ?? 0;
            batch.DrawString(font, num11 + StringTable.BCc() + num12 + StringTable.BCD(), new Vector2(num7 + 185, rect.Y + 32), MutedColor * a, 0f, Vector2.Zero, 0.64f, SpriteEffects.None, 0f);
            // Only the first ten characters of UpdatedAt are shown, and only when it is at least
            // that long.
            if (c.UpdatedAt.Length >= 10)
            {
                batch.DrawString(font, StringTable.BCd() + c.UpdatedAt.Substring(0, 10), new Vector2(num7 + 185, rect.Y + 54), MutedColor * (0.8f * a), 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f);
            }

            Rectangle rectangle3 = DeleteRect(rect);
            // An armed delete button shows a different label with a dark red fill and a
            // danger-colored border. Otherwise it highlights on hover.
            bool flag4 = pendingDeleteId == c.Id;
            bool flag5 = rectangle3.Contains(mouse.Position);
            batch.Draw(pixel, new Rectangle(rectangle3.X - 1, rectangle3.Y - 1, rectangle3.Width + 2, rectangle3.Height + 2), (flag4 ? DangerColor : FrameColor) * (0.9f * a));
            batch.Draw(pixel, rectangle3, (flag4 ? new Color(70, 20, 16) : (flag5 ? HoverColor : BackgroundColor)) * a);
            string text2 = (flag4 ? StringTable.BCe() : StringTable.BCE());
            Vector2 vector4 = font.MeasureString(text2) * 0.66f;
            batch.DrawString(font, text2, new Vector2(rectangle3.Center.X - vector4.X / 2f, rectangle3.Center.Y - vector4.Y / 2f), (flag4 ? Color.Lerp(DangerColor, Color.White, 0.3f) : (flag5 ? TitleColor : MutedColor)) * a, 0f, Vector2.Zero, 0.66f, SpriteEffects.None, 0f);

            // For playable cards the hint appears only on hover. Unplayable cards show theirs all
            // the time.
            string text3 = (flag2 ? (flag3 ? StringTable.BCf() : StringTable.t()) : StringTable.BCF());
            if (text3.Length > 0)
            {
                Vector2 vector2 = font.MeasureString(text3) * 0.72f;
                batch.DrawString(font, text3, new Vector2(rect.Right - 14 - vector2.X, rect.Bottom - 12 - vector2.Y), ((flag2 ? TitleColor : DisabledColor)) * a, 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
            }
        }

        private void Footer(SpriteBatch batch, MouseState mouse, float alpha)
        {
            // The same condition Update checks before creating. A disabled button draws no hover
            // but is still hit-tested in Update.
            bool flag = !loading && errorText == StringTable.t() && characters.Count < maxCharacters;
            DrawButton(batch, rankedButton, StringTable.BCG(), mouse, flag, RankedColor, alpha);
            DrawButton(batch, casualButton, StringTable.BCg(), mouse, flag, CasualColor, alpha);
            // Refresh is drawn disabled and relabeled while loading. A click then reaches Load,
            // which ignores it because a request is in flight.
            DrawButton(batch, refreshButton, loading ? StringTable.BCh() : StringTable.BCH(), mouse, !loading, TextColor, alpha);
            DrawButton(batch, backButton, StringTable.BbU(), mouse, enabled: true, TextColor, alpha);

            string text = StringTable.BCI();
            float num = 0.62f;
            Vector2 vector = font.MeasureString(text) * num;
            // A hint line too wide for the panel is scaled down to fit its width less 40 px.
            // Example: a 1140 px panel allows 1100, so a line measuring 1300 at 0.62 is redrawn at
            // 0.62*1100/1300 ≈ 0.525.
            if (vector.X > (float)(panelRect.Width - 40))
            {
                num *= (float)(panelRect.Width - 40) / vector.X;
                vector = font.MeasureString(text) * num;
            }
            batch.DrawString(font, text, new Vector2(panelRect.Center.X - vector.X / 2f, rankedButton.Y - 22), MutedColor * (0.85f * alpha), 0f, Vector2.Zero, num, SpriteEffects.None, 0f);

            // The status line is drawn only while statusText is non-empty. It is red for errors
            // and green otherwise.
            if (statusText.Length > 0)
            {
                DrawCentered(batch, statusText, new Vector2(panelRect.Center.X, panelRect.Bottom - 12), (statusIsError ? DangerColor : SuccessColor) * alpha, 0.7f);
            }
        }

        private ItemDefinition GetItem(long characterId, int slot, RoguelikeSavedItem saved)
        {
            // TryGetValue also succeeds for cached nulls, so a failed build is returned as null
            // without rebuilding.
            if (itemCache.TryGetValue((characterId, slot), out var value)) return value;
            try
            {
                value = GameSession.GetInstance().BuildItem(saved);
            }
            catch
            {
                value = null;
            }
            itemCache[(characterId, slot)] = value;
            return value;
        }

        private static string HeroClassName(int raw)
        {
            // Values outside the HeroClass enum get a fallback name. Defined values use the enum
            // member name.
            if (!Enum.IsDefined(typeof(EvvaBex.HeroClass), raw)) return StringTable.aua();
            return ((EvvaBex.HeroClass)raw).ToString();
        }

        private int DrawTag(SpriteBatch batch, string text, int x, int y, Color color, float alpha)
        {
            // The tag is padded by 8 px horizontally and 3 px vertically around text drawn at 0.62
            // scale.
            Vector2 vector = font.MeasureString(text) * 0.62f;
            Rectangle rectangle = new Rectangle(x, y, (int)vector.X + 16, (int)vector.Y + 6);
            batch.Draw(pixel, rectangle, color * (0.16f * alpha));
            DrawOutline(batch, rectangle, color * (0.7f * alpha), 1);
            batch.DrawString(font, text, new Vector2(rectangle.X + 8, rectangle.Y + 3), color * alpha, 0f, Vector2.Zero, 0.62f, SpriteEffects.None, 0f);
            return rectangle.Bottom;
        }

        private void DrawButton(SpriteBatch batch, Rectangle rect, string label, MouseState mouse, bool enabled, Color accent, float alpha)
        {
            // Hover effects apply only to enabled buttons. Disabled ones use the frame and
            // background colors and dimmed text.
            bool flag = enabled && rect.Contains(mouse.Position);
            if (flag)
            {
                Rectangle rect2 = rect;
                rect2.Inflate(5, 5);
                batch.Draw(pixel, rect2, accent * (0.22f * alpha));
            }
            Rectangle rect3 = rect;
            rect3.Inflate(2, 2);
            batch.Draw(pixel, rect3, (enabled ? ((flag) ? accent : AccentColor) : FrameColor) * ((flag ? 0.95f : 0.6f) * alpha));
            batch.Draw(pixel, rect, (enabled ? ((flag) ? HoverColor : PanelColor) : BackgroundColor) * alpha);
            float val = 0.85f;
            Vector2 vector = font.MeasureString(label) * val;
            Vector2 value = new Vector2(rect.Center.X - vector.X / 2f, rect.Center.Y - vector.Y / 2f);
            batch.DrawString(font, label, value + Vector2.One, Color.Black * (0.5f * alpha), 0f, Vector2.Zero, val, SpriteEffects.None, 0f);
            batch.DrawString(font, label, value, (enabled ? ((flag) ? Color.White : accent) : (MutedColor * 0.6f)) * alpha, 0f, Vector2.Zero, val, SpriteEffects.None, 0f);
        }

        private void DrawCentered(SpriteBatch batch, string text, Vector2 center, Color color, float scale)
        {
            Vector2 vector = font.MeasureString(text) * scale;
            Vector2 value = center - vector / 2f;
            // The shadow's alpha follows the text color's alpha, so the shadow fades along with
            // the text.
            batch.DrawString(font, text, value + Vector2.One, Color.Black * (0.5f * color.A / 255f), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            batch.DrawString(font, text, value, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Draws four edges of thickness t inside the rectangle's bounds.
        /// </summary>
        private void DrawOutline(SpriteBatch batch, Rectangle rect, Color color, int t)
        {
            batch.Draw(pixel, new Rectangle(rect.X, rect.Y, rect.Width, t), color);
            batch.Draw(pixel, new Rectangle(rect.X, rect.Bottom - t, rect.Width, t), color);
            batch.Draw(pixel, new Rectangle(rect.X, rect.Y, t, rect.Height), color);
            batch.Draw(pixel, new Rectangle(rect.Right - t, rect.Y, t, rect.Height), color);
        }

        /// <summary>
        /// Draws 16 px L-shaped brackets, 2 px thick, in each corner, tinted with the title color.
        /// </summary>
        private void Corners(SpriteBatch batch, Rectangle rect, float alpha)
        {
            Color color = TitleColor * (0.9f * alpha);
            batch.Draw(pixel, new Rectangle(rect.X, rect.Y, 16, 2), color);
            batch.Draw(pixel, new Rectangle(rect.X, rect.Y, 2, 16), color);
            batch.Draw(pixel, new Rectangle(rect.Right - 16, rect.Y, 16, 2), color);
            batch.Draw(pixel, new Rectangle(rect.Right - 2, rect.Y, 2, 16), color);
            batch.Draw(pixel, new Rectangle(rect.X, rect.Bottom - 2, 16, 2), color);
            batch.Draw(pixel, new Rectangle(rect.X, rect.Bottom - 16, 2, 16), color);
            batch.Draw(pixel, new Rectangle(rect.Right - 16, rect.Bottom - 2, 16, 2), color);
            batch.Draw(pixel, new Rectangle(rect.Right - 2, rect.Bottom - 16, 2, 16), color);
        }

        /// <summary>
        /// Shared palette. Every use multiplies these by an alpha derived from fade.
        /// </summary>
        private static readonly Color BackgroundColor = new Color(16, 11, 13);
        private static readonly Color PanelColor = new Color(28, 19, 22);
        private static readonly Color CardColor = new Color(24, 16, 19);
        private static readonly Color HoverColor = new Color(40, 26, 30);
        private static readonly Color AccentColor = new Color(205, 95, 35);
        private static readonly Color TitleColor = new Color(255, 200, 100);
        private static readonly Color TextColor = new Color(225, 210, 185);
        private static readonly Color MutedColor = new Color(150, 135, 115);
        private static readonly Color FrameColor = new Color(85, 62, 95);
        private static readonly Color DangerColor = new Color(230, 95, 85);
        private static readonly Color SuccessColor = new Color(140, 200, 110);
        private static readonly Color RankedColor = new Color(255, 215, 0);
        private static readonly Color CasualColor = new Color(170, 130, 230);
        private static readonly Color DisabledColor = new Color(130, 110, 110);
    }
}
