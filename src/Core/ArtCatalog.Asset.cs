/*
 * Builds the catalog's textures, effects and render target in one constructor. It first makes
 * generated textures: a 1x1 white pixel, plus a 256x256 diamond mask unless a shared one can be
 * reused. It then loads named assets through the ContentManager into setter-backed slots, ordered
 * lists, arrays and dictionaries, and calls several helper loaders along the way. Plain Load calls
 * throw ContentLoadException on a missing asset and so stop construction, while the tile atlas and
 * the post-processing effects are wrapped in try blocks and fall back to null. Finally it sizes an
 * offscreen render target to the current viewport and makes sure a circle texture exists.
 */
using App.Rendering;
using App.Strings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;

namespace Core
{
    public partial class ArtCatalog
    {
        /// <summary>
        /// Readonly fixes only the reference; entries can still be added or replaced.
        /// </summary>
        readonly Dictionary<string, Texture2D> namedTextures = new Dictionary<string, Texture2D>();
        List<Texture2D> textureList = new List<Texture2D>();
        /// <summary>
        /// Keys compare with OrdinalIgnoreCase, so names that differ only in letter case share one
        /// entry: Add with such a second name throws a duplicate-key error, while the indexer
        /// overwrites the first.
        /// </summary>
        Dictionary<string, Texture2D> caseInsensitiveTextures = new Dictionary<string, Texture2D>(StringComparer.OrdinalIgnoreCase);
        List<Texture2D> frameTextures = new List<Texture2D>();
        /// <summary>
        /// Black at alpha 200 of 255, about 78% opaque.
        /// </summary>
        Color clearColor = new Color(0, 0, 0, 200);
        readonly Dictionary<string, Texture2D>
          extraTextures = new Dictionary<string, Texture2D>();
        /// <summary>
        /// fa is the content manager and fb the graphics device; both are stored first because many
        /// later loads and LoadTexture calls read the fields rather than the parameters.
        /// </summary>
        public ArtCatalog(ContentManager fa, GraphicsDevice fb)
        {
            graphicsDevice = fb;
            contentManager = fa;
            // SetData must receive exactly width*height colours, here one.
            SetTexture01(new Texture2D(fb, 1, 1));
            GetTexture01().SetData(new Color[] { Color.White });

            // Reuses sharedTexture01 when IsTextureUsable accepts it for this device, so the
            // diamond mask is generated only when that check fails; the new mask is then stored
            // back for the next catalog.
            if (IsTextureUsable(sharedTexture01, fb))
            {
                SetTexture022(sharedTexture01);
            }
            else
            {
                // Procedural 256x256 (white RGB, alpha falloff)
                SetTexture022(new Texture2D(fb, 256, 256));
                // Pixels in row-major order, index = y*256 + x, which is the layout SetData
                // expects for the whole texture.
                Color[] ccls = new Color[256 * 256];
                // Half of 256, used both as the middle point and as the divisor that scales
                // distances so the diamond's edge comes out at 1.
                float center = 128f;
                for (int py2 = 0; py2 < 256; py2++)
                {
                    for (int px2 = 0; px2 < 256; px2++)
                    {
                        // Manhattan distance of the pixel centre (hence +0.5) from the middle,
                        // divided by 128, so the diamond whose corners touch the edge midpoints
                        // has value 1. Corner pixel (0,0) gives (127.5+127.5)/128 ≈ 1.99.
                        float distFromCenter = (Math.Abs(px2 + 0.5f - center) + Math.Abs(py2 + 0.5f - center)) / center;
                        // Alpha is 1 up to distance 0.985, 0 from 1.0 on, and linear in between,
                        // giving a filled diamond with a thin soft rim. Pixel (127,1):
                        // (0.5+126.5)/128 ≈ 0.992, so alpha = 1 - (0.992-0.985)/0.015 ≈ 0.52;
                        // pixel (127,0) reaches exactly 1.0 and gets 0.
                        float alpha = MathHelper.Clamp(1f - (distFromCenter - 0.985f) / 0.015f, 0f, 1f);
                        // RGB equals alpha, which is white in premultiplied-alpha form, the form
                        // XNA-style AlphaBlend expects.
                        ccls[py2 * 256 + px2] = new Color(alpha, alpha, alpha, alpha);
                    }
                }
                // One upload after the whole array is filled.
                GetTexture022().SetData(ccls);
                // Stored so a later catalog takes the reuse branch above.
                sharedTexture01 = GetTexture022();
            }

            // None of these ContentManager.Load calls is caught, so one missing or unreadable
            // asset throws ContentLoadException and stops construction. Load also caches by asset
            // name, so a name loaded twice returns the same Texture2D instance.
            SetTexture03(contentManager.Load<Texture2D>(StringTable.ki()));
            // Same asset name as the SetSprite29 call below, so both slots hold one shared
            // instance.
            SetTexture27(contentManager.Load<Texture2D>(StringTable.kJ()));
            SetSprite26(contentManager.Load<Texture2D>(StringTable.kj()));
            SetSprite29(contentManager.Load<Texture2D>(StringTable.kJ()));
            SetSprite27(contentManager.Load<Texture2D>(StringTable.kK()));
            SetSprite28(contentManager.Load<Texture2D>(StringTable.kk()));
            SetTexture042(contentManager.Load<Texture2D>(StringTable.Ex()));
            SetTexture052(contentManager.Load<Texture2D>(StringTable.kL()));
            SetTexture072(contentManager.Load<Texture2D>(StringTable.kl()));
            SetTexture082(contentManager.Load<Texture2D>(StringTable.kM()));
            SetTexture092(contentManager.Load<Texture2D>(StringTable.km()));
            SetTexture102(contentManager.Load<Texture2D>(StringTable.kN()));
            SetTexture112(contentManager.Load<Texture2D>(StringTable.kn()));
            SetTexture122(contentManager.Load<Texture2D>(StringTable.kO()));
            SetTexture132(contentManager.Load<Texture2D>(StringTable.ko()));
            SetTexture142(contentManager.Load<Texture2D>(StringTable.kP()));
            SetTexture152(contentManager.Load<Texture2D>(StringTable.kp()));
            SetTexture162(contentManager.Load<Texture2D>(StringTable.kQ()));
            SetTexture172(contentManager.Load<Texture2D>(StringTable.kq()));
            SetTexture182(contentManager.Load<Texture2D>(StringTable.kR()));
            SetTexture19(contentManager.Load<Texture2D>(StringTable.kr()));
            SetTexture202(contentManager.Load<Texture2D>(StringTable.kS()));
            SetTexture21(contentManager.Load<Texture2D>(StringTable.ks()));
            SetTexture222(contentManager.Load<Texture2D>(StringTable.kT()));
            SetTexture23(contentManager.Load<Texture2D>(StringTable.kt()));
            SetTexture242(contentManager.Load<Texture2D>(StringTable.kU()));
            SetTexture252(contentManager.Load<Texture2D>(StringTable.ku()));
            SetTexture262(contentManager.Load<Texture2D>(StringTable.kV()));
            SetTexture282(contentManager.Load<Texture2D>(StringTable.kv()));
            SetTexture29(contentManager.Load<Texture2D>(StringTable.kW()));
            SetTexture302(contentManager.Load<Texture2D>(StringTable.kw()));
            SetSprite19(contentManager.Load<Texture2D>(StringTable.kX()));
            SetSprite17(contentManager.Load<Texture2D>(StringTable.kx()));
            SetSprite16(contentManager.Load<Texture2D>(StringTable.kY()));
            SetSprite25(contentManager.Load<Texture2D>(StringTable.ky()));
            SetSprite30(contentManager.Load<Texture2D>(StringTable.kZ()));
            SetSprite31(contentManager.Load<Texture2D>(StringTable.kz()));
            SetSprite49(contentManager.Load<Texture2D>(StringTable.LA()));
            SetSprite32(contentManager.Load<Texture2D>(StringTable.La()));
            SetTexture312(contentManager.Load<Texture2D>(StringTable.LB()));
            SetTexture32(contentManager.Load<Texture2D>(StringTable.Lb()));
            SetTexture332(contentManager.Load<Texture2D>(StringTable.LC()));
            SetTexture34(contentManager.Load<Texture2D>(StringTable.Lc()));
            SetTexture352(contentManager.Load<Texture2D>(StringTable.LD()));
            SetTexture36(contentManager.Load<Texture2D>(StringTable.Ld()));
            SetTexture372(contentManager.Load<Texture2D>(StringTable.LE()));
            SetTexture38(contentManager.Load<Texture2D>(StringTable.Le()));
            SetTexture392(contentManager.Load<Texture2D>(StringTable.LF()));
            SetTexture40(contentManager.Load<Texture2D>(StringTable.Lf()));
            SetTexture602(contentManager.Load<Texture2D>(StringTable.LG()));
            SetTexture612(contentManager.Load<Texture2D>(StringTable.Lg()));
            SetTexture622(contentManager.Load<Texture2D>(StringTable.LH()));
            SetTexture632(contentManager.Load<Texture2D>(StringTable.Lh()));
            SetTexture642(contentManager.Load<Texture2D>(StringTable.LI()));
            SetTexture652(contentManager.Load<Texture2D>(StringTable.Li()));
            SetTexture662(contentManager.Load<Texture2D>(StringTable.LJ()));
            SetTexture67(contentManager.Load<Texture2D>(StringTable.Lj()));
            SetTile01(contentManager.Load<Texture2D>(StringTable.LK()));
            SetTile02(contentManager.Load<Texture2D>(StringTable.Lk()));
            SetTile03(contentManager.Load<Texture2D>(StringTable.LL()));
            SetTile04(contentManager.Load<Texture2D>(StringTable.Ll()));
            SetTile05(contentManager.Load<Texture2D>(StringTable.LM()));
            SetTile06(contentManager.Load<Texture2D>(StringTable.Lm()));
            SetTile07(contentManager.Load<Texture2D>(StringTable.LN()));
            SetTile08(contentManager.Load<Texture2D>(StringTable.Ln()));
            SetTile09(contentManager.Load<Texture2D>(StringTable.LO()));
            SetTile10(contentManager.Load<Texture2D>(StringTable.Lo()));
            SetTile11(contentManager.Load<Texture2D>(StringTable.LP()));
            SetTile12(contentManager.Load<Texture2D>(StringTable.Lp()));
            SetTile13(contentManager.Load<Texture2D>(StringTable.LQ()));
            SetTile14(contentManager.Load<Texture2D>(StringTable.Lq()));
            SetTile15(contentManager.Load<Texture2D>(StringTable.LR()));
            // Fifteen entries with repeats: indices 0-6 are Texture612, 7-9 Tile04, 10-11
            // Texture632, then Tile02, Tile03 and Tile07. Position carries the meaning, so
            // reordering shifts every later index. This line must also stay after the setters for
            // those textures, or it would add whatever the getters held before.
            GetFrameTextures().AddRange(new Texture2D[] { GetTexture612(), GetTexture612(), GetTexture612(), GetTexture612(), GetTexture612(), GetTexture612(), GetTexture612(), GetTile04(), GetTile04(), GetTile04(), GetTexture632(), GetTexture632(), GetTile02(), GetTile03(), GetTile07() });
            SetTile26(contentManager.Load<Texture2D>(StringTable.Lr()));
            SetTile27(contentManager.Load<Texture2D>(StringTable.LS()));
            SetTile28(contentManager.Load<Texture2D>(StringTable.Ls()));
            SetTile29(contentManager.Load<Texture2D>(StringTable.LT()));
            SetTile30(contentManager.Load<Texture2D>(StringTable.Lt()));
            SetTile31(contentManager.Load<Texture2D>(StringTable.LU()));
            SetTile32(contentManager.Load<Texture2D>(StringTable.Lu()));
            SetTile33(contentManager.Load<Texture2D>(StringTable.LV()));
            SetTile34(contentManager.Load<Texture2D>(StringTable.Lv()));
            SetTile35(contentManager.Load<Texture2D>(StringTable.LW()));
            SetTile36(contentManager.Load<Texture2D>(StringTable.Lw()));
            SetTile37(contentManager.Load<Texture2D>(StringTable.LX()));
            SetTile38(contentManager.Load<Texture2D>(StringTable.Lx()));
            SetTile39(contentManager.Load<Texture2D>(StringTable.LY()));
            SetTile40(contentManager.Load<Texture2D>(StringTable.Ly()));
            SetTile41(contentManager.Load<Texture2D>(StringTable.LZ()));
            SetTileList(contentManager.Load<Texture2D>(StringTable.Lz()));
            SetTile43(contentManager.Load<Texture2D>(StringTable.lA()));
            SetTile44(contentManager.Load<Texture2D>(StringTable.la()));
            SetTile45(contentManager.Load<Texture2D>(StringTable.lB()));
            SetTile46(contentManager.Load<Texture2D>(StringTable.lb()));
            SetTile47(contentManager.Load<Texture2D>(StringTable.lC()));
            SetTile48(contentManager.Load<Texture2D>(StringTable.lc()));
            SetTile49(contentManager.Load<Texture2D>(StringTable.lD()));
            SetTile50(contentManager.Load<Texture2D>(StringTable.ld()));
            SetTile51(contentManager.Load<Texture2D>(StringTable.lE()));
            SetTile52(contentManager.Load<Texture2D>(StringTable.le()));
            SetTile53(contentManager.Load<Texture2D>(StringTable.lF()));
            SetTile54(contentManager.Load<Texture2D>(StringTable.lf()));
            SetTile55(contentManager.Load<Texture2D>(StringTable.lG()));
            SetTile56(contentManager.Load<Texture2D>(StringTable.lg()));
            SetTile57(contentManager.Load<Texture2D>(StringTable.lH()));
            SetTile58(contentManager.Load<Texture2D>(StringTable.lh()));
            SetTile59(contentManager.Load<Texture2D>(StringTable.lI()));
            SetTile60(contentManager.Load<Texture2D>(StringTable.li()));
            SetTile61(contentManager.Load<Texture2D>(StringTable.lJ()));
            SetTexture31(contentManager.Load<Texture2D>(StringTable.lj()));
            SetTexture322(contentManager.Load<Texture2D>(StringTable.lK()));
            SetTexture51(contentManager.Load<Texture2D>(StringTable.lk()));
            SetTexture522(contentManager.Load<Texture2D>(StringTable.lL()));
            SetTexture60(contentManager.Load<Texture2D>(StringTable.ll()));
            SetTexture53(contentManager.Load<Texture2D>(StringTable.lM()));
            SetTexture54(contentManager.Load<Texture2D>(StringTable.lm()));
            SetTexture55(contentManager.Load<Texture2D>(StringTable.lN()));
            SetTexture56(contentManager.Load<Texture2D>(StringTable.ln()));
            SetTexture57(contentManager.Load<Texture2D>(StringTable.lO()));
            SetTexture58(contentManager.Load<Texture2D>(StringTable.lo()));
            SetTexture59(contentManager.Load<Texture2D>(StringTable.lP()));
            SetSprite21(contentManager.Load<Texture2D>(StringTable.lp()));
            SetSprite22(contentManager.Load<Texture2D>(StringTable.lQ()));
            SetSprite23(contentManager.Load<Texture2D>(StringTable.lq()));
            SetSprite24(contentManager.Load<Texture2D>(StringTable.lR()));
            SetTexture63(contentManager.Load<Texture2D>(StringTable.lr()));
            SetTexture64(contentManager.Load<Texture2D>(StringTable.lS()));
            SetTexture65(contentManager.Load<Texture2D>(StringTable.ls()));
            SetTexture66(contentManager.Load<Texture2D>(StringTable.lT()));
            // Ten bases with four variants each give 40 textures stored base-major: base b,
            // variant v sits at index b*4 + (v-1), so the third base's variants occupy 8-11.
            string[] variantBases = { StringTable.lt(), StringTable.IQ(), StringTable.lU(), StringTable.lu(), StringTable.lV(), StringTable.Ip(), StringTable.lv(), StringTable.lW(), StringTable.lw(), StringTable.lX() };
            List<Texture2D> variantTextures = new List<Texture2D>();
            foreach (var variantBase in variantBases)
            {
                for (int variantIndex = 1; variantIndex <= 4; variantIndex++)
                {
                    string variantName;
                    // Matched by string value: a base equal to lU() gets names built from lY()
                    // plus the number alone; every other base gets lx() and the number appended to
                    // itself.
                    if (variantBase == StringTable.lU())
                    {
                        variantName = $"{StringTable.lY()}{variantIndex}";
                    }
                    else
                    {
                        variantName = $"{variantBase}{StringTable.lx()}{variantIndex}";
                    }
                    variantTextures.Add(contentManager.Load<Texture2D>(variantName));
                }
            }
            // Order follows variantBases, so inserting or removing a base moves every later index
            // in TextureArray1.
            SetTextureArray1(variantTextures.ToArray());
            // Fourteen assets, kept in listed order in TextureArray2.
            string[] singleNames = { StringTable.ly(), StringTable.lZ(), StringTable.lz(), StringTable.MA(), StringTable.Ma(), StringTable.MB(), StringTable.Mb(), StringTable.MC(), StringTable.Mc(), StringTable.MD(), StringTable.Md(), StringTable.ME(), StringTable.Me(), StringTable.MF() };
            List<Texture2D> singleTextures = new List<Texture2D>();
            foreach (var singleName in singleNames)
            {
                singleTextures.Add(contentManager.Load<Texture2D>(singleName));
            }
            SetTextureArray2(singleTextures.ToArray());
            SetTexture69(contentManager.Load<Texture2D>(StringTable.Mf()));
            SetTexture70(contentManager.Load<Texture2D>(StringTable.MG()));
            SetTexture71(contentManager.Load<Texture2D>(StringTable.Mg()));
            SetTexture72(contentManager.Load<Texture2D>(StringTable.MH()));
            SetSprite01(contentManager.Load<Texture2D>(StringTable.Mh()));
            SetSprite02(contentManager.Load<Texture2D>(StringTable.MI()));
            // The atlas is optional: a missing asset leaves TileRenderer.Atlas null instead of
            // aborting, so code reading it has to allow null.
            try { TileRenderer.Atlas = contentManager.Load<Texture2D>(StringTable.Mi()); }
            catch (ContentLoadException) { TileRenderer.Atlas = null; }

            // These helpers get the device parameter fb, the same object stored in graphicsDevice,
            // and run after all the loads above.
            BuildHueVariants(fb);
            LoadPlainTexture(fb);
            LoadSecondaryTexture(fb);
            LoadTertiaryTexture(fb);
            LoadQuaternaryTexture(fb);
            LoadQuinaryTexture(fb);
            LoadTripleTextures(fb);
            LoadNumberedTextures(fb);
            LoadCornerSet(fb);
            LoadButtonSets(fb);
            LoadSliderSet(fb);
            SetSprite09(contentManager.Load<Texture2D>(StringTable.MJ()));
            SetSprite10(contentManager.Load<Texture2D>(StringTable.Mj()));
            SetSprite11(contentManager.Load<Texture2D>(StringTable.MK()));
            SetSprite12(contentManager.Load<Texture2D>(StringTable.Mk()));
            SetSprite13(contentManager.Load<Texture2D>(StringTable.ML()));
            SetSprite14(contentManager.Load<Texture2D>(StringTable.Ml()));
            SetSprite15(contentManager.Load<Texture2D>(StringTable.MM()));
            SetTexture452(contentManager.Load<Texture2D>(StringTable.Mm()));
            SetTexture46(contentManager.Load<Texture2D>(StringTable.MN()));
            SetTexture472(contentManager.Load<Texture2D>(StringTable.Mn()));
            SetTexture48(contentManager.Load<Texture2D>(StringTable.MO()));
            SetTexture492(contentManager.Load<Texture2D>(StringTable.Mo()));
            SetTexture50(contentManager.Load<Texture2D>(StringTable.MP()));
            SetTexture512(contentManager.Load<Texture2D>(StringTable.Mp()));
            SetTexture52(contentManager.Load<Texture2D>(StringTable.MQ()));
            SetTexture532(contentManager.Load<Texture2D>(StringTable.Mq()));
            SetTexture542(contentManager.Load<Texture2D>(StringTable.MR()));
            SetTexture552(contentManager.Load<Texture2D>(StringTable.Mr()));
            SetTexture562(contentManager.Load<Texture2D>(StringTable.MS()));
            SetTexture572(contentManager.Load<Texture2D>(StringTable.Ms()));
            SetTexture582(contentManager.Load<Texture2D>(StringTable.MT()));
            SetTexture592(contentManager.Load<Texture2D>(StringTable.Mt()));
            string[] sampleApiNames = new string[]
            {
                StringTable.MU(), StringTable.Mu(), StringTable.MV(), StringTable.Mv(), StringTable.MW(),
                StringTable.Mw(), StringTable.MX(), StringTable.Mx(), StringTable.MY(), StringTable.My(),
                StringTable.MZ(), StringTable.Mz(), StringTable.mA()
            };
            // Length follows the name list, so slot i holds the file for name i and adding a name
            // needs no other change.
            textureArray = new Texture2D[sampleApiNames.Length];
            for (int s2 = 0; s2 < sampleApiNames.Length; s2++)
            {
                // Reads through LoadTexture from a path joined from ma() and the name plus the
                // mB() suffix, not through the content pipeline; the result is stored without a
                // null check.
                textureArray[s2] = LoadTexture(graphicsDevice, System.IO.Path.Combine(StringTable.ma(), sampleApiNames[s2] + StringTable.mB()));
            }

            // Fourteen key/asset pairs: the key indexes textureByName and the asset is the file
            // stem. If two keys were equal, the later pair would overwrite the earlier one.
            var tfLoadMap = new (string key, string asset)[]
            {
                (StringTable.t(),  StringTable.mb()),
                (StringTable.ja(), StringTable.mC()),
                (StringTable.jb(), StringTable.mc()),
                (StringTable.jB(), StringTable.mD()),
                (StringTable.jG(), StringTable.md()),
                (StringTable.jA(), StringTable.mE()),
                (StringTable.je(), StringTable.me()),
                (StringTable.jj(), StringTable.mF()),
                (StringTable.jI(), StringTable.mf()),
                (StringTable.jk(), StringTable.Mw()),
                (StringTable.jK(), StringTable.mG()),
                (StringTable.jh(), StringTable.mg()),
                (StringTable.jg(), StringTable.mH()),
                (StringTable.jE(), StringTable.dM())
            };
            // A new dictionary on each construction.
            textureByName = new Dictionary<string, Texture2D>();
            foreach (var (key, asset) in tfLoadMap)
            {
                Texture2D tex = LoadTexture(graphicsDevice, System.IO.Path.Combine(StringTable.mh(), asset + StringTable.mB()));
                // A null result leaves the key absent instead of storing null, so lookups need
                // TryGetValue or ContainsKey.
                if (tex != null) textureByName[key] = tex;
            }
            // Runs only after textureByName is filled.
            LoadTextureDirectory();

            SetTexture33(contentManager.Load<Texture2D>(StringTable.mI()));
            SetTexture342(contentManager.Load<Texture2D>(StringTable.mi()));
            SetTexture362(contentManager.Load<Texture2D>(StringTable.mJ()));
            SetTexture35(contentManager.Load<Texture2D>(StringTable.mj()));
            SetTexture37(contentManager.Load<Texture2D>(StringTable.mK()));
            SetTexture382(contentManager.Load<Texture2D>(StringTable.mk()));
            SetTexture39(contentManager.Load<Texture2D>(StringTable.mL()));
            SetTexture402(contentManager.Load<Texture2D>(StringTable.ml()));
            SetSprite51(contentManager.Load<Texture2D>(StringTable.mM()));
            // fa and contentManager are the same object, assigned at the top, so switching between
            // them here changes nothing and both share one asset cache.
            SetSprite53(fa.Load<Texture2D>(StringTable.mm()));
            SetSprite55(fa.Load<Texture2D>(StringTable.mN()));
            SetSprite58(fa.Load<Texture2D>(StringTable.mn()));
            SetSprite59(fa.Load<Texture2D>(StringTable.mO()));
            SetSprite63(fa.Load<Texture2D>(StringTable.mo()));
            SetSprite65(fa.Load<Texture2D>(StringTable.mP()));
            SetTexture412(fa.Load<Texture2D>(StringTable.mp()));
            SetTexture432(fa.Load<Texture2D>(StringTable.mQ()));
            SetSprite61(fa.Load<Texture2D>(StringTable.mq()));
            SetTexture16(fa.Load<Texture2D>(StringTable.mR()));
            SetTexture61(contentManager.Load<Texture2D>(StringTable.mr()));
            SetTexture62(contentManager.Load<Texture2D>(StringTable.mS()));
            SetSprite20(contentManager.Load<Texture2D>(StringTable.ms()));
            SetSprite33(contentManager.Load<Texture2D>(StringTable.mT()));
            SetSprite35(contentManager.Load<Texture2D>(StringTable.mt()));
            SetSprite36(contentManager.Load<Texture2D>(StringTable.mU()));
            SetSprite37(contentManager.Load<Texture2D>(StringTable.mu()));
            SetSprite38(contentManager.Load<Texture2D>(StringTable.mV()));
            SetSprite60(contentManager.Load<Texture2D>(StringTable.mv()));
            SetSprite64(contentManager.Load<Texture2D>(StringTable.mW()));
            SetSprite66(contentManager.Load<Texture2D>(StringTable.mw()));
            SetSprite62(contentManager.Load<Texture2D>(StringTable.mX()));
            SetSprite39(contentManager.Load<Texture2D>(StringTable.mx()));
            SetSprite40(contentManager.Load<Texture2D>(StringTable.mY()));
            SetSprite41(contentManager.Load<Texture2D>(StringTable.my()));
            SetSprite42(contentManager.Load<Texture2D>(StringTable.mZ()));
            SetSprite43(contentManager.Load<Texture2D>(StringTable.mz()));
            SetSprite44(contentManager.Load<Texture2D>(StringTable.NA()));
            SetSprite45(contentManager.Load<Texture2D>(StringTable.Na()));
            SetSprite46(contentManager.Load<Texture2D>(StringTable.NB()));
            SetSprite47(contentManager.Load<Texture2D>(StringTable.Nb()));
            SetSprite48(contentManager.Load<Texture2D>(StringTable.NC()));
            SetSprite50(contentManager.Load<Texture2D>(StringTable.Nc()));
            SetSprite52(contentManager.Load<Texture2D>(StringTable.ND()));
            SetSprite18(contentManager.Load<Texture2D>(StringTable.Nd()));
            SetSprite54(contentManager.Load<Texture2D>(StringTable.NE()));
            SetTexture42(fa.Load<Texture2D>(StringTable.Ne()));
            SetTexture44(fa.Load<Texture2D>(StringTable.NF()));
            SetSprite56(fa.Load<Texture2D>(StringTable.Nf()));
            SetSprite57(fa.Load<Texture2D>(StringTable.NG()));
            SetSprite34(fa.Load<Texture2D>(StringTable.Ng()));
            SetSprite67(fa.Load<Texture2D>(StringTable.NH()));
            SetSprite68(fa.Load<Texture2D>(StringTable.Nh()));
            SetSprite69(fa.Load<Texture2D>(StringTable.NI()));
            SetTexture012(fa.Load<Texture2D>(StringTable.Ni()));
            SetTexture02(fa.Load<Texture2D>(StringTable.NJ()));
            SetTexture032(fa.Load<Texture2D>(StringTable.Nj()));
            SetTexture04(fa.Load<Texture2D>(StringTable.NK()));
            SetTexture05(fa.Load<Texture2D>(StringTable.Nk()));
            SetTexture06(fa.Load<Texture2D>(StringTable.NL()));
            SetTexture07(fa.Load<Texture2D>(StringTable.Nl()));
            SetTexture08(fa.Load<Texture2D>(StringTable.NM()));
            SetTexture09(fa.Load<Texture2D>(StringTable.Nm()));
            SetTexture10(fa.Load<Texture2D>(StringTable.NN()));
            SetTexture11(fa.Load<Texture2D>(StringTable.Nn()));
            SetTexture12(fa.Load<Texture2D>(StringTable.NO()));
            SetTexture13(fa.Load<Texture2D>(StringTable.No()));
            SetTexture14(fa.Load<Texture2D>(StringTable.NP()));
            SetTexture15(fa.Load<Texture2D>(StringTable.Np()));
            SetTexture17(fa.Load<Texture2D>(StringTable.NQ()));
            SetTexture18(fa.Load<Texture2D>(StringTable.Nq()));
            SetTexture192(fa.Load<Texture2D>(StringTable.NR()));
            SetTexture20(fa.Load<Texture2D>(StringTable.Nr()));
            SetTexture212(fa.Load<Texture2D>(StringTable.NS()));
            SetTexture22(fa.Load<Texture2D>(StringTable.Ns()));
            SetTexture232(fa.Load<Texture2D>(StringTable.NT()));
            SetTexture25(fa.Load<Texture2D>(StringTable.Nt()));
            SetTexture24(fa.Load<Texture2D>(StringTable.NU()));

            // Adds one texture per upgrade Name, loaded from the asset named by DisplayName.
            // Existing keys are kept, so the first upgrade with a given Name wins and later
            // duplicates load nothing; a missing asset throws like the other unwrapped loads.
            foreach (Upgrade upgrade in UpgradeCatalog.AllUpgrades())
            {
                if (!GetTextureLookup().ContainsKey(upgrade.Name))
                {
                    GetTextureLookup()[upgrade.Name] = fa.Load<Texture2D>(upgrade.DisplayName);
                }
            }

            SetTexture26(contentManager.Load<Texture2D>(StringTable.Nu()));
            SetTexture272(contentManager.Load<Texture2D>(StringTable.NV()));
            SetTexture28(contentManager.Load<Texture2D>(StringTable.Nv()));
            SetTexture292(contentManager.Load<Texture2D>(StringTable.NW()));
            SetTexture30(contentManager.Load<Texture2D>(StringTable.Nw()));
            SetTile62(contentManager.Load<Texture2D>(StringTable.NX()));
            SetTile63(contentManager.Load<Texture2D>(StringTable.Nx()));
            SetTile64(contentManager.Load<Texture2D>(StringTable.NY()));
            SetTile64(contentManager.Load<Texture2D>(StringTable.Ny()));
            SetTile65(contentManager.Load<Texture2D>(StringTable.NZ()));
            SetTile66(contentManager.Load<Texture2D>(StringTable.Nz()));
            SetTile67(contentManager.Load<Texture2D>(StringTable.nA()));
            SetTile68(contentManager.Load<Texture2D>(StringTable.na()));
            SetTile69(contentManager.Load<Texture2D>(StringTable.nB()));
            SetTile70(contentManager.Load<Texture2D>(StringTable.nb()));
            FirstTexture = contentManager.Load<Texture2D>(StringTable.nC());
            SecondTexture = contentManager.Load<Texture2D>(StringTable.nc());
            ThirdTexture = contentManager.Load<Texture2D>(StringTable.nD());
            FourthTexture = contentManager.Load<Texture2D>(StringTable.nd());
            // Appends 100 frames in order, so frame n lands at (list count before the loop) + n -
            // 1; that is n - 1 only if the list was empty beforehand.
            for (int frameIndex = 1; frameIndex <= 100; frameIndex++)
            {
                // frameIndex is formatted with the format string from ne() and prefixed with nE();
                // the full asset name also carries nF() in front.
                string frameName = StringTable.nE() + frameIndex.ToString(StringTable.ne());
                Texture2D frameTexture = contentManager.Load<Texture2D>(StringTable.nF() + frameName);
                GetTextureList().Add(frameTexture);
            }

            // Each effect loads in its own try, so a missing one nulls only its own field and the
            // rest still load; code using these fields must allow null.
            try { postEffect01 = contentManager.Load<Effect>(StringTable.nf()); }
            catch (ContentLoadException) { postEffect01 = null; }
            // These two share one try: if the second load fails, the first is reset to null even
            // though it loaded, so the pair ends up either both present or both null.
            try
            {
                postEffect03 = contentManager.Load<Effect>(StringTable.nG());
                postEffect04 = contentManager.Load<Effect>(StringTable.ng());
            }
            catch (ContentLoadException)
            {
                postEffect03 = null;
                postEffect04 = null;
            }
            try { postEffect05 = contentManager.Load<Effect>(StringTable.nH()); }
            catch (ContentLoadException) { postEffect05 = null; }
            try { postEffect06 = contentManager.Load<Effect>(StringTable.nh()); }
            catch (ContentLoadException) { postEffect06 = null; }
            try { postEffect07 = contentManager.Load<Effect>(StringTable.nI()); }
            catch (ContentLoadException) { postEffect07 = null; }
            try { postEffect02 = contentManager.Load<Effect>(StringTable.ni()); }
            catch (ContentLoadException) { postEffect02 = null; }
            try { postEffect08 = contentManager.Load<Effect>(StringTable.nJ()); }
            catch (ContentLoadException) { postEffect08 = null; }
            try { postEffect09 = contentManager.Load<Effect>(StringTable.nj()); }
            catch (ContentLoadException) { postEffect09 = null; }
            try { postEffect10 = contentManager.Load<Effect>(StringTable.nK()); }
            catch (ContentLoadException) { postEffect10 = null; }
            // This one catches every exception type, not just ContentLoadException, and writes the
            // exception type name, the q() separator and the message into Caption.
            try { postEffect11 = contentManager.Load<Effect>(StringTable.nk()); }
            catch (System.Exception ex)
            {
                postEffect11 = null;
                Caption = ex.GetType().Name + StringTable.q() + ex.Message;
            }

            // Taken from the viewport at construction; the render target below keeps this size,
            // and nothing here resizes it later.
            TargetWidth = fb.Viewport.Width;
            TargetHeight = fb.Viewport.Height;
            // This overload creates a Color-format target with no depth buffer.
            lightTarget = new RenderTarget2D(graphicsDevice, TargetWidth, TargetHeight);

            // Same reuse pattern as sharedTexture01: CreateCircleTexture runs with argument 2000
            // only when the cached texture fails IsTextureUsable, and the result is shared through
            // circleTexture.
            if (!IsTextureUsable(sharedTexture02, graphicsDevice))
            {
                sharedTexture02 = CreateCircleTexture(graphicsDevice, 2000);
            }
            circleTexture = sharedTexture02;
        }
    }
}
