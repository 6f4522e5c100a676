/*
 * Stores many tile textures in fields, each with a public getter and usually a private setter,
 * plus a group of getters that load and keep their texture on first use through GetCachedTexture,
 * keyed by StringTable entries. GetTileAt chooses from a four-slot array, and
 * PickTileInGroupByHash from four one-texture pools, both built once by InitializeTileGroups. The
 * two hash pickers combine two integer seeds into the same unsigned hash, so equal seeds always
 * give the same texture. Each picker falls back to a wider choice when its pool is absent or
 * empty: group pick, then frame list, then GetTexture612.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using App.Strings;

namespace Core
{
    public partial class ArtCatalog
    {
        /// <summary>
        /// The setters are private, so these fields are assigned only from inside this class, and
        /// each getter returns whatever was last assigned, null included.
        /// </summary>
        private void SetTile01(Texture2D fa) => texture207 = fa;
        public Texture2D GetTile02() => texture208;
        private void SetTile02(Texture2D fa) => texture208 = fa;
        public Texture2D GetTile03() => texture209;
        private void SetTile03(Texture2D fa) => texture209 = fa;
        public Texture2D GetTile04() => texture210;
        private void SetTile04(Texture2D fa) => texture210 = fa;
        public Texture2D GetTile05() => texture211;
        private void SetTile05(Texture2D fa) => texture211 = fa;
        public Texture2D GetTile06() => texture212;
        private void SetTile06(Texture2D fa) => texture212 = fa;
        public Texture2D GetTile07() => texture213;
        private void SetTile07(Texture2D fa) => texture213 = fa;
        public Texture2D GetTile08() => texture214;
        private void SetTile08(Texture2D fa) => texture214 = fa;
        public Texture2D GetTile09() => texture215;
        private void SetTile09(Texture2D fa) => texture215 = fa;
        public Texture2D GetTile10() => texture216;
        private void SetTile10(Texture2D fa) => texture216 = fa;
        public Texture2D GetTile11() => texture217;
        private void SetTile11(Texture2D fa) => texture217 = fa;
        public Texture2D GetTile12() => texture218;
        private void SetTile12(Texture2D fa) => texture218 = fa;
        public Texture2D GetTile13() => texture219;
        private void SetTile13(Texture2D fa) => texture219 = fa;
        public Texture2D GetTile14() => texture220;
        private void SetTile14(Texture2D fa) => texture220 = fa;
        public Texture2D GetTile15() => texture221;
        private void SetTile15(Texture2D fa) => texture221 = fa;

        /// <summary>
        /// The first call loads the texture and stores it, and later calls return the stored field
        /// without another lookup; if GetCachedTexture gives null, the field stays null and the
        /// next call looks it up again.
        /// </summary>
        public Texture2D GetTile16() => texture222 ?? (texture222 = GetCachedTexture(StringTable.kb()));
        public Texture2D GetTile17() => texture223 ?? (texture223 = GetCachedTexture(StringTable.kC()));
        public Texture2D GetTile18() => texture224 ?? (texture224 = GetCachedTexture(StringTable.kc()));
        public Texture2D GetTile19() => texture225 ?? (texture225 = GetCachedTexture(StringTable.kD()));
        public Texture2D GetTile20() => texture226 ?? (texture226 = GetCachedTexture(StringTable.kd()));
        public Texture2D GetTile21() => texture227 ?? (texture227 = GetCachedTexture(StringTable.kE()));
        public Texture2D GetTile22() => texture228 ?? (texture228 = GetCachedTexture(StringTable.ke()));
        /// <summary>
        /// Declared out of numeric order, but the pairing still follows the fields: GetTile23 reads
        /// texture229, GetTile24 reads texture230, and GetTile25 reads texture231.
        /// </summary>
        public Texture2D GetTile25() => texture231 ?? (texture231 = GetCachedTexture(StringTable.kF()));
        public Texture2D GetTile23() => texture229 ?? (texture229 = GetCachedTexture(StringTable.kf()));
        public Texture2D GetTile24() => texture230 ?? (texture230 = GetCachedTexture(StringTable.kG()));

        /// <summary>
        /// Returns the list reference itself, so a caller that adds or removes items changes the
        /// pool PickTileByHash draws from.
        /// </summary>
        public List<Texture2D> GetFrameTextures() => frameTextures;
        private void SetFrameTextures(List<Texture2D> fa) => frameTextures = fa;

        /// <summary>
        /// The default is the plain getter GetTile05, so it is null until SetTile05 has assigned
        /// texture211.
        /// </summary>
        public Texture2D GetDefaultTile() => GetTile05();

        /// <summary>
        /// After initialization, valid variants are 0 to 3; a negative or larger variant, or a null
        /// slot, yields the default tile. For example, variant 4 returns GetTile05 and variant 2
        /// returns the texture GetTile13 held when the slots were built.
        /// </summary>
        public Texture2D GetTileAt(int variant)
        {
            // This runs before the bounds check; on the first call textureArray06 is still null
            // and every variant would otherwise fall to the default.
            InitializeTileGroups();

            if (textureArray06 == null || variant < 0 || variant >= textureArray06.Length)
                return GetDefaultTile();

            // The slots hold the references the getters returned at build time, so a later
            // SetTile09, SetTile10, SetTile13 or SetTile15 does not change what is returned here.
            return textureArray06[variant] ?? GetDefaultTile();
        }

        /// <summary>
        /// Picks one frame texture deterministically from two seeds, so the same pair always gets
        /// the same texture while the frame list is unchanged.
        /// </summary>
        public Texture2D PickTileByHash(int xSeed, int ySeed)
        {
            // A null or empty frame list would leave nothing to index, and the modulo below would
            // divide by zero, so GetTexture612 is returned instead.
            if (GetFrameTextures() == null || GetFrameTextures().Count == 0)
                return GetTexture612();

            // Both seeds are cast to uint, so negative seeds take part as their two's-complement
            // bit patterns. Each is multiplied by its own odd constant and the two products are
            // XORed.
            uint ok = (uint)((uint)xSeed * 374761393u ^ (uint)ySeed * 668265263u);
            // Folding the high bits down and multiplying again spreads each seed's influence
            // across all bits, so the low bits the modulo relies on depend on both seeds.
            ok = (ok ^ (ok >> 13)) * 1274126177u;
            ok ^= ok >> 16;

            // The unsigned remainder lies in 0 to Count-1, so the int index is never negative.
            // With three frames and a final hash of 10, index 10 % 3 = 1 is chosen.
            return GetFrameTextures()[(int)(ok % (uint)GetFrameTextures().Count)];
        }

        /// <summary>
        /// The null check on textureListArray makes this run its body only once; both arrays are
        /// built in the same pass, and index n of each belongs to the same group.
        /// </summary>
        private void InitializeTileGroups()
        {
            if (textureListArray != null)
                return;

            textureListArray = new List<Texture2D>[4];
            textureArray06 = new Texture2D[4];

            // Each group pool holds a single texture loaded by key, while the matching slot in
            // textureArray06 takes an already-assigned tile field.
            textureListArray[0] = new List<Texture2D> { GetCachedTexture(StringTable.kg()) };
            textureArray06[0] = GetTile09();

            textureListArray[1] = new List<Texture2D> { GetCachedTexture(StringTable.kH()) };
            textureArray06[1] = GetTile10();

            textureListArray[2] = new List<Texture2D> { GetCachedTexture(StringTable.kh()) };
            textureArray06[2] = GetTile13();

            textureListArray[3] = new List<Texture2D> { GetCachedTexture(StringTable.kI()) };
            textureArray06[3] = GetTile15();
        }

        /// <summary>
        /// Picks within one of the four group pools using the same hash as PickTileByHash, so a
        /// given seed pair maps the same way in both methods.
        /// </summary>
        public Texture2D PickTileInGroupByHash(int group, int xSeed, int ySeed)
        {
            InitializeTileGroups();

            // A group outside 0 to 3 falls back to the whole frame list with the same seeds rather
            // than failing.
            if (textureListArray == null || group < 0 || group >= textureListArray.Length)
                return PickTileByHash(xSeed, ySeed);

            List<Texture2D> pool = textureListArray[group];
            // An empty pool would make the modulo below divide by zero, so this case also falls
            // back to the frame list.
            if (pool == null || pool.Count == 0)
                return PickTileByHash(xSeed, ySeed);

            uint ok = (uint)((uint)xSeed * 374761393u ^ (uint)ySeed * 668265263u);
            ok = (ok ^ (ok >> 13)) * 1274126177u;
            ok ^= ok >> 16;

            // Each pool built by InitializeTileGroups has one entry, so the remainder here is
            // always 0 and the group's single texture is returned whatever the seeds.
            return pool[(int)(ok % (uint)pool.Count)];
        }

        /// <summary>
        /// A second run of plain field pairs, GetTile26 to GetTile70 over texture232 to texture276,
        /// with no loading or fallback: each returns null until assigned.
        /// </summary>
        public Texture2D GetTile26() => texture232;
        private void SetTile26(Texture2D fa) => texture232 = fa;
        public Texture2D GetTile27() => texture233;
        private void SetTile27(Texture2D fa) => texture233 = fa;
        public Texture2D GetTile28() => texture234;
        private void SetTile28(Texture2D fa) => texture234 = fa;
        public Texture2D GetTile29() => texture235;
        private void SetTile29(Texture2D fa) => texture235 = fa;
        public Texture2D GetTile30() => texture236;
        private void SetTile30(Texture2D fa) => texture236 = fa;
        public Texture2D GetTile31() => texture237;
        private void SetTile31(Texture2D fa) => texture237 = fa;
        public Texture2D GetTile32() => texture238;
        private void SetTile32(Texture2D fa) => texture238 = fa;
        public Texture2D GetTile33() => texture239;
        private void SetTile33(Texture2D fa) => texture239 = fa;
        public Texture2D GetTile34() => texture240;
        private void SetTile34(Texture2D fa) => texture240 = fa;
        public Texture2D GetTile35() => texture241;
        private void SetTile35(Texture2D fa) => texture241 = fa;
        public Texture2D GetTile36() => texture242;
        private void SetTile36(Texture2D fa) => texture242 = fa;
        public Texture2D GetTile37() => texture243;
        private void SetTile37(Texture2D fa) => texture243 = fa;
        public Texture2D GetTile38() => texture244;
        private void SetTile38(Texture2D fa) => texture244 = fa;
        public Texture2D GetTile39() => texture245;
        private void SetTile39(Texture2D fa) => texture245 = fa;
        public Texture2D GetTile40() => texture246;
        private void SetTile40(Texture2D fa) => texture246 = fa;
        public Texture2D GetTile41() => texture247;
        private void SetTile41(Texture2D fa) => texture247 = fa;
        public Texture2D GetTile42() => texture248;
        /// <summary>
        /// Despite its name, SetTileList assigns texture248, the field GetTile42 returns.
        /// </summary>
        private void SetTileList(Texture2D fa) => texture248 = fa;
        public Texture2D GetTile43() => texture249;
        private void SetTile43(Texture2D fa) => texture249 = fa;
        public Texture2D GetTile44() => texture250;
        private void SetTile44(Texture2D fa) => texture250 = fa;
        public Texture2D GetTile45() => texture251;
        private void SetTile45(Texture2D fa) => texture251 = fa;
        public Texture2D GetTile46() => texture252;
        private void SetTile46(Texture2D fa) => texture252 = fa;
        public Texture2D GetTile47() => texture253;
        private void SetTile47(Texture2D fa) => texture253 = fa;
        public Texture2D GetTile48() => texture254;
        private void SetTile48(Texture2D fa) => texture254 = fa;
        public Texture2D GetTile49() => texture255;
        private void SetTile49(Texture2D fa) => texture255 = fa;
        public Texture2D GetTile50() => texture256;
        private void SetTile50(Texture2D fa) => texture256 = fa;
        public Texture2D GetTile51() => texture257;
        private void SetTile51(Texture2D fa) => texture257 = fa;
        public Texture2D GetTile52() => texture258;
        private void SetTile52(Texture2D fa) => texture258 = fa;
        public Texture2D GetTile53() => texture259;
        private void SetTile53(Texture2D fa) => texture259 = fa;
        public Texture2D GetTile54() => texture260;
        private void SetTile54(Texture2D fa) => texture260 = fa;
        public Texture2D GetTile55() => texture261;
        private void SetTile55(Texture2D fa) => texture261 = fa;
        public Texture2D GetTile56() => texture262;
        private void SetTile56(Texture2D fa) => texture262 = fa;
        public Texture2D GetTile57() => texture263;
        private void SetTile57(Texture2D fa) => texture263 = fa;
        public Texture2D GetTile58() => texture264;
        private void SetTile58(Texture2D fa) => texture264 = fa;
        public Texture2D GetTile59() => texture265;
        private void SetTile59(Texture2D fa) => texture265 = fa;
        public Texture2D GetTile60() => texture266;
        private void SetTile60(Texture2D fa) => texture266 = fa;
        public Texture2D GetTile61() => texture267;
        private void SetTile61(Texture2D fa) => texture267 = fa;
        public Texture2D GetTile62() => texture268;
        private void SetTile62(Texture2D fa) => texture268 = fa;
        public Texture2D GetTile63() => texture269;
        private void SetTile63(Texture2D fa) => texture269 = fa;
        public Texture2D GetTile64() => texture270;
        private void SetTile64(Texture2D fa) => texture270 = fa;
        public Texture2D GetTile65() => texture271;
        private void SetTile65(Texture2D fa) => texture271 = fa;
        public Texture2D GetTile66() => texture272;
        private void SetTile66(Texture2D fa) => texture272 = fa;
        public Texture2D GetTile67() => texture273;
        private void SetTile67(Texture2D fa) => texture273 = fa;
        public Texture2D GetTile68() => texture274;
        private void SetTile68(Texture2D fa) => texture274 = fa;
        public Texture2D GetTile69() => texture275;
        private void SetTile69(Texture2D fa) => texture275 = fa;
        public Texture2D GetTile70() => texture276;
        private void SetTile70(Texture2D fa) => texture276 = fa;
        /// <summary>
        /// GetTile71 reads firstTexture instead of continuing the texture-number sequence.
        /// </summary>
        public Texture2D GetTile71() => firstTexture;
    }
}
