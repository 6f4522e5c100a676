/*
 * Builds Offer objects of several kinds from the current hero and game state, and gives each one a
 * pick callback that changes the hero or the game when it runs. Each public Pick method collects
 * the candidates that the hero or TrialManager currently allows, chooses one with the caller's
 * Random, and returns null when nothing qualifies. Class, trophy and unlock offers pass through
 * AttachLevelHandler, which chains AdvanceTier after the pick callback. AdvanceTier raises the
 * hero's CardTags count for one of three tracks, and on the third level it sets that track's bit
 * in SetBonuses and applies a one-time bonus. Stat changes go through ApplyModifier, which
 * recalculates stats and heals by any gain in maximum health. Pick callbacks look the hero up
 * again through MainGame.Instance when they run, so they act on the hero present at pick time
 * rather than at build time.
 */
using System;
using System.Collections.Generic;
using Boss;
using Buffers;
using EvvaBex;
using f;
using Gameplay;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using LocalizedText = Localization.LocalizedText;

namespace Game.Ui
{
    /// <summary>
    /// Builds the reward offers: trial challenges, class upgrades, boss trophies,
    /// trait unlocks, item-for-trait trades and stage-range picks. Several offers also
    /// advance one of the upgrade tracks, whose third level unlocks a special bonus.
    /// </summary>
    internal static class UpgradeCatalog
    {
        /// <summary>
        /// Accent colors are passed to CreateOffer for the offer itself. The DetailColor values
        /// further down are passed to WithDetail for the detail block.
        /// </summary>
        private static readonly Color TalentAccent = new Color(95, 225, 170);
        private static readonly Color StakeAccent = new Color(255, 165, 70);
        private static readonly Color UpgradeAccent = new Color(255, 245, 200);
        private static readonly Color BlessingAccent = new Color(235, 75, 95);
        private static readonly Color MonsterAccent = new Color(255, 205, 90);
        private static readonly Color StatRangeAccent = new Color(110, 200, 255);
        private static readonly Color TalentDetailColor = new Color(110, 230, 150);
        private static readonly Color StakeDetailColor = new Color(255, 170, 80);
        private static readonly Color BlessingDetailColor = new Color(235, 70, 110);

        internal const int TierIndexZero = 0, TierIndexOne = 1, TierIndexTwo = 2, TierIndexThree = 3;

        /// <summary>The upgrade tracks an offer can advance.</summary>
        internal static readonly string[] TierTitles = { LocalizedText.BDG(), LocalizedText.BDg(), LocalizedText.BDH() };
        /// <summary>
        /// TierTitles, TierColors, TierShortNames and TierSuffixes are parallel arrays indexed by
        /// track number 0 to 2. AttachLevelHandler and the Describe methods check bounds only
        /// against TierTitles.Length, so all four arrays must keep the same length and order.
        /// </summary>
        internal static readonly Color[] TierColors =
            { new Color(235, 80, 95), new Color(120, 200, 255), new Color(215, 185, 120) };
        internal static readonly string[] TierShortNames = { LocalizedText.BDh(), LocalizedText.BDI(), LocalizedText.BDi() };
        internal static readonly string[] TierSuffixes = { LocalizedText.BDJ(), LocalizedText.BDj(), LocalizedText.BDK() };

        /// <summary>Upgrade track index from an offer's title.</summary>
        private static readonly Dictionary<string, int> TierIndexByName = new Dictionary<string, int>()
        {
            [LocalizedText.BDk()] = 0, [LocalizedText.BDL()] = 0, [LocalizedText.BDl()] = 0, [LocalizedText.uz()] = 0, [LocalizedText.uM()] = 0,
            [LocalizedText.Wg()] = 0, [LocalizedText.BDM()] = 0, [LocalizedText.BDm()] = 0, [LocalizedText.abU()] = 0, [LocalizedText.BCL()] = 0,
            [LocalizedText.UO()] = 1, [LocalizedText.BDN()] = 1, [LocalizedText.WI()] = 1, [LocalizedText.WX()] = 1, [LocalizedText.WU()] = 1,
            [LocalizedText.BDn()] = 1, [LocalizedText.vv()] = 1, [LocalizedText.aBO()] = 1, [LocalizedText.uv()] = 1, [LocalizedText.Uu()] = 1,
            [LocalizedText.Wp()] = 1, [LocalizedText.BDO()] = 1, [LocalizedText.akR()] = 1, [LocalizedText.BDo()] = 2, [LocalizedText.Vk()] = 2,
            [LocalizedText.Vl()] = 2, [LocalizedText.WE()] = 2, [LocalizedText.BDP()] = 2, [LocalizedText.VR()] = 2, [LocalizedText.VD()] = 2,
            [LocalizedText.akU()] = 2, [LocalizedText.Vo()] = 2,
        };

        /// <summary>
        /// Trial stages eligible for PickRandomTalentOffer. Step11 and Step12 are left out here and
        /// are offered only through PickEitherTalentOffer.
        /// </summary>
        private static readonly ProgressStage[] TalentPool =
        {
            ProgressStage.Step0, ProgressStage.Step1, ProgressStage.Step2, ProgressStage.Step3, ProgressStage.Step4,
            ProgressStage.Step5, ProgressStage.Step6, ProgressStage.Step7, ProgressStage.Step8, ProgressStage.Step9,
            ProgressStage.Step10,
        };

