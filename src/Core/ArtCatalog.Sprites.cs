/*
 * Holds the catalog's textures as fields and hands them out through plain accessor pairs: a public
 * getter and a private setter for each single sprite and for the overlay array, and public indexed
 * lookups for tiles and fallback frames. Because every setter is private, only code inside
 * ArtCatalog can replace a texture, while any caller can read one. The getters return the stored
 * reference unchanged, with no loading, caching or null check. The two indexed lookups differ on a
 * bad index: GetTile returns null, while GetFallbackFrame falls back to frame 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StbImageSharp;

namespace Core
{
	public partial class ArtCatalog
	{
		/// <summary>
		/// Returns Sprite01 exactly as stored, including null if null was assigned; nothing here
		/// loads or creates a texture on demand.
		/// </summary>
		public Texture2D GetSprite01()
		{
			return Sprite01;
		}

		/// <summary>
		/// Assignment replaces the reference outright, so a caller that already fetched the old
		/// texture keeps that object and does not see the new one.
		/// </summary>
		private void SetSprite01(Texture2D texture)
		{
			Sprite01 = texture;
		}

		public Texture2D GetSprite02()
		{
			return Sprite02;
		}

		private void SetSprite02(Texture2D texture)
		{
			Sprite02 = texture;
		}

		public Texture2D GetSprite03()
		{
			return Sprite03;
		}

		private void SetSprite03(Texture2D texture)
		{
			Sprite03 = texture;
		}

		public Texture2D GetSprite04()
		{
			return Sprite04;
		}

		private void SetSprite04(Texture2D texture)
		{
			Sprite04 = texture;
		}

		public Texture2D GetSprite05()
		{
			return Sprite05;
		}

		private void SetSprite05(Texture2D texture)
		{
			Sprite05 = texture;
		}

		public Texture2D GetSprite06()
		{
			return Sprite06;
		}

		private void SetSprite06(Texture2D texture)
		{
			Sprite06 = texture;
		}

		public Texture2D GetSprite07()
		{
			return Sprite07;
		}

		private void SetSprite07(Texture2D texture)
		{
			Sprite07 = texture;
		}

		/// <summary>
		/// Looks up one tile by position and gives null instead of throwing when the request cannot
		/// be served.
		/// </summary>
		public Texture2D GetTile(int index)
		{
			// The null test comes first so that short-circuit evaluation never reads Length on a
			// missing array. For example, with four tiles, index 3 returns the fourth tile, while
			// index 4 or -1 returns null.
			if (Tiles == null || index < 0 || index >= Tiles.Length)
			{
				return null;
			}
			// A valid index still may yield null if that array slot was never filled, so callers
			// need a null check either way.
			return Tiles[index];
		}

		/// <summary>
		/// Returns the array object itself, not a copy, so a caller that writes into an element
		/// changes what every later GetOverlays call sees.
		/// </summary>
		public Texture2D[] GetOverlays()
		{
			return Overlays;
		}

		/// <summary>
		/// Keeps the caller's array reference rather than copying it; later edits to that array by
		/// the caller show through GetOverlays.
		/// </summary>
		private void SetOverlays(Texture2D[] textures)
		{
			Overlays = textures;
		}

		public Texture2D GetSprite08()
		{
			return Sprite08;
		}

		private void SetSprite08(Texture2D texture)
		{
			Sprite08 = texture;
		}

		/// <summary>
		/// Unlike GetTile, an out-of-range index is not rejected but redirected to the first frame,
		/// so a caller always gets some frame while the array exists.
		/// </summary>
		public Texture2D GetFallbackFrame(int index)
		{
			// A missing array is the only case that yields null directly from the guards.
			if (FallbackFrames == null)
			{
				return null;
			}
			// With three frames, index 2 returns the third frame, and index 5 or -1 is reset to 0
			// and returns the first. The array must hold at least one element: if it is empty, the
			// reset index 0 is still out of range and the indexer throws IndexOutOfRangeException.
			if (index < 0 || index >= FallbackFrames.Length)
			{
				index = 0;
			}
			return FallbackFrames[index];
		}

		public Texture2D GetSprite09()
		{
			return Sprite09;
		}

		private void SetSprite09(Texture2D texture)
		{
			Sprite09 = texture;
		}

		public Texture2D GetSprite10()
		{
			return Sprite10;
		}

		private void SetSprite10(Texture2D texture)
		{
			Sprite10 = texture;
		}

		public Texture2D GetSprite11()
		{
			return Sprite11;
		}

		private void SetSprite11(Texture2D texture)
		{
			Sprite11 = texture;
		}

		public Texture2D GetSprite12()
		{
			return Sprite12;
		}

		private void SetSprite12(Texture2D texture)
		{
			Sprite12 = texture;
		}

		public Texture2D GetSprite13()
		{
			return Sprite13;
		}

		private void SetSprite13(Texture2D texture)
		{
			Sprite13 = texture;
		}

		public Texture2D GetSprite14()
		{
			return Sprite14;
		}

		private void SetSprite14(Texture2D texture)
		{
			Sprite14 = texture;
		}

		public Texture2D GetSprite15()
		{
			return Sprite15;
		}

		private void SetSprite15(Texture2D texture)
		{
			Sprite15 = texture;
		}

		public Texture2D GetSprite16()
		{
			return Sprite16;
		}

		private void SetSprite16(Texture2D texture)
		{
			Sprite16 = texture;
		}

		public Texture2D GetSprite17()
		{
			return Sprite17;
		}

		private void SetSprite17(Texture2D texture)
		{
			Sprite17 = texture;
		}

		public Texture2D GetSprite18()
		{
			return Sprite18;
		}

		private void SetSprite18(Texture2D texture)
		{
			Sprite18 = texture;
		}

		public Texture2D GetSprite19()
		{
			return Sprite19;
		}

		private void SetSprite19(Texture2D texture)
		{
			Sprite19 = texture;
		}

		/// <summary>
		/// Getters from here on follow the same one-field pattern as GetSprite01; none validates
		/// the field, so callers handle a null result themselves.
		/// </summary>
		public Texture2D GetSprite20()
		{
			return Sprite20;
		}

		private void SetSprite20(Texture2D texture)
		{
			Sprite20 = texture;
		}

		public Texture2D GetSprite21()
		{
			return Sprite21;
		}

		private void SetSprite21(Texture2D texture)
		{
			Sprite21 = texture;
		}

		public Texture2D GetSprite22()
		{
			return Sprite22;
		}

		private void SetSprite22(Texture2D texture)
		{
			Sprite22 = texture;
		}

		public Texture2D GetSprite23()
		{
			return Sprite23;
		}

		private void SetSprite23(Texture2D texture)
		{
			Sprite23 = texture;
		}

		public Texture2D GetSprite24()
		{
			return Sprite24;
		}

		private void SetSprite24(Texture2D texture)
		{
			Sprite24 = texture;
		}

		public Texture2D GetSprite25()
		{
			return Sprite25;
		}

		private void SetSprite25(Texture2D texture)
		{
			Sprite25 = texture;
		}

		public Texture2D GetSprite26()
		{
			return Sprite26;
		}

		private void SetSprite26(Texture2D texture)
		{
			Sprite26 = texture;
		}

		public Texture2D GetSprite27()
		{
			return Sprite27;
		}

		private void SetSprite27(Texture2D texture)
		{
			Sprite27 = texture;
		}

		public Texture2D GetSprite28()
		{
			return Sprite28;
		}

		private void SetSprite28(Texture2D texture)
		{
			Sprite28 = texture;
		}

		public Texture2D GetSprite29()
		{
			return Sprite29;
		}

		private void SetSprite29(Texture2D texture)
		{
			Sprite29 = texture;
		}

		public Texture2D GetSprite30()
		{
			return Sprite30;
		}

		private void SetSprite30(Texture2D texture)
		{
			Sprite30 = texture;
		}

		public Texture2D GetSprite31()
		{
			return Sprite31;
		}

		private void SetSprite31(Texture2D texture)
		{
			Sprite31 = texture;
		}

		public Texture2D GetSprite32()
		{
			return Sprite32;
		}

		private void SetSprite32(Texture2D texture)
		{
			Sprite32 = texture;
		}

		public Texture2D GetSprite33()
		{
			return Sprite33;
		}

		private void SetSprite33(Texture2D texture)
		{
			Sprite33 = texture;
		}

		public Texture2D GetSprite34()
		{
			return Sprite34;
		}

		private void SetSprite34(Texture2D texture)
		{
			Sprite34 = texture;
		}

		public Texture2D GetSprite35()
		{
			return Sprite35;
		}

		private void SetSprite35(Texture2D texture)
		{
			Sprite35 = texture;
		}

		public Texture2D GetSprite36()
		{
			return Sprite36;
		}

		private void SetSprite36(Texture2D texture)
		{
			Sprite36 = texture;
		}

		public Texture2D GetSprite37()
		{
			return Sprite37;
		}

		private void SetSprite37(Texture2D texture)
		{
			Sprite37 = texture;
		}

		public Texture2D GetSprite38()
		{
			return Sprite38;
		}

		private void SetSprite38(Texture2D texture)
		{
			Sprite38 = texture;
		}

		public Texture2D GetSprite39()
		{
			return Sprite39;
		}

		private void SetSprite39(Texture2D texture)
		{
			Sprite39 = texture;
		}

		/// <summary>
		/// Each sprite has its own field, so Sprite40 can change without affecting any neighbouring
		/// sprite.
		/// </summary>
		public Texture2D GetSprite40()
		{
			return Sprite40;
		}

		private void SetSprite40(Texture2D texture)
		{
			Sprite40 = texture;
		}

		public Texture2D GetSprite41()
		{
			return Sprite41;
		}

		private void SetSprite41(Texture2D texture)
		{
			Sprite41 = texture;
		}

		public Texture2D GetSprite42()
		{
			return Sprite42;
		}

		private void SetSprite42(Texture2D texture)
		{
			Sprite42 = texture;
		}

		public Texture2D GetSprite43()
		{
			return Sprite43;
		}

		private void SetSprite43(Texture2D texture)
		{
			Sprite43 = texture;
		}

		public Texture2D GetSprite44()
		{
			return Sprite44;
		}

		private void SetSprite44(Texture2D texture)
		{
			Sprite44 = texture;
		}

		public Texture2D GetSprite45()
		{
			return Sprite45;
		}

		private void SetSprite45(Texture2D texture)
		{
			Sprite45 = texture;
		}

		public Texture2D GetSprite46()
		{
			return Sprite46;
		}

		private void SetSprite46(Texture2D texture)
		{
			Sprite46 = texture;
		}

		public Texture2D GetSprite47()
		{
			return Sprite47;
		}

		private void SetSprite47(Texture2D texture)
		{
			Sprite47 = texture;
		}

		public Texture2D GetSprite48()
		{
			return Sprite48;
		}

		private void SetSprite48(Texture2D texture)
		{
			Sprite48 = texture;
		}

		public Texture2D GetSprite49()
		{
			return Sprite49;
		}

		private void SetSprite49(Texture2D texture)
		{
			Sprite49 = texture;
		}

		public Texture2D GetSprite50()
		{
			return Sprite50;
		}

		private void SetSprite50(Texture2D texture)
		{
			Sprite50 = texture;
		}

		public Texture2D GetSprite51()
		{
			return Sprite51;
		}

		private void SetSprite51(Texture2D texture)
		{
			Sprite51 = texture;
		}

		public Texture2D GetSprite52()
		{
			return Sprite52;
		}

		private void SetSprite52(Texture2D texture)
		{
			Sprite52 = texture;
		}

		public Texture2D GetSprite53()
		{
			return Sprite53;
		}

		private void SetSprite53(Texture2D texture)
		{
			Sprite53 = texture;
		}

		public Texture2D GetSprite54()
		{
			return Sprite54;
		}

		private void SetSprite54(Texture2D texture)
		{
			Sprite54 = texture;
		}

		public Texture2D GetSprite55()
		{
			return Sprite55;
		}

		private void SetSprite55(Texture2D texture)
		{
			Sprite55 = texture;
		}

		public Texture2D GetSprite56()
		{
			return Sprite56;
		}

		private void SetSprite56(Texture2D texture)
		{
			Sprite56 = texture;
		}

		public Texture2D GetSprite57()
		{
			return Sprite57;
		}

		private void SetSprite57(Texture2D texture)
		{
			Sprite57 = texture;
		}

		/// <summary>
		/// Getter and setter pairs share one field each, so a value stored through SetSprite58 is
		/// exactly what GetSprite58 returns until the next assignment.
		/// </summary>
		public Texture2D GetSprite58()
		{
			return Sprite58;
		}

		private void SetSprite58(Texture2D texture)
		{
			Sprite58 = texture;
		}

		public Texture2D GetSprite59()
		{
			return Sprite59;
		}

		private void SetSprite59(Texture2D texture)
		{
			Sprite59 = texture;
		}

		public Texture2D GetSprite60()
		{
			return Sprite60;
		}

		private void SetSprite60(Texture2D texture)
		{
			Sprite60 = texture;
		}

		public Texture2D GetSprite61()
		{
			return Sprite61;
		}

		private void SetSprite61(Texture2D texture)
		{
			Sprite61 = texture;
		}

		public Texture2D GetSprite62()
		{
			return Sprite62;
		}

		private void SetSprite62(Texture2D texture)
		{
			Sprite62 = texture;
		}

		public Texture2D GetSprite63()
		{
			return Sprite63;
		}

		private void SetSprite63(Texture2D texture)
		{
			Sprite63 = texture;
		}

		public Texture2D GetSprite64()
		{
			return Sprite64;
		}

		private void SetSprite64(Texture2D texture)
		{
			Sprite64 = texture;
		}

		public Texture2D GetSprite65()
		{
			return Sprite65;
		}

		private void SetSprite65(Texture2D texture)
		{
			Sprite65 = texture;
		}

		public Texture2D GetSprite66()
		{
			return Sprite66;
		}

		private void SetSprite66(Texture2D texture)
		{
			Sprite66 = texture;
		}

		public Texture2D GetSprite67()
		{
			return Sprite67;
		}

		private void SetSprite67(Texture2D texture)
		{
			Sprite67 = texture;
		}

		public Texture2D GetSprite68()
		{
			return Sprite68;
		}

		private void SetSprite68(Texture2D texture)
		{
			Sprite68 = texture;
		}

		public Texture2D GetSprite69()
		{
			return Sprite69;
		}

		/// <summary>
		/// SetSprite69 is the last setter; like every other setter it is private, so changing this
		/// texture from outside ArtCatalog means adding a method to the class.
		/// </summary>
		private void SetSprite69(Texture2D texture)
		{
			Sprite69 = texture;
		}
	}
}
