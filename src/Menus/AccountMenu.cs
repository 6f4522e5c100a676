/*
 * Runs a modal account overlay with four states: a login form, a registration form, a
 * password-reset form and a read-only profile card. The owner calls Update each frame with current
 * and previous mouse and keyboard states, then Draw. Both call LayOut first, so the rectangles
 * used for hit tests and the ones drawn follow the same screen size and the same field errors.
 * Update sends clicks and keystrokes to the active InputField array. Submit checks the input
 * locally, then awaits the account API, and busy is set while the request runs. A successful login
 * or registration stores the account through PlayerProfile and AccountStore and switches to the
 * profile view; logout and a rejected session clear both.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using App.Rendering;
using App.Strings;
using Core;
using Effects2;
using EvvaBex.Leaderboard;
using EvvaBex.SaveLoad;

namespace Menus
{
    /// <summary>
    /// Account overlay with login, registration, password reset and profile views.
    /// </summary>
    internal class AccountMenu
    {
        /// <summary>
        /// Chooses which field array CurrentFields returns, which tabs and links LayOut builds, and
        /// what Submit does; Profile has no input fields at all.
        /// </summary>
        private enum MenuState { Login, Register, ResetPassword, Profile }
        /// <summary>
        /// Holds this frame's and last frame's keyboard state together, so Pressed can tell a key
        /// that went down this frame from one that is being held.
        /// </summary>
        private struct KeyStates
        {
            public KeyboardState Current;
            public KeyboardState Previous;
        }
        /// <summary>
        /// One editable text box. LayOut rewrites Bounds every frame. Any ErrorText other than
        /// GetString39 adds an error row to the layout and draws the border in the alert colour.
        /// </summary>
        private class InputField
        {
            public string Label;
            public string Text = StringTable.GetString39();
            public bool IsMasked;
            /// <summary>
            /// Limits the length of Text for typed keys and for clipboard paste alike.
            /// </summary>
            public int MaxLength;
            /// <summary>
            /// Checked for each typed or pasted character; a rejected character is dropped with no
            /// message.
            /// </summary>
            public Func<char, bool> CharFilter;
            /// <summary>
            /// Set by LayOut and used by Update to move focus on click and by Draw to place the
            /// box, its label row and its error line.
            /// </summary>
            public Rectangle Bounds;
            public string ErrorText = StringTable.GetString39();
            public InputField(string label, bool isMasked, int maxLength, Func<char, bool> charFilter)
            {
                Label = label;
                IsMasked = isMasked;
                MaxLength = maxLength;
                CharFilter = charFilter;
            }
        }
        /// <summary>
        /// Letters, digits and underscore are the same characters ValidateUsername accepts, so a
        /// username entered through this filter can fail that check only on length.
        /// </summary>
        private static readonly Func<char, bool> IsWordChar = c => char.IsLetterOrDigit(c) || c == '_';
        /// <summary>
        /// Covers the characters allowed in email fields; the address format itself is checked only
        /// at submit time by ValidateEmail.
        /// </summary>
        private static readonly Func<char, bool> IsEmailChar = c => char.IsLetterOrDigit(c) || c == '@' || c == '.' || c == '_' || c == '-' || c == '+';
        /// <summary>
        /// Passes straight to IsEmailChar, so the first login field accepts exactly the characters
        /// of the email fields.
        /// </summary>
        private static readonly Func<char, bool> MatchesEmail = c => IsEmailChar(c);
        /// <summary>
        /// Accepts codes 33 through 126, so spaces, control characters and non-ASCII characters
        /// cannot be typed into a password.
        /// </summary>
        private static readonly Func<char, bool> IsPrintableAscii = c => c > ' ' && c <= '~';
        // Palette.
        private readonly Color screenDark = new Color(16, 11, 13);
        private readonly Color panelDark = new Color(28, 19, 22);
        private readonly Color panelEdge = new Color(26, 17, 20);
        private readonly Color ember = new Color(205, 95, 35);
        private readonly Color gold = new Color(255, 200, 100);
        private readonly Color paper = new Color(225, 210, 185);
        private readonly Color paperDim = new Color(150, 135, 115);
        private readonly Color edge = new Color(85, 62, 95);
        private readonly Color alert = new Color(230, 95, 85);
        private readonly Color ok = new Color(140, 200, 110);
        private readonly SpriteFont font;
        private readonly Texture2D pixel;
        /// <summary>
        /// Checked at the start of Update and Draw; Open sets it and Close clears it.
        /// </summary>
        private bool active;
        /// <summary>
        /// Opening progress from 0 to 1. Open resets it to 0 and Update adds 5 per second, so the
        /// slide-in lasts 0.2 seconds.
        /// </summary>
        private float animation;
        /// <summary>
        /// Seconds counted while the menu is open; it drives the cursor blink, the glow and border
        /// flicker, and the count of busy dots.
        /// </summary>
        private float pulse;
        private MenuState mode = MenuState.Login;
        /// <summary>
        /// Index into the current field array. UpdateKeyboard clamps it before reading a field.
        /// </summary>
        private int focusIndex;
        /// <summary>
        /// Message shown above the submit button; realError decides whether it is drawn in the
        /// alert colour or the ok colour.
        /// </summary>
        private string notice = StringTable.GetString39();
        private bool realError;
        /// <summary>
        /// True while a submit request is awaited. It blocks more submits and switch-link clicks
        /// and swaps the button label for busyDots plus animated dots.
        /// </summary>
        private bool busy;
        private string busyDots = StringTable.GetString39();
        private bool showPassword;
        /// <summary>
        /// Measures how long Backspace has been held; auto-repeat starts only after it passes 0.45
        /// seconds.
        /// </summary>
        private float keyRepeatTimer;
        /// <summary>
        /// Time since the last repeated deletion; a deletion fires each time it reaches 0.04
        /// seconds.
        /// </summary>
        private float keyRepeatInterval;
        private Rectangle panelBounds;
        private Rectangle tabLogin, tabRegister;
        private Rectangle submitBounds, switchBounds, closeBounds, showBounds;
        private bool hoverSubmit, hoverSwitch, hoverClose;
        private readonly InputField[] loginFields;
        private readonly InputField[] registerFields;
        private readonly InputField[] resetFields;
        /// <summary>
        /// Called by Dismiss after the menu closes; a direct Close does not call it.
        /// </summary>
        public Action Closed;
        /// <summary>
        /// LayOut's height estimate uses these constants, but its positioning loop writes 22, 20
        /// and 10 as literals, so the two sets of values must stay equal or the panel height and
        /// the field positions disagree.
        /// </summary>
        private const int fieldHeight = 46;
        private const int fieldGap = 22;
        private const int errorHeight = 20;
        private const int fieldSpacing = 10;
        public bool IsOpen => active;
        /// <summary>
        /// True only while the menu is open on one of the three input forms, never on the profile
        /// view.
        /// </summary>
        public bool IsFormActive => active && mode != MenuState.Profile;
        /// <summary>
        /// SubmitLogin and SubmitRegister read fields by position, so the order of each array
        /// matters: in registration, name, email, password and confirmation.
        /// </summary>
        public AccountMenu(SpriteFont font, Texture2D pixel)
        {
            this.font = font;
            this.pixel = pixel;
            loginFields = new[]
            {
                new InputField(StringTable.GetString5057(), false, 254, MatchesEmail),
                new InputField(StringTable.GetString5058(), true, 72, IsPrintableAscii)
            };
            registerFields = new[]
            {
                new InputField(StringTable.GetString5059(), false, 20, IsWordChar),
                new InputField(StringTable.GetString5060(), false, 254, IsEmailChar),
                new InputField(StringTable.GetString5058(), true, 72, IsPrintableAscii),
                new InputField(StringTable.GetString5061(), true, 72, IsPrintableAscii)
            };
            resetFields = new[] { new InputField(StringTable.GetString5062(), false, 254, IsEmailChar) };
            // A null result leaves the mode at Login. A stored account fills the profile labels
            // and starts in Profile, and Open later chooses the mode again from
            // PlayerProfile.HasToken.
            AccountData saved = AccountStore.Load();
            if (saved != null)
            {
                PlayerProfile.SetLabels(saved.Username, saved.Email, saved.Token);
                mode = MenuState.Profile;
            }
        }
        /// <summary>
        /// Resets focus, notice, the reveal toggle, animation and all field text on every opening,
        /// so nothing typed earlier reappears.
        /// </summary>
        public void Open()
        {
            active = true;
            animation = 0f;
            focusIndex = 0;
            notice = StringTable.GetString39();
            realError = false;
            showPassword = false;
            mode = PlayerProfile.HasToken ? MenuState.Profile : MenuState.Login;
            ClearFields();
            // With a stored token and no submit running, the session is checked again in the
            // background; RefreshSession is async void, so Open returns before the check ends.
            if (PlayerProfile.HasToken && !busy) RefreshSession();
        }
        /// <summary>
        /// Hides the menu without calling Closed; Dismiss is the path that also notifies the owner.
        /// </summary>
        public void Close () => active = false;
        /// <summary>
        /// Returns the stored arrays themselves, so changes made through the result change the form
        /// fields. Profile gets an empty array, so the loops over fields in Update, LayOut and Draw
        /// do nothing there.
        /// </summary>
        private InputField[] CurrentFields ()
        {
            switch (mode)
            {
                case MenuState.Login:
                    return loginFields;
                case MenuState.Register:
                    return registerFields;
                case MenuState.ResetPassword:
                    return resetFields;
                default:
                    return Array.Empty<InputField>();
            }
        }
        /// <summary>
        /// Clears text and errors in all three forms, not only the visible one. Open and
        /// EstablishAccount call it so that no form keeps typed text.
        /// </summary>
        private void ClearFields ()
        {
            foreach (InputField field in loginFields) { field.Text = StringTable.GetString39(); field.ErrorText = StringTable.GetString39(); }
            foreach (InputField field in registerFields) { field.Text = StringTable.GetString39(); field.ErrorText = StringTable.GetString39(); }
            foreach (InputField field in resetFields) { field.Text = StringTable.GetString39(); field.ErrorText = StringTable.GetString39(); }
        }
        /// <summary>
        /// Keeps the text in every form, so moving from Login to Register and back keeps what was
        /// typed. Only the errors of the form being entered are cleared.
        /// </summary>
        private void SwitchTo (MenuState value)
        {
            mode = value;
            focusIndex = 0;
            notice = StringTable.GetString39();
            realError = false;
            showPassword = false;
            foreach (InputField field in CurrentFields()) field.ErrorText = StringTable.GetString39();
        }
//=========================================================================
// UPDATE
//=========================================================================
        public void Update (GameTime gameTime, MouseState mouse, MouseState mouseold, KeyboardState keys, KeyboardState keysold)
        {
            // Nothing runs while the menu is closed, so pulse and animation stop advancing.
            if (!active) return;
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            pulse += dt;
            // At 60 frames per second dt is about 0.0167 and adds about 0.083 per frame, so
            // animation reaches 1 after about 12 frames.
            animation = Math.Min(1f, animation + dt * 5f);
            // Layout runs before any hit test so the rectangles match the current screen size and
            // any error rows added since the last frame.
            LayOut(GameSession.GetInstance().ScreenWidth, GameSession.GetInstance().ScreenHeight);
            // A click counts when the button is released: pressed last frame and up in this one.
            bool click = mouse.LeftButton == ButtonState.Released && mouseold.LeftButton == ButtonState.Pressed;
            InputField[] fields = CurrentFields();
            hoverSubmit = submitBounds.Contains(mouse.Position);
            hoverSwitch = switchBounds.Contains(mouse.Position);
            hoverClose = closeBounds.Contains(mouse.Position);
            if (click)
            {
                // The close box is checked first and returns at once, so the same click cannot
                // also act on a control underneath it.
                if (closeBounds.Contains(mouse.Position))
                {
                    Dismiss();
                    return;
                }
                // Tabs exist only on the login and register forms; clicking the tab that is
                // already active does nothing.
                if (mode == MenuState.Login || mode == MenuState.Register)
                {
                    if (tabLogin.Contains(mouse.Position) && mode != MenuState.Login) { ClickSound(); SwitchTo(MenuState.Login); }
                    else if (tabRegister.Contains(mouse.Position) && mode != MenuState.Register) { ClickSound(); SwitchTo(MenuState.Register); }
                }
                // Focus moves to the index of the field under the pointer; a click outside all
                // fields keeps the current focus.
                for (int i = 0; i < fields.Length; i++) if (fields[i].Bounds.Contains(mouse.Position)) focusIndex = i;
                // showBounds is Rectangle.Empty when the form has no masked field, so the reveal
                // toggle works only on login and register.
                if (showBounds != Rectangle.Empty && showBounds.Contains(mouse.Position)) showPassword = !showPassword;
                // Submit may start an async request; busy is set only after the chosen submit
                // method passes its local checks.
                if (submitBounds.Contains(mouse.Position) && !busy) { ClickSound(); Submit(); }
                // The switch link goes from Login to ResetPassword and back, and logs out from
                // Profile; Register has no link because LayOut leaves switchBounds empty.
                if (switchBounds != Rectangle.Empty && switchBounds.Contains(mouse.Position) && !busy)
                {
                    ClickSound();
                    if (mode == MenuState.Login) SwitchTo(MenuState.ResetPassword);
                    else if (mode == MenuState.ResetPassword) SwitchTo(MenuState.Login);
                    else if (mode == MenuState.Profile) Logout();
                }
            }
            // Keyboard input is still handled in a frame that also had a click, using the field
            // array read before any tab switch.
            UpdateKeyboard(dt, keys, keysold, fields);
        }
        /// <summary>
        /// The checks run in a fixed order: Escape, Tab and Enter each end the frame's keyboard
        /// handling, then Backspace repeat runs, then Ctrl+V paste, then plain typed characters.
        /// </summary>
        private void UpdateKeyboard (float dt, KeyboardState keys, KeyboardState keysold, InputField[] fields)
        {
            KeyStates states;
            states.Current = keys;
            states.Previous = keysold;
            // On the reset form Escape goes back to login; elsewhere it dismisses the menu and
            // calls Closed.
            if (Pressed(Keys.Escape, ref states))
            {
                if (mode == MenuState.ResetPassword) SwitchTo(MenuState.Login); else Dismiss();
                return;
            }
            // Profile and empty arrays stop here, so in Profile only Escape has an effect.
            if (mode == MenuState.Profile || fields.Length == 0) return;
            focusIndex = Math.Clamp(focusIndex, 0, fields.Length - 1);
            InputField focused = fields[focusIndex];
            if (Pressed(Keys.Tab, ref states))
            {
                bool shift = states.Current.IsKeyDown(Keys.LeftShift) || states.Current.IsKeyDown(Keys.RightShift);
                // Shift+Tab adds Length-1, which steps back one place modulo Length: with four
                // register fields, index 0 gives (0+3)%4 = 3, and a plain Tab from 3 gives (3+1)%4
                // = 0.
                focusIndex = (focusIndex + (shift ? fields.Length - 1 : 1)) % fields.Length;
                return;
            }
            // Enter submits the current form unless a request is already running, and adds no
            // character.
            if (Pressed(Keys.Enter, ref states)) { if (!busy) Submit(); return; }
            // One character is deleted on the frame Backspace goes down. Once it has been held
            // past 0.45 s, another is deleted each time 0.04 s passes, about 25 per second.
            // Releasing the key resets both timers.
            if (states.Current.IsKeyDown(Keys.Back))
            {
                bool step = !states.Previous.IsKeyDown(Keys.Back);
                keyRepeatTimer += dt;
                if (keyRepeatTimer > 0.45f)
                {
                    keyRepeatInterval += dt;
                    if (keyRepeatInterval >= 0.04f) { keyRepeatInterval = 0f; step = true; }
                }
                // Editing a field clears its error, so the border goes back to normal and the
                // error row leaves the layout on the next frame.
                if (step && focused.Text.Length > 0) { focused.Text = focused.Text.Substring(0, focused.Text.Length - 1); focused.ErrorText = StringTable.GetString39(); }
            }
            else { keyRepeatTimer = 0f; keyRepeatInterval = 0f; }
            bool control = states.Current.IsKeyDown(Keys.LeftControl) || states.Current.IsKeyDown(Keys.RightControl);
            bool shiftDown = states.Current.IsKeyDown(Keys.LeftShift) || states.Current.IsKeyDown(Keys.RightShift);
            // Paste appends clipboard characters while they fit MaxLength. It skips characters
            // with code 127 or above and those the field's filter rejects. A failing clipboard
            // read is caught and leaves the field as it was. The return means no typed keys are
            // handled in the same frame.
            if (control && Pressed(Keys.V, ref states))
            {
                try
                {
                    string clip = TextCopy.ClipboardService.GetText() ?? StringTable.GetString39();
                    StringBuilder appended = new StringBuilder();
                    foreach (char c in clip)
                    {
                        // For example, with MaxLength 20 and 18 characters already in the field,
                        // only the first two accepted clipboard characters are added.
                        if (focused.Text.Length + appended.Length >= focused.MaxLength) break;
                        if (c >= 127 || !focused.CharFilter(c)) continue;
                        appended.Append(c);
                    }
                    if (appended.Length > 0) { focused.Text += appended.ToString(); focused.ErrorText = StringTable.GetString39(); }
                }
                catch (Exception) { }
                return;
            }
            // Any other Control chord is ignored, so Ctrl plus a letter does not type that letter.
            if (control) return;
            Keys[] pressed = states.Current.GetPressedKeys();
            for (int i = 0; i < pressed.Length; i++)
            {
                Keys key = pressed[i];
                // Only keys that went down this frame count, and keys handled above are skipped;
                // several new keys in one frame are all appended in the order GetPressedKeys gives
                // them.
                if (states.Previous.IsKeyDown(key) || key == Keys.Back || key == Keys.Enter || key == Keys.Tab || key == Keys.Escape) continue;
                string typed = GameSession.GetInstance().KeyToText(key, shiftDown);
                // Only results of exactly one character are accepted, and only while the field is
                // below MaxLength and the filter allows the character.
                if (typed.Length == 1 && focused.Text.Length < focused.MaxLength && focused.CharFilter(typed[0])) { focused.Text += typed; focused.ErrorText = StringTable.GetString39(); }
            }
        }
        /// <summary>
        /// True only on the frame the key goes down; a held key gives false on every later frame.
        /// </summary>
        private static bool Pressed (Keys key, ref KeyStates states)
        {
            return states.Current.IsKeyDown(key) && !states.Previous.IsKeyDown(key);
        }
        /// <summary>
        /// Used by the close box, by Escape outside the reset form and by Submit in Profile; it
        /// closes the menu first, then notifies the owner.
        /// </summary>
        private void Dismiss () { Close(); Closed?.Invoke(); }
        /// <summary>
        /// The sound plays only when GameSession, its EffectHost and the Effect24 result are all
        /// non-null.
        /// </summary>
        private static void ClickSound ()
        {
            if (GameSession.GetInstance()?.EffectHost?.Effect24() != null) AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1.1f, null, null, 5000f);
        }
        /// <summary>
        /// Needs 3 to 20 letters, digits or underscores; for example, "ab" fails on length and
        /// "a_b" passes.
        /// </summary>
        private static bool ValidateUsername (string value)
        {
            if (value.Length < 3 || value.Length > 20) return false;
            foreach (char c in value) if (!char.IsLetterOrDigit(c) && c != '_') return false;
            return true;
        }
        private static bool ValidateEmail (string value)
        {
            if (value.Length < 6 || value.Length > 254) return false;
            int at = value.IndexOf('@');
            if (at <= 0 || at != value.LastIndexOf('@') || at == value.Length - 1) return false;
            string domain = value.Substring(at + 1);
            int dot = domain.LastIndexOf('.');
            return dot > 0 && dot < domain.Length - 1;
        }
        /// <summary>
        /// Returns the error text itself rather than a bool, and SubmitRegister stores it straight
        /// into ErrorText. It checks length 8 to 72, then requires at least one letter and one
        /// digit: "password" fails the second check and "pass1234" passes.
        /// </summary>
        private static string CheckPassword (string value)
        {
            if (value.Length < 8 || value.Length > 72) return StringTable.GetString5063();
            bool letter = false, number = false;
            foreach (char c in value)
            {
                if (char.IsLetter(c)) letter = true;
                if (char.IsDigit(c)) number = true;
            }
            if (!letter || !number) return StringTable.GetString5064();
            return StringTable.GetString39();
        }
        /// <summary>
        /// Chooses the submit routine for the current mode; in Profile the submit button closes the
        /// menu.
        /// </summary>
        private void Submit ()
        {
            switch (mode)
            {
                default:
                    return;
                case MenuState.Login:
                    SubmitLogin();
                    return;
                case MenuState.Register:
                    SubmitRegister();
                    return;
                case MenuState.ResetPassword:
                    SubmitPasswordReset();
                    return;
                case MenuState.Profile:
                    Dismiss();
                    return;
            }
        }
        /// <summary>
        /// Checks only that both fields are non-empty, unlike registration, which checks the
        /// format. The name is trimmed and the password is sent exactly as typed. Control returns
        /// to Update at the await, and busy blocks another submit until the result arrives.
        /// </summary>
        private async void SubmitLogin ()
        {
            InputField username = loginFields[0], password = loginFields[1];
            // An error is set for each empty field before the check below, so both messages can
            // show at once.
            username.ErrorText = username.Text.Trim().Length == 0 ? StringTable.GetString6795() : StringTable.GetString39();
            password.ErrorText = password.Text.Length == 0 ? StringTable.GetString6796() : StringTable.GetString39();
            // GetString39 is the empty text; its hidden-text placeholder is not empty, so an error is
            // any text other than it.
            if (username.ErrorText != StringTable.GetString39() || password.ErrorText != StringTable.GetString39()) return;
            // busyDots and the cleared notice take effect on the next Draw, while the request is
            // running.
            busy = true;
            busyDots = StringTable.GetString6797();
            notice = StringTable.GetString39();
            AccountApiResult result = await EvvabexAccountApi.LoginAsync(username.Text.Trim(), password.Text);
            busy = false;
            // On success the account is stored and the profile view opens with a welcome message
            // built around result.Username; on failure the API's error text is shown as a real
            // error.
            if (result.Success) EstablishAccount(result, StringTable.GetString6798() + result.Username + StringTable.GetString192());
            else { notice = result.Error; realError = true; }
        }
        /// <summary>
        /// All four fields are checked before the method returns, so every problem shows at once.
        /// The confirmation is compared with the password exactly, character for character.
        /// </summary>
        private async void SubmitRegister ()
        {
            InputField username = registerFields[0], email = registerFields[1], password = registerFields[2], confirm = registerFields[3];
            username.ErrorText = !ValidateUsername(username.Text) ? StringTable.GetString6789() : StringTable.GetString39();
            email.ErrorText = !ValidateEmail(email.Text.Trim()) ? StringTable.GetString6786() : StringTable.GetString39();
            password.ErrorText = CheckPassword(password.Text);
            confirm.ErrorText = confirm.Text == password.Text ? StringTable.GetString39() : StringTable.GetString6790();
            // Any field whose ErrorText differs from GetString39 stops the submit before busy is
            // set.
            foreach (InputField field in registerFields) if (field.ErrorText != StringTable.GetString39()) return;
            busy = true;
            busyDots = StringTable.GetString6791();
            notice = StringTable.GetString39();
            // The email is trimmed and lowercased before sending; the username goes as typed,
            // which its filter already limits to word characters.
            AccountApiResult result = await EvvabexAccountApi.RegisterAsync(username.Text, email.Text.Trim().ToLowerInvariant(), password.Text);
            busy = false;
            // A failure is routed by a case-insensitive substring match on the API error: one text
            // puts the error under the username field, another under the email field. Those two
            // cases leave notice empty and realError unchanged, and any other failure becomes the
            // notice.
            if (result.Success) EstablishAccount(result, StringTable.GetString6792() + result.Username + StringTable.GetString192());
            else if (result.Error.Contains(StringTable.GetString6793(), StringComparison.OrdinalIgnoreCase)) username.ErrorText = result.Error;
            else if (result.Error.Contains(StringTable.GetString6794(), StringComparison.OrdinalIgnoreCase)) email.ErrorText = result.Error;
            else { notice = result.Error; realError = true; }
        }
        /// <summary>
        /// Sends the trimmed, lowercased address. On success it stays on the reset form and shows
        /// the notice in the ok colour; the field keeps its text.
        /// </summary>
        private async void SubmitPasswordReset ()
        {
            InputField email = resetFields[0];
            email.ErrorText = ValidateEmail(email.Text.Trim()) ? StringTable.GetString39() : StringTable.GetString6786();
            if (email.ErrorText != StringTable.GetString39()) return;
            busy = true;
            busyDots = StringTable.GetString6787();
            notice = StringTable.GetString39();
            AccountApiResult result = await EvvabexAccountApi.RequestPasswordResetAsync(email.Text.Trim().ToLowerInvariant());
            busy = false;
            if (result.Success) { notice = StringTable.GetString6788(); realError = false; }
            else { notice = result.Error; realError = true; }
        }
        /// <summary>
        /// Order matters: SwitchTo clears notice and realError, so the success message must be set
        /// after it or it would never show.
        /// </summary>
        private void EstablishAccount (AccountApiResult result, string message)
        {
            PlayerProfile.SetLabels(result.Username, result.Email, result.Token);
            PlayerProfile.ApplyRankedInfo(result.Ranked);
            PlayerProfile.ApplyAccountInfo(result);
            // Only the username, email and token are saved, and the constructor restores labels
            // from these on the next start.
            AccountStore.Save(new AccountData { Username = result.Username, Email = result.Email, Token = result.Token });
            ClearFields();
            SwitchTo(MenuState.Profile);
            notice = message;
            realError = false;
        }
        /// <summary>
        /// The token is read before PlayerProfile.Reset so it can still be sent. Local state is
        /// cleared at once, and the logout request runs with its result ignored. An empty token
        /// skips the request.
        /// </summary>
        private void Logout ()
        {
            string token = PlayerProfile.Token;
            PlayerProfile.Reset();
            AccountStore.Clear();
            SwitchTo(MenuState.Login);
            notice = StringTable.GetString5065();
            realError = false;
            // Discarding the task lets the menu return to login without waiting for the API.
            if (token.Length > 0) _ = EvvabexAccountApi.LogoutAsync(token);
        }
        /// <summary>
        /// Validates the stored token. If the check passes, the profile is refreshed; if it is
        /// rejected, the stored account is cleared. The token captured here lets the result be
        /// ignored when the profile has changed since.
        /// </summary>
        private async void RefreshSession ()
        {
            string token = PlayerProfile.Token;
            AccountApiResult result = await EvvabexAccountApi.ValidateSessionAsync(token);
            // The session may have changed while the check was in flight.
            if (PlayerProfile.Token != token) return;
            // Success keeps the current token and refreshes only labels, rank and account data. A
            // failure clears the account only if its error contains the GetString6679 text, so
            // other failures leave the user signed in.
            if (result.Success)
            {
                PlayerProfile.SetLabels(result.Username, result.Email, PlayerProfile.Token);
                PlayerProfile.ApplyRankedInfo(result.Ranked);
                PlayerProfile.ApplyAccountInfo(result);
            }
            else if (result.Error.Contains(StringTable.GetString6679()))
            {
                PlayerProfile.Reset();
                AccountStore.Clear();
                // The form switches back to login only if the menu is still open on the profile
                // view; otherwise only the stored data is cleared.
                if (active && mode == MenuState.Profile) { SwitchTo(MenuState.Login); notice = StringTable.GetString6799(); realError = true; }
            }
        }
//=========================================================================
// LAYOUT
//=========================================================================
        private void LayOut (int width, int height)
        {
            // The panel is 36% of the screen width, clamped between 460 and 600: 1280 gives 460.8,
            // stored as 460, and 1920 gives 691.2, capped at 600.
            int panelWidth = (int)MathHelper.Clamp(width * 0.36f, 460f, 600f);
            InputField[] fields = CurrentFields();
            // The panel height is estimated by adding the same steps the y walk below takes. For
            // example, login with no errors gives 96 + 54 + 2 × 78 + 56 + 62 + 44 + 18 = 486
            // pixels.
            int contentHeight = 96;
            if (mode == MenuState.Login || mode == MenuState.Register) contentHeight += 54;
            foreach (InputField field in fields) contentHeight += fieldHeight + fieldGap + fieldSpacing + (field.ErrorText != StringTable.GetString39() ? errorHeight : 0);
            if (mode == MenuState.ResetPassword) contentHeight += 44;
            if (mode == MenuState.Profile) contentHeight += 276;
            contentHeight += 56;
            contentHeight += 62;
            contentHeight += 44;
            contentHeight += 18;
            // The height is capped at the screen height minus 40, and centring then leaves at
            // least 20 pixels above and below the panel.
            int panelHeight = Math.Min(contentHeight, height - 40);
            panelBounds = new Rectangle((width - panelWidth) / 2, (height - panelHeight) / 2, panelWidth, panelHeight);
            int padding = 38;
            int contentX = panelBounds.X + padding;
            int contentWidth = panelWidth - padding * 2;
            // Content starts 84 pixels below the panel top, under the title and the rule that Draw
            // places at 34 and 58.
            int y = panelBounds.Y + 84;
            // The close box is 32 pixels square, 12 pixels below the top edge and 44 pixels in
            // from the right edge.
            closeBounds = new Rectangle(panelBounds.Right - 44, panelBounds.Y + 12, 32, 32);
            if (mode == MenuState.Login || mode == MenuState.Register)
            {
                // The two tabs split the content width equally; with an odd width the right tab's
                // edge ends one pixel short.
                int half = contentWidth / 2;
                tabLogin = new Rectangle(contentX, y, half, 38);
                tabRegister = new Rectangle(contentX + half, y, half, 38);
                y += 54;
            }
            else tabLogin = tabRegister = Rectangle.Empty;
            // The reset form keeps 44 pixels for its description and the profile view keeps 276
            // pixels for its card; Draw places both at panelBounds.Y + 96.
            if (mode == MenuState.ResetPassword) y += 44;
            if (mode == MenuState.Profile) y += 276;
            // Only the first masked field gets a reveal toggle. On the register form it sits above
            // the password, but showPassword applies to both masked fields.
            showBounds = Rectangle.Empty;
            foreach (InputField field in fields)
            {
                // Each field has a 22-pixel label row above its box, and Draw writes the label at
                // Bounds.Y - 22 + 1.
                y += 22;
                field.Bounds = new Rectangle(contentX, y, contentWidth, fieldHeight);
                y += fieldHeight;
                // The toggle is 78 by 18 pixels, aligned right on the label row; Draw finds its
                // field by matching this Y value.
                if (field.IsMasked && showBounds == Rectangle.Empty) showBounds = new Rectangle(field.Bounds.Right - 78, field.Bounds.Y - 22 + 1, 78, 18);
                if (field.ErrorText != StringTable.GetString39()) y += 20;
                y += 10;
            }
            // The 52-pixel gap before the submit button holds the notice, which Draw places 48
            // pixels above the button.
            y += 52;
            submitBounds = new Rectangle(contentX, y, contentWidth, 52);
            y += 62;
            // Register gets no link, and the Empty rectangle also turns off its hit test in
            // Update.
            switchBounds = mode == MenuState.Register ? Rectangle.Empty : new Rectangle(contentX, y, contentWidth, 30);
        }
//=========================================================================
// DRAW
//=========================================================================
        public void Draw (SpriteBatch batch, int width, int height)
        {
            if (!active) return;
            // Layout is run again with the size Draw was given, so the drawing matches the target
            // it renders to.
            LayOut(width, height);
            // An ease-out curve: animation 0.5 gives 1 - 0.25 = 0.75, so the panel moves fast at
            // first and slows as it arrives. It scales every alpha and the panel offset.
            float slide = 1f - (1f - animation) * (1f - animation);
            batch.Draw(pixel, new Rectangle(0, 0, width, height), Color.Black * (0.62f * slide));
            Rectangle panel = panelBounds;
            // Only the panel background starts up to 28 pixels lower and rises; fields, tabs and
            // buttons are drawn at their laid-out positions.
            panel.Y += (int)((1f - slide) * 28f);
            Rectangle shadow = panel;
            shadow.Offset(0, 6);
            shadow.Inflate(2, 2);
            batch.Draw(pixel, shadow, Color.Black * (0.5f * slide));
            Rectangle glow = panel;
            glow.Inflate(2, 2);
            // The glow alpha moves between 0.36 and 0.64 with a period of about 3.5 seconds, since
            // 2π / 1.8 ≈ 3.49.
            float flicker = 0.5f + 0.14f * (float)Math.Sin(pulse * 1.8f);
            batch.Draw(pixel, glow, ember * (flicker * slide));
            batch.Draw(pixel, panel, screenDark * (0.985f * slide));
            // A faint white band covers the top fifth of the panel, one pixel in from the edges.
            batch.Draw(pixel, new Rectangle(panel.X + 1, panel.Y + 1, panel.Width - 2, panel.Height / 5), Color.White * (0.035f * slide));
            DrawCorners(batch, panel, Color.Lerp(edge, gold, 0.7f) * slide);
            float textAlpha = slide;
            DrawCentered(batch, StringTable.GetString5066(), new Vector2(panel.Center.X, panel.Y + 34), gold * textAlpha, 1.05f);
            int ruleW = 150;
            batch.Draw(pixel, new Rectangle(panel.Center.X - ruleW / 2, panel.Y + 58, ruleW, 2), ember * (0.8f * textAlpha));
            Color xColor = hoverClose ? gold : paperDim;
            DrawCentered(batch, StringTable.GetString5067(), new Vector2(closeBounds.Center.X, closeBounds.Center.Y), xColor * textAlpha, 1f);
            InputField[] fields = CurrentFields();
            MouseState mouse = ScaledMouse.GetScaledState();
            if (tabLogin != Rectangle.Empty)
            {
                DrawTab(batch, tabLogin, StringTable.GetString5068(), mode == MenuState.Login, textAlpha, mouse);
                DrawTab(batch, tabRegister, StringTable.GetString5069(), mode == MenuState.Register, textAlpha, mouse);
            }
            // The reset description wraps within the panel width minus 76, the same 38-pixel
            // padding LayOut uses on each side.
            if (mode == MenuState.ResetPassword) DrawWrapped(batch, StringTable.GetString5070(), new Vector2(panel.X + 38, panelBounds.Y + 96), panel.Width - 76, paperDim * textAlpha, 0.85f);
            else if (mode == MenuState.Profile)
            {
                // Card rows start at panelBounds.Y + 96; when the avatar texture is present, every
                // following row moves down by 88 pixels.
                int cardY = panelBounds.Y + 96;
                Texture2D avatar = GameSession.GetInstance()?.GetParticleTexture();
                if (avatar != null)
                {
                    int size = 84;
                    Rectangle frame = new Rectangle(panel.Center.X - size / 2, cardY, size, size);
                    GameSession.DrawFrame(batch, avatar, PlayerProfile.Division, frame, textAlpha);
                    cardY += size + 4;
                }
                // Division 5 or higher shows one format with only Rp; lower divisions show
                // RankTitle followed by Rp.
                string ranks = PlayerProfile.Division >= 5 ? (StringTable.GetString5072() + PlayerProfile.Rp + StringTable.GetString564()) : (PlayerProfile.RankTitle + StringTable.GetString3412() + PlayerProfile.Rp + StringTable.GetString5071());
                DrawCentered(batch, ranks, new Vector2(panel.Center.X, cardY + 10), gold * textAlpha, 0.95f);
                DrawCentered(batch, StringTable.GetString5073() + PlayerProfile.Wins + StringTable.GetString5074() + PlayerProfile.Losses + StringTable.GetString5075(), new Vector2(panel.Center.X, cardY + 38), paper * (0.85f * textAlpha), 0.8f);
                long reward = ProgressionTable.NextThreshold(PlayerProfile.RoguelikePoints);
                // When NextThreshold returns a positive value, the next target is added in
                // parentheses-style text; otherwise only the current points show.
                string trophies = PlayerProfile.RoguelikePoints.ToString(StringTable.GetString340()) + StringTable.GetString4810() + (reward > 0L ? (StringTable.GetString5076() + reward.ToString(StringTable.GetString340()) + StringTable.GetString267()) : StringTable.GetString39());
                DrawCentered(batch, StringTable.GetString5077() + PlayerProfile.RoguelikeLabel + StringTable.GetString3412() + trophies, new Vector2(panel.Center.X, cardY + 62), paper * (0.85f * textAlpha), 0.8f);
                DrawCentered(batch, StringTable.GetString5078(), new Vector2(panel.Center.X, cardY + 96), paperDim * textAlpha, 0.8f);
                DrawCentered(batch, PlayerProfile.PrimaryLabel, new Vector2(panel.Center.X, cardY + 128), gold * textAlpha, 1.3f);
                DrawCentered(batch, PlayerProfile.SecondaryLabel, new Vector2(panel.Center.X, cardY + 158), paper * (0.8f * textAlpha), 0.85f);
                DrawCentered(batch, StringTable.GetString5079(), new Vector2(panel.Center.X, cardY + 184), paperDim * textAlpha, 0.78f);
            }
            // Each field is drawn in layers: label, optional toggle, border, box, text, cursor,
            // then error line, so later layers cover earlier ones.
            for (int i = 0; i < fields.Length; i++)
            {
                InputField field = fields[i];
                bool focused = i == focusIndex && mode != MenuState.Profile;
                batch.DrawString(font, field.Label, new Vector2(field.Bounds.X, field.Bounds.Y - 22 + 1), paperDim * textAlpha, 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
                // The toggle is drawn only for the masked field whose label row matches
                // showBounds.Y, which is the first masked field LayOut found.
                if (field.IsMasked && showBounds != Rectangle.Empty && showBounds.Y == field.Bounds.Y - 22 + 1)
                {
                    bool hover = showBounds.Contains(mouse.Position);
                    string label = showPassword ? StringTable.GetString5081() : StringTable.GetString5080();
                    Vector2 size = font.MeasureString(label) * 0.72f;
                    batch.DrawString(font, label, new Vector2(showBounds.Right - size.X, showBounds.Y), (hover ? gold : paperDim) * textAlpha, 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
                }
                Rectangle border = field.Bounds;
                border.Inflate(1, 1);
                // An error border takes priority over focus. A focused border pulses between ember
                // and gold with a lerp factor from 0.2 to 0.6; otherwise a fixed dark brown is
                // used.
                Color borderColor = field.ErrorText != StringTable.GetString39() ? alert : focused ? Color.Lerp(ember, gold, 0.4f + 0.4f * (float)Math.Sin(pulse * 3f) * 0.5f) : new Color(58, 42, 32);
                batch.Draw(pixel, border, borderColor * (0.9f * textAlpha));
                batch.Draw(pixel, field.Bounds, (focused ? panelDark : panelEdge) * textAlpha);
                // A masked field shows one asterisk per character unless the reveal toggle is on.
                string shown = field.IsMasked && !showPassword ? new string('*', field.Text.Length) : field.Text;
                float available = field.Bounds.Width - 24;
                while (shown.Length > 1 && font.MeasureString(shown).X > available) shown = shown.Substring(1);
                // The text is centred vertically using the measured height of a fixed sample
                // string, so the baseline does not move as the content changes.
                Vector2 textPos = new Vector2(field.Bounds.X + 12, field.Bounds.Y + (field.Bounds.Height - font.MeasureString(StringTable.GetString350()).Y) / 2f);
                batch.DrawString(font, shown, textPos, paper * textAlpha);
                // The cursor shows for the first 0.55 seconds of each second and sits 2 pixels
                // after the visible text.
                if (focused && pulse % 1f < 0.55f)
                {
                    float cursorX = textPos.X + font.MeasureString(shown).X + 2f;
                    batch.Draw(pixel, new Rectangle((int)cursorX, field.Bounds.Y + 10, 2, field.Bounds.Height - 20), gold * textAlpha);
                }
                if (field.ErrorText != StringTable.GetString39()) batch.DrawString(font, field.ErrorText, new Vector2(field.Bounds.X, field.Bounds.Bottom + 3), alert * textAlpha, 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
            }
            // The notice wraps above the submit button, in the alert colour for real errors and
            // the ok colour for messages.
            if (notice.Length > 0) DrawWrapped(batch, notice, new Vector2(panel.X + 38, submitBounds.Y - 48), panel.Width - 76, (realError ? alert : ok) * textAlpha, 0.8f);
            string button;
            switch (mode)
            {
                case MenuState.Login:
                    button = StringTable.GetString5068();
                    break;
                case MenuState.Register:
                    button = StringTable.GetString5082();
                    break;
                case MenuState.ResetPassword:
                    button = StringTable.GetString5083();
                    break;
                default:
                    button = StringTable.GetString39();
                    break;
            }
            string busyText = button;
            if (busy)
            {
                // The dot count is floor(pulse × 3) modulo 4, cycling through 0 to 3 dots and
                // changing every third of a second.
                int dots = (int)(pulse * 3f) % 4;
                busyText = busyDots + new string('.', dots);
            }
            // On the profile view the submit button always shows this label, whatever busy is.
            if (mode == MenuState.Profile) busyText = StringTable.GetString5084();
            // The hover highlight is switched off while busy, so the button looks inactive during
            // a request.
            DrawButton(batch, submitBounds, busyText, hoverSubmit && !busy, textAlpha, busy);
            if (switchBounds != Rectangle.Empty)
            {
                switch (mode)
                {
                    case MenuState.Login:
                        button = StringTable.GetString5085();
                        break;
                    case MenuState.ResetPassword:
                        button = StringTable.GetString5086();
                        break;
                    case MenuState.Profile:
                        button = StringTable.GetString5087();
                        break;
                    default:
                        button = StringTable.GetString39();
                        break;
                }
                string link = button;
                // An empty label skips drawing both the link and its underline.
                if (link.Length > 0)
                {
                    Color linkColor = (hoverSwitch ? gold : mode == MenuState.Profile ? alert : paperDim) * textAlpha;
                    DrawCentered(batch, link, new Vector2(switchBounds.Center.X, switchBounds.Center.Y), linkColor, 0.85f);
                    if (hoverSwitch)
                    {
                        Vector2 lw = font.MeasureString(link) * 0.85f;
                        // On hover a one-pixel underline, as wide as the scaled text, is drawn at
                        // the bottom edge of the text.
                        batch.Draw(pixel, new Rectangle((int)(switchBounds.Center.X - lw.X / 2f), (int)(switchBounds.Center.Y + lw.Y / 2f), (int)lw.X, 1), linkColor);
                    }
                }
            }
        }
        /// <summary>
        /// The active tab gets the darker fill, a gold label and an ember underline. An inactive
        /// tab lightens its label on hover and has a dim underline.
        /// </summary>
        private void DrawTab (SpriteBatch batch, Rectangle bounds, string text, bool focused, float slide, MouseState mouse)
        {
            bool hover = bounds.Contains(mouse.Position);
            Color fill = focused ? panelDark : screenDark;
            batch.Draw(pixel, bounds, fill * slide);
            Color labelColor = focused ? gold : hover ? paper : paperDim;
            DrawCentered(batch, text, new Vector2(bounds.Center.X, bounds.Center.Y), labelColor * slide, 0.9f);
            batch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - 2, bounds.Width, 2), (focused ? ember : edge * 0.5f) * slide);
        }
        /// <summary>
        /// Has three looks, in priority order: busy (muted, no highlight), selected (gold glow,
        /// brighter fill, white label) and normal (ember glow, gold label).
        /// </summary>
        private void DrawButton (SpriteBatch batch, Rectangle bounds, string text, bool selected, float slide, bool busyState)
        {
            Rectangle glow = bounds;
            glow.Inflate(2, 2);
            Color glowColor = busyState ? edge : selected ? gold : ember;
            batch.Draw(pixel, glow, glowColor * (0.85f * slide));
            // The normal fill is a quarter of the way between two browns; a selected button uses
            // the brighter one fully.
            Color fill = busyState ? new Color(30, 22, 24) : Color.Lerp(new Color(42, 24, 18), new Color(74, 38, 22), selected ? 1f : 0.25f);
            batch.Draw(pixel, bounds, fill * slide);
            batch.Draw(pixel, new Rectangle(bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height / 3), Color.White * (0.06f * slide));
            DrawCorners(batch, bounds, (selected ? gold : edge) * slide);
            Color labelColor = busyState ? paperDim : selected ? Color.White : gold;
            DrawCentered(batch, text, new Vector2(bounds.Center.X, bounds.Center.Y), labelColor * slide, 1f);
        }
        /// <summary>
        /// Draws L-shaped brackets at the four corners, each made of a 9-by-2 and a 2-by-9 strip.
        /// </summary>
        private void DrawCorners (SpriteBatch batch, Rectangle bounds, Color color)
        {
            batch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, 9, 2), color);
            batch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, 2, 9), color);
            batch.Draw(pixel, new Rectangle(bounds.Right - 9, bounds.Y, 9, 2), color);
            batch.Draw(pixel, new Rectangle(bounds.Right - 2, bounds.Y, 2, 9), color);
            batch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - 2, 9, 2), color);
            batch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - 9, 2, 9), color);
            batch.Draw(pixel, new Rectangle(bounds.Right - 9, bounds.Bottom - 2, 9, 2), color);
            batch.Draw(pixel, new Rectangle(bounds.Right - 2, bounds.Bottom - 9, 2, 9), color);
        }
        /// <summary>
        /// The text is centred on the given point at the given scale, with a 60% black copy drawn
        /// one pixel down and right as a shadow.
        /// </summary>
        private void DrawCentered (SpriteBatch batch, string text, Vector2 center, Color color, float scale)
        {
            Vector2 size = font.MeasureString(text) * scale;
            Vector2 top = new Vector2(center.X - size.X / 2f, center.Y - size.Y / 2f);
            batch.DrawString(font, text, top + new Vector2(1f, 1f), Color.Black * 0.6f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            batch.DrawString(font, text, top, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }
        /// <summary>
        /// Greedy word wrap: words are added until the scaled line would be too wide, then the line
        /// is drawn and the word starts a new one. A single word wider than the limit still gets
        /// its own line and is not split. Text is split on single spaces only.
        /// </summary>
        private void DrawWrapped (SpriteBatch batch, string text, Vector2 left, float width, Color color, float scale)
        {
            string[] words = text.Split(' ');
            StringBuilder line = new StringBuilder();
            float y = left.Y;
            // Line height is the scaled height of a fixed sample string plus 2 pixels of spacing.
            float lineHeight = font.MeasureString(StringTable.GetString350()).Y * scale + 2f;
            foreach (string word in words)
            {
                // A trial line joins the words with GetString334 between them; the first word of a
                // line goes in alone.
                string trial = line.Length == 0 ? word : line + StringTable.GetString334() + word;
                if (font.MeasureString(trial).X * scale > width && line.Length > 0)
                {
                    batch.DrawString(font, line.ToString(), new Vector2(left.X, y), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                    line.Clear();
                    line.Append(word);
                    y += lineHeight;
                }
                else { line.Clear(); line.Append(trial); }
            }
            if (line.Length > 0) batch.DrawString(font, line.ToString(), new Vector2(left.X, y), color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }
    }
}