        /// <summary>
        /// Unlock table for PickUpgradeOffer. Condition decides whether the hero may be offered an
        /// entry, and Kind is both checked with HasHeroFlag and ORed into Evolved on pick. Each
        /// Title is also looked up in TierIndexByName to choose the track that the offer advances.
        /// </summary>
        private static readonly UpgradeDefinition[] Upgrades =
        {
            new UpgradeDefinition { Kind = PixelFlags.BitOne, Title = LocalizedText.uv(), Description = LocalizedText.BDp(), Flavor = LocalizedText.uV(), Hint = LocalizedText.BDQ(), Condition = h => h.HasChainSpark },
            new UpgradeDefinition { Kind = PixelFlags.BitTwo, Title = LocalizedText.Uu(), Description = LocalizedText.BDq(), Flavor = LocalizedText.Uv(), Hint = LocalizedText.BDR(), Condition = h => h.GlassDancer },
            new UpgradeDefinition { Kind = PixelFlags.BitFour, Title = LocalizedText.BDM(), Description = LocalizedText.BDr(), Flavor = LocalizedText.UL(), Hint = LocalizedText.BDS(), Condition = h => h.IsCharging3 },
            new UpgradeDefinition { Kind = PixelFlags.BitEight, Title = LocalizedText.Wg(), Description = LocalizedText.BDs(), Flavor = LocalizedText.CY(), Hint = LocalizedText.BDT(), Condition = h => h.BloodRitual },
            new UpgradeDefinition { Kind = PixelFlags.BitSixteen, Title = LocalizedText.Vo(), Description = LocalizedText.BDt(), Flavor = LocalizedText.VO(), Hint = LocalizedText.BDU(), Condition = h => h.GuardianAngel },
            new UpgradeDefinition { Kind = PixelFlags.BitThirtyTwo, Title = LocalizedText.BDm(), Description = LocalizedText.BDu(), Flavor = LocalizedText.CX(), Hint = LocalizedText.BDV(), Condition = h => h.LastLaugh },
            new UpgradeDefinition { Kind = PixelFlags.BitSixtyFour, Title = LocalizedText.akR(), Description = LocalizedText.aSc(), Flavor = LocalizedText.uk(), Hint = LocalizedText.BDv(), Condition = h => h.EchoCast },
            new UpgradeDefinition { Kind = PixelFlags.BitOneTwentyEight, Title = LocalizedText.VR(), Description = LocalizedText.BDW(), Flavor = LocalizedText.cA(), Hint = LocalizedText.BDw(), Condition = h => h.HasVenomAura },
            new UpgradeDefinition { Kind = PixelFlags.BitTwoFiftySix, Title = LocalizedText.Vl(), Description = LocalizedText.BDX(), Flavor = LocalizedText.cB(), Hint = LocalizedText.BDx(), Condition = h => h.Bulwark },
            new UpgradeDefinition { Kind = PixelFlags.BitFiveTwelve, Title = LocalizedText.Wp(), Description = LocalizedText.BDY(), Flavor = LocalizedText.WP(), Hint = LocalizedText.BDy(), Condition = h => h.Deadeye },
        };

        /// <summary>
        /// Stage-range templates for PickStatRangeOffer. In every entry EndOffset is larger than
        /// StartOffset, so the computed minimum stage is always below the maximum. Only the third
        /// entry uses different start and end ranks, which selects the longer description form.
        /// </summary>
        private static readonly TierDefinition[] TierDefinitions =
        {
            new TierDefinition { Name = LocalizedText.BDZ(), Summary = LocalizedText.BDz(), Detail = LocalizedText.BdA(), StartRank = Selection.Choice3, StartOffset = 1, EndRank = Selection.Choice3, EndOffset = 3 },
            new TierDefinition { Name = LocalizedText.Bda(), Summary = LocalizedText.BCB(), Detail = LocalizedText.BdB(), StartRank = Selection.Choice2, StartOffset = 2, EndRank = Selection.Choice2, EndOffset = 4 },
            new TierDefinition { Name = LocalizedText.Bdb(), Summary = LocalizedText.BdC(), Detail = LocalizedText.Bdc(), StartRank = Selection.Choice3, StartOffset = 1, EndRank = Selection.Choice16, EndOffset = 4 },
            new TierDefinition { Name = LocalizedText.BdD(), Summary = LocalizedText.Bdd(), Detail = LocalizedText.BdE(), StartRank = Selection.Choice1, StartOffset = 1, EndRank = Selection.Choice1, EndOffset = 3 },
        };

        /// <summary>Upgrade track index from its name, or -1.</summary>
        internal static int GetTierIndex(string name) => name != null && TierIndexByName.TryGetValue(name, out int index) ? index : -1;

