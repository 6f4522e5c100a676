/*
 * Builds the tooltip text for one stat key of the current actor. FormatStat checks the key against
 * a fixed sequence of StringTable entries, and the first match wins. It returns table fragments
 * joined together, many of them around a number. That number is usually scaled from the actor's
 * Damage() value, or else comes from other queries on the actor. A missing actor, a null key or an
 * unmatched key all fall through to StringTable.t(). Nothing is stored between calls, so each call
 * reads Actor and queries it again.
 */
using System;
using App.Rendering;
using App.Strings;

namespace Hud;

internal partial class TooltipRenderer
{
    /// <summary>
    /// Keys are compared with string ==, which is an ordinal, case-sensitive value comparison, so u
    /// must match a table entry exactly.
    /// </summary>
    private string FormatStat(string u)
    {
        // Actor is read once, and every branch below uses this same reference v.
        Building v = Actor;
        if (v == null)
        {
            // Returning here means Damage() is never called when there is no actor.
            return StringTable.t();
        }
        // w is read before the null-key check, so Damage() is still called when the key is null.
        long w = v.Damage();
        if (u == null)
        {
            return StringTable.t();
        }

        // All values except the ChargeStacks, bk, Streak (divided form) and Level2 ones go through this one
        // format string, so one change to DO() applies across the tooltip.
        string Number(long value) => value.ToString(StringTable.DO());

        // Branches are tested top to bottom, so if two table entries held the same text, only the
        // earlier branch could ever return.
        if (u == StringTable.aJL())
        {
            return StringTable.BGG();
        }
        if (u == StringTable.aJN())
        {
            return StringTable.BGg() + Number(w) + StringTable.BGH();
        }
        if (u == StringTable.adj())
        {
            // The float product is truncated toward zero and then floored at 1. For example, w =
            // 10 gives 1.5 and shows 1, while w = 5 gives 0.75, truncates to 0 and is raised to 1.
            return StringTable.bm() + Number(Math.Max(1L, (long)(w * 0.15f))) + StringTable.BGh();
        }
        if (u == StringTable.ade())
        {
            // There is no floor here, so for w = 1 the value 0.75 truncates and shows as 0.
            return Number((long)(w * 0.75f)) + StringTable.BGI();
        }
        if (u == StringTable.aJl())
        {
            return StringTable.BGi();
        }
        if (u == StringTable.adK())
        {
            return StringTable.BGJ();
        }
        if (u == StringTable.aEw())
        {
            return StringTable.BGj() + Number(Math.Max(1L, (long)(w * 0.5f))) + StringTable.BGK();
        }
        if (u == StringTable.adL())
        {
            return StringTable.BGk();
        }
        if (u == StringTable.adk())
        {
            return StringTable.BGL();
        }
        if (u == StringTable.aDz())
        {
            return StringTable.BGl();
        }
        if (u == StringTable.adl())
        {
            return StringTable.BGM();
        }
        if (u == StringTable.adn())
        {
            // Integer division rounds down before the floor applies. For example, w = 10 shows 3,
            // and w = 2 gives 0, which is raised to 1.
            return StringTable.BGm() + Number(Math.Max(1L, w / 3L)) + StringTable.BGN();
        }
        if (u == StringTable.adN())
        {
            return StringTable.BGn() + Number(Math.Max(1L, w / 2L)) + StringTable.BGO();
        }
        if (u == StringTable.adm())
        {
            return StringTable.BGo();
        }
        if (u == StringTable.adM())
        {
            return StringTable.BGP();
        }
        if (u == StringTable.adq())
        {
            return StringTable.BGp() + Number(Math.Max(1L, w / 2L)) + StringTable.BGQ();
        }
        if (u == StringTable.adp())
        {
            // For example, w = 4 gives 4 / 5 = 0, which shows as 1, and w = 12 shows 2.
            return StringTable.bm() + Number(Math.Max(1L, w / 5L)) + StringTable.BGq();
        }
        if (u == StringTable.adQ())
        {
            return StringTable.BGR();
        }
        if (u == StringTable.adP())
        {
            // ChargeStacks uses its default ToString rather than DO(), so its digits may be
            // grouped differently from the other numbers.
            return StringTable.BGr() + v.ChargeStacks.ToString() + StringTable.BGS();
        }
        if (u == StringTable.aJJ())
        {
            return Number(w) + StringTable.BGs();
        }
        if (u == StringTable.adW())
        {
            return StringTable.BGT();
        }
        if (u == StringTable.adw())
        {
            return StringTable.BGt();
        }
        if (u == StringTable.adv())
        {
            return StringTable.BGU();
        }
        if (u == StringTable.aJj())
        {
            // These multiply in long arithmetic before formatting. For example, w = 40 shows 80 in
            // this branch and 200 in the adF branch below.
            return Number(w * 2L) + StringTable.BGu();
        }
        if (u == StringTable.adF())
        {
            return Number(w * 5L) + StringTable.BGV();
        }
        if (u == StringTable.aJi())
        {
            return StringTable.bm() + Number(v.EnergyRegen()) + StringTable.BGv();
        }
        if (u == StringTable.aJh())
        {
            // The tick value is scaled by 0.1 and truncated with no floor. For example, 25 gives
            // 2, and any value under 10 shows 0.
            return StringTable.bm() + Number((long)(v.NextActionTick() * 0.1f)) + StringTable.BGW();
        }
        if (u == StringTable.aJI())
        {
            // GetNearbyAllyCount() is called twice, and both numbers use default formatting. For
            // example, 3 allies produce "30" for the first number and "3" for the second.
            return StringTable.bm() + (v.GetNearbyAllyCount() * 10).ToString() + StringTable.BGw() + v.GetNearbyAllyCount().ToString() + StringTable.BGX();
        }
        if (u == StringTable.adI())
        {
            return StringTable.BGx();
        }
        if (u == StringTable.aJs())
        {
            // The first number is w / 100 floored at 1, so w = 250 shows 2. The second number is
            // GetHalfSurvivability() passed through the shared format.
            return StringTable.bm() + Number(Math.Max(1L, w / 100L)) + StringTable.BGY() + Number(v.GetHalfSurvivability()) + StringTable.cd();
        }
        if (u == StringTable.aHV())
        {
            // The first number is Streak / 10 with default formatting; the second is Streak itself
            // formatted with DO().
            return StringTable.bm() + (v.Streak / 10).ToString() + StringTable.BGy() + v.Streak.ToString(StringTable.DO()) + StringTable.BGZ();
        }
        if (u == StringTable.adr())
        {
            return StringTable.BGz() + Number(Math.Max(1L, (long)(w * 0.15f))) + StringTable.BgA();
        }
        if (u == StringTable.aJT())
        {
            return StringTable.Bga();
        }
        if (u == StringTable.aJH())
        {
            return StringTable.bm() + v.Damage2().ToString(StringTable.DO()) + StringTable.BgB();
        }
        if (u == StringTable.adS())
        {
            return StringTable.Bgb();
        }
        if (u == StringTable.adu())
        {
            // This branch floors at 2 instead of 1. For example, w = 15 gives 1.5, which truncates
            // to 1 and is raised to 2, while w = 40 shows 4.
            return StringTable.BgC() + Number(Math.Max(2L, (long)(w * 0.1f))) + StringTable.BgA();
        }
        if (u == StringTable.ahb())
        {
            return StringTable.Bgc();
        }
        if (u == StringTable.ahG())
        {
            return StringTable.bm() + Number(v.Attack()) + StringTable.BgD();
        }
        if (u == StringTable.aJp())
        {
            return StringTable.Bgd() + Number(v.GetHalfSurvivability()) + StringTable.cd();
        }
        if (u == StringTable.aJn())
        {
            // The survivability fifth has no floor, so values under 5 show 0. The closing fragment
            // is chosen by CanUseSpirit(): Bgf when true, BgF when false.
            return StringTable.BgE() + Number(v.ComputeSurvivability() / 5L) + StringTable.Bge() + (v.CanUseSpirit() ? StringTable.Bgf() : StringTable.BgF());
        }
        if (u == StringTable.aJM())
        {
            return StringTable.BgG();
        }
        if (u == StringTable.adX())
        {
            return StringTable.Bgg();
        }
        if (u == StringTable.aJK())
        {
            return StringTable.BgH();
        }
        if (u == StringTable.adx())
        {
            return StringTable.Bgh();
        }
        if (u == StringTable.aJm())
        {
            return StringTable.BgI();
        }
        if (u == StringTable.adZ())
        {
            return StringTable.Bgi();
        }
        if (u == StringTable.adz())
        {
            return StringTable.BgJ() + Number(Math.Max(1L, (long)(w * 0.2f))) + StringTable.BgA();
        }
        if (u == StringTable.aJk())
        {
            // For example, a survivability of 30 gives 1, and 19 gives 0, which is raised to 1.
            return StringTable.Bgj() + Number(Math.Max(1L, v.ComputeSurvivability() / 20L)) + StringTable.BgK();
        }
        if (u == StringTable.adf())
        {
            return StringTable.Bgk();
        }
        if (u == StringTable.aEA())
        {
            return StringTable.BgL();
        }
        if (u == StringTable.aNk())
        {
            return StringTable.Bgl();
        }
        if (u == StringTable.aEa())
        {
            // For example, w = 25 gives 2.5, which shows as 2, and any w under 10 is raised to 1.
            return StringTable.bm() + Number(Math.Max(1L, (long)(w * 0.1f))) + StringTable.BgM();
        }
        if (u == StringTable.aEb())
        {
            return StringTable.Bgm();
        }
        if (u == StringTable.aNn())
        {
            return StringTable.BgN();
        }
        if (u == StringTable.aNP())
        {
            return StringTable.Bgn();
        }
        if (u == StringTable.aJr())
        {
            // This uses a larger divisor on survivability. For example, 399 gives 1 and 600 gives
            // 3.
            return StringTable.bm() + Number(Math.Max(1L, v.ComputeSurvivability() / 200L)) + StringTable.BgO();
        }
        if (u == StringTable.aJS())
        {
            // Level2 * 0.2 is computed in double and formatted with Jv() instead of DO(), so it can
            // show a fractional part.
            return StringTable.Bgo() + (v.Level2 * 0.2).ToString(StringTable.Jv()) + StringTable.BgP();
        }
        if (u == StringTable.aJq())
        {
            return StringTable.Bgp();
        }
        if (u == StringTable.j())
        {
            return StringTable.BgQ();
        }
        if (u == StringTable.aJP())
        {
            return StringTable.Bgq();
        }
        // An unmatched key returns the same text as a null key or a missing actor, so a caller
        // cannot tell these cases apart from the result alone.
        return StringTable.t();
    }
}
