/*
 * Defines the fixed upgrade lists for every HeroClass and simple lookups over them. LevelUpgrades
 * holds stat-bearing upgrades, whose growth rates Upgrade derives at construction. SpecialUpgrades
 * holds flagged upgrades with zero stats and a Direction kind. The lookup methods only read these
 * two static lists and hand out the shared Upgrade instances rather than copies, so a caller that
 * changes a field on one changes it for every later caller.
 */
using System.Collections.Generic;
using App.Strings;
using EvvaBex;

namespace Core {
    /// <summary>
    /// LevelUpgrades is grouped in hero blocks, not sorted by Level. The entries with IsRare = true
    /// all unlock at Level 6 with base cooldowns from 60 to 90, which Tier puts at 2. The Holy
    /// Category.e entry gets only a 0.04 cooldown reduction from DeriveGrowth, so its Summary lists
    /// that single part.
    /// </summary>
    public static class UpgradeCatalog {
        /// <summary>
        /// Yields lazily: every LevelUpgrades entry in list order, then every SpecialUpgrades
        /// entry. Changing either list while enumerating makes the List enumerator throw.
        /// </summary>
        public static IEnumerable<Upgrade> AllUpgrades() {
            foreach (var upgrade in LevelUpgrades) yield return upgrade;
            // Specials are yielded as stored, with no WithLevel call and no hero filter.
            foreach (var special in SpecialUpgrades) yield return special;
        }

        /// <summary>
        /// Filters only LevelUpgrades, so a hero's special upgrades are left out;
        /// SpecialUpgradesFor returns those. The result is in catalog order, not ordered by Level,
        /// so Tank's level 60 entry comes before its level 35 entry.
        /// </summary>
        public static List<Upgrade> UpgradesFor(HeroClass hero) {
            var result = new List<Upgrade>();
            // Each upgrade is tested once against Hero, so it appears at most once and keeps its
            // catalog position.
            foreach (var upgrade in LevelUpgrades) if (upgrade.Hero == hero) result.Add(upgrade);
            // The returned list is new on every call, so adding or removing items leaves
            // LevelUpgrades untouched, though the Upgrade objects inside it are shared.
            return result;
        }