        /// <summary>Makes picking the offer also advance the given upgrade track.</summary>
        internal static Offer AttachLevelHandler(Offer offer, int tier)
        {
            // A null offer or an out-of-range tier returns the offer unchanged. This covers the -1
            // that GetTierIndex yields for an unknown title, so such an offer simply advances no
            // track.
            if (offer == null || tier < 0 || tier >= TierTitles.Length)
            {
                return offer;
            }
            // The chosen tier is recorded on the offer in svd before the pick action is wrapped.
            offer.svd = tier;
            // The existing pick action is captured so that it runs first and AdvanceTier runs
            // after it. A track bonus is therefore applied on top of the offer's own modifier.
            // Wrapping the same offer twice would advance a track twice per pick.
            Action previous = offer.sus;
            offer.sus = () =>
            {
                previous?.Invoke();
                AdvanceTier(tier);
            };
            return offer;
        }

        /// <summary>Track name plus its next level, or a completed note; null without a hero.</summary>
        internal static string DescribeTierProgress(int tier)
        {
            // Returns null when there is no current hero or the tier is out of range, so callers
            // must handle a missing progress line.
            Hero hero = MainGame.Instance().GetScreen();
            if (hero == null || tier < 0 || tier >= TierTitles.Length)
            {
                return null;
            }
            // Bit number tier in SetBonuses marks a completed track. For example, tier 2 tests
            // mask 4.
            if ((hero.SetBonuses & (1 << tier)) != 0)
            {
                return TierTitles[tier] + LocalizedText.Bbv();
            }
            // The displayed level is capped at 3. For example, CardTags of 1 shows level 2 of 3,
            // and CardTags of 5 still shows 3 of 3.
            int nextLevel = Math.Min(3, hero.CardTags[tier] + 1);
            return TierTitles[tier] + LocalizedText.BbW() + nextLevel + LocalizedText.cp() + 3;
        }

        /// <summary>The bonus a track unlocks when the next level completes it, or null.</summary>
        internal static string DescribeTierBonus(int tier)
        {
            Hero hero = MainGame.Instance().GetScreen();
            if (hero == null || tier < 0 || tier >= TierTitles.Length)
            {
                return null;
            }
            // Text appears only when the next pick would complete the track. With CardTags at 2, 2
            // + 1 = 3 passes; at 1, 1 + 1 = 2 returns null. A completed track also returns null,
            // since its bonus is already owned.
            if ((hero.SetBonuses & (1 << tier)) != 0 || hero.CardTags[tier] + 1 < 3)
            {
                return null;
            }
            return LocalizedText.Bbw() + TierShortNames[tier] + LocalizedText.q() + TierSuffixes[tier];
        }

        /// <summary>Raises a track one level. On reaching level 3 it unlocks the track's
        /// bonus once and shows a celebration.</summary>
        private static void AdvanceTier(int tier)
        {
            // Runs inside an offer's pick callback, so the hero is read at pick time. Without a
            // hero, nothing changes and the level is not counted.
            MainGame game = MainGame.Instance();
            Hero hero = game.GetScreen();
            if (hero == null)
            {
                return;
            }

            // The count is raised before the check and keeps rising past 3. Later picks on a
            // finished track still increment it, but the SetBonuses bit stops any second bonus.
            hero.CardTags[tier]++;
            // Returns early below level 3 or when the bonus bit is already set. For example,
            // CardTags going from 2 to 3 on tier 1 with bit 2 clear continues to the bonus.
            if (hero.CardTags[tier] < 3 || (hero.SetBonuses & (1 << tier)) != 0)
            {
                return;
            }

            // The bit is set before the bonus is applied, which makes this branch run at most once
            // per track.
            hero.SetBonuses |= 1 << tier;
            // AttachLevelHandler limits tier to 0 to 2, so the default branch is track 2.
            switch (tier)
            {
                case 0:
                    ApplyModifier(h =>
                    {
                        h.RegenPerHit += 2;
                        h.DamageMultiplier += 0.2f;
                    });
                    break;
                case 1:
                    ApplyModifier(h =>
                    {
                        h.AttackSpeedMult += 0.15f;
                        h.ManaCostMultiplier += 0.15f;
                    });
                    break;
                default:
                    ApplyModifier(h =>
                    {
                        h.BonusHealth += 20;
                        h.RegenPct += 0.005f;
                    });
                    break;
            }
            // Every message this class adds to Messages is followed by one LogTimes.Add(0f) entry.
            game.Messages.Add(LocalizedText.BbX() + TierShortNames[tier] + LocalizedText.Bbx() + TierTitles[tier]
                + LocalizedText.BbY() + TierSuffixes[tier] + LocalizedText.BL());
            game.LogTimes.Add(0f);

            // The bonus and the message apply even when the hero is dead. Only the particle and
            // floating-text effects need a living hero.
            if (!hero.IsDead())
            {
                // Particles() may return null, and the null-conditional calls skip the effects in
                // that case.
                game.Particles()?.SpawnShockwaveRing(hero.Position, 560f, TierColors[tier], 0.8f, 14f);
                game.Particles()?.SpawnDivinePillar(hero.Position, 40, Color.White, TierColors[tier], 620f, 60f);
                FloatingText.A(LocalizedText.Bby() + tier, TierShortNames[tier].ToUpperInvariant() + LocalizedText.bS(),
                    hero.Position + new Vector2(0f, -220f), TierColors[tier], false, false, null, false, false, 1.8f, false, 0f);
            }
        }

