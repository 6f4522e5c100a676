/*
 * Turns clicks on the board into unit selection, piece moves and merges, and draws the message
 * panel and the selection overlays. HandleClick tries candidates in a fixed order: the cursor
 * pick, then eligible units in Cells, then enemy creatures through TrySelectTileAt. If none is
 * hit, it clears the selection. Selection state is spread across SetTarget, SetSpell,
 * Board.PendingPiece, Highlight and enemySpawner, so each branch resets the parts it does not set.
 * Both merge paths fold the absorbed piece's stats into the target and then remove it from Cells.
 * DrawTooltip trims Messages to eight and draws each line from a TooltipContent of the shape
 * BuildLine fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Boss;
using Buffers;
using Game;
using Game.Ui;
using Gameplay.Ui;

namespace Gameplay {
	public partial class MainGame : Microsoft.Xna.Framework.Game {
		/// <summary>
		/// Native call used by CenterWindow; the struct is passed by ref so the call writes the
		/// rectangle into the caller's variable.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
		private static extern bool SystemParametersInfo(int action, int param, ref WorkAreaRect workArea, int winIni);

		/// <summary>
		/// Builds the cached layout for one message line: title keeps the raw text, subtitle the
		/// stripped text, and width is the measured width of the stripped text.
		/// </summary>
		private TooltipContent BuildLine(string text) {
			string clean = StripNonPrintable(text);
			TooltipContent content = new TooltipContent { title = text, subtitle = clean, width = Font.MeasureString(clean).X };
			int separator = clean.IndexOf(Localization.LocalizedText.Fz());
			// Requiring separator > 0 means a missing separator (-1) or one at index 0 leaves
			// isWrapped false, and the line is drawn as plain text.
			if (separator > 0) {
				content.isWrapped = true;
				// body runs up to and including the first character of the separator match.
				content.body = clean.Substring(0, separator + 1);
				// The start index is clamped to the length so a separator near the end gives an
				// empty rest instead of throwing; e.g. length 10 with separator at 9 asks for 11
				// and gets 10.
				string rest = clean.Substring(Math.Min(separator + 2, clean.Length));
				Color tagColor = accentColor;
				// The tag colour comes from namedColors, looked up by the body with brackets and
				// spaces trimmed and upper-cased, and falls back to accentColor.
				if (namedColors.TryGetValue(content.body.Trim('[', ']', ' ').ToUpper(), out var namedColor)) tagColor = namedColor;
				content.textColor = tagColor; content.offset = Font.MeasureString(content.body);
				// Splitting on single spaces keeps empty entries for repeated spaces, and each
				// entry still gets a colour and an offset.
				string[] words = rest.Split(' ');
				content.lines = words;
				content.lineColors = new Color[words.Length]; content.lineOffsets = new Vector2[words.Length];
				for (int i = 0; i < words.Length; i++) {
					content.lineColors[i] = namedColors.TryGetValue(words[i].ToUpper(), out var wordColor) ? wordColor : dimColor;
					// The advance is measured with the DK() text appended, and DrawTooltip steps
					// the pen by exactly this amount, so word spacing comes from that suffix.
					content.lineOffsets[i] = Font.MeasureString(words[i] + Localization.LocalizedText.DK());
				}
			}

			return content;
		}

		private void DrawTooltip() {
			if (!chatVisible) return;
			// The scale follows viewport height against 1080 and is clamped before the 0.85
			// factor. For example, 720 px gives about 0.567, and 2160 px clamps to 1.2, giving
			// 1.02.
			float scale = MathHelper.Clamp(GraphicsDevice.Viewport.Height / 1080f, 0.5f, 1.2f) * 0.85f;
			// lineCount is taken before trimming, but both cap at eight. The loop below drops the
			// oldest messages, so Messages holds at most eight afterwards.
			int lineCount = Math.Min(Messages.Count, 8);
			while (Messages.Count > 8) Messages.RemoveAt(0);
			float lineHeight = (Font.LineSpacing + 8) * scale;
			float panelWidth = 420f * scale;
			float linesHeight = lineCount * lineHeight;
			float inputHeight = lineHeight + 10f * scale;
			// The height is the message rows plus one input row with 10*scale extra, plus 20*scale
			// of padding.
			float panelHeight = linesHeight + inputHeight + 20f * scale;
			float x, y;
			// There are three placements. Playable mode uses the bottom-left with an unscaled
			// width of at most 560 or 34% of the screen. A visible entity panel places it inside
			// that panel. Otherwise it sits at the bottom-left at x 15.
			if (IsPlayable()) {
				panelWidth = Math.Min(560f, ScreenWidth * 0.34f);
				x = 24f; y = ScreenHeight - panelHeight - 64f;
			} else if (entityPainter != null && entityPainter.PanelWidth() > 0) {
				panelWidth = entityPainter.PanelWidth() - 16; x = entityPainter.PanelLeft() + 8; y = IsWorldReady() ? entityPainter.PanelTop() + 8 : entityPainter.PanelBounds().Bottom + 16;
			} else {
				panelWidth = 420f * scale; x = 15f; y = ScreenHeight - panelHeight - 20f;
			}

			// Keeps a 12 px margin at both edges; the top clamp runs last, so it wins when the
			// panel is taller than the screen.
			if (y + panelHeight > ScreenHeight - 12) y = ScreenHeight - panelHeight - 12f;
			if (y < 12f) y = 12f;
			Vector2 origin = new Vector2(x, y);
			// The frame extends 8 px beyond the text origin on every side; anchorBounds keeps this
			// rectangle for use outside this method.
			Rectangle panel = new Rectangle((int)origin.X - 8, (int)origin.Y - 8, (int)panelWidth + 16, (int)panelHeight + 16);
			anchorBounds = panel;
			Color glowColor = new Color(64, 132, 222), highlightColor = new Color(120, 205, 255), borderColor = new Color(30, 60, 120), backgroundColor = new Color(11, 16, 30);
			// The frame is drawn only when there is something to show or playable mode is on, and
			// never below 150 px of width.
			if ((lineCount > 0 || chatInput.Length > 0 || inputLocked || IsPlayable()) && panelWidth >= 150f) {
				// Layers are drawn back to front: a glow 4 px out, a border 2 px out, the
				// background, a faint top highlight, then 8 px corner brackets 2 px thick.
				Rectangle outer = panel; outer.Inflate(4, 4); spriteBatch.Draw(pixelTexture2.Pixel(), outer, glowColor * 0.15f);
				Rectangle inner = panel; inner.Inflate(2, 2); spriteBatch.Draw(pixelTexture2.Pixel(), inner, borderColor * 0.6f);
				spriteBatch.Draw(pixelTexture2.Pixel(), panel, backgroundColor * 0.92f);
				Rectangle topLine = new Rectangle(panel.X + 2, panel.Y + 2, panel.Width - 4, 2); spriteBatch.Draw(pixelTexture2.Pixel(), topLine, Color.White * 0.05f);
				int corner = 8; Color cornerColor = highlightColor * 0.4f;
				spriteBatch.Draw(pixelTexture2.Pixel(), new Rectangle(panel.X, panel.Y, corner, 2), cornerColor); spriteBatch.Draw(pixelTexture2.Pixel(), new Rectangle(panel.X, panel.Y, 2, corner), cornerColor);
				spriteBatch.Draw(pixelTexture2.Pixel(), new Rectangle(panel.Right - corner, panel.Y, corner, 2), cornerColor); spriteBatch.Draw(pixelTexture2.Pixel(), new Rectangle(panel.Right - 2, panel.Y, 2, corner), cornerColor);
				spriteBatch.Draw(pixelTexture2.Pixel(), new Rectangle(panel.X, panel.Bottom - 2, corner, 2), cornerColor); spriteBatch.Draw(pixelTexture2.Pixel(), new Rectangle(panel.X, panel.Bottom - corner, 2, corner), cornerColor);
				spriteBatch.Draw(pixelTexture2.Pixel(), new Rectangle(panel.Right - corner, panel.Bottom - 2, corner, 2), cornerColor); spriteBatch.Draw(pixelTexture2.Pixel(), new Rectangle(panel.Right - 2, panel.Bottom - corner, 2, corner), cornerColor);
			}

			// Below 150 px no text is drawn at all, matching the skipped frame.
			if (panelWidth < 150f) return;
			for (int i = 0; i < Messages.Count; i++) {
				// Over-wide lines shrink to fit. For example, width 500 at scale 0.85 with
				// panelWidth 357 gives maxWidth 348.5; 425 exceeds that, so textScale becomes
				// 0.697.
				float lineY = origin.Y + i * lineHeight; TooltipContent line = GetCachedLabel(i); string text = line.subtitle; float textScale = scale, textWidth = line.width, maxWidth = panelWidth - 10f * scale;
				if (textWidth * scale > maxWidth) textScale = maxWidth / textWidth;
				if (line.isWrapped) {
					string tag = line.body; Color tagColor = line.textColor; Vector2 tagPosition = new Vector2(origin.X, lineY);
					// Every string is drawn twice, a black shadow offset by one pixel and then the
					// coloured text.
					spriteBatch.DrawString(Font, tag, tagPosition + new Vector2(1f, 1f), Color.Black * 0.5f, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
					spriteBatch.DrawString(Font, tag, tagPosition, tagColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0);
					// The words start after the scaled tag width plus a gap of 8*textScale.
					Vector2 tagSize = line.offset * textScale; Vector2 wordsStart = new Vector2(tagPosition.X + tagSize.X + 8f * textScale, tagPosition.Y);
					string[] words = line.lines; Vector2 wordPosition = wordsStart;
					for (int w = 0; w < words.Length; w++) {
						string word = words[w]; Color wordColor = line.lineColors[w];
						spriteBatch.DrawString(Font, word, wordPosition + new Vector2(1f, 1f), Color.Black * 0.4f, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0);
						spriteBatch.DrawString(Font, word, wordPosition, wordColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0);
						Vector2 wordSize = line.lineOffsets[w] * textScale; wordPosition.X += wordSize.X;
					}
				} else {
					Vector2 position = new Vector2(origin.X, lineY);
					spriteBatch.DrawString(Font, text, position + new Vector2(1f, 1f), Color.Black * 0.4f, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
					spriteBatch.DrawString(Font, text, position, Color.White * 0.9f, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
				}
			}
			// The separator sits 8*scale below the message rows, and the input text starts 6*scale
			// below the separator.
			float separatorY = origin.Y + linesHeight + 8f * scale; Rectangle separator = new Rectangle((int)origin.X, (int)separatorY, (int)panelWidth, 1); spriteBatch.Draw(pixelTexture2.Pixel(), separator, highlightColor * 0.3f);
			float seconds = (float)Elapsed().TotalSeconds; Vector2 inputPosition = new Vector2(origin.X, separatorY + 6f * scale);
			if (inputLocked) {
				Rectangle inputBox = new Rectangle((int)origin.X - 4, (int)separatorY + 3, (int)panelWidth + 8, (int)(Font.LineSpacing * scale) + 8);
				spriteBatch.Draw(pixelTexture2.Pixel(), inputBox, glowColor * 0.3f); spriteBatch.Draw(pixelTexture2.Pixel(), new Rectangle(inputBox.X, inputBox.Bottom - 1, inputBox.Width, 1), highlightColor * 0.8f);
				// The caret text flips every third of a second. For example, at 0.5 s, (int)1.5 is
				// 1, which is odd, so t() is used.
				string caret = (int)(seconds * 3f) % 2 == 0 ? Localization.LocalizedText.FZ() : Localization.LocalizedText.t(); string inputText = Localization.LocalizedText.fA() + chatInput + caret;
				spriteBatch.DrawString(Font, inputText, inputPosition + new Vector2(1f, 1f), Color.Black * 0.5f, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
				spriteBatch.DrawString(Font, inputText, inputPosition, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
			} else {
				// When input is not locked, only the fa() hint is shown, dimmed and at 0.9 of the
				// scale.
				spriteBatch.DrawString(Font, Localization.LocalizedText.fa(), inputPosition, highlightColor * 0.35f, 0f, Vector2.Zero, scale * 0.9f, SpriteEffects.None, 0);
			}
		}

		/// <summary>
		/// Sizes the back buffer to the whole rectangle the native call returns and moves the
		/// window to its top-left corner.
		/// </summary>
		private void CenterWindow() {
			WorkAreaRect workArea = new WorkAreaRect();
			SystemParametersInfo(48, 0, ref workArea, 0);
			int width = workArea.Right - workArea.Left;
			int height = workArea.Bottom - workArea.Top;
			ApplyBackBufferSize(width, height);
			Window.Position = new Point(workArea.Left, workArea.Top);
		}

		/// <summary>
		/// Draws every menu button, always passing false.
		/// </summary>
		protected void DrawEffects() { foreach (MenuButton button in menuButtons) button.Draw(spriteBatch, false); }

		public void HandleClick(Vector2 position) {
			// Outside move mode, a cursor pick takes priority over every board cell and ends the
			// click.
			if (!Board.IsMoveMode()) {
				CursorHit hit = cursor.PickAt(position);
				if (hit != null) {
					SetTarget(hit.Unit);
					SetSpell(null);
					enemySpawner?.Hide();
					Board.ClearSelection();
					Highlight?.Open(hit.Unit);
					return;
				}
			}
			foreach (var unit in Cells.Values) {
				var identity = new ObjectIdentityFilter { identityTarget = unit };
				// A unit is clickable if the player owns it. A special owner's unit also qualifies
				// when units can be placed, endless mode is off, and that owner's slot is the
				// current one.
				if (identity.identityTarget.OwnerId == Player.GetId() || (CanPlaceUnits() && !IsEndlessMode() && IsSpecialOwner(identity.identityTarget.OwnerId) && GetOwnerSlot(identity.identityTarget.OwnerId) == CurrentOwnerSlot())) {
					// The hit box is one tile square anchored at the unit's Position.
					var bounds = new Rectangle((int)identity.identityTarget.Position.X, (int)identity.identityTarget.Position.Y, tileMap.TileSize(), tileMap.TileSize());
					if (bounds.Contains(position)) {
						// While IsGameOver is set, TryTargetPiece returns true for any non-null
						// unit once PlayerTarget exists, so the click is consumed by merge
						// targeting.
						if (IsGameOver && TryTargetPiece(identity.identityTarget)) return;
						if (Board.IsMoveMode()) {
							var group = new GroupObjectFilter { groupFilter = identity, sourceObject = Board.PendingPiece };
							if (group.sourceObject != null) {
								// If any cell satisfies IsSameGroupOther, the move is refused with
								// a logged message. Messages and LogTimes are appended in pairs,
								// each with time 0.
								if (Cells.Values.Any(group.IsSameGroupOther)) { Instance().Messages.Add(Localization.LocalizedText.fB()); Instance().LogTimes.Add(0f); return; }
								Board.TransferPiece(group.sourceObject, group.groupFilter.identityTarget, Board.MoveMode);
								if (ActiveBattle != null) {
									// The from and to keys are looked up after TransferPiece, so
									// they reflect the board after the move.
									var pair = Cells.FirstOrDefault(group.IsSourceValue);
									var from = pair.Key;
									pair = Cells.FirstOrDefault(group.groupFilter.IsSameIdentity);
									var to = pair.Key;
									ActiveBattle.SendMove(from, to, Board.MoveMode);
								}
								Instance().Messages.Add(Localization.LocalizedText.fb() + group.groupFilter.identityTarget.TypeName + Localization.LocalizedText.fC() + Board.MoveMode);
								Instance().LogTimes.Add(0f);
								Board.ClearSelection();
								SetTarget(null);
								Highlight?.Close();
								Board.PendingPiece = null;
								return;
							}
						}
						// A plain selection replaces any spell or enemy selection. PendingPiece is
						// set only when the type name equals fc(), which arms move mode for the
						// next click.
						SetTarget(identity.identityTarget);
						SetSpell(null);
						enemySpawner?.Hide();
						Board.ClearSelection();
						Board.PendingPiece = identity.identityTarget.TypeName == Localization.LocalizedText.fc() ? identity.identityTarget : null;
						Highlight?.Open(identity.identityTarget);
						SoundPlayer.Play(GetSelectSound(identity.identityTarget), 2f);
						var now = Elapsed().TotalSeconds;
						// A second click on the same object within 0.4 s selects all active,
						// player-owned, group-selectable units. For example, clicks at 10.0 and
						// 10.3 differ by 0.3 and trigger it. Because the time is updated on every
						// click, a third quick click triggers it again.
						if (identity.identityTarget.CanGroupSelect() && (object)lastClickedPiece == (object)identity.identityTarget && now - lastClickTime <= 0.4) {
							var selection = new List<GameContext>();
							foreach (var candidate in Cells.Values)
								if (candidate.IsActive() && candidate.OwnerId == Player.GetId() && candidate.CanGroupSelect())
									selection.Add(candidate);
							SetActiveSlots(selection);
						}
						lastClickedPiece = identity.identityTarget;
						lastClickTime = now;
						return;
					}
				}
			}
			// On an enemy hit, the unit target and highlight are cleared but the creature stays
			// set as the spell.
			if (TrySelectTileAt(position)) { SetTarget(null); Highlight?.Close(); Board.ClearSelection(); return; }
			SetTarget(null);
			Highlight?.Close();
			SetSpell(null);
			enemySpawner?.Hide();
			Board.ClearSelection();
		}

		/// <summary>
		/// Picks the live creature whose bounds contain the point and whose Position is nearest to
		/// it; the strict comparison keeps the first one found on ties.
		/// </summary>
		private bool TrySelectTileAt(Vector2 position) {
			if (Enemies == null) return false;
			if (IsWorldReady()) return false;
			Creature closest = null;
			float closestDistance = float.MaxValue;
			Point point = position.ToPoint();
			foreach (var creature in Enemies.ActiveCreatures().Values) {
				if (creature != null && creature.HasHealth() && creature.GetBounds().Contains(point)) {
					float distance = Vector2.Distance(creature.Position, position);
					if (distance < closestDistance) { closestDistance = distance; closest = creature; }
				}
			}

			if (closest == null) return false;
			SetSpell(closest); enemySpawner?.Show(closest);
			return true;
		}

		/// <summary>
		/// Swaps the selected creature only when current is the selected one by reference, so the
		/// spawner panel keeps showing the same slot.
		/// </summary>
		internal void ReplaceIfCurrent(Creature current, Creature replacement) {
			if (current == null || replacement == null) return;
			if ((object)Spell() == (object)current) {
				SetSpell(replacement);
				enemySpawner?.Show(replacement);
			}
		}

		/// <summary>
		/// The piece at `from` absorbs the piece at `to`. Nothing happens if either cell is empty
		/// or either type is one of the six excluded names.
		/// </summary>
		public void MergePieces(Point from, Point to) {
			var occupant = new TileOccupantFilter();
			if (!Cells.TryGetValue(from, out var target) || !Cells.TryGetValue(to, out var source)) return;
			if (target.TypeName == Localization.LocalizedText.eV() || target.TypeName == Localization.LocalizedText.ee() || target.TypeName == Localization.LocalizedText.fD() ||
				source.TypeName == Localization.LocalizedText.eV() || source.TypeName == Localization.LocalizedText.ee() || source.TypeName == Localization.LocalizedText.fD() ||
				target.TypeName == Localization.LocalizedText.fd() || target.TypeName == Localization.LocalizedText.fE() ||
				source.TypeName == Localization.LocalizedText.fd() || source.TypeName == Localization.LocalizedText.fE() ||
				target.TypeName == Localization.LocalizedText.fe() || source.TypeName == Localization.LocalizedText.fe()) return;
			occupant.occupantObject = source;
			// Level takes the higher of the two, and the target's experience always resets.
			if (target.Level < occupant.occupantObject.Level) target.Level = occupant.occupantObject.Level;
			target.Experience = 0;
			// On a first merge the source items are copied over. An already merged target instead
			// gains half of each item's bonuses, and cooldown is floored at 0.2. The damage bonus
			// is cast to long before halving, so 7 adds 3.
			if (!target.IsMerged) target.Items.AddRange(occupant.occupantObject.Items);
			else {
				foreach (var item in occupant.occupantObject.Items) {
					target.SetDamage(target.GetDamage() + (long)item.GetDamageBonus() / 2);
					target.SetAttackSpeed(target.GetAttackSpeed() + item.GetSpeedBonus() / 2f);
					target.SetRange(target.GetRange() + item.GetRangeBonus() / 2);
					target.SetArmor(target.GetArmor() + item.GetArmorBonus() / 2);
					target.Cooldown = Math.Max(0.2f, target.Cooldown - item.GetCooldownReduction());
				}
			}

			// Stars take the maximum, and MergeCount adds the source's count plus one. The
			// target's old primary element becomes its secondary and the source's primary takes
			// its place.
			if (target.Stars < occupant.occupantObject.Stars) target.Stars = occupant.occupantObject.Stars;
			target.IsMerged = true; target.MergeCount += occupant.occupantObject.MergeCount + 1; target.SetKills(occupant.occupantObject.GetKills() + target.GetKills()); target.MergedFrom = occupant.occupantObject.TypeName;
			var primary = target.GetPrimaryElement();
			target.SetPrimaryElement(occupant.occupantObject.GetPrimaryElement());
			target.SetSecondaryElement(primary);
			// Base stats are the sums of both pieces, then RecalculateStats derives the rest; the
			// projectile kind follows the source type.
			target.SetDamage((long)((target.GetDamage() + occupant.occupantObject.GetDamage()) * 1.0));
			target.SetArmor((long)((target.GetArmor() + occupant.occupantObject.GetArmor()) * 1.0));
			target.SetAttackSpeed((target.GetAttackSpeed() + occupant.occupantObject.GetAttackSpeed()) * 1.0f);
			target.SetRange((long)((int)((target.GetRange() + occupant.occupantObject.GetRange()) * 1.0)));
			target.ProjectileKind = Projectile.KindFor(occupant.occupantObject.TypeName);
			target.RecalculateStats();
			// FirstOrDefault yields a pair with a null value when no cell holds the source,
			// so a null value is read as "not found" and nothing is removed.
			var match = Cells.FirstOrDefault(occupant.IsSameOccupant);
			if (match.Value != null) Cells.Remove(match.Key);
			// Spawns 20 spiral particles offset (64, 64) from the target's Position.
			Particles().SpawnSpiralParticles(target.Position + new Vector2(64, 64), 20, Color.LightGoldenrodYellow, 1f);
		}

		/// <summary>
		/// Returns false only when merge targeting is not active or an argument is missing; every
		/// other path returns true after logging a message or handing the unit to Highlight.
		/// </summary>
		public bool TryTargetPiece(GameContext unit) {
			if (!IsGameOver || PlayerTarget == null || unit == null) return false;
			if ((object)unit == (object)PlayerTarget) { Messages.Add(Localization.LocalizedText.fF()); LogTimes.Add(0f); return true; }
			if (unit.TypeName == Localization.LocalizedText.eV() || unit.TypeName == Localization.LocalizedText.ee() || PlayerTarget.TypeName == Localization.LocalizedText.eV() || PlayerTarget.TypeName == Localization.LocalizedText.ee() ||
				unit.TypeName == Localization.LocalizedText.fD() || PlayerTarget.TypeName == Localization.LocalizedText.fD() ||
				unit.TypeName == Localization.LocalizedText.fd() || PlayerTarget.TypeName == Localization.LocalizedText.fd() ||
				unit.TypeName == Localization.LocalizedText.fE() || PlayerTarget.TypeName == Localization.LocalizedText.fE() ||
				unit.TypeName == Localization.LocalizedText.fe() || PlayerTarget.TypeName == Localization.LocalizedText.fe()) { Messages.Add(Localization.LocalizedText.ff()); LogTimes.Add(0f); return true; }
			Highlight?.ChooseMergePartner(unit);
			return true;
		}

		/// <summary>
		/// Folds source into target the same way as MergePieces, but works from references. It
		/// ignores nulls and self-merges and does no type check, which TryTargetPiece does earlier.
		/// </summary>
		public void MergeInto(GameContext target, GameContext source) {
			var filter = new TileCursorFilter { cursorObject = source };
			if (target == null || filter.cursorObject == null || (object)target == (object)filter.cursorObject) return;
			if (target.Level < filter.cursorObject.Level) target.Level = filter.cursorObject.Level;
			target.Experience = 0;
			if (!target.IsMerged) target.Items.AddRange(filter.cursorObject.Items);
			else {
				foreach (var item in filter.cursorObject.Items) {
					target.SetDamage(target.GetDamage() + (long)item.GetDamageBonus() / 2);
					target.SetAttackSpeed(target.GetAttackSpeed() + item.GetSpeedBonus() / 2f);
					target.SetRange(target.GetRange() + item.GetRangeBonus() / 2);
					target.SetArmor(target.GetArmor() + item.GetArmorBonus() / 2);
					target.Cooldown = Math.Max(0.2f, target.Cooldown - item.GetCooldownReduction());
				}
				// This extra message is logged only when the target was already merged.
				Messages.Add(Localization.LocalizedText.fG());
			}

			if (target.Stars < filter.cursorObject.Stars) target.Stars = filter.cursorObject.Stars;
			target.IsMerged = true; target.MergeCount += filter.cursorObject.MergeCount + 1; target.SetKills(filter.cursorObject.GetKills() + target.GetKills()); target.MergedFrom = filter.cursorObject.TypeName;
			var primary = target.GetPrimaryElement();
			target.SetPrimaryElement(filter.cursorObject.GetPrimaryElement());
			target.SetSecondaryElement(primary);
			target.SetDamage(target.GetDamage() + filter.cursorObject.GetDamage());
			target.SetArmor(target.GetArmor() + filter.cursorObject.GetArmor());
			target.SetAttackSpeed(target.GetAttackSpeed() + filter.cursorObject.GetAttackSpeed());
			target.SetRange(target.GetRange() + filter.cursorObject.GetRange());
			target.ProjectileKind = Projectile.KindFor(filter.cursorObject.TypeName);
			target.RecalculateStats();
			// The summary names the source type and level and the target type; unlike the move
			// path, no LogTimes entry is added.
			Messages.Add($"{Localization.LocalizedText.fg()}{filter.cursorObject.TypeName}{Localization.LocalizedText.fH()}{filter.cursorObject.Level}{Localization.LocalizedText.fh()}{target.TypeName}{Localization.LocalizedText.BL()}");
			Particles().SpawnSpiralParticles(target.Position + new Vector2(64, 64), 20, Color.LightGoldenrodYellow, 1f);
			var match = Cells.FirstOrDefault(filter.IsSameCursor);
			if (match.Value != null) Cells.Remove(match.Key);
			// Network ids are sent after the source leaves Cells; afterwards the merge targeting
			// state and selection are all reset.
			if (ActiveBattle != null) ActiveBattle.SendMerge(target.NetworkId(), filter.cursorObject.NetworkId());
			IsGameOver = false; PlayerTarget = null; SetTarget(null); Highlight?.Close();
		}

		/// <summary>
		/// Returns true only when a player-owned target is selected, the pointer is not over the
		/// expanded board, and Highlight consumes the mouse event with the current shift state.
		/// </summary>
		public bool IsPointerHandled(MouseState mouse) {
			var keyboard = Keyboard.GetState();
			bool shiftHeld = keyboard.IsKeyDown(Keys.LeftShift) || keyboard.IsKeyDown(Keys.RightShift);
			if (Target() != null && Target().OwnerId != Player.GetId()) return false;
			if (ActiveBattle != null && Target() != null && Player.GetId() != Target().OwnerId) return false;
			// The board hit test reads MouseInput's position rather than the passed mouse state.
			if (Board.IsOpen() && Board.Phase() == BoardPhase.Expanded) if (Board.ContainsPoint(MouseInput.GetState().Position)) return false;
			if (Target() == null) return false;
			if (Highlight != null && Highlight.HandleMouse(mouse, shiftHeld)) return true;
			return false;
		}

		/// <summary>
		/// Converts from screen to virtual coordinates if the camera is scaled, then applies the
		/// inverse camera transform and divides by the UI scale. Without a Camera instance it
		/// returns the virtual point.
		/// </summary>
		public Vector2 ToWorldPosition(Vector2 screenPosition) { var virtualPosition = global::Game.Camera.IsScaled ? global::Game.Camera.ToVirtual(screenPosition.X, screenPosition.Y) : screenPosition; if (Camera == null) return virtualPosition; return Vector2.Transform(virtualPosition, Camera.InverseTransform()) / GetUiScale(); }

		/// <summary>
		/// The default slot grid has 3 columns of 56 px with 10 px spacing. For example, index 4 is
		/// column 1, row 1, so the slot is 66 px right of left and 66 px below gridTop.
		/// </summary>
		public Rectangle GetSlotRect(int index) {
			int size = 56, spacing = 10, columns = 3, padding = 15;
			// A selected unit of type fe() switches to 10 columns, Highlight's slot size and 4 px
			// spacing.
			if (Highlight?.SelectedUnit()?.TypeName == Localization.LocalizedText.fe()) {
				size = Highlight.SlotSize();
				spacing = 4;
				columns = 10;
			}

			Rectangle panel = Highlight != null ? Highlight.Bounds() : new Rectangle(360, 70, 218, 200);
			float labelScale = 1.0f;
			// line1Size is read right after, so MeasureLabels must run first to refresh it.
			MeasureLabels();
			Vector2 labelSize = line1Size * labelScale;
			// The grid starts 12 px below a line placed 10 px plus the label height plus 6 px
			// under the panel top.
			int top = (int)(panel.Y + 10 + labelSize.Y + 6);
			int left = panel.X + padding, gridTop = top + 12, column = index % columns, row = index / columns;
			return new Rectangle(left + column * (size + spacing), gridTop + row * (size + spacing), size, size);
		}

		/// <summary>
		/// The spawner is drawn after the highlight, so it appears on top.
		/// </summary>
		public void DrawOverlays() { Highlight?.Draw(spriteBatch); enemySpawner?.Draw(spriteBatch); }
	}
}
