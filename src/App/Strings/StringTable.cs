/*
 * Returns stored text by number. Each GetString method reads its own slot in CachedStrings, and
 * only when that slot is null does it call rdp with three arguments: the same number, a start and
 * a length. The first argument always matches both the method's number and the slot it reads. Each
 * start equals the previous method's start plus that method's length, so the runs sit back to back
 * with no gap or overlap, from 172509 up to 174971. None of these methods assigns to
 * CachedStrings.
 */
using System.Runtime.CompilerServices;

namespace App.Strings
{
	internal partial class StringTable
	{
		/// <summary>
		/// This is the first run: it starts at 172509 and is 7 long, so it ends exactly where 6710
		/// begins, at 172516.
		/// </summary>
		public static string GetString6709()
		{
			// A non-null slot is returned without calling rdp, so the rdp arguments only come into
			// play when the slot is null.
			return CachedStrings[6709] ?? rdp(6709, 172509, 7);
		}

		/// <summary>
		/// 172516 = 172509 + 7, taken from the method above. To keep the runs contiguous, changing
		/// any length means shifting every later start by the same amount.
		/// </summary>
		public static string GetString6710()
		{
			return CachedStrings[6710] ?? rdp(6710, 172516, 16);
		}

		public static string GetString6711()
		{
			return CachedStrings[6711] ?? rdp(6711, 172532, 10);
		}

		public static string GetString6712()
		{
			return CachedStrings[6712] ?? rdp(6712, 172542, 10);
		}

		/// <summary>
		/// 172552 + 5 = 172557, which is the start used by 6714.
		/// </summary>
		public static string GetString6713()
		{
			return CachedStrings[6713] ?? rdp(6713, 172552, 5);
		}

		public static string GetString6714()
		{
			return CachedStrings[6714] ?? rdp(6714, 172557, 11);
		}

		public static string GetString6715()
		{
			return CachedStrings[6715] ?? rdp(6715, 172568, 4);
		}

		/// <summary>
		/// 172572 + 22 = 172594, which is where 6717 starts.
		/// </summary>
		public static string GetString6716()
		{
			return CachedStrings[6716] ?? rdp(6716, 172572, 22);
		}

		public static string GetString6717()
		{
			return CachedStrings[6717] ?? rdp(6717, 172594, 21);
		}

		public static string GetString6718()
		{
			return CachedStrings[6718] ?? rdp(6718, 172615, 16);
		}

		public static string GetString6719()
		{
			return CachedStrings[6719] ?? rdp(6719, 172631, 18);
		}

		public static string GetString6720()
		{
			return CachedStrings[6720] ?? rdp(6720, 172649, 23);
		}

		/// <summary>
		/// A longer run: 172672 + 65 = 172737, the start of 6722.
		/// </summary>
		public static string GetString6721()
		{
			return CachedStrings[6721] ?? rdp(6721, 172672, 65);
		}

		public static string GetString6722()
		{
			return CachedStrings[6722] ?? rdp(6722, 172737, 44);
		}

		public static string GetString6723()
		{
			return CachedStrings[6723] ?? rdp(6723, 172781, 63);
		}

		public static string GetString6724()
		{
			return CachedStrings[6724] ?? rdp(6724, 172844, 45);
		}

		public static string GetString6725()
		{
			return CachedStrings[6725] ?? rdp(6725, 172889, 54);
		}

		public static string GetString6726()
		{
			return CachedStrings[6726] ?? rdp(6726, 172943, 25);
		}

		public static string GetString6727()
		{
			return CachedStrings[6727] ?? rdp(6727, 172968, 26);
		}

		public static string GetString6728()
		{
			return CachedStrings[6728] ?? rdp(6728, 172994, 29);
		}

		public static string GetString6729()
		{
			return CachedStrings[6729] ?? rdp(6729, 173023, 24);
		}

		public static string GetString6730()
		{
			return CachedStrings[6730] ?? rdp(6730, 173047, 35);
		}

		/// <summary>
		/// This run and the next one are both 9 long: 173082 + 9 = 173091, and 173091 + 9 = 173100.
		/// </summary>
		public static string GetString6731()
		{
			return CachedStrings[6731] ?? rdp(6731, 173082, 9);
		}

		public static string GetString6732()
		{
			return CachedStrings[6732] ?? rdp(6732, 173091, 9);
		}

		public static string GetString6733()
		{
			return CachedStrings[6733] ?? rdp(6733, 173100, 7);
		}

		public static string GetString6734()
		{
			return CachedStrings[6734] ?? rdp(6734, 173107, 7);
		}

		public static string GetString6735()
		{
			return CachedStrings[6735] ?? rdp(6735, 173114, 11);
		}

		public static string GetString6736()
		{
			return CachedStrings[6736] ?? rdp(6736, 173125, 7);
		}