        /// <summary>
        /// Applies a hero modification, recalculates stats and heals by any maximum
        /// health gained.
        /// </summary>
        private static void ApplyModifier(Action<Hero> modify)
        {
            Hero hero = MainGame.Instance().GetScreen();
            if (hero == null)
            {
                return;
            }

            // Maximum health is read before the change so the gain can be measured afterwards.
            long maxBefore = hero.GetMaxHealth();
            modify(hero);
            // Stats are recalculated before the comparison, so GetMaxHealth reflects the
            // modification.
            hero.RecalculateStats();
            if (hero.GetMaxHealth() > maxBefore)
            {
                // Heals by the exact gain, capped at the new maximum. For example, if the maximum
                // goes from 100 to 120 with 60 health, health becomes min(120, 80) = 80. A lower
                // maximum triggers no healing or adjustment here.
                hero.SetHealth(Math.Min(hero.GetMaxHealth(), hero.GetHealth() + (hero.GetMaxHealth() - maxBefore)));
            }
            // SetCharging(true) is called after every modification, whether or not health changed.
            hero.SetCharging(true);
        }

        private static Offer CreateOffer(Variant variant, string title, string description, string flavor,
            Action onPick, OfferRarity rarity, string tag, Color? accent)
        {
            // The constructor receives null and false for its two other arguments. Variant,
            // flavor, tag and accent are then assigned to sva, C, c and svb. Accent may be null,
            // which class offers pass.
            Offer offer = new Offer(title, description, null, onPick, rarity, false);
            offer.sva = variant;
            offer.C = flavor;
            offer.c = tag;
            offer.svb = accent;
            return offer;
        }

        /// <summary>
        /// Fills the detail fields on the same instance and returns it, so calls can wrap
        /// CreateOffer directly.
        /// </summary>
        private static Offer WithDetail(Offer offer, string label, string text, string note, Color color)
        {
            offer.D = label;
            offer.d = text;
            offer.E = note;
            offer.svc = color;
            return offer;
        }

        /// <summary>
        /// A random trial challenge that can currently be offered. <paramref name="exclude"/>
        /// tracks challenges already offered so the same one isn't offered twice.
        /// </summary>
        internal static Offer PickRandomTalentOffer(Random random, HashSet<ProgressStage> exclude = null)
        {
            // A stage becomes a candidate only if TrialManager.CanOffer accepts it and it is not
            // already in exclude. A null exclude disables that filter.
            List<ProgressStage> candidates = new List<ProgressStage>();
            foreach (ProgressStage stage in TalentPool)
            {
                if (TrialManager.CanOffer(stage) && (exclude == null || !exclude.Contains(stage)))
                {
                    candidates.Add(stage);
                }
            }
            // Null when every pooled stage is unavailable or already excluded.
            if (candidates.Count == 0)
            {
                return null;
            }

            ProgressStage chosen = candidates[random.Next(candidates.Count)];
            // The chosen stage is added to the caller's set. Repeated calls sharing one set return
            // distinct stages until the pool runs out, after which they return null.
            exclude?.Add(chosen);
            return BuildTalentOffer(chosen);
        }

        /// <summary>One of the two stake challenges, whichever can be offered; null if neither.</summary>
        internal static Offer PickEitherTalentOffer(Random random)
        {
            bool hasStake = TrialManager.CanOffer(ProgressStage.Step11);
            bool hasFinal = TrialManager.CanOffer(ProgressStage.Step12);
            if (!hasStake && !hasFinal)
            {
                return null;
            }

            // When both stages qualify, Next(3) == 0 picks Step12 with chance 1 in 3 and Step11
            // with chance 2 in 3. Otherwise the only available stage is used.
            return BuildTalentOffer(hasStake && hasFinal
                ? (random.Next(3) == 0 ? ProgressStage.Step12 : ProgressStage.Step11)
                : (hasStake ? ProgressStage.Step11 : ProgressStage.Step12));
        }

