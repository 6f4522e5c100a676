/*
 * Resolves a color name given as a string to an opaque RGB color. TryGetColor is the only entry
 * point. It replaces a null name with a StringTable value, then does one case-sensitive ordinal
 * lookup in the static Palette dictionary. Palette is built once, when the class is first used,
 * and no code here modifies it afterwards. On a miss, TryGetColor returns false and leaves color
 * at the default Color, so callers should check the return value rather than draw the result.
 */
namespace App.Rendering;

using App.Strings;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

/// <summary>
/// Ordinal name to color map of the built-in named colors.
/// </summary>
public static class NamedColors {
    /// <summary>Resolve a named palette color; on a miss the returned color is the type's default (transparent black).</summary>
    public static bool TryGetColor(string? name, out Color color) { return NamedColors.Palette.TryGetValue(name ?? StringTable.t(), out color); }

    /// <summary>
    /// Each key comes from a StringTable call that runs once during type initialization, so an
    /// exception from any of them surfaces as a TypeInitializationException on the first use of
    /// NamedColors. StringComparer.Ordinal makes matching exact and case-sensitive with no culture
    /// rules, so a name that differs only in case misses. The entries use indexer initializers,
    /// which call the setter: if two StringTable calls yield the same key, the later entry replaces
    /// the earlier one instead of throwing. The three-int Color constructor sets alpha to 255, so
    /// every entry is fully opaque.
    /// </summary>
    private static readonly Dictionary<string, Color> Palette = new Dictionary<string, Color>(StringComparer.Ordinal) {
        [StringTable.aPD()] = new Color(44, 48, 58), [StringTable.gU()] = new Color(88, 92, 104), [StringTable.aPd()] = new Color(140, 146, 160), [StringTable.aPE()] = new Color(34, 38, 48), [StringTable.aPe()] = new Color(58, 64, 78), [StringTable.aPF()] = new Color(28, 30, 36),
            [StringTable.aPf()] = new Color(20, 22, 28), [StringTable.aPG()] = new Color(74, 46, 30), [StringTable.aor()] = new Color(120, 78, 46), [StringTable.aPg()] = new Color(172, 122, 76), [StringTable.aPH()] = new Color(190, 160, 120), [StringTable.Qh()] = new Color(205, 185, 150),
            [StringTable.aPh()] = new Color(176, 160, 124), [StringTable.GR()] = new Color(236, 186, 52), [StringTable.aPI()] = new Color(170, 122, 28), [StringTable.aPi()] = new Color(255, 150, 40), [StringTable.aPJ()] = new Color(255, 205, 90), [StringTable.aPj()] = new Color(210, 40, 40),
            [StringTable.aPK()] = new Color(130, 20, 30), [StringTable.aPk()] = new Color(255, 80, 80), [StringTable.aou()] = new Color(255, 110, 30), [StringTable.aPL()] = new Color(90, 230, 240), [StringTable.aPl()] = new Color(175, 255, 255), [StringTable.aPM()] = new Color(60, 130, 255),
            [StringTable.aPm()] = new Color(130, 190, 255), [StringTable.aPN()] = new Color(30, 60, 140), [StringTable.aPn()] = new Color(24, 36, 70), [StringTable.QD()] = new Color(80, 200, 80), [StringTable.aPO()] = new Color(150, 255, 90), [StringTable.aPo()] = new Color(30, 90, 50),
            [StringTable.aPP()] = new Color(190, 240, 60), [StringTable.aPp()] = new Color(140, 230, 40), [StringTable.aPQ()] = new Color(150, 70, 230), [StringTable.aPq()] = new Color(210, 140, 255), [StringTable.aPR()] = new Color(220, 70, 220), [StringTable.aPr()] = new Color(255, 150, 255),
            [StringTable.aPS()] = new Color(60, 30, 90), [StringTable.aPs()] = new Color(240, 240, 245), [StringTable.MV()] = new Color(190, 230, 255), [StringTable.aPT()] = new Color(230, 250, 255), [StringTable.aPt()] = new Color(200, 205, 215), [StringTable.aPU()] = new Color(220, 225, 235),
            [StringTable.aox()] = new Color(225, 215, 185), [StringTable.aPu()] = new Color(150, 40, 40), [StringTable.aPV()] = new Color(100, 25, 30), [StringTable.aPv()] = new Color(40, 150, 150), [StringTable.aPW()] = new Color(60, 170, 180), [StringTable.aPw()] = new Color(240, 120, 180),
            [StringTable.aPX()] = new Color(200, 170, 255), [StringTable.Qj()] = new Color(250, 230, 90), [StringTable.aPx()] = new Color(110, 120, 40), [StringTable.anT()] = new Color(60, 150, 70), [StringTable.aPY()] = new Color(120, 200, 100), [StringTable.aov()] = new Color(80, 52, 36),
            [StringTable.aoy()] = new Color(90, 170, 60), [StringTable.aPy()] = new Color(70, 18, 22), [StringTable.aPZ()] = new Color(14, 14, 22), [StringTable.aPz()] = new Color(236, 226, 200), [StringTable.apA()] = new Color(160, 80, 50), [StringTable.apa()] = new Color(184, 110, 60),
            [StringTable.apB()] = new Color(26, 60, 44), [StringTable.apb()] = new Color(120, 128, 140), [StringTable.MZ()] = new Color(160, 20, 30), [StringTable.apC()] = new Color(255, 170, 60), [StringTable.apc()] = new Color(120, 150, 80), [StringTable.apD()] = new Color(70, 90, 50),
            [StringTable.apd()] = new Color(160, 40, 40), [StringTable.apE()] = new Color(50, 70, 130), [StringTable.ape()] = new Color(60, 110, 60), [StringTable.apF()] = new Color(40, 36, 48), [StringTable.apf()] = new Color(170, 160, 130), [StringTable.apG()] = new Color(210, 160, 130),
            [StringTable.apg()] = new Color(225, 200, 180), [StringTable.apH()] = new Color(40, 90, 50), [StringTable.aph()] = new Color(25, 50, 35), [StringTable.apI()] = new Color(60, 120, 200), [StringTable.api()] = new Color(30, 50, 90), [StringTable.apJ()] = new Color(30, 30, 40),
            [StringTable.apj()] = new Color(60, 60, 80), [StringTable.apK()] = new Color(170, 30, 30), [StringTable.apk()] = new Color(80, 20, 20), [StringTable.apL()] = new Color(90, 70, 50), [StringTable.apl()] = new Color(90, 40, 110), [StringTable.apM()] = new Color(120, 60, 140),
            [StringTable.apm()] = new Color(200, 230, 235), [StringTable.apN()] = new Color(70, 70, 70), [StringTable.apn()] = new Color(45, 45, 48), [StringTable.apO()] = new Color(40, 150, 140), [StringTable.apo()] = new Color(30, 40, 60), [StringTable.apP()] = new Color(50, 140, 220),
            [StringTable.app()] = new Color(80, 80, 90), [StringTable.apQ()] = new Color(120, 90, 60), [StringTable.apq()] = new Color(90, 70, 60), [StringTable.apR()] = new Color(170, 40, 40), [StringTable.apr()] = new Color(200, 160, 100), [StringTable.apS()] = new Color(230, 200, 80),
            [StringTable.aps()] = new Color(190, 185, 170), [StringTable.apT()] = new Color(90, 60, 140), [StringTable.apt()] = new Color(220, 120, 130), [StringTable.apU()] = new Color(240, 220, 80), [StringTable.aOf()] = new Color(110, 80, 55), [StringTable.apu()] = new Color(40, 110, 110),
            [StringTable.apV()] = new Color(70, 70, 78), [StringTable.apv()] = new Color(235, 235, 235), [StringTable.apW()] = new Color(190, 190, 200), [StringTable.apw()] = new Color(40, 30, 35), [StringTable.apX()] = new Color(150, 120, 90), [StringTable.apx()] = new Color(45, 55, 50),
            [StringTable.apY()] = new Color(50, 70, 140), [StringTable.apy()] = new Color(255, 60, 40), [StringTable.apZ()] = new Color(120, 255, 120), [StringTable.apz()] = new Color(200, 120, 255), [StringTable.aQA()] = new Color(120, 240, 255), [StringTable.aQa()] = new Color(240, 240, 230),
            [StringTable.aQB()] = new Color(120, 90, 60), [StringTable.mH()] = new Color(210, 215, 225), [StringTable.aQb()] = new Color(170, 60, 30), [StringTable.aQC()] = new Color(50, 45, 55), [StringTable.aQc()] = new Color(80, 160, 230), [StringTable.aQD()] = new Color(120, 170, 230),
            [StringTable.aQd()] = new Color(20, 20, 24), [StringTable.aQE()] = new Color(60, 38, 28), [StringTable.aQe()] = new Color(122, 80, 54), [StringTable.aQF()] = new Color(28, 92, 58), [StringTable.aQf()] = new Color(52, 140, 78), [StringTable.aQG()] = new Color(40, 122, 122),
            [StringTable.aQg()] = new Color(120, 232, 222), [StringTable.aQH()] = new Color(236, 240, 250), [StringTable.aQh()] = new Color(172, 182, 204), [StringTable.aQI()] = new Color(62, 40, 40), [StringTable.aQi()] = new Color(124, 88, 72), [StringTable.aQJ()] = new Color(70, 130, 60),
            [StringTable.aQj()] = new Color(230, 120, 70), [StringTable.aQK()] = new Color(240, 240, 235), [StringTable.aQk()] = new Color(250, 220, 90), [StringTable.aQL()] = new Color(60, 120, 50), [StringTable.aQl()] = new Color(255, 170, 80)
    };
}
