/*
 * Manages the units placed on the tile grid in the Cells dictionary, which is keyed by grid point.
 * TryPlaceUnit runs a chain of checks and per-kind caps before it builds a unit with a texture
 * from LoadTextureForKind, and it can broadcast the placement to ActiveBattle. HandleMouseClick
 * and SpawnProjectile find units in that same dictionary, by tile position and by id. UpdateUnits
 * ticks every unit against the Spawners list that RebuildSelectableList fills from Enemies. The
 * rest holds cost curves, endless-mode gating and round setup, which share the ready flag, the
 * wave value and the timing fields that ResetGameState2 puts back to their start values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EvvaBex.Settings;

using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Input;

namespace Gameplay
{
    public partial class MainGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Picks a texture for a unit kind string. The outer switch on length and the inner switch
        /// on one character only decide which comparison runs. A match always needs full string
        /// equality with a LocalizedText value. Null, unknown or non-matching input falls through
        /// to Assets.G().
        /// </summary>
        internal Microsoft.Xna.Framework.Graphics.Texture2D LoadTextureForKind(string element)
        {
            if (element != null)
            {
                switch (element.Length)
                {
                    case 13:
                        // For length 13 the third character chooses the branch, while lengths 10
                        // and 9 use the second character and lengths 11, 12 and 14 use the first.
                        switch (element[2])
                        {
                            case 'a':
                                {
                                    if (element == Localization.LocalizedText.ER())
                                    {
                                        return Assets.t();
                                    }

                                    break;
                                }

                            case 'g':
                                {
                                    if (element == Localization.LocalizedText.KE())
                                    {
                                        return Assets.bB();
                                    }

                                    break;
                                }

                            case 'n':
                                {
                                    if (element == Localization.LocalizedText.Hr())
                                    {
                                        return Assets.Bn();
                                    }

                                    break;
                                }

                            case 'o':
                                {
                                    if (element == Localization.LocalizedText.KF())
                                    {
                                        return Assets.BL();
                                    }

                                    break;
                                }

                            case 'r':
                                {
                                    if (element == Localization.LocalizedText.KG())
                                    {
                                        return Assets.BS();
                                    }

                                    break;
                                }

                            case 's':
                                {
                                    if (element == Localization.LocalizedText.Kf())
                                    {
                                        return Assets.BM();
                                    }

                                    break;
                                }

                            case 'u':
                                {
                                    if (element == Localization.LocalizedText.Kg())
                                    {
                                        return Assets.BZ();
                                    }

                                    break;
                                }

                            case 'w':
                                {
                                    if (element == Localization.LocalizedText.fJ())
                                    {
                                        return Assets.o();
                                    }

                                    break;
                                }
                        }

                        break;

                    case 10:
                        switch (element[1])
                        {
                            case 'a':
                                {
                                    if (element == Localization.LocalizedText.fe())
                                    {
                                        return Assets.BY();
                                    }

                                    break;
                                }

                            case 'e':
                                {
                                    if (element == Localization.LocalizedText.Hs())
                                    {
                                        return Assets.bD();
                                    }

                                    break;
                                }

                            case 'i':
                                {
                                    if (element == Localization.LocalizedText.KH())
                                    {
                                        return Assets.r();
                                    }

                                    break;
                                }

                            case 'o':
                                {
                                    if (element == Localization.LocalizedText.KI())
                                    {
                                        return Assets.BO();
                                    }

                                    break;
                                }

                            case 'r':
                                {
                                    if (element == Localization.LocalizedText.HY())
                                    {
                                        return Assets.aE();
                                    }

                                    break;
                                }

                            case 'u':
                                {
                                    if (element == Localization.LocalizedText.Kh())
                                    {
                                        return Assets.az();
                                    }

                                    break;
                                }
                        }

                        break;

                    case 9:
                        switch (element[1])
                        {
                            case 'a':
                                {
                                    if (element == Localization.LocalizedText.El())
                                    {
                                        return Assets.bP();
                                    }

                                    break;
                                }

                            case 'c':
                                {
                                    if (element == Localization.LocalizedText.KJ())
                                    {
                                        return Assets.BK();
                                    }

                                    break;
                                }

                            case 'h':
                                {
                                    if (element == Localization.LocalizedText.Ki())
                                    {
                                        return Assets.q();
                                    }

                                    break;
                                }

                            case 'i':
                                {
                                    if (element == Localization.LocalizedText.Hy())
                                    {
                                        return Assets.ae();
                                    }

                                    break;
                                }

                            case 'o':
                                {
                                    if (element == Localization.LocalizedText.eV())
                                    {
                                        return Assets.s();
                                    }

                                    break;
                                }

                            case 't':
                                {
                                    if (element == Localization.LocalizedText.eE())
                                    {
                                        return Assets.BU();
                                    }

                                    break;
                                }

                            case 'u':
                                {
                                    if (element == Localization.LocalizedText.Ke())
                                    {
                                        return Assets.aU();
                                    }

                                    break;
                                }
                        }

                        break;

                    case 11:
                        switch (element[0])
                        {
                            case 'B':
                                {
                                    if (element == Localization.LocalizedText.Kk())
                                    {
                                        return Assets.BT();
                                    }

                                    break;
                                }

                            case 'E':
                                {
                                    if (element == Localization.LocalizedText.Kj())
                                    {
                                        return Assets.Ba();
                                    }

                                    break;
                                }

                            // Two candidate strings share this length and first letter, so both
                            // are tested in turn and Kl is checked before KM.
                            case 'F':
                                {
                                    if (element == Localization.LocalizedText.Kl())
                                    {
                                        return Assets.BV();
                                    }

                                    if (element == Localization.LocalizedText.KM())
                                    {
                                        return Assets.bA();
                                    }

                                    break;
                                }

                            case 'G':
                                {
                                    if (element == Localization.LocalizedText.ee())
                                    {
                                        return Assets.aT();
                                    }

                                    break;
                                }

                            case 'H':
                                {
                                    if (element == Localization.LocalizedText.KK())
                                    {
                                        return Assets.aX();
                                    }

                                    break;
                                }

                            case 'M':
                                {
                                    if (element == Localization.LocalizedText.EL())
                                    {
                                        return Assets.bO();
                                    }

                                    break;
                                }

                            case 'R':
                                {
                                    if (element == Localization.LocalizedText.KL())
                                    {
                                        // KL maps to the same texture, Assets.BU(), as eE in the
                                        // length-9 branch.
                                        return Assets.BU();
                                    }

                                    break;
                                }

                            case 'T':
                                {
                                    if (element == Localization.LocalizedText.Km())
                                    {
                                        return Assets.bC();
                                    }

                                    break;
                                }
                        }

                        break;

                    case 12:
                        switch (element[0])
                        {
                            case 'A':
                                {
                                    if (element == Localization.LocalizedText.Ek())
                                    {
                                        return Assets.Q();
                                    }

                                    break;
                                }

                            case 'D':
                                {
                                    if (element == Localization.LocalizedText.fc())
                                    {
                                        return Assets.BA();
                                    }

                                    break;
                                }

                            case 'G':
                                {
                                    if (element == Localization.LocalizedText.ed())
                                    {
                                        return Assets.BQ();
                                    }

                                    break;
                                }

                            case 'L':
                                {
                                    if (element == Localization.LocalizedText.fE())
                                    {
                                        // The null-coalescing fallback means this kind gets
                                        // Assets.C() whenever Assets.Bx() returns null.
                                        return Assets.Bx() ?? Assets.C();
                                    }

                                    break;
                                }

                            case 'M':
                                {
                                    if (element == Localization.LocalizedText.KD())
                                    {
                                        // KD shares Assets.BQ() with the ed kind above.
                                        return Assets.BQ();
                                    }

                                    break;
                                }

                            case 'P':
                                {
                                    if (element == Localization.LocalizedText.KN())
                                    {
                                        return Assets.R();
                                    }

                                    break;
                                }

                            case 'S':
                                {
                                    if (element == Localization.LocalizedText.hs())
                                    {
                                        return Assets.BR();
                                    }

                                    break;
                                }
                        }

                        break;

                    case 14:
                        switch (element[0])
                        {
                            case 'A':
                                {
                                    if (element == Localization.LocalizedText.fD())
                                    {
                                        return Assets.BW();
                                    }

                                    break;
                                }

                            case 'D':
                                {
                                    if (element == Localization.LocalizedText.fd())
                                    {
                                        // When Assets.BX() is null this kind falls back to
                                        // Assets.BW(), the same texture the fD kind uses.
                                        return Assets.BX() ?? Assets.BW();
                                    }

                                    break;
                                }

                            case 'E':
                                {
                                    if (element == Localization.LocalizedText.Kn())
                                    {
                                        return Assets.S();
                                    }

                                    break;
                                }

                            case 'O':
                                {
                                    if (element == Localization.LocalizedText.KO())
                                    {
                                        return Assets.BP();
                                    }

                                    break;
                                }
                        }

                        break;

                    case 15:
                        {
                            if (element == Localization.LocalizedText.Ko())
                            {
                                return Assets.BJ();
                            }

                            break;
                        }
                }
            }

            return Assets.G();
        }

        /// <summary>
        /// Returns true and sets placed only after every check passes. The order matters because
        /// the cheap bounds and map checks run before anything that counts Cells. Any rejection
        /// returns false with placed left null. ignoreCaps only lifts the eV cap and leaves every
        /// other limit in force.
        /// </summary>
        internal bool TryPlaceUnit(Point pos, string type, int owner, bool broadcast, out global::Boss.GameContext placed, bool ignoreCaps = false)
        {
            // The filter holds the owner and kind so its predicate methods can be passed straight
            // to the Count calls below.
            var filter = new OwnerFilter();
            filter.ownerId = owner;
            filter.ownerTag = type;
            // The out parameter is assigned first so that every early return leaves it null.
            placed = null;
            if (tileMap == null)
            {
                return false;
            }

            // Keeps the point inside the map width tileMap.A() and height tileMap.a() before
            // tileMap.a(x, y) is queried with it.
            if (pos.X < 0 || pos.Y < 0 || pos.X >= tileMap.A() || pos.Y >= tileMap.a())
            {
                return false;
            }

            if (!tileMap.a(pos.X, pos.Y))
            {
                return false;
            }

            // One unit per grid point, because a second Add with the same key would throw.
            if (Cells.ContainsKey(pos))
            {
                return false;
            }

            // The fd and fE kinds skip the occupancy check, the IsPlacementBlocked check and the
            // BossTrigger cap below.
            bool staysWithHero = filter.ownerTag == Localization.LocalizedText.fd() || filter.ownerTag == Localization.LocalizedText.fE();
            if (this.IsOccupied(pos) && !staysWithHero)
            {
                return false;
            }

            if (!staysWithHero && this.IsPlacementBlocked(pos, filter.ownerId))
            {
                return false;
            }

            if (this.IsTileOutside(pos))
            {
                return false;
            }

            if (HasLevel() && IsSpecialAction(filter.ownerTag))
            {
                return false;
            }

            // In endless mode only negative owner ids can place.
            if (IsEndlessMode() && filter.ownerId >= 0)
            {
                return false;
            }

            if (CanPlaceUnits() && filter.ownerTag == Localization.LocalizedText.Hs())
            {
                return false;
            }

            // When CanPlaceUnits() holds, non-negative owners may place only while IsDefending is
            // set.
            if (CanPlaceUnits() && !IsDefending && filter.ownerId >= 0)
            {
                return false;
            }

            // The eV kind is capped at 2 for owners where BossTrigger.D is true, and otherwise at
            // GetCostMultiplier(owner).
            if (filter.ownerTag == Localization.LocalizedText.eV() && !ignoreCaps)
            {
                int existing = Cells.Values.Count(filter.IsOwnedVisibleA);
                if (global::Gameplay.Ui.BossTrigger.D(filter.ownerId))
                {
                    if (existing >= 2)
                    {
                        return false;
                    }
                }
                else if (existing >= GetCostMultiplier(filter.ownerId))
                {
                    return false;
                }
            }

            // Fixed caps: at most 3 of the Hr kind and 1 of the Hs kind, counted through the
            // filter's predicates.
            if (filter.ownerTag == Localization.LocalizedText.Hr() && Cells.Values.Count(filter.IsOwnedVisibleB) >= 3)
            {
                return false;
            }

            if (filter.ownerTag == Localization.LocalizedText.Hs() && Cells.Values.Count(filter.IsOwnedVisibleC) >= 1)
            {
                return false;
            }

            // Special-action kinds are capped at 6 for owners where BossTrigger.D is false.
            if (!global::Gameplay.Ui.BossTrigger.D(filter.ownerId) && IsSpecialAction(filter.ownerTag) && Cells.Values.Count(filter.IsOwnedByKind) >= 6)
            {
                return false;
            }

            // For BossTrigger.D owners the cap comes from bossTrigger.C(), or 3 when bossTrigger
            // is null.
            if (global::Gameplay.Ui.BossTrigger.D(filter.ownerId) && !staysWithHero)
            {
                int bastionCap = bossTrigger?.C() ?? 3;
                if (Cells.Values.Count(filter.IsOwnedByTag) >= bastionCap)
                {
                    return false;
                }
            }

            // The world position is the tile's top-left corner. For example, point (3,4) with tile
            // size 32 gives (96,128). TileToWorld below returns the tile centre instead.
            var worldPosition = new Vector2((pos.X * tileMap.B()), (pos.Y * tileMap.B()));
            Microsoft.Xna.Framework.Graphics.Texture2D tex;
            tex = this.LoadTextureForKind(filter.ownerTag);
            var newBuilding = new global::Boss.GameContext((int)worldPosition.X, (int)worldPosition.Y, filter.ownerTag, tex, null)
            {
                mxu = filter.ownerId
            };
            newBuilding.A(pos);
            var ne = newBuilding;
            ne.bp();
            this.ExtendEffectDuration(ne);
            // The unit enters Cells only after its setup calls, so nothing iterating Cells sees it
            // half built.
            Cells.Add(pos, ne);
            placed = ne;
            K.B(Localization.LocalizedText.KP() + filter.ownerTag + Localization.LocalizedText.Kp() + pos.X + Localization.LocalizedText.ce() + pos.Y + Localization.LocalizedText.KQ() + filter.ownerId + Localization.LocalizedText.Kq() + Cells.Count + Localization.LocalizedText.cd());
            // Broadcasting needs all three of the flag, a non-null ActiveBattle and its pbw flag.
            // The unit's id mxv is passed along so other code can target it.
            if (broadcast && ActiveBattle != null && ActiveBattle.pbw)
            {
                ActiveBattle.A(pos, filter.ownerTag, filter.ownerId, ne.mxv, false, 1.45f);
            }

            return true;
        }

        /// <summary>
        /// Finds the unit whose mxv equals targetId and attaches a projectile to it. An unknown id
        /// does nothing. A crit always builds a plain Projectile with the crit flags set and
        /// ignores atkType, isSiege and knockback. Otherwise atkType 1 gives a HomingProjectile at
        /// speed 700, and any other value a Projectile at speed 800.
        /// </summary>
        public void SpawnProjectile(int targetId, Vector2 pos, Vector2 dir, long sourceClient, bool crit, bool isSiege, float knockback, EvvaBex.ElementType elem, int atkType)
        {
            global::Boss.GameContext target = null;
            // Linear search with the first match winning, because Cells is keyed by position and
            // not by id.
            foreach (global::Boss.GameContext building in Cells.Values)
            {
                if (building.mxv == targetId)
                {
                    target = building;
                    break;
                }
            }

            if (target == null)
            {
                return;
            }

            Microsoft.Xna.Framework.Graphics.Texture2D dmgTex;
            string bType = target.myh;
            // Only the KH kind gets Assets.au(). Every other kind, including the default arm, gets
            // Assets.n().
            dmgTex = bType switch
            {
                var dk when dk == Localization.LocalizedText.KH() => Assets.au(),
                var dk when dk == Localization.LocalizedText.KJ() => Assets.n(),
                var dk when dk == Localization.LocalizedText.KN() => Assets.n(),
                var dk when dk == Localization.LocalizedText.Kn() => Assets.n(),
                var dk when dk == Localization.LocalizedText.Ki() => Assets.n(),
                _ => Assets.n()
            };
            if (crit)
            {
                // breakerCharged is true when target.B() equals Kg. It sets the two projectile
                // flags and chooses the colour.
                bool breakerCharged = target.B() == Localization.LocalizedText.Kg();
                if (breakerCharged)
                {
                    float now = (float)this.Elapsed().TotalSeconds;
                    // The sound is throttled so it plays at most once per 0.1 seconds of Elapsed()
                    // time, with fadeTime holding the last play time.
                    if (now - fadeTime > 0.1f)
                    {
                        fadeTime = now;
                        global::Boss.SoundPlayer.A(Hud.f(), 0.7f, pos, Camera.A(), 5000f);
                    }
                }

                global::Game.Projectile dn = new global::Game.Projectile(pos, dir, 800f, target.J(), 0L, dmgTex, target);
                dn.d(true); dn.E(true); dn.A(elem); dn.lwv = breakerCharged; dn.lww = breakerCharged;
                // Colour order: a charged breaker gets GameContext.ngh, Spirit gets AliceBlue,
                // None gets Yellow, and every other element goes through C.a(elem).
                dn.lxa = breakerCharged
                    ? global::Boss.GameContext.ngh
                    : (elem == EvvaBex.ElementType.Spirit ? Color.AliceBlue : (elem == EvvaBex.ElementType.None ? Color.Yellow : global::Gameplay.C.a(elem)));
                dn.c(true);
                var damageNumber = dn;
                target.A(damageNumber);
            }
            else
            {
                if (atkType == 1)
                {
                    var bv = new global::Projectiles.HomingProjectile(pos, dir, 700f, target.J(), 0L, dmgTex, target);
                    bv.A(isSiege); bv.A(knockback); bv.A(elem); bv.c(true);
                    global::Game.Projectile bomb = bv;
                    target.A(bomb);
                }
                else
                {
                    var dn = new global::Game.Projectile(pos, dir, 800f, target.J(), 0L, dmgTex, target);
                    dn.A(isSiege); dn.A(knockback); dn.A(elem); dn.c(true);
                    var damageNumber = dn;
                    target.A(damageNumber);

                    // Only the straight, non-homing, non-crit path calls Bj() on an fd target.
                    if (target.myh == Localization.LocalizedText.fd())
                    {
                        target.Bj();
                    }
                }
            }
        }

        /// <summary>
        /// Hit-tests the mouse against a fixed panel rectangle, and only while Board.P() is
        /// BoardPhase.D and Board.M() holds.
        /// </summary>
        public bool IsMouseOverPanel()
        {
            MouseState mouse = global::Boss.MouseInput.A();
            if (Board.P() == global::Gameplay.Ui.BoardPhase.D && Board.M())
            {
                var mouseP = new Vector2(mouse.X, mouse.Y);
                int sz = 56;
                int sp = 10;
                int c = 3;
                int outPad = 15;
                int px0 = 380;
                int py0 = 120;
                // With the constants the rectangle is x 380, y 70, width 3*66+30 = 228 and height
                // 3*66+60+15 = 273.
                var bounds = new Rectangle(px0, py0 - 50, c * (sz + sp) + outPad * 2, 3 * (sz + sp) + 60 + outPad);
                if (bounds.Contains(mouseP))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves a click in priority order, and each stage returns once it handles the click.
        /// Open panels deselect all units. The fixed panel blocks the click without deselecting. A
        /// Highlight hit deselects. Then come a hero under the cursor, a unit on the clicked tile,
        /// and last an enemy whose bounds contain the point.
        /// </summary>
        public void HandleMouseClick()
        {
            CameraController.D();
            if (
                SelectionListener != null && SelectionListener.B() ||
                Resources.B() ||
                progressPanel.A() ||
                Achievements?.A() == true ||
                dialogue != null && dialogue.A())
            {
                foreach (global::Boss.GameContext value in Cells.Values)
                {
                    value.B(false);
                }

                return;
            }

            MouseState mouseState = global::Boss.MouseInput.A();
            if (IsMouseOverPanel())
            {
                return;
            }

            if (Highlight != null && Highlight.h() && Highlight.c(new Point(mouseState.X, mouseState.Y)))
            {
                foreach (global::Boss.GameContext value in Cells.Values)
                {
                    value.B(false);
                }

                return;
            }

            var worldPos = Camera.b(new Vector2(mouseState.X, mouseState.Y));
            // When Camera.lxv is set the camera-space point goes through Camera.B a second time
            // before any hit tests.
            var worldPoint = global::Game.Camera.lxv ? global::Game.Camera.B(worldPos.X, worldPos.Y) : worldPos;
            var hitHero = cursor.a(worldPoint);
            if (hitHero != null)
            {
                CameraController.A(hitHero.hhn);
                return;
            }

            // Truncating division turns world coordinates into a tile. For example, (100,70) with
            // tile size 32 gives tile (3,2).
            int x = (int)(worldPoint.X / Instance().tileMap.B());
            int y = (int)(worldPoint.Y / Instance().tileMap.B());
            var pos = new Point(x, y);
            global::Boss.GameContext selected = null;
            // Every unit is deselected in the pass. Only the first unit whose position maps to the
            // clicked tile is then selected and handed to CameraController.A.
            foreach (global::Boss.GameContext building in Cells.Values)
            {
                int bx = (int)(building.myf.X / Instance().tileMap.B());
                int by = (int)(building.myf.Y / Instance().tileMap.B());
                Point loc = new Point(bx, by);
                building.B(false);
                if (selected == null && loc == pos)
                {
                    CameraController.A(building);
                    building.B(true);
                    selected = building;
                }
            }

            if (selected != null)
            {
                return;
            }

            // The enemy check runs only when no unit was selected, and it stops at the first enemy
            // whose bounds contain the point.
            foreach (global::Game.Creature value2 in Enemies.J().Values)
            {
                if (value2.GetBounds().Contains(worldPoint.ToPoint()))
                {
                    CameraController.A(value2);
                    break;
                }
            }
        }

        /// <summary>
        /// Any open panel cancels the pending effectSystem. Otherwise CameraController.A draws at
        /// the mouse, and the pending effect, if any, is passed once with cameraOffset and then
        /// cleared.
        /// </summary>
        public void CommitPendingPlacement()
        {
            if (actionTimer.A() || manaPanel.A() || chatPanel.A() || Resources.B() || progressPanel.A() || Achievements?.A() == true ||
                WeaponWheel?.E() == true || Compass?.B() == true || Journal?.A() == true || ChatBox?.b() == true ||
                MapLegend?.A() == true)
            {
                effectSystem = null;
                return;
            }

            CameraController.A(spriteBatch, new Vector2(global::Boss.MouseInput.A().X, global::Boss.MouseInput.A().Y));
            if (effectSystem != null)
            {
                CameraController.A(spriteBatch, cameraOffset, effectSystem, 1f);
                effectSystem = null;
            }
        }

        /// <summary>
        /// Clears menuButtons and the suspended flag. Settings are re-applied only when the loading
        /// display was shown with an ammoBar present. nameInput is copied from profile.b() before
        /// profile.D() is called.
        /// </summary>
        private void ResetSelectionState()
        {
            menuButtons.Clear();
            isSuspended = false;
            if (isLoadingShown && ammoBar != null)
            {
                ammoBar.C();
                isLoadingShown = false;
                SettingsManager.ApplySettings();
            }

            if (profile != null)
            {
                nameInput = profile.b();
                profile.D();
            }
        }

        /// <summary>
        /// The saving overlay is drawn, and the method returns, when no fJ unit owned by the hero
        /// reports W(), Mode is default and the world is not ready. Otherwise, in endless mode with
        /// no battle or during the loading screen, armorManager draws.
        /// </summary>
        private void RefreshPlacementPreview()
        {
            bool flag = false;
            var hero = Player.A();
            foreach (global::Boss.GameContext value in Cells.Values)
            {
                if (value.myh == Localization.LocalizedText.fJ() && value.W() && value.mxu == hero)
                {
                    flag = true;
                    break;
                }
            }

            if (!flag && Mode == default && !IsWorldReady())
            {
                DrawSavingOverlay();
                return;
            }

            if (IsEndless)
            {
                if (ActiveBattle == null || this.IsLoadingScreen())
                {
                    if (armorManager != null && !IsMissionActive())
                    {
                        // While the loading screen shows, the overlay texture is null, and
                        // otherwise it is Assets.bQ().
                        Microsoft.Xna.Framework.Graphics.Texture2D overlay = this.IsLoadingScreen() ? null : Assets.bQ();
                        bool highlighted = this.HasNoScreen() && CanSpawn2 || Animator != null && Animator.H();
                        // sty and stz become null when Animator is null, because of the
                        // null-conditional calls.
                        armorManager.sty = Animator?.I();
                        armorManager.stz = Animator?.i();
                        armorManager.A(spriteBatch, ScreenWidth, ScreenHeight, bossTimer, currentStage, IsEnemyAlive, overlay, highlighted, this.HasNoScreen() && (Animator == null || Animator.B()));
                    }
                }
            }
        }

        /// <summary>
        /// Spawners is cleared first, so it stays empty when Enemies is null. UpdateUnits passes
        /// this list to every unit, so it should be rebuilt before units are updated.
        /// </summary>
        private void RebuildSelectableList()
        {
            Spawners.Clear();
            if (Enemies == null)
            {
                return;
            }

            foreach (global::Game.Creature item in Enemies.J().Values)
            {
                Spawners.Add(item);
            }
        }

        private void UpdateUnits(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (Cells == null)
            {
                return;
            }

            // Each unit gets the frame time, the current Spawners list and tileMap.kpi.
            foreach (global::Boss.GameContext item in Cells.Values)
            {
                item.A(gameTime, Spawners, tileMap.kpi);
            }
        }

        private void QuitGame()
        {
            Exit();
        }

        /// <summary>
        /// Chooses the taller cursor file when the back buffer is at least 1300 pixels high and
        /// falls back to the other file if it is missing. If neither exists the system cursor is
        /// left as it is. Any exception leaves cursor2 null, though cursorImage may already be set.
        /// </summary>
        private void LoadCursor()
        {
            try
            {
                bool useTallCursor = base.GraphicsDevice.PresentationParameters.BackBufferHeight >= 1300;
                var cursorDirectory = System.IO.Path.Combine(System.AppContext.BaseDirectory, Localization.LocalizedText.Cf(), Localization.LocalizedText.KR(), Localization.LocalizedText.Kr());
                var cursorPath = System.IO.Path.Combine(cursorDirectory, useTallCursor ? Localization.LocalizedText.Ks() : Localization.LocalizedText.KS());
                if (!System.IO.File.Exists(cursorPath))
                {
                    cursorPath = System.IO.Path.Combine(cursorDirectory, Localization.LocalizedText.KS());
                }

                if (!System.IO.File.Exists(cursorPath))
                {
                    return;
                }

                // The file stream is disposed once Texture2D.FromStream has read it, because the
                // texture does not keep the stream.
                using (System.IO.FileStream cursorStream = System.IO.File.OpenRead(cursorPath))
                {
                    cursorImage = Microsoft.Xna.Framework.Graphics.Texture2D.FromStream(base.GraphicsDevice, cursorStream);
                }

                // The cursor hotspot is the pixel at (1,1) of the image.
                cursor2 = Microsoft.Xna.Framework.Input.MouseCursor.FromTexture2D(cursorImage, 1, 1);
                Microsoft.Xna.Framework.Input.Mouse.SetCursor(cursor2);
            }
            catch
            {
                cursor2 = null;
            }
        }

        /// <summary>
        /// The cost table is built on the first call and reused. Each entry is 8% above the
        /// previous one, rounded: level 1 gives 100, level 2 gives 108 and level 3 gives
        /// round(116.64) = 117. The level is clamped to 1..100, so 0, negative or large levels
        /// return the level-1 or level-100 cost.
        /// </summary>
        internal static int GetUpgradeCost(int level)
        {
            if (upgradeCosts == null)
            {
                var table = new int[101];
                double v = 100;
                for (int k = 1; k <= 100; k++)
                {
                    table[k] = (int)System.Math.Min(1073741823.0, System.Math.Round(v));
                    v *= 1.08;
                }

                // Index 0 copies index 1 so the whole array is filled, even though the clamp never
                // reads index 0.
                table[0] = table[1];
                upgradeCosts = table;
            }

            return upgradeCosts[System.Math.Clamp(level, 1, 100)];
        }

        /// <summary>
        /// Quadratic multiplier in l = clamped level - 1. Level 1 gives 1.0 and level 5 gives 1 +
        /// 0.4 + 0.192 = 1.592.
        /// </summary>
        private static double GetLinearGrowth(int level)
        {
            double l = System.Math.Clamp(level, 1, 100) - 1;
            return 1.0 + 0.1 * l + 0.012 * l * l;
        }

        /// <summary>
        /// Steeper quadratic. Level 1 gives 1.0 and level 5 gives 1 + 0.8 + 0.48 = 2.28.
        /// </summary>
        private static double GetSteepGrowth(int level)
        {
            double l = System.Math.Clamp(level, 1, 100) - 1;
            return 1.0 + 0.2 * l + 0.03 * l * l;
        }

        /// <summary>
        /// Level 1 or below costs 750, and from level 2 the cost is 3000 times the growth of level
        /// - 1. Level 2 gives 3000 and level 3 gives 3000 * 1.112 = 3336.
        /// </summary>
        private static long GetRangeUpgradeCost(int level)
        {
            return level <= 1 ? 750 : (long)(3000 * GetLinearGrowth(level - 1));
        }

        /// <summary>
        /// Level 1 or below costs 10. Level 2 gives 45 and level 3 gives (long)(45 * 1.23) = 55,
        /// because the cast truncates.
        /// </summary>
        private static long GetRepairCost(int level)
        {
            return level <= 1 ? 10 : (long)(45 * GetSteepGrowth(level - 1));
        }

        /// <summary>
        /// Level 1 or below costs 2000. Level 2 gives 5000 and level 3 gives 5000 * 1.112 = 5560.
        /// </summary>
        private static long GetFireRateCost(int level)
        {
            return level <= 1 ? 2000 : (long)(5000 * GetLinearGrowth(level - 1));
        }

        /// <summary>
        /// Applies the difference between the cost curves at newLevel and at deltaMultiplier, so
        /// only the increment is added. Going from 2 to 3 gives a repair delta of 55 - 45 = 10, a
        /// range delta of 3336 - 3000 = 336 and a fire-rate delta of 560. A deltaMultiplier above
        /// newLevel gives negative deltas. Kinds other than fd and fE are left unchanged.
        /// </summary>
        private static void ApplyLevelUpgrade(global::Boss.GameContext buildings, int newLevel, int deltaMultiplier)
        {
            if (buildings.myh == Localization.LocalizedText.fd())
            {
                // For fd units whose J() is below 1800, B(1800f) is called before the deltas are
                // applied.
                if (buildings.J() < 1800f)
                {
                    buildings.B(1800f);
                }

                buildings.b(global::Game.EnemySpawner.A(buildings.h(), GetRepairCost(newLevel) - GetRepairCost(deltaMultiplier)));
                buildings.f(GetRangeUpgradeCost(newLevel) - GetRangeUpgradeCost(deltaMultiplier));
                return;
            }

            if (buildings.myh == Localization.LocalizedText.fE())
            {
                buildings.f(GetFireRateCost(newLevel) - GetFireRateCost(deltaMultiplier));
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsEndlessMode()
        {
            // Endless mode needs both CanPlaceUnits() and the map flag tileMap.ax(). Many checks
            // in this file return early outside it.
            return CanPlaceUnits() && tileMap.ax();
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsInteractionLocked()
        {
            return IsWorldReady() || IsEndlessMode();
        }

        internal static bool IsToggleId(int t)
        {
            return t == 91 || t == 92;
        }

        internal static int GetToggleId(int seedType)
        {
            // Seed type 0 maps to 91 and every other value maps to 92, which are the two ids
            // IsToggleId accepts.
            return seedType == 0 ? 91 : 92;
        }

        internal static Microsoft.Xna.Framework.Color GetTeamColor(int kind)
        {
            // Kind 1 gives a red tone, kind 0 a blue tone, and any other value a neutral grey.
            return kind switch
            {
                1 => new Microsoft.Xna.Framework.Color(255, 95, 85),
                0 => new Microsoft.Xna.Framework.Color(90, 165, 255),
                _ => new Microsoft.Xna.Framework.Color(200, 200, 210)
            };
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool HasFullWave()
        {
            // False outside endless mode or without an active battle whose pbw flag is set.
            if (!(IsEndlessMode() && ActiveBattle != null && ActiveBattle.pbw))
            {
                return false;
            }

            int n = 0;
            // ActiveBattle.A() is enumerated only to count its entries. Six or more counts as
            // full.
            foreach (int _ in ActiveBattle.A())
            {
                n++;
            }

            return n >= 6;
        }

        /// <summary>
        /// Counts keyMap entries whose value equals house, skipping the entry whose key is exclude,
        /// so the caller's own entry is not counted.
        /// </summary>
        private int CountMatchingUnits(int house, int exclude)
        {
            int n = 0;
            foreach (System.Collections.Generic.KeyValuePair<int, int> kv in keyMap)
            {
                if (kv.Key != exclude && kv.Value == house)
                {
                    n++;
                }
            }

            return n;
        }

        internal bool HasRoomFor(int house, int sourcePid)
        {
            // Always true outside endless mode. In endless mode the house must hold fewer than 3
            // other entries. For example, keys 1, 2 and 3 all in house 0, checked with sourcePid
            // 1, count 2, so there is room.
            return !IsEndlessMode() || CountMatchingUnits(house, sourcePid) < 3;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private double GetElapsedSeconds()
        {
            // Returns 0 while inactive and never goes negative, even if sessionStart is ahead of
            // Elapsed().
            return !Active ? 0.0 : System.Math.Max(0.0, Elapsed().TotalSeconds - sessionStart);
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal int GetCurrentWave()
        {
            // The current wave is stored in the multiplier field, and ResetGameState2 sets it back
            // to 1.
            return multiplier;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetCurrentWave(int value)
        {
            multiplier = value;
        }

        internal Counter GetOrCreateCounter(int index)
        {
            // On a miss a new Counter is stored, so later calls with the same index return the
            // same instance until ResetGameState2 clears the map.
            if (!statusById.TryGetValue(index, out Counter item))
            {
                statusById[index] = item = new Counter();
            }

            return item;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private bool IsSpeedKeyDown()
        {
            // Only reacts during endless-mode defence while the window is active, with no active
            // session and not suspended.
            if (!IsEndlessMode() || !IsDefending || !base.IsActive || HasActiveSession() || isSuspended)
            {
                return false;
            }

            KeyboardState keyboard = Keyboard.GetState();
            // Tab counts only when neither Alt key is held, so Alt+Tab does not trigger it.
            return keyboard.IsKeyDown(Keys.Tab) && !keyboard.IsKeyDown(Keys.LeftAlt) && !keyboard.IsKeyDown(Keys.RightAlt);
        }

        internal void UpdateInput(Microsoft.Xna.Framework.GameTime gameTime)
        {
            soundBank.A(gameTime, IsSpeedKeyDown());
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal double GetElapsedTime()
        {
            return GetElapsedSeconds();
        }

        /// <summary>
        /// zoomLevel counts down by deltaTime, so the six hero stats are sampled every 0.5 seconds.
        /// A sample is passed to ActiveBattle.B when it differs from pathCache, or when 5 seconds
        /// have passed since the last pass on the Elapsed() clock. Unchanged stats therefore repeat
        /// about every 5 to 5.5 seconds.
        /// </summary>
        private void UpdateStatsSnapshot(float deltaTime)
        {
            Hero hero = this.GetScreen();
            if (hero == null || ActiveBattle == null || Player == null)
            {
                return;
            }

            zoomLevel -= deltaTime;
            if (zoomLevel > 0f)
            {
                return;
            }

            // The countdown is reset to 0.5 before the comparison, so the half-second pace holds
            // even when nothing is sent.
            zoomLevel = 0.5f;
            System.ValueTuple<long, long, float, float, float, float> vt = (hero.GetExperienceTotal(), hero.GetGoldTotal(), hero.GetArmor(), hero.GetAttackRate(), hero.GetLuck(), hero.CooldownTimer2());
            double totalSeconds = this.Elapsed().TotalSeconds;
            // Tuple Equals compares all six values, including the four floats, exactly.
            if (vt.Equals(pathCache) && totalSeconds - fadeDuration < 5.0)
            {
                return;
            }

            pathCache = vt;
            fadeDuration = totalSeconds;
            ActiveBattle.B(Player.A(), hero);
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsReady()
        {
            return isPathValid;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetReady(bool value)
        {
            isPathValid = value;
        }

        internal void StartRound()
        {
            // Does nothing outside endless-mode defence. ActionQueue is cleared before either
            // branch runs.
            if (!IsEndlessMode() || !IsDefending)
            {
                return;
            }

            ActionQueue.b();
            // Without a hero, actionTimer gets a default GameContext and Resources is left
            // untouched.
            if (this.GetScreen() == null)
            {
                actionTimer.A(default(global::Boss.GameContext));
                return;
            }

            actionTimer.B();
            Resources.c();
        }

        /// <summary>
        /// Runs once until SetReady(false) is called. It adds up to 15 items in total across the
        /// hero's class skills, in SkillDatabase.B order. Each skill is raised from its current
        /// count to the smaller of the requested amount and jgl. For example, a request of 4 with
        /// jgl 3 and 1 already owned adds 2 and leaves 13 in the budget.
        /// </summary>
        internal void ApplyUpgrades(System.Collections.Generic.Dictionary<string, int> needs)
        {
            Hero hero = this.GetScreen();
            if (!IsEndlessMode() || IsReady() || hero == null || needs == null)
            {
                return;
            }

            int remaining = 15;
            foreach (SkillNode cost in SkillDatabase.B(hero.Class()))
            {
                // Skills missing from needs are skipped, and extra keys in needs that match no
                // skill are ignored.
                if (needs.TryGetValue(cost.jgh, out int budget))
                {
                    budget = System.Math.Min(budget, cost.jgl);
                    for (int i = hero.GetItemCount(cost.jgh); i < budget && remaining > 0; i++, remaining--)
                    {
                        hero.AddItem(cost, false);
                    }
                }
            }

            // The ready flag is set even when no item was added.
            SetReady(true);
            if (hero.GetTotalItemCount() > 0)
            {
                hero.PlayAscensionEffects();
            }

            Messages.Add(Localization.LocalizedText.KT() + hero.GetTotalItemCount() + Localization.LocalizedText.Kt() + 15 + Localization.LocalizedText.KU());
            LogTimes.Add(0f);
        }

        /// <summary>
        /// Rejects the round when there is no hero, which also clears the queue and resets
        /// actionTimer, or when upgrades are not ready, which calls StartRound again. Each
        /// rejection adds a message, with its LogTimes entry starting at 0.
        /// </summary>
        private bool ValidateRound()
        {
            if (this.GetScreen() == null)
            {
                Messages.Add(Localization.LocalizedText.Ku());
                LogTimes.Add(0f);
                ActionQueue.b();
                actionTimer.A(default(global::Boss.GameContext));
                return false;
            }

            if (!IsReady())
            {
                Messages.Add(Localization.LocalizedText.KV());
                LogTimes.Add(0f);
                StartRound();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Puts round state back to start values. SetReady(false) lets ApplyUpgrades run again.
        /// zoomLevel and fadeDuration are zeroed with pathCache so the first stats sample is passed
        /// on at once. The wave goes back to 1.
        /// </summary>
        private void ResetGameState2()
        {
            SetReady(false);
            Resources?.d();
            statusById.Clear();
            zoomLevel = 0f;
            fadeDuration = 0.0;
            pathCache = default(System.ValueTuple<long, long, float, float, float, float>);
            SetCurrentWave(1);
            difficultyTimer = 0f;
            spawnTimer = 0f;
            visibleCells.Clear();
            highlightCells.Clear();
            idleLimit = 20.0;
            ammo = 0;
            pendingCounts.Clear();
            nodeLinks = null;
            nextSpawnTimes = null;
            healthRegen = 0f;
            manaRegen = 0f;
            deathHandled = false;
            countdownTotal = -1.0;
            lastHotkey = -1;
            ambientR = ambientG = ambientB = 0f;
            auraProgress = 0f;
            // Both lane counters in SideAttacks and SideBreaches are zeroed in one chained
            // assignment, as are Kills and Deaths below.
            SideAttacks[0] = (SideAttacks[1] = 0);
            SideBreaches[0] = (SideBreaches[1] = 0);
            SelectedLane = -1;
            Kills = (Deaths = 0);
            ActionQueue.b();
            ClearPreviews();
            lastPulseTimes.Clear();
            lastHitTime = 0.0;
        }

        /// <summary>
        /// In endless mode only, moves the player to a spawn point for its owner slot, sets ltd to
        /// 600, resets actionTimer when there is no hero, and queues the start message that carries
        /// the 15-item budget.
        /// </summary>
        private void ShowWaveStartMessage()
        {
            if (!IsEndlessMode())
            {
                return;
            }

            if (Player != null)
            {
                Player.ltd = 600;
                Player.lte = GetSpawnPosition(CurrentOwnerSlot(), Player.A());
            }

            if (this.GetScreen() == null)
            {
                actionTimer.A(default(global::Boss.GameContext));
            }

            Messages.Add(Localization.LocalizedText.Kv() + 15 + Localization.LocalizedText.KW());
            LogTimes.Add(0f);
        }

        private Microsoft.Xna.Framework.Vector2 GetSpawnPosition(int portalIndex, int seed)
        {
            // Only portals 0 and 1 exist, and any other index is clamped to one of them.
            portalIndex = System.Math.Clamp(portalIndex, 0, 1);
            var squares = tileMap.BC()[portalIndex];
            // The square is picked as |seed / 2| modulo the list length. For example, seed 7 with
            // 3 squares gives 3 % 3 = 0. tileMap.A(square, 12) then turns that square into the
            // cell to use.
            var cell = tileMap.A(squares[System.Math.Abs(seed / 2) % squares.Length], 12);
            var tileSize = tileMap.B();
            // Returns the cell centre. Cell (5,2) with tile size 32 gives (176,80).
            return new Microsoft.Xna.Framework.Vector2(cell.X * tileSize + tileSize / 2f, cell.Y * tileSize + tileSize / 2f);
        }

        /// <summary>
        /// Tile centre, not the corner that TryPlaceUnit uses. Square (3,4) with tile size 32 gives
        /// (112,144).
        /// </summary>
        private Microsoft.Xna.Framework.Vector2 TileToWorld(Microsoft.Xna.Framework.Point square)
        {
            var tileSize = tileMap.B();
            return new Microsoft.Xna.Framework.Vector2(square.X * tileSize + tileSize / 2f, square.Y * tileSize + tileSize / 2f);
        }
    }
}