        /// <summary>Builds the offer for one trial challenge.</summary>
        internal static Offer BuildTalentOffer(ProgressStage stage)
        {
            MainGame game = MainGame.Instance();
            Hero hero = game.GetScreen();
            // The stage number has a minimum of 1, and the target is four stages later. For
            // example, currentStage 0 gives 1 and target 5, while currentStage 7 gives target 11.
            int stageNumber = Math.Max(1, game.currentStage);
            int targetStage = stageNumber + 4;
            string title = TrialManager.GetTrialName(stage);
            // Every branch shares this accept action, so picking any trial offer calls
            // TrialManager.Accept for the same stage that built it.
            Action accept = () => TrialManager.Accept(stage);

            // Every case returns, so the local function after the switch is reached only through
            // calls to it.
            switch (stage)
            {
                case ProgressStage.Step0:
                    return MakeOffer(LocalizedText.BbZ() + 20 + LocalizedText.Bbz() + LocalizedText.BCA() + 70 + LocalizedText.BCa(),
                        LocalizedText.BCB(), LocalizedText.BCb(), LocalizedText.BCC(), OfferRarity.B);
                case ProgressStage.Step1:
                    return MakeOffer(LocalizedText.BCc() + 50 + LocalizedText.BCD() + LocalizedText.BCd() + targetStage.ToString() + LocalizedText.BCE(),
                        LocalizedText.Vi(), LocalizedText.Vo(), LocalizedText.BCe(), OfferRarity.B);
                case ProgressStage.Step2:
                    return MakeOffer(LocalizedText.BCF() + 5 + LocalizedText.BCf() + targetStage + LocalizedText.JY() + LocalizedText.BCG(),
                        LocalizedText.Cz(), LocalizedText.BCg(), LocalizedText.BCH(), OfferRarity.B);
                case ProgressStage.Step3:
                    return MakeOffer(LocalizedText.BCh() + LocalizedText.BCF() + 1000 + LocalizedText.BCI(),
                        LocalizedText.UJ(), LocalizedText.BCi(), LocalizedText.BCJ(), OfferRarity.a);
                case ProgressStage.Step4:
                    return MakeOffer(LocalizedText.BCj() + 30f.ToString(LocalizedText.Dr()) + LocalizedText.akI(),
                        LocalizedText.uk(), LocalizedText.akR(), LocalizedText.BCK(), OfferRarity.B);
                case ProgressStage.Step5:
                    return MakeOffer(LocalizedText.BCk(), LocalizedText.Ut(), LocalizedText.BCL(), LocalizedText.BCl(), OfferRarity.B);
                case ProgressStage.Step6:
                    // The hero may be null here, and only this case reads it, so it guards with a
                    // null check. Owning Bulwark swaps both detail strings.
                    bool hasBulwark = hero != null && hero.Bulwark;
                    return MakeOffer(LocalizedText.BCM() + 45f.ToString(LocalizedText.Dr()) + LocalizedText.BCm()
                        + LocalizedText.BCd() + targetStage.ToString() + LocalizedText.BCE(),
                        LocalizedText.Vp(), hasBulwark ? LocalizedText.BCN() : LocalizedText.Vl(),
                        hasBulwark ? LocalizedText.BCO() : LocalizedText.BCn(), OfferRarity.a);
                case ProgressStage.Step7:
                    return MakeOffer(LocalizedText.BCo() + 3 + LocalizedText.BCP() + targetStage + LocalizedText.JY() + LocalizedText.BCp(),
                        LocalizedText.WC(), LocalizedText.BCQ(), LocalizedText.BCq(), OfferRarity.a);
                case ProgressStage.Step8:
                    // The stage number is rounded with TrialManager.RoundUpToFive before it is
                    // embedded in the text.
                    return MakeOffer(LocalizedText.BCR() + TrialManager.RoundUpToFive(stageNumber) + LocalizedText.BCr() + 5000 + LocalizedText.BCS(),
                        LocalizedText.up(), LocalizedText.BCs(), 5000 + LocalizedText.BCT(), OfferRarity.a);
                case ProgressStage.Step9:
                    return MakeOffer(LocalizedText.BCt() + TrialManager.GetEnemyGoal() + LocalizedText.BCU() + targetStage + LocalizedText.JY()
                        + LocalizedText.BCu() + game.Corruption + LocalizedText.BCV(),
                        LocalizedText.BCv(), LocalizedText.BCW(), LocalizedText.BCw(), OfferRarity.B);
                case ProgressStage.Step10:
                    return MakeOffer(LocalizedText.BCX(), LocalizedText.BCx(), LocalizedText.akU(), LocalizedText.BCY(), OfferRarity.a);
                case ProgressStage.Step11:
                {
                    // The stake is read when the offer is built. The note shows twice that amount;
                    // for example, a stake of 150 displays 300.
                    long stake = TrialManager.GetStakeAmount();
                    Offer offer = CreateOffer(Variant.Option2, title, LocalizedText.BCy(), LocalizedText.BCZ(), accept,
                        OfferRarity.a, LocalizedText.BCz(), StakeAccent);
                    return WithDetail(offer, LocalizedText.BcA(), stake + LocalizedText.Bca(),
                        LocalizedText.BcB() + stake * 2 + LocalizedText.BL(), StakeDetailColor);
                }
                // Covers Step12 and any stage without its own case. Such stages get the stake
                // styling with fixed texts.
                default:
                    return WithDetail(CreateOffer(Variant.Option2, title, LocalizedText.Bcb(), LocalizedText.BcC(), accept,
                            OfferRarity.B, LocalizedText.BCz(), StakeAccent),
                        LocalizedText.BcA(), LocalizedText.Bcc(), LocalizedText.BcD(), StakeDetailColor);
            }

            // Captures title and accept from the enclosing method and applies the trial styling
            // and detail color. Every call in the switch passes a rarity explicitly.
            Offer MakeOffer(string description, string flavor, string detailText, string detailNote, OfferRarity rarity = OfferRarity.a)
            {
                return WithDetail(CreateOffer(Variant.Option1, title, description, flavor, accept, rarity, LocalizedText.BvW(), TalentAccent),
                    LocalizedText.Bvw(), detailText, detailNote, TalentDetailColor);
            }
        }