		public static string GetString6737()
		{
			return CachedStrings[6737] ?? rdp(6737, 173132, 7);
		}

		public static string GetString6738()
		{
			return CachedStrings[6738] ?? rdp(6738, 173139, 11);
		}

		public static string GetString6739()
		{
			return CachedStrings[6739] ?? rdp(6739, 173150, 11);
		}

		public static string GetString6740()
		{
			return CachedStrings[6740] ?? rdp(6740, 173161, 7);
		}

		public static string GetString6741()
		{
			return CachedStrings[6741] ?? rdp(6741, 173168, 7);
		}

		/// <summary>
		/// 173175 + 13 = 173188, which is where 6743 starts.
		/// </summary>
		public static string GetString6742()
		{
			return CachedStrings[6742] ?? rdp(6742, 173175, 13);
		}

		public static string GetString6743()
		{
			return CachedStrings[6743] ?? rdp(6743, 173188, 15);
		}

		public static string GetString6744()
		{
			return CachedStrings[6744] ?? rdp(6744, 173203, 11);
		}

		public static string GetString6745()
		{
			return CachedStrings[6745] ?? rdp(6745, 173214, 12);
		}

		public static string GetString6746()
		{
			return CachedStrings[6746] ?? rdp(6746, 173226, 8);
		}

		public static string GetString6747()
		{
			return CachedStrings[6747] ?? rdp(6747, 173234, 16);
		}

		public static string GetString6748()
		{
			return CachedStrings[6748] ?? rdp(6748, 173250, 10);
		}

		public static string GetString6749()
		{
			return CachedStrings[6749] ?? rdp(6749, 173260, 13);
		}

		public static string GetString6750()
		{
			return CachedStrings[6750] ?? rdp(6750, 173273, 13);
		}

		public static string GetString6751()
		{
			return CachedStrings[6751] ?? rdp(6751, 173286, 8);
		}

		/// <summary>
		/// 173294 + 11 = 173305, the start of 6753.
		/// </summary>
		public static string GetString6752()
		{
			return CachedStrings[6752] ?? rdp(6752, 173294, 11);
		}

		public static string GetString6753()
		{
			return CachedStrings[6753] ?? rdp(6753, 173305, 9);
		}

		public static string GetString6754()
		{
			return CachedStrings[6754] ?? rdp(6754, 173314, 8);
		}

		public static string GetString6755()
		{
			return CachedStrings[6755] ?? rdp(6755, 173322, 15);
		}

		public static string GetString6756()
		{
			return CachedStrings[6756] ?? rdp(6756, 173337, 16);
		}

		public static string GetString6757()
		{
			return CachedStrings[6757] ?? rdp(6757, 173353, 11);
		}

		public static string GetString6758()
		{
			return CachedStrings[6758] ?? rdp(6758, 173364, 8);
		}

		public static string GetString6759()
		{
			return CachedStrings[6759] ?? rdp(6759, 173372, 13);
		}

		public static string GetString6760()
		{
			return CachedStrings[6760] ?? rdp(6760, 173385, 13);
		}

		public static string GetString6761()
		{
			return CachedStrings[6761] ?? rdp(6761, 173398, 14);
		}

		public static string GetString6762()
		{
			return CachedStrings[6762] ?? rdp(6762, 173412, 12);
		}

		public static string GetString6763()
		{
			return CachedStrings[6763] ?? rdp(6763, 173424, 9);
		}

		/// <summary>
		/// The shortest run here, at 3: 173433 + 3 = 173436, the start of 6765.
		/// </summary>
		public static string GetString6764()
		{
			return CachedStrings[6764] ?? rdp(6764, 173433, 3);
		}

		public static string GetString6765()
		{
			return CachedStrings[6765] ?? rdp(6765, 173436, 29);
		}

		public static string GetString6766()
		{
			return CachedStrings[6766] ?? rdp(6766, 173465, 14);
		}

		public static string GetString6767()
		{
			return CachedStrings[6767] ?? rdp(6767, 173479, 34);
		}

		public static string GetString6768()
		{
			return CachedStrings[6768] ?? rdp(6768, 173513, 45);
		}

		public static string GetString6769()
		{
			return CachedStrings[6769] ?? rdp(6769, 173558, 36);
		}

		public static string GetString6770()
		{
			return CachedStrings[6770] ?? rdp(6770, 173594, 17);
		}

		public static string GetString6771()
		{
			return CachedStrings[6771] ?? rdp(6771, 173611, 34);
		}

		public static string GetString6772()
		{
			return CachedStrings[6772] ?? rdp(6772, 173645, 10);
		}

		/// <summary>
		/// 173655 + 94 = 173749, which is where 6774 starts.
		/// </summary>
		public static string GetString6773()
		{
			return CachedStrings[6773] ?? rdp(6773, 173655, 94);
		}

