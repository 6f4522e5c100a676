/*
 * Gives the sprite name and drawn width for a building in two ordered stages. The first stage
 * compares the building's Sprite, by reference, against eleven textures from the current
 * GameSession's ArtCatalog. If nothing matched, or the catalog or sprite is null, the second stage
 * compares the building's Kind against StringTable names. The first match wins, so a texture match
 * overrides whatever Kind says. The width constants cover the few non-default sizes, and a
 * building that matches nothing gets StringTable.aoK() at DefaultSize.
 */
namespace App.Rendering;

using App.Strings;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Resolves the sprite name and drawn width for a building, matching its texture against the
/// art catalog first and falling back to its name.
/// </summary>
public static class TileLookup {
    /// <summary>The drawn width used for most sprites.</summary>
    public const float DefaultSize = 262f;
    /// <summary>
    /// Width returned for the StringTable.El(), Ek() and EL() kinds. As a public const, its value
    /// is copied into calling assemblies at compile time, so changing it needs those callers
    /// rebuilt.
    /// </summary>
    public const float MediumSize = 288f;
    /// <summary>
    /// Width returned only for the StringTable.fC() kind, the largest of these sizes.
    /// </summary>
    public const float LargeSize = 300f;
    /// <summary>
    /// Width returned for the StringTable.Hu() and HV() kinds, the only results narrower than
    /// DefaultSize.
    /// </summary>
    public const float SmallSize = 190f;
    /// <summary>
    /// Width returned only for the StringTable.fb() kind.
    /// </summary>
    public const float WideSize = 296f;

