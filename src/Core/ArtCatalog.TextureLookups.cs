/*
 * Gives the rest of the program read access to the catalog's textures. Most members are one-line
 * getters that return a stored Texture2D field, and most of them have a private setter, so only
 * code inside ArtCatalog can reassign the field. Two lookups hold real logic: GetTextureByElement
 * uses an ElementType as an array index, and GetTextureByName searches a string-keyed dictionary.
 * Both return null instead of throwing when the data is not there. The collection getters hand
 * back the stored List and Dictionary objects themselves, so a caller that edits them changes what
 * every later lookup sees.
 */
using System.Collections.Generic;
using EvvaBex;
using Microsoft.Xna.Framework.Graphics;

namespace Core;

public partial class ArtCatalog
{
	/// <summary>
	/// Returns the field's reference as it is; nothing is loaded or copied here, so every caller
	/// shares the same Texture2D instance.
	/// </summary>
	public Texture2D GetTexture012()
	{
		return texture012;
	}

	/// <summary>
	/// Private, so texture012 can only be replaced from within ArtCatalog; the argument is stored
	/// without a check, so null is accepted and later getters return it.
	/// </summary>
	private void SetTexture012(Texture2D fa)
	{
		texture012 = fa;
	}

	/// <summary>
	/// Getter names and field names do not line up digit for digit (GetTexture02 reads texture022),
	/// so pair each getter with its setter by the field they both touch, not by the method name.
	/// </summary>
	public Texture2D GetTexture02()
	{
		return texture022;
	}

	private void SetTexture02(Texture2D fa)
	{
		texture022 = fa;
	}

	public Texture2D GetTexture032()
	{
		return texture032;
	}

	private void SetTexture032(Texture2D fa)
	{
		texture032 = fa;
	}

	public Texture2D GetTexture04()
	{
		return texture042;
	}

	private void SetTexture04(Texture2D fa)
	{
		texture042 = fa;
	}

	public Texture2D GetTexture05()
	{
		return texture052;
	}

	private void SetTexture05(Texture2D fa)
	{
		texture052 = fa;
	}

	public Texture2D GetTexture06()
	{
		return texture062;
	}

	private void SetTexture06(Texture2D fa)
	{
		texture062 = fa;
	}

	public Texture2D GetTexture07()
	{
		return texture072;
	}

	private void SetTexture07(Texture2D fa)
	{
		texture072 = fa;
	}

	public Texture2D GetTexture08()
	{
		return texture082;
	}

	private void SetTexture08(Texture2D fa)
	{
		texture082 = fa;
	}

	public Texture2D GetTexture09()
	{
		return texture092;
	}

	private void SetTexture09(Texture2D fa)
	{
		texture092 = fa;
	}

	public Texture2D GetTexture10()
	{
		return texture102;
	}

	private void SetTexture10(Texture2D fa)
	{
		texture102 = fa;
	}

	public Texture2D GetTexture11()
	{
		return texture112;
	}

	private void SetTexture11(Texture2D fa)
	{
		texture112 = fa;
	}

	public Texture2D GetTexture12()
	{
		return texture122;
	}

	private void SetTexture12(Texture2D fa)
	{
		texture122 = fa;
	}

	public Texture2D GetTexture13()
	{
		return texture132;
	}

	private void SetTexture13(Texture2D fa)
	{
		texture132 = fa;
	}

	public Texture2D GetTexture14()
	{
		return texture142;
	}

	private void SetTexture14(Texture2D fa)
	{
		texture142 = fa;
	}

	public Texture2D GetTexture152()
	{
		return texture152;
	}

	private void SetTexture15(Texture2D fa)
	{
		texture152 = fa;
	}

	/// <summary>
	/// From here on, each getter number maps to the field number plus 139, in declaration order:
	/// GetTexture16 reads texture155, and GetTexture25 reads texture164 (25 + 139).
	/// </summary>
	public Texture2D GetTexture16()
	{
		return texture155;
	}

	private void SetTexture16(Texture2D fa)
	{
		texture155 = fa;
	}

	public Texture2D GetTexture172()
	{
		return texture156;
	}

	private void SetTexture17(Texture2D fa)
	{
		texture156 = fa;
	}

	public Texture2D GetTexture18()
	{
		return texture157;
	}

	private void SetTexture18(Texture2D fa)
	{
		texture157 = fa;
	}

	public Texture2D GetTexture192()
	{
		return texture158;
	}

	private void SetTexture192(Texture2D fa)
	{
		texture158 = fa;
	}

	public Texture2D GetTexture20()
	{
		return texture159;
	}

	private void SetTexture20(Texture2D fa)
	{
		texture159 = fa;
	}

	public Texture2D GetTexture212()
	{
		return texture160;
	}

	private void SetTexture212(Texture2D fa)
	{
		texture160 = fa;
	}

	public Texture2D GetTexture22()
	{
		return texture161;
	}

	private void SetTexture22(Texture2D fa)
	{
		texture161 = fa;
	}

	public Texture2D GetTexture232()
	{
		return texture162;
	}

