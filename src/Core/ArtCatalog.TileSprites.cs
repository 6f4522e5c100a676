/*
 * Supplies tile art: sixteen fixed source rectangles laid out as a four-by-four grid on one sprite
 * sheet, and seventy-two tile sprite properties. Each property fetches a texture through
 * GetCachedTexture, using a key returned by StringTable. The file also defines a multiplying blend
 * state. The properties store nothing themselves, so each read repeats the lookup, and any reuse
 * of loaded textures is up to GetCachedTexture. The two static texture collections and the blend
 * state are shared by every ArtCatalog instance.
 */
using System.Collections.Generic;

using App.Strings;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core;

public partial class ArtCatalog
{
    /// <summary>
    /// Entries run left to right, then top to bottom, so index = row * 4 + column; index 6 is row
    /// 1, column 2, at (632, 321). Column starts of 8, 320, 632 and 945 leave an 11-pixel gap after
    /// each cell (8 + 301 = 309, then 320), and the third column is one pixel wider at 302. Rows
    /// start at 8, 321, 632 and 944; the second row is 300 tall and the others 301, which gives
    /// gaps of 12, 11 and 11.
    /// </summary>
    public static readonly Rectangle[] SpriteSheetRegions =
    [
        // First row
        new(8, 8, 301, 301),
        new(320, 8, 301, 301),
        new(632, 8, 302, 301),
        new(945, 8, 301, 301),
        // Second row
        new(8, 321, 301, 300),
        new(320, 321, 301, 300),
        new(632, 321, 302, 300),
        new(945, 321, 301, 300),
        // Third row
        new(8, 632, 301, 301),
        new(320, 632, 301, 301),
        new(632, 632, 302, 301),
        new(945, 632, 301, 301),
        // Fourth row
        new(8, 944, 301, 301),
        new(320, 944, 301, 301),
        new(632, 944, 302, 301),
        new(945, 944, 301, 301)
    ];

    /// <summary>
    /// Each TileSpriteNN is an expression-bodied property, so every read calls GetCachedTexture
    /// again rather than holding a Texture2D here. The keys come from StringTable methods taken in
    /// upper- and lower-case pairs, from pB through QK.
    /// </summary>
    public Texture2D TileSprite01 => GetCachedTexture(StringTable.pB());

    public Texture2D TileSprite02 => GetCachedTexture(StringTable.pb());

    public Texture2D TileSprite03 => GetCachedTexture(StringTable.pC());

    public Texture2D TileSprite04 => GetCachedTexture(StringTable.pc());

    public Texture2D TileSprite05 => GetCachedTexture(StringTable.pD());

    public Texture2D TileSprite06 => GetCachedTexture(StringTable.pd());

    public Texture2D TileSprite07 => GetCachedTexture(StringTable.pE());

    public Texture2D TileSprite08 => GetCachedTexture(StringTable.pe());

    public Texture2D TileSprite09 => GetCachedTexture(StringTable.pF());

    public Texture2D TileSprite10 => GetCachedTexture(StringTable.pf());

    public Texture2D TileSprite11 => GetCachedTexture(StringTable.pG());

    public Texture2D TileSprite12 => GetCachedTexture(StringTable.pg());

    public Texture2D TileSprite13 => GetCachedTexture(StringTable.pH());

    public Texture2D TileSprite14 => GetCachedTexture(StringTable.ph());

    public Texture2D TileSprite15 => GetCachedTexture(StringTable.pI());

    public Texture2D TileSprite16 => GetCachedTexture(StringTable.pi());

    public Texture2D TileSprite17 => GetCachedTexture(StringTable.pJ());

    public Texture2D TileSprite18 => GetCachedTexture(StringTable.pj());

    public Texture2D TileSprite19 => GetCachedTexture(StringTable.pK());

    public Texture2D TileSprite20 => GetCachedTexture(StringTable.pk());

    public Texture2D TileSprite21 => GetCachedTexture(StringTable.pL());

    public Texture2D TileSprite22 => GetCachedTexture(StringTable.pl());

    public Texture2D TileSprite23 => GetCachedTexture(StringTable.pM());

    public Texture2D TileSprite24 => GetCachedTexture(StringTable.pm());

    public Texture2D TileSprite25 => GetCachedTexture(StringTable.pN());

    public Texture2D TileSprite26 => GetCachedTexture(StringTable.pn());

    public Texture2D TileSprite27 => GetCachedTexture(StringTable.pO());

    public Texture2D TileSprite28 => GetCachedTexture(StringTable.po());

    public Texture2D TileSprite29 => GetCachedTexture(StringTable.pP());

    public Texture2D TileSprite30 => GetCachedTexture(StringTable.pp());

    public Texture2D TileSprite31 => GetCachedTexture(StringTable.pQ());