    /// <summary>
    /// Resolve <paramref name="building"/>'s sprite name and drawn width. Returns <c>(null, 0)</c> for a
    /// <c>null</c> building and the default sprite when neither the texture nor the name is known.
    /// </summary>
    /// <param name="building">The building to resolve, or <c>null</c>.</param>
    /// <returns>The sprite name and drawn width.</returns>
    public static (string? SpriteName, float Width) ResolveTileInfo(Building? building) {
        // Only a null building yields width 0; every other result has a width of at least 190
        // (SmallSize), so callers can test the width to spot this case.
        if (building == null) {
            return (null, 0f);
        }
        // If GetInstance() returns null, or its textures field is null, catalog stays null and the
        // texture stage is skipped without throwing.
        global::Core.ArtCatalog? catalog = global::Core.GameSession.GetInstance()?.textures;
        Texture2D? texture = building.Sprite;
        // Texture matching needs both a catalog and a sprite; if either is null, control falls
        // through to the Kind checks.
        if (catalog != null && texture != null) {
            // ReferenceEquals compares object identity, not pixel content, so only the exact
            // Texture2D instance the catalog returns matches; a separately loaded copy of the same
            // image falls through to the Kind checks. The literal 262f equals DefaultSize, so
            // every texture match yields the default width.
            if (ReferenceEquals(texture, catalog.GetTexture32())) {
                return (StringTable.aok(), 262f);
            }
            if (ReferenceEquals(texture, catalog.GetTexture332())) {
                return (StringTable.aoL(), TileLookup.DefaultSize);
            }
            if (ReferenceEquals(texture, catalog.GetTexture34())) {
                return (StringTable.aoO(), TileLookup.DefaultSize);
            }
            if (ReferenceEquals(texture, catalog.GetTexture352())) {
                return (StringTable.aon(), TileLookup.DefaultSize);
            }
            if (ReferenceEquals(texture, catalog.GetTexture36())) {
                return (StringTable.aol(), TileLookup.DefaultSize);
            }
            if (ReferenceEquals(texture, catalog.GetTexture372())) {
                return (StringTable.aoM(), TileLookup.DefaultSize);
            }
            if (ReferenceEquals(texture, catalog.GetTexture38())) {
                return (StringTable.aoo(), TileLookup.DefaultSize);
            }
            if (ReferenceEquals(texture, catalog.GetTexture392())) {
                return (StringTable.aom(), TileLookup.DefaultSize);
            }
            if (ReferenceEquals(texture, catalog.GetTexture40())) {
                return (StringTable.aoN(), TileLookup.DefaultSize);
            }
            // Returns the same sprite name as the final fallback, so a building with this texture
            // draws like one whose kind is unknown.
            if (ReferenceEquals(texture, catalog.GetTexture312())) {
                return (StringTable.aoK(), TileLookup.DefaultSize);
            }
            if (ReferenceEquals(texture, catalog.GetTexture39())) {
                return (StringTable.aOt(), TileLookup.DefaultSize);
            }
        }
        // Reached only when no texture matched. The string == operator compares ordinally and
        // case-sensitively, and the checks run top to bottom, so only the first equal name takes
        // effect. A null Kind skips every check and gets the fallback.
        string? name = building.Kind;
        if (name != null) {
            if (name == StringTable.jD()) {
                return (StringTable.aOp(), DefaultSize);
            }
            if (name == StringTable.jd()) {
                return (StringTable.aOx(), DefaultSize);
            }
            if (name == StringTable.jE()) {
                return (StringTable.aoA(), DefaultSize);
            }
            if (name == StringTable.fc()) {
                return (StringTable.aoC(), DefaultSize);
            }
            if (name == StringTable.HP()) {
                return (StringTable.aoF(), DefaultSize);
            }
            // Example: a building whose Sprite matched no catalog texture and whose Kind equals
            // StringTable.Hu() fails every earlier test and returns (StringTable.aoj(), 190f).
            if (name == StringTable.Hu()) {
                return (StringTable.aoj(), SmallSize);
            }
            if (name == StringTable.jF()) {
                return (StringTable.aOQ(), DefaultSize);
            }
            // Two kinds share one sprite here; the same pattern appears for JZ()/ed() and
            // fH()/ahH().
            if (name == StringTable.eT() || name == StringTable.ahf()) {
                return (StringTable.aOT(), DefaultSize);
            }
            if (name == StringTable.El()) {
                return (StringTable.aOv(), MediumSize);
            }
            if (name == StringTable.je()) {
                return (StringTable.aOW(), DefaultSize);
            }
            if (name == StringTable.ja()) {
                return (StringTable.aOw(), DefaultSize);
            }
            // StringTable.aog() is also returned for the jH() kind further down, so these two
            // kinds draw with the same sprite.
            if (name == StringTable.eE()) {
                return (StringTable.aog(), DefaultSize);
            }
            if (name == StringTable.HV()) {
                return (StringTable.aoJ(), SmallSize);
            }
            if (name == StringTable.jj()) {
                return (StringTable.aOq(), DefaultSize);
            }
            if (name == StringTable.fB()) {
                return (StringTable.aob(), DefaultSize);
            }
            if (name == StringTable.fb()) {
                return (StringTable.aod(), WideSize);
            }
            if (name == StringTable.jK()) {
                return (StringTable.aoG(), DefaultSize);
            }
            if (name == StringTable.jJ()) {
                return (StringTable.aOR(), DefaultSize);
            }
            if (name == StringTable.Ek()) {
                return (StringTable.aOu(), MediumSize);
            }
            if (name == StringTable.fa()) {
                return (StringTable.aOY(), DefaultSize);
            }
            if (name == StringTable.JZ() || name == StringTable.ed()) {
                return (StringTable.aoa(), DefaultSize);
            }
            if (name == StringTable.hP()) {
                return (StringTable.aoB(), DefaultSize);
            }
            if (name == StringTable.fC()) {
                return (StringTable.aoH(), LargeSize);
            }
            if (name == StringTable.jf()) {
                return (StringTable.aOr(), DefaultSize);
            }
            if (name == StringTable.ee()) {
                return (StringTable.aOU(), DefaultSize);
            }
            if (name == StringTable.EL()) {
                return (StringTable.aOV(), MediumSize);
            }
            if (name == StringTable.jG()) {
                return (StringTable.aOX(), DefaultSize);
            }
            if (name == StringTable.jg()) {
                return (StringTable.aoD(), DefaultSize);
            }
            if (name == StringTable.jI()) {
                return (StringTable.aoE(), DefaultSize);
            }
            if (name == StringTable.jh()) {
                return (StringTable.aoe(), DefaultSize);
            }
            if (name == StringTable.jH()) {
                return (StringTable.aog(), DefaultSize);
            }
            if (name == StringTable.ji()) {
                return (StringTable.aoI(), DefaultSize);
            }
            if (name == StringTable.fH() || name == StringTable.ahH()) {
                return (StringTable.aOS(), DefaultSize);
            }
            if (name == StringTable.ER()) {
                return (StringTable.aOs(), DefaultSize);
            }
            if (name == StringTable.jB()) {
                return (StringTable.aOZ(), DefaultSize);
            }
            if (name == StringTable.jb()) {
                return (StringTable.aOz(), DefaultSize);
            }
            if (name == StringTable.jC()) {
                return (StringTable.aoc(), DefaultSize);
            }
            if (name == StringTable.HO()) {
                return (StringTable.aof(), DefaultSize);
            }
            if (name == StringTable.jc()) {
                return (StringTable.aoh(), DefaultSize);
            }
            if (name == StringTable.jA()) {
                return (StringTable.aoi(), DefaultSize);
            }
            if (name == StringTable.jk()) {
                return (StringTable.aOy(), DefaultSize);
            }
        }
        // Fallback for a null or unmatched Kind; it reuses the sprite name matched for
        // GetTexture312 above.
        return (StringTable.aoK(), DefaultSize);
    }
}