	private void SetTexture232(Texture2D fa)
	{
		texture162 = fa;
	}

	public Texture2D GetTexture24()
	{
		return texture163;
	}

	private void SetTexture24(Texture2D fa)
	{
		texture163 = fa;
	}

	public Texture2D GetTexture25()
	{
		return texture164;
	}

	private void SetTexture25(Texture2D fa)
	{
		texture164 = fa;
	}

	/// <summary>
	/// Returns the namedTextures dictionary itself. It is read from a different field than
	/// GetNamedTextures (caseInsensitiveTextures) and GetTextureByName (textureByName), so choose
	/// the accessor by the field it reads.
	/// </summary>
	public Dictionary<string, Texture2D> GetTextureLookup()
	{
		return namedTextures;
	}

	public Texture2D GetTexture26()
	{
		return texture165;
	}

	private void SetTexture26(Texture2D fa)
	{
		texture165 = fa;
	}

	public Texture2D GetTexture272()
	{
		return texture166;
	}

	private void SetTexture272(Texture2D fa)
	{
		texture166 = fa;
	}

	public Texture2D GetTexture28()
	{
		return texture167;
	}

	private void SetTexture28(Texture2D fa)
	{
		texture167 = fa;
	}

	/// <summary>
	/// Same offset as above: 29 + 139 gives texture168.
	/// </summary>
	public Texture2D GetTexture292()
	{
		return texture168;
	}

	private void SetTexture292(Texture2D fa)
	{
		texture168 = fa;
	}

	public Texture2D GetTexture30()
	{
		return texture169;
	}

	private void SetTexture30(Texture2D fa)
	{
		texture169 = fa;
	}

	public Texture2D GetTexture312()
	{
		return texture170;
	}

	private void SetTexture312(Texture2D fa)
	{
		texture170 = fa;
	}

	public Texture2D GetTexture32()
	{
		return texture171;
	}

	private void SetTexture32(Texture2D fa)
	{
		texture171 = fa;
	}

	public Texture2D GetTexture332()
	{
		return texture172;
	}

	private void SetTexture332(Texture2D fa)
	{
		texture172 = fa;
	}

	public Texture2D GetTexture34()
	{
		return texture173;
	}

	private void SetTexture34(Texture2D fa)
	{
		texture173 = fa;
	}

	public Texture2D GetTexture352()
	{
		return texture174;
	}

	private void SetTexture352(Texture2D fa)
	{
		texture174 = fa;
	}

	public Texture2D GetTexture36()
	{
		return texture175;
	}

	private void SetTexture36(Texture2D fa)
	{
		texture175 = fa;
	}

	public Texture2D GetTexture372()
	{
		return texture176;
	}

	private void SetTexture372(Texture2D fa)
	{
		texture176 = fa;
	}

	public Texture2D GetTexture38()
	{
		return texture177;
	}

	private void SetTexture38(Texture2D fa)
	{
		texture177 = fa;
	}

	public Texture2D GetTexture392()
	{
		return texture178;
	}

	/// <summary>
	/// Setter suffixes repeat the getter's trailing 2 (SetTexture392 writes the field GetTexture392
	/// reads), so the two names still match even where the field number differs.
	/// </summary>
	private void SetTexture392(Texture2D fa)
	{
		texture178 = fa;
	}

	public Texture2D GetTexture40()
	{
		return texture179;
	}

	private void SetTexture40(Texture2D fa)
	{
		texture179 = fa;
	}

	public Texture2D GetTexture412()
	{
		return texture180;
	}

	private void SetTexture412(Texture2D fa)
	{
		texture180 = fa;
	}

	public Texture2D GetTexture42()
	{
		return texture181;
	}

	private void SetTexture42(Texture2D fa)
	{
		texture181 = fa;
	}

	public Texture2D GetTexture432()
	{
		return texture182;
	}

	private void SetTexture432(Texture2D fa)
	{
		texture182 = fa;
	}

	public Texture2D GetTexture44()
	{
		return texture183;
	}

	private void SetTexture44(Texture2D fa)
	{
		texture183 = fa;
	}

	public Texture2D GetTexture452()
	{
		return texture184;
	}

	private void SetTexture452(Texture2D fa)
	{
		texture184 = fa;
	}

	public Texture2D GetTexture46()
	{
		return texture185;
	}

	private void SetTexture46(Texture2D fa)
	{
		texture185 = fa;
	}

	public Texture2D GetTexture472()
	{
		return texture186;
	}

	private void SetTexture472(Texture2D fa)
	{
		texture186 = fa;
	}

	public Texture2D GetTexture48()
	{
		return texture187;
	}

	private void SetTexture48(Texture2D fa)
	{
		texture187 = fa;
	}

	public Texture2D GetTexture492()
	{
		return texture188;
	}

	private void SetTexture492(Texture2D fa)
	{
		texture188 = fa;
	}

	public Texture2D GetTexture50()
	{
		return texture189;
	}

	private void SetTexture50(Texture2D fa)
	{
		texture189 = fa;
	}

	public Texture2D GetTexture512()
	{
		return texture190;
	}