    public Texture2D TileSprite32 => GetCachedTexture(StringTable.pq());

    public Texture2D TileSprite33 => GetCachedTexture(StringTable.pR());

    public Texture2D TileSprite34 => GetCachedTexture(StringTable.pr());

    public Texture2D TileSprite35 => GetCachedTexture(StringTable.pS());

    public Texture2D TileSprite36 => GetCachedTexture(StringTable.ps());

    public Texture2D TileSprite37 => GetCachedTexture(StringTable.pT());

    public Texture2D TileSprite38 => GetCachedTexture(StringTable.pt());

    public Texture2D TileSprite39 => GetCachedTexture(StringTable.pU());

    public Texture2D TileSprite40 => GetCachedTexture(StringTable.pu());

    public Texture2D TileSprite41 => GetCachedTexture(StringTable.pV());

    public Texture2D TileSprite42 => GetCachedTexture(StringTable.pv());

    public Texture2D TileSprite43 => GetCachedTexture(StringTable.pW());

    public Texture2D TileSprite44 => GetCachedTexture(StringTable.pw());

    public Texture2D TileSprite45 => GetCachedTexture(StringTable.pX());

    public Texture2D TileSprite46 => GetCachedTexture(StringTable.px());

    public Texture2D TileSprite47 => GetCachedTexture(StringTable.pY());

    public Texture2D TileSprite48 => GetCachedTexture(StringTable.py());

    public Texture2D TileSprite49 => GetCachedTexture(StringTable.pZ());

    public Texture2D TileSprite50 => GetCachedTexture(StringTable.pz());

    public Texture2D TileSprite51 => GetCachedTexture(StringTable.QA());

    public Texture2D TileSprite52 => GetCachedTexture(StringTable.Qa());

    public Texture2D TileSprite53 => GetCachedTexture(StringTable.QB());

    public Texture2D TileSprite54 => GetCachedTexture(StringTable.Qb());

    public Texture2D TileSprite55 => GetCachedTexture(StringTable.QC());

    public Texture2D TileSprite56 => GetCachedTexture(StringTable.Qc());

    public Texture2D TileSprite57 => GetCachedTexture(StringTable.QD());

    public Texture2D TileSprite58 => GetCachedTexture(StringTable.Qd());

    public Texture2D TileSprite59 => GetCachedTexture(StringTable.QE());

    public Texture2D TileSprite60 => GetCachedTexture(StringTable.Qe());

    public Texture2D TileSprite61 => GetCachedTexture(StringTable.QF());

    public Texture2D TileSprite62 => GetCachedTexture(StringTable.Qf());

    public Texture2D TileSprite63 => GetCachedTexture(StringTable.QG());

    public Texture2D TileSprite64 => GetCachedTexture(StringTable.Qg());

    public Texture2D TileSprite65 => GetCachedTexture(StringTable.QH());

    public Texture2D TileSprite66 => GetCachedTexture(StringTable.Qh());

    /// <summary>
    /// This property takes its key from gU instead of the next method in the pairing; the sequence
    /// resumes with QI on the following property.
    /// </summary>
    public Texture2D TileSprite67 => GetCachedTexture(StringTable.gU());

    public Texture2D TileSprite68 => GetCachedTexture(StringTable.QI());

    public Texture2D TileSprite69 => GetCachedTexture(StringTable.Qi());

    public Texture2D TileSprite70 => GetCachedTexture(StringTable.QJ());

    public Texture2D TileSprite71 => GetCachedTexture(StringTable.Qj());

    public Texture2D TileSprite72 => GetCachedTexture(StringTable.QK());

    /// <summary>
    /// Static, so one set is shared by all ArtCatalog instances for the life of the process, with
    /// Texture2D objects as its entries.
    /// </summary>
    private static readonly HashSet<Texture2D> LoadedTextures = [];
    /// <summary>
    /// Also static and process-wide; each texture can be a key only once, and Dictionary.Add throws
    /// on an existing key, so changing an entry's index needs the indexer.
    /// </summary>
    private static readonly Dictionary<Texture2D, int> TextureIndices = new();

    /// <summary>
    /// Colour output is source colour times destination colour, since the destination factor is
    /// zero; a source channel of 0.5 over a destination of 0.8 gives 0.4, and white leaves the
    /// destination as it was. Alpha output is the source alpha alone.
    /// </summary>
    public static readonly BlendState AlphaBlend = new()
    {
        ColorSourceBlend = Blend.DestinationColor,
        ColorDestinationBlend = Blend.Zero,
        ColorBlendFunction = BlendFunction.Add,
        AlphaSourceBlend = Blend.One,
        AlphaDestinationBlend = Blend.Zero,
        AlphaBlendFunction = BlendFunction.Add
    };
}
