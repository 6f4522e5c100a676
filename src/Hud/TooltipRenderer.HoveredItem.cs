/*
 * Draws the animated element effects inside a tooltip rectangle (earth cracks and motes, blood
 * drips, holy rays, falling leaves), a rainbow trail around a rectangle's edge, small tag labels,
 * and the info panel for the inventory item under the mouse. The effect methods share one pattern:
 * the float w is fed into sines and floors as an advancing phase, the int x seeds Hash01 so each
 * layout is fixed for a seed, and z scales both particle counts and opacity.
 * DrawHoveredItemTooltip matches the scaled mouse to a hover button, builds stat text from the
 * local player's item at the same index, picks a rarity colour and hands everything to
 * DrawItemInfoPanel. All of them draw with the class's borderTexture, PixelTexture and font
 * fields.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvvaBex;
using EvvaBex.Interfaces;
using Core;
using App.Rendering;
using Effects2;
using Menus;
using Items;
using ItemDefinition = Items.ItemDefinition;
using App.Strings;

namespace Hud
   {
   partial class TooltipRenderer
       {
/// <summary>
/// Draws a 40-pixel brown band along the bottom of v, then the cracks, then the motes. The mote
/// count follows z (z = 1 gives 10 motes), and the seed x + 7 keeps their hash values apart from
/// those of the cracks.
/// </summary>
private void DrawEarth(SpriteBatch u, Rectangle v, float w, int x, float z)
       {
             Rectangle aa = new Rectangle(v.X, v.Bottom - 40, v.Width, 40);
             u.Draw(borderTexture, aa, Color.SaddleBrown * (0.28f * z));
             this.DrawCracks(u, v, w, x, z);
             this.DrawMotes(u, v, w, MotionKind.Secondary, Color.SaddleBrown, Color.Tan, (int)(10f * z), x + 7);
        }
        private void DrawCracks(SpriteBatch u, Rectangle v, float w, int x, float z)
       {
             // Runs three independent cracks, each on its own repeating life cycle of growing,
             // holding and fading.
             for (int aa = 0; aa < 3; aa++)
            {
                   float ab = Hash01(x + aa * 41 + 1);
                   // The cycle length is 3 to 4.5 units of w, depending on the hash, and the
                   // second hash shifts each crack's phase so the three do not restart together.
                   // The integer part ac counts cycles and ad is the position inside the current
                   // one.
                   float ap = w / (3f + ab * 1.5f) + Hash01(x + aa * 41 + 2);
                   int ac = (int)Math.Floor(ap);
                   float ad = ap - ac;
                   // Growth ae rises from 0 to 1 over the first 20% of a cycle, and fade af falls
                   // from 1 to 0 over the last 30%. For example, ad = 0.1 gives ae = 0.5 and af =
                   // 1, while ad = 0.85 gives ae = 1 and af = 0.5.
                   float ae = MathHelper.Clamp(ad / 0.2f, 0f, 1f);
                   float af = ad > 0.7f ? 1f - (ad - 0.7f) / 0.3f : 1f;
                   if (!(af <= 0f))
                  {
                         // Flicker between 0.5 and 1.0, with each crack offset by 2 radians so
                         // they do not pulse in step.
                         float ag = 0.75f + 0.25f * (float)Math.Sin((double)(w * 3.5f + (float)aa * 2f));
                         // Mixing the cycle index ac into the seed gives each new cycle a fresh
                         // start point and angle, so a crack reappears somewhere else after it
                         // fades.
                         int ah = x + aa * 613 + ac * 47;
                         // The start point stays within the middle 70% of v on both axes, and ak
                         // is a start angle over a full turn.
                         float ai = (float)v.X + (float)v.Width * (0.15f + 0.7f * Hash01(ah + 1));
                         float aj = (float)v.Y + (float)v.Height * (0.15f + 0.7f * Hash01(ah + 2));
                         float ak = Hash01(ah + 3) * 6.2831855f;
                         Vector2 al;
                         float am;
                         this.DrawCrackBranch(u, v, ai, aj, ak, 7, ah, ae, af * z, ag, out al, out am);
                         // A second, four-segment branch sprouts from the main branch's midpoint
                         // only after the main crack is half grown. It grows over the remaining
                         // half, since (ae - 0.5) * 2 goes from 0 to 1 as ae goes from 0.5 to 1.
                         if (ae > 0.5f)
                        {
                               Vector2 an;
                               float ao;
                               this.DrawCrackBranch(u, v, al.X, al.Y, am, 4, ah + 777, (ae - 0.5f) * 2f, af * z, ag, out an, out ao);
                        }
                  }
            }
        }
        /// <summary>
        /// Walks a chain of aa segments from (w, x) with heading z, and draws only the first ac
        /// fraction of them. The sprout point and angle come back through af and ag.
        /// </summary>
        private void DrawCrackBranch(SpriteBatch u, Rectangle v, float w, float x, float z, int aa, int ab, float ac, float ad, float ae, out Vector2 af, out float ag)
       {
             af = new Vector2(w, x);
             // Default sprout values, used if the midpoint step is never reached: the start point,
             // with the heading turned 1.3 rad to one side picked by the hash.
             ag = z + (Hash01(ab + 99) > 0.5f ? 1.3f : -1.3f);
             // The number of segments to draw, rounded up. For example, ac = 0.5 with aa = 7 gives
             // ceil(3.5) = 4 segments.
             int ah = (int)Math.Ceiling((double)(MathHelper.Clamp(ac, 0f, 1f) * (float)aa));
             // Every segment is computed even when it is not drawn, so the path and the midpoint
             // sprout stay the same while the crack grows.
             for (int ai = 0; ai < aa; ai++)
            {
                   // Segment length is 10 plus up to 18 pixels from the hash, and the heading
                   // wanders by up to ±0.9 rad per step.
                   float aj = 10f + Hash01(ab + ai * 5 + 4) * 18f;
                   z += (Hash01(ab + ai * 5 + 5) - 0.5f) * 1.8f;
                   // Endpoints are clamped 4 pixels inside v, so a crack that runs into an edge
                   // slides along it instead of leaving the box.
                   float ak = MathHelper.Clamp(w + (float)Math.Cos((double)z) * aj, (float)(v.X + 4), (float)(v.Right - 4));
                   float al = MathHelper.Clamp(x + (float)Math.Sin((double)z) * aj, (float)(v.Y + 4), (float)(v.Bottom - 4));
                   // The segment at index aa / 2 (index 3 when aa = 7) supplies the sprout point
                   // for the child branch, turned ±1.2 rad.
                   if (ai == aa / 2)
                  {
                         af = new Vector2(ak, al);
                         ag = z + (Hash01(ab + 98) > 0.5f ? 1.2f : -1.2f);
                  }
                   if (ai < ah)
                  {
                         // Length ao and angle ap of the segment. The sprite is anchored at the
                         // segment start with origin (0, 0.5) and stretched along x by ao, so it
                         // spans the segment at the given thickness.
                         float am = ak - w;
                         float an = al - x;
                         float ao = (float)Math.Sqrt((double)(am * am + an * an));
                         float ap = (float)Math.Atan2((double)an, (double)am);
                         // Three stacked strokes: a 7-pixel orange glow, a 3.5-pixel brighter
                         // core, and a 2-pixel dark fissure. The dark one ignores the flicker ae,
                         // so only the glow pulses.
                         u.Draw(PixelTexture, new Vector2(w, x), default(Rectangle?), new Color(255, 70, 15) * (0.35f * ad * ae), ap, new Vector2(0f, 0.5f), new Vector2(ao, 7f), SpriteEffects.None, 0f);
                         u.Draw(PixelTexture, new Vector2(w, x), default(Rectangle?), new Color(255, 160, 60) * (0.45f * ad * ae), ap, new Vector2(0f, 0.5f), new Vector2(ao, 3.5f), SpriteEffects.None, 0f);
                         u.Draw(PixelTexture, new Vector2(w, x), default(Rectangle?), new Color(15, 10, 6) * (0.9f * ad), ap, new Vector2(0f, 0.5f), new Vector2(ao, 2f), SpriteEffects.None, 0f);
                  }
                   // The endpoint becomes the next segment's start, which chains the segments into
                   // one line.
                   w = ak;
                   x = al;
            }
        }
        /// <summary>
        /// Drip count is 6 * z + 2, so z = 1 gives 8 drips and z = 0 still gives 2.
        /// </summary>
        private void DrawBloodDrips(SpriteBatch u, Rectangle v, float w, int x, float z)
       {
             int aa = (int)(6f * z) + 2;
             for (int ab = 0; ab < aa; ab++)
            {
                   float ac = Hash01(x + ab * 31 + 1);
                   float ad = Hash01(x + ab * 31 + 2);
                   float ae = Hash01(x + ab * 31 + 3);
                   // Each drip falls at 0.12 to 0.22 of w per unit, with its own phase offset. af
                   // counts falls and ag is how far the current fall has gone.
                   float @as = w * (0.12f + ac * 0.1f) + ad;
                   int af = (int)Math.Floor(@as);
                   float ag = @as - (float)af;
                   // The horizontal position covers 6% to 94% of the width and is re-rolled for
                   // each fall through af.
                   float ah = 0.06f + 0.88f * Hash01(x + ab * 271 + af * 13);
                   // The head runs slightly faster than the phase, so it leaves the bottom (ai >
                   // 1) just before the cycle wraps. ag = 0.5 puts the head at 52.5% of the
                   // height.
                   float ai = ag * 1.05f;
                   // Trail length grows as the drip falls, from about 0.1 to 0.37 of the box
                   // height.
                   float aj = 0.1f + ae * 0.12f + ag * 0.15f;
                   Color ak = Color.Lerp(new Color(120, 0, 10), Color.Crimson, ae);
                   // Six trail pieces trail the head at equal steps back along aj, and pieces
                   // above the top or below the bottom are skipped. With ai = 0.525 and aj = 0.2,
                   // the pieces sit from about 0.49 up to 0.325.
                   for (int al = 1; al <= 6; al++)
                  {
                         float am = ai - aj * ((float)al / 6f);
                         if (!(am < 0f) && !(am > 1f))
                        {
                               // Opacity falls from 1 for the piece nearest the head to 1/6 for
                               // the farthest.
                               float an = 1f - (float)(al - 1) / 6f;
                               int ao = (int)(aj * (float)v.Height / 6f) + 6;
                               Rectangle ap = new Rectangle(v.X + (int)(ah * (float)v.Width) - 3, v.Y + (int)(am * (float)v.Height) - ao / 2, 6, ao);
                               ClampToBounds(ref ap, v);
                               u.Draw(borderTexture, ap, ak * (0.5f * z * an));
                        }
                  }
                   // The head is a 10x16 block with a faint white 4x5 highlight near its top left.
                   // It is drawn only while the head is still inside the box.
                   if (ai <= 1f)
                  {
                         Rectangle aq = new Rectangle(v.X + (int)(ah * (float)v.Width) - 5, v.Y + (int)(ai * (float)v.Height) - 8, 10, 16);
                         ClampToBounds(ref aq, v);
                         u.Draw(borderTexture, aq, ak * (0.7f * z));
                         Rectangle ar = new Rectangle(aq.X + 2, aq.Y + 3, 4, 5);
                         u.Draw(borderTexture, ar, Color.White * (0.18f * z));
                  }
            }
        }
        private void DrawHolyRays(SpriteBatch u, Rectangle v, float w, int x, float z)
       {
             // Six rays are spread evenly across the width, with bases at (aa + 0.5) / 6, that is
             // 1/12, 3/12 and so on up to 11/12.
             for (int aa = 0; aa < 6; aa++)
            {
                   float ab = Hash01(x + aa * 37 + 1);
                   float ac = Hash01(x + aa * 37 + 2);
                   float ad = ((float)aa + 0.5f) / 6f;
                   // Each base is jittered by up to ±5% of the width, kept between 5% and 95%,
                   // then swayed by up to 16 pixels over time.
                   float ae = (float)v.X + (float)v.Width * MathHelper.Clamp(ad + (ab - 0.5f) * 0.1f, 0.05f, 0.95f) + (float)Math.Sin((double)(w * (0.2f + ac * 0.15f) + (float)aa * 2f)) * 16f;
                   // Tilt is opposite on each side of the centre, up to about 0.083 rad for the
                   // outer rays, plus a ±0.04 rad wobble.
                   float af = (0.5f - ad) * 0.2f + 0.04f * (float)Math.Sin((double)(w * 0.25f + (float)aa + ab * 6f));
                   // Rays reach down 70% to 95% of the height and are 18 to 32 pixels wide.
                   // Brightness pulses between 0.4 and 1.0.
                   float ag = (float)v.Height * (0.7f + ab * 0.25f);
                   float ah = 18f + ab * 14f;
                   float ai = 0.7f + 0.3f * (float)Math.Sin((double)(w * (0.6f + ac * 0.6f) + (float)aa * 3f));
                   // The divisions by 32 and the origin (16, 0) treat borderTexture as a 32-pixel
                   // sprite hung from its top middle, 6 pixels below the top of v.
                   u.Draw(borderTexture, new Vector2(ae, (float)(v.Y + 6)), default(Rectangle?), Color.Gold * (0.2f * z * ai), af, new Vector2(16f, 0f), new Vector2(ah / 32f, ag / 32f), SpriteEffects.None, 0f);
            }
        }
        private void DrawNatureLeaves(SpriteBatch u, Rectangle v, float w, int x, float z)
       {
             // An empty box has nowhere to place leaves, so the method returns before touching any
             // textures.
             if (v.Width <= 0 || v.Height <= 0)
            {
                   return;
            }
             this.EnsureGlowTexture();
             if (object.Equals((object)borderTexture, (object)null))
            {
                   return;
            }
             // Rotating about the sprite centre and scaling by 1 / width lets the sizes below be
             // given in pixels.
             Vector2 aa = new Vector2((float)borderTexture.Width / 2f, (float)borderTexture.Height / 2f);
             float ab = 1f / (float)borderTexture.Width;
             // Leaf count is 10 * z, truncated, so z below 0.1 draws no leaves.
             int ac = (int)(10f * z);
             for (int ad = 0; ad < ac; ad++)
            {
                   float ae = Hash01(x + ad * 11 + 1);
                   float af = Hash01(x + ad * 11 + 2);
                   float ag = Hash01(x + ad * 11 + 3);
                   float ah = Hash01(x + ad * 11 + 4);
                   float ai = 0.05f + ae * 0.05f;
                   // Vertical progress aj runs from 0 to 1 at 0.05 to 0.1 per unit of w and wraps
                   // back to the top.
                   float aj = (w * ai + af) % 1f;
                   float ak = (float)Math.Sin((double)(w * (0.8f + ag) + ah * 6.2831855f));
                   // The leaf's column stays between 3% and 97% of the width, swaying by ±3%, and
                   // is clamped to 2% to 98%.
                   float al = MathHelper.Clamp(ag * 0.94f + 0.03f + ak * 0.03f, 0.02f, 0.98f);
                   // Opacity follows sin(pi * aj), so leaves fade in at the top and out at the
                   // bottom. Below 0.05, within about 1.6% of either edge, they are skipped.
                   float am = (float)Math.Sin((double)aj * 3.141592653589793);
                   if (!(am <= 0.05f))
                  {
                         Vector2 an = new Vector2((float)v.X + al * (float)v.Width, (float)v.Y + aj * (float)v.Height);
                         float ao = ak * 0.9f + (float)Math.Sin((double)(w * (1.3f + af) + ae * 6f)) * 0.4f;
                         // Leaf size is 7 to 13 pixels. ap = 10 draws a 21x10 leaf with a 21x3.5
                         // white sheen on the same spin.
                         float ap = 7f + ah * 6f;
                         Color aq = Color.Lerp(new Color(120, 215, 100), new Color(70, 170, 80), af) * (0.6f * am * z);
                         u.Draw(borderTexture, an, default(Rectangle?), aq, ao, aa, new Vector2(ap * 2.1f, ap) * ab, SpriteEffects.None, 0f);
                         u.Draw(borderTexture, an, default(Rectangle?), Color.White * (0.2f * am * z), ao, aa, new Vector2(ap * 2.1f, ap * 0.35f) * ab, SpriteEffects.None, 0f);
                  }
            }
        }
        private void DrawRainbowBorder(SpriteBatch u, Rectangle v)
       {
             // The perimeter length in pixels. For a 100x50 box it is 300.
             int w = v.Width * 2 + v.Height * 2;
             // intensity, wrapped to the perimeter, sets the head position as a fraction of a full
             // lap. intensity = 450 on that box gives 0.5.
             float x = intensity % (float)w / (float)w;
             // Four trails a quarter lap apart. At 0.5 on a 300-pixel lap, their heads sit at 150,
             // 225, 0 and 75.
             this.DrawBorderTrail(u, v, w, x, 0f);
             this.DrawBorderTrail(u, v, w, x, (float)w / 4f);
             this.DrawBorderTrail(u, v, w, x, (float)w / 2f);
             this.DrawBorderTrail(u, v, w, x, (float)w * 3f / 4f);
        }
        private void DrawBorderTrail(SpriteBatch u, Rectangle v, int w, float x, float z)
       {
             // 90 dots spaced 2 pixels apart make a 180-pixel tail behind the head.
             for (int aa = 0; aa < 90; aa++)
            {
                   float ab = (float)aa * 2f;
                   float ac = x * (float)w + z - ab;
                   // These loops wrap the position into [0, w), since the tail can reach back past
                   // zero and the offset z can push it past a full lap.
                   for (; ac < 0f; ac += (float)w)
                  {
                  }
                   for (; ac >= (float)w; ac -= (float)w)
                  {
                  }
                   Vector2 ad = this.GetPerimeterPoint(v, ac, w);
                   // The tail fades linearly from full strength at the head to 1/90 at the end.
                   float ae = 1f - (float)aa / 90f;
                   // The hue moves 0.3 of the way round the palette along the tail and is offset
                   // per trail by z / w, so the four trails differ in colour.
                   float af = (x + (float)aa / 90f * 0.3f + z / (float)w) % 1f;
                   Color ag = this.GetRainbowColor(af) * ae;
                   // A 5x5 square centred on the perimeter point.
                   Rectangle ah = new Rectangle((int)ad.X - 2, (int)ad.Y - 2, 5, 5);
                   u.Draw(PixelTexture, ah, ag);
            }
        }
        /// <summary>
        /// Maps a distance v, measured clockwise from the top-left corner, to a point on the edge:
        /// along the top, down the right, back along the bottom, and up the left. On a 100x50 box,
        /// v = 120 lands 20 pixels down the right edge and v = 200 lands 50 pixels left of the
        /// bottom-right corner.
        /// </summary>
        private Vector2 GetPerimeterPoint(Rectangle u, float v, int w)
       {
             int x = u.Width;
             int z = x + u.Height;
             int aa = z + u.Width;
             if (v < (float)x)
            {
                   return new Vector2((float)u.Left + v, (float)u.Top);
            }
             if (v < (float)z)
            {
                   return new Vector2((float)u.Right, (float)u.Top + (v - (float)x));
            }
             if (v < (float)aa)
            {
                   return new Vector2((float)u.Right - (v - (float)z), (float)u.Bottom);
            }
             return new Vector2((float)u.Left, (float)u.Bottom - (v - (float)aa));
        }
        /// <summary>
        /// A three-stop loop of magenta to blue to cyan and back to magenta, so 0 and 1 give the
        /// same colour and wrapped hues stay continuous. For example, u = 0.5 gives (0.5 - 0.33) /
        /// 0.33 ≈ 0.52 of the way from blue to cyan.
        /// </summary>
        private Color GetRainbowColor(float u)
       {
             u = MathHelper.Clamp(u, 0f, 1f);
             if (u < 0.33f)
            {
                   float v = u / 0.33f;
                   return Color.Lerp(Color.Magenta, Color.Blue, v);
            }
             if (u < 0.66f)
            {
                   float w = (u - 0.33f) / 0.33f;
                   return Color.Lerp(Color.Blue, Color.Cyan, w);
            }
             float x = (u - 0.66f) / 0.34f;
             return Color.Lerp(Color.Cyan, Color.Magenta, x);
        }
        /// <summary>
        /// Only the first button under the mouse is handled, and the method returns right after
        /// drawing it.
        /// </summary>
        public void DrawHoveredItemTooltip(SpriteBatch u, List<HoverButton> v)
       {
             MouseState w = ScaledMouse.GetScaledState();
             Vector2 x = new Vector2((float)w.X, (float)w.Y);
             for (int z = 0; z < v.Count; z++)
            {
                   HoverButton aa = v[z];
                   Rectangle ab = new Rectangle((int)aa.GetPosition().X, (int)aa.GetPosition().Y, aa.width, aa.height);
                   // The button's index doubles as the index into the local player's item list, so
                   // buttons beyond the item count never show a tooltip.
                   if (ab.Contains(x) && z < GameSession.GetInstance().LocalPlayer.Items.Count)
                  {
                         IItem ao = GameSession.GetInstance().LocalPlayer.Items[z];
                         string ac = ao.Name;
                         StringBuilder ad = new StringBuilder();
                         // Items that are not an ItemDefinition show only their name and the
                         // closing line appended after this block.
                         ItemDefinition ae = ao as ItemDefinition;
                         if (!(ae is null))
                        {
                               // Each stat line is added only when the value is positive.
                               // Fractional stats are multiplied by 100 and formatted with the
                               // invariant culture, so the decimal separator does not depend on
                               // the player's locale.
                               if (ae.MaxDamage > 0f)
                              {
                                     StringBuilder ap = ad;
                                     StringBuilder.AppendInterpolatedStringHandler appendInterpolatedStringHandler;
                                     appendInterpolatedStringHandler = new StringBuilder.AppendInterpolatedStringHandler(9, 1, ad);
                                     appendInterpolatedStringHandler.AppendLiteral(StringTable.bm());
                                     appendInterpolatedStringHandler.AppendFormatted((ae.MaxDamage * 100f).ToString(StringTable.DQ(), (IFormatProvider)System.Globalization.CultureInfo.InvariantCulture));
                                     appendInterpolatedStringHandler.AppendLiteral(StringTable.aLg());
                                     ap.AppendLine(ref appendInterpolatedStringHandler);
                              }
                               if (ae.Value > 0f)
                              {
                                     StringBuilder aq = ad;
                                     StringBuilder.AppendInterpolatedStringHandler appendInterpolatedStringHandler;
                                     appendInterpolatedStringHandler = new StringBuilder.AppendInterpolatedStringHandler(12, 1, ad);
                                     appendInterpolatedStringHandler.AppendLiteral(StringTable.bm());
                                     appendInterpolatedStringHandler.AppendFormatted((ae.Value * 100f).ToString(StringTable.DS(), (IFormatProvider)System.Globalization.CultureInfo.InvariantCulture));
                                     appendInterpolatedStringHandler.AppendLiteral(StringTable.aVM());
                                     aq.AppendLine(ref appendInterpolatedStringHandler);
                              }
                               if (ae.MaxStack > 0)
                              {
                                     StringBuilder ar = ad;
                                     StringBuilder.AppendInterpolatedStringHandler appendInterpolatedStringHandler;
                                     appendInterpolatedStringHandler = new StringBuilder.AppendInterpolatedStringHandler(7, 1, ad);
                                     appendInterpolatedStringHandler.AppendLiteral(StringTable.bm());
                                     appendInterpolatedStringHandler.AppendFormatted(ae.MaxStack);
                                     appendInterpolatedStringHandler.AppendLiteral(StringTable.aLG());
                                     ar.AppendLine(ref appendInterpolatedStringHandler);
                              }
                               if (ae.Range > 0f)
                              {
                                     StringBuilder @as = ad;
                                     StringBuilder.AppendInterpolatedStringHandler appendInterpolatedStringHandler;
                                     appendInterpolatedStringHandler = new StringBuilder.AppendInterpolatedStringHandler(9, 1, ad);
                                     appendInterpolatedStringHandler.AppendLiteral(StringTable.bm());
                                     appendInterpolatedStringHandler.AppendFormatted((ae.Range * 100f).ToString(StringTable.DQ(), (IFormatProvider)System.Globalization.CultureInfo.InvariantCulture));
                                     appendInterpolatedStringHandler.AppendLiteral(StringTable.aVm());
                                     @as.AppendLine(ref appendInterpolatedStringHandler);
                              }
                               // MinDamage is formatted through TimeFormatter.FormatRemainder
                               // rather than as a percentage, and unlike the other stats this line
                               // has no leading StringTable.bm() text.
                               if (ae.MinDamage > 0f)
                              {
                                     StringBuilder at = ad;
                                     StringBuilder.AppendInterpolatedStringHandler appendInterpolatedStringHandler;
                                     appendInterpolatedStringHandler = new StringBuilder.AppendInterpolatedStringHandler(13, 1, ad);
                                     appendInterpolatedStringHandler.AppendFormatted(TimeFormatter.FormatRemainder(ae.MinDamage));
                                     appendInterpolatedStringHandler.AppendLiteral(StringTable.aVN());
                                     at.AppendLine(ref appendInterpolatedStringHandler);
                              }
                               if (ae.Speed > 0f)
                              {
                                     StringBuilder au = ad;
                                     StringBuilder.AppendInterpolatedStringHandler appendInterpolatedStringHandler;
                                     appendInterpolatedStringHandler = new StringBuilder.AppendInterpolatedStringHandler(19, 1, ad);
                                     appendInterpolatedStringHandler.AppendLiteral(StringTable.bm());
                                     appendInterpolatedStringHandler.AppendFormatted((ae.Speed * 100f).ToString(StringTable.DQ(), (IFormatProvider)System.Globalization.CultureInfo.InvariantCulture));
                                     appendInterpolatedStringHandler.AppendLiteral(StringTable.aVn());
                                     au.AppendLine(ref appendInterpolatedStringHandler);
                              }
                               if (ae.Sharpness > 0f)
                              {
                                     StringBuilder av = ad;
                                     StringBuilder.AppendInterpolatedStringHandler appendInterpolatedStringHandler;
                                     appendInterpolatedStringHandler = new StringBuilder.AppendInterpolatedStringHandler(17, 1, ad);
                                     appendInterpolatedStringHandler.AppendLiteral(StringTable.bm());
                                     appendInterpolatedStringHandler.AppendFormatted((ae.Sharpness * 100f).ToString(StringTable.DQ(), (IFormatProvider)System.Globalization.CultureInfo.InvariantCulture));
                                     appendInterpolatedStringHandler.AppendLiteral(StringTable.aVO());
                                     av.AppendLine(ref appendInterpolatedStringHandler);
                              }
                               // HasModel adds two lines: the tooltip with the tier, then the
                               // subtitle on its own line.
                               if (ae.HasModel)
                              {
                                     StringBuilder aw = ad;
                                     StringBuilder.AppendInterpolatedStringHandler appendInterpolatedStringHandler;
                                     appendInterpolatedStringHandler = new StringBuilder.AppendInterpolatedStringHandler(13, 2, ad);
                                     appendInterpolatedStringHandler.AppendFormatted(ae.Tooltip);
                                     appendInterpolatedStringHandler.AppendLiteral(StringTable.ahZ());
                                     appendInterpolatedStringHandler.AppendFormatted(ae.Tier);
                                     appendInterpolatedStringHandler.AppendLiteral(StringTable.aVP());
                                     aw.AppendLine(ref appendInterpolatedStringHandler);
                                     StringBuilder ax = ad;
                                     appendInterpolatedStringHandler = new StringBuilder.AppendInterpolatedStringHandler(0, 1, ad);
                                     appendInterpolatedStringHandler.AppendFormatted(ae.Subtitle);
                                     ax.AppendLine(ref appendInterpolatedStringHandler);
                              }
                               // A trait adds its name line followed by its description line.
                               if (!ae.Traits.Equals(ItemTrait.None))
                              {
                                     StringBuilder ay = ad;
                                     StringBuilder.AppendInterpolatedStringHandler appendInterpolatedStringHandler;
                                     appendInterpolatedStringHandler = new StringBuilder.AppendInterpolatedStringHandler(7, 1, ad);
                                     appendInterpolatedStringHandler.AppendLiteral(StringTable.aVp());
                                     appendInterpolatedStringHandler.AppendFormatted(TraitUtility.GetTraitName(ae.Traits));
                                     ay.AppendLine(ref appendInterpolatedStringHandler);
                                     ad.AppendLine(TraitUtility.GetTraitDescription(ae.Traits));
                              }
                        }
                         // This closing line is appended for every item, including those that are
                         // not an ItemDefinition.
                         ad.AppendLine(StringTable.Bhf());
                         // The fixed value 1000 becomes the number shown in the panel's third
                         // line.
                         int af = 1000;
                         // The rarity sets the panel's title colour, and any rarity not listed
                         // falls back to white.
                         Color ag = ao.Rarity switch
                        {
                               rarity.COMMON => Color.White,
                               rarity.RARE => Color.DeepSkyBlue,
                               rarity.MYTHIC => Color.MediumPurple,
                               rarity.LEGENDARY => Color.Orange,
                               rarity.GODLY => Color.Maroon,
                               rarity.CURSED => Color.DarkOrchid,
                               _ => Color.White,
                        };
                         // The screen viewport size is passed so the panel can centre itself
                         // horizontally on the screen.
                         Vector2 ah = new Vector2((float)GameSession.GetScreenViewport().Width, (float)GameSession.GetScreenViewport().Height);
                         this.DrawItemInfoPanel(u, ah, ac, ad.ToString(), af, ag);
                         return;
                  }
            }
        }
        /// <summary>
        /// Reports through u whether the actor has any element. With none (or no actor) the class's
        /// accentColor is returned, with both elements the result is an even blend, and otherwise
        /// it is the one element present. Fire with Ice gives a colour halfway between OrangeRed
        /// and LightBlue.
        /// </summary>
        private Color GetElementAccentColor(out bool u)
       {
             bool v = !(Actor is null) && Actor.PrimaryElement() != ElementType.None;
             bool w = !(Actor is null) && Actor.SecondaryElement() != ElementType.None;
             u = (v || w);
             if (!u)
            {
                   return accentColor;
            }
             if (v & w)
            {
                   return Color.Lerp(GetElementColor(Actor.PrimaryElement()), GetElementColor(Actor.SecondaryElement()), 0.5f);
            }
             return GetElementColor(v ? Actor.PrimaryElement() : Actor.SecondaryElement());
        }
        /// <summary>
        /// Scales each channel to 40%, so (200, 100, 50) becomes (80, 40, 20). The three-int
        /// constructor makes the result opaque, whatever the input's alpha was.
        /// </summary>
        private static Color DarkenColor(Color u)
       {
             return new Color((int)((float)u.R * 0.4f), (int)((float)u.G * 0.4f), (int)((float)u.B * 0.4f));
        }
        /// <summary>
        /// ElementType.None and any element not listed map to white.
        /// </summary>
        internal static Color GetElementColor(ElementType u)
       {
             switch (u)
            {
               case ElementType.Fire:
                     return Color.OrangeRed;
               case ElementType.Ice:
                     return Color.LightBlue;
               case ElementType.Poison:
                     return Color.GreenYellow;
               case ElementType.Lightning:
                     return Color.Yellow;
               case ElementType.Radiation:
                     return Color.LightSeaGreen;
               case ElementType.Energy:
                     return Color.PaleVioletRed;
               case ElementType.Ethereal:
                     return Color.MediumPurple;
               case ElementType.Spirit:
                     return Color.Cyan;
               case ElementType.Earth:
                     return Color.SaddleBrown;
               case ElementType.Blood:
                     return Color.DarkRed;
               case ElementType.Holy:
                     return Color.Gold;
               case ElementType.Nature:
                     return new Color(110, 215, 95);
               default:
                     return Color.White;
            }
        }
        /// <summary>
        /// Draws a pill-shaped label whose text starts 18 pixels right of v, drawn at 0.9 scale,
        /// with a diamond marker in front of it. z adds extra width, and a positive aa caps the
        /// width.
        /// </summary>
        private void DrawTagLabel(SpriteBatch u, Vector2 v, string w, Color x, float z = 0f, float aa = 0f)
       {
             float ab = font.MeasureString(w).X * 0.9f;
             float ar = (float)font.LineSpacing * 0.9f;
             int ac = (int)v.X - 5;
             int ad = (int)v.Y - 2;
             int ae = (int)ar + 4;
             // Width is the 18-pixel inset, plus the text, plus z, plus half the height for the
             // marker, plus 8 pixels of margin. With text 100 pixels wide and a line spacing of
             // 20: ab = 90, ae = 22, and af = (18 + 90 + 11 + 3) + 5 = 127.
             int af = (int)((18f + ab) * (1f) + z + (float)ae * 0.5f + 3f) + 5;
             if (aa > 0f)
            {
                   af = Math.Min(af, (int)aa);
            }
             // A box too small to hold anything, as can happen after the cap, is not drawn.
             if (af <= 8 || ae <= 2)
            {
                   return;
            }
             Rectangle ag = new Rectangle(ac, ad, af, ae);
             // The label colour is brightened first, so dark element colours such as DarkRed still
             // read against the dark fill.
             Color ah = EnsureReadable(x, 0.62f);
             Rectangle ai = ag;
             ai.Inflate(2, 2);
             Rectangle aj = ag;
             aj.Inflate(-1, -1);
             // Three layers: an 18% halo 2 pixels larger, a 70% border, and a near-black fill 1
             // pixel inside, tinted 12% toward the label colour.
             PanelRenderer.DrawRoundedRect(u, ai, ah * 0.18f);
             PanelRenderer.DrawRoundedRect(u, ag, ah * 0.7f);
             PanelRenderer.DrawRoundedRect(u, aj, Color.Lerp(new Color(6, 9, 16), ah, 0.12f) * 0.94f);
             Vector2 ak = new Vector2((float)ag.X + (float)ae / 2f, (float)ag.Y + (float)ag.Height / 2f);
             float al = Math.Max(5f, (float)ae * 0.46f);
             // A 45-degree rotation turns the stretched pixel into a diamond centred half a box
             // height from the left edge. It is drawn as a faint halo, the coloured body and a
             // white centre.
             u.Draw(PixelTexture, ak, default(Rectangle?), ah * 0.3f, 0.7853982f, new Vector2(0.5f, 0.5f), new Vector2(al * 1.5f), SpriteEffects.None, 0f);
             u.Draw(PixelTexture, ak, default(Rectangle?), ah, 0.7853982f, new Vector2(0.5f, 0.5f), new Vector2(al), SpriteEffects.None, 0f);
             u.Draw(PixelTexture, ak, default(Rectangle?), Color.White * 0.85f, 0.7853982f, new Vector2(0.5f, 0.5f), new Vector2(al * 0.36f), SpriteEffects.None, 0f);
             Vector2 am = new Vector2((float)v.X + 18f, (float)v.Y);
             // Drawing the text offset by one pixel in each of the four directions, in black,
             // before the coloured pass gives it an outline.
             for (int ao = 0; ao < 4; ao++)
            {
                   Vector2 ap;
                   switch (ao)
                  {
                     case 0:
                           ap = new Vector2(-1f, 0f);
                           break;
                     case 1:
                           ap = new Vector2(1f, 0f);
                           break;
                     case 2:
                           ap = new Vector2(0f, -1f);
                           break;
                     default:
                           ap = new Vector2(0f, 1f);
                           break;
                  }
                   Vector2 aq = ap;
                   u.DrawString(font, w, am + aq, Color.Black * 0.9f, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
            }
             u.DrawString(font, w, am, ah, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
        }
        private static Color EnsureReadable(Color u, float v = 0.62f)
       {
             // Perceived brightness from the 0.299 / 0.587 / 0.114 luma weights, as a fraction of
             // full.
             float w = (0.299f * (float)u.R + 0.587f * (float)u.G + 0.114f * (float)u.B) / 255f;
             if (w >= v)
            {
                   return u;
            }
             // A colour below the threshold is blended toward white in proportion to its
             // shortfall, with the blend capped at 85%. DarkRed (139, 0, 0) has brightness of
             // about 0.163, so x ≈ (0.62 - 0.163) / 0.837 ≈ 0.55.
             float x = MathHelper.Clamp((v - w) / Math.Max(0.001f, 1f - w), 0f, 0.85f);
             return Color.Lerp(u, Color.White, x);
        }
        public void DrawItemInfoPanel(SpriteBatch u, Vector2 v, string w, string x, int z, Color? aa = default)
       {
             // Nothing can be measured without a font, so the panel is skipped entirely.
             if (object.Equals((object)font, (object)null))
                  return;
             Color ab = aa ?? Color.Gold;
                    Color ac = Color.WhiteSmoke;
                    // The third line wraps the number z between two StringTable strings.
                    string ad = StringTable.aZx() + z.ToString() + StringTable.dU();
             // An empty title or body is replaced with StringTable.t(), so every line has text to
             // measure.
             if (string.IsNullOrEmpty(w))
                   w = StringTable.t();
             if (string.IsNullOrEmpty(x))
                   x = StringTable.t();
             // ae is the total padding, 10 pixels on each side. af adds one line spacing plus 8
             // pixels of height, which covers the two 5-pixel gaps between lines.
             float ae = 20f;
             float af = (float)font.LineSpacing + 8f;
             Vector2 ag = font.MeasureString(w);
             Vector2 ah = font.MeasureString(x);
             Vector2 ai = font.MeasureString(ad);
             // The panel is as wide as its widest line. Widths of 120, 200 and 80 give 200, and a
             // 220-pixel panel on a 1280-pixel viewport starts at x = 530.
             float aj = Enumerable.Max((IEnumerable<float>)new float[] { ag.X, ah.X, ai.X });
             float ak = ag.Y + ah.Y + ai.Y + af;
             // The panel is centred horizontally in v and placed 40 pixels above the point given
             // by Board.PopupBounds, so a tall body pushes it upward.
             Vector2 al = new Vector2((v.X - (aj + ae)) / 2f, GameSession.GetInstance().Board.PopupBounds.Y - ak - 40f);
             Rectangle am = new Rectangle((int)al.X, (int)al.Y, (int)(aj + ae), (int)(ak + ae));
             u.Draw(PixelTexture, am, Color.Black * 0.85f);
             Vector2 an = al + new Vector2(ae / 2f, ae / 2f);
             // The lines are stacked top to bottom, each moving down by its measured height plus 5
             // pixels. The title uses the rarity colour, the body WhiteSmoke and the number line
             // gold.
             u.DrawString(font, w, an, ab);
             an.Y += ag.Y + 5f;
             u.DrawString(font, x, an, ac);
             an.Y += ah.Y + 5f;
             u.DrawString(font, ad, an, Color.Gold);
        }

   }
}