		public static string GetString6774()
		{
			return CachedStrings[6774] ?? rdp(6774, 173749, 16);
		}

		/// <summary>
		/// The longest run here, at 161: 173765 + 161 = 173926, the start of 6776.
		/// </summary>
		public static string GetString6775()
		{
			return CachedStrings[6775] ?? rdp(6775, 173765, 161);
		}

		public static string GetString6776()
		{
			return CachedStrings[6776] ?? rdp(6776, 173926, 7);
		}

		public static string GetString6777()
		{
			return CachedStrings[6777] ?? rdp(6777, 173933, 85);
		}

		public static string GetString6778()
		{
			return CachedStrings[6778] ?? rdp(6778, 174018, 28);
		}

		public static string GetString6779()
		{
			return CachedStrings[6779] ?? rdp(6779, 174046, 14);
		}

		public static string GetString6780()
		{
			return CachedStrings[6780] ?? rdp(6780, 174060, 87);
		}

		public static string GetString6781()
		{
			return CachedStrings[6781] ?? rdp(6781, 174147, 10);
		}

		/// <summary>
		/// 174157 + 86 = 174243, the start of 6783.
		/// </summary>
		public static string GetString6782()
		{
			return CachedStrings[6782] ?? rdp(6782, 174157, 86);
		}

		public static string GetString6783()
		{
			return CachedStrings[6783] ?? rdp(6783, 174243, 27);
		}

		public static string GetString6784()
		{
			return CachedStrings[6784] ?? rdp(6784, 174270, 11);
		}

		public static string GetString6785()
		{
			return CachedStrings[6785] ?? rdp(6785, 174281, 21);
		}

		public static string GetString6786()
		{
			return CachedStrings[6786] ?? rdp(6786, 174302, 28);
		}

		public static string GetString6787()
		{
			return CachedStrings[6787] ?? rdp(6787, 174330, 12);
		}

		/// <summary>
		/// 174342 + 96 = 174438, which is where 6789 starts.
		/// </summary>
		public static string GetString6788()
		{
			return CachedStrings[6788] ?? rdp(6788, 174342, 96);
		}

		public static string GetString6789()
		{
			return CachedStrings[6789] ?? rdp(6789, 174438, 38);
		}

		public static string GetString6790()
		{
			return CachedStrings[6790] ?? rdp(6790, 174476, 23);
		}

		public static string GetString6791()
		{
			return CachedStrings[6791] ?? rdp(6791, 174499, 16);
		}

		public static string GetString6792()
		{
			return CachedStrings[6792] ?? rdp(6792, 174515, 26);
		}

		public static string GetString6793()
		{
			return CachedStrings[6793] ?? rdp(6793, 174541, 8);
		}

		public static string GetString6794()
		{
			return CachedStrings[6794] ?? rdp(6794, 174549, 5);
		}

		/// <summary>
		/// 174554 + 29 = 174583, the start of 6796.
		/// </summary>
		public static string GetString6795()
		{
			return CachedStrings[6795] ?? rdp(6795, 174554, 29);
		}

		public static string GetString6796()
		{
			return CachedStrings[6796] ?? rdp(6796, 174583, 20);
		}

		public static string GetString6797()
		{
			return CachedStrings[6797] ?? rdp(6797, 174603, 10);
		}

		public static string GetString6798()
		{
			return CachedStrings[6798] ?? rdp(6798, 174613, 14);
		}

		public static string GetString6799()
		{
			return CachedStrings[6799] ?? rdp(6799, 174627, 43);
		}

		public static string GetString6800()
		{
			return CachedStrings[6800] ?? rdp(6800, 174670, 15);
		}

		public static string GetString6801()
		{
			return CachedStrings[6801] ?? rdp(6801, 174685, 47);
		}

		/// <summary>
		/// 174732 + 73 = 174805, which is where 6803 starts.
		/// </summary>
		public static string GetString6802()
		{
			return CachedStrings[6802] ?? rdp(6802, 174732, 73);
		}

		public static string GetString6803()
		{
			return CachedStrings[6803] ?? rdp(6803, 174805, 18);
		}

		public static string GetString6804()
		{
			return CachedStrings[6804] ?? rdp(6804, 174823, 28);
		}

		/// <summary>
		/// 174851 + 88 = 174939, the start of the last method.
		/// </summary>
		public static string GetString6805()
		{
			return CachedStrings[6805] ?? rdp(6805, 174851, 88);
		}

		/// <summary>
		/// This is the last run: 174939 + 32 = 174971, where the range ends.
		/// </summary>
		public static string GetString6806()
		{
			return CachedStrings[6806] ?? rdp(6806, 174939, 32);
		}
	}
}