        /// <summary>
        /// Each entry passes name, description and details keys, then hero, unlock Level, base
        /// cooldown, Category, damage, range and duration. The object initializer runs after the
        /// constructor has derived growth, so RangeGrowth = 0f or DurationGrowth = 0f here replaces
        /// the derived rate, and WithLevel keeps it. For example, the Tank Category.q entry with
        /// range 320 would get a 0.03 range rate, which is forced back to 0. Zero stats drop their
        /// rates: the Warrior Category.Q entry, with only duration 8, grows duration at 0.05 and
        /// cooldown at 0.02.
        /// </summary>
        public static readonly List<Upgrade> LevelUpgrades = new List<Upgrade> {
            new Upgrade(StringTable.aG(), StringTable.ag(), StringTable.QP(), HeroClass.Archer, 1, 6f, Category.A, 4f, 0f, 0f) {
            },
            new Upgrade(StringTable.Qp(), StringTable.QQ(), StringTable.Qq(), HeroClass.Archer, 15, 20f, Category.d, 0.8f, 0f, 8f) {
            },
            new Upgrade(StringTable.QR(), StringTable.Qr(), StringTable.QS(), HeroClass.Archer, 35, 14f, Category.B, 2f, 320f, 4f) {
            },
            new Upgrade(StringTable.ak(), StringTable.aL(), StringTable.Qs(), HeroClass.Archer, 60, 12f, Category.c, 5f, 0f, 3f) {
            },
            new Upgrade(StringTable.U(), StringTable.QT(), StringTable.Qt(), HeroClass.Tank, 1, 18f, Category.q, 1f, 320f, 6f) {
                RangeGrowth = 0f,
            },
            new Upgrade(StringTable.QU(), StringTable.Qu(), StringTable.QV(), HeroClass.Tank, 15, 10f, Category.R, 3f, 280f, 0f) {
            },
            new Upgrade(StringTable.X(), StringTable.x(), StringTable.Qv(), HeroClass.Tank, 60, 20f, Category.E, 250f, 0f, 10f) {
            },
            new Upgrade(StringTable.QW(), StringTable.Qw(), StringTable.QX(), HeroClass.Tank, 35, 10f, Category.r, 0.02f, 500f, 1.5f) {
            },
            new Upgrade(StringTable.aA(), StringTable.Qx(), StringTable.QY(), HeroClass.Holy, 1, 6f, Category.V, 3f, 0f, 0f) {
            },
            new Upgrade(StringTable.Qy(), StringTable.QZ(), StringTable.Qz(), HeroClass.Holy, 15, 12f, Category.C, 2.5f, 300f, 0f) {
            },
            new Upgrade(StringTable.qA(), StringTable.I(), StringTable.qa(), HeroClass.Holy, 35, 16f, Category.B, 3f, 340f, 5f) {
            },
            new Upgrade(StringTable.ab(), StringTable.qB(), StringTable.qb(), HeroClass.Holy, 60, 45f, Category.e, 1f, 0f, 0f) {
            },
            new Upgrade(StringTable.ae(), StringTable.qC(), StringTable.qc(), HeroClass.Holy, 85, 30f, Category.a, 6f, 360f, 0f) {
            },
            new Upgrade(StringTable.y(), StringTable.Z(), StringTable.qD(), HeroClass.Tank, 10, 20f, Category.f, 0f, 500f, 4f) {
                AltName = StringTable.qd(),
            },
            new Upgrade(StringTable.v(), StringTable.W(), StringTable.qE(), HeroClass.Tank, 45, 15f, Category.G, 2f, 320f, 1.5f) {
                AltName = StringTable.qe(),
            },
            new Upgrade(StringTable.qF(), StringTable.qf(), StringTable.qG(), HeroClass.Tank, 70, 30f, Category.S, 0.03f, 300f, 10f) {
                AltName = StringTable.qg(), RangeGrowth = 0f,
            },
            new Upgrade(StringTable.aD(), StringTable.qH(), StringTable.qh(), HeroClass.Holy, 10, 18f, Category.H, 0.5f, 300f, 6f) {
                AltName = StringTable.qI(),
            },
            new Upgrade(StringTable.qi(), StringTable.qJ(), StringTable.qj(), HeroClass.Holy, 45, 32f, Category.v, 0.5f, 0f, 8f) {
                AltName = StringTable.qK(),
            },
            new Upgrade(StringTable.qk(), StringTable.qL(), StringTable.ql(), HeroClass.Holy, 70, 24f, Category.V, 1.5f, 0f, 0f) {
                AltName = StringTable.qM(),
            },
            new Upgrade(StringTable.aJ(), StringTable.aj(), StringTable.qm(), HeroClass.Archer, 10, 16f, Category.i, 1.5f, 280f, 0f) {
                AltName = StringTable.qN(),
            },
            new Upgrade(StringTable.ah(), StringTable.aI(), StringTable.qn(), HeroClass.Archer, 45, 14f, Category.J, 3f, 0f, 0f) {
                AltName = StringTable.qO(),
            },
            new Upgrade(StringTable.qo(), StringTable.qP(), StringTable.qp(), HeroClass.Archer, 70, 20f, Category.j, 0.4f, 280f, 2f) {
                AltName = StringTable.qQ(),
            },
            new Upgrade(StringTable.an(), StringTable.aO(), StringTable.qq(), HeroClass.Shadow, 1, 5f, Category.K, 1.25f, 220f, 0f) {
                AltName = StringTable.qR(),
            },
            new Upgrade(StringTable.aM(), StringTable.am(), StringTable.qr(), HeroClass.Shadow, 15, 10f, Category.k, 1.4f, 0f, 0f) {
                AltName = StringTable.qS(),
            },
            new Upgrade(StringTable.qs(), StringTable.qT(), StringTable.qt(), HeroClass.Shadow, 35, 20f, Category.L, 4f, 0f, 2f) {
                AltName = StringTable.qU(),
            },
            new Upgrade(StringTable.qu(), StringTable.qV(), StringTable.qv(), HeroClass.Shadow, 60, 16f, Category.l, 5f, 340f, 0f) {
                AltName = StringTable.qW(),
            },
            new Upgrade(StringTable.qw(), StringTable.qX(), StringTable.qx(), HeroClass.Shadow, 10, 12f, Category.M, 2f, 500f, 0f) {
                AltName = StringTable.qY(),
            },
            new Upgrade(StringTable.aP(), StringTable.ap(), StringTable.qy(), HeroClass.Shadow, 45, 14f, Category.m, 3f, 0f, 2.5f) {
                AltName = StringTable.qZ(), DurationGrowth = 0f,
            },
            new Upgrade(StringTable.aq(), StringTable.aR(), StringTable.qz(), HeroClass.Shadow, 70, 30f, Category.N, 1.5f, 420f, 3f) {
                AltName = StringTable.RA(),
            },
            new Upgrade(StringTable.at(), StringTable.aU(), StringTable.Ra(), HeroClass.Warrior, 1, 7f, Category.n, 2.5f, 260f, 0.7f) {
                AltName = StringTable.QW(),
            },
            new Upgrade(StringTable.aS(), StringTable.RB(), StringTable.Rb(), HeroClass.Warrior, 10, 14f, Category.O, 0.8f, 250f, 3f) {
                AltName = StringTable.QR(),
            },
            new Upgrade(StringTable.aV(), StringTable.av(), StringTable.RC(), HeroClass.Warrior, 15, 16f, Category.o, 0.4f, 420f, 6f) {
                AltName = StringTable.U(),
            },
            new Upgrade(StringTable.Rc(), StringTable.RD(), StringTable.Rd(), HeroClass.Warrior, 35, 12f, Category.F, 2f, 220f, 0f) {
                AltName = StringTable.qS(),
            },
            new Upgrade(StringTable.aw(), StringTable.RE(), StringTable.Re(), HeroClass.Warrior, 45, 15f, Category.P, 6f, 0f, 0f) {
                AltName = StringTable.QU(),
            },
            new Upgrade(StringTable.RF(), StringTable.Rf(), StringTable.RG(), HeroClass.Warrior, 60, 18f, Category.p, 2f, 520f, 2f) {
                AltName = StringTable.qe(),
            },
            new Upgrade(StringTable.Rg(), StringTable.RH(), StringTable.Rh(), HeroClass.Warrior, 70, 30f, Category.Q, 0f, 0f, 8f) {
                AltName = StringTable.qd(),
            },
            new Upgrade(StringTable.RI(), StringTable.Ri(), StringTable.RJ(), HeroClass.Tank, 6, 75f, Category.s, 3f, 700f, 6f) {
                AltName = StringTable.Rj(), IsRare = true,
            },
            new Upgrade(StringTable.RK(), StringTable.Rk(), StringTable.RL(), HeroClass.Holy, 6, 90f, Category.T, 4f, 500f, 4f) {
                AltName = StringTable.qM(), IsRare = true,
            },
            new Upgrade(StringTable.Rl(), StringTable.RM(), StringTable.Rm(), HeroClass.Archer, 6, 60f, Category.t, 1f, 0f, 6f) {
                AltName = StringTable.qN(), IsRare = true,
            },
            new Upgrade(StringTable.RN(), StringTable.Rn(), StringTable.RO(), HeroClass.Shadow, 6, 80f, Category.U, 0.5f, 420f, 10f) {
                AltName = StringTable.qI(), IsRare = true,
            },
            new Upgrade(StringTable.Ro(), StringTable.RP(), StringTable.Rp(), HeroClass.Warrior, 6, 70f, Category.u, 0.05f, 300f, 8f) {
                AltName = StringTable.qg(), IsRare = true,
            },
        };

