/*
 * Exposes each texture and texture array the catalog holds through a public getter and a private
 * setter, with one pair per field on each line. Getters hand back the stored reference as is, with
 * no loading, copying or null check, so a caller sees whatever the field holds at the moment of
 * the call. Setters can be reached only from code inside ArtCatalog, which in C# includes its
 * other partial files, so every change to these fields goes through the class itself. Method names
 * and field numbers don't always match, so the field named in each body decides which texture a
 * call touches.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    public partial class ArtCatalog
    {
        /// <summary>
        /// GetTexture01 and SetTexture01 share the field texture01, so a value stored by the setter
        /// is what the next get returns.
        /// </summary>
        public Texture2D GetTexture01() { return texture01; } private void SetTexture01(Texture2D value) { texture01 = value; }
        /// <summary>
        /// The getter and setter here are named GetTexture022 and SetTexture022, yet both read and
        /// write texture02, so a search for GetTexture02 will not find them; search by the field
        /// instead.
        /// </summary>
        public Texture2D GetTexture022() { return texture02; } private void SetTexture022(Texture2D value) { texture02 = value; }
        public Texture2D GetTexture03() { return texture03; } private void SetTexture03(Texture2D value) { texture03 = value; }
        public Texture2D GetTexture042() { return texture04; } private void SetTexture042(Texture2D value) { texture04 = value; }
        public Texture2D GetTexture052() { return texture05; } private void SetTexture052(Texture2D value) { texture05 = value; }
        public Texture2D GetTexture062() { return texture06; } private void SetTexture062(Texture2D value) { texture06 = value; }
        public Texture2D GetTexture072() { return texture07; } private void SetTexture072(Texture2D value) { texture07 = value; }
        public Texture2D GetTexture082() { return texture08; } private void SetTexture082(Texture2D value) { texture08 = value; }
        public Texture2D GetTexture092() { return texture09; } private void SetTexture092(Texture2D value) { texture09 = value; }
        public Texture2D GetTexture102() { return texture10; } private void SetTexture102(Texture2D value) { texture10 = value; }
        public Texture2D GetTexture112() { return texture11; } private void SetTexture112(Texture2D value) { texture11 = value; }
        public Texture2D GetTexture122() { return texture12; } private void SetTexture122(Texture2D value) { texture12 = value; }
        public Texture2D GetTexture132() { return texture13; } private void SetTexture132(Texture2D value) { texture13 = value; }
        public Texture2D GetTexture142() { return texture14; } private void SetTexture142(Texture2D value) { texture14 = value; }
        /// <summary>
        /// The getter keeps the plain name GetTexture15 while the setter is SetTexture152, and both
        /// still act on texture15, so renaming one does not require renaming the other.
        /// </summary>
        public Texture2D GetTexture15() { return texture15; } private void SetTexture152(Texture2D value) { texture15 = value; }
        public Texture2D GetTexture162() { return texture16; } private void SetTexture162(Texture2D value) { texture16 = value; }
        /// <summary>
        /// The split is the same as for texture15: GetTexture17 and SetTexture172 both work on
        /// texture17.
        /// </summary>
        public Texture2D GetTexture17() { return texture17; } private void SetTexture172(Texture2D value) { texture17 = value; }
        public Texture2D GetTexture182() { return texture18; } private void SetTexture182(Texture2D value) { texture18 = value; }
        /// <summary>
        /// From texture19 up to texture52, odd-numbered pairs use the plain number on both names,
        /// while even-numbered pairs add the trailing 2 on both. For example, GetTexture19 and
        /// SetTexture19 serve texture19, and GetTexture202 and SetTexture202 serve texture20.
        /// </summary>
        public Texture2D GetTexture19() { return texture19; } private void SetTexture19(Texture2D value) { texture19 = value; }
        public Texture2D GetTexture202() { return texture20; } private void SetTexture202(Texture2D value) { texture20 = value; }
        public Texture2D GetTexture21() { return texture21; } private void SetTexture21(Texture2D value) { texture21 = value; }
        public Texture2D GetTexture222() { return texture22; } private void SetTexture222(Texture2D value) { texture22 = value; }
        public Texture2D GetTexture23() { return texture23; } private void SetTexture23(Texture2D value) { texture23 = value; }
        public Texture2D GetTexture242() { return texture24; } private void SetTexture242(Texture2D value) { texture24 = value; }
        public Texture2D GetTexture252() { return texture25; } private void SetTexture252(Texture2D value) { texture25 = value; }
        public Texture2D GetTexture262() { return texture26; } private void SetTexture262(Texture2D value) { texture26 = value; }
        public Texture2D GetTexture27() { return texture27; } private void SetTexture27(Texture2D value) { texture27 = value; }
        public Texture2D GetTexture282() { return texture28; } private void SetTexture282(Texture2D value) { texture28 = value; }
        public Texture2D GetTexture29() { return texture29; } private void SetTexture29(Texture2D value) { texture29 = value; }
        public Texture2D GetTexture302() { return texture30; } private void SetTexture302(Texture2D value) { texture30 = value; }
        public Texture2D GetTexture31() { return texture31; } private void SetTexture31(Texture2D value) { texture31 = value; }
        public Texture2D GetTexture322() { return texture32; } private void SetTexture322(Texture2D value) { texture32 = value; }
        public Texture2D GetTexture33() { return texture33; } private void SetTexture33(Texture2D value) { texture33 = value; }
        public Texture2D GetTexture342() { return texture34; } private void SetTexture342(Texture2D value) { texture34 = value; }
        public Texture2D GetTexture35() { return texture35; } private void SetTexture35(Texture2D value) { texture35 = value; }
        public Texture2D GetTexture362() { return texture36; } private void SetTexture362(Texture2D value) { texture36 = value; }
        public Texture2D GetTexture37() { return texture37; } private void SetTexture37(Texture2D value) { texture37 = value; }
        public Texture2D GetTexture382() { return texture38; } private void SetTexture382(Texture2D value) { texture38 = value; }
        public Texture2D GetTexture39() { return texture39; } private void SetTexture39(Texture2D value) { texture39 = value; }
        public Texture2D GetTexture402() { return texture40; } private void SetTexture402(Texture2D value) { texture40 = value; }
        public Texture2D GetTexture41() { return texture41; } private void SetTexture41(Texture2D value) { texture41 = value; }
        public Texture2D GetTexture422() { return texture42; } private void SetTexture422(Texture2D value) { texture42 = value; }
        public Texture2D GetTexture43() { return texture43; } private void SetTexture43(Texture2D value) { texture43 = value; }
        public Texture2D GetTexture442() { return texture44; } private void SetTexture442(Texture2D value) { texture44 = value; }
        public Texture2D GetTexture45() { return texture45; } private void SetTexture45(Texture2D value) { texture45 = value; }
        public Texture2D GetTexture462() { return texture46; } private void SetTexture462(Texture2D value) { texture46 = value; }
        public Texture2D GetTexture47() { return texture47; } private void SetTexture47(Texture2D value) { texture47 = value; }
        public Texture2D GetTexture482() { return texture48; } private void SetTexture482(Texture2D value) { texture48 = value; }
        public Texture2D GetTexture49() { return texture49; } private void SetTexture49(Texture2D value) { texture49 = value; }
        public Texture2D GetTexture502() { return texture50; } private void SetTexture502(Texture2D value) { texture50 = value; }
        public Texture2D GetTexture51() { return texture51; } private void SetTexture51(Texture2D value) { texture51 = value; }
        public Texture2D GetTexture522() { return texture52; } private void SetTexture522(Texture2D value) { texture52 = value; }
        public Texture2D GetTexture53() { return texture53; } private void SetTexture53(Texture2D value) { texture53 = value; }
        /// <summary>
        /// From texture53 through texture63, both names match the field number exactly; for
        /// example, GetTexture54 and SetTexture54 serve texture54.
        /// </summary>
        public Texture2D GetTexture54() { return texture54; } private void SetTexture54(Texture2D value) { texture54 = value; }
        public Texture2D GetTexture55() { return texture55; } private void SetTexture55(Texture2D value) { texture55 = value; }
        public Texture2D GetTexture56() { return texture56; } private void SetTexture56(Texture2D value) { texture56 = value; }
        public Texture2D GetTexture57() { return texture57; } private void SetTexture57(Texture2D value) { texture57 = value; }
        public Texture2D GetTexture58() { return texture58; } private void SetTexture58(Texture2D value) { texture58 = value; }
        public Texture2D GetTexture59() { return texture59; } private void SetTexture59(Texture2D value) { texture59 = value; }
        public Texture2D GetTexture60() { return texture60; } private void SetTexture60(Texture2D value) { texture60 = value; }
        public Texture2D GetTexture61() { return texture61; } private void SetTexture61(Texture2D value) { texture61 = value; }
        public Texture2D GetTexture62() { return texture62; } private void SetTexture62(Texture2D value) { texture62 = value; }
        public Texture2D GetTexture63() { return texture63; } private void SetTexture63(Texture2D value) { texture63 = value; }
        /// <summary>
        /// For texture64 to texture66, only the getters carry the extra 2, as in GetTexture642,
        /// while the setters use the plain number, as in SetTexture64.
        /// </summary>
        public Texture2D GetTexture642() { return texture64; } private void SetTexture64(Texture2D value) { texture64 = value; }
        public Texture2D GetTexture652() { return texture65; } private void SetTexture65(Texture2D value) { texture65 = value; }
        public Texture2D GetTexture662() { return texture66; } private void SetTexture66(Texture2D value) { texture66 = value; }
        /// <summary>
        /// The array accessors return and store the array reference itself, not a copy. Because
        /// arrays are reference types, a caller that writes into the returned array changes the
        /// elements every later GetTextureArray1 call sees, while SetTextureArray1 swaps in a whole
        /// new array at once.
        /// </summary>
        public Texture2D[] GetTextureArray1() { return textureArray01; } private void SetTextureArray1(Texture2D[] value) { textureArray01 = value; }
        /// <summary>
        /// GetTextureArray2 and SetTextureArray2 follow the same sharing rule on textureArray02.
        /// The two arrays are separate fields, so setting one leaves the other untouched.
        /// </summary>
        public Texture2D[] GetTextureArray2() { return textureArray02; } private void SetTextureArray2(Texture2D[] value) { textureArray02 = value; }
        /// <summary>
        /// From here the method number runs two above the field it uses. GetTexture69 and
        /// SetTexture69 read and write texture67, and GetTexture70 uses texture68, so no method
        /// with a given number here reaches the field of that number.
        /// </summary>
        public Texture2D GetTexture69() { return texture67; } private void SetTexture69(Texture2D value) { texture67 = value; }
        public Texture2D GetTexture70() { return texture68; } private void SetTexture70(Texture2D value) { texture68 = value; }
        /// <summary>
        /// GetTexture71 pairs with texture69, so texture69 is reached through GetTexture71, while
        /// GetTexture69 returns texture67.
        /// </summary>
        public Texture2D GetTexture71() { return texture69; } private void SetTexture71(Texture2D value) { texture69 = value; }
        /// <summary>
        /// The last pair, GetTexture72 and SetTexture72, works on texture70 and keeps the same
        /// two-step offset that begins at texture67.
        /// </summary>
        public Texture2D GetTexture72() { return texture70; } private void SetTexture72(Texture2D value) { texture70 = value; }
    }
}