        /// <summary>
        /// One of two upgrades for the hero's current class, picked at random; each also
        /// advances an upgrade track. Null without a hero.
        /// </summary>
        internal static Offer PickHeroClassOffer(Random random)
        {
            Hero hero = MainGame.Instance().GetScreen();
            if (hero == null)
            {
                return null;
            }

            // A true pickFirst selects the second arm of each conditional below. Each upgrade has
            // an equal chance.
            bool pickFirst = random.Next(2) == 0;
            // Classes without their own case use the default pair.
            switch (hero.Class())
            {
                case HeroClass.Tank:
                    return !pickFirst
                        ? MakeClassOffer(LocalizedText.Bcd(), LocalizedText.BcE(), LocalizedText.VH(), 2, h =>
                        {
                            h.DamageMultiplier += 0.3f;
                            h.BonusHealth += 8;
                        })
                        : MakeClassOffer(LocalizedText.Bce(), LocalizedText.BcF(), LocalizedText.Vp(), 2, h =>
                        {
                            h.BonusHealth += 12;
                            h.RegenPct += 0.005f;
                        });
                case HeroClass.Holy:
                    return !pickFirst
                        ? MakeClassOffer(LocalizedText.Bcf(), LocalizedText.BcG(), LocalizedText.vx(), 1, h =>
                        {
                            h.AbilityDamageBonus += 0.2f;
                            h.ConduitStacks++;
                        })
                        : MakeClassOffer(LocalizedText.tE(), LocalizedText.Bcg(), LocalizedText.vo(), 1, h =>
                        {
                            h.AttackSpeedMult += 0.15f;
                            h.AbilityDamageBonus += 0.1f;
                        });
                case HeroClass.Archer:
                    return !pickFirst
                        ? MakeClassOffer(LocalizedText.BcH(), LocalizedText.Bch(), LocalizedText.Uc(), 1, h =>
                        {
                            h.BonusRegen += 0.1f;
                            h.RangeFlat += 150f;
                        })
                        : MakeClassOffer(LocalizedText.BcI(), LocalizedText.Bci(), LocalizedText.dN(), 1, h =>
                        {
                            h.ForkCount++;
                            h.AttackSpeedMult += 0.08f;
                        });
                case HeroClass.Shadow:
                    return !pickFirst
                        ? MakeClassOffer(LocalizedText.BcJ(), LocalizedText.Bcj(), LocalizedText.UF(), 0, h =>
                        {
                            h.BonusRegen += 0.12f;
                            h.ManaCostMultiplier += 0.12f;
                        })
                        : MakeClassOffer(LocalizedText.BcK(), LocalizedText.Bck(), LocalizedText.WY(), 0, h =>
                        {
                            h.DamageMult += 0.2f;
                            h.RegenPerHit++;
                        });
                case HeroClass.Assassin:
                    return !pickFirst
                        ? MakeClassOffer(LocalizedText.BcL(), LocalizedText.Bcl(), LocalizedText.UP(), 0, h =>
                        {
                            h.ManaCostMultiplier += 0.15f;
                            h.AttackSpeedMult += 0.12f;
                        })
                        : MakeClassOffer(LocalizedText.BcM(), LocalizedText.Bcm(), LocalizedText.UF(), 0, h =>
                        {
                            h.DamageMult += 0.2f;
                            h.BonusRegen += 0.1f;
                        });
                default:
                    return !pickFirst
                        ? MakeClassOffer(LocalizedText.wO(), LocalizedText.BcN(), LocalizedText.Ur(), 0, h =>
                        {
                            h.AttackSpeedMult += 0.15f;
                            h.BerserkerStacks++;
                        })
                        : MakeClassOffer(LocalizedText.Bcn(), LocalizedText.BcO(), LocalizedText.Va(), 2, h =>
                        {
                            h.DamageMult += 0.2f;
                            h.DamageMultiplier += 0.1f;
                        });
            }

            // The effect is deferred into ApplyModifier and runs only on pick. The class label is
            // taken from the hero captured at build time, and each upgrade is wrapped by
            // AttachLevelHandler with its track number.
            Offer MakeClassOffer(string title, string description, string flavor, int tier, Action<Hero> effect)
            {
                return AttachLevelHandler(CreateOffer(Variant.Option5, title, description + LocalizedText.Bde(), flavor,
                    () => ApplyModifier(effect), OfferRarity.a, GetClassLabel(hero.Class()), null), tier);
            }
        }

        private static string GetClassLabel(HeroClass heroClass)
        {
            switch (heroClass)
            {
                case HeroClass.Tank:
                    return LocalizedText.Bco();
                case HeroClass.Holy:
                    return LocalizedText.BcP();
                case HeroClass.Archer:
                    return LocalizedText.Bcp();
                case HeroClass.Shadow:
                    return LocalizedText.BcQ();
                case HeroClass.Assassin:
                    return LocalizedText.Bcq();
                default:
                    return LocalizedText.BcR();
            }
        }