	private void SetTexture512(Texture2D fa)
	{
		texture190 = fa;
	}

	/// <summary>
	/// Maps an element directly to a slot in textureArray; the array's order must match the enum's
	/// numeric values for the right texture to come back.
	/// </summary>
	public Texture2D GetTextureByElement(ElementType fa)
	{
		// The enum's underlying integer is the index, so an ElementType whose value is 3 reads
		// textureArray[3].
		int fb = (int)fa;
		// Returns null when the array is unset or the index falls outside 0 to Length-1, which
		// also covers negative or undefined enum values made by casts. With a 5-element array,
		// values 0 to 4 are read and 5 returns null.
		if (textureArray == null || fb < 0 || fb >= textureArray.Length)
		{
			return null;
		}
		return textureArray[fb];
	}

	public Texture2D GetTextureByName(string fa)
	{
		// With no dictionary assigned, every name lookup yields null instead of a
		// NullReferenceException.
		if (textureByName == null)
		{
			return null;
		}
		// A null name is replaced by App.Strings.StringTable.t(), because Dictionary.TryGetValue
		// throws ArgumentNullException on a null key. A miss leaves fb at its default, so an
		// unknown name returns null.
		textureByName.TryGetValue(fa ?? App.Strings.StringTable.t(), out var fb);
		return fb;
	}

	public Texture2D GetTexture52()
	{
		return texture191;
	}

	private void SetTexture52(Texture2D fa)
	{
		texture191 = fa;
	}

	public Texture2D GetTexture532()
	{
		return texture192;
	}

	private void SetTexture532(Texture2D fa)
	{
		texture192 = fa;
	}

	public Texture2D GetTexture542()
	{
		return texture193;
	}

	private void SetTexture542(Texture2D fa)
	{
		texture193 = fa;
	}

	public Texture2D GetTexture552()
	{
		return texture194;
	}

	private void SetTexture552(Texture2D fa)
	{
		texture194 = fa;
	}

	public Texture2D GetTexture562()
	{
		return texture195;
	}

	private void SetTexture562(Texture2D fa)
	{
		texture195 = fa;
	}

	public Texture2D GetTexture572()
	{
		return texture196;
	}

	private void SetTexture572(Texture2D fa)
	{
		texture196 = fa;
	}

	/// <summary>
	/// 58 + 139 gives texture197, the same mapping as the getters above.
	/// </summary>
	public Texture2D GetTexture582()
	{
		return texture197;
	}

	private void SetTexture582(Texture2D fa)
	{
		texture197 = fa;
	}

	public Texture2D GetTexture592()
	{
		return texture198;
	}

	private void SetTexture592(Texture2D fa)
	{
		texture198 = fa;
	}

	/// <summary>
	/// Returns the live list, not a copy; a later SetTextureList call swaps the field but does not
	/// change a list a caller already holds.
	/// </summary>
	public List<Texture2D> GetTextureList()
	{
		return textureList;
	}

	private void SetTextureList(List<Texture2D> fa)
	{
		textureList = fa;
	}

	public Dictionary<string, Texture2D> GetNamedTextures()
	{
		return caseInsensitiveTextures;
	}

	/// <summary>
	/// Replaces the dictionary reference outright; later GetNamedTextures calls see the new one,
	/// while earlier callers keep the old object.
	/// </summary>
	private void SetNamedTextures(Dictionary<string, Texture2D> fa)
	{
		caseInsensitiveTextures = fa;
	}

	public Texture2D GetTexture602()
	{
		return texture199;
	}

	private void SetTexture602(Texture2D fa)
	{
		texture199 = fa;
	}

	public Texture2D GetTexture612()
	{
		return texture200;
	}

	private void SetTexture612(Texture2D fa)
	{
		texture200 = fa;
	}

	public Texture2D GetTexture622()
	{
		return texture201;
	}

	private void SetTexture622(Texture2D fa)
	{
		texture201 = fa;
	}

	public Texture2D GetTexture632()
	{
		return texture202;
	}

	private void SetTexture632(Texture2D fa)
	{
		texture202 = fa;
	}

	public Texture2D GetTexture64()
	{
		return texture203;
	}

	/// <summary>
	/// The setter name carries a trailing 2 that the getter GetTexture64 lacks; both still read and
	/// write texture203.
	/// </summary>
	private void SetTexture642(Texture2D fa)
	{
		texture203 = fa;
	}

	public Texture2D GetTexture65()
	{
		return texture204;
	}

	private void SetTexture652(Texture2D fa)
	{
		texture204 = fa;
	}

	public Texture2D GetTexture66()
	{
		return texture205;
	}

	private void SetTexture662(Texture2D fa)
	{
		texture205 = fa;
	}

	public Texture2D GetTexture67()
	{
		return texture206;
	}

	private void SetTexture67(Texture2D fa)
	{
		texture206 = fa;
	}

	/// <summary>
	/// Follows the same +139 mapping: 68 + 139 gives texture207.
	/// </summary>
	public Texture2D GetTexture68()
	{
		return texture207;
	}
}