        /// <summary>
        /// The same filter as UpgradesFor, but over SpecialUpgrades only. Entries come back in list
        /// order, and a hero with no specials gets an empty list, never null.
        /// </summary>
        public static List<Upgrade> SpecialUpgradesFor(HeroClass hero) {
            var result = new List<Upgrade>();
            // Matches on Hero alone; Level and Kind play no part in the selection.
            foreach (var upgrade in SpecialUpgrades) if (upgrade.Hero == hero) result.Add(upgrade);
            return result;
        }

        /// <summary>
        /// Compares only the raw Name, using string equality, and returns the first match from
        /// LevelUpgrades, or null when nothing matches. Special upgrades are never found here, and
        /// AltName is not consulted, so the text DisplayName produces is not a valid key.
        /// </summary>
        public static Upgrade FindByName(string name) {
            // The loop stops at the first equal Name, so if two entries shared a Name, the later
            // one could not be reached through this method.
            foreach (var upgrade in LevelUpgrades) if (upgrade.Name == name) return upgrade;
            return null;
        }

        /// <summary>
        /// Every entry is flagged special with Category.A, zero cooldown and zero stats. Their
        /// growth therefore stays zero, WithLevel returns the entry itself, Tier is 2 and Summary
        /// shows the fixed special text. The Direction passed as Kind repeats across heroes, for
        /// example Direction.C for one Holy and one Warrior entry, so Kind alone does not pick out
        /// a single entry; it needs pairing with Hero. Level still varies from 1 to 40, though Tier
        /// ignores it for these entries.
        /// </summary>
        public static readonly List<Upgrade> SpecialUpgrades = new List<Upgrade> {
            new Upgrade(StringTable.RQ(), StringTable.Rq(), StringTable.RR(), HeroClass.Tank, 1, 0f, Category.A, 0f, 0f, 0f, true, Direction.m),
            new Upgrade(StringTable.Rr(), StringTable.RS(), StringTable.Rs(), HeroClass.Tank, 1, 0f, Category.A, 0f, 0f, 0f, true, Direction.B),
            new Upgrade(StringTable.RT(), StringTable.Rt(), StringTable.RU(), HeroClass.Tank, 1, 0f, Category.A, 0f, 0f, 0f, true, Direction.b),
            new Upgrade(StringTable.Ru(), StringTable.RV(), StringTable.Rv(), HeroClass.Holy, 1, 0f, Category.A, 0f, 0f, 0f, true, Direction.C),
            new Upgrade(StringTable.RW(), StringTable.Rw(), StringTable.RX(), HeroClass.Holy, 1, 0f, Category.A, 0f, 0f, 0f, true, Direction.c),
            new Upgrade(StringTable.Rx(), StringTable.RY(), StringTable.Ry(), HeroClass.Holy, 1, 0f, Category.A, 0f, 0f, 0f, true, Direction.D),
            new Upgrade(StringTable.RZ(), StringTable.Rz(), StringTable.rA(), HeroClass.Archer, 1, 0f, Category.A, 0f, 0f, 0f, true, Direction.d),
            new Upgrade(StringTable.ra(), StringTable.rB(), StringTable.rb(), HeroClass.Archer, 1, 0f, Category.A, 0f, 0f, 0f, true, Direction.E),
            new Upgrade(StringTable.rC(), StringTable.rc(), StringTable.rD(), HeroClass.Archer, 1, 0f, Category.A, 0f, 0f, 0f, true, Direction.e),
            new Upgrade(StringTable.rd(), StringTable.rE(), StringTable.re(), HeroClass.Tank, 5, 0f, Category.A, 0f, 0f, 0f, true, Direction.F) {
                AltName = StringTable.qg(),
            },
            new Upgrade(StringTable.rF(), StringTable.rf(), StringTable.rG(), HeroClass.Tank, 20, 0f, Category.A, 0f, 0f, 0f, true, Direction.f) {
                AltName = StringTable.Rj(),
            },
            new Upgrade(StringTable.rg(), StringTable.rH(), StringTable.rh(), HeroClass.Tank, 40, 0f, Category.A, 0f, 0f, 0f, true, Direction.G) {
                AltName = StringTable.qO(),
            },
            new Upgrade(StringTable.rI(), StringTable.ri(), StringTable.rJ(), HeroClass.Holy, 5, 0f, Category.A, 0f, 0f, 0f, true, Direction.N) {
                AltName = StringTable.qK(),
            },
            new Upgrade(StringTable.rj(), StringTable.rK(), StringTable.rk(), HeroClass.Holy, 20, 0f, Category.A, 0f, 0f, 0f, true, Direction.n) {
                AltName = StringTable.qM(),
            },
            new Upgrade(StringTable.rL(), StringTable.rl(), StringTable.rM(), HeroClass.Holy, 30, 0f, Category.A, 0f, 0f, 0f, true, Direction.O) {
                AltName = StringTable.rm(),
            },
            new Upgrade(StringTable.rN(), StringTable.rn(), StringTable.rO(), HeroClass.Holy, 40, 0f, Category.A, 0f, 0f, 0f, true, Direction.h) {
                AltName = StringTable.qN(),
            },
            new Upgrade(StringTable.ro(), StringTable.rP(), StringTable.rp(), HeroClass.Archer, 5, 0f, Category.A, 0f, 0f, 0f, true, Direction.I) {
                AltName = StringTable.qI(),
            },
            new Upgrade(StringTable.rQ(), StringTable.rq(), StringTable.rR(), HeroClass.Archer, 20, 0f, Category.A, 0f, 0f, 0f, true, Direction.i) {
                AltName = StringTable.qK(),
            },
            new Upgrade(StringTable.rr(), StringTable.rS(), StringTable.rs(), HeroClass.Archer, 40, 0f, Category.A, 0f, 0f, 0f, true, Direction.J) {
                AltName = StringTable.qQ(),
            },
            new Upgrade(StringTable.rT(), StringTable.rt(), StringTable.rU(), HeroClass.Shadow, 1, 0f, Category.A, 0f, 0f, 0f, true, Direction.j) {
                AltName = StringTable.ru(),
            },
            new Upgrade(StringTable.rV(), StringTable.rv(), StringTable.rW(), HeroClass.Shadow, 1, 0f, Category.A, 0f, 0f, 0f, true, Direction.K) {
                AltName = StringTable.rw(),
            },
            new Upgrade(StringTable.rX(), StringTable.rx(), StringTable.rY(), HeroClass.Shadow, 1, 0f, Category.A, 0f, 0f, 0f, true, Direction.k) {
                AltName = StringTable.ry(),
            },
            new Upgrade(StringTable.rZ(), StringTable.rz(), StringTable.SA(), HeroClass.Shadow, 5, 0f, Category.A, 0f, 0f, 0f, true, Direction.L) {
                AltName = StringTable.Sa(),
            },
            new Upgrade(StringTable.SB(), StringTable.Sb(), StringTable.SC(), HeroClass.Shadow, 20, 0f, Category.A, 0f, 0f, 0f, true, Direction.l) {
                AltName = StringTable.Sc(),
            },
            new Upgrade(StringTable.SD(), StringTable.Sd(), StringTable.SE(), HeroClass.Shadow, 40, 0f, Category.A, 0f, 0f, 0f, true, Direction.M) {
                AltName = StringTable.Se(),
            },
            new Upgrade(StringTable.SF(), StringTable.Sf(), StringTable.SG(), HeroClass.Warrior, 1, 0f, Category.A, 0f, 0f, 0f, true, Direction.C) {
                AltName = StringTable.ru(),
            },
            new Upgrade(StringTable.Sg(), StringTable.SH(), StringTable.RU(), HeroClass.Warrior, 1, 0f, Category.A, 0f, 0f, 0f, true, Direction.b) {
                AltName = StringTable.RT(),
            },
            new Upgrade(StringTable.Sh(), StringTable.SI(), StringTable.Si(), HeroClass.Warrior, 1, 0f, Category.A, 0f, 0f, 0f, true, Direction.E) {
                AltName = StringTable.rw(),
            },
            new Upgrade(StringTable.SJ(), StringTable.Sj(), StringTable.SK(), HeroClass.Warrior, 5, 0f, Category.A, 0f, 0f, 0f, true, Direction.B) {
                AltName = StringTable.Rr(),
            },
            new Upgrade(StringTable.Sk(), StringTable.SL(), StringTable.Sl(), HeroClass.Warrior, 20, 0f, Category.A, 0f, 0f, 0f, true, Direction.f) {
                AltName = StringTable.rm(),
            },
            new Upgrade(StringTable.SM(), StringTable.Sm(), StringTable.SN(), HeroClass.Warrior, 40, 0f, Category.A, 0f, 0f, 0f, true, Direction.i) {
                AltName = StringTable.ra(),
            },
        };
    }
}