        /// <summary>
        /// The trophy of the last slain boss, while one is pending. Null otherwise.
        /// </summary>
        internal static Offer PickMonsterOffer()
        {
            // Nothing is offered unless a trophy is pending and a boss index has been recorded.
            // Negative indices are rejected before the enum cast.
            if (!TrialManager.TrophyPending || TrialManager.LastSlainBoss < 0)
            {
                return null;
            }

            // Values that match no named case fall to the default trophy.
            BossAttacks.Quality boss = (BossAttacks.Quality)TrialManager.LastSlainBoss;
            string bossName = BossAttacks.a(boss);

            switch (boss)
            {
                case BossAttacks.Quality.LowAlt:
                    return MakeTrophyOffer(LocalizedText.Bcr(), LocalizedText.BcS(), 2, h =>
                    {
                        h.BrandStacks += 3;
                        h.BonusHealth += 10;
                    });
                case BossAttacks.Quality.Medium:
                    return MakeTrophyOffer(LocalizedText.Bcs(), LocalizedText.BcT(), 2, h =>
                    {
                        // FrostLevel stops at 3, while the mana multiplier part of this trophy
                        // still applies on every pick.
                        if (h.FrostLevel < 3)
                        {
                            h.FrostLevel++;
                        }
                        h.ManaCostMultiplier += 0.1f;
                    });
                case BossAttacks.Quality.MediumAlt:
                    return MakeTrophyOffer(LocalizedText.Bct(), LocalizedText.BcU(), 0, h =>
                    {
                        h.RegenPerHit += 2;
                        h.ManaCostMultiplier += 0.15f;
                    });
                case BossAttacks.Quality.High:
                    return MakeTrophyOffer(LocalizedText.Bcu(), LocalizedText.BcV(), 2, h =>
                    {
                        h.DamageMultiplier += 0.25f;
                        h.RegenPct += 0.005f;
                    });
                case BossAttacks.Quality.Ultra:
                    return MakeTrophyOffer(LocalizedText.Bcv(), LocalizedText.BcW(), 1, h =>
                    {
                        h.AbilityDamageBonus += 0.25f;
                        h.EchoCast = true;
                    });
                case BossAttacks.Quality.HighAlt:
                    return MakeTrophyOffer(LocalizedText.Bcw(), LocalizedText.BcX(), 0, h =>
                    {
                        h.DamageMult += 0.3f;
                        h.DamageMultiplier += 0.3f;
                        h.BonusRegen += 0.1f;
                    });
                default:
                    return MakeTrophyOffer(LocalizedText.Bcx(), LocalizedText.BcY(), 0, h =>
                    {
                        h.DamageMult += 0.25f;
                        h.BrandStacks += 2;
                    });
            }

            // bossName, computed once above, is used as the flavor text. Each trophy advances the
            // track passed with it.
            Offer MakeTrophyOffer(string title, string description, int tier, Action<Hero> effect)
            {
                return AttachLevelHandler(CreateOffer(Variant.Option6, title, description, bossName,
                    () => ApplyModifier(effect), OfferRarity.B, LocalizedText.BdF(), MonsterAccent), tier);
            }
        }

        /// <summary>A random unlock whose condition the hero meets and that isn't owned yet; null if none.</summary>
        internal static Offer PickUpgradeOffer(Random random)
        {
            Hero hero = MainGame.Instance().GetScreen();
            if (hero == null)
            {
                return null;
            }

            // An entry qualifies only if its Condition holds for the hero and HasHeroFlag reports
            // its Kind as not yet owned.
            List<UpgradeDefinition> candidates = new List<UpgradeDefinition>();
            foreach (UpgradeDefinition upgrade in Upgrades)
            {
                if (upgrade.Condition(hero) && !hero.HasHeroFlag(upgrade.Kind))
                {
                    candidates.Add(upgrade);
                }
            }
            if (candidates.Count == 0)
            {
                return null;
            }

            UpgradeDefinition chosen = candidates[random.Next(candidates.Count)];
            // The entry's Description is used as the offer title and its Hint as the description,
            // while Title appears only in the tag and in the track lookup.
            return AttachLevelHandler(CreateOffer(Variant.Option3, chosen.Description, chosen.Hint, chosen.Flavor,
                    () =>
                    {
                        // The hero is read again at pick time, and the pick does nothing if there
                        // is none.
                        Hero current = MainGame.Instance().GetScreen();
                        if (current == null)
                        {
                            return;
                        }
                        // The Kind value is ORed into Evolved, and stats are recalculated so that
                        // the change takes effect.
                        current.Evolved |= (int)chosen.Kind;
                        current.RecalculateStats();
                        current.SetCharging(true);
                    },
                    OfferRarity.B, LocalizedText.Bcy() + chosen.Title.ToUpperInvariant(), UpgradeAccent),
                GetTierIndex(chosen.Title));
        }

