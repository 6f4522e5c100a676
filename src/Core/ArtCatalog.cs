/*
 * Declares the state of a catalog of graphics resources: instance fields for several hundred
 * individual textures, texture arrays, a name-keyed texture dictionary, a render target, Effect
 * objects and the ContentManager and GraphicsDevice it keeps, plus static fields shared by every
 * instance and a set of integer constants. No field has an initializer or is readonly, so each
 * reference starts as null and can be replaced at any time by code with access to it. Readers must
 * therefore cope with a value that has not been set yet. Static fields hold one copy for the whole
 * process, and several of them sit next to static GraphicsDevice fields.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace Core
{
  public partial class ArtCatalog
  {
    /// <summary>
    /// Each of these instance textures starts as null. A Texture2D is a GPU resource tied to the
    /// GraphicsDevice that created it, and it implements IDisposable.
    /// </summary>
    private Texture2D texture01;
    private Texture2D texture02;
    private Texture2D texture03;
    private Texture2D texture04;
    private Texture2D texture05;
    private Texture2D texture06;
    private Texture2D texture07;
    private Texture2D texture08;
    private Texture2D texture09;
    private Texture2D texture10;
    private Texture2D texture11;
    private Texture2D texture12;
    private Texture2D texture13;
    private Texture2D texture14;
    private Texture2D texture15;
    private Texture2D texture16;
    private Texture2D texture17;
    private Texture2D texture18;
    private Texture2D texture19;
    private Texture2D texture20;
    private Texture2D texture21;
    private Texture2D texture22;
    private Texture2D texture23;
    private Texture2D texture24;
    private Texture2D texture25;
    private Texture2D texture26;
    private Texture2D texture27;
    private Texture2D texture28;
    private Texture2D texture29;
    private Texture2D texture30;
    private Texture2D texture31;
    private Texture2D texture32;
    private Texture2D texture33;
    private Texture2D texture34;
    private Texture2D texture35;
    private Texture2D texture36;
    private Texture2D texture37;
    private Texture2D texture38;
    private Texture2D texture39;
    private Texture2D texture40;
    private Texture2D texture41;
    private Texture2D texture42;
    private Texture2D texture43;
    private Texture2D texture44;
    private Texture2D texture45;
    private Texture2D texture46;
    private Texture2D texture47;
    private Texture2D texture48;
    private Texture2D texture49;
    private Texture2D texture50;
    private Texture2D texture51;
    private Texture2D texture52;
    private Texture2D texture53;
    private Texture2D texture54;
    private Texture2D texture55;
    private Texture2D texture56;
    private Texture2D texture57;
    private Texture2D texture58;
    private Texture2D texture59;
    private Texture2D texture60;
    private Texture2D texture61;
    private Texture2D texture62;
    private Texture2D texture63;
    private Texture2D texture64;
    private Texture2D texture65;
    private Texture2D texture66;
    /// <summary>
    /// The declaration fixes no length, so the element count is whatever array is later assigned,
    /// and indexing before that assignment throws NullReferenceException.
    /// </summary>
    private Texture2D[] textureArray01;
    private Texture2D[] textureArray02;
    private Texture2D texture67;
    private Texture2D texture68;
    private Texture2D texture69;
    private Texture2D texture70;
    /// <summary>
    /// Despite the capitalised names, these are private instance fields like the ones above, and
    /// each one starts as null.
    /// </summary>
    private Texture2D Sprite01;
    private Texture2D Sprite02;
    /// <summary>
    /// Has the same rules as the other arrays: no fixed length, and null until an array is
    /// assigned.
    /// </summary>
    private Texture2D[] FallbackFrames;
    private Texture2D Sprite03;
    private Texture2D Sprite04;
    private Texture2D Sprite05;
    private Texture2D Sprite06;
    private Texture2D Sprite07;
    /// <summary>
    /// Tiles is the only internal field in this list, so other types in the same assembly can read
    /// it. Because it is not readonly, they can also replace the whole array or overwrite single
    /// elements.
    /// </summary>
    internal Texture2D[] Tiles;
    private Texture2D[] Overlays;
    private Texture2D Sprite08;
    private Texture2D Sprite09;
    private Texture2D Sprite10;
    private Texture2D Sprite11;
    private Texture2D Sprite12;
    private Texture2D Sprite13;
    private Texture2D Sprite14;
    private Texture2D Sprite15;
    private Texture2D Sprite16;
    private Texture2D Sprite17;
    private Texture2D Sprite18;
    private Texture2D Sprite19;
    private Texture2D Sprite20;
    private Texture2D Sprite21;
    private Texture2D Sprite22;
    private Texture2D Sprite23;
    private Texture2D Sprite24;
    private Texture2D Sprite25;
    private Texture2D Sprite26;
    private Texture2D Sprite27;
    private Texture2D Sprite28;
    private Texture2D Sprite29;
    private Texture2D Sprite30;
    private Texture2D Sprite31;
    private Texture2D Sprite32;
    private Texture2D Sprite33;
    private Texture2D Sprite34;
    private Texture2D Sprite35;
    private Texture2D Sprite36;
    private Texture2D Sprite37;
    private Texture2D Sprite38;
    private Texture2D Sprite39;
    private Texture2D Sprite40;
    private Texture2D Sprite41;
    private Texture2D Sprite42;
    private Texture2D Sprite43;
    private Texture2D Sprite44;
    private Texture2D Sprite45;
    private Texture2D Sprite46;
    private Texture2D Sprite47;
    private Texture2D Sprite48;
    private Texture2D Sprite49;
    private Texture2D Sprite50;
    private Texture2D Sprite51;
    private Texture2D Sprite52;
    private Texture2D Sprite53;
    private Texture2D Sprite54;
    private Texture2D Sprite55;
    private Texture2D Sprite56;
    private Texture2D Sprite57;
    private Texture2D Sprite58;
    private Texture2D Sprite59;
    private Texture2D Sprite60;
    private Texture2D Sprite61;
    private Texture2D Sprite62;
    private Texture2D Sprite63;
    private Texture2D Sprite64;
    private Texture2D Sprite65;
    private Texture2D Sprite66;
    private Texture2D Sprite67;
    private Texture2D Sprite68;
    private Texture2D Sprite69;
    /// <summary>
    /// The numbers in these names neither run in one sequence nor match any index, so they say
    /// nothing about order or count.
    /// </summary>
    private Texture2D texture012;
    private Texture2D texture022;
    private Texture2D texture032;
    private Texture2D texture042;
    private Texture2D texture052;
    private Texture2D texture062;
    private Texture2D texture072;
    private Texture2D texture082;
    private Texture2D texture092;
    private Texture2D texture102;
    private Texture2D texture112;
    private Texture2D texture122;
    private Texture2D texture132;
    private Texture2D texture142;
    private Texture2D texture152;
    private Texture2D texture155;
    private Texture2D texture156;
    private Texture2D texture157;
    private Texture2D texture158;
    private Texture2D texture159;
    private Texture2D texture160;
    private Texture2D texture161;
    private Texture2D texture162;
    private Texture2D texture163;
    private Texture2D texture164;
    private Texture2D texture165;
    private Texture2D texture166;
    private Texture2D texture167;
    private Texture2D texture168;
    private Texture2D texture169;
    private Texture2D texture170;
    private Texture2D texture171;
    private Texture2D texture172;
    private Texture2D texture173;
    private Texture2D texture174;
    private Texture2D texture175;
    private Texture2D texture176;
    private Texture2D texture177;
    private Texture2D texture178;
    private Texture2D texture179;
    private Texture2D texture180;
    private Texture2D texture181;
    private Texture2D texture182;
    private Texture2D texture183;
    private Texture2D texture184;
    private Texture2D texture185;
    private Texture2D texture186;
    private Texture2D texture187;
    private Texture2D texture188;
    private Texture2D texture189;
    private Texture2D texture190;
    /// <summary>
    /// This is a single texture array that belongs to this instance. It has the same length and
    /// null rules as the other array fields.
    /// </summary>
    private Texture2D[] textureArray;
    /// <summary>
    /// Keys in this Dictionary are unique. A null key throws ArgumentNullException, and reading an
    /// absent key through the indexer throws KeyNotFoundException, while TryGetValue returns false
    /// instead.
    /// </summary>
    private Dictionary<string, Texture2D> textureByName;
    private Texture2D texture191;
    private Texture2D texture192;
    private Texture2D texture193;
    private Texture2D texture194;
    private Texture2D texture195;
    private Texture2D texture196;
    private Texture2D texture197;
    private Texture2D texture198;
    private Texture2D texture199;
    private Texture2D texture200;
    private Texture2D texture201;
    private Texture2D texture202;
    private Texture2D texture203;
    private Texture2D texture204;
    private Texture2D texture205;
    private Texture2D texture206;
    private Texture2D texture207;
    private Texture2D texture208;
    private Texture2D texture209;
    private Texture2D texture210;
    private Texture2D texture211;
    private Texture2D texture212;
    private Texture2D texture213;
    private Texture2D texture214;
    private Texture2D texture215;
    private Texture2D texture216;
    private Texture2D texture217;
    private Texture2D texture218;
    private Texture2D texture219;
    private Texture2D texture220;
    private Texture2D texture221;
    private Texture2D texture222;
    private Texture2D texture223;
    private Texture2D texture224;
    private Texture2D texture225;
    private Texture2D texture226;
    private Texture2D texture227;
    private Texture2D texture228;
    private Texture2D texture229;
    private Texture2D texture230;
    private Texture2D texture231;
    private Texture2D[] textureArray06;
    /// <summary>
    /// The outer array and every List slot inside it start as null. Both must be created before a
    /// texture can be added to slot i, or Add throws NullReferenceException.
    /// </summary>
    private List<Texture2D>[] textureListArray;
    private Texture2D texture232;
    private Texture2D texture233;
    private Texture2D texture234;
    private Texture2D texture235;
    private Texture2D texture236;
    private Texture2D texture237;
    private Texture2D texture238;
    private Texture2D texture239;
    private Texture2D texture240;
    private Texture2D texture241;
    private Texture2D texture242;
    private Texture2D texture243;
    private Texture2D texture244;
    private Texture2D texture245;
    private Texture2D texture246;
    private Texture2D texture247;
    private Texture2D texture248;
    private Texture2D texture249;
    private Texture2D texture250;
    private Texture2D texture251;
    private Texture2D texture252;
    private Texture2D texture253;
    private Texture2D texture254;
    private Texture2D texture255;
    private Texture2D texture256;
    private Texture2D texture257;
    private Texture2D texture258;
    private Texture2D texture259;
    private Texture2D texture260;
    private Texture2D texture261;
    private Texture2D texture262;
    private Texture2D texture263;
    private Texture2D texture264;
    private Texture2D texture265;
    private Texture2D texture266;
    private Texture2D texture267;
    private Texture2D texture268;
    private Texture2D texture269;
    private Texture2D texture270;
    private Texture2D texture271;
    private Texture2D texture272;
    private Texture2D texture273;
    private Texture2D texture274;
    private Texture2D texture275;
    private Texture2D texture276;
    private Texture2D firstTexture;
    private Texture2D secondTexture;
    private Texture2D texture279;
    private Texture2D fourthTexture;
    /// <summary>
    /// A ContentManager caches assets by name, so loading the same name twice returns the same
    /// instance. Unload disposes everything loaded through it, which invalidates any field that
    /// still refers to those assets.
    /// </summary>
    private ContentManager contentManager;
    private GraphicsDevice graphicsDevice;
    /// <summary>
    /// RenderTarget2D derives from Texture2D. Once something has drawn into it and the render
    /// target is switched back, it can be sampled like any other texture. Its size is fixed when it
    /// is created.
    /// </summary>
    public RenderTarget2D lightTarget;
    private Texture2D circleTexture;
    /// <summary>
    /// These are public mutable ints that default to 0. Nothing in these declarations ties them to
    /// the size of lightTarget.
    /// </summary>
    public int TargetWidth;
    public int TargetHeight;
    /// <summary>
    /// These public Effect fields can be replaced by any caller. Parameter values set on an Effect
    /// stay on that object, so every later draw that uses the same instance sees them.
    /// </summary>
    public Effect postEffect01;
    public Effect postEffect02;
    public Effect postEffect03;
    public Effect postEffect04;
    public Effect postEffect05;
    public Effect postEffect06;
    public Effect postEffect07;
    public Effect postEffect08;
    public Effect postEffect09;
    public Effect postEffect10;
    public Effect postEffect11;
    /// <summary>
    /// This is a public string that starts as null.
    /// </summary>
    public string Caption;
    /// <summary>
    /// These static fields are shared by all instances for the life of the process, so an
    /// assignment made through one instance is seen by all of them. A texture here stays usable
    /// only while the GraphicsDevice that created it stays valid.
    /// </summary>
    private static Texture2D sharedTexture01;
    private static Texture2D sharedTexture02;
    /// <summary>
    /// This Dictionary is static and shared by every instance. It is not safe for concurrent writes
    /// from several threads.
    /// </summary>
    private static Dictionary<string, Texture2D> sharedTextureCache;
    private static GraphicsDevice sharedDevice01;
    private static Texture2D[] sharedTextureArray01;
    private static GraphicsDevice sharedDevice02;
    private static Texture2D sharedTexture03;
    private static GraphicsDevice sharedDevice03;
    private static Texture2D sharedTexture04;
    private static GraphicsDevice sharedDevice04;
    private static Texture2D sharedTexture05;
    private static GraphicsDevice sharedDevice05;
    private static Texture2D sharedTexture06;
    private static GraphicsDevice sharedDevice06;
    private static Texture2D sharedTexture07;
    private static GraphicsDevice sharedDevice07;
    private static Texture2D sharedTexture08;
    private static GraphicsDevice sharedDevice08;
    private static Texture2D[] sharedTextureArray02;
    private static GraphicsDevice sharedDevice09;
    private static Texture2D[] sharedTextureArray03;
    private static GraphicsDevice sharedDevice10;
    /// <summary>
    /// This is an internal compile-time constant. Its value, 3, is copied into every expression
    /// that uses it when that expression is compiled.
    /// </summary>
    internal const int LayerCount = 3;
    /// <summary>
    /// These fields are instance state, like the texture fields above, and each starts as null.
    /// </summary>
    private Texture2D texture282;
    private Texture2D[] textureArray08;
    private Texture2D[] textureArray09;
    private Texture2D[] textureArray10;
    private Texture2D[] textureArray11;
    private Texture2D[] textureArray12;
    private Texture2D texture283;
    private Texture2D[] textureArray13;
    private Texture2D[] textureArray14;
    /// <summary>
    /// This is a public const, so other assemblies embed the value 10 when they compile. Changing
    /// it means recompiling them, or they keep using the old value.
    /// </summary>
    public const int PageSize = 10;
    /// <summary>
    /// These are static arrays shared across instances. Replacing one of them, or one of its
    /// elements, affects every instance at once.
    /// </summary>
    private static Texture2D[] sharedTextureArray04;
    private static Texture2D[] sharedTextureArray05;
    private static Texture2D[] sharedTextureArray06;
    private static Texture2D[] sharedTextureArray07;
    private static Texture2D sharedTexture09;
    private static Texture2D[] sharedTextureArray08;
    private static Texture2D[] sharedTextureArray09;
    /// <summary>
    /// This static device reference stands beside the shared arrays declared just above it.
    /// </summary>
    private static GraphicsDevice sharedDevice11;
    /// <summary>
    /// This public const follows the same rule as PageSize: its value, 10, is baked into callers
    /// when they compile.
    /// </summary>
    public const int RowCount = 10;
    /// <summary>
    /// This instance array starts as null, and its length is set by whatever array is assigned to
    /// it.
    /// </summary>
    private Texture2D[] textureArray15;
    /// <summary>
    /// This static array and the static device below it are process-wide, like the other shared
    /// fields.
    /// </summary>
    private static Texture2D[] sharedTextureArray10;
    private static GraphicsDevice sharedDevice12;
    private Texture2D texture284;
    private Texture2D texture285;
    /// <summary>
    /// These are int constants, so any arithmetic on them is integer arithmetic. For example,
    /// SheetHeight / SheetWidth is 96 / 48 = 2, and SheetWidth / GridSize is 48 / 6 = 8, with any
    /// remainder dropped.
    /// </summary>
    public const int SheetWidth = 48;
    public const int SheetHeight = 96;
    /// <summary>
    /// These are public compile-time ints, so callers in other assemblies embed them when they
    /// compile, just as with PageSize.
    /// </summary>
    public const int ItemSpacing = 3;
    public const int MaxLevel = 9;
    public const int GridSize = 6;
    /// <summary>
    /// These are the last shared textures and device. Like every static field here, they start as
    /// null and are common to all instances.
    /// </summary>
    private static Texture2D sharedTexture10;
    private static Texture2D sharedTexture11;
    private static Texture2D sharedTexture12;
    private static GraphicsDevice sharedDevice13;
  }
}
