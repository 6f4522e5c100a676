/*
 * Implements a modal account overlay with four modes: sign-in, registration, password reset and a
 * signed-in profile view. The constructor builds one fixed array of text fields per form. It also
 * restores a saved account from the account store, starting in the profile view if one exists.
 * Each frame the owner calls Update, which recomputes the layout, handles clicks and then keys for
 * the focused field, and Draw, which recomputes the same layout and paints it, so hit-testing and
 * drawing share the rectangles stored in fields. Submitting awaits the account API with busy set;
 * a successful sign-in or registration goes through CompleteSession, which fills AccountSession,
 * saves the account and shows the profile view.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Boss;
using Gameplay;
using Txt = Localization.LocalizedText;

namespace Game.Ui
{
    /// <summary>
    /// Account screen drawn on top of the owning screen. Provides sign-in,
    /// registration, password reset and the signed-in profile view.
    /// </summary>
    internal class AccountScreen
    {
        /// <summary>
        /// Mirrors visible; a plain Close call clears it without raising CloseRequested.
        /// </summary>
        public bool IsOpen => visible;
        /// <summary>
        /// True only while the overlay is visible and showing one of the three forms; the profile
        /// view counts as not interactive even though it is open.
        /// </summary>
        public bool CanInteract => visible && mode != ScreenMode.Account;
        /// <summary>
        /// Raised by RequestClose after hiding, which happens from the close button, Escape outside
        /// the reset form, and the profile view's main button.
        /// </summary>
        public Action CloseRequested;

        private readonly SpriteFont font;
        private readonly Texture2D pixel;
        private bool visible;
        /// <summary>
        /// Rises from 0 to 1 at five units per second after Open, so the fade-in lasts about 0.2 s;
        /// Draw eases it into the overlay alpha and the slide-in offset.
        /// </summary>
        private float fadeIn;
        /// <summary>
        /// Seconds accumulated while visible; drives the panel glow, the focused-field border
        /// pulse, the caret blink and the busy dots.
        /// </summary>
        private float pulse;
        private ScreenMode mode = ScreenMode.SignIn;
        /// <summary>
        /// Index into the current mode's field array; SwitchMode resets it to 0 and HandleKeyboard
        /// clamps it before use.
        /// </summary>
        private int fieldIndex;
        /// <summary>
        /// Set while a sign-in, registration or reset request is awaited; it blocks further submits
        /// and makes the main button show busyText with animated dots.
        /// </summary>
        private bool busy;
        private bool showPassword;
        /// <summary>
        /// Main-button label while busy; each submit method sets its own text just before awaiting.
        /// </summary>
        private string busyText = Txt.t();
        private string status = Txt.t();
        /// <summary>
        /// Chooses the danger or the success color for the status line drawn above the main button.
        /// </summary>
        private bool statusError;

        // Key-repeat timer driving the hold-to-erase behavior of the text fields.
        private float backspaceHeld;
        /// <summary>
        /// Once Back has been held longer than 0.45 s, this counts time since the last repeated
        /// delete; a repeat fires each time it reaches 0.04 s.
        /// </summary>
        private float backspaceRepeat;

        /// <summary>
        /// Created once and reused on every opening. LoginAsync, RegisterAsync and ForgotAsync read
        /// these by index, so reordering the initializers changes which field is treated as user,
        /// email, password or confirmation.
        /// </summary>
        private readonly TextField[] loginFields;
        private readonly TextField[] registerFields;
        private readonly TextField[] forgotFields;

        /// <summary>
        /// Hit-test and draw rectangles, rewritten by Layout on every Update and Draw;
        /// Rectangle.Empty marks an element that is absent in the current mode.
        /// </summary>
        private Rectangle panel;
        private Rectangle loginTab, registerTab;
        private Rectangle closeButton;
        private Rectangle mainButton, secondaryButton;
        private Rectangle toggleRect;
        /// <summary>
        /// Computed in Update from the mouse position and read in Draw for highlight colors.
        /// </summary>
        private bool mainHover, secondaryHover, closeHover;

        private readonly Color colPanel = new Color(16, 11, 13);
        private readonly Color colFieldFocus = new Color(28, 19, 22);
        private readonly Color colField = new Color(26, 17, 20);
        private readonly Color colGold = new Color(205, 95, 35);
        private readonly Color colGoldSoft = new Color(255, 200, 100);
        private readonly Color colText = new Color(225, 210, 185);
        private readonly Color colTextDim = new Color(150, 135, 115);
        private readonly Color colGoldDeep = new Color(85, 62, 95);
        private readonly Color colDanger = new Color(230, 95, 85);
        private readonly Color colSuccess = new Color(140, 200, 110);

        /// <summary>
        /// SignIn, Register and ResetPassword each own a field array; Account has none and shows
        /// the profile block instead.
        /// </summary>
        private enum ScreenMode { SignIn, Register, ResetPassword, Account }

        /// <summary>
        /// Pixel heights used by Layout both to size the panel and to place each field, so both
        /// passes stay in step through these constants.
        /// </summary>
        private const int FieldHeight = 46;
        private const int LabelHeight = 22;
        private const int MessageHeight = 20;
        private const int FieldSpacing = 10;

        /// <summary>
        /// Mutable state of one input box: typed value, validation message, masking flag, length
        /// cap, per-character filter and the bounds Layout assigns each frame. A non-empty
        /// ErrorText turns the border red, is drawn under the box and adds MessageHeight to the
        /// layout.
        /// </summary>
        private class TextField
        {
            public string Label;
            public string Value = Txt.t();
            public string ErrorText = Txt.t();
            public bool IsSecret;
            public int MaxLength;
            /// <summary>
            /// Checked for every typed or pasted character; a false result drops that character.
            /// </summary>
            public Func<char, bool> CharFilter;
            public Rectangle Bounds;

            public TextField(string label, bool isSecret, int maxLength, Func<char, bool> charFilter)
            {
                Label = label;
                IsSecret = isSecret;
                MaxLength = maxLength;
                CharFilter = charFilter;
            }
        }

        /// <summary>
        /// Caps per field: 254 characters for email inputs, 72 for passwords and 20 for the
        /// username, matching the upper bounds that IsEmailValid, PasswordError and IsUsernameValid
        /// enforce.
        /// </summary>
        public AccountScreen(SpriteFont f, Texture2D p)
        {
            font = f;
            pixel = p;

            loginFields = new TextField[]
            {
                new TextField(Txt.Bdg(), false, 254, IsEmailCharFiltered),
                new TextField(Txt.BdH(), true, 72, IsPasswordChar)
            };

            registerFields = new TextField[]
            {
                new TextField(Txt.Bdh(), false, 20, IsUsernameChar),
                new TextField(Txt.BdI(), false, 254, IsEmailChar),
                new TextField(Txt.BdH(), true, 72, IsPasswordChar),
                new TextField(Txt.Bdi(), true, 72, IsPasswordChar)
            };

            forgotFields = new TextField[]
            {
                new TextField(Txt.BdJ(), false, 254, IsEmailChar)
            };

            // Restore a previously signed-in session from disk.
            EvvaBex.SaveLoad.AccountData saved = EvvaBex.SaveLoad.AccountStore.Load();
            // The saved account is applied without contacting the server; Open later starts
            // ValidateSessionAsync to check it.
            if (saved != null)
            {
                AccountSession.SetAccount(saved.Username, saved.Email, saved.Token);
                this.mode = ScreenMode.Account;
            }
        }

        /// <summary>
        /// Resets transient UI state and clears all three forms on every opening, so text typed
        /// before a close is gone. The mode comes from AccountSession, not from the mode shown last
        /// time.
        /// </summary>
        public void Open()
        {
            visible = true;
            fadeIn = 0f;
            fieldIndex = 0;
            status = Txt.t();
            statusError = false;
            showPassword = false;
            mode = AccountSession.IsLoggedIn ? ScreenMode.Account : ScreenMode.SignIn;
            ResetFields();

            // While signed in, confirm the session is still valid in the background.
            if (AccountSession.IsLoggedIn && !busy)
                ValidateSessionAsync();
        }

        /// <summary>
        /// Only hides the overlay; busy and any request in flight are untouched, so a request that
        /// finishes while hidden still updates the fields and AccountSession.
        /// </summary>
        public void Close()
        {
            visible = false;
        }

        private void RequestClose()
        {
            Close();
            CloseRequested?.Invoke();
        }

        /// <summary>
        /// Account mode yields an empty array, which makes Layout place no fields and
        /// HandleKeyboard return early.
        /// </summary>
        private TextField[] CurrentFields()
        {
            switch (mode)
            {
                case ScreenMode.SignIn: return loginFields;
                case ScreenMode.Register: return registerFields;
                case ScreenMode.ResetPassword: return forgotFields;
                default: return Array.Empty<TextField>();
            }
        }

        /// <summary>
        /// Clears value and error text in every form, not only the current one, so passwords do not
        /// linger in a hidden form.
        /// </summary>
        private void ResetFields()
        {
            foreach (TextField field in loginFields)
            {
                field.Value = Txt.t();
                field.ErrorText = Txt.t();
            }

            foreach (TextField field in registerFields)
            {
                field.Value = Txt.t();
                field.ErrorText = Txt.t();
            }

            foreach (TextField field in forgotFields)
            {
                field.Value = Txt.t();
                field.ErrorText = Txt.t();
            }
        }

        /// <summary>
        /// Clears the error texts of the new mode's fields only; values typed earlier in that form
        /// stay until ResetFields runs.
        /// </summary>
        private void SwitchMode(ScreenMode newMode)
        {
            mode = newMode;
            fieldIndex = 0;
            status = Txt.t();
            statusError = false;
            showPassword = false;

            foreach (TextField field in CurrentFields())
                field.ErrorText = Txt.t();
        }

        // ------------------------------------------------------------------
        // Update
        // ------------------------------------------------------------------

        public void Update(GameTime gameTime, MouseState mouse, MouseState prevMouse, KeyboardState keyboard, KeyboardState prevKeyboard)
        {
            if (!visible)
                return;

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            pulse += dt;
            // At 60 fps dt is about 0.0167, so fadeIn grows by about 0.083 per frame and reaches 1
            // after 12 frames.
            fadeIn = System.Math.Min(1f, fadeIn + dt * 5f);

            // Layout runs before hit-testing so every rectangle matches the current mode, the
            // current error texts and the screen size.
            Layout(MainGame.Instance.ScreenWidth, MainGame.Instance.ScreenHeight);

            // A click counts on release: pressed in the previous state and released in this one.
            bool clicked = prevMouse.LeftButton == ButtonState.Pressed && mouse.LeftButton == ButtonState.Released;
            TextField[] fs = CurrentFields();
            mainHover = mainButton.Contains(mouse.Position);
            secondaryHover = secondaryButton.Contains(mouse.Position);
            closeHover = closeButton.Contains(mouse.Position);

            if (clicked)
            {
                // The close button is checked first and returns at once, so nothing else under the
                // cursor reacts to that click.
                if (closeButton.Contains(mouse.Position))
                {
                    RequestClose();
                    return;
                }

                // The tabs exist only in these two modes; Layout sets them to Empty otherwise.
                if (mode == ScreenMode.SignIn || mode == ScreenMode.Register)
                {
                    if (loginTab.Contains(mouse.Position) && mode != ScreenMode.SignIn)
                    {
                        ClickUI();
                        SwitchMode(ScreenMode.SignIn);
                    }
                    else if (registerTab.Contains(mouse.Position) && mode != ScreenMode.Register)
                    {
                        ClickUI();
                        SwitchMode(ScreenMode.Register);
                    }
                }

                // Focus moves to the field whose bounds contain the click; clicks outside every
                // field leave focus unchanged.
                for (int i = 0; i < fs.Length; i++)
                {
                    if (fs[i].Bounds.Contains(mouse.Position))
                        fieldIndex = i;
                }

                // toggleRect is Empty when the current form has no secret field, so the Empty
                // check prevents flipping the flag in the reset form and the profile view.
                if (toggleRect != Rectangle.Empty && toggleRect.Contains(mouse.Position))
                    showPassword = !showPassword;

                // The busy check stops a second submit while a request is still pending.
                if (mainButton.Contains(mouse.Position) && !busy)
                {
                    ClickUI();
                    SubmitMain();
                }

                // The secondary action depends on the mode: sign-in opens the reset form, the
                // reset form returns to sign-in, and the profile view logs out; Register has no
                // secondary button because Layout sets it Empty.
                if (secondaryButton != Rectangle.Empty && secondaryButton.Contains(mouse.Position) && !busy)
                {
                    ClickUI();
                    if (mode == ScreenMode.SignIn)
                        SwitchMode(ScreenMode.ResetPassword);
                    else if (mode == ScreenMode.ResetPassword)
                        SwitchMode(ScreenMode.SignIn);
                    else if (mode == ScreenMode.Account)
                        Logout();
                }
            }

            // Keys are handled after clicks, so a field focused by a click this frame already
            // receives this frame's keystrokes.
            HandleKeyboard(dt, keyboard, prevKeyboard, fs);
        }

        /// <summary>
        /// Edge detection: true only on the frame the key goes from up to down. The states are
        /// passed by ref, so the structs are not copied.
        /// </summary>
        private static bool Press(Keys key, ref KeyboardState keyboard, ref KeyboardState prev)
        {
            return keyboard.IsKeyDown(key) && !prev.IsKeyDown(key);
        }

        private void HandleKeyboard(float dt, KeyboardState keyboard, KeyboardState prev, TextField[] fs)
        {
            // Escape backs out of the reset form to sign-in; in every other mode it closes the
            // overlay.
            if (Press(Keys.Escape, ref keyboard, ref prev))
            {
                if (mode == ScreenMode.ResetPassword)
                    SwitchMode(ScreenMode.SignIn);
                else
                    RequestClose();

                return;
            }

            // The profile view has no fields, so only Escape is handled there.
            if (mode == ScreenMode.Account)
                return;

            if (fs.Length == 0)
                return;

            fieldIndex = MathHelper.Clamp(fieldIndex, 0, fs.Length - 1);
            TextField field = fs[fieldIndex];
            bool shiftHeld = keyboard.IsKeyDown(Keys.LeftShift) || keyboard.IsKeyDown(Keys.RightShift);

            if (Press(Keys.Tab, ref keyboard, ref prev))
            {
                // Shift+Tab adds Length - 1, which modulo Length steps back by one: with the four
                // register fields at index 0, (0 + 3) % 4 = 3, the confirmation field; plain Tab
                // from 3 gives (3 + 1) % 4 = 0.
                fieldIndex = (fieldIndex + (shiftHeld ? fs.Length - 1 : 1)) % fs.Length;
                return;
            }

            if (Press(Keys.Enter, ref keyboard, ref prev))
            {
                if (!busy)
                    SubmitMain();

                return;
            }

            // The first press deletes one character at once; after 0.45 s of holding, one more
            // goes every 0.04 s, limited to one per frame. Held for 0.6 s at 60 fps, that is the
            // initial delete plus about three repeats.
            if (keyboard.IsKeyDown(Keys.Back))
            {
                bool typed = !prev.IsKeyDown(Keys.Back);

                backspaceHeld += dt;

                if (backspaceHeld > 0.45f)
                {
                    backspaceRepeat += dt;
                    if (backspaceRepeat >= 0.04f)
                    {
                        backspaceRepeat = 0f;
                        typed = true;
                    }
                }

                if (typed && field.Value.Length > 0)
                {
                    field.Value = field.Value.Substring(0, field.Value.Length - 1);
                    field.ErrorText = Txt.t();
                }
            }
            else
            {
                // Releasing Back resets both timers, so the next press waits the full 0.45 s
                // before repeating.
                backspaceHeld = 0f;
                backspaceRepeat = 0f;
            }

            bool ctrl = keyboard.IsKeyDown(Keys.LeftControl) || keyboard.IsKeyDown(Keys.RightControl);
            bool fieldShiftHeld = keyboard.IsKeyDown(Keys.LeftShift) || keyboard.IsKeyDown(Keys.RightShift);

            if (ctrl && Press(Keys.V, ref keyboard, ref prev))
            {
                // Any exception from reading the clipboard is caught and ignored, leaving the
                // field unchanged; either way key handling for this frame ends after a paste.
                try
                {
                    string clip = TextCopy.ClipboardService.GetText() ?? Txt.t();
                    StringBuilder add = new StringBuilder();

                    foreach (char ch in clip)
                    {
                        // Stops once the field would reach MaxLength: a field holding 250 of 254
                        // characters accepts at most 4 pasted characters.
                        if (field.Value.Length + add.Length >= field.MaxLength)
                            break;

                        // Characters above '~' are dropped before the filter runs, so letters
                        // outside ASCII are rejected even though char.IsLetterOrDigit would accept
                        // them.
                        if (ch <= '~' && field.CharFilter(ch))
                            add.Append(ch);
                    }

                    if (add.Length > 0)
                    {
                        field.Value += add.ToString();
                        field.ErrorText = Txt.t();
                    }
                }
                catch (Exception)
                {
                }

                return;
            }

            // With Ctrl held no other key types text, so shortcuts do not insert letters.
            if (ctrl)
                return;

            // Every key newly pressed this frame is converted by GetKeyLabel using the shift
            // state; only single-character labels that pass the filter and fit under MaxLength are
            // appended.
            foreach (Keys key in keyboard.GetPressedKeys())
            {
                if (prev.IsKeyDown(key))
                    continue;

                // These keys are handled above, so they are skipped here even when their label is
                // one character long.
                if (key == Keys.Back || key == Keys.Enter || key == Keys.Tab || key == Keys.Escape)
                    continue;

                string character = MainGame.Instance.GetKeyLabel(key, fieldShiftHeld);

                if (character.Length == 1 && field.Value.Length < field.MaxLength && field.CharFilter(character[0]))
                {
                    field.Value += character;
                    field.ErrorText = Txt.t();
                }
            }
        }

        /// <summary>
        /// Plays the HUD click sound only when the game instance, its HUD and the sound are all
        /// present; otherwise it does nothing.
        /// </summary>
        private static void ClickUI()
        {
            if (MainGame.Instance?.Hud?.GetClickSound() != null)
                SoundPlayer.Play(MainGame.Instance.Hud.GetClickSound(), 1.1f, null, null, 5000f);
        }

        // ------------------------------------------------------------------
        // Validation
        // ------------------------------------------------------------------

        private static bool IsUsernameChar(char c)
        {
            // Letters, digits and underscore; the same rule is applied per character again in
            // IsUsernameValid.
            return char.IsLetterOrDigit(c) || c == '_';
        }

        private static bool IsEmailChar(char c)
        {
            // Letters, digits and the symbols @ . _ - +, covering common address forms without
            // spaces or quotes.
            return char.IsLetterOrDigit(c) || c == '@' || c == '.' || c == '_' || c == '-' || c == '+';
        }

        private static bool IsEmailCharFiltered(char c)
        {
            return IsEmailChar(c);
        }

        private static bool IsPasswordChar(char c)
        {
            // Printable ASCII without the space: '!' through '~'.
            return c > ' ' && c <= '~';
        }

        /// <summary>
        /// Requires 3 to 20 characters that all pass IsUsernameChar: "ab" fails on length, "a_b1"
        /// passes.
        /// </summary>
        private static bool IsUsernameValid(string user)
        {
            if (user.Length < 3 || user.Length > 20)
                return false;

            foreach (char c in user)
            {
                if (!IsUsernameChar(c))
                    return false;
            }

            return true;
        }

        private static bool IsEmailValid(string email)
        {
            if (email.Length < 6 || email.Length > 254)
                return false;

            int at = email.IndexOf('@');

            if (at <= 0 || at != email.LastIndexOf('@') || at == email.Length - 1)
                return false;

            string domain = email.Substring(at + 1);
            int dot = domain.LastIndexOf('.');

            return dot > 0 && dot < domain.Length - 1;
        }

        /// <summary>
        /// Reports the first rule broken, length before content: "abc1" gets the length message,
        /// "abcdefgh" passes length but gets the letter-and-digit message. RegisterAsync stores the
        /// result directly as the field's ErrorText.
        /// </summary>
        private static string PasswordError(string pw)
        {
            if (pw.Length < 8 || pw.Length > 72)
                return Txt.Bdj();

            bool hasLetter = false;
            bool hasDigit = false;

            foreach (char c in pw)
            {
                if (char.IsLetter(c))
                    hasLetter = true;
                if (char.IsDigit(c))
                    hasDigit = true;
            }

            if (!hasLetter || !hasDigit)
                return Txt.BdK();

            return Txt.t();
        }

        // ------------------------------------------------------------------
        // Actions
        // ------------------------------------------------------------------

        private void SubmitMain()
        {
            // Enter and the main button both end up here; in the profile view the main action
            // closes the overlay.
            switch (mode)
            {
                case ScreenMode.SignIn:
                    LoginAsync();
                    break;
                case ScreenMode.Register:
                    RegisterAsync();
                    break;
                case ScreenMode.ResetPassword:
                    ForgotAsync();
                    break;
                case ScreenMode.Account:
                    RequestClose();
                    break;
            }
        }

        /// <summary>
        /// As an async void method it returns to Update at the first await; busy stays set until
        /// the API result arrives on a later continuation.
        /// </summary>
        private async void LoginAsync()
        {
            TextField user = loginFields[0];
            TextField password = loginFields[1];

            // The first field is trimmed both for the emptiness check and for sending; the
            // password is checked and sent exactly as typed.
            user.ErrorText = user.Value.Trim().Length == 0 ? Txt.BWG() : Txt.t();
            password.ErrorText = password.Value.Length == 0 ? Txt.BWg() : Txt.t();

            // Nothing is sent while either field has an error message.
            if (user.ErrorText.Length > 0 || password.ErrorText.Length > 0)
                return;

            busy = true;
            busyText = Txt.BWH();
            status = Txt.t();

            EvvaBex.Leaderboard.AccountApiResult result = await EvvaBex.Leaderboard.EvvabexAccountApi.LoginAsync(user.Value.Trim(), password.Value);

            // busy is cleared before the result is inspected, so the button is usable again on
            // both success and failure.
            busy = false;

            if (result.Success)
            {
                CompleteSession(result, Txt.BWh() + result.Username + Txt.bS());
            }
            else
            {
                status = result.Error;
                statusError = true;
            }
        }

        /// <summary>
        /// All four fields are validated before any early return, so every problem is shown at once
        /// rather than one per attempt.
        /// </summary>
        private async void RegisterAsync()
        {
            TextField user = registerFields[0];
            TextField email = registerFields[1];
            TextField password = registerFields[2];
            TextField confirm = registerFields[3];

            user.ErrorText = IsUsernameValid(user.Value) ? Txt.t() : Txt.BWD();
            email.ErrorText = IsEmailValid(email.Value.Trim()) ? Txt.t() : Txt.BWb();
            password.ErrorText = PasswordError(password.Value);
            confirm.ErrorText = confirm.Value == password.Value ? Txt.t() : Txt.BWd();

            foreach (TextField field in registerFields)
            {
                if (field.ErrorText.Length > 0)
                    return;
            }

            busy = true;
            busyText = Txt.BWE();
            status = Txt.t();

            // The email is trimmed and lowercased before sending; the username and password go as
            // typed.
            EvvaBex.Leaderboard.AccountApiResult result = await EvvaBex.Leaderboard.EvvabexAccountApi.RegisterAsync(user.Value, email.Value.Trim().ToLowerInvariant(), password.Value);

            busy = false;

            // On failure the error text is routed: if it contains the first localized marker it
            // appears under the username, if it contains the second under the email, otherwise in
            // the status line; checks are case-insensitive and run in that order.
            if (result.Success)
            {
                CompleteSession(result, Txt.BWe() + result.Username + Txt.bS());
            }
            else if (result.Error.Contains(Txt.BWF(), StringComparison.OrdinalIgnoreCase))
            {
                user.ErrorText = result.Error;
            }
            else if (result.Error.Contains(Txt.BWf(), StringComparison.OrdinalIgnoreCase))
            {
                email.ErrorText = result.Error;
            }
            else
            {
                status = result.Error;
                statusError = true;
            }
        }

        /// <summary>
        /// The address is validated locally first; it is trimmed and lowercased before the reset
        /// request.
        /// </summary>
        private async void ForgotAsync()
        {
            TextField email = forgotFields[0];

            email.ErrorText = IsEmailValid(email.Value.Trim()) ? Txt.t() : Txt.BWb();

            if (email.ErrorText.Length > 0)
                return;

            busy = true;
            busyText = Txt.BWC();
            status = Txt.t();

            EvvaBex.Leaderboard.AccountApiResult result = await EvvaBex.Leaderboard.EvvabexAccountApi.RequestPasswordResetAsync(email.Value.Trim().ToLowerInvariant());

            busy = false;

            // Success keeps the reset form open and reports the outcome in the success color.
            if (result.Success)
            {
                status = Txt.BWc();
                statusError = false;
            }
            else
            {
                status = result.Error;
                statusError = true;
            }
        }

        /// <summary>
        /// Persists and activates a freshly created session: stores it in the
        /// session state, saves it to disk and switches to the profile view.
        /// </summary>
        private void CompleteSession(EvvaBex.Leaderboard.AccountApiResult result, string message)
        {
            // AccountSession is filled before the account is saved and before the view switches,
            // so the profile block drawn next frame shows the new values.
            AccountSession.SetAccount(result.Username, result.Email, result.Token);
            AccountSession.SetRanked(result.Ranked);
            AccountSession.SetProfile(result);

            EvvaBex.SaveLoad.AccountStore.Save(new EvvaBex.SaveLoad.AccountData
            {
                Username = result.Username,
                Email = result.Email,
                Token = result.Token
            });

            // ResetFields clears the just-entered password from every form before the profile view
            // appears.
            ResetFields();
            SwitchMode(ScreenMode.Account);
            // The message is set after SwitchMode because SwitchMode clears the status.
            status = message;
            statusError = false;
        }

        /// <summary>
        /// Validates a saved session in the background and signs out if the
        /// server rejects it.
        /// </summary>
        private async void ValidateSessionAsync()
        {
            // The token is captured before awaiting so the result can be matched against the
            // session that was current when the check started.
            string token = AccountSession.Token;
            EvvaBex.Leaderboard.AccountApiResult result = await EvvaBex.Leaderboard.EvvabexAccountApi.ValidateSessionAsync(token);

            // The session may have changed while the check was in flight.
            if (!AccountSession.IsLoggedIn || AccountSession.Token != token)
                return;

            // On success the stored token is kept while username, email, ranked data and profile
            // are refreshed from the response.
            if (result.Success)
            {
                // The token is valid, so refresh the cached ranked progress too.
                AccountSession.SetAccount(result.Username, result.Email, AccountSession.Token);
                AccountSession.SetRanked(result.Ranked);
                AccountSession.SetProfile(result);
            }
            else if (result.Error.Contains(Txt.But()))
            {
                // Only an error containing one localized marker signs out and clears the saved
                // account; any other failure leaves both in place.
                AccountSession.SignOut();
                EvvaBex.SaveLoad.AccountStore.Clear();

                // The form switches only when the profile view is currently on screen; otherwise
                // the next Open picks the sign-in form from AccountSession.
                if (visible && mode == ScreenMode.Account)
                {
                    SwitchMode(ScreenMode.SignIn);
                    status = Txt.BWI();
                    statusError = true;
                }
            }
        }

        /// <summary>
        /// Local sign-out and clearing the saved account happen first; the server logout call is
        /// started afterwards and its task is discarded, so the UI never waits for it.
        /// </summary>
        private void Logout()
        {
            string token = AccountSession.Token;

            AccountSession.SignOut();
            EvvaBex.SaveLoad.AccountStore.Clear();
            SwitchMode(ScreenMode.SignIn);
            status = Txt.Bdk();
            statusError = false;

            if (token.Length > 0)
                _ = EvvaBex.Leaderboard.EvvabexAccountApi.LogoutAsync(token);
        }

        // ------------------------------------------------------------------
        // Layout and drawing
        // ------------------------------------------------------------------

        private void Layout(int screenW, int screenH)
        {
            // Panel width is 36% of the screen clamped to 460–600 px: 1920 px wide gives 691,
            // clamped to 600; 1280 px gives 460.8, truncated to 460.
            int panelW = (int)MathHelper.Clamp(screenW * 0.36f, 460f, 600f);

            TextField[] fs = CurrentFields();
            // This first pass sums heights with the same steps the placement pass below uses (54
            // for tabs, 44 for the reset text, 276 for the profile block, per-field heights), so a
            // change to one pass needs the same change in the other.
            int needed = 96;

            if (mode == ScreenMode.SignIn || mode == ScreenMode.Register)
                needed += 54;

            // The registration form with no errors adds 4 × (22 + 46 + 10) = 312; with 150 for the
            // header and tabs and 180 for the fixed rows below, it needs 642 px.
            foreach (TextField field in fs)
                needed += LabelHeight + FieldHeight + (field.ErrorText.Length > 0 ? MessageHeight : 0) + FieldSpacing;

            if (mode == ScreenMode.ResetPassword)
                needed += 44;

            if (mode == ScreenMode.Account)
                needed += 276;

            needed += 56;      // status line
            needed += 62;      // main button
            needed += 44;      // secondary link
            needed += 18;      // bottom padding

            // Capped at screen height minus 40, leaving at least 20 px above and below; positions
            // below are not scaled when the cap applies.
            int panelH = System.Math.Min(needed, screenH - 40);

            panel = new Rectangle((screenW - panelW) / 2, (screenH - panelH) / 2, panelW, panelH);

            int pad = 38;
            int x = panel.X + pad;
            int innerW = panelW - pad * 2;
            // Content starts 84 px below the panel top, under the title drawn at +34 and the rule
            // at +58.
            int y = panel.Y + 84;

            closeButton = new Rectangle(panel.Right - 44, panel.Y + 12, 32, 32);

            if (mode == ScreenMode.SignIn || mode == ScreenMode.Register)
            {
                // The two tabs split the inner width evenly.
                int half = innerW / 2;

                loginTab = new Rectangle(x, y, half, 38);
                registerTab = new Rectangle(x + half, y, half, 38);

                y += 54;
            }
            else
            {
                loginTab = registerTab = Rectangle.Empty;
            }

            if (mode == ScreenMode.ResetPassword)
                y += 44;

            if (mode == ScreenMode.Account)
                y += 276;

            // Only the first secret field gets the show/hide toggle, placed at the right end of
            // its label row; the single showPassword flag unmasks every secret field in the form.
            toggleRect = Rectangle.Empty;

            foreach (TextField field in fs)
            {
                y += LabelHeight;
                field.Bounds = new Rectangle(x, y, innerW, FieldHeight);
                y += FieldHeight;

                if (field.IsSecret && toggleRect == Rectangle.Empty)
                    toggleRect = new Rectangle(field.Bounds.Right - 78, field.Bounds.Y - LabelHeight + 1, 78, 18);

                if (field.ErrorText.Length > 0)
                    y += MessageHeight;

                y += FieldSpacing;
            }

            // The 52 px gap above the main button holds the status line, which Draw places at
            // mainButton.Y - 48.
            y += 52;
            mainButton = new Rectangle(x, y, innerW, 52);

            y += 62;
            // Registration has no secondary link; the other modes get a 30 px link row below the
            // button.
            secondaryButton = mode == ScreenMode.Register ? Rectangle.Empty : new Rectangle(x, y, innerW, 30);
        }

        /// <summary>
        /// Runs Layout itself with the given size and reads the mouse state directly for tab and
        /// toggle hover, so it does not depend on Update having run this frame.
        /// </summary>
        public void Draw(SpriteBatch sb, int screenW, int screenH)
        {
            if (!visible)
                return;

            Layout(screenW, screenH);

            // Ease-out of fadeIn: fade = 1 - (1 - t)², so t = 0.5 gives 0.75.
            float fade = 1f - (1f - fadeIn) * (1f - fadeIn);

            sb.Draw(pixel, new Rectangle(0, 0, screenW, screenH), Color.Black * (0.62f * fade));

            Rectangle shown = panel;
            // The panel slides up into place from 28 px below as fade goes from 0 to 1.
            shown.Y += (int)((1f - fade) * 28f);

            Rectangle shadow = shown;
            shadow.Offset(0, 6);
            shadow.Inflate(2, 2);
            sb.Draw(pixel, shadow, Color.Black * (0.5f * fade));

            Rectangle glow = shown;
            glow.Inflate(2, 2);
            // Glow intensity swings between 0.36 and 0.64 with a period of about 3.5 s (2π / 1.8).
            float glowAmount = 0.5f + 0.14f * (float)System.Math.Sin(pulse * 1.8f);
            sb.Draw(pixel, glow, colGold * (glowAmount * fade));
            sb.Draw(pixel, shown, colPanel * (0.985f * fade));
            sb.Draw(pixel, new Rectangle(shown.X + 1, shown.Y + 1, shown.Width - 2, shown.Height / 5), Color.White * (0.035f * fade));
            DrawBorder(sb, shown, Color.Lerp(colGoldDeep, colGoldSoft, 0.7f) * fade);

            float a = fade;

            DrawText(sb, Txt.BdL(), new Vector2(shown.Center.X, shown.Y + 34), colGoldSoft * a, 1.05f);

            int lineW = 150;
            sb.Draw(pixel, new Rectangle(shown.Center.X - lineW / 2, shown.Y + 58, lineW, 2), colGold * (0.8f * a));

            Color closeColor = closeHover ? colGoldSoft : colTextDim;
            DrawText(sb, Txt.Bdl(), new Vector2(closeButton.Center.X, closeButton.Center.Y), closeColor * a, 1f);

            TextField[] fs = CurrentFields();
            MouseState mouse = MouseInput.GetState();

            if (loginTab != Rectangle.Empty)
            {
                DrawTab(sb, loginTab, Txt.BdM(), mode == ScreenMode.SignIn, a, mouse);
                DrawTab(sb, registerTab, Txt.Bdm(), mode == ScreenMode.Register, a, mouse);
            }

            if (mode == ScreenMode.ResetPassword)
            {
                DrawLeft(sb, Txt.BdN(), new Vector2(shown.X + 38, panel.Y + 96), shown.Width - 76, colTextDim * a, 0.85f);
            }
            else if (mode == ScreenMode.Account)
            {
                // Running y for the profile block; it moves down only when an avatar is drawn.
                int pic = panel.Y + 96;

                Texture2D avatar = MainGame.Instance?.MinimapTexture;
                // Without an avatar texture the frame is skipped and the text lines move up by 88
                // px.
                if (avatar != null)
                {
                    int size = 84;
                    Rectangle frame = new Rectangle(shown.Center.X - size / 2, pic, size, size);

                    MainGame.DrawFrame(sb, avatar, AccountSession.Tier, frame, a);
                    pic += size + 4;
                }

                // Tier 5 and above uses a separate format without the tier title.
                string rankLine = AccountSession.Tier >= 5
                    ? Txt.BdO() + AccountSession.Rank + Txt.FY()
                    : AccountSession.TierTitle + Txt.alt() + AccountSession.Rank + Txt.Bdn();

                DrawText(sb, rankLine, new Vector2(shown.Center.X, pic + 10), colGoldSoft * a, 0.95f);
                DrawText(sb, Txt.Bdo() + AccountSession.Prestige + Txt.BdP() + AccountSession.LevelInTier + Txt.Bdp(),
                         new Vector2(shown.Center.X, pic + 38), colText * (0.85f * a), 0.8f);

                // The bonus part is appended only when GetBonusPoints returns a positive value.
                long bonus = ScoreCalculator.GetBonusPoints(AccountSession.Points);
                string pointText = AccountSession.Points.ToString(Txt.DN()) + Txt.azb()
                    + (bonus > 0 ? Txt.BdQ() + bonus.ToString(Txt.DN()) + Txt.cd() : Txt.t());

                DrawText(sb, Txt.Bdq() + AccountSession.StreakLabel + Txt.alt() + pointText,
                         new Vector2(shown.Center.X, pic + 62), colText * (0.85f * a), 0.8f);
                DrawText(sb, Txt.BdR(), new Vector2(shown.Center.X, pic + 96), colTextDim * a, 0.8f);
                DrawText(sb, AccountSession.Username, new Vector2(shown.Center.X, pic + 128), colGoldSoft * a, 1.3f);
                DrawText(sb, AccountSession.Email, new Vector2(shown.Center.X, pic + 158), colText * (0.8f * a), 0.85f);
                DrawText(sb, Txt.Bdr(), new Vector2(shown.Center.X, pic + 184), colTextDim * a, 0.78f);
            }

            for (int i = 0; i < fs.Length; i++)
            {
                TextField field = fs[i];
                bool focused = i == fieldIndex && mode != ScreenMode.Account;

                sb.DrawString(font, field.Label, new Vector2(field.Bounds.X, field.Bounds.Y - LabelHeight + 1), colTextDim * a, 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);

                // The toggle is drawn only above the field whose label row matches toggleRect,
                // which is the first secret field.
                if (field.IsSecret && toggleRect != Rectangle.Empty && toggleRect.Y == field.Bounds.Y - LabelHeight + 1)
                {
                    bool hover = toggleRect.Contains(mouse.Position);
                    string toggle = showPassword ? Txt.Bds() : Txt.BdS();
                    Vector2 ts = font.MeasureString(toggle) * 0.72f;
                    sb.DrawString(font, toggle, new Vector2(toggleRect.Right - ts.X, toggleRect.Y), (hover ? colGoldSoft : colTextDim) * a, 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
                }

                Rectangle box = field.Bounds;
                box.Inflate(1, 1);

                // An error border overrides focus; a focused border pulses, its lerp amount moving
                // between 0.2 and 0.6 from gold toward the soft gold.
                Color boxColor = field.ErrorText.Length > 0
                    ? colDanger
                    : focused ? Color.Lerp(colGold, colGoldSoft, 0.4f + 0.4f * (float)System.Math.Sin(pulse * 3f) * 0.5f) : new Color(58, 42, 32);

                sb.Draw(pixel, box, boxColor * (0.9f * a));
                sb.Draw(pixel, field.Bounds, (focused ? colFieldFocus : colField) * a);

                // Masked text uses one '*' per character, so the length of a hidden password stays
                // visible.
                string shown2 = field.IsSecret && !showPassword ? new string('*', field.Value.Length) : field.Value;

                // Leading characters are dropped until the text fits within the box width minus 24
                // px, keeping the end of long input, where typing happens, in view.
                while (shown2.Length > 1 && font.MeasureString(shown2).X > field.Bounds.Width - 24)
                    shown2 = shown2.Substring(1);

                Vector2 textPos = new Vector2(field.Bounds.X + 12, field.Bounds.Y + (field.Bounds.Height - font.MeasureString(Txt.Ds()).Y) / 2f);
                sb.DrawString(font, shown2, textPos, colText * a);

                // The caret shows during the first 0.55 s of each second and sits 2 px after the
                // visible text.
                if (focused && (pulse % 1f) < 0.55f)
                {
                    float caretX = textPos.X + font.MeasureString(shown2).X + 2f;
                    sb.Draw(pixel, new Rectangle((int)caretX, field.Bounds.Y + 10, 2, field.Bounds.Height - 20), colGoldSoft * a);
                }

                if (field.ErrorText.Length > 0)
                    sb.DrawString(font, field.ErrorText, new Vector2(field.Bounds.X, field.Bounds.Bottom + 3), colDanger * a, 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
            }

            // The status text is word-wrapped between the panel's 38 px side margins.
            if (status.Length > 0)
                DrawLeft(sb, status, new Vector2(shown.X + 38, mainButton.Y - 48), shown.Width - 76, (statusError ? colDanger : colSuccess) * a, 0.8f);

            string primaryLabel;

            switch (mode)
            {
                case ScreenMode.SignIn:
                    primaryLabel = Txt.BdM();
                    break;
                case ScreenMode.Register:
                    primaryLabel = Txt.BdT();
                    break;
                case ScreenMode.ResetPassword:
                    primaryLabel = Txt.Bdt();
                    break;
                default:
                    primaryLabel = Txt.t();
                    break;
            }

            string buttonText = primaryLabel;

            if (busy)
            {
                // The dot count steps every third of a second through 0, 1, 2 and 3 dots and then
                // repeats.
                int dots = (int)(pulse * 3f) % 4;
                buttonText = busyText + new string('.', dots);
            }

            // In the profile view this label replaces both the primary and the busy label.
            if (mode == ScreenMode.Account)
                buttonText = Txt.BdU();

            DrawButton(sb, mainButton, buttonText, mainHover && !busy, a, busy);

            if (secondaryButton != Rectangle.Empty)
            {
                // primaryLabel is reused here for the secondary link text.
                switch (mode)
                {
                    case ScreenMode.SignIn:
                        primaryLabel = Txt.Bdu();
                        break;
                    case ScreenMode.ResetPassword:
                        primaryLabel = Txt.BdV();
                        break;
                    case ScreenMode.Account:
                        primaryLabel = Txt.Bdv();
                        break;
                    default:
                        primaryLabel = Txt.t();
                        break;
                }

                string link = primaryLabel;

                if (link.Length > 0)
                {
                    // Hover wins; otherwise the profile view's logout link is drawn in the danger
                    // color and the other links dimmed.
                    Color linkColor = (secondaryHover ? colGoldSoft : mode == ScreenMode.Account ? colDanger : colTextDim) * a;
                    DrawText(sb, link, new Vector2(secondaryButton.Center.X, secondaryButton.Center.Y), linkColor, 0.85f);

                    if (secondaryHover)
                    {
                        Vector2 lineSize = font.MeasureString(link) * 0.85f;
                        sb.Draw(pixel, new Rectangle((int)(secondaryButton.Center.X - lineSize.X / 2), (int)(secondaryButton.Center.Y + lineSize.Y / 2), (int)lineSize.X, 1), linkColor);
                    }
                }
            }
        }

        /// <summary>
        /// The active tab gets the focused-field fill, soft-gold text and a full-strength
        /// underline; an inactive tab brightens its text on hover.
        /// </summary>
        private void DrawTab(SpriteBatch sb, Rectangle bounds, string label, bool active, float fade, MouseState mouse)
        {
            bool hover = bounds.Contains(mouse.Position);

            Color fill = active ? colFieldFocus : colPanel;
            sb.Draw(pixel, bounds, fill * fade);

            Color text = active ? colGoldSoft : hover ? colText : colTextDim;
            DrawText(sb, label, new Vector2(bounds.Center.X, bounds.Center.Y), text * fade, 0.9f);

            sb.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - 2, bounds.Width, 2), (active ? colGold : colGoldDeep * 0.5f) * fade);
        }

        /// <summary>
        /// busyState takes precedence over enabled for the edge, fill and text colors; an enabled
        /// button is drawn brighter than a disabled one.
        /// </summary>
        private void DrawButton(SpriteBatch sb, Rectangle bounds, string label, bool enabled, float fade, bool busyState = false)
        {
            Rectangle halo = bounds;
            halo.Inflate(2, 2);

            Color edge = busyState ? colGoldDeep : enabled ? colGoldSoft : colGold;
            sb.Draw(pixel, halo, edge * (0.85f * fade));

            Color top = busyState ? new Color(30, 22, 24) : Color.Lerp(new Color(42, 24, 18), new Color(74, 38, 22), enabled ? 1f : 0.25f);
            sb.Draw(pixel, bounds, top * fade);
            sb.Draw(pixel, new Rectangle(bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height / 3), Color.White * (0.06f * fade));
            DrawBorder(sb, bounds, (enabled ? colGoldSoft : colGoldDeep) * fade);

            Color text = busyState ? colTextDim : enabled ? Color.White : colGoldSoft;
            DrawText(sb, label, new Vector2(bounds.Center.X, bounds.Center.Y), text * fade, 1f);
        }

        /// <summary>
        /// Draws only corner brackets: at each corner one 9 px horizontal and one 9 px vertical
        /// arm, both 2 px thick.
        /// </summary>
        private void DrawBorder(SpriteBatch sb, Rectangle r, Color color)
        {
            sb.Draw(pixel, new Rectangle(r.X, r.Y, 9, 2), color);
            sb.Draw(pixel, new Rectangle(r.X, r.Y, 2, 9), color);
            sb.Draw(pixel, new Rectangle(r.Right - 9, r.Y, 9, 2), color);
            sb.Draw(pixel, new Rectangle(r.Right - 2, r.Y, 2, 9), color);
            sb.Draw(pixel, new Rectangle(r.X, r.Bottom - 2, 9, 2), color);
            sb.Draw(pixel, new Rectangle(r.X, r.Bottom - 9, 2, 9), color);
            sb.Draw(pixel, new Rectangle(r.Right - 9, r.Bottom - 2, 9, 2), color);
            sb.Draw(pixel, new Rectangle(r.Right - 2, r.Bottom - 9, 2, 9), color);
        }

        /// <summary>
        /// Centers the scaled text on the given point and draws a 1 px black shadow down and to the
        /// right before the colored text.
        /// </summary>
        private void DrawText(SpriteBatch sb, string text, Vector2 center, Color color, float scale)
        {
            Vector2 size = font.MeasureString(text) * scale;
            Vector2 pos = new Vector2(center.X - size.X / 2f, center.Y - size.Y / 2f);

            sb.DrawString(font, text, pos + new Vector2(1f, 1f), Color.Black * 0.6f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            sb.DrawString(font, text, pos, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Greedy word wrap on spaces: each word is added to the current line until the scaled
        /// width would exceed width, then the line is drawn and the word starts the next one. A
        /// single word wider than width is still drawn alone, since breaking requires a non-empty
        /// line. The Y of leftCenter is used as the top of the first line.
        /// </summary>
        private void DrawLeft(SpriteBatch sb, string text, Vector2 leftCenter, float width, Color color, float scale)
        {
            string[] words = text.Split(' ');
            StringBuilder line = new StringBuilder();
            float y = leftCenter.Y;
            float lineHeight = font.MeasureString(Txt.Ds()).Y * scale + 2f;

            foreach (string word in words)
            {
                string candidate = line.Length == 0 ? word : line + Txt.DK() + word;

                if (font.MeasureString(candidate).X * scale > width && line.Length > 0)
                {
                    sb.DrawString(font, line.ToString(), new Vector2(leftCenter.X, y), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                    line.Clear();
                    line.Append(word);
                    y += lineHeight;
                }
                else
                {
                    line.Clear();
                    line.Append(candidate);
                }
            }

            if (line.Length > 0)
                sb.DrawString(font, line.ToString(), new Vector2(leftCenter.X, y), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }
    }
}