        /// <summary>Offers to give up a random carried item with a trait; null if none qualifies.</summary>
        internal static Offer PickBlessingOffer(Random random)
        {
            Hero hero = MainGame.Instance().GetScreen();
            // No offer is made for a missing or dead hero.
            if (hero == null || hero.IsDead())
            {
                return null;
            }

            List<Item> candidates = new List<Item>();
            foreach (Item item in hero.Allies)
            {
                // An item qualifies only if it is non-null, p() is false, k() is nonzero, and
                // Core.IsMinorTrait rejects k(). The same k() value supplies the trait name and
                // text.
                if (item != null && !item.p() && item.k() != 0 && !Core.IsMinorTrait(item.k()))
                {
                    candidates.Add(item);
                }
            }
            if (candidates.Count == 0)
            {
                return null;
            }

            // The chosen item is captured, and the pick callback later tries to remove this same
            // instance.
            Item chosen = candidates[random.Next(candidates.Count)];
            string traitName = Core.TraitName(chosen.k());
            Offer offer = CreateOffer(Variant.Option4, LocalizedText.BcZ() + traitName,
                traitName + LocalizedText.Bcz() + Core.LocalizedTraitText(chosen.k()), null,
                () =>
                {
                    MainGame game = MainGame.Instance();
                    Hero current = game.GetScreen();
                    if (current == null)
                    {
                        return;
                    }
                    // On success, the callback reports the removal, plays effects only for a
                    // living hero, and then calls game.StopArena. On failure it adds a different
                    // message and leaves the arena running.
                    if (current.TryRemoveItem(chosen))
                    {
                        game.Messages.Add(LocalizedText.BvX() + chosen.b() + LocalizedText.Bvx() + traitName + LocalizedText.BvY());
                        if (!current.IsDead())
                        {
                            game.Particles()?.SpawnImplosion(current.Position, 420f, 40, BlessingAccent);
                            FloatingText.A(LocalizedText.Bvy(), traitName.ToUpperInvariant() + LocalizedText.BvZ(),
                                current.Position + new Vector2(0f, -210f), BlessingAccent, false, false, null, false, false, 1.7f, false, 0f);
                        }
                        game.StopArena();
                    }
                    else
                    {
                        game.Messages.Add(LocalizedText.BvX() + chosen.b() + LocalizedText.Bvz());
                    }
                    // One LogTimes entry is added for whichever message was added.
                    game.LogTimes.Add(0f);
                },
                OfferRarity.B, LocalizedText.BDA(), BlessingAccent);
            // sur is set from the chosen item's A() before the detail block is filled.
            offer.sur = chosen.A();
            return WithDetail(offer, LocalizedText.BDa(), chosen.b(), LocalizedText.BDB(), BlessingDetailColor);
        }

        /// <summary>Offers a random stage-range pick relative to the current stage; null if out of bounds.</summary>
        internal static Offer PickStatRangeOffer(Random random)
        {
            MainGame game = MainGame.Instance();
            // No offer is made without a camera, because the pick callback places through
            // camera.A.
            if (game.camera == null)
            {
                return null;
            }

            // Both ends are offsets from the current stage, which has a minimum of 1. For example,
            // stage 7 with the second template gives 9 and 11.
            int stageNumber = Math.Max(1, game.currentStage);
            TierDefinition definition = TierDefinitions[random.Next(TierDefinitions.Length)];
            int minStat = stageNumber + definition.StartOffset;
            int maxStat = stageNumber + definition.EndOffset;
            // If Bounds.A returns true for either end, no offer is made.
            if (Bounds.A(minStat) || Bounds.A(maxStat))
            {
                return null;
            }

            string startLabel = Ambience.a(definition.StartRank);
            string endLabel = Ambience.a(definition.EndRank);
            string description;
            // Different ranks embed a rank label for each end. Equal ranks state the range once
            // and add a single label.
            if (definition.StartRank != definition.EndRank)
            {
                description = definition.Detail + LocalizedText.BDb() + minStat + LocalizedText.BDC() + startLabel
                    + LocalizedText.BDc() + maxStat + LocalizedText.BDC() + endLabel + LocalizedText.BDD();
            }
            else
            {
                description = definition.Detail + LocalizedText.BDd() + minStat + LocalizedText.BDE() + maxStat
                    + LocalizedText.BDe() + startLabel + LocalizedText.BDF();
            }

            // minStat, maxStat and the template are captured now, so a later pick uses the values
            // computed at build time even if the stage has changed.
            return CreateOffer(Variant.Option7, definition.Name, description, definition.Summary, () =>
                {
                    MainGame current = MainGame.Instance();
                    // Both placements are attempted independently, each with its own rank, before
                    // their results are combined.
                    bool placedMin = current.camera.A(minStat, definition.StartRank);
                    bool placedMax = current.camera.A(maxStat, definition.EndRank);
                    string message;
                    // The failure message is used only when both calls return false. If either
                    // call succeeds, the message includes the range.
                    if (!(placedMin | placedMax))
                    {
                        message = LocalizedText.BWA() + definition.Name + LocalizedText.BWa();
                    }
                    else
                    {
                        message = LocalizedText.BWA() + definition.Name + LocalizedText.BWB() + minStat
                            + LocalizedText.BDE() + maxStat + LocalizedText.gi();
                    }
                    current.Messages.Add(message);
                    current.LogTimes.Add(0f);
                },
                OfferRarity.a, LocalizedText.BDf(), StatRangeAccent);
        }

        /// <summary>
        /// One entry of the Upgrades table. Condition is called with the current hero, and Kind is
        /// cast to int when ORed into Evolved.
        /// </summary>
        private struct UpgradeDefinition
        {
            public PixelFlags Kind;
            public string Title;
            public string Description;
            public string Hint;
            public string Flavor;
            public Func<Hero, bool> Condition;
        }

        /// <summary>
        /// One stage-range template. The Offsets are added to the current stage number, and each
        /// Rank is passed with its computed stage to Ambience.a for the label and to camera.A on
        /// pick.
        /// </summary>
        private struct TierDefinition
        {
            public string Name;
            public string Summary;
            public string Detail;
            public Selection StartRank;
            public int StartOffset;
            public Selection EndRank;
            public int EndOffset;
        }
    }
}
