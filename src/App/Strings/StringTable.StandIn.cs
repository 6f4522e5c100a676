namespace App.Strings
{
	internal partial class StringTable
	{
		// Every index has a slot; the slots start empty, so each accessor reaches rdp.
		private static readonly string[] CachedStrings = new string[13432];

		/// <summary>
		/// Stands in for the string data, which is not in the tree: it decodes nothing and gives the
		/// index in brackets, a placeholder that is unique to the index, usable as a dictionary key,
		/// an asset name and a custom number or date format, and never the real text.
		/// </summary>
		private static string rdp(int index, int offset, int length)
		{
			return CachedStrings[index] = "[" + index + "]";
		}

		public static string GetString39()
		{
			return CachedStrings[39] ?? rdp(39, 174971, 4);
		}

		public static string GetString192()
		{
			return CachedStrings[192] ?? rdp(192, 174975, 5);
		}

		public static string GetString267()
		{
			return CachedStrings[267] ?? rdp(267, 174980, 5);
		}

		public static string GetString334()
		{
			return CachedStrings[334] ?? rdp(334, 174985, 5);
		}

		public static string GetString340()
		{
			return CachedStrings[340] ?? rdp(340, 174990, 5);
		}

		public static string GetString350()
		{
			return CachedStrings[350] ?? rdp(350, 174995, 5);
		}

		public static string GetString564()
		{
			return CachedStrings[564] ?? rdp(564, 175000, 5);
		}

		public static string GetString3412()
		{
			return CachedStrings[3412] ?? rdp(3412, 175005, 6);
		}

		public static string GetString4810()
		{
			return CachedStrings[4810] ?? rdp(4810, 175011, 6);
		}

		public static string GetString5057()
		{
			return CachedStrings[5057] ?? rdp(5057, 175017, 6);
		}

		public static string GetString5058()
		{
			return CachedStrings[5058] ?? rdp(5058, 175023, 6);
		}

		public static string GetString5059()
		{
			return CachedStrings[5059] ?? rdp(5059, 175029, 6);
		}

		public static string GetString5060()
		{
			return CachedStrings[5060] ?? rdp(5060, 175035, 6);
		}

		public static string GetString5061()
		{
			return CachedStrings[5061] ?? rdp(5061, 175041, 6);
		}

		public static string GetString5062()
		{
			return CachedStrings[5062] ?? rdp(5062, 175047, 6);
		}

		public static string GetString5063()
		{
			return CachedStrings[5063] ?? rdp(5063, 175053, 6);
		}

		public static string GetString5064()
		{
			return CachedStrings[5064] ?? rdp(5064, 175059, 6);
		}

		public static string GetString5065()
		{
			return CachedStrings[5065] ?? rdp(5065, 175065, 6);
		}

		public static string GetString5066()
		{
			return CachedStrings[5066] ?? rdp(5066, 175071, 6);
		}

		public static string GetString5067()
		{
			return CachedStrings[5067] ?? rdp(5067, 175077, 6);
		}

		public static string GetString5068()
		{
			return CachedStrings[5068] ?? rdp(5068, 175083, 6);
		}

		public static string GetString5069()
		{
			return CachedStrings[5069] ?? rdp(5069, 175089, 6);
		}

		public static string GetString5070()
		{
			return CachedStrings[5070] ?? rdp(5070, 175095, 6);
		}

		public static string GetString5071()
		{
			return CachedStrings[5071] ?? rdp(5071, 175101, 6);
		}

		public static string GetString5072()
		{
			return CachedStrings[5072] ?? rdp(5072, 175107, 6);
		}

		public static string GetString5073()
		{
			return CachedStrings[5073] ?? rdp(5073, 175113, 6);
		}

		public static string GetString5074()
		{
			return CachedStrings[5074] ?? rdp(5074, 175119, 6);
		}

		public static string GetString5075()
		{
			return CachedStrings[5075] ?? rdp(5075, 175125, 6);
		}

		public static string GetString5076()
		{
			return CachedStrings[5076] ?? rdp(5076, 175131, 6);
		}

		public static string GetString5077()
		{
			return CachedStrings[5077] ?? rdp(5077, 175137, 6);
		}

		public static string GetString5078()
		{
			return CachedStrings[5078] ?? rdp(5078, 175143, 6);
		}

		public static string GetString5079()
		{
			return CachedStrings[5079] ?? rdp(5079, 175149, 6);
		}

		public static string GetString5080()
		{
			return CachedStrings[5080] ?? rdp(5080, 175155, 6);
		}

		public static string GetString5081()
		{
			return CachedStrings[5081] ?? rdp(5081, 175161, 6);
		}

		public static string GetString5082()
		{
			return CachedStrings[5082] ?? rdp(5082, 175167, 6);
		}

		public static string GetString5083()
		{
			return CachedStrings[5083] ?? rdp(5083, 175173, 6);
		}

		public static string GetString5084()
		{
			return CachedStrings[5084] ?? rdp(5084, 175179, 6);
		}

		public static string GetString5085()
		{
			return CachedStrings[5085] ?? rdp(5085, 175185, 6);
		}

		public static string GetString5086()
		{
			return CachedStrings[5086] ?? rdp(5086, 175191, 6);
		}

		public static string GetString5087()
		{
			return CachedStrings[5087] ?? rdp(5087, 175197, 6);
		}

		public static string GetString6679()
		{
			return CachedStrings[6679] ?? rdp(6679, 175203, 6);
		}

		public static string GetMessageSuffix()
		{
			return CachedStrings[6807] ?? rdp(6807, 175209, 6);
		}

		public static string Ek()
		{
			return CachedStrings[6808] ?? rdp(6808, 175215, 6);
		}

		public static string jD()
		{
			return CachedStrings[6809] ?? rdp(6809, 175221, 6);
		}

		public static string jF()
		{
			return CachedStrings[6810] ?? rdp(6810, 175227, 6);
		}

		public static string jj()
		{
			return CachedStrings[6811] ?? rdp(6811, 175233, 6);
		}

		public static string jJ()
		{
			return CachedStrings[6812] ?? rdp(6812, 175239, 6);
		}

		public static string jf()
		{
			return CachedStrings[6813] ?? rdp(6813, 175245, 6);
		}

		public static string ja()
		{
			return CachedStrings[6814] ?? rdp(6814, 175251, 6);
		}

		public static string jb()
		{
			return CachedStrings[6815] ?? rdp(6815, 175257, 6);
		}

		public static string jE()
		{
			return CachedStrings[6816] ?? rdp(6816, 175263, 6);
		}

		public static string GetNumberFormat()
		{
			return CachedStrings[6817] ?? rdp(6817, 175269, 6);
		}

		public static string aKh()
		{
			return CachedStrings[6818] ?? rdp(6818, 175275, 6);
		}

		public static string t()
		{
			return CachedStrings[6819] ?? rdp(6819, 175281, 6);
		}

		public static string aKF()
		{
			return CachedStrings[6820] ?? rdp(6820, 175287, 6);
		}

		public static string aKf()
		{
			return CachedStrings[6821] ?? rdp(6821, 175293, 6);
		}

		public static string aKG()
		{
			return CachedStrings[6822] ?? rdp(6822, 175299, 6);
		}

		public static string aKg()
		{
			return CachedStrings[6823] ?? rdp(6823, 175305, 6);
		}

		public static string aKH()
		{
			return CachedStrings[6824] ?? rdp(6824, 175311, 6);
		}

		public static string aKI()
		{
			return CachedStrings[6825] ?? rdp(6825, 175317, 6);
		}

		public static string aKi()
		{
			return CachedStrings[6826] ?? rdp(6826, 175323, 6);
		}

		public static string aKJ()
		{
			return CachedStrings[6827] ?? rdp(6827, 175329, 6);
		}

		public static string aKj()
		{
			return CachedStrings[6828] ?? rdp(6828, 175335, 6);
		}

		public static string aKK()
		{
			return CachedStrings[6829] ?? rdp(6829, 175341, 6);
		}

		public static string aKk()
		{
			return CachedStrings[6830] ?? rdp(6830, 175347, 6);
		}

		public static string aKL()
		{
			return CachedStrings[6831] ?? rdp(6831, 175353, 6);
		}

		public static string CT()
		{
			return CachedStrings[6832] ?? rdp(6832, 175359, 6);
		}

		public static string yg()
		{
			return CachedStrings[6833] ?? rdp(6833, 175365, 6);
		}

		public static string yK()
		{
			return CachedStrings[6834] ?? rdp(6834, 175371, 6);
		}

		public static string yl()
		{
			return CachedStrings[6835] ?? rdp(6835, 175377, 6);
		}

		public static string Xx()
		{
			return CachedStrings[6836] ?? rdp(6836, 175383, 6);
		}

		public static string aKl()
		{
			return CachedStrings[6837] ?? rdp(6837, 175389, 6);
		}

		public static string ik()
		{
			return CachedStrings[6838] ?? rdp(6838, 175395, 6);
		}

		public static string aKM()
		{
			return CachedStrings[6839] ?? rdp(6839, 175401, 6);
		}

		public static string aKm()
		{
			return CachedStrings[6840] ?? rdp(6840, 175407, 6);
		}

		public static string aKN()
		{
			return CachedStrings[6841] ?? rdp(6841, 175413, 6);
		}

		public static string aKn()
		{
			return CachedStrings[6842] ?? rdp(6842, 175419, 6);
		}

		public static string aKO()
		{
			return CachedStrings[6843] ?? rdp(6843, 175425, 6);
		}

		public static string aKo()
		{
			return CachedStrings[6844] ?? rdp(6844, 175431, 6);
		}

		public static string aKP()
		{
			return CachedStrings[6845] ?? rdp(6845, 175437, 6);
		}

		public static string aKp()
		{
			return CachedStrings[6846] ?? rdp(6846, 175443, 6);
		}

		public static string aKQ()
		{
			return CachedStrings[6847] ?? rdp(6847, 175449, 6);
		}

		public static string yH()
		{
			return CachedStrings[6848] ?? rdp(6848, 175455, 6);
		}

		public static string yh()
		{
			return CachedStrings[6849] ?? rdp(6849, 175461, 6);
		}

		public static string yI()
		{
			return CachedStrings[6850] ?? rdp(6850, 175467, 6);
		}

		public static string aKq()
		{
			return CachedStrings[6851] ?? rdp(6851, 175473, 6);
		}

		public static string XX()
		{
			return CachedStrings[6852] ?? rdp(6852, 175479, 6);
		}

		public static string aKR()
		{
			return CachedStrings[6853] ?? rdp(6853, 175485, 6);
		}

		public static string aKr()
		{
			return CachedStrings[6854] ?? rdp(6854, 175491, 6);
		}

		public static string YH()
		{
			return CachedStrings[6855] ?? rdp(6855, 175497, 6);
		}

		public static string aKS()
		{
			return CachedStrings[6856] ?? rdp(6856, 175503, 6);
		}

		public static string aKs()
		{
			return CachedStrings[6857] ?? rdp(6857, 175509, 6);
		}

		public static string aKT()
		{
			return CachedStrings[6858] ?? rdp(6858, 175515, 6);
		}

		public static string YG()
		{
			return CachedStrings[6859] ?? rdp(6859, 175521, 6);
		}

		public static string aKt()
		{
			return CachedStrings[6860] ?? rdp(6860, 175527, 6);
		}

		public static string aKU()
		{
			return CachedStrings[6861] ?? rdp(6861, 175533, 6);
		}

		public static string aKu()
		{
			return CachedStrings[6862] ?? rdp(6862, 175539, 6);
		}

		public static string aKV()
		{
			return CachedStrings[6863] ?? rdp(6863, 175545, 6);
		}

		public static string aKv()
		{
			return CachedStrings[6864] ?? rdp(6864, 175551, 6);
		}

		public static string yG()
		{
			return CachedStrings[6865] ?? rdp(6865, 175557, 6);
		}

		public static string aKW()
		{
			return CachedStrings[6866] ?? rdp(6866, 175563, 6);
		}

		public static string aKw()
		{
			return CachedStrings[6867] ?? rdp(6867, 175569, 6);
		}

		public static string aKX()
		{
			return CachedStrings[6868] ?? rdp(6868, 175575, 6);
		}

		public static string YA()
		{
			return CachedStrings[6869] ?? rdp(6869, 175581, 6);
		}

		public static string aKx()
		{
			return CachedStrings[6870] ?? rdp(6870, 175587, 6);
		}

		public static string Ya()
		{
			return CachedStrings[6871] ?? rdp(6871, 175593, 6);
		}

		public static string aKY()
		{
			return CachedStrings[6872] ?? rdp(6872, 175599, 6);
		}

		public static string xz()
		{
			return CachedStrings[6873] ?? rdp(6873, 175605, 6);
		}

		public static string aKy()
		{
			return CachedStrings[6874] ?? rdp(6874, 175611, 6);
		}

		public static string YB()
		{
			return CachedStrings[6875] ?? rdp(6875, 175617, 6);
		}

		public static string aKZ()
		{
			return CachedStrings[6876] ?? rdp(6876, 175623, 6);
		}

		public static string aKz()
		{
			return CachedStrings[6877] ?? rdp(6877, 175629, 6);
		}

		public static string akA()
		{
			return CachedStrings[6878] ?? rdp(6878, 175635, 6);
		}

		public static string aka()
		{
			return CachedStrings[6879] ?? rdp(6879, 175641, 6);
		}

		public static string akB()
		{
			return CachedStrings[6880] ?? rdp(6880, 175647, 6);
		}

		public static string akb()
		{
			return CachedStrings[6881] ?? rdp(6881, 175653, 6);
		}

		public static string akC()
		{
			return CachedStrings[6882] ?? rdp(6882, 175659, 6);
		}

		public static string akc()
		{
			return CachedStrings[6883] ?? rdp(6883, 175665, 6);
		}

		public static string akD()
		{
			return CachedStrings[6884] ?? rdp(6884, 175671, 6);
		}

		public static string akd()
		{
			return CachedStrings[6885] ?? rdp(6885, 175677, 6);
		}

		public static string akE()
		{
			return CachedStrings[6886] ?? rdp(6886, 175683, 6);
		}

		public static string ake()
		{
			return CachedStrings[6887] ?? rdp(6887, 175689, 6);
		}

		public static string akF()
		{
			return CachedStrings[6888] ?? rdp(6888, 175695, 6);
		}

		public static string akf()
		{
			return CachedStrings[6889] ?? rdp(6889, 175701, 6);
		}

		public static string akG()
		{
			return CachedStrings[6890] ?? rdp(6890, 175707, 6);
		}

		public static string akg()
		{
			return CachedStrings[6891] ?? rdp(6891, 175713, 6);
		}

		public static string Yl()
		{
			return CachedStrings[6892] ?? rdp(6892, 175719, 6);
		}

		public static string akH()
		{
			return CachedStrings[6893] ?? rdp(6893, 175725, 6);
		}

		public static string akh()
		{
			return CachedStrings[6894] ?? rdp(6894, 175731, 6);
		}

		public static string YM()
		{
			return CachedStrings[6895] ?? rdp(6895, 175737, 6);
		}

		public static string akI()
		{
			return CachedStrings[6896] ?? rdp(6896, 175743, 6);
		}

		public static string aki()
		{
			return CachedStrings[6897] ?? rdp(6897, 175749, 6);
		}

		public static string xI()
		{
			return CachedStrings[6898] ?? rdp(6898, 175755, 6);
		}

		public static string akJ()
		{
			return CachedStrings[6899] ?? rdp(6899, 175761, 6);
		}

		public static string akj()
		{
			return CachedStrings[6900] ?? rdp(6900, 175767, 6);
		}

		public static string akK()
		{
			return CachedStrings[6901] ?? rdp(6901, 175773, 6);
		}

		public static string akk()
		{
			return CachedStrings[6902] ?? rdp(6902, 175779, 6);
		}

		public static string akL()
		{
			return CachedStrings[6903] ?? rdp(6903, 175785, 6);
		}

		public static string akl()
		{
			return CachedStrings[6904] ?? rdp(6904, 175791, 6);
		}

		public static string akP()
		{
			return CachedStrings[6905] ?? rdp(6905, 175797, 6);
		}

		public static string akM()
		{
			return CachedStrings[6906] ?? rdp(6906, 175803, 6);
		}

		public static string akm()
		{
			return CachedStrings[6907] ?? rdp(6907, 175809, 6);
		}

		public static string akN()
		{
			return CachedStrings[6908] ?? rdp(6908, 175815, 6);
		}

		public static string akn()
		{
			return CachedStrings[6909] ?? rdp(6909, 175821, 6);
		}

		public static string akO()
		{
			return CachedStrings[6910] ?? rdp(6910, 175827, 6);
		}

		public static string ako()
		{
			return CachedStrings[6911] ?? rdp(6911, 175833, 6);
		}

		public static string akp()
		{
			return CachedStrings[6912] ?? rdp(6912, 175839, 6);
		}

		public static string akQ()
		{
			return CachedStrings[6913] ?? rdp(6913, 175845, 6);
		}

		public static string akq()
		{
			return CachedStrings[6914] ?? rdp(6914, 175851, 6);
		}

		public static string akR()
		{
			return CachedStrings[6915] ?? rdp(6915, 175857, 6);
		}

		public static string akr()
		{
			return CachedStrings[6916] ?? rdp(6916, 175863, 6);
		}

		public static string akS()
		{
			return CachedStrings[6917] ?? rdp(6917, 175869, 6);
		}

		public static string aks()
		{
			return CachedStrings[6918] ?? rdp(6918, 175875, 6);
		}

		public static string akT()
		{
			return CachedStrings[6919] ?? rdp(6919, 175881, 6);
		}

		public static string iV()
		{
			return CachedStrings[6920] ?? rdp(6920, 175887, 6);
		}

		public static string akt()
		{
			return CachedStrings[6921] ?? rdp(6921, 175893, 6);
		}

		public static string akU()
		{
			return CachedStrings[6922] ?? rdp(6922, 175899, 6);
		}

		public static string aku()
		{
			return CachedStrings[6923] ?? rdp(6923, 175905, 6);
		}

		public static string akV()
		{
			return CachedStrings[6924] ?? rdp(6924, 175911, 6);
		}

		public static string akv()
		{
			return CachedStrings[6925] ?? rdp(6925, 175917, 6);
		}

		public static string akW()
		{
			return CachedStrings[6926] ?? rdp(6926, 175923, 6);
		}

		public static string akw()
		{
			return CachedStrings[6927] ?? rdp(6927, 175929, 6);
		}

		public static string akX()
		{
			return CachedStrings[6928] ?? rdp(6928, 175935, 6);
		}

		public static string akx()
		{
			return CachedStrings[6929] ?? rdp(6929, 175941, 6);
		}

		public static string akY()
		{
			return CachedStrings[6930] ?? rdp(6930, 175947, 6);
		}

		public static string aky()
		{
			return CachedStrings[6931] ?? rdp(6931, 175953, 6);
		}

		public static string akZ()
		{
			return CachedStrings[6932] ?? rdp(6932, 175959, 6);
		}

		public static string akz()
		{
			return CachedStrings[6933] ?? rdp(6933, 175965, 6);
		}

		public static string DA()
		{
			return CachedStrings[6934] ?? rdp(6934, 175971, 6);
		}

		public static string aLA()
		{
			return CachedStrings[6935] ?? rdp(6935, 175977, 6);
		}

		public static string aLa()
		{
			return CachedStrings[6936] ?? rdp(6936, 175983, 6);
		}

		public static string fH()
		{
			return CachedStrings[6937] ?? rdp(6937, 175989, 6);
		}

		public static string ahH()
		{
			return CachedStrings[6938] ?? rdp(6938, 175995, 6);
		}

		public static string aIj()
		{
			return CachedStrings[6939] ?? rdp(6939, 176001, 6);
		}

		public static string aIK()
		{
			return CachedStrings[6940] ?? rdp(6940, 176007, 6);
		}

		public static string eT()
		{
			return CachedStrings[6941] ?? rdp(6941, 176013, 6);
		}

		public static string ee()
		{
			return CachedStrings[6942] ?? rdp(6942, 176019, 6);
		}

		public static string aIM()
		{
			return CachedStrings[6943] ?? rdp(6943, 176025, 6);
		}

		public static string DL()
		{
			return CachedStrings[6944] ?? rdp(6944, 176031, 6);
		}

		public static string aIm()
		{
			return CachedStrings[6945] ?? rdp(6945, 176037, 6);
		}

		public static string HO()
		{
			return CachedStrings[6946] ?? rdp(6946, 176043, 6);
		}

		public static string ji()
		{
			return CachedStrings[6947] ?? rdp(6947, 176049, 6);
		}

		public static string EL()
		{
			return CachedStrings[6948] ?? rdp(6948, 176055, 6);
		}

		public static string aIV()
		{
			return CachedStrings[6949] ?? rdp(6949, 176061, 6);
		}

		public static string El()
		{
			return CachedStrings[6950] ?? rdp(6950, 176067, 6);
		}

		public static string aIW()
		{
			return CachedStrings[6951] ?? rdp(6951, 176073, 6);
		}

		public static string Hu()
		{
			return CachedStrings[6952] ?? rdp(6952, 176079, 6);
		}

		public static string HV()
		{
			return CachedStrings[6953] ?? rdp(6953, 176085, 6);
		}

		public static string ER()
		{
			return CachedStrings[6954] ?? rdp(6954, 176091, 6);
		}

		public static string jG()
		{
			return CachedStrings[6955] ?? rdp(6955, 176097, 6);
		}

		public static string jd()
		{
			return CachedStrings[6956] ?? rdp(6956, 176103, 6);
		}

		public static string fa()
		{
			return CachedStrings[6957] ?? rdp(6957, 176109, 6);
		}

		public static string jk()
		{
			return CachedStrings[6958] ?? rdp(6958, 176115, 6);
		}

		public static string je()
		{
			return CachedStrings[6959] ?? rdp(6959, 176121, 6);
		}

		public static string jB()
		{
			return CachedStrings[6960] ?? rdp(6960, 176127, 6);
		}

		public static string JZ()
		{
			return CachedStrings[6961] ?? rdp(6961, 176133, 6);
		}

		public static string hP()
		{
			return CachedStrings[6962] ?? rdp(6962, 176139, 6);
		}

		public static string jC()
		{
			return CachedStrings[6963] ?? rdp(6963, 176145, 6);
		}

		public static string jK()
		{
			return CachedStrings[6964] ?? rdp(6964, 176151, 6);
		}

		public static string jg()
		{
			return CachedStrings[6965] ?? rdp(6965, 176157, 6);
		}

		public static string jH()
		{
			return CachedStrings[6966] ?? rdp(6966, 176163, 6);
		}

		public static string jh()
		{
			return CachedStrings[6967] ?? rdp(6967, 176169, 6);
		}

		public static string fB()
		{
			return CachedStrings[6968] ?? rdp(6968, 176175, 6);
		}

		public static string jc()
		{
			return CachedStrings[6969] ?? rdp(6969, 176181, 6);
		}

		public static string jI()
		{
			return CachedStrings[6970] ?? rdp(6970, 176187, 6);
		}

		public static string aJC()
		{
			return CachedStrings[6971] ?? rdp(6971, 176193, 6);
		}

		public static string aJc()
		{
			return CachedStrings[6972] ?? rdp(6972, 176199, 6);
		}

		public static string aJD()
		{
			return CachedStrings[6973] ?? rdp(6973, 176205, 6);
		}

		public static string jA()
		{
			return CachedStrings[6974] ?? rdp(6974, 176211, 6);
		}

		public static string aJE()
		{
			return CachedStrings[6975] ?? rdp(6975, 176217, 6);
		}

		public static string eF()
		{
			return CachedStrings[6976] ?? rdp(6976, 176223, 6);
		}

		public static string aJg()
		{
			return CachedStrings[6977] ?? rdp(6977, 176229, 6);
		}

		public static string cd()
		{
			return CachedStrings[6978] ?? rdp(6978, 176235, 6);
		}

		public static string fc()
		{
			return CachedStrings[6979] ?? rdp(6979, 176241, 6);
		}

		public static string aJH()
		{
			return CachedStrings[6980] ?? rdp(6980, 176247, 6);
		}

		public static string aJh()
		{
			return CachedStrings[6981] ?? rdp(6981, 176253, 6);
		}

		public static string aJI()
		{
			return CachedStrings[6982] ?? rdp(6982, 176259, 6);
		}

		public static string Em()
		{
			return CachedStrings[6983] ?? rdp(6983, 176265, 6);
		}

		public static string EM()
		{
			return CachedStrings[6984] ?? rdp(6984, 176271, 6);
		}

		public static string aJi()
		{
			return CachedStrings[6985] ?? rdp(6985, 176277, 6);
		}

		public static string adP()
		{
			return CachedStrings[6986] ?? rdp(6986, 176283, 6);
		}

		public static string aFb()
		{
			return CachedStrings[6987] ?? rdp(6987, 176289, 6);
		}

		public static string aJJ()
		{
			return CachedStrings[6988] ?? rdp(6988, 176295, 6);
		}

		public static string aJj()
		{
			return CachedStrings[6989] ?? rdp(6989, 176301, 6);
		}

		public static string aJK()
		{
			return CachedStrings[6990] ?? rdp(6990, 176307, 6);
		}

		public static string aJk()
		{
			return CachedStrings[6991] ?? rdp(6991, 176313, 6);
		}

		public static string aJL()
		{
			return CachedStrings[6992] ?? rdp(6992, 176319, 6);
		}

		public static string aJl()
		{
			return CachedStrings[6993] ?? rdp(6993, 176325, 6);
		}

		public static string aJM()
		{
			return CachedStrings[6994] ?? rdp(6994, 176331, 6);
		}

		public static string aJm()
		{
			return CachedStrings[6995] ?? rdp(6995, 176337, 6);
		}

		public static string adI()
		{
			return CachedStrings[6996] ?? rdp(6996, 176343, 6);
		}

		public static string aJN()
		{
			return CachedStrings[6997] ?? rdp(6997, 176349, 6);
		}

		public static string aJn()
		{
			return CachedStrings[6998] ?? rdp(6998, 176355, 6);
		}

		public static string aJO()
		{
			return CachedStrings[6999] ?? rdp(6999, 176361, 6);
		}

		public static string aJo()
		{
			return CachedStrings[7000] ?? rdp(7000, 176367, 6);
		}

		public static string aJP()
		{
			return CachedStrings[7001] ?? rdp(7001, 176373, 6);
		}

		public static string aJp()
		{
			return CachedStrings[7002] ?? rdp(7002, 176379, 6);
		}

		public static string aJQ()
		{
			return CachedStrings[7003] ?? rdp(7003, 176385, 6);
		}

		public static string bm()
		{
			return CachedStrings[7004] ?? rdp(7004, 176391, 6);
		}

		public static string aJq()
		{
			return CachedStrings[7005] ?? rdp(7005, 176397, 6);
		}

		public static string aJR()
		{
			return CachedStrings[7006] ?? rdp(7006, 176403, 6);
		}

		public static string aJr()
		{
			return CachedStrings[7007] ?? rdp(7007, 176409, 6);
		}

		public static string aJS()
		{
			return CachedStrings[7008] ?? rdp(7008, 176415, 6);
		}

		public static string aJs()
		{
			return CachedStrings[7009] ?? rdp(7009, 176421, 6);
		}

		public static string aJT()
		{
			return CachedStrings[7010] ?? rdp(7010, 176427, 6);
		}

		public static string aJt()
		{
			return CachedStrings[7011] ?? rdp(7011, 176433, 6);
		}

		public static string aJU()
		{
			return CachedStrings[7012] ?? rdp(7012, 176439, 6);
		}

		public static string aJu()
		{
			return CachedStrings[7013] ?? rdp(7013, 176445, 6);
		}

		public static string DK()
		{
			return CachedStrings[7014] ?? rdp(7014, 176451, 6);
		}

		public static string aJV()
		{
			return CachedStrings[7015] ?? rdp(7015, 176457, 6);
		}

		public static string aDS()
		{
			return CachedStrings[7016] ?? rdp(7016, 176463, 6);
		}

		public static string aJv()
		{
			return CachedStrings[7017] ?? rdp(7017, 176469, 6);
		}

		public static string aJW()
		{
			return CachedStrings[7018] ?? rdp(7018, 176475, 6);
		}

		public static string aJw()
		{
			return CachedStrings[7019] ?? rdp(7019, 176481, 6);
		}

		public static string aJX()
		{
			return CachedStrings[7020] ?? rdp(7020, 176487, 6);
		}

		public static string Fh()
		{
			return CachedStrings[7021] ?? rdp(7021, 176493, 6);
		}

		public static string aJx()
		{
			return CachedStrings[7022] ?? rdp(7022, 176499, 6);
		}

		public static string aJY()
		{
			return CachedStrings[7023] ?? rdp(7023, 176505, 6);
		}

		public static string aJy()
		{
			return CachedStrings[7024] ?? rdp(7024, 176511, 6);
		}

		public static string aJZ()
		{
			return CachedStrings[7025] ?? rdp(7025, 176517, 6);
		}

		public static string aJz()
		{
			return CachedStrings[7026] ?? rdp(7026, 176523, 6);
		}

		public static string ajA()
		{
			return CachedStrings[7027] ?? rdp(7027, 176529, 6);
		}

		public static string aja()
		{
			return CachedStrings[7028] ?? rdp(7028, 176535, 6);
		}

		public static string DS()
		{
			return CachedStrings[7029] ?? rdp(7029, 176541, 6);
		}

		public static string ajB()
		{
			return CachedStrings[7030] ?? rdp(7030, 176547, 6);
		}

		public static string ajb()
		{
			return CachedStrings[7031] ?? rdp(7031, 176553, 6);
		}

		public static string ajC()
		{
			return CachedStrings[7032] ?? rdp(7032, 176559, 6);
		}

		public static string ajc()
		{
			return CachedStrings[7033] ?? rdp(7033, 176565, 6);
		}

		public static string Jv()
		{
			return CachedStrings[7034] ?? rdp(7034, 176571, 6);
		}

		public static string ajD()
		{
			return CachedStrings[7035] ?? rdp(7035, 176577, 6);
		}

		public static string ajd()
		{
			return CachedStrings[7036] ?? rdp(7036, 176583, 6);
		}

		public static string Is()
		{
			return CachedStrings[7037] ?? rdp(7037, 176589, 6);
		}

		public static string ajE()
		{
			return CachedStrings[7038] ?? rdp(7038, 176595, 6);
		}

		public static string aje()
		{
			return CachedStrings[7039] ?? rdp(7039, 176601, 6);
		}

		public static string ajF()
		{
			return CachedStrings[7040] ?? rdp(7040, 176607, 6);
		}

		public static string ajf()
		{
			return CachedStrings[7041] ?? rdp(7041, 176613, 6);
		}

		public static string ajG()
		{
			return CachedStrings[7042] ?? rdp(7042, 176619, 6);
		}

		public static string ajg()
		{
			return CachedStrings[7043] ?? rdp(7043, 176625, 6);
		}

		public static string ajH()
		{
			return CachedStrings[7044] ?? rdp(7044, 176631, 6);
		}

		public static string ajh()
		{
			return CachedStrings[7045] ?? rdp(7045, 176637, 6);
		}

		public static string ajI()
		{
			return CachedStrings[7046] ?? rdp(7046, 176643, 6);
		}

		public static string aji()
		{
			return CachedStrings[7047] ?? rdp(7047, 176649, 6);
		}

		public static string ajJ()
		{
			return CachedStrings[7048] ?? rdp(7048, 176655, 6);
		}

		public static string ajj()
		{
			return CachedStrings[7049] ?? rdp(7049, 176661, 6);
		}

		public static string ajK()
		{
			return CachedStrings[7050] ?? rdp(7050, 176667, 6);
		}

		public static string ajk()
		{
			return CachedStrings[7051] ?? rdp(7051, 176673, 6);
		}

		public static string ajL()
		{
			return CachedStrings[7052] ?? rdp(7052, 176679, 6);
		}

		public static string ajl()
		{
			return CachedStrings[7053] ?? rdp(7053, 176685, 6);
		}

		public static string DO()
		{
			return CachedStrings[7054] ?? rdp(7054, 176691, 6);
		}

		public static string ajM()
		{
			return CachedStrings[7055] ?? rdp(7055, 176697, 6);
		}

		public static string ajm()
		{
			return CachedStrings[7056] ?? rdp(7056, 176703, 6);
		}

		public static string H()
		{
			return CachedStrings[7057] ?? rdp(7057, 176709, 6);
		}

		public static string ajN()
		{
			return CachedStrings[7058] ?? rdp(7058, 176715, 6);
		}

		public static string bS()
		{
			return CachedStrings[7059] ?? rdp(7059, 176721, 6);
		}

		public static string ajn()
		{
			return CachedStrings[7060] ?? rdp(7060, 176727, 6);
		}

		public static string aHz()
		{
			return CachedStrings[7061] ?? rdp(7061, 176733, 6);
		}

		public static string ahA()
		{
			return CachedStrings[7062] ?? rdp(7062, 176739, 6);
		}

		public static string aha()
		{
			return CachedStrings[7063] ?? rdp(7063, 176745, 6);
		}

		public static string ahB()
		{
			return CachedStrings[7064] ?? rdp(7064, 176751, 6);
		}

		public static string ahb()
		{
			return CachedStrings[7065] ?? rdp(7065, 176757, 6);
		}

		public static string ahC()
		{
			return CachedStrings[7066] ?? rdp(7066, 176763, 6);
		}

		public static string ahc()
		{
			return CachedStrings[7067] ?? rdp(7067, 176769, 6);
		}

		public static string bZ()
		{
			return CachedStrings[7068] ?? rdp(7068, 176775, 6);
		}

		public static string ahD()
		{
			return CachedStrings[7069] ?? rdp(7069, 176781, 6);
		}

		public static string fb()
		{
			return CachedStrings[7070] ?? rdp(7070, 176787, 6);
		}

		public static string eE()
		{
			return CachedStrings[7071] ?? rdp(7071, 176793, 6);
		}

		public static string ed()
		{
			return CachedStrings[7072] ?? rdp(7072, 176799, 6);
		}

		public static string ahd()
		{
			return CachedStrings[7073] ?? rdp(7073, 176805, 6);
		}

		public static string ahE()
		{
			return CachedStrings[7074] ?? rdp(7074, 176811, 6);
		}

		public static string ahe()
		{
			return CachedStrings[7075] ?? rdp(7075, 176817, 6);
		}

		public static string ahF()
		{
			return CachedStrings[7076] ?? rdp(7076, 176823, 6);
		}

		public static string ahf()
		{
			return CachedStrings[7077] ?? rdp(7077, 176829, 6);
		}

		public static string ahG()
		{
			return CachedStrings[7078] ?? rdp(7078, 176835, 6);
		}

		public static string HP()
		{
			return CachedStrings[7079] ?? rdp(7079, 176841, 6);
		}

		public static string fC()
		{
			return CachedStrings[7080] ?? rdp(7080, 176847, 6);
		}

		public static string NovaKind()
		{
			return CachedStrings[7081] ?? rdp(7081, 176853, 6);
		}

		public static string BurstKind()
		{
			return CachedStrings[7082] ?? rdp(7082, 176859, 6);
		}

		public static string TeslaKind()
		{
			return CachedStrings[7083] ?? rdp(7083, 176865, 6);
		}

		public static string LaserKind()
		{
			return CachedStrings[7084] ?? rdp(7084, 176871, 6);
		}

		public static string FrostKind()
		{
			return CachedStrings[7085] ?? rdp(7085, 176877, 6);
		}

		public static string CharmKind()
		{
			return CachedStrings[7086] ?? rdp(7086, 176883, 6);
		}

		public static string PrismKind()
		{
			return CachedStrings[7087] ?? rdp(7087, 176889, 6);
		}

		public static string FireballKind()
		{
			return CachedStrings[7088] ?? rdp(7088, 176895, 6);
		}

		public static string MortarKind()
		{
			return CachedStrings[7089] ?? rdp(7089, 176901, 6);
		}

		public static string VolleyKind()
		{
			return CachedStrings[7090] ?? rdp(7090, 176907, 6);
		}

		public static string RainbowKind()
		{
			return CachedStrings[7091] ?? rdp(7091, 176913, 6);
		}

		public static string VenomKind()
		{
			return CachedStrings[7092] ?? rdp(7092, 176919, 6);
		}

		public static string ShockKind()
		{
			return CachedStrings[7093] ?? rdp(7093, 176925, 6);
		}

		public static string EmberKind()
		{
			return CachedStrings[7094] ?? rdp(7094, 176931, 6);
		}

		public static string OrbKind()
		{
			return CachedStrings[7095] ?? rdp(7095, 176937, 6);
		}

		public static string VoidKind()
		{
			return CachedStrings[7096] ?? rdp(7096, 176943, 6);
		}

		public static string HeartKind()
		{
			return CachedStrings[7097] ?? rdp(7097, 176949, 6);
		}

		public static string MineKind()
		{
			return CachedStrings[7098] ?? rdp(7098, 176955, 6);
		}

		public static string PlusPrefix()
		{
			return CachedStrings[7099] ?? rdp(7099, 176961, 6);
		}

		public static string ShrineKind()
		{
			return CachedStrings[7100] ?? rdp(7100, 176967, 6);
		}

		public static string SpawnNotice()
		{
			return CachedStrings[7101] ?? rdp(7101, 176973, 6);
		}

		public static string CannonKind()
		{
			return CachedStrings[7102] ?? rdp(7102, 176979, 6);
		}

		public static string CatapultKind()
		{
			return CachedStrings[7103] ?? rdp(7103, 176985, 6);
		}

		public static string BallistaKind()
		{
			return CachedStrings[7104] ?? rdp(7104, 176991, 6);
		}

		public static string SpikeTrapKind()
		{
			return CachedStrings[7105] ?? rdp(7105, 176997, 6);
		}

		public static string FireTrapKind()
		{
			return CachedStrings[7106] ?? rdp(7106, 177003, 6);
		}

		public static string SnareTrapKind()
		{
			return CachedStrings[7107] ?? rdp(7107, 177009, 6);
		}

		public static string MineTrapKind()
		{
			return CachedStrings[7108] ?? rdp(7108, 177015, 6);
		}

		public static string PitTrapKind()
		{
			return CachedStrings[7109] ?? rdp(7109, 177021, 6);
		}

		public static string WallKind()
		{
			return CachedStrings[7110] ?? rdp(7110, 177027, 6);
		}

		public static string BarricadeKind()
		{
			return CachedStrings[7111] ?? rdp(7111, 177033, 6);
		}

		public static string StorageKind()
		{
			return CachedStrings[7112] ?? rdp(7112, 177039, 6);
		}

		public static string DecoyKind()
		{
			return CachedStrings[7113] ?? rdp(7113, 177045, 6);
		}

		public static string VolleyTowerName()
		{
			return CachedStrings[7114] ?? rdp(7114, 177051, 6);
		}

		public static string VolleyLabelPrefix()
		{
			return CachedStrings[7115] ?? rdp(7115, 177057, 6);
		}

		public static string InspireTowerName()
		{
			return CachedStrings[7116] ?? rdp(7116, 177063, 6);
		}

		public static string ShieldTextKey()
		{
			return CachedStrings[7117] ?? rdp(7117, 177069, 6);
		}

		public static string HealerTowerName()
		{
			return CachedStrings[7118] ?? rdp(7118, 177075, 6);
		}

		public static string HealTextKey()
		{
			return CachedStrings[7119] ?? rdp(7119, 177081, 6);
		}

		public static string PlayerHealTextKey()
		{
			return CachedStrings[7120] ?? rdp(7120, 177087, 6);
		}

		public static string EmpowerTowerName()
		{
			return CachedStrings[7121] ?? rdp(7121, 177093, 6);
		}

		public static string aHv()
		{
			return CachedStrings[7122] ?? rdp(7122, 177099, 6);
		}

		public static string ahj()
		{
			return CachedStrings[7123] ?? rdp(7123, 177105, 6);
		}

		public static string ahK()
		{
			return CachedStrings[7124] ?? rdp(7124, 177111, 6);
		}

		public static string ahk()
		{
			return CachedStrings[7125] ?? rdp(7125, 177117, 6);
		}

		public static string a()
		{
			return CachedStrings[7126] ?? rdp(7126, 177123, 6);
		}

		public static string ahL()
		{
			return CachedStrings[7127] ?? rdp(7127, 177129, 6);
		}

		public static string ahl()
		{
			return CachedStrings[7128] ?? rdp(7128, 177135, 6);
		}

		public static string ahM()
		{
			return CachedStrings[7129] ?? rdp(7129, 177141, 6);
		}

		public static string aBE()
		{
			return CachedStrings[7130] ?? rdp(7130, 177147, 6);
		}

		public static string B()
		{
			return CachedStrings[7131] ?? rdp(7131, 177153, 6);
		}

		public static string b()
		{
			return CachedStrings[7132] ?? rdp(7132, 177159, 6);
		}

		public static string ahm()
		{
			return CachedStrings[7133] ?? rdp(7133, 177165, 6);
		}

		public static string ahN()
		{
			return CachedStrings[7134] ?? rdp(7134, 177171, 6);
		}

		public static string ahn()
		{
			return CachedStrings[7135] ?? rdp(7135, 177177, 6);
		}

		public static string ahO()
		{
			return CachedStrings[7136] ?? rdp(7136, 177183, 6);
		}

		public static string aho()
		{
			return CachedStrings[7137] ?? rdp(7137, 177189, 6);
		}

		public static string ahP()
		{
			return CachedStrings[7138] ?? rdp(7138, 177195, 6);
		}

		public static string ahp()
		{
			return CachedStrings[7139] ?? rdp(7139, 177201, 6);
		}

		public static string C()
		{
			return CachedStrings[7140] ?? rdp(7140, 177207, 6);
		}

		public static string ahq()
		{
			return CachedStrings[7141] ?? rdp(7141, 177213, 6);
		}

		public static string ahQ()
		{
			return CachedStrings[7142] ?? rdp(7142, 177219, 6);
		}

		public static string ne()
		{
			return CachedStrings[7143] ?? rdp(7143, 177225, 6);
		}

		public static string ahR()
		{
			return CachedStrings[7144] ?? rdp(7144, 177231, 6);
		}

		public static string ahs()
		{
			return CachedStrings[7145] ?? rdp(7145, 177237, 6);
		}

		public static string ahS()
		{
			return CachedStrings[7146] ?? rdp(7146, 177243, 6);
		}

		public static string ahr()
		{
			return CachedStrings[7147] ?? rdp(7147, 177249, 6);
		}

		public static string ahT()
		{
			return CachedStrings[7148] ?? rdp(7148, 177255, 6);
		}

		public static string aht()
		{
			return CachedStrings[7149] ?? rdp(7149, 177261, 6);
		}

		public static string ahU()
		{
			return CachedStrings[7150] ?? rdp(7150, 177267, 6);
		}

		public static string EN()
		{
			return CachedStrings[7151] ?? rdp(7151, 177273, 6);
		}

		public static string ahu()
		{
			return CachedStrings[7152] ?? rdp(7152, 177279, 6);
		}

		public static string ahV()
		{
			return CachedStrings[7153] ?? rdp(7153, 177285, 6);
		}

		public static string ahv()
		{
			return CachedStrings[7154] ?? rdp(7154, 177291, 6);
		}

		public static string ahW()
		{
			return CachedStrings[7155] ?? rdp(7155, 177297, 6);
		}

		public static string EO()
		{
			return CachedStrings[7156] ?? rdp(7156, 177303, 6);
		}

		public static string ahw()
		{
			return CachedStrings[7157] ?? rdp(7157, 177309, 6);
		}

		public static string ahX()
		{
			return CachedStrings[7158] ?? rdp(7158, 177315, 6);
		}

		public static string ahx()
		{
			return CachedStrings[7159] ?? rdp(7159, 177321, 6);
		}

		public static string ahY()
		{
			return CachedStrings[7160] ?? rdp(7160, 177327, 6);
		}

		public static string ahy()
		{
			return CachedStrings[7161] ?? rdp(7161, 177333, 6);
		}

		public static string ahZ()
		{
			return CachedStrings[7162] ?? rdp(7162, 177339, 6);
		}

		public static string ahz()
		{
			return CachedStrings[7163] ?? rdp(7163, 177345, 6);
		}

		public static string aIA()
		{
			return CachedStrings[7164] ?? rdp(7164, 177351, 6);
		}

		public static string aIa()
		{
			return CachedStrings[7165] ?? rdp(7165, 177357, 6);
		}

		public static string aIB()
		{
			return CachedStrings[7166] ?? rdp(7166, 177363, 6);
		}

		public static string Bm()
		{
			return CachedStrings[7167] ?? rdp(7167, 177369, 6);
		}

		public static string aIb()
		{
			return CachedStrings[7168] ?? rdp(7168, 177375, 6);
		}

		public static string aIC()
		{
			return CachedStrings[7169] ?? rdp(7169, 177381, 6);
		}

		public static string aIc()
		{
			return CachedStrings[7170] ?? rdp(7170, 177387, 6);
		}

		public static string aFC()
		{
			return CachedStrings[7171] ?? rdp(7171, 177393, 6);
		}

		public static string aID()
		{
			return CachedStrings[7172] ?? rdp(7172, 177399, 6);
		}

		public static string aId()
		{
			return CachedStrings[7173] ?? rdp(7173, 177405, 6);
		}

		public static string aIE()
		{
			return CachedStrings[7174] ?? rdp(7174, 177411, 6);
		}

		public static string aIe()
		{
			return CachedStrings[7175] ?? rdp(7175, 177417, 6);
		}

		public static string aIF()
		{
			return CachedStrings[7176] ?? rdp(7176, 177423, 6);
		}

		public static string aIf()
		{
			return CachedStrings[7177] ?? rdp(7177, 177429, 6);
		}

		public static string aIG()
		{
			return CachedStrings[7178] ?? rdp(7178, 177435, 6);
		}

		public static string aIg()
		{
			return CachedStrings[7179] ?? rdp(7179, 177441, 6);
		}

		public static string aIH()
		{
			return CachedStrings[7180] ?? rdp(7180, 177447, 6);
		}

		public static string aIh()
		{
			return CachedStrings[7181] ?? rdp(7181, 177453, 6);
		}

		public static string aII()
		{
			return CachedStrings[7182] ?? rdp(7182, 177459, 6);
		}

		public static string aIi()
		{
			return CachedStrings[7183] ?? rdp(7183, 177465, 6);
		}

		public static string aIJ()
		{
			return CachedStrings[7184] ?? rdp(7184, 177471, 6);
		}

		public static string aHZ()
		{
			return CachedStrings[7185] ?? rdp(7185, 177477, 6);
		}

		public static string aHL()
		{
			return CachedStrings[7186] ?? rdp(7186, 177483, 6);
		}

		public static string aHl()
		{
			return CachedStrings[7187] ?? rdp(7187, 177489, 6);
		}

		public static string aHM()
		{
			return CachedStrings[7188] ?? rdp(7188, 177495, 6);
		}

		public static string aEW()
		{
			return CachedStrings[7189] ?? rdp(7189, 177501, 6);
		}

		public static string aHm()
		{
			return CachedStrings[7190] ?? rdp(7190, 177507, 6);
		}

		public static string aHN()
		{
			return CachedStrings[7191] ?? rdp(7191, 177513, 6);
		}

		public static string aHn()
		{
			return CachedStrings[7192] ?? rdp(7192, 177519, 6);
		}

		public static string aHO()
		{
			return CachedStrings[7193] ?? rdp(7193, 177525, 6);
		}

		public static string En()
		{
			return CachedStrings[7194] ?? rdp(7194, 177531, 6);
		}

		public static string aHo()
		{
			return CachedStrings[7195] ?? rdp(7195, 177537, 6);
		}

		public static string aHP()
		{
			return CachedStrings[7196] ?? rdp(7196, 177543, 6);
		}

		public static string aHp()
		{
			return CachedStrings[7197] ?? rdp(7197, 177549, 6);
		}

		public static string ZP()
		{
			return CachedStrings[7198] ?? rdp(7198, 177555, 6);
		}

		public static string aHQ()
		{
			return CachedStrings[7199] ?? rdp(7199, 177561, 6);
		}

		public static string aHq()
		{
			return CachedStrings[7200] ?? rdp(7200, 177567, 6);
		}

		public static string aHR()
		{
			return CachedStrings[7201] ?? rdp(7201, 177573, 6);
		}

		public static string aHr()
		{
			return CachedStrings[7202] ?? rdp(7202, 177579, 6);
		}

		public static string aHS()
		{
			return CachedStrings[7203] ?? rdp(7203, 177585, 6);
		}

		public static string uY()
		{
			return CachedStrings[7204] ?? rdp(7204, 177591, 6);
		}

		public static string aHs()
		{
			return CachedStrings[7205] ?? rdp(7205, 177597, 6);
		}

		public static string aHT()
		{
			return CachedStrings[7206] ?? rdp(7206, 177603, 6);
		}

		public static string aHt()
		{
			return CachedStrings[7207] ?? rdp(7207, 177609, 6);
		}

		public static string aHU()
		{
			return CachedStrings[7208] ?? rdp(7208, 177615, 6);
		}

		public static string aHu()
		{
			return CachedStrings[7209] ?? rdp(7209, 177621, 6);
		}

		public static string aHV()
		{
			return CachedStrings[7210] ?? rdp(7210, 177627, 6);
		}

		public static string aHW()
		{
			return CachedStrings[7211] ?? rdp(7211, 177633, 6);
		}

		public static string aHw()
		{
			return CachedStrings[7212] ?? rdp(7212, 177639, 6);
		}

		public static string aHX()
		{
			return CachedStrings[7213] ?? rdp(7213, 177645, 6);
		}

		public static string aHx()
		{
			return CachedStrings[7214] ?? rdp(7214, 177651, 6);
		}

		public static string aHY()
		{
			return CachedStrings[7215] ?? rdp(7215, 177657, 6);
		}

		public static string aHy()
		{
			return CachedStrings[7216] ?? rdp(7216, 177663, 6);
		}

		public static string ajO()
		{
			return CachedStrings[7217] ?? rdp(7217, 177669, 6);
		}

		public static string ajP()
		{
			return CachedStrings[7218] ?? rdp(7218, 177675, 6);
		}

		public static string ajo()
		{
			return CachedStrings[7219] ?? rdp(7219, 177681, 6);
		}

		public static string aOG()
		{
			return CachedStrings[7220] ?? rdp(7220, 177687, 6);
		}

		public static string aOg()
		{
			return CachedStrings[7221] ?? rdp(7221, 177693, 6);
		}

		public static string aOH()
		{
			return CachedStrings[7222] ?? rdp(7222, 177699, 6);
		}

		public static string aOh()
		{
			return CachedStrings[7223] ?? rdp(7223, 177705, 6);
		}

		public static string aOI()
		{
			return CachedStrings[7224] ?? rdp(7224, 177711, 6);
		}

		public static string aOi()
		{
			return CachedStrings[7225] ?? rdp(7225, 177717, 6);
		}

		public static string aOJ()
		{
			return CachedStrings[7226] ?? rdp(7226, 177723, 6);
		}

		public static string aOj()
		{
			return CachedStrings[7227] ?? rdp(7227, 177729, 6);
		}

		public static string aOK()
		{
			return CachedStrings[7228] ?? rdp(7228, 177735, 6);
		}

		public static string aOk()
		{
			return CachedStrings[7229] ?? rdp(7229, 177741, 6);
		}

		public static string aOL()
		{
			return CachedStrings[7230] ?? rdp(7230, 177747, 6);
		}

		public static string aOl()
		{
			return CachedStrings[7231] ?? rdp(7231, 177753, 6);
		}

		public static string aOM()
		{
			return CachedStrings[7232] ?? rdp(7232, 177759, 6);
		}

		public static string aOm()
		{
			return CachedStrings[7233] ?? rdp(7233, 177765, 6);
		}

		public static string aON()
		{
			return CachedStrings[7234] ?? rdp(7234, 177771, 6);
		}

		public static string aOn()
		{
			return CachedStrings[7235] ?? rdp(7235, 177777, 6);
		}

		public static string aOO()
		{
			return CachedStrings[7236] ?? rdp(7236, 177783, 6);
		}

		public static string aOo()
		{
			return CachedStrings[7237] ?? rdp(7237, 177789, 6);
		}

		public static string aOP()
		{
			return CachedStrings[7238] ?? rdp(7238, 177795, 6);
		}

		public static string aOp()
		{
			return CachedStrings[7239] ?? rdp(7239, 177801, 6);
		}

		public static string aOQ()
		{
			return CachedStrings[7240] ?? rdp(7240, 177807, 6);
		}

		public static string aOq()
		{
			return CachedStrings[7241] ?? rdp(7241, 177813, 6);
		}

		public static string aOR()
		{
			return CachedStrings[7242] ?? rdp(7242, 177819, 6);
		}

		public static string aOr()
		{
			return CachedStrings[7243] ?? rdp(7243, 177825, 6);
		}

		public static string aOS()
		{
			return CachedStrings[7244] ?? rdp(7244, 177831, 6);
		}

		public static string aOs()
		{
			return CachedStrings[7245] ?? rdp(7245, 177837, 6);
		}

		public static string aOT()
		{
			return CachedStrings[7246] ?? rdp(7246, 177843, 6);
		}

		public static string aOt()
		{
			return CachedStrings[7247] ?? rdp(7247, 177849, 6);
		}

		public static string aOU()
		{
			return CachedStrings[7248] ?? rdp(7248, 177855, 6);
		}

		public static string aOu()
		{
			return CachedStrings[7249] ?? rdp(7249, 177861, 6);
		}

		public static string aOV()
		{
			return CachedStrings[7250] ?? rdp(7250, 177867, 6);
		}

		public static string aOv()
		{
			return CachedStrings[7251] ?? rdp(7251, 177873, 6);
		}

		public static string aOW()
		{
			return CachedStrings[7252] ?? rdp(7252, 177879, 6);
		}

		public static string aOw()
		{
			return CachedStrings[7253] ?? rdp(7253, 177885, 6);
		}

		public static string aOX()
		{
			return CachedStrings[7254] ?? rdp(7254, 177891, 6);
		}

		public static string aOx()
		{
			return CachedStrings[7255] ?? rdp(7255, 177897, 6);
		}

		public static string aOY()
		{
			return CachedStrings[7256] ?? rdp(7256, 177903, 6);
		}

		public static string aOy()
		{
			return CachedStrings[7257] ?? rdp(7257, 177909, 6);
		}

		public static string aOZ()
		{
			return CachedStrings[7258] ?? rdp(7258, 177915, 6);
		}

		public static string aOz()
		{
			return CachedStrings[7259] ?? rdp(7259, 177921, 6);
		}

		public static string aoA()
		{
			return CachedStrings[7260] ?? rdp(7260, 177927, 6);
		}

		public static string aoa()
		{
			return CachedStrings[7261] ?? rdp(7261, 177933, 6);
		}

		public static string aoB()
		{
			return CachedStrings[7262] ?? rdp(7262, 177939, 6);
		}

		public static string aob()
		{
			return CachedStrings[7263] ?? rdp(7263, 177945, 6);
		}

		public static string aoC()
		{
			return CachedStrings[7264] ?? rdp(7264, 177951, 6);
		}

		public static string aoc()
		{
			return CachedStrings[7265] ?? rdp(7265, 177957, 6);
		}

		public static string aoD()
		{
			return CachedStrings[7266] ?? rdp(7266, 177963, 6);
		}

		public static string aod()
		{
			return CachedStrings[7267] ?? rdp(7267, 177969, 6);
		}

		public static string aoE()
		{
			return CachedStrings[7268] ?? rdp(7268, 177975, 6);
		}

		public static string aoe()
		{
			return CachedStrings[7269] ?? rdp(7269, 177981, 6);
		}

		public static string aoF()
		{
			return CachedStrings[7270] ?? rdp(7270, 177987, 6);
		}

		public static string aof()
		{
			return CachedStrings[7271] ?? rdp(7271, 177993, 6);
		}

		public static string aoG()
		{
			return CachedStrings[7272] ?? rdp(7272, 177999, 6);
		}

		public static string aog()
		{
			return CachedStrings[7273] ?? rdp(7273, 178005, 6);
		}

		public static string aoH()
		{
			return CachedStrings[7274] ?? rdp(7274, 178011, 6);
		}

		public static string aoh()
		{
			return CachedStrings[7275] ?? rdp(7275, 178017, 6);
		}

		public static string aoI()
		{
			return CachedStrings[7276] ?? rdp(7276, 178023, 6);
		}

		public static string aoi()
		{
			return CachedStrings[7277] ?? rdp(7277, 178029, 6);
		}

		public static string aoJ()
		{
			return CachedStrings[7278] ?? rdp(7278, 178035, 6);
		}

		public static string aoj()
		{
			return CachedStrings[7279] ?? rdp(7279, 178041, 6);
		}

		public static string aoK()
		{
			return CachedStrings[7280] ?? rdp(7280, 178047, 6);
		}

		public static string aok()
		{
			return CachedStrings[7281] ?? rdp(7281, 178053, 6);
		}

		public static string aoL()
		{
			return CachedStrings[7282] ?? rdp(7282, 178059, 6);
		}

		public static string aol()
		{
			return CachedStrings[7283] ?? rdp(7283, 178065, 6);
		}

		public static string aoM()
		{
			return CachedStrings[7284] ?? rdp(7284, 178071, 6);
		}

		public static string aom()
		{
			return CachedStrings[7285] ?? rdp(7285, 178077, 6);
		}

		public static string aoN()
		{
			return CachedStrings[7286] ?? rdp(7286, 178083, 6);
		}

		public static string aon()
		{
			return CachedStrings[7287] ?? rdp(7287, 178089, 6);
		}

		public static string aoO()
		{
			return CachedStrings[7288] ?? rdp(7288, 178095, 6);
		}

		public static string aoo()
		{
			return CachedStrings[7289] ?? rdp(7289, 178101, 6);
		}

		public static string anB()
		{
			return CachedStrings[7290] ?? rdp(7290, 178107, 6);
		}

		public static string anb()
		{
			return CachedStrings[7291] ?? rdp(7291, 178113, 6);
		}

		public static string anC()
		{
			return CachedStrings[7292] ?? rdp(7292, 178119, 6);
		}

		public static string anc()
		{
			return CachedStrings[7293] ?? rdp(7293, 178125, 6);
		}

		public static string anD()
		{
			return CachedStrings[7294] ?? rdp(7294, 178131, 6);
		}

		public static string @and()
		{
			return CachedStrings[7295] ?? rdp(7295, 178137, 6);
		}

		public static string anE()
		{
			return CachedStrings[7296] ?? rdp(7296, 178143, 6);
		}

		public static string ane()
		{
			return CachedStrings[7297] ?? rdp(7297, 178149, 6);
		}

		public static string anF()
		{
			return CachedStrings[7298] ?? rdp(7298, 178155, 6);
		}

		public static string anf()
		{
			return CachedStrings[7299] ?? rdp(7299, 178161, 6);
		}

		public static string anG()
		{
			return CachedStrings[7300] ?? rdp(7300, 178167, 6);
		}

		public static string ang()
		{
			return CachedStrings[7301] ?? rdp(7301, 178173, 6);
		}

		public static string anH()
		{
			return CachedStrings[7302] ?? rdp(7302, 178179, 6);
		}

		public static string anh()
		{
			return CachedStrings[7303] ?? rdp(7303, 178185, 6);
		}

		public static string anI()
		{
			return CachedStrings[7304] ?? rdp(7304, 178191, 6);
		}

		public static string ani()
		{
			return CachedStrings[7305] ?? rdp(7305, 178197, 6);
		}

		public static string anJ()
		{
			return CachedStrings[7306] ?? rdp(7306, 178203, 6);
		}

		public static string anj()
		{
			return CachedStrings[7307] ?? rdp(7307, 178209, 6);
		}

		public static string anK()
		{
			return CachedStrings[7308] ?? rdp(7308, 178215, 6);
		}

		public static string ank()
		{
			return CachedStrings[7309] ?? rdp(7309, 178221, 6);
		}

		public static string anL()
		{
			return CachedStrings[7310] ?? rdp(7310, 178227, 6);
		}

		public static string anl()
		{
			return CachedStrings[7311] ?? rdp(7311, 178233, 6);
		}

		public static string anM()
		{
			return CachedStrings[7312] ?? rdp(7312, 178239, 6);
		}

		public static string anm()
		{
			return CachedStrings[7313] ?? rdp(7313, 178245, 6);
		}

		public static string anN()
		{
			return CachedStrings[7314] ?? rdp(7314, 178251, 6);
		}

		public static string ann()
		{
			return CachedStrings[7315] ?? rdp(7315, 178257, 6);
		}

		public static string anO()
		{
			return CachedStrings[7316] ?? rdp(7316, 178263, 6);
		}

		public static string ana()
		{
			return CachedStrings[7317] ?? rdp(7317, 178269, 6);
		}

		public static string aoP()
		{
			return CachedStrings[7318] ?? rdp(7318, 178275, 6);
		}

		public static string aop()
		{
			return CachedStrings[7319] ?? rdp(7319, 178281, 6);
		}

		public static string aoQ()
		{
			return CachedStrings[7320] ?? rdp(7320, 178287, 6);
		}

		public static string aoq()
		{
			return CachedStrings[7321] ?? rdp(7321, 178293, 6);
		}

		public static string gU()
		{
			return CachedStrings[7322] ?? rdp(7322, 178299, 6);
		}

		public static string aoR()
		{
			return CachedStrings[7323] ?? rdp(7323, 178305, 6);
		}

		public static string aor()
		{
			return CachedStrings[7324] ?? rdp(7324, 178311, 6);
		}

		public static string aOE()
		{
			return CachedStrings[7325] ?? rdp(7325, 178317, 6);
		}

		public static string anR()
		{
			return CachedStrings[7326] ?? rdp(7326, 178323, 6);
		}

		public static string gu()
		{
			return CachedStrings[7327] ?? rdp(7327, 178329, 6);
		}

		public static string abF()
		{
			return CachedStrings[7328] ?? rdp(7328, 178335, 6);
		}

		public static string aoS()
		{
			return CachedStrings[7329] ?? rdp(7329, 178341, 6);
		}

		public static string aos()
		{
			return CachedStrings[7330] ?? rdp(7330, 178347, 6);
		}

		public static string aoT()
		{
			return CachedStrings[7331] ?? rdp(7331, 178353, 6);
		}

		public static string aot()
		{
			return CachedStrings[7332] ?? rdp(7332, 178359, 6);
		}

		public static string aoU()
		{
			return CachedStrings[7333] ?? rdp(7333, 178365, 6);
		}

		public static string aou()
		{
			return CachedStrings[7334] ?? rdp(7334, 178371, 6);
		}

		public static string aoV()
		{
			return CachedStrings[7335] ?? rdp(7335, 178377, 6);
		}

		public static string aov()
		{
			return CachedStrings[7336] ?? rdp(7336, 178383, 6);
		}

		public static string aoW()
		{
			return CachedStrings[7337] ?? rdp(7337, 178389, 6);
		}

		public static string aow()
		{
			return CachedStrings[7338] ?? rdp(7338, 178395, 6);
		}

		public static string aOF()
		{
			return CachedStrings[7339] ?? rdp(7339, 178401, 6);
		}

		public static string aoX()
		{
			return CachedStrings[7340] ?? rdp(7340, 178407, 6);
		}

		public static string aox()
		{
			return CachedStrings[7341] ?? rdp(7341, 178413, 6);
		}

		public static string aoY()
		{
			return CachedStrings[7342] ?? rdp(7342, 178419, 6);
		}

		public static string aOe()
		{
			return CachedStrings[7343] ?? rdp(7343, 178425, 6);
		}

		public static string aOf()
		{
			return CachedStrings[7344] ?? rdp(7344, 178431, 6);
		}

		public static string anT()
		{
			return CachedStrings[7345] ?? rdp(7345, 178437, 6);
		}

		public static string aoy()
		{
			return CachedStrings[7346] ?? rdp(7346, 178443, 6);
		}

		public static string aoZ()
		{
			return CachedStrings[7347] ?? rdp(7347, 178449, 6);
		}

		public static string ano()
		{
			return CachedStrings[7348] ?? rdp(7348, 178455, 6);
		}

		public static string anP()
		{
			return CachedStrings[7349] ?? rdp(7349, 178461, 6);
		}

		public static string anp()
		{
			return CachedStrings[7350] ?? rdp(7350, 178467, 6);
		}

		public static string mB()
		{
			return CachedStrings[7351] ?? rdp(7351, 178473, 6);
		}

		public static string cp()
		{
			return CachedStrings[7352] ?? rdp(7352, 178479, 6);
		}

		public static string anQ()
		{
			return CachedStrings[7353] ?? rdp(7353, 178485, 6);
		}

		public static string anq()
		{
			return CachedStrings[7354] ?? rdp(7354, 178491, 6);
		}

		public static string anr()
		{
			return CachedStrings[7355] ?? rdp(7355, 178497, 6);
		}

		public static string anX()
		{
			return CachedStrings[7356] ?? rdp(7356, 178503, 6);
		}

		public static string aOc()
		{
			return CachedStrings[7357] ?? rdp(7357, 178509, 6);
		}

		public static string anx()
		{
			return CachedStrings[7358] ?? rdp(7358, 178515, 6);
		}

		public static string anS()
		{
			return CachedStrings[7359] ?? rdp(7359, 178521, 6);
		}

		public static string anY()
		{
			return CachedStrings[7360] ?? rdp(7360, 178527, 6);
		}

		public static string ans()
		{
			return CachedStrings[7361] ?? rdp(7361, 178533, 6);
		}

		public static string anV()
		{
			return CachedStrings[7362] ?? rdp(7362, 178539, 6);
		}

		public static string ant()
		{
			return CachedStrings[7363] ?? rdp(7363, 178545, 6);
		}

		public static string anU()
		{
			return CachedStrings[7364] ?? rdp(7364, 178551, 6);
		}

		public static string anu()
		{
			return CachedStrings[7365] ?? rdp(7365, 178557, 6);
		}

		public static string any()
		{
			return CachedStrings[7366] ?? rdp(7366, 178563, 6);
		}

		public static string anZ()
		{
			return CachedStrings[7367] ?? rdp(7367, 178569, 6);
		}

		public static string anv()
		{
			return CachedStrings[7368] ?? rdp(7368, 178575, 6);
		}

		public static string anW()
		{
			return CachedStrings[7369] ?? rdp(7369, 178581, 6);
		}

		public static string aOd()
		{
			return CachedStrings[7370] ?? rdp(7370, 178587, 6);
		}

		public static string anw()
		{
			return CachedStrings[7371] ?? rdp(7371, 178593, 6);
		}

		public static string anz()
		{
			return CachedStrings[7372] ?? rdp(7372, 178599, 6);
		}

		public static string aOA()
		{
			return CachedStrings[7373] ?? rdp(7373, 178605, 6);
		}

		public static string aOD()
		{
			return CachedStrings[7374] ?? rdp(7374, 178611, 6);
		}

		public static string aOa()
		{
			return CachedStrings[7375] ?? rdp(7375, 178617, 6);
		}

		public static string aOB()
		{
			return CachedStrings[7376] ?? rdp(7376, 178623, 6);
		}

		public static string aOb()
		{
			return CachedStrings[7377] ?? rdp(7377, 178629, 6);
		}

		public static string aOC()
		{
			return CachedStrings[7378] ?? rdp(7378, 178635, 6);
		}

		public static string DX()
		{
			return CachedStrings[7379] ?? rdp(7379, 178641, 6);
		}

		public static string aLd()
		{
			return CachedStrings[7380] ?? rdp(7380, 178647, 6);
		}

		public static string aLE()
		{
			return CachedStrings[7381] ?? rdp(7381, 178653, 6);
		}

		public static string aLe()
		{
			return CachedStrings[7382] ?? rdp(7382, 178659, 6);
		}

		public static string Dz()
		{
			return CachedStrings[7383] ?? rdp(7383, 178665, 6);
		}

		public static string aLF()
		{
			return CachedStrings[7384] ?? rdp(7384, 178671, 6);
		}

		public static string aLf()
		{
			return CachedStrings[7385] ?? rdp(7385, 178677, 6);
		}

		public static string aLG()
		{
			return CachedStrings[7386] ?? rdp(7386, 178683, 6);
		}

		public static string aLg()
		{
			return CachedStrings[7387] ?? rdp(7387, 178689, 6);
		}

		public static string aLH()
		{
			return CachedStrings[7388] ?? rdp(7388, 178695, 6);
		}

		public static string aLh()
		{
			return CachedStrings[7389] ?? rdp(7389, 178701, 6);
		}

		public static string aLI()
		{
			return CachedStrings[7390] ?? rdp(7390, 178707, 6);
		}

		public static string aLi()
		{
			return CachedStrings[7391] ?? rdp(7391, 178713, 6);
		}

		public static string aLB()
		{
			return CachedStrings[7392] ?? rdp(7392, 178719, 6);
		}

		public static string aLb()
		{
			return CachedStrings[7393] ?? rdp(7393, 178725, 6);
		}

		public static string aLC()
		{
			return CachedStrings[7394] ?? rdp(7394, 178731, 6);
		}

		public static string ch()
		{
			return CachedStrings[7395] ?? rdp(7395, 178737, 6);
		}

		public static string BAO()
		{
			return CachedStrings[7396] ?? rdp(7396, 178743, 6);
		}

		public static string aPD()
		{
			return CachedStrings[7397] ?? rdp(7397, 178749, 6);
		}

		public static string aPd()
		{
			return CachedStrings[7398] ?? rdp(7398, 178755, 6);
		}

		public static string aPE()
		{
			return CachedStrings[7399] ?? rdp(7399, 178761, 6);
		}

		public static string aPe()
		{
			return CachedStrings[7400] ?? rdp(7400, 178767, 6);
		}

		public static string aPF()
		{
			return CachedStrings[7401] ?? rdp(7401, 178773, 6);
		}

		public static string aPf()
		{
			return CachedStrings[7402] ?? rdp(7402, 178779, 6);
		}

		public static string aPG()
		{
			return CachedStrings[7403] ?? rdp(7403, 178785, 6);
		}

		public static string aPg()
		{
			return CachedStrings[7404] ?? rdp(7404, 178791, 6);
		}

		public static string aPH()
		{
			return CachedStrings[7405] ?? rdp(7405, 178797, 6);
		}

		public static string Qh()
		{
			return CachedStrings[7406] ?? rdp(7406, 178803, 6);
		}

		public static string aPh()
		{
			return CachedStrings[7407] ?? rdp(7407, 178809, 6);
		}

		public static string GR()
		{
			return CachedStrings[7408] ?? rdp(7408, 178815, 6);
		}

		public static string aPI()
		{
			return CachedStrings[7409] ?? rdp(7409, 178821, 6);
		}

		public static string aPi()
		{
			return CachedStrings[7410] ?? rdp(7410, 178827, 6);
		}

		public static string aPJ()
		{
			return CachedStrings[7411] ?? rdp(7411, 178833, 6);
		}

		public static string aPj()
		{
			return CachedStrings[7412] ?? rdp(7412, 178839, 6);
		}

		public static string aPK()
		{
			return CachedStrings[7413] ?? rdp(7413, 178845, 6);
		}

		public static string aPk()
		{
			return CachedStrings[7414] ?? rdp(7414, 178851, 6);
		}

		public static string aPL()
		{
			return CachedStrings[7415] ?? rdp(7415, 178857, 6);
		}

		public static string aPl()
		{
			return CachedStrings[7416] ?? rdp(7416, 178863, 6);
		}

		public static string aPM()
		{
			return CachedStrings[7417] ?? rdp(7417, 178869, 6);
		}

		public static string aPm()
		{
			return CachedStrings[7418] ?? rdp(7418, 178875, 6);
		}

		public static string aPN()
		{
			return CachedStrings[7419] ?? rdp(7419, 178881, 6);
		}

		public static string aPn()
		{
			return CachedStrings[7420] ?? rdp(7420, 178887, 6);
		}

		public static string QD()
		{
			return CachedStrings[7421] ?? rdp(7421, 178893, 6);
		}

		public static string aPO()
		{
			return CachedStrings[7422] ?? rdp(7422, 178899, 6);
		}

		public static string aPo()
		{
			return CachedStrings[7423] ?? rdp(7423, 178905, 6);
		}

		public static string aPP()
		{
			return CachedStrings[7424] ?? rdp(7424, 178911, 6);
		}

		public static string aPp()
		{
			return CachedStrings[7425] ?? rdp(7425, 178917, 6);
		}

		public static string aPQ()
		{
			return CachedStrings[7426] ?? rdp(7426, 178923, 6);
		}

		public static string aPq()
		{
			return CachedStrings[7427] ?? rdp(7427, 178929, 6);
		}

		public static string aPR()
		{
			return CachedStrings[7428] ?? rdp(7428, 178935, 6);
		}

		public static string aPr()
		{
			return CachedStrings[7429] ?? rdp(7429, 178941, 6);
		}

		public static string aPS()
		{
			return CachedStrings[7430] ?? rdp(7430, 178947, 6);
		}

		public static string aPs()
		{
			return CachedStrings[7431] ?? rdp(7431, 178953, 6);
		}

		public static string MV()
		{
			return CachedStrings[7432] ?? rdp(7432, 178959, 6);
		}

		public static string aPT()
		{
			return CachedStrings[7433] ?? rdp(7433, 178965, 6);
		}

		public static string aPt()
		{
			return CachedStrings[7434] ?? rdp(7434, 178971, 6);
		}

		public static string aPU()
		{
			return CachedStrings[7435] ?? rdp(7435, 178977, 6);
		}

		public static string aPu()
		{
			return CachedStrings[7436] ?? rdp(7436, 178983, 6);
		}

		public static string aPV()
		{
			return CachedStrings[7437] ?? rdp(7437, 178989, 6);
		}

		public static string aPv()
		{
			return CachedStrings[7438] ?? rdp(7438, 178995, 6);
		}

		public static string aPW()
		{
			return CachedStrings[7439] ?? rdp(7439, 179001, 6);
		}

		public static string aPw()
		{
			return CachedStrings[7440] ?? rdp(7440, 179007, 6);
		}

		public static string aPX()
		{
			return CachedStrings[7441] ?? rdp(7441, 179013, 6);
		}

		public static string Qj()
		{
			return CachedStrings[7442] ?? rdp(7442, 179019, 6);
		}

		public static string aPx()
		{
			return CachedStrings[7443] ?? rdp(7443, 179025, 6);
		}

		public static string aPY()
		{
			return CachedStrings[7444] ?? rdp(7444, 179031, 6);
		}

		public static string aPy()
		{
			return CachedStrings[7445] ?? rdp(7445, 179037, 6);
		}

		public static string aPZ()
		{
			return CachedStrings[7446] ?? rdp(7446, 179043, 6);
		}

		public static string aPz()
		{
			return CachedStrings[7447] ?? rdp(7447, 179049, 6);
		}

		public static string apA()
		{
			return CachedStrings[7448] ?? rdp(7448, 179055, 6);
		}

		public static string apa()
		{
			return CachedStrings[7449] ?? rdp(7449, 179061, 6);
		}

		public static string apB()
		{
			return CachedStrings[7450] ?? rdp(7450, 179067, 6);
		}

		public static string apb()
		{
			return CachedStrings[7451] ?? rdp(7451, 179073, 6);
		}

		public static string MZ()
		{
			return CachedStrings[7452] ?? rdp(7452, 179079, 6);
		}

		public static string apC()
		{
			return CachedStrings[7453] ?? rdp(7453, 179085, 6);
		}

		public static string apc()
		{
			return CachedStrings[7454] ?? rdp(7454, 179091, 6);
		}

		public static string apD()
		{
			return CachedStrings[7455] ?? rdp(7455, 179097, 6);
		}

		public static string apd()
		{
			return CachedStrings[7456] ?? rdp(7456, 179103, 6);
		}

		public static string apE()
		{
			return CachedStrings[7457] ?? rdp(7457, 179109, 6);
		}

		public static string ape()
		{
			return CachedStrings[7458] ?? rdp(7458, 179115, 6);
		}

		public static string apF()
		{
			return CachedStrings[7459] ?? rdp(7459, 179121, 6);
		}

		public static string apf()
		{
			return CachedStrings[7460] ?? rdp(7460, 179127, 6);
		}

		public static string apG()
		{
			return CachedStrings[7461] ?? rdp(7461, 179133, 6);
		}

		public static string apg()
		{
			return CachedStrings[7462] ?? rdp(7462, 179139, 6);
		}

		public static string apH()
		{
			return CachedStrings[7463] ?? rdp(7463, 179145, 6);
		}

		public static string aph()
		{
			return CachedStrings[7464] ?? rdp(7464, 179151, 6);
		}

		public static string apI()
		{
			return CachedStrings[7465] ?? rdp(7465, 179157, 6);
		}

		public static string api()
		{
			return CachedStrings[7466] ?? rdp(7466, 179163, 6);
		}

		public static string apJ()
		{
			return CachedStrings[7467] ?? rdp(7467, 179169, 6);
		}

		public static string apj()
		{
			return CachedStrings[7468] ?? rdp(7468, 179175, 6);
		}

		public static string apK()
		{
			return CachedStrings[7469] ?? rdp(7469, 179181, 6);
		}

		public static string apk()
		{
			return CachedStrings[7470] ?? rdp(7470, 179187, 6);
		}

		public static string apL()
		{
			return CachedStrings[7471] ?? rdp(7471, 179193, 6);
		}

		public static string apl()
		{
			return CachedStrings[7472] ?? rdp(7472, 179199, 6);
		}

		public static string apM()
		{
			return CachedStrings[7473] ?? rdp(7473, 179205, 6);
		}

		public static string apm()
		{
			return CachedStrings[7474] ?? rdp(7474, 179211, 6);
		}

		public static string apN()
		{
			return CachedStrings[7475] ?? rdp(7475, 179217, 6);
		}

		public static string apn()
		{
			return CachedStrings[7476] ?? rdp(7476, 179223, 6);
		}

		public static string apO()
		{
			return CachedStrings[7477] ?? rdp(7477, 179229, 6);
		}

		public static string apo()
		{
			return CachedStrings[7478] ?? rdp(7478, 179235, 6);
		}

		public static string apP()
		{
			return CachedStrings[7479] ?? rdp(7479, 179241, 6);
		}

		public static string app()
		{
			return CachedStrings[7480] ?? rdp(7480, 179247, 6);
		}

		public static string apQ()
		{
			return CachedStrings[7481] ?? rdp(7481, 179253, 6);
		}

		public static string apq()
		{
			return CachedStrings[7482] ?? rdp(7482, 179259, 6);
		}

		public static string apR()
		{
			return CachedStrings[7483] ?? rdp(7483, 179265, 6);
		}

		public static string apr()
		{
			return CachedStrings[7484] ?? rdp(7484, 179271, 6);
		}

		public static string apS()
		{
			return CachedStrings[7485] ?? rdp(7485, 179277, 6);
		}

		public static string aps()
		{
			return CachedStrings[7486] ?? rdp(7486, 179283, 6);
		}

		public static string apT()
		{
			return CachedStrings[7487] ?? rdp(7487, 179289, 6);
		}

		public static string apt()
		{
			return CachedStrings[7488] ?? rdp(7488, 179295, 6);
		}

		public static string apU()
		{
			return CachedStrings[7489] ?? rdp(7489, 179301, 6);
		}

		public static string apu()
		{
			return CachedStrings[7490] ?? rdp(7490, 179307, 6);
		}

		public static string apV()
		{
			return CachedStrings[7491] ?? rdp(7491, 179313, 6);
		}

		public static string apv()
		{
			return CachedStrings[7492] ?? rdp(7492, 179319, 6);
		}

		public static string apW()
		{
			return CachedStrings[7493] ?? rdp(7493, 179325, 6);
		}

		public static string apw()
		{
			return CachedStrings[7494] ?? rdp(7494, 179331, 6);
		}

		public static string apX()
		{
			return CachedStrings[7495] ?? rdp(7495, 179337, 6);
		}

		public static string apx()
		{
			return CachedStrings[7496] ?? rdp(7496, 179343, 6);
		}

		public static string apY()
		{
			return CachedStrings[7497] ?? rdp(7497, 179349, 6);
		}

		public static string apy()
		{
			return CachedStrings[7498] ?? rdp(7498, 179355, 6);
		}

		public static string apZ()
		{
			return CachedStrings[7499] ?? rdp(7499, 179361, 6);
		}

		public static string apz()
		{
			return CachedStrings[7500] ?? rdp(7500, 179367, 6);
		}

		public static string aQA()
		{
			return CachedStrings[7501] ?? rdp(7501, 179373, 6);
		}

		public static string aQa()
		{
			return CachedStrings[7502] ?? rdp(7502, 179379, 6);
		}

		public static string aQB()
		{
			return CachedStrings[7503] ?? rdp(7503, 179385, 6);
		}

		public static string mH()
		{
			return CachedStrings[7504] ?? rdp(7504, 179391, 6);
		}

		public static string aQb()
		{
			return CachedStrings[7505] ?? rdp(7505, 179397, 6);
		}

		public static string aQC()
		{
			return CachedStrings[7506] ?? rdp(7506, 179403, 6);
		}

		public static string aQc()
		{
			return CachedStrings[7507] ?? rdp(7507, 179409, 6);
		}

		public static string aQD()
		{
			return CachedStrings[7508] ?? rdp(7508, 179415, 6);
		}

		public static string aQd()
		{
			return CachedStrings[7509] ?? rdp(7509, 179421, 6);
		}

		public static string aQE()
		{
			return CachedStrings[7510] ?? rdp(7510, 179427, 6);
		}

		public static string aQe()
		{
			return CachedStrings[7511] ?? rdp(7511, 179433, 6);
		}

		public static string aQF()
		{
			return CachedStrings[7512] ?? rdp(7512, 179439, 6);
		}

		public static string aQf()
		{
			return CachedStrings[7513] ?? rdp(7513, 179445, 6);
		}

		public static string aQG()
		{
			return CachedStrings[7514] ?? rdp(7514, 179451, 6);
		}

		public static string aQg()
		{
			return CachedStrings[7515] ?? rdp(7515, 179457, 6);
		}

		public static string aQH()
		{
			return CachedStrings[7516] ?? rdp(7516, 179463, 6);
		}

		public static string aQh()
		{
			return CachedStrings[7517] ?? rdp(7517, 179469, 6);
		}

		public static string aQI()
		{
			return CachedStrings[7518] ?? rdp(7518, 179475, 6);
		}

		public static string aQi()
		{
			return CachedStrings[7519] ?? rdp(7519, 179481, 6);
		}

		public static string aQJ()
		{
			return CachedStrings[7520] ?? rdp(7520, 179487, 6);
		}

		public static string aQj()
		{
			return CachedStrings[7521] ?? rdp(7521, 179493, 6);
		}

		public static string aQK()
		{
			return CachedStrings[7522] ?? rdp(7522, 179499, 6);
		}

		public static string aQk()
		{
			return CachedStrings[7523] ?? rdp(7523, 179505, 6);
		}

		public static string aQL()
		{
			return CachedStrings[7524] ?? rdp(7524, 179511, 6);
		}

		public static string aQl()
		{
			return CachedStrings[7525] ?? rdp(7525, 179517, 6);
		}

		public static string Creature00()
		{
			return CachedStrings[7526] ?? rdp(7526, 179523, 6);
		}

		public static string Creature01()
		{
			return CachedStrings[7527] ?? rdp(7527, 179529, 6);
		}

		public static string Creature02()
		{
			return CachedStrings[7528] ?? rdp(7528, 179535, 6);
		}

		public static string Creature03()
		{
			return CachedStrings[7529] ?? rdp(7529, 179541, 6);
		}

		public static string Creature04()
		{
			return CachedStrings[7530] ?? rdp(7530, 179547, 6);
		}

		public static string Creature05()
		{
			return CachedStrings[7531] ?? rdp(7531, 179553, 6);
		}

		public static string Creature06()
		{
			return CachedStrings[7532] ?? rdp(7532, 179559, 6);
		}

		public static string Creature07()
		{
			return CachedStrings[7533] ?? rdp(7533, 179565, 6);
		}

		public static string Creature08()
		{
			return CachedStrings[7534] ?? rdp(7534, 179571, 6);
		}

		public static string Creature09()
		{
			return CachedStrings[7535] ?? rdp(7535, 179577, 6);
		}

		public static string Creature10()
		{
			return CachedStrings[7536] ?? rdp(7536, 179583, 6);
		}

		public static string Creature11()
		{
			return CachedStrings[7537] ?? rdp(7537, 179589, 6);
		}

		public static string Creature12()
		{
			return CachedStrings[7538] ?? rdp(7538, 179595, 6);
		}

		public static string Creature13()
		{
			return CachedStrings[7539] ?? rdp(7539, 179601, 6);
		}

		public static string Creature14()
		{
			return CachedStrings[7540] ?? rdp(7540, 179607, 6);
		}

		public static string Creature15()
		{
			return CachedStrings[7541] ?? rdp(7541, 179613, 6);
		}

		public static string Creature16()
		{
			return CachedStrings[7542] ?? rdp(7542, 179619, 6);
		}

		public static string Creature17()
		{
			return CachedStrings[7543] ?? rdp(7543, 179625, 6);
		}

		public static string Creature18()
		{
			return CachedStrings[7544] ?? rdp(7544, 179631, 6);
		}

		public static string Creature19()
		{
			return CachedStrings[7545] ?? rdp(7545, 179637, 6);
		}

		public static string Creature20()
		{
			return CachedStrings[7546] ?? rdp(7546, 179643, 6);
		}

		public static string Creature21()
		{
			return CachedStrings[7547] ?? rdp(7547, 179649, 6);
		}

		public static string Creature22()
		{
			return CachedStrings[7548] ?? rdp(7548, 179655, 6);
		}

		public static string Creature23()
		{
			return CachedStrings[7549] ?? rdp(7549, 179661, 6);
		}

		public static string Creature24()
		{
			return CachedStrings[7550] ?? rdp(7550, 179667, 6);
		}

		public static string Creature25()
		{
			return CachedStrings[7551] ?? rdp(7551, 179673, 6);
		}

		public static string Creature26()
		{
			return CachedStrings[7552] ?? rdp(7552, 179679, 6);
		}

		public static string BuilderModel()
		{
			return CachedStrings[7553] ?? rdp(7553, 179685, 6);
		}

		public static string aNY()
		{
			return CachedStrings[7554] ?? rdp(7554, 179691, 6);
		}

		public static string aNy()
		{
			return CachedStrings[7555] ?? rdp(7555, 179697, 6);
		}

		public static string aNZ()
		{
			return CachedStrings[7556] ?? rdp(7556, 179703, 6);
		}

		public static string aNz()
		{
			return CachedStrings[7557] ?? rdp(7557, 179709, 6);
		}

		public static string anA()
		{
			return CachedStrings[7558] ?? rdp(7558, 179715, 6);
		}

		public static string aHi()
		{
			return CachedStrings[7559] ?? rdp(7559, 179721, 6);
		}

		public static string aHJ()
		{
			return CachedStrings[7560] ?? rdp(7560, 179727, 6);
		}

		public static string aHj()
		{
			return CachedStrings[7561] ?? rdp(7561, 179733, 6);
		}

		public static string Fg()
		{
			return CachedStrings[7562] ?? rdp(7562, 179739, 6);
		}

		public static string aHK()
		{
			return CachedStrings[7563] ?? rdp(7563, 179745, 6);
		}

		public static string aHk()
		{
			return CachedStrings[7564] ?? rdp(7564, 179751, 6);
		}

		public static string aQo()
		{
			return CachedStrings[7565] ?? rdp(7565, 179757, 6);
		}

		public static string aQP()
		{
			return CachedStrings[7566] ?? rdp(7566, 179763, 6);
		}

		public static string aQp()
		{
			return CachedStrings[7567] ?? rdp(7567, 179769, 6);
		}

		public static string aQQ()
		{
			return CachedStrings[7568] ?? rdp(7568, 179775, 6);
		}

		public static string aQq()
		{
			return CachedStrings[7569] ?? rdp(7569, 179781, 6);
		}

		public static string aQR()
		{
			return CachedStrings[7570] ?? rdp(7570, 179787, 6);
		}

		public static string FX()
		{
			return CachedStrings[7571] ?? rdp(7571, 179793, 6);
		}

		public static string aQr()
		{
			return CachedStrings[7572] ?? rdp(7572, 179799, 6);
		}

		public static string aQS()
		{
			return CachedStrings[7573] ?? rdp(7573, 179805, 6);
		}

		public static string aQs()
		{
			return CachedStrings[7574] ?? rdp(7574, 179811, 6);
		}

		public static string aQT()
		{
			return CachedStrings[7575] ?? rdp(7575, 179817, 6);
		}

		public static string aQt()
		{
			return CachedStrings[7576] ?? rdp(7576, 179823, 6);
		}

		public static string aQU()
		{
			return CachedStrings[7577] ?? rdp(7577, 179829, 6);
		}

		public static string aQu()
		{
			return CachedStrings[7578] ?? rdp(7578, 179835, 6);
		}

		public static string aQV()
		{
			return CachedStrings[7579] ?? rdp(7579, 179841, 6);
		}

		public static string aQv()
		{
			return CachedStrings[7580] ?? rdp(7580, 179847, 6);
		}

		public static string aQW()
		{
			return CachedStrings[7581] ?? rdp(7581, 179853, 6);
		}

		public static string aQw()
		{
			return CachedStrings[7582] ?? rdp(7582, 179859, 6);
		}

		public static string aQX()
		{
			return CachedStrings[7583] ?? rdp(7583, 179865, 6);
		}

		public static string aQx()
		{
			return CachedStrings[7584] ?? rdp(7584, 179871, 6);
		}

		public static string aQY()
		{
			return CachedStrings[7585] ?? rdp(7585, 179877, 6);
		}

		public static string aQy()
		{
			return CachedStrings[7586] ?? rdp(7586, 179883, 6);
		}

		public static string aQZ()
		{
			return CachedStrings[7587] ?? rdp(7587, 179889, 6);
		}

		public static string aQz()
		{
			return CachedStrings[7588] ?? rdp(7588, 179895, 6);
		}

		public static string aqA()
		{
			return CachedStrings[7589] ?? rdp(7589, 179901, 6);
		}

		public static string aqa()
		{
			return CachedStrings[7590] ?? rdp(7590, 179907, 6);
		}

		public static string aqB()
		{
			return CachedStrings[7591] ?? rdp(7591, 179913, 6);
		}

		public static string aqb()
		{
			return CachedStrings[7592] ?? rdp(7592, 179919, 6);
		}

		public static string aqC()
		{
			return CachedStrings[7593] ?? rdp(7593, 179925, 6);
		}

		public static string aqc()
		{
			return CachedStrings[7594] ?? rdp(7594, 179931, 6);
		}

		public static string aqD()
		{
			return CachedStrings[7595] ?? rdp(7595, 179937, 6);
		}

		public static string aqd()
		{
			return CachedStrings[7596] ?? rdp(7596, 179943, 6);
		}

		public static string aqE()
		{
			return CachedStrings[7597] ?? rdp(7597, 179949, 6);
		}

		public static string aqe()
		{
			return CachedStrings[7598] ?? rdp(7598, 179955, 6);
		}

		public static string aqF()
		{
			return CachedStrings[7599] ?? rdp(7599, 179961, 6);
		}

		public static string aqf()
		{
			return CachedStrings[7600] ?? rdp(7600, 179967, 6);
		}

		public static string aqG()
		{
			return CachedStrings[7601] ?? rdp(7601, 179973, 6);
		}

		public static string aqg()
		{
			return CachedStrings[7602] ?? rdp(7602, 179979, 6);
		}

		public static string aqH()
		{
			return CachedStrings[7603] ?? rdp(7603, 179985, 6);
		}

		public static string aqh()
		{
			return CachedStrings[7604] ?? rdp(7604, 179991, 6);
		}

		public static string aqI()
		{
			return CachedStrings[7605] ?? rdp(7605, 179997, 6);
		}

		public static string aqi()
		{
			return CachedStrings[7606] ?? rdp(7606, 180003, 6);
		}

		public static string aqJ()
		{
			return CachedStrings[7607] ?? rdp(7607, 180009, 6);
		}

		public static string aqj()
		{
			return CachedStrings[7608] ?? rdp(7608, 180015, 6);
		}

		public static string aqK()
		{
			return CachedStrings[7609] ?? rdp(7609, 180021, 6);
		}

		public static string aqk()
		{
			return CachedStrings[7610] ?? rdp(7610, 180027, 6);
		}

		public static string aqL()
		{
			return CachedStrings[7611] ?? rdp(7611, 180033, 6);
		}

		public static string aql()
		{
			return CachedStrings[7612] ?? rdp(7612, 180039, 6);
		}

		public static string aqM()
		{
			return CachedStrings[7613] ?? rdp(7613, 180045, 6);
		}

		public static string aqm()
		{
			return CachedStrings[7614] ?? rdp(7614, 180051, 6);
		}

		public static string aqN()
		{
			return CachedStrings[7615] ?? rdp(7615, 180057, 6);
		}

		public static string aqn()
		{
			return CachedStrings[7616] ?? rdp(7616, 180063, 6);
		}

		public static string aqO()
		{
			return CachedStrings[7617] ?? rdp(7617, 180069, 6);
		}

		public static string aqo()
		{
			return CachedStrings[7618] ?? rdp(7618, 180075, 6);
		}

		public static string aqP()
		{
			return CachedStrings[7619] ?? rdp(7619, 180081, 6);
		}

		public static string aqp()
		{
			return CachedStrings[7620] ?? rdp(7620, 180087, 6);
		}

		public static string aqQ()
		{
			return CachedStrings[7621] ?? rdp(7621, 180093, 6);
		}

		public static string aqq()
		{
			return CachedStrings[7622] ?? rdp(7622, 180099, 6);
		}

		public static string aqR()
		{
			return CachedStrings[7623] ?? rdp(7623, 180105, 6);
		}

		public static string Get_Prison_Key()
		{
			return CachedStrings[7624] ?? rdp(7624, 180111, 6);
		}

		public static string Get_Prison_Key_Description()
		{
			return CachedStrings[7625] ?? rdp(7625, 180117, 6);
		}

		public static string Get_Prison_Key_Details()
		{
			return CachedStrings[7626] ?? rdp(7626, 180123, 6);
		}

		public static string Get_Potion()
		{
			return CachedStrings[7627] ?? rdp(7627, 180129, 6);
		}

		public static string Get_Potion_Description()
		{
			return CachedStrings[7628] ?? rdp(7628, 180135, 6);
		}

		public static string Get_Potion_Details()
		{
			return CachedStrings[7629] ?? rdp(7629, 180141, 6);
		}

		public static string Get_Cookie()
		{
			return CachedStrings[7630] ?? rdp(7630, 180147, 6);
		}

		public static string Get_Cookie_Description()
		{
			return CachedStrings[7631] ?? rdp(7631, 180153, 6);
		}

		public static string Get_Cookie_Details()
		{
			return CachedStrings[7632] ?? rdp(7632, 180159, 6);
		}

		public static string Get_Journal()
		{
			return CachedStrings[7633] ?? rdp(7633, 180165, 6);
		}

		public static string Get_Journal_Description()
		{
			return CachedStrings[7634] ?? rdp(7634, 180171, 6);
		}

		public static string Get_Journal_Details()
		{
			return CachedStrings[7635] ?? rdp(7635, 180177, 6);
		}

		public static string Get_Dragon_Key()
		{
			return CachedStrings[7636] ?? rdp(7636, 180183, 6);
		}

		public static string Get_Dragon_Key_Description()
		{
			return CachedStrings[7637] ?? rdp(7637, 180189, 6);
		}

		public static string Get_Dragon_Key_Details()
		{
			return CachedStrings[7638] ?? rdp(7638, 180195, 6);
		}

		public static string Get_Death_Note()
		{
			return CachedStrings[7639] ?? rdp(7639, 180201, 6);
		}

		public static string Get_Death_Note_Description()
		{
			return CachedStrings[7640] ?? rdp(7640, 180207, 6);
		}

		public static string Get_Death_Note_Details()
		{
			return CachedStrings[7641] ?? rdp(7641, 180213, 6);
		}

		public static string Get_Mercury()
		{
			return CachedStrings[7642] ?? rdp(7642, 180219, 6);
		}

		public static string Get_Mercury_Description()
		{
			return CachedStrings[7643] ?? rdp(7643, 180225, 6);
		}

		public static string Get_Mercury_Details()
		{
			return CachedStrings[7644] ?? rdp(7644, 180231, 6);
		}

		public static string Get_MetronomeNoSpace()
		{
			return CachedStrings[7645] ?? rdp(7645, 180237, 6);
		}

		public static string Get_Metronome_Description()
		{
			return CachedStrings[7646] ?? rdp(7646, 180243, 6);
		}

		public static string Get_Metronome_Details()
		{
			return CachedStrings[7647] ?? rdp(7647, 180249, 6);
		}

		public static string Get_Key()
		{
			return CachedStrings[7648] ?? rdp(7648, 180255, 6);
		}

		public static string Get_Key_Description()
		{
			return CachedStrings[7649] ?? rdp(7649, 180261, 6);
		}

		public static string Get_Key_Details()
		{
			return CachedStrings[7650] ?? rdp(7650, 180267, 6);
		}

		public static string Get_SoulTimekeeper()
		{
			return CachedStrings[7651] ?? rdp(7651, 180273, 6);
		}

		public static string Get_Soul_Description()
		{
			return CachedStrings[7652] ?? rdp(7652, 180279, 6);
		}

		public static string Get_Soul_Details()
		{
			return CachedStrings[7653] ?? rdp(7653, 180285, 6);
		}

		public static string ElementTree_Key_
		{
			get { return CachedStrings[7654] ?? rdp(7654, 180291, 6); }
		}

		public static string ElementTree_Tree_Fire
		{
			get { return CachedStrings[7655] ?? rdp(7655, 180297, 6); }
		}

		public static string ElementTree_Fire_Inferno
		{
			get { return CachedStrings[7656] ?? rdp(7656, 180303, 6); }
		}

		public static string ElementTree_Fire_Inferno_Title
		{
			get { return CachedStrings[7657] ?? rdp(7657, 180309, 6); }
		}

		public static string ElementTree_Fire_Inferno_Desc
		{
			get { return CachedStrings[7658] ?? rdp(7658, 180315, 6); }
		}

		public static string ElementTree_Fire_FlameVolley
		{
			get { return CachedStrings[7659] ?? rdp(7659, 180321, 6); }
		}

		public static string ElementTree_Fire_FlameVolley_Title
		{
			get { return CachedStrings[7660] ?? rdp(7660, 180327, 6); }
		}

		public static string ElementTree_Fire_FlameVolley_Desc
		{
			get { return CachedStrings[7661] ?? rdp(7661, 180333, 6); }
		}

		public static string ElementTree_Fire_SearingMark
		{
			get { return CachedStrings[7662] ?? rdp(7662, 180339, 6); }
		}

		public static string ElementTree_Fire_SearingMark_Title
		{
			get { return CachedStrings[7663] ?? rdp(7663, 180345, 6); }
		}

		public static string ElementTree_Fire_SearingMark_Desc
		{
			get { return CachedStrings[7664] ?? rdp(7664, 180351, 6); }
		}

		public static string ElementTree_Fire_Pyroclasm
		{
			get { return CachedStrings[7665] ?? rdp(7665, 180357, 6); }
		}

		public static string ElementTree_Fire_Pyroclasm_Title
		{
			get { return CachedStrings[7666] ?? rdp(7666, 180363, 6); }
		}

		public static string ElementTree_Fire_Pyroclasm_Desc
		{
			get { return CachedStrings[7667] ?? rdp(7667, 180369, 6); }
		}

		public static string ElementTree_Fire_HeatHaze
		{
			get { return CachedStrings[7668] ?? rdp(7668, 180375, 6); }
		}

		public static string ElementTree_Fire_HeatHaze_Title
		{
			get { return CachedStrings[7669] ?? rdp(7669, 180381, 6); }
		}

		public static string ElementTree_Fire_HeatHaze_Desc
		{
			get { return CachedStrings[7670] ?? rdp(7670, 180387, 6); }
		}

		public static string ElementTree_Tree_Ice
		{
			get { return CachedStrings[7671] ?? rdp(7671, 180393, 6); }
		}

		public static string ElementTree_Ice_Frostbite
		{
			get { return CachedStrings[7672] ?? rdp(7672, 180399, 6); }
		}

		public static string ElementTree_Ice_Frostbite_Title
		{
			get { return CachedStrings[7673] ?? rdp(7673, 180405, 6); }
		}

		public static string ElementTree_Ice_Frostbite_Desc
		{
			get { return CachedStrings[7674] ?? rdp(7674, 180411, 6); }
		}

		public static string ElementTree_Ice_GlacialShards
		{
			get { return CachedStrings[7675] ?? rdp(7675, 180417, 6); }
		}

		public static string ElementTree_Ice_GlacialShards_Title
		{
			get { return CachedStrings[7676] ?? rdp(7676, 180423, 6); }
		}

		public static string ElementTree_Ice_GlacialShards_Desc
		{
			get { return CachedStrings[7677] ?? rdp(7677, 180429, 6); }
		}

		public static string ElementTree_Ice_DeepFreeze
		{
			get { return CachedStrings[7678] ?? rdp(7678, 180435, 6); }
		}

		public static string ElementTree_Ice_DeepFreeze_Title
		{
			get { return CachedStrings[7679] ?? rdp(7679, 180441, 6); }
		}

		public static string ElementTree_Ice_DeepFreeze_Desc
		{
			get { return CachedStrings[7680] ?? rdp(7680, 180447, 6); }
		}

		public static string ElementTree_Ice_Permafrost
		{
			get { return CachedStrings[7681] ?? rdp(7681, 180453, 6); }
		}

		public static string ElementTree_Ice_Permafrost_Title
		{
			get { return CachedStrings[7682] ?? rdp(7682, 180459, 6); }
		}

		public static string ElementTree_Ice_Permafrost_Desc
		{
			get { return CachedStrings[7683] ?? rdp(7683, 180465, 6); }
		}

		public static string ElementTree_Ice_Crystallize
		{
			get { return CachedStrings[7684] ?? rdp(7684, 180471, 6); }
		}

		public static string ElementTree_Ice_Crystallize_Title
		{
			get { return CachedStrings[7685] ?? rdp(7685, 180477, 6); }
		}

		public static string ElementTree_Ice_Crystallize_Desc
		{
			get { return CachedStrings[7686] ?? rdp(7686, 180483, 6); }
		}

		public static string ElementTree_Tree_Poison
		{
			get { return CachedStrings[7687] ?? rdp(7687, 180489, 6); }
		}

		public static string ElementTree_Poison_VirulentStrain
		{
			get { return CachedStrings[7688] ?? rdp(7688, 180495, 6); }
		}

		public static string ElementTree_Poison_VirulentStrain_Title
		{
			get { return CachedStrings[7689] ?? rdp(7689, 180501, 6); }
		}

		public static string ElementTree_Poison_VirulentStrain_Desc
		{
			get { return CachedStrings[7690] ?? rdp(7690, 180507, 6); }
		}

		public static string ElementTree_Poison_ToxicCloud
		{
			get { return CachedStrings[7691] ?? rdp(7691, 180513, 6); }
		}

		public static string ElementTree_Poison_ToxicCloud_Title
		{
			get { return CachedStrings[7692] ?? rdp(7692, 180519, 6); }
		}

		public static string ElementTree_Poison_ToxicCloud_Desc
		{
			get { return CachedStrings[7693] ?? rdp(7693, 180525, 6); }
		}

		public static string ElementTree_Poison_Contagion
		{
			get { return CachedStrings[7694] ?? rdp(7694, 180531, 6); }
		}

		public static string ElementTree_Poison_Contagion_Title
		{
			get { return CachedStrings[7695] ?? rdp(7695, 180537, 6); }
		}

		public static string ElementTree_Poison_Contagion_Desc
		{
			get { return CachedStrings[7696] ?? rdp(7696, 180543, 6); }
		}

		public static string ElementTree_Poison_NecroticVenom
		{
			get { return CachedStrings[7697] ?? rdp(7697, 180549, 6); }
		}

		public static string ElementTree_Poison_NecroticVenom_Title
		{
			get { return CachedStrings[7698] ?? rdp(7698, 180555, 6); }
		}

		public static string ElementTree_Poison_NecroticVenom_Desc
		{
			get { return CachedStrings[7699] ?? rdp(7699, 180561, 6); }
		}

		public static string ElementTree_Poison_AcidicBite
		{
			get { return CachedStrings[7700] ?? rdp(7700, 180567, 6); }
		}

		public static string ElementTree_Poison_AcidicBite_Title
		{
			get { return CachedStrings[7701] ?? rdp(7701, 180573, 6); }
		}

		public static string ElementTree_Poison_AcidicBite_Desc
		{
			get { return CachedStrings[7702] ?? rdp(7702, 180579, 6); }
		}

		public static string ElementTree_Tree_Lightning
		{
			get { return CachedStrings[7703] ?? rdp(7703, 180585, 6); }
		}

		public static string ElementTree_Lightning_ChainLightning
		{
			get { return CachedStrings[7704] ?? rdp(7704, 180591, 6); }
		}

		public static string ElementTree_Lightning_ChainLightning_Title
		{
			get { return CachedStrings[7705] ?? rdp(7705, 180597, 6); }
		}

		public static string ElementTree_Lightning_ChainLightning_Desc
		{
			get { return CachedStrings[7706] ?? rdp(7706, 180603, 6); }
		}

		public static string ElementTree_Lightning_StaticCharge
		{
			get { return CachedStrings[7707] ?? rdp(7707, 180609, 6); }
		}

		public static string ElementTree_Lightning_StaticCharge_Title
		{
			get { return CachedStrings[7708] ?? rdp(7708, 180615, 6); }
		}

		public static string ElementTree_Lightning_StaticCharge_Desc
		{
			get { return CachedStrings[7709] ?? rdp(7709, 180621, 6); }
		}

		public static string ElementTree_Lightning_ThunderStrike
		{
			get { return CachedStrings[7710] ?? rdp(7710, 180627, 6); }
		}

		public static string ElementTree_Lightning_ThunderStrike_Title
		{
			get { return CachedStrings[7711] ?? rdp(7711, 180633, 6); }
		}

		public static string ElementTree_Lightning_ThunderStrike_Desc
		{
			get { return CachedStrings[7712] ?? rdp(7712, 180639, 6); }
		}

		public static string ElementTree_Lightning_VoltaicSurge
		{
			get { return CachedStrings[7713] ?? rdp(7713, 180645, 6); }
		}

		public static string ElementTree_Lightning_VoltaicSurge_Title
		{
			get { return CachedStrings[7714] ?? rdp(7714, 180651, 6); }
		}

		public static string ElementTree_Lightning_VoltaicSurge_Desc
		{
			get { return CachedStrings[7715] ?? rdp(7715, 180657, 6); }
		}

		public static string ElementTree_Lightning_StormCaller
		{
			get { return CachedStrings[7716] ?? rdp(7716, 180663, 6); }
		}

		public static string ElementTree_Lightning_StormCaller_Title
		{
			get { return CachedStrings[7717] ?? rdp(7717, 180669, 6); }
		}

		public static string ElementTree_Lightning_StormCaller_Desc
		{
			get { return CachedStrings[7718] ?? rdp(7718, 180675, 6); }
		}

		public static string ElementTree_Tree_Radiation
		{
			get { return CachedStrings[7719] ?? rdp(7719, 180681, 6); }
		}

		public static string ElementTree_Radiation_Fallout
		{
			get { return CachedStrings[7720] ?? rdp(7720, 180687, 6); }
		}

		public static string ElementTree_Radiation_Fallout_Title
		{
			get { return CachedStrings[7721] ?? rdp(7721, 180693, 6); }
		}

		public static string ElementTree_Radiation_Fallout_Desc
		{
			get { return CachedStrings[7722] ?? rdp(7722, 180699, 6); }
		}

		public static string ElementTree_Radiation_Mutation
		{
			get { return CachedStrings[7723] ?? rdp(7723, 180705, 6); }
		}

		public static string ElementTree_Radiation_Mutation_Title
		{
			get { return CachedStrings[7724] ?? rdp(7724, 180711, 6); }
		}

		public static string ElementTree_Radiation_Mutation_Desc
		{
			get { return CachedStrings[7725] ?? rdp(7725, 180717, 6); }
		}

		public static string ElementTree_Radiation_HalfLife
		{
			get { return CachedStrings[7726] ?? rdp(7726, 180723, 6); }
		}

		public static string ElementTree_Radiation_HalfLife_Title
		{
			get { return CachedStrings[7727] ?? rdp(7727, 180729, 6); }
		}

		public static string ElementTree_Radiation_HalfLife_Desc
		{
			get { return CachedStrings[7728] ?? rdp(7728, 180735, 6); }
		}

		public static string ElementTree_Radiation_GeigerBurst
		{
			get { return CachedStrings[7729] ?? rdp(7729, 180741, 6); }
		}

		public static string ElementTree_Radiation_GeigerBurst_Title
		{
			get { return CachedStrings[7730] ?? rdp(7730, 180747, 6); }
		}

		public static string ElementTree_Radiation_GeigerBurst_Desc
		{
			get { return CachedStrings[7731] ?? rdp(7731, 180753, 6); }
		}

		public static string ElementTree_Radiation_CriticalMass
		{
			get { return CachedStrings[7732] ?? rdp(7732, 180759, 6); }
		}

		public static string ElementTree_Radiation_CriticalMass_Title
		{
			get { return CachedStrings[7733] ?? rdp(7733, 180765, 6); }
		}

		public static string ElementTree_Radiation_CriticalMass_Desc
		{
			get { return CachedStrings[7734] ?? rdp(7734, 180771, 6); }
		}

		public static string ElementTree_Tree_Energy
		{
			get { return CachedStrings[7735] ?? rdp(7735, 180777, 6); }
		}

		public static string ElementTree_Energy_PiercingBeam
		{
			get { return CachedStrings[7736] ?? rdp(7736, 180783, 6); }
		}

		public static string ElementTree_Energy_PiercingBeam_Title
		{
			get { return CachedStrings[7737] ?? rdp(7737, 180789, 6); }
		}

		public static string ElementTree_Energy_PiercingBeam_Desc
		{
			get { return CachedStrings[7738] ?? rdp(7738, 180795, 6); }
		}

		public static string ElementTree_Energy_Overcharge
		{
			get { return CachedStrings[7739] ?? rdp(7739, 180801, 6); }
		}

		public static string ElementTree_Energy_Overcharge_Title
		{
			get { return CachedStrings[7740] ?? rdp(7740, 180807, 6); }
		}

		public static string ElementTree_Energy_Overcharge_Desc
		{
			get { return CachedStrings[7741] ?? rdp(7741, 180813, 6); }
		}

		public static string ElementTree_Energy_Resonance
		{
			get { return CachedStrings[7742] ?? rdp(7742, 180819, 6); }
		}

		public static string ElementTree_Energy_Resonance_Title
		{
			get { return CachedStrings[7743] ?? rdp(7743, 180825, 6); }
		}

		public static string ElementTree_Energy_Resonance_Desc
		{
			get { return CachedStrings[7744] ?? rdp(7744, 180831, 6); }
		}

		public static string ElementTree_Energy_PhaseShift
		{
			get { return CachedStrings[7745] ?? rdp(7745, 180837, 6); }
		}

		public static string ElementTree_Energy_PhaseShift_Title
		{
			get { return CachedStrings[7746] ?? rdp(7746, 180843, 6); }
		}

		public static string ElementTree_Energy_PhaseShift_Desc
		{
			get { return CachedStrings[7747] ?? rdp(7747, 180849, 6); }
		}

		public static string ElementTree_Energy_EnergyBarrier
		{
			get { return CachedStrings[7748] ?? rdp(7748, 180855, 6); }
		}

		public static string ElementTree_Energy_EnergyBarrier_Title
		{
			get { return CachedStrings[7749] ?? rdp(7749, 180861, 6); }
		}

		public static string ElementTree_Energy_EnergyBarrier_Desc
		{
			get { return CachedStrings[7750] ?? rdp(7750, 180867, 6); }
		}

		public static string ElementTree_Tree_Ethereal
		{
			get { return CachedStrings[7751] ?? rdp(7751, 180873, 6); }
		}

		public static string ElementTree_Ethereal_PhantomShot
		{
			get { return CachedStrings[7752] ?? rdp(7752, 180879, 6); }
		}

		public static string ElementTree_Ethereal_PhantomShot_Title
		{
			get { return CachedStrings[7753] ?? rdp(7753, 180885, 6); }
		}

		public static string ElementTree_Ethereal_PhantomShot_Desc
		{
			get { return CachedStrings[7754] ?? rdp(7754, 180891, 6); }
		}

		public static string ElementTree_Ethereal_SoulDrain
		{
			get { return CachedStrings[7755] ?? rdp(7755, 180897, 6); }
		}

		public static string ElementTree_Ethereal_SoulDrain_Title
		{
			get { return CachedStrings[7756] ?? rdp(7756, 180903, 6); }
		}

		public static string ElementTree_Ethereal_SoulDrain_Desc
		{
			get { return CachedStrings[7757] ?? rdp(7757, 180909, 6); }
		}

		public static string ElementTree_Ethereal_Ghostform
		{
			get { return CachedStrings[7758] ?? rdp(7758, 180915, 6); }
		}

		public static string ElementTree_Ethereal_Ghostform_Title
		{
			get { return CachedStrings[7759] ?? rdp(7759, 180921, 6); }
		}

		public static string ElementTree_Ethereal_Ghostform_Desc
		{
			get { return CachedStrings[7760] ?? rdp(7760, 180927, 6); }
		}

		public static string ElementTree_Ethereal_SpectralEcho
		{
			get { return CachedStrings[7761] ?? rdp(7761, 180933, 6); }
		}

		public static string ElementTree_Ethereal_SpectralEcho_Title
		{
			get { return CachedStrings[7762] ?? rdp(7762, 180939, 6); }
		}

		public static string ElementTree_Ethereal_SpectralEcho_Desc
		{
			get { return CachedStrings[7763] ?? rdp(7763, 180945, 6); }
		}

		public static string ElementTree_Ethereal_WraithTouch
		{
			get { return CachedStrings[7764] ?? rdp(7764, 180951, 6); }
		}

		public static string ElementTree_Ethereal_WraithTouch_Title
		{
			get { return CachedStrings[7765] ?? rdp(7765, 180957, 6); }
		}

		public static string ElementTree_Ethereal_WraithTouch_Desc
		{
			get { return CachedStrings[7766] ?? rdp(7766, 180963, 6); }
		}

		public static string ElementTree_Tree_Spirit
		{
			get { return CachedStrings[7767] ?? rdp(7767, 180969, 6); }
		}

		public static string ElementTree_Spirit_BlessedShots
		{
			get { return CachedStrings[7768] ?? rdp(7768, 180975, 6); }
		}

		public static string ElementTree_Spirit_BlessedShots_Title
		{
			get { return CachedStrings[7769] ?? rdp(7769, 180981, 6); }
		}

		public static string ElementTree_Spirit_BlessedShots_Desc
		{
			get { return CachedStrings[7770] ?? rdp(7770, 180987, 6); }
		}

		public static string ElementTree_Spirit_SpiritLink
		{
			get { return CachedStrings[7771] ?? rdp(7771, 180993, 6); }
		}

		public static string ElementTree_Spirit_SpiritLink_Title
		{
			get { return CachedStrings[7772] ?? rdp(7772, 180999, 6); }
		}

		public static string ElementTree_Spirit_SpiritLink_Desc
		{
			get { return CachedStrings[7773] ?? rdp(7773, 181005, 6); }
		}

		public static string ElementTree_Spirit_HallowedAura
		{
			get { return CachedStrings[7774] ?? rdp(7774, 181011, 6); }
		}

		public static string ElementTree_Spirit_HallowedAura_Title
		{
			get { return CachedStrings[7775] ?? rdp(7775, 181017, 6); }
		}

		public static string ElementTree_Spirit_HallowedAura_Desc
		{
			get { return CachedStrings[7776] ?? rdp(7776, 181023, 6); }
		}

		public static string ElementTree_Spirit_SpiritBarrier
		{
			get { return CachedStrings[7777] ?? rdp(7777, 181029, 6); }
		}

		public static string ElementTree_Spirit_SpiritBarrier_Title
		{
			get { return CachedStrings[7778] ?? rdp(7778, 181035, 6); }
		}

		public static string ElementTree_Spirit_SpiritBarrier_Desc
		{
			get { return CachedStrings[7779] ?? rdp(7779, 181041, 6); }
		}

		public static string ElementTree_Spirit_GuardianSpirit
		{
			get { return CachedStrings[7780] ?? rdp(7780, 181047, 6); }
		}

		public static string ElementTree_Spirit_GuardianSpirit_Title
		{
			get { return CachedStrings[7781] ?? rdp(7781, 181053, 6); }
		}

		public static string ElementTree_Spirit_GuardianSpirit_Desc
		{
			get { return CachedStrings[7782] ?? rdp(7782, 181059, 6); }
		}

		public static string ElementTree_Tree_Earth
		{
			get { return CachedStrings[7783] ?? rdp(7783, 181065, 6); }
		}

		public static string ElementTree_Earth_BoulderToss
		{
			get { return CachedStrings[7784] ?? rdp(7784, 181071, 6); }
		}

		public static string ElementTree_Earth_BoulderToss_Title
		{
			get { return CachedStrings[7785] ?? rdp(7785, 181077, 6); }
		}

		public static string ElementTree_Earth_BoulderToss_Desc
		{
			get { return CachedStrings[7786] ?? rdp(7786, 181083, 6); }
		}

		public static string ElementTree_Earth_Tremor
		{
			get { return CachedStrings[7787] ?? rdp(7787, 181089, 6); }
		}

		public static string ElementTree_Earth_Tremor_Title
		{
			get { return CachedStrings[7788] ?? rdp(7788, 181095, 6); }
		}

		public static string ElementTree_Earth_Tremor_Desc
		{
			get { return CachedStrings[7789] ?? rdp(7789, 181101, 6); }
		}

		public static string ElementTree_Earth_SeismicRoots
		{
			get { return CachedStrings[7790] ?? rdp(7790, 181107, 6); }
		}

		public static string ElementTree_Earth_SeismicRoots_Title
		{
			get { return CachedStrings[7791] ?? rdp(7791, 181113, 6); }
		}

		public static string ElementTree_Earth_SeismicRoots_Desc
		{
			get { return CachedStrings[7792] ?? rdp(7792, 181119, 6); }
		}

		public static string ElementTree_Earth_Petrify
		{
			get { return CachedStrings[7793] ?? rdp(7793, 181125, 6); }
		}

		public static string ElementTree_Earth_Petrify_Title
		{
			get { return CachedStrings[7794] ?? rdp(7794, 181131, 6); }
		}

		public static string ElementTree_Earth_Petrify_Desc
		{
			get { return CachedStrings[7795] ?? rdp(7795, 181137, 6); }
		}

		public static string ElementTree_Earth_TectonicPlates
		{
			get { return CachedStrings[7796] ?? rdp(7796, 181143, 6); }
		}

		public static string ElementTree_Earth_TectonicPlates_Title
		{
			get { return CachedStrings[7797] ?? rdp(7797, 181149, 6); }
		}

		public static string ElementTree_Earth_TectonicPlates_Desc
		{
			get { return CachedStrings[7798] ?? rdp(7798, 181155, 6); }
		}

		public static string ElementTree_Tree_Blood
		{
			get { return CachedStrings[7799] ?? rdp(7799, 181161, 6); }
		}

		public static string ElementTree_Blood_Hemorrhage
		{
			get { return CachedStrings[7800] ?? rdp(7800, 181167, 6); }
		}

		public static string ElementTree_Blood_Hemorrhage_Title
		{
			get { return CachedStrings[7801] ?? rdp(7801, 181173, 6); }
		}

		public static string ElementTree_Blood_Hemorrhage_Desc
		{
			get { return CachedStrings[7802] ?? rdp(7802, 181179, 6); }
		}

		public static string ElementTree_Blood_VampiricStrike
		{
			get { return CachedStrings[7803] ?? rdp(7803, 181185, 6); }
		}

		public static string ElementTree_Blood_VampiricStrike_Title
		{
			get { return CachedStrings[7804] ?? rdp(7804, 181191, 6); }
		}

		public static string ElementTree_Blood_VampiricStrike_Desc
		{
			get { return CachedStrings[7805] ?? rdp(7805, 181197, 6); }
		}

		public static string ElementTree_Blood_CrimsonSacrifice
		{
			get { return CachedStrings[7806] ?? rdp(7806, 181203, 6); }
		}

		public static string ElementTree_Blood_CrimsonSacrifice_Title
		{
			get { return CachedStrings[7807] ?? rdp(7807, 181209, 6); }
		}

		public static string ElementTree_Blood_CrimsonSacrifice_Desc
		{
			get { return CachedStrings[7808] ?? rdp(7808, 181215, 6); }
		}

		public static string ElementTree_Blood_BloodPact
		{
			get { return CachedStrings[7809] ?? rdp(7809, 181221, 6); }
		}

		public static string ElementTree_Blood_BloodPact_Title
		{
			get { return CachedStrings[7810] ?? rdp(7810, 181227, 6); }
		}

		public static string ElementTree_Blood_BloodPact_Desc
		{
			get { return CachedStrings[7811] ?? rdp(7811, 181233, 6); }
		}

		public static string ElementTree_Blood_Coagulate
		{
			get { return CachedStrings[7812] ?? rdp(7812, 181239, 6); }
		}

		public static string ElementTree_Blood_Coagulate_Title
		{
			get { return CachedStrings[7813] ?? rdp(7813, 181245, 6); }
		}

		public static string ElementTree_Blood_Coagulate_Desc
		{
			get { return CachedStrings[7814] ?? rdp(7814, 181251, 6); }
		}

		public static string ElementTree_Tree_Holy
		{
			get { return CachedStrings[7815] ?? rdp(7815, 181257, 6); }
		}

		public static string ElementTree_Holy_ConsecratedBolt
		{
			get { return CachedStrings[7816] ?? rdp(7816, 181263, 6); }
		}

		public static string ElementTree_Holy_ConsecratedBolt_Title
		{
			get { return CachedStrings[7817] ?? rdp(7817, 181269, 6); }
		}

		public static string ElementTree_Holy_ConsecratedBolt_Desc
		{
			get { return CachedStrings[7818] ?? rdp(7818, 181275, 6); }
		}

		public static string ElementTree_Holy_PurifyingFlare
		{
			get { return CachedStrings[7819] ?? rdp(7819, 181281, 6); }
		}

		public static string ElementTree_Holy_PurifyingFlare_Title
		{
			get { return CachedStrings[7820] ?? rdp(7820, 181287, 6); }
		}

		public static string ElementTree_Holy_PurifyingFlare_Desc
		{
			get { return CachedStrings[7821] ?? rdp(7821, 181293, 6); }
		}

		public static string ElementTree_Holy_SanctifiedGround
		{
			get { return CachedStrings[7822] ?? rdp(7822, 181299, 6); }
		}

		public static string ElementTree_Holy_SanctifiedGround_Title
		{
			get { return CachedStrings[7823] ?? rdp(7823, 181305, 6); }
		}

		public static string ElementTree_Holy_SanctifiedGround_Desc
		{
			get { return CachedStrings[7824] ?? rdp(7824, 181311, 6); }
		}

		public static string ElementTree_Holy_AegisOfLight
		{
			get { return CachedStrings[7825] ?? rdp(7825, 181317, 6); }
		}

		public static string ElementTree_Holy_AegisOfLight_Title
		{
			get { return CachedStrings[7826] ?? rdp(7826, 181323, 6); }
		}

		public static string ElementTree_Holy_AegisOfLight_Desc
		{
			get { return CachedStrings[7827] ?? rdp(7827, 181329, 6); }
		}

		public static string ElementTree_Holy_DivineJudgment
		{
			get { return CachedStrings[7828] ?? rdp(7828, 181335, 6); }
		}

		public static string ElementTree_Holy_DivineJudgment_Title
		{
			get { return CachedStrings[7829] ?? rdp(7829, 181341, 6); }
		}

		public static string ElementTree_Holy_DivineJudgment_Desc
		{
			get { return CachedStrings[7830] ?? rdp(7830, 181347, 6); }
		}

		public static string ElementTree_Tree_Nature
		{
			get { return CachedStrings[7831] ?? rdp(7831, 181353, 6); }
		}

		public static string ElementTree_Nature_Overgrowth
		{
			get { return CachedStrings[7832] ?? rdp(7832, 181359, 6); }
		}

		public static string ElementTree_Nature_Overgrowth_Title
		{
			get { return CachedStrings[7833] ?? rdp(7833, 181365, 6); }
		}

		public static string ElementTree_Nature_Overgrowth_Desc
		{
			get { return CachedStrings[7834] ?? rdp(7834, 181371, 6); }
		}

		public static string ElementTree_Nature_Photosynthesis
		{
			get { return CachedStrings[7835] ?? rdp(7835, 181377, 6); }
		}

		public static string ElementTree_Nature_Photosynthesis_Title
		{
			get { return CachedStrings[7836] ?? rdp(7836, 181383, 6); }
		}

		public static string ElementTree_Nature_Photosynthesis_Desc
		{
			get { return CachedStrings[7837] ?? rdp(7837, 181389, 6); }
		}

		public static string ElementTree_Nature_Bloom
		{
			get { return CachedStrings[7838] ?? rdp(7838, 181395, 6); }
		}

		public static string ElementTree_Nature_Bloom_Title
		{
			get { return CachedStrings[7839] ?? rdp(7839, 181401, 6); }
		}

		public static string ElementTree_Nature_Bloom_Desc
		{
			get { return CachedStrings[7840] ?? rdp(7840, 181407, 6); }
		}

		public static string ElementTree_Nature_Symbiosis
		{
			get { return CachedStrings[7841] ?? rdp(7841, 181413, 6); }
		}

		public static string ElementTree_Nature_Symbiosis_Title
		{
			get { return CachedStrings[7842] ?? rdp(7842, 181419, 6); }
		}

		public static string ElementTree_Nature_Symbiosis_Desc
		{
			get { return CachedStrings[7843] ?? rdp(7843, 181425, 6); }
		}

		public static string ElementTree_Nature_LifeSpring
		{
			get { return CachedStrings[7844] ?? rdp(7844, 181431, 6); }
		}

		public static string ElementTree_Nature_LifeSpring_Title
		{
			get { return CachedStrings[7845] ?? rdp(7845, 181437, 6); }
		}

		public static string ElementTree_Nature_LifeSpring_Desc
		{
			get { return CachedStrings[7846] ?? rdp(7846, 181443, 6); }
		}

		public static string ElementTree_Tree_Generic
		{
			get { return CachedStrings[7847] ?? rdp(7847, 181449, 6); }
		}

		public static string aQm()
		{
			return CachedStrings[7848] ?? rdp(7848, 181455, 6);
		}

		public static string aQM()
		{
			return CachedStrings[7849] ?? rdp(7849, 181461, 6);
		}

		public static string aQN()
		{
			return CachedStrings[7850] ?? rdp(7850, 181467, 6);
		}

		public static string aQn()
		{
			return CachedStrings[7851] ?? rdp(7851, 181473, 6);
		}

		public static string aQO()
		{
			return CachedStrings[7852] ?? rdp(7852, 181479, 6);
		}

		public static string FJ()
		{
			return CachedStrings[7853] ?? rdp(7853, 181485, 6);
		}

		public static string aLX()
		{
			return CachedStrings[7854] ?? rdp(7854, 181491, 6);
		}

		public static string aLx()
		{
			return CachedStrings[7855] ?? rdp(7855, 181497, 6);
		}

		public static string aLY()
		{
			return CachedStrings[7856] ?? rdp(7856, 181503, 6);
		}

		public static string aLy()
		{
			return CachedStrings[7857] ?? rdp(7857, 181509, 6);
		}

		public static string aDx()
		{
			return CachedStrings[7858] ?? rdp(7858, 181515, 6);
		}

		public static string aLZ()
		{
			return CachedStrings[7859] ?? rdp(7859, 181521, 6);
		}

		public static string aLz()
		{
			return CachedStrings[7860] ?? rdp(7860, 181527, 6);
		}

		public static string alA()
		{
			return CachedStrings[7861] ?? rdp(7861, 181533, 6);
		}

		public static string ala()
		{
			return CachedStrings[7862] ?? rdp(7862, 181539, 6);
		}

		public static string alB()
		{
			return CachedStrings[7863] ?? rdp(7863, 181545, 6);
		}

		public static string alb()
		{
			return CachedStrings[7864] ?? rdp(7864, 181551, 6);
		}

		public static string alC()
		{
			return CachedStrings[7865] ?? rdp(7865, 181557, 6);
		}

		public static string alc()
		{
			return CachedStrings[7866] ?? rdp(7866, 181563, 6);
		}

		public static string alD()
		{
			return CachedStrings[7867] ?? rdp(7867, 181569, 6);
		}

		public static string ald()
		{
			return CachedStrings[7868] ?? rdp(7868, 181575, 6);
		}

		public static string alE()
		{
			return CachedStrings[7869] ?? rdp(7869, 181581, 6);
		}

		public static string ale()
		{
			return CachedStrings[7870] ?? rdp(7870, 181587, 6);
		}

		public static string alF()
		{
			return CachedStrings[7871] ?? rdp(7871, 181593, 6);
		}

		public static string hq()
		{
			return CachedStrings[7872] ?? rdp(7872, 181599, 6);
		}

		public static string alf()
		{
			return CachedStrings[7873] ?? rdp(7873, 181605, 6);
		}

		public static string alG()
		{
			return CachedStrings[7874] ?? rdp(7874, 181611, 6);
		}

		public static string alg()
		{
			return CachedStrings[7875] ?? rdp(7875, 181617, 6);
		}

		public static string alH()
		{
			return CachedStrings[7876] ?? rdp(7876, 181623, 6);
		}

		public static string alh()
		{
			return CachedStrings[7877] ?? rdp(7877, 181629, 6);
		}

		public static string alI()
		{
			return CachedStrings[7878] ?? rdp(7878, 181635, 6);
		}

		public static string ali()
		{
			return CachedStrings[7879] ?? rdp(7879, 181641, 6);
		}

		public static string alJ()
		{
			return CachedStrings[7880] ?? rdp(7880, 181647, 6);
		}

		public static string alj()
		{
			return CachedStrings[7881] ?? rdp(7881, 181653, 6);
		}

		public static string alK()
		{
			return CachedStrings[7882] ?? rdp(7882, 181659, 6);
		}

		public static string alk()
		{
			return CachedStrings[7883] ?? rdp(7883, 181665, 6);
		}

		public static string alL()
		{
			return CachedStrings[7884] ?? rdp(7884, 181671, 6);
		}

		public static string all()
		{
			return CachedStrings[7885] ?? rdp(7885, 181677, 6);
		}

		public static string alM()
		{
			return CachedStrings[7886] ?? rdp(7886, 181683, 6);
		}

		public static string alm()
		{
			return CachedStrings[7887] ?? rdp(7887, 181689, 6);
		}

		public static string alN()
		{
			return CachedStrings[7888] ?? rdp(7888, 181695, 6);
		}

		public static string aln()
		{
			return CachedStrings[7889] ?? rdp(7889, 181701, 6);
		}

		public static string alO()
		{
			return CachedStrings[7890] ?? rdp(7890, 181707, 6);
		}

		public static string alo()
		{
			return CachedStrings[7891] ?? rdp(7891, 181713, 6);
		}

		public static string alP()
		{
			return CachedStrings[7892] ?? rdp(7892, 181719, 6);
		}

		public static string alp()
		{
			return CachedStrings[7893] ?? rdp(7893, 181725, 6);
		}

		public static string alQ()
		{
			return CachedStrings[7894] ?? rdp(7894, 181731, 6);
		}

		public static string alq()
		{
			return CachedStrings[7895] ?? rdp(7895, 181737, 6);
		}

		public static string alR()
		{
			return CachedStrings[7896] ?? rdp(7896, 181743, 6);
		}

		public static string alr()
		{
			return CachedStrings[7897] ?? rdp(7897, 181749, 6);
		}

		public static string alS()
		{
			return CachedStrings[7898] ?? rdp(7898, 181755, 6);
		}

		public static string als()
		{
			return CachedStrings[7899] ?? rdp(7899, 181761, 6);
		}

		public static string alT()
		{
			return CachedStrings[7900] ?? rdp(7900, 181767, 6);
		}

		public static string alt()
		{
			return CachedStrings[7901] ?? rdp(7901, 181773, 6);
		}

		public static string alU()
		{
			return CachedStrings[7902] ?? rdp(7902, 181779, 6);
		}

		public static string alu()
		{
			return CachedStrings[7903] ?? rdp(7903, 181785, 6);
		}

		public static string alV()
		{
			return CachedStrings[7904] ?? rdp(7904, 181791, 6);
		}

		public static string alv()
		{
			return CachedStrings[7905] ?? rdp(7905, 181797, 6);
		}

		public static string alW()
		{
			return CachedStrings[7906] ?? rdp(7906, 181803, 6);
		}

		public static string alw()
		{
			return CachedStrings[7907] ?? rdp(7907, 181809, 6);
		}

		public static string alX()
		{
			return CachedStrings[7908] ?? rdp(7908, 181815, 6);
		}

		public static string alx()
		{
			return CachedStrings[7909] ?? rdp(7909, 181821, 6);
		}

		public static string alY()
		{
			return CachedStrings[7910] ?? rdp(7910, 181827, 6);
		}

		public static string aly()
		{
			return CachedStrings[7911] ?? rdp(7911, 181833, 6);
		}

		public static string alZ()
		{
			return CachedStrings[7912] ?? rdp(7912, 181839, 6);
		}

		public static string alz()
		{
			return CachedStrings[7913] ?? rdp(7913, 181845, 6);
		}

		public static string aMA()
		{
			return CachedStrings[7914] ?? rdp(7914, 181851, 6);
		}

		public static string aMa()
		{
			return CachedStrings[7915] ?? rdp(7915, 181857, 6);
		}

		public static string aMB()
		{
			return CachedStrings[7916] ?? rdp(7916, 181863, 6);
		}

		public static string aMb()
		{
			return CachedStrings[7917] ?? rdp(7917, 181869, 6);
		}

		public static string aMC()
		{
			return CachedStrings[7918] ?? rdp(7918, 181875, 6);
		}

		public static string aMc()
		{
			return CachedStrings[7919] ?? rdp(7919, 181881, 6);
		}

		public static string aMD()
		{
			return CachedStrings[7920] ?? rdp(7920, 181887, 6);
		}

		public static string aMd()
		{
			return CachedStrings[7921] ?? rdp(7921, 181893, 6);
		}

		public static string aME()
		{
			return CachedStrings[7922] ?? rdp(7922, 181899, 6);
		}

		public static string aMe()
		{
			return CachedStrings[7923] ?? rdp(7923, 181905, 6);
		}

		public static string aMF()
		{
			return CachedStrings[7924] ?? rdp(7924, 181911, 6);
		}

		public static string aMf()
		{
			return CachedStrings[7925] ?? rdp(7925, 181917, 6);
		}

		public static string aMG()
		{
			return CachedStrings[7926] ?? rdp(7926, 181923, 6);
		}

		public static string aMg()
		{
			return CachedStrings[7927] ?? rdp(7927, 181929, 6);
		}

		public static string aMH()
		{
			return CachedStrings[7928] ?? rdp(7928, 181935, 6);
		}

		public static string aMh()
		{
			return CachedStrings[7929] ?? rdp(7929, 181941, 6);
		}

		public static string aMI()
		{
			return CachedStrings[7930] ?? rdp(7930, 181947, 6);
		}

		public static string aMi()
		{
			return CachedStrings[7931] ?? rdp(7931, 181953, 6);
		}

		public static string aMJ()
		{
			return CachedStrings[7932] ?? rdp(7932, 181959, 6);
		}

		public static string aMj()
		{
			return CachedStrings[7933] ?? rdp(7933, 181965, 6);
		}

		public static string aMK()
		{
			return CachedStrings[7934] ?? rdp(7934, 181971, 6);
		}

		public static string aMk()
		{
			return CachedStrings[7935] ?? rdp(7935, 181977, 6);
		}

		public static string aML()
		{
			return CachedStrings[7936] ?? rdp(7936, 181983, 6);
		}

		public static string aMl()
		{
			return CachedStrings[7937] ?? rdp(7937, 181989, 6);
		}

		public static string aMM()
		{
			return CachedStrings[7938] ?? rdp(7938, 181995, 6);
		}

		public static string aMm()
		{
			return CachedStrings[7939] ?? rdp(7939, 182001, 6);
		}

		public static string aMN()
		{
			return CachedStrings[7940] ?? rdp(7940, 182007, 6);
		}

		public static string aMn()
		{
			return CachedStrings[7941] ?? rdp(7941, 182013, 6);
		}

		public static string aMO()
		{
			return CachedStrings[7942] ?? rdp(7942, 182019, 6);
		}

		public static string aMo()
		{
			return CachedStrings[7943] ?? rdp(7943, 182025, 6);
		}

		public static string aMP()
		{
			return CachedStrings[7944] ?? rdp(7944, 182031, 6);
		}

		public static string aMp()
		{
			return CachedStrings[7945] ?? rdp(7945, 182037, 6);
		}

		public static string aMQ()
		{
			return CachedStrings[7946] ?? rdp(7946, 182043, 6);
		}

		public static string aMq()
		{
			return CachedStrings[7947] ?? rdp(7947, 182049, 6);
		}

		public static string ajp()
		{
			return CachedStrings[7948] ?? rdp(7948, 182055, 6);
		}

		public static string Do()
		{
			return CachedStrings[7949] ?? rdp(7949, 182061, 6);
		}

		public static string ajQ()
		{
			return CachedStrings[7950] ?? rdp(7950, 182067, 6);
		}

		public static string ajq()
		{
			return CachedStrings[7951] ?? rdp(7951, 182073, 6);
		}

		public static string DR()
		{
			return CachedStrings[7952] ?? rdp(7952, 182079, 6);
		}

		public static string Dp()
		{
			return CachedStrings[7953] ?? rdp(7953, 182085, 6);
		}

		public static string ajR()
		{
			return CachedStrings[7954] ?? rdp(7954, 182091, 6);
		}

		public static string ajr()
		{
			return CachedStrings[7955] ?? rdp(7955, 182097, 6);
		}

		public static string ajS()
		{
			return CachedStrings[7956] ?? rdp(7956, 182103, 6);
		}

		public static string ajs()
		{
			return CachedStrings[7957] ?? rdp(7957, 182109, 6);
		}

		public static string ajT()
		{
			return CachedStrings[7958] ?? rdp(7958, 182115, 6);
		}

		public static string ajt()
		{
			return CachedStrings[7959] ?? rdp(7959, 182121, 6);
		}

		public static string ajU()
		{
			return CachedStrings[7960] ?? rdp(7960, 182127, 6);
		}

		public static string aju()
		{
			return CachedStrings[7961] ?? rdp(7961, 182133, 6);
		}

		public static string Dq()
		{
			return CachedStrings[7962] ?? rdp(7962, 182139, 6);
		}

		public static string DQ()
		{
			return CachedStrings[7963] ?? rdp(7963, 182145, 6);
		}

		public static string aHf()
		{
			return CachedStrings[7964] ?? rdp(7964, 182151, 6);
		}

		public static string et()
		{
			return CachedStrings[7965] ?? rdp(7965, 182157, 6);
		}

		public static string bg()
		{
			return CachedStrings[7966] ?? rdp(7966, 182163, 6);
		}

		public static string bf()
		{
			return CachedStrings[7967] ?? rdp(7967, 182169, 6);
		}

		public static string bI()
		{
			return CachedStrings[7968] ?? rdp(7968, 182175, 6);
		}

		public static string eU()
		{
			return CachedStrings[7969] ?? rdp(7969, 182181, 6);
		}

		public static string bQ()
		{
			return CachedStrings[7970] ?? rdp(7970, 182187, 6);
		}

		public static string eu()
		{
			return CachedStrings[7971] ?? rdp(7971, 182193, 6);
		}

		public static string eV()
		{
			return CachedStrings[7972] ?? rdp(7972, 182199, 6);
		}

		public static string ev()
		{
			return CachedStrings[7973] ?? rdp(7973, 182205, 6);
		}

		public static string eW()
		{
			return CachedStrings[7974] ?? rdp(7974, 182211, 6);
		}

		public static string ajV()
		{
			return CachedStrings[7975] ?? rdp(7975, 182217, 6);
		}

		public static string bk()
		{
			return CachedStrings[7976] ?? rdp(7976, 182223, 6);
		}

		public static string ajv()
		{
			return CachedStrings[7977] ?? rdp(7977, 182229, 6);
		}

		public static string ajW()
		{
			return CachedStrings[7978] ?? rdp(7978, 182235, 6);
		}

		public static string Sn()
		{
			return CachedStrings[7979] ?? rdp(7979, 182241, 6);
		}

		public static string ajw()
		{
			return CachedStrings[7980] ?? rdp(7980, 182247, 6);
		}

		public static string ajX()
		{
			return CachedStrings[7981] ?? rdp(7981, 182253, 6);
		}

		public static string ajx()
		{
			return CachedStrings[7982] ?? rdp(7982, 182259, 6);
		}

		public static string ajY()
		{
			return CachedStrings[7983] ?? rdp(7983, 182265, 6);
		}

		public static string ajy()
		{
			return CachedStrings[7984] ?? rdp(7984, 182271, 6);
		}

		public static string ajZ()
		{
			return CachedStrings[7985] ?? rdp(7985, 182277, 6);
		}

		public static string ajz()
		{
			return CachedStrings[7986] ?? rdp(7986, 182283, 6);
		}

		public static string aKA()
		{
			return CachedStrings[7987] ?? rdp(7987, 182289, 6);
		}

		public static string Bv()
		{
			return CachedStrings[7988] ?? rdp(7988, 182295, 6);
		}

		public static string aKB()
		{
			return CachedStrings[7989] ?? rdp(7989, 182301, 6);
		}

		public static string aKa()
		{
			return CachedStrings[7990] ?? rdp(7990, 182307, 6);
		}

		public static string aKC()
		{
			return CachedStrings[7991] ?? rdp(7991, 182313, 6);
		}

		public static string aKb()
		{
			return CachedStrings[7992] ?? rdp(7992, 182319, 6);
		}

		public static string aKc()
		{
			return CachedStrings[7993] ?? rdp(7993, 182325, 6);
		}

		public static string aKD()
		{
			return CachedStrings[7994] ?? rdp(7994, 182331, 6);
		}

		public static string aKd()
		{
			return CachedStrings[7995] ?? rdp(7995, 182337, 6);
		}

		public static string aKE()
		{
			return CachedStrings[7996] ?? rdp(7996, 182343, 6);
		}

		public static string aKe()
		{
			return CachedStrings[7997] ?? rdp(7997, 182349, 6);
		}

		public static string Get_Unknown()
		{
			return CachedStrings[7998] ?? rdp(7998, 182355, 6);
		}

		public static string lt()
		{
			return CachedStrings[7999] ?? rdp(7999, 182361, 6);
		}

		public static string IQ()
		{
			return CachedStrings[8000] ?? rdp(8000, 182367, 6);
		}

		public static string aPC()
		{
			return CachedStrings[8001] ?? rdp(8001, 182373, 6);
		}

		public static string lu()
		{
			return CachedStrings[8002] ?? rdp(8002, 182379, 6);
		}

		public static string lV()
		{
			return CachedStrings[8003] ?? rdp(8003, 182385, 6);
		}

		public static string Ip()
		{
			return CachedStrings[8004] ?? rdp(8004, 182391, 6);
		}

		public static string lv()
		{
			return CachedStrings[8005] ?? rdp(8005, 182397, 6);
		}

		public static string lW()
		{
			return CachedStrings[8006] ?? rdp(8006, 182403, 6);
		}

		public static string lw()
		{
			return CachedStrings[8007] ?? rdp(8007, 182409, 6);
		}

		public static string lX()
		{
			return CachedStrings[8008] ?? rdp(8008, 182415, 6);
		}

		public static string aoz()
		{
			return CachedStrings[8009] ?? rdp(8009, 182421, 6);
		}

		public static string aPA()
		{
			return CachedStrings[8010] ?? rdp(8010, 182427, 6);
		}

		public static string aPa()
		{
			return CachedStrings[8011] ?? rdp(8011, 182433, 6);
		}

		public static string aPB()
		{
			return CachedStrings[8012] ?? rdp(8012, 182439, 6);
		}

		public static string aPb()
		{
			return CachedStrings[8013] ?? rdp(8013, 182445, 6);
		}

		public static string aPc()
		{
			return CachedStrings[8014] ?? rdp(8014, 182451, 6);
		}

		public static string kb()
		{
			return CachedStrings[8015] ?? rdp(8015, 182457, 6);
		}

		public static string kC()
		{
			return CachedStrings[8016] ?? rdp(8016, 182463, 6);
		}

		public static string kc()
		{
			return CachedStrings[8017] ?? rdp(8017, 182469, 6);
		}

		public static string kD()
		{
			return CachedStrings[8018] ?? rdp(8018, 182475, 6);
		}

		public static string kd()
		{
			return CachedStrings[8019] ?? rdp(8019, 182481, 6);
		}

		public static string kE()
		{
			return CachedStrings[8020] ?? rdp(8020, 182487, 6);
		}

		public static string ke()
		{
			return CachedStrings[8021] ?? rdp(8021, 182493, 6);
		}

		public static string kF()
		{
			return CachedStrings[8022] ?? rdp(8022, 182499, 6);
		}

		public static string kf()
		{
			return CachedStrings[8023] ?? rdp(8023, 182505, 6);
		}

		public static string kG()
		{
			return CachedStrings[8024] ?? rdp(8024, 182511, 6);
		}

		public static string kg()
		{
			return CachedStrings[8025] ?? rdp(8025, 182517, 6);
		}

		public static string kH()
		{
			return CachedStrings[8026] ?? rdp(8026, 182523, 6);
		}

		public static string kh()
		{
			return CachedStrings[8027] ?? rdp(8027, 182529, 6);
		}

		public static string kI()
		{
			return CachedStrings[8028] ?? rdp(8028, 182535, 6);
		}

		public static string nL()
		{
			return CachedStrings[8029] ?? rdp(8029, 182541, 6);
		}

		public static string nl()
		{
			return CachedStrings[8030] ?? rdp(8030, 182547, 6);
		}

		public static string nM()
		{
			return CachedStrings[8031] ?? rdp(8031, 182553, 6);
		}

		public static string nm()
		{
			return CachedStrings[8032] ?? rdp(8032, 182559, 6);
		}

		public static string nN()
		{
			return CachedStrings[8033] ?? rdp(8033, 182565, 6);
		}

		public static string nn()
		{
			return CachedStrings[8034] ?? rdp(8034, 182571, 6);
		}

		public static string nO()
		{
			return CachedStrings[8035] ?? rdp(8035, 182577, 6);
		}

		public static string no()
		{
			return CachedStrings[8036] ?? rdp(8036, 182583, 6);
		}

		public static string nP()
		{
			return CachedStrings[8037] ?? rdp(8037, 182589, 6);
		}

		public static string np()
		{
			return CachedStrings[8038] ?? rdp(8038, 182595, 6);
		}

		public static string nQ()
		{
			return CachedStrings[8039] ?? rdp(8039, 182601, 6);
		}

		public static string nq()
		{
			return CachedStrings[8040] ?? rdp(8040, 182607, 6);
		}

		public static string nR()
		{
			return CachedStrings[8041] ?? rdp(8041, 182613, 6);
		}

		public static string nr()
		{
			return CachedStrings[8042] ?? rdp(8042, 182619, 6);
		}

		public static string nS()
		{
			return CachedStrings[8043] ?? rdp(8043, 182625, 6);
		}

		public static string ns()
		{
			return CachedStrings[8044] ?? rdp(8044, 182631, 6);
		}

		public static string nT()
		{
			return CachedStrings[8045] ?? rdp(8045, 182637, 6);
		}

		public static string nt()
		{
			return CachedStrings[8046] ?? rdp(8046, 182643, 6);
		}

		public static string nU()
		{
			return CachedStrings[8047] ?? rdp(8047, 182649, 6);
		}

		public static string nu()
		{
			return CachedStrings[8048] ?? rdp(8048, 182655, 6);
		}

		public static string nV()
		{
			return CachedStrings[8049] ?? rdp(8049, 182661, 6);
		}

		public static string nv()
		{
			return CachedStrings[8050] ?? rdp(8050, 182667, 6);
		}

		public static string nW()
		{
			return CachedStrings[8051] ?? rdp(8051, 182673, 6);
		}

		public static string nw()
		{
			return CachedStrings[8052] ?? rdp(8052, 182679, 6);
		}

		public static string nX()
		{
			return CachedStrings[8053] ?? rdp(8053, 182685, 6);
		}

		public static string nx()
		{
			return CachedStrings[8054] ?? rdp(8054, 182691, 6);
		}

		public static string nY()
		{
			return CachedStrings[8055] ?? rdp(8055, 182697, 6);
		}

		public static string ny()
		{
			return CachedStrings[8056] ?? rdp(8056, 182703, 6);
		}

		public static string nZ()
		{
			return CachedStrings[8057] ?? rdp(8057, 182709, 6);
		}

		public static string nz()
		{
			return CachedStrings[8058] ?? rdp(8058, 182715, 6);
		}

		public static string OA()
		{
			return CachedStrings[8059] ?? rdp(8059, 182721, 6);
		}

		public static string Cf()
		{
			return CachedStrings[8060] ?? rdp(8060, 182727, 6);
		}

		public static string Oa()
		{
			return CachedStrings[8061] ?? rdp(8061, 182733, 6);
		}

		public static string OB()
		{
			return CachedStrings[8062] ?? rdp(8062, 182739, 6);
		}

		public static string Ob()
		{
			return CachedStrings[8063] ?? rdp(8063, 182745, 6);
		}

		public static string OC()
		{
			return CachedStrings[8064] ?? rdp(8064, 182751, 6);
		}

		public static string Oc()
		{
			return CachedStrings[8065] ?? rdp(8065, 182757, 6);
		}

		public static string OD()
		{
			return CachedStrings[8066] ?? rdp(8066, 182763, 6);
		}

		public static string Od()
		{
			return CachedStrings[8067] ?? rdp(8067, 182769, 6);
		}

		public static string OE()
		{
			return CachedStrings[8068] ?? rdp(8068, 182775, 6);
		}

		public static string Oe()
		{
			return CachedStrings[8069] ?? rdp(8069, 182781, 6);
		}

		public static string OF()
		{
			return CachedStrings[8070] ?? rdp(8070, 182787, 6);
		}

		public static string Of()
		{
			return CachedStrings[8071] ?? rdp(8071, 182793, 6);
		}

		public static string OG()
		{
			return CachedStrings[8072] ?? rdp(8072, 182799, 6);
		}

		public static string Og()
		{
			return CachedStrings[8073] ?? rdp(8073, 182805, 6);
		}

		public static string OH()
		{
			return CachedStrings[8074] ?? rdp(8074, 182811, 6);
		}

		public static string Oh()
		{
			return CachedStrings[8075] ?? rdp(8075, 182817, 6);
		}

		public static string OI()
		{
			return CachedStrings[8076] ?? rdp(8076, 182823, 6);
		}

		public static string Oi()
		{
			return CachedStrings[8077] ?? rdp(8077, 182829, 6);
		}

		public static string OJ()
		{
			return CachedStrings[8078] ?? rdp(8078, 182835, 6);
		}

		public static string Oj()
		{
			return CachedStrings[8079] ?? rdp(8079, 182841, 6);
		}

		public static string OK()
		{
			return CachedStrings[8080] ?? rdp(8080, 182847, 6);
		}

		public static string Ok()
		{
			return CachedStrings[8081] ?? rdp(8081, 182853, 6);
		}

		public static string OL()
		{
			return CachedStrings[8082] ?? rdp(8082, 182859, 6);
		}

		public static string Ol()
		{
			return CachedStrings[8083] ?? rdp(8083, 182865, 6);
		}

		public static string OM()
		{
			return CachedStrings[8084] ?? rdp(8084, 182871, 6);
		}

		public static string Om()
		{
			return CachedStrings[8085] ?? rdp(8085, 182877, 6);
		}

		public static string ON()
		{
			return CachedStrings[8086] ?? rdp(8086, 182883, 6);
		}

		public static string On()
		{
			return CachedStrings[8087] ?? rdp(8087, 182889, 6);
		}

		public static string OO()
		{
			return CachedStrings[8088] ?? rdp(8088, 182895, 6);
		}

		public static string Oo()
		{
			return CachedStrings[8089] ?? rdp(8089, 182901, 6);
		}

		public static string OP()
		{
			return CachedStrings[8090] ?? rdp(8090, 182907, 6);
		}

		public static string Op()
		{
			return CachedStrings[8091] ?? rdp(8091, 182913, 6);
		}

		public static string OQ()
		{
			return CachedStrings[8092] ?? rdp(8092, 182919, 6);
		}

		public static string Oq()
		{
			return CachedStrings[8093] ?? rdp(8093, 182925, 6);
		}

		public static string OR()
		{
			return CachedStrings[8094] ?? rdp(8094, 182931, 6);
		}

		public static string Or()
		{
			return CachedStrings[8095] ?? rdp(8095, 182937, 6);
		}

		public static string OS()
		{
			return CachedStrings[8096] ?? rdp(8096, 182943, 6);
		}

		public static string Os()
		{
			return CachedStrings[8097] ?? rdp(8097, 182949, 6);
		}

		public static string OT()
		{
			return CachedStrings[8098] ?? rdp(8098, 182955, 6);
		}

		public static string Ot()
		{
			return CachedStrings[8099] ?? rdp(8099, 182961, 6);
		}

		public static string OU()
		{
			return CachedStrings[8100] ?? rdp(8100, 182967, 6);
		}

		public static string Ou()
		{
			return CachedStrings[8101] ?? rdp(8101, 182973, 6);
		}

		public static string OV()
		{
			return CachedStrings[8102] ?? rdp(8102, 182979, 6);
		}

		public static string Ov()
		{
			return CachedStrings[8103] ?? rdp(8103, 182985, 6);
		}

		public static string OW()
		{
			return CachedStrings[8104] ?? rdp(8104, 182991, 6);
		}

		public static string Ow()
		{
			return CachedStrings[8105] ?? rdp(8105, 182997, 6);
		}

		public static string OX()
		{
			return CachedStrings[8106] ?? rdp(8106, 183003, 6);
		}

		public static string Ox()
		{
			return CachedStrings[8107] ?? rdp(8107, 183009, 6);
		}

		public static string OY()
		{
			return CachedStrings[8108] ?? rdp(8108, 183015, 6);
		}

		public static string Oy()
		{
			return CachedStrings[8109] ?? rdp(8109, 183021, 6);
		}

		public static string OZ()
		{
			return CachedStrings[8110] ?? rdp(8110, 183027, 6);
		}

		public static string Oz()
		{
			return CachedStrings[8111] ?? rdp(8111, 183033, 6);
		}

		public static string oA()
		{
			return CachedStrings[8112] ?? rdp(8112, 183039, 6);
		}

		public static string oa()
		{
			return CachedStrings[8113] ?? rdp(8113, 183045, 6);
		}

		public static string oB()
		{
			return CachedStrings[8114] ?? rdp(8114, 183051, 6);
		}

		public static string ob()
		{
			return CachedStrings[8115] ?? rdp(8115, 183057, 6);
		}

		public static string oC()
		{
			return CachedStrings[8116] ?? rdp(8116, 183063, 6);
		}

		public static string oc()
		{
			return CachedStrings[8117] ?? rdp(8117, 183069, 6);
		}

		public static string oD()
		{
			return CachedStrings[8118] ?? rdp(8118, 183075, 6);
		}

		public static string od()
		{
			return CachedStrings[8119] ?? rdp(8119, 183081, 6);
		}

		public static string oE()
		{
			return CachedStrings[8120] ?? rdp(8120, 183087, 6);
		}

		public static string oe()
		{
			return CachedStrings[8121] ?? rdp(8121, 183093, 6);
		}

		public static string oF()
		{
			return CachedStrings[8122] ?? rdp(8122, 183099, 6);
		}

		public static string of()
		{
			return CachedStrings[8123] ?? rdp(8123, 183105, 6);
		}

		public static string oG()
		{
			return CachedStrings[8124] ?? rdp(8124, 183111, 6);
		}

		public static string og()
		{
			return CachedStrings[8125] ?? rdp(8125, 183117, 6);
		}

		public static string oH()
		{
			return CachedStrings[8126] ?? rdp(8126, 183123, 6);
		}

		public static string oh()
		{
			return CachedStrings[8127] ?? rdp(8127, 183129, 6);
		}

		public static string oI()
		{
			return CachedStrings[8128] ?? rdp(8128, 183135, 6);
		}

		public static string oi()
		{
			return CachedStrings[8129] ?? rdp(8129, 183141, 6);
		}

		public static string oJ()
		{
			return CachedStrings[8130] ?? rdp(8130, 183147, 6);
		}

		public static string oj()
		{
			return CachedStrings[8131] ?? rdp(8131, 183153, 6);
		}

		public static string oK()
		{
			return CachedStrings[8132] ?? rdp(8132, 183159, 6);
		}

		public static string ok()
		{
			return CachedStrings[8133] ?? rdp(8133, 183165, 6);
		}

		public static string oL()
		{
			return CachedStrings[8134] ?? rdp(8134, 183171, 6);
		}

		public static string ol()
		{
			return CachedStrings[8135] ?? rdp(8135, 183177, 6);
		}

		public static string oM()
		{
			return CachedStrings[8136] ?? rdp(8136, 183183, 6);
		}

		public static string om()
		{
			return CachedStrings[8137] ?? rdp(8137, 183189, 6);
		}

		public static string oN()
		{
			return CachedStrings[8138] ?? rdp(8138, 183195, 6);
		}

		public static string on()
		{
			return CachedStrings[8139] ?? rdp(8139, 183201, 6);
		}

		public static string oO()
		{
			return CachedStrings[8140] ?? rdp(8140, 183207, 6);
		}

		public static string oo()
		{
			return CachedStrings[8141] ?? rdp(8141, 183213, 6);
		}

		public static string oP()
		{
			return CachedStrings[8142] ?? rdp(8142, 183219, 6);
		}

		public static string op()
		{
			return CachedStrings[8143] ?? rdp(8143, 183225, 6);
		}

		public static string oQ()
		{
			return CachedStrings[8144] ?? rdp(8144, 183231, 6);
		}

		public static string oq()
		{
			return CachedStrings[8145] ?? rdp(8145, 183237, 6);
		}

		public static string oR()
		{
			return CachedStrings[8146] ?? rdp(8146, 183243, 6);
		}

		public static string @or()
		{
			return CachedStrings[8147] ?? rdp(8147, 183249, 6);
		}

		public static string oS()
		{
			return CachedStrings[8148] ?? rdp(8148, 183255, 6);
		}

		public static string os()
		{
			return CachedStrings[8149] ?? rdp(8149, 183261, 6);
		}

		public static string oT()
		{
			return CachedStrings[8150] ?? rdp(8150, 183267, 6);
		}

		public static string ot()
		{
			return CachedStrings[8151] ?? rdp(8151, 183273, 6);
		}

		public static string oU()
		{
			return CachedStrings[8152] ?? rdp(8152, 183279, 6);
		}

		public static string ou()
		{
			return CachedStrings[8153] ?? rdp(8153, 183285, 6);
		}

		public static string oV()
		{
			return CachedStrings[8154] ?? rdp(8154, 183291, 6);
		}

		public static string ov()
		{
			return CachedStrings[8155] ?? rdp(8155, 183297, 6);
		}

		public static string oW()
		{
			return CachedStrings[8156] ?? rdp(8156, 183303, 6);
		}

		public static string ow()
		{
			return CachedStrings[8157] ?? rdp(8157, 183309, 6);
		}

		public static string oX()
		{
			return CachedStrings[8158] ?? rdp(8158, 183315, 6);
		}

		public static string ox()
		{
			return CachedStrings[8159] ?? rdp(8159, 183321, 6);
		}

		public static string oY()
		{
			return CachedStrings[8160] ?? rdp(8160, 183327, 6);
		}

		public static string oy()
		{
			return CachedStrings[8161] ?? rdp(8161, 183333, 6);
		}

		public static string oZ()
		{
			return CachedStrings[8162] ?? rdp(8162, 183339, 6);
		}

		public static string oz()
		{
			return CachedStrings[8163] ?? rdp(8163, 183345, 6);
		}

		public static string PA()
		{
			return CachedStrings[8164] ?? rdp(8164, 183351, 6);
		}

		public static string Pa()
		{
			return CachedStrings[8165] ?? rdp(8165, 183357, 6);
		}

		public static string PB()
		{
			return CachedStrings[8166] ?? rdp(8166, 183363, 6);
		}

		public static string Pb()
		{
			return CachedStrings[8167] ?? rdp(8167, 183369, 6);
		}

		public static string PC()
		{
			return CachedStrings[8168] ?? rdp(8168, 183375, 6);
		}

		public static string Pc()
		{
			return CachedStrings[8169] ?? rdp(8169, 183381, 6);
		}

		public static string PD()
		{
			return CachedStrings[8170] ?? rdp(8170, 183387, 6);
		}

		public static string Pd()
		{
			return CachedStrings[8171] ?? rdp(8171, 183393, 6);
		}

		public static string PE()
		{
			return CachedStrings[8172] ?? rdp(8172, 183399, 6);
		}

		public static string Pe()
		{
			return CachedStrings[8173] ?? rdp(8173, 183405, 6);
		}

		public static string PF()
		{
			return CachedStrings[8174] ?? rdp(8174, 183411, 6);
		}

		public static string Pf()
		{
			return CachedStrings[8175] ?? rdp(8175, 183417, 6);
		}

		public static string PG()
		{
			return CachedStrings[8176] ?? rdp(8176, 183423, 6);
		}

		public static string Pg()
		{
			return CachedStrings[8177] ?? rdp(8177, 183429, 6);
		}

		public static string PH()
		{
			return CachedStrings[8178] ?? rdp(8178, 183435, 6);
		}

		public static string Ph()
		{
			return CachedStrings[8179] ?? rdp(8179, 183441, 6);
		}

		public static string PI()
		{
			return CachedStrings[8180] ?? rdp(8180, 183447, 6);
		}

		public static string Pi()
		{
			return CachedStrings[8181] ?? rdp(8181, 183453, 6);
		}

		public static string PJ()
		{
			return CachedStrings[8182] ?? rdp(8182, 183459, 6);
		}

		public static string Pj()
		{
			return CachedStrings[8183] ?? rdp(8183, 183465, 6);
		}

		public static string PK()
		{
			return CachedStrings[8184] ?? rdp(8184, 183471, 6);
		}

		public static string Pk()
		{
			return CachedStrings[8185] ?? rdp(8185, 183477, 6);
		}

		public static string PL()
		{
			return CachedStrings[8186] ?? rdp(8186, 183483, 6);
		}

		public static string Pl()
		{
			return CachedStrings[8187] ?? rdp(8187, 183489, 6);
		}

		public static string PM()
		{
			return CachedStrings[8188] ?? rdp(8188, 183495, 6);
		}

		public static string Pm()
		{
			return CachedStrings[8189] ?? rdp(8189, 183501, 6);
		}

		public static string PN()
		{
			return CachedStrings[8190] ?? rdp(8190, 183507, 6);
		}

		public static string Pn()
		{
			return CachedStrings[8191] ?? rdp(8191, 183513, 6);
		}

		public static string PO()
		{
			return CachedStrings[8192] ?? rdp(8192, 183519, 6);
		}

		public static string Po()
		{
			return CachedStrings[8193] ?? rdp(8193, 183525, 6);
		}

		public static string PP()
		{
			return CachedStrings[8194] ?? rdp(8194, 183531, 6);
		}

		public static string Pp()
		{
			return CachedStrings[8195] ?? rdp(8195, 183537, 6);
		}

		public static string PQ()
		{
			return CachedStrings[8196] ?? rdp(8196, 183543, 6);
		}

		public static string Pq()
		{
			return CachedStrings[8197] ?? rdp(8197, 183549, 6);
		}

		public static string PR()
		{
			return CachedStrings[8198] ?? rdp(8198, 183555, 6);
		}

		public static string Pr()
		{
			return CachedStrings[8199] ?? rdp(8199, 183561, 6);
		}

		public static string PS()
		{
			return CachedStrings[8200] ?? rdp(8200, 183567, 6);
		}

		public static string Ps()
		{
			return CachedStrings[8201] ?? rdp(8201, 183573, 6);
		}

		public static string PT()
		{
			return CachedStrings[8202] ?? rdp(8202, 183579, 6);
		}

		public static string Pt()
		{
			return CachedStrings[8203] ?? rdp(8203, 183585, 6);
		}

		public static string PU()
		{
			return CachedStrings[8204] ?? rdp(8204, 183591, 6);
		}

		public static string Pu()
		{
			return CachedStrings[8205] ?? rdp(8205, 183597, 6);
		}

		public static string PV()
		{
			return CachedStrings[8206] ?? rdp(8206, 183603, 6);
		}

		public static string Pv()
		{
			return CachedStrings[8207] ?? rdp(8207, 183609, 6);
		}

		public static string PW()
		{
			return CachedStrings[8208] ?? rdp(8208, 183615, 6);
		}

		public static string Pw()
		{
			return CachedStrings[8209] ?? rdp(8209, 183621, 6);
		}

		public static string PX()
		{
			return CachedStrings[8210] ?? rdp(8210, 183627, 6);
		}

		public static string Px()
		{
			return CachedStrings[8211] ?? rdp(8211, 183633, 6);
		}

		public static string PY()
		{
			return CachedStrings[8212] ?? rdp(8212, 183639, 6);
		}

		public static string Py()
		{
			return CachedStrings[8213] ?? rdp(8213, 183645, 6);
		}

		public static string PZ()
		{
			return CachedStrings[8214] ?? rdp(8214, 183651, 6);
		}

		public static string Pz()
		{
			return CachedStrings[8215] ?? rdp(8215, 183657, 6);
		}

		public static string pA()
		{
			return CachedStrings[8216] ?? rdp(8216, 183663, 6);
		}

		public static string pa()
		{
			return CachedStrings[8217] ?? rdp(8217, 183669, 6);
		}

		public static string pB()
		{
			return CachedStrings[8218] ?? rdp(8218, 183675, 6);
		}

		public static string pb()
		{
			return CachedStrings[8219] ?? rdp(8219, 183681, 6);
		}

		public static string pC()
		{
			return CachedStrings[8220] ?? rdp(8220, 183687, 6);
		}

		public static string pc()
		{
			return CachedStrings[8221] ?? rdp(8221, 183693, 6);
		}

		public static string pD()
		{
			return CachedStrings[8222] ?? rdp(8222, 183699, 6);
		}

		public static string pd()
		{
			return CachedStrings[8223] ?? rdp(8223, 183705, 6);
		}

		public static string pE()
		{
			return CachedStrings[8224] ?? rdp(8224, 183711, 6);
		}

		public static string pe()
		{
			return CachedStrings[8225] ?? rdp(8225, 183717, 6);
		}

		public static string pF()
		{
			return CachedStrings[8226] ?? rdp(8226, 183723, 6);
		}

		public static string pf()
		{
			return CachedStrings[8227] ?? rdp(8227, 183729, 6);
		}

		public static string pG()
		{
			return CachedStrings[8228] ?? rdp(8228, 183735, 6);
		}

		public static string pg()
		{
			return CachedStrings[8229] ?? rdp(8229, 183741, 6);
		}

		public static string pH()
		{
			return CachedStrings[8230] ?? rdp(8230, 183747, 6);
		}

		public static string ph()
		{
			return CachedStrings[8231] ?? rdp(8231, 183753, 6);
		}

		public static string pI()
		{
			return CachedStrings[8232] ?? rdp(8232, 183759, 6);
		}

		public static string pi()
		{
			return CachedStrings[8233] ?? rdp(8233, 183765, 6);
		}

		public static string pJ()
		{
			return CachedStrings[8234] ?? rdp(8234, 183771, 6);
		}

		public static string pj()
		{
			return CachedStrings[8235] ?? rdp(8235, 183777, 6);
		}

		public static string pK()
		{
			return CachedStrings[8236] ?? rdp(8236, 183783, 6);
		}

		public static string pk()
		{
			return CachedStrings[8237] ?? rdp(8237, 183789, 6);
		}

		public static string pL()
		{
			return CachedStrings[8238] ?? rdp(8238, 183795, 6);
		}

		public static string pl()
		{
			return CachedStrings[8239] ?? rdp(8239, 183801, 6);
		}

		public static string pM()
		{
			return CachedStrings[8240] ?? rdp(8240, 183807, 6);
		}

		public static string pm()
		{
			return CachedStrings[8241] ?? rdp(8241, 183813, 6);
		}

		public static string pN()
		{
			return CachedStrings[8242] ?? rdp(8242, 183819, 6);
		}

		public static string pn()
		{
			return CachedStrings[8243] ?? rdp(8243, 183825, 6);
		}

		public static string pO()
		{
			return CachedStrings[8244] ?? rdp(8244, 183831, 6);
		}

		public static string po()
		{
			return CachedStrings[8245] ?? rdp(8245, 183837, 6);
		}

		public static string pP()
		{
			return CachedStrings[8246] ?? rdp(8246, 183843, 6);
		}

		public static string pp()
		{
			return CachedStrings[8247] ?? rdp(8247, 183849, 6);
		}

		public static string pQ()
		{
			return CachedStrings[8248] ?? rdp(8248, 183855, 6);
		}

		public static string pq()
		{
			return CachedStrings[8249] ?? rdp(8249, 183861, 6);
		}

		public static string pR()
		{
			return CachedStrings[8250] ?? rdp(8250, 183867, 6);
		}

		public static string pr()
		{
			return CachedStrings[8251] ?? rdp(8251, 183873, 6);
		}

		public static string pS()
		{
			return CachedStrings[8252] ?? rdp(8252, 183879, 6);
		}

		public static string ps()
		{
			return CachedStrings[8253] ?? rdp(8253, 183885, 6);
		}

		public static string pT()
		{
			return CachedStrings[8254] ?? rdp(8254, 183891, 6);
		}

		public static string pt()
		{
			return CachedStrings[8255] ?? rdp(8255, 183897, 6);
		}

		public static string pU()
		{
			return CachedStrings[8256] ?? rdp(8256, 183903, 6);
		}

		public static string pu()
		{
			return CachedStrings[8257] ?? rdp(8257, 183909, 6);
		}

		public static string pV()
		{
			return CachedStrings[8258] ?? rdp(8258, 183915, 6);
		}

		public static string pv()
		{
			return CachedStrings[8259] ?? rdp(8259, 183921, 6);
		}

		public static string pW()
		{
			return CachedStrings[8260] ?? rdp(8260, 183927, 6);
		}

		public static string pw()
		{
			return CachedStrings[8261] ?? rdp(8261, 183933, 6);
		}

		public static string pX()
		{
			return CachedStrings[8262] ?? rdp(8262, 183939, 6);
		}

		public static string px()
		{
			return CachedStrings[8263] ?? rdp(8263, 183945, 6);
		}

		public static string pY()
		{
			return CachedStrings[8264] ?? rdp(8264, 183951, 6);
		}

		public static string py()
		{
			return CachedStrings[8265] ?? rdp(8265, 183957, 6);
		}

		public static string pZ()
		{
			return CachedStrings[8266] ?? rdp(8266, 183963, 6);
		}

		public static string pz()
		{
			return CachedStrings[8267] ?? rdp(8267, 183969, 6);
		}

		public static string QA()
		{
			return CachedStrings[8268] ?? rdp(8268, 183975, 6);
		}

		public static string Qa()
		{
			return CachedStrings[8269] ?? rdp(8269, 183981, 6);
		}

		public static string QB()
		{
			return CachedStrings[8270] ?? rdp(8270, 183987, 6);
		}

		public static string Qb()
		{
			return CachedStrings[8271] ?? rdp(8271, 183993, 6);
		}

		public static string QC()
		{
			return CachedStrings[8272] ?? rdp(8272, 183999, 6);
		}

		public static string Qc()
		{
			return CachedStrings[8273] ?? rdp(8273, 184005, 6);
		}

		public static string Qd()
		{
			return CachedStrings[8274] ?? rdp(8274, 184011, 6);
		}

		public static string QE()
		{
			return CachedStrings[8275] ?? rdp(8275, 184017, 6);
		}

		public static string Qe()
		{
			return CachedStrings[8276] ?? rdp(8276, 184023, 6);
		}

		public static string QF()
		{
			return CachedStrings[8277] ?? rdp(8277, 184029, 6);
		}

		public static string Qf()
		{
			return CachedStrings[8278] ?? rdp(8278, 184035, 6);
		}

		public static string QG()
		{
			return CachedStrings[8279] ?? rdp(8279, 184041, 6);
		}

		public static string Qg()
		{
			return CachedStrings[8280] ?? rdp(8280, 184047, 6);
		}

		public static string QH()
		{
			return CachedStrings[8281] ?? rdp(8281, 184053, 6);
		}

		public static string QI()
		{
			return CachedStrings[8282] ?? rdp(8282, 184059, 6);
		}

		public static string Qi()
		{
			return CachedStrings[8283] ?? rdp(8283, 184065, 6);
		}

		public static string QJ()
		{
			return CachedStrings[8284] ?? rdp(8284, 184071, 6);
		}

		public static string QK()
		{
			return CachedStrings[8285] ?? rdp(8285, 184077, 6);
		}

		public static string ki()
		{
			return CachedStrings[8286] ?? rdp(8286, 184083, 6);
		}

		public static string kJ()
		{
			return CachedStrings[8287] ?? rdp(8287, 184089, 6);
		}

		public static string kj()
		{
			return CachedStrings[8288] ?? rdp(8288, 184095, 6);
		}

		public static string kK()
		{
			return CachedStrings[8289] ?? rdp(8289, 184101, 6);
		}

		public static string kk()
		{
			return CachedStrings[8290] ?? rdp(8290, 184107, 6);
		}

		public static string Ex()
		{
			return CachedStrings[8291] ?? rdp(8291, 184113, 6);
		}

		public static string kL()
		{
			return CachedStrings[8292] ?? rdp(8292, 184119, 6);
		}

		public static string kl()
		{
			return CachedStrings[8293] ?? rdp(8293, 184125, 6);
		}

		public static string kM()
		{
			return CachedStrings[8294] ?? rdp(8294, 184131, 6);
		}

		public static string km()
		{
			return CachedStrings[8295] ?? rdp(8295, 184137, 6);
		}

		public static string kN()
		{
			return CachedStrings[8296] ?? rdp(8296, 184143, 6);
		}

		public static string kn()
		{
			return CachedStrings[8297] ?? rdp(8297, 184149, 6);
		}

		public static string kO()
		{
			return CachedStrings[8298] ?? rdp(8298, 184155, 6);
		}

		public static string ko()
		{
			return CachedStrings[8299] ?? rdp(8299, 184161, 6);
		}

		public static string kP()
		{
			return CachedStrings[8300] ?? rdp(8300, 184167, 6);
		}

		public static string kp()
		{
			return CachedStrings[8301] ?? rdp(8301, 184173, 6);
		}

		public static string kQ()
		{
			return CachedStrings[8302] ?? rdp(8302, 184179, 6);
		}

		public static string kq()
		{
			return CachedStrings[8303] ?? rdp(8303, 184185, 6);
		}

		public static string kR()
		{
			return CachedStrings[8304] ?? rdp(8304, 184191, 6);
		}

		public static string kr()
		{
			return CachedStrings[8305] ?? rdp(8305, 184197, 6);
		}

		public static string kS()
		{
			return CachedStrings[8306] ?? rdp(8306, 184203, 6);
		}

		public static string ks()
		{
			return CachedStrings[8307] ?? rdp(8307, 184209, 6);
		}

		public static string kT()
		{
			return CachedStrings[8308] ?? rdp(8308, 184215, 6);
		}

		public static string kt()
		{
			return CachedStrings[8309] ?? rdp(8309, 184221, 6);
		}

		public static string kU()
		{
			return CachedStrings[8310] ?? rdp(8310, 184227, 6);
		}

		public static string ku()
		{
			return CachedStrings[8311] ?? rdp(8311, 184233, 6);
		}

		public static string kV()
		{
			return CachedStrings[8312] ?? rdp(8312, 184239, 6);
		}

		public static string kv()
		{
			return CachedStrings[8313] ?? rdp(8313, 184245, 6);
		}

		public static string kW()
		{
			return CachedStrings[8314] ?? rdp(8314, 184251, 6);
		}

		public static string kw()
		{
			return CachedStrings[8315] ?? rdp(8315, 184257, 6);
		}

		public static string kX()
		{
			return CachedStrings[8316] ?? rdp(8316, 184263, 6);
		}

		public static string kx()
		{
			return CachedStrings[8317] ?? rdp(8317, 184269, 6);
		}

		public static string kY()
		{
			return CachedStrings[8318] ?? rdp(8318, 184275, 6);
		}

		public static string ky()
		{
			return CachedStrings[8319] ?? rdp(8319, 184281, 6);
		}

		public static string kZ()
		{
			return CachedStrings[8320] ?? rdp(8320, 184287, 6);
		}

		public static string kz()
		{
			return CachedStrings[8321] ?? rdp(8321, 184293, 6);
		}

		public static string LA()
		{
			return CachedStrings[8322] ?? rdp(8322, 184299, 6);
		}

		public static string La()
		{
			return CachedStrings[8323] ?? rdp(8323, 184305, 6);
		}

		public static string LB()
		{
			return CachedStrings[8324] ?? rdp(8324, 184311, 6);
		}

		public static string Lb()
		{
			return CachedStrings[8325] ?? rdp(8325, 184317, 6);
		}

		public static string LC()
		{
			return CachedStrings[8326] ?? rdp(8326, 184323, 6);
		}

		public static string Lc()
		{
			return CachedStrings[8327] ?? rdp(8327, 184329, 6);
		}

		public static string LD()
		{
			return CachedStrings[8328] ?? rdp(8328, 184335, 6);
		}

		public static string Ld()
		{
			return CachedStrings[8329] ?? rdp(8329, 184341, 6);
		}

		public static string LE()
		{
			return CachedStrings[8330] ?? rdp(8330, 184347, 6);
		}

		public static string Le()
		{
			return CachedStrings[8331] ?? rdp(8331, 184353, 6);
		}

		public static string LF()
		{
			return CachedStrings[8332] ?? rdp(8332, 184359, 6);
		}

		public static string Lf()
		{
			return CachedStrings[8333] ?? rdp(8333, 184365, 6);
		}

		public static string LG()
		{
			return CachedStrings[8334] ?? rdp(8334, 184371, 6);
		}

		public static string Lg()
		{
			return CachedStrings[8335] ?? rdp(8335, 184377, 6);
		}

		public static string LH()
		{
			return CachedStrings[8336] ?? rdp(8336, 184383, 6);
		}

		public static string Lh()
		{
			return CachedStrings[8337] ?? rdp(8337, 184389, 6);
		}

		public static string LI()
		{
			return CachedStrings[8338] ?? rdp(8338, 184395, 6);
		}

		public static string Li()
		{
			return CachedStrings[8339] ?? rdp(8339, 184401, 6);
		}

		public static string LJ()
		{
			return CachedStrings[8340] ?? rdp(8340, 184407, 6);
		}

		public static string Lj()
		{
			return CachedStrings[8341] ?? rdp(8341, 184413, 6);
		}

		public static string LK()
		{
			return CachedStrings[8342] ?? rdp(8342, 184419, 6);
		}

		public static string Lk()
		{
			return CachedStrings[8343] ?? rdp(8343, 184425, 6);
		}

		public static string LL()
		{
			return CachedStrings[8344] ?? rdp(8344, 184431, 6);
		}

		public static string Ll()
		{
			return CachedStrings[8345] ?? rdp(8345, 184437, 6);
		}

		public static string LM()
		{
			return CachedStrings[8346] ?? rdp(8346, 184443, 6);
		}

		public static string Lm()
		{
			return CachedStrings[8347] ?? rdp(8347, 184449, 6);
		}

		public static string LN()
		{
			return CachedStrings[8348] ?? rdp(8348, 184455, 6);
		}

		public static string Ln()
		{
			return CachedStrings[8349] ?? rdp(8349, 184461, 6);
		}

		public static string LO()
		{
			return CachedStrings[8350] ?? rdp(8350, 184467, 6);
		}

		public static string Lo()
		{
			return CachedStrings[8351] ?? rdp(8351, 184473, 6);
		}

		public static string LP()
		{
			return CachedStrings[8352] ?? rdp(8352, 184479, 6);
		}

		public static string Lp()
		{
			return CachedStrings[8353] ?? rdp(8353, 184485, 6);
		}

		public static string LQ()
		{
			return CachedStrings[8354] ?? rdp(8354, 184491, 6);
		}

		public static string Lq()
		{
			return CachedStrings[8355] ?? rdp(8355, 184497, 6);
		}

		public static string LR()
		{
			return CachedStrings[8356] ?? rdp(8356, 184503, 6);
		}

		public static string Lr()
		{
			return CachedStrings[8357] ?? rdp(8357, 184509, 6);
		}

		public static string LS()
		{
			return CachedStrings[8358] ?? rdp(8358, 184515, 6);
		}

		public static string Ls()
		{
			return CachedStrings[8359] ?? rdp(8359, 184521, 6);
		}

		public static string LT()
		{
			return CachedStrings[8360] ?? rdp(8360, 184527, 6);
		}

		public static string Lt()
		{
			return CachedStrings[8361] ?? rdp(8361, 184533, 6);
		}

		public static string LU()
		{
			return CachedStrings[8362] ?? rdp(8362, 184539, 6);
		}

		public static string Lu()
		{
			return CachedStrings[8363] ?? rdp(8363, 184545, 6);
		}

		public static string LV()
		{
			return CachedStrings[8364] ?? rdp(8364, 184551, 6);
		}

		public static string Lv()
		{
			return CachedStrings[8365] ?? rdp(8365, 184557, 6);
		}

		public static string LW()
		{
			return CachedStrings[8366] ?? rdp(8366, 184563, 6);
		}

		public static string Lw()
		{
			return CachedStrings[8367] ?? rdp(8367, 184569, 6);
		}

		public static string LX()
		{
			return CachedStrings[8368] ?? rdp(8368, 184575, 6);
		}

		public static string Lx()
		{
			return CachedStrings[8369] ?? rdp(8369, 184581, 6);
		}

		public static string LY()
		{
			return CachedStrings[8370] ?? rdp(8370, 184587, 6);
		}

		public static string Ly()
		{
			return CachedStrings[8371] ?? rdp(8371, 184593, 6);
		}

		public static string LZ()
		{
			return CachedStrings[8372] ?? rdp(8372, 184599, 6);
		}

		public static string Lz()
		{
			return CachedStrings[8373] ?? rdp(8373, 184605, 6);
		}

		public static string lA()
		{
			return CachedStrings[8374] ?? rdp(8374, 184611, 6);
		}

		public static string la()
		{
			return CachedStrings[8375] ?? rdp(8375, 184617, 6);
		}

		public static string lB()
		{
			return CachedStrings[8376] ?? rdp(8376, 184623, 6);
		}

		public static string lb()
		{
			return CachedStrings[8377] ?? rdp(8377, 184629, 6);
		}

		public static string lC()
		{
			return CachedStrings[8378] ?? rdp(8378, 184635, 6);
		}

		public static string lc()
		{
			return CachedStrings[8379] ?? rdp(8379, 184641, 6);
		}

		public static string lD()
		{
			return CachedStrings[8380] ?? rdp(8380, 184647, 6);
		}

		public static string ld()
		{
			return CachedStrings[8381] ?? rdp(8381, 184653, 6);
		}

		public static string lE()
		{
			return CachedStrings[8382] ?? rdp(8382, 184659, 6);
		}

		public static string le()
		{
			return CachedStrings[8383] ?? rdp(8383, 184665, 6);
		}

		public static string lF()
		{
			return CachedStrings[8384] ?? rdp(8384, 184671, 6);
		}

		public static string lf()
		{
			return CachedStrings[8385] ?? rdp(8385, 184677, 6);
		}

		public static string lG()
		{
			return CachedStrings[8386] ?? rdp(8386, 184683, 6);
		}

		public static string lg()
		{
			return CachedStrings[8387] ?? rdp(8387, 184689, 6);
		}

		public static string lH()
		{
			return CachedStrings[8388] ?? rdp(8388, 184695, 6);
		}

		public static string lh()
		{
			return CachedStrings[8389] ?? rdp(8389, 184701, 6);
		}

		public static string lI()
		{
			return CachedStrings[8390] ?? rdp(8390, 184707, 6);
		}

		public static string li()
		{
			return CachedStrings[8391] ?? rdp(8391, 184713, 6);
		}

		public static string lJ()
		{
			return CachedStrings[8392] ?? rdp(8392, 184719, 6);
		}

		public static string lj()
		{
			return CachedStrings[8393] ?? rdp(8393, 184725, 6);
		}

		public static string lK()
		{
			return CachedStrings[8394] ?? rdp(8394, 184731, 6);
		}

		public static string lk()
		{
			return CachedStrings[8395] ?? rdp(8395, 184737, 6);
		}

		public static string lL()
		{
			return CachedStrings[8396] ?? rdp(8396, 184743, 6);
		}

		public static string ll()
		{
			return CachedStrings[8397] ?? rdp(8397, 184749, 6);
		}

		public static string lM()
		{
			return CachedStrings[8398] ?? rdp(8398, 184755, 6);
		}

		public static string lm()
		{
			return CachedStrings[8399] ?? rdp(8399, 184761, 6);
		}

		public static string lN()
		{
			return CachedStrings[8400] ?? rdp(8400, 184767, 6);
		}

		public static string ln()
		{
			return CachedStrings[8401] ?? rdp(8401, 184773, 6);
		}

		public static string lO()
		{
			return CachedStrings[8402] ?? rdp(8402, 184779, 6);
		}

		public static string lo()
		{
			return CachedStrings[8403] ?? rdp(8403, 184785, 6);
		}

		public static string lP()
		{
			return CachedStrings[8404] ?? rdp(8404, 184791, 6);
		}

		public static string lp()
		{
			return CachedStrings[8405] ?? rdp(8405, 184797, 6);
		}

		public static string lQ()
		{
			return CachedStrings[8406] ?? rdp(8406, 184803, 6);
		}

		public static string lq()
		{
			return CachedStrings[8407] ?? rdp(8407, 184809, 6);
		}

		public static string lR()
		{
			return CachedStrings[8408] ?? rdp(8408, 184815, 6);
		}

		public static string lr()
		{
			return CachedStrings[8409] ?? rdp(8409, 184821, 6);
		}

		public static string lS()
		{
			return CachedStrings[8410] ?? rdp(8410, 184827, 6);
		}

		public static string ls()
		{
			return CachedStrings[8411] ?? rdp(8411, 184833, 6);
		}

		public static string lT()
		{
			return CachedStrings[8412] ?? rdp(8412, 184839, 6);
		}

		public static string lU()
		{
			return CachedStrings[8413] ?? rdp(8413, 184845, 6);
		}

		public static string lY()
		{
			return CachedStrings[8414] ?? rdp(8414, 184851, 6);
		}

		public static string lx()
		{
			return CachedStrings[8415] ?? rdp(8415, 184857, 6);
		}

		public static string ly()
		{
			return CachedStrings[8416] ?? rdp(8416, 184863, 6);
		}

		public static string lZ()
		{
			return CachedStrings[8417] ?? rdp(8417, 184869, 6);
		}

		public static string lz()
		{
			return CachedStrings[8418] ?? rdp(8418, 184875, 6);
		}

		public static string MA()
		{
			return CachedStrings[8419] ?? rdp(8419, 184881, 6);
		}

		public static string Ma()
		{
			return CachedStrings[8420] ?? rdp(8420, 184887, 6);
		}

		public static string MB()
		{
			return CachedStrings[8421] ?? rdp(8421, 184893, 6);
		}

		public static string Mb()
		{
			return CachedStrings[8422] ?? rdp(8422, 184899, 6);
		}

		public static string MC()
		{
			return CachedStrings[8423] ?? rdp(8423, 184905, 6);
		}

		public static string Mc()
		{
			return CachedStrings[8424] ?? rdp(8424, 184911, 6);
		}

		public static string MD()
		{
			return CachedStrings[8425] ?? rdp(8425, 184917, 6);
		}

		public static string Md()
		{
			return CachedStrings[8426] ?? rdp(8426, 184923, 6);
		}

		public static string ME()
		{
			return CachedStrings[8427] ?? rdp(8427, 184929, 6);
		}

		public static string Me()
		{
			return CachedStrings[8428] ?? rdp(8428, 184935, 6);
		}

		public static string MF()
		{
			return CachedStrings[8429] ?? rdp(8429, 184941, 6);
		}

		public static string Mf()
		{
			return CachedStrings[8430] ?? rdp(8430, 184947, 6);
		}

		public static string MG()
		{
			return CachedStrings[8431] ?? rdp(8431, 184953, 6);
		}

		public static string Mg()
		{
			return CachedStrings[8432] ?? rdp(8432, 184959, 6);
		}

		public static string MH()
		{
			return CachedStrings[8433] ?? rdp(8433, 184965, 6);
		}

		public static string Mh()
		{
			return CachedStrings[8434] ?? rdp(8434, 184971, 6);
		}

		public static string MI()
		{
			return CachedStrings[8435] ?? rdp(8435, 184977, 6);
		}

		public static string Mi()
		{
			return CachedStrings[8436] ?? rdp(8436, 184983, 6);
		}

		public static string MJ()
		{
			return CachedStrings[8437] ?? rdp(8437, 184989, 6);
		}

		public static string Mj()
		{
			return CachedStrings[8438] ?? rdp(8438, 184995, 6);
		}

		public static string MK()
		{
			return CachedStrings[8439] ?? rdp(8439, 185001, 6);
		}

		public static string Mk()
		{
			return CachedStrings[8440] ?? rdp(8440, 185007, 6);
		}

		public static string ML()
		{
			return CachedStrings[8441] ?? rdp(8441, 185013, 6);
		}

		public static string Ml()
		{
			return CachedStrings[8442] ?? rdp(8442, 185019, 6);
		}

		public static string MM()
		{
			return CachedStrings[8443] ?? rdp(8443, 185025, 6);
		}

		public static string Mm()
		{
			return CachedStrings[8444] ?? rdp(8444, 185031, 6);
		}

		public static string MN()
		{
			return CachedStrings[8445] ?? rdp(8445, 185037, 6);
		}

		public static string Mn()
		{
			return CachedStrings[8446] ?? rdp(8446, 185043, 6);
		}

		public static string MO()
		{
			return CachedStrings[8447] ?? rdp(8447, 185049, 6);
		}

		public static string Mo()
		{
			return CachedStrings[8448] ?? rdp(8448, 185055, 6);
		}

		public static string MP()
		{
			return CachedStrings[8449] ?? rdp(8449, 185061, 6);
		}

		public static string Mp()
		{
			return CachedStrings[8450] ?? rdp(8450, 185067, 6);
		}

		public static string MQ()
		{
			return CachedStrings[8451] ?? rdp(8451, 185073, 6);
		}

		public static string Mq()
		{
			return CachedStrings[8452] ?? rdp(8452, 185079, 6);
		}

		public static string MR()
		{
			return CachedStrings[8453] ?? rdp(8453, 185085, 6);
		}

		public static string Mr()
		{
			return CachedStrings[8454] ?? rdp(8454, 185091, 6);
		}

		public static string MS()
		{
			return CachedStrings[8455] ?? rdp(8455, 185097, 6);
		}

		public static string Ms()
		{
			return CachedStrings[8456] ?? rdp(8456, 185103, 6);
		}

		public static string MT()
		{
			return CachedStrings[8457] ?? rdp(8457, 185109, 6);
		}

		public static string Mt()
		{
			return CachedStrings[8458] ?? rdp(8458, 185115, 6);
		}

		public static string MU()
		{
			return CachedStrings[8459] ?? rdp(8459, 185121, 6);
		}

		public static string Mu()
		{
			return CachedStrings[8460] ?? rdp(8460, 185127, 6);
		}

		public static string Mv()
		{
			return CachedStrings[8461] ?? rdp(8461, 185133, 6);
		}

		public static string MW()
		{
			return CachedStrings[8462] ?? rdp(8462, 185139, 6);
		}

		public static string Mw()
		{
			return CachedStrings[8463] ?? rdp(8463, 185145, 6);
		}

		public static string MX()
		{
			return CachedStrings[8464] ?? rdp(8464, 185151, 6);
		}

		public static string Mx()
		{
			return CachedStrings[8465] ?? rdp(8465, 185157, 6);
		}

		public static string MY()
		{
			return CachedStrings[8466] ?? rdp(8466, 185163, 6);
		}

		public static string My()
		{
			return CachedStrings[8467] ?? rdp(8467, 185169, 6);
		}

		public static string Mz()
		{
			return CachedStrings[8468] ?? rdp(8468, 185175, 6);
		}

		public static string mA()
		{
			return CachedStrings[8469] ?? rdp(8469, 185181, 6);
		}

		public static string ma()
		{
			return CachedStrings[8470] ?? rdp(8470, 185187, 6);
		}

		public static string mb()
		{
			return CachedStrings[8471] ?? rdp(8471, 185193, 6);
		}

		public static string mC()
		{
			return CachedStrings[8472] ?? rdp(8472, 185199, 6);
		}

		public static string mc()
		{
			return CachedStrings[8473] ?? rdp(8473, 185205, 6);
		}

		public static string mD()
		{
			return CachedStrings[8474] ?? rdp(8474, 185211, 6);
		}

		public static string md()
		{
			return CachedStrings[8475] ?? rdp(8475, 185217, 6);
		}

		public static string mE()
		{
			return CachedStrings[8476] ?? rdp(8476, 185223, 6);
		}

		public static string me()
		{
			return CachedStrings[8477] ?? rdp(8477, 185229, 6);
		}

		public static string mF()
		{
			return CachedStrings[8478] ?? rdp(8478, 185235, 6);
		}

		public static string mf()
		{
			return CachedStrings[8479] ?? rdp(8479, 185241, 6);
		}

		public static string mG()
		{
			return CachedStrings[8480] ?? rdp(8480, 185247, 6);
		}

		public static string mg()
		{
			return CachedStrings[8481] ?? rdp(8481, 185253, 6);
		}

		public static string dM()
		{
			return CachedStrings[8482] ?? rdp(8482, 185259, 6);
		}

		public static string mh()
		{
			return CachedStrings[8483] ?? rdp(8483, 185265, 6);
		}

		public static string mI()
		{
			return CachedStrings[8484] ?? rdp(8484, 185271, 6);
		}

		public static string mi()
		{
			return CachedStrings[8485] ?? rdp(8485, 185277, 6);
		}

		public static string mJ()
		{
			return CachedStrings[8486] ?? rdp(8486, 185283, 6);
		}

		public static string mj()
		{
			return CachedStrings[8487] ?? rdp(8487, 185289, 6);
		}

		public static string mK()
		{
			return CachedStrings[8488] ?? rdp(8488, 185295, 6);
		}

		public static string mk()
		{
			return CachedStrings[8489] ?? rdp(8489, 185301, 6);
		}

		public static string mL()
		{
			return CachedStrings[8490] ?? rdp(8490, 185307, 6);
		}

		public static string ml()
		{
			return CachedStrings[8491] ?? rdp(8491, 185313, 6);
		}

		public static string mM()
		{
			return CachedStrings[8492] ?? rdp(8492, 185319, 6);
		}

		public static string mm()
		{
			return CachedStrings[8493] ?? rdp(8493, 185325, 6);
		}

		public static string mN()
		{
			return CachedStrings[8494] ?? rdp(8494, 185331, 6);
		}

		public static string mn()
		{
			return CachedStrings[8495] ?? rdp(8495, 185337, 6);
		}

		public static string mO()
		{
			return CachedStrings[8496] ?? rdp(8496, 185343, 6);
		}

		public static string mo()
		{
			return CachedStrings[8497] ?? rdp(8497, 185349, 6);
		}

		public static string mP()
		{
			return CachedStrings[8498] ?? rdp(8498, 185355, 6);
		}

		public static string mp()
		{
			return CachedStrings[8499] ?? rdp(8499, 185361, 6);
		}

		public static string mQ()
		{
			return CachedStrings[8500] ?? rdp(8500, 185367, 6);
		}

		public static string mq()
		{
			return CachedStrings[8501] ?? rdp(8501, 185373, 6);
		}

		public static string mR()
		{
			return CachedStrings[8502] ?? rdp(8502, 185379, 6);
		}

		public static string mr()
		{
			return CachedStrings[8503] ?? rdp(8503, 185385, 6);
		}

		public static string mS()
		{
			return CachedStrings[8504] ?? rdp(8504, 185391, 6);
		}

		public static string ms()
		{
			return CachedStrings[8505] ?? rdp(8505, 185397, 6);
		}

		public static string mT()
		{
			return CachedStrings[8506] ?? rdp(8506, 185403, 6);
		}

		public static string mt()
		{
			return CachedStrings[8507] ?? rdp(8507, 185409, 6);
		}

		public static string mU()
		{
			return CachedStrings[8508] ?? rdp(8508, 185415, 6);
		}

		public static string mu()
		{
			return CachedStrings[8509] ?? rdp(8509, 185421, 6);
		}

		public static string mV()
		{
			return CachedStrings[8510] ?? rdp(8510, 185427, 6);
		}

		public static string mv()
		{
			return CachedStrings[8511] ?? rdp(8511, 185433, 6);
		}

		public static string mW()
		{
			return CachedStrings[8512] ?? rdp(8512, 185439, 6);
		}

		public static string mw()
		{
			return CachedStrings[8513] ?? rdp(8513, 185445, 6);
		}

		public static string mX()
		{
			return CachedStrings[8514] ?? rdp(8514, 185451, 6);
		}

		public static string mx()
		{
			return CachedStrings[8515] ?? rdp(8515, 185457, 6);
		}

		public static string mY()
		{
			return CachedStrings[8516] ?? rdp(8516, 185463, 6);
		}

		public static string my()
		{
			return CachedStrings[8517] ?? rdp(8517, 185469, 6);
		}

		public static string mZ()
		{
			return CachedStrings[8518] ?? rdp(8518, 185475, 6);
		}

		public static string mz()
		{
			return CachedStrings[8519] ?? rdp(8519, 185481, 6);
		}

		public static string NA()
		{
			return CachedStrings[8520] ?? rdp(8520, 185487, 6);
		}

		public static string Na()
		{
			return CachedStrings[8521] ?? rdp(8521, 185493, 6);
		}

		public static string NB()
		{
			return CachedStrings[8522] ?? rdp(8522, 185499, 6);
		}

		public static string Nb()
		{
			return CachedStrings[8523] ?? rdp(8523, 185505, 6);
		}

		public static string NC()
		{
			return CachedStrings[8524] ?? rdp(8524, 185511, 6);
		}

		public static string Nc()
		{
			return CachedStrings[8525] ?? rdp(8525, 185517, 6);
		}

		public static string ND()
		{
			return CachedStrings[8526] ?? rdp(8526, 185523, 6);
		}

		public static string Nd()
		{
			return CachedStrings[8527] ?? rdp(8527, 185529, 6);
		}

		public static string NE()
		{
			return CachedStrings[8528] ?? rdp(8528, 185535, 6);
		}

		public static string Ne()
		{
			return CachedStrings[8529] ?? rdp(8529, 185541, 6);
		}

		public static string NF()
		{
			return CachedStrings[8530] ?? rdp(8530, 185547, 6);
		}

		public static string Nf()
		{
			return CachedStrings[8531] ?? rdp(8531, 185553, 6);
		}

		public static string NG()
		{
			return CachedStrings[8532] ?? rdp(8532, 185559, 6);
		}

		public static string Ng()
		{
			return CachedStrings[8533] ?? rdp(8533, 185565, 6);
		}

		public static string NH()
		{
			return CachedStrings[8534] ?? rdp(8534, 185571, 6);
		}

		public static string Nh()
		{
			return CachedStrings[8535] ?? rdp(8535, 185577, 6);
		}

		public static string NI()
		{
			return CachedStrings[8536] ?? rdp(8536, 185583, 6);
		}

		public static string Ni()
		{
			return CachedStrings[8537] ?? rdp(8537, 185589, 6);
		}

		public static string NJ()
		{
			return CachedStrings[8538] ?? rdp(8538, 185595, 6);
		}

		public static string Nj()
		{
			return CachedStrings[8539] ?? rdp(8539, 185601, 6);
		}

		public static string NK()
		{
			return CachedStrings[8540] ?? rdp(8540, 185607, 6);
		}

		public static string Nk()
		{
			return CachedStrings[8541] ?? rdp(8541, 185613, 6);
		}

		public static string NL()
		{
			return CachedStrings[8542] ?? rdp(8542, 185619, 6);
		}

		public static string Nl()
		{
			return CachedStrings[8543] ?? rdp(8543, 185625, 6);
		}

		public static string NM()
		{
			return CachedStrings[8544] ?? rdp(8544, 185631, 6);
		}

		public static string Nm()
		{
			return CachedStrings[8545] ?? rdp(8545, 185637, 6);
		}

		public static string NN()
		{
			return CachedStrings[8546] ?? rdp(8546, 185643, 6);
		}

		public static string Nn()
		{
			return CachedStrings[8547] ?? rdp(8547, 185649, 6);
		}

		public static string NO()
		{
			return CachedStrings[8548] ?? rdp(8548, 185655, 6);
		}

		public static string No()
		{
			return CachedStrings[8549] ?? rdp(8549, 185661, 6);
		}

		public static string NP()
		{
			return CachedStrings[8550] ?? rdp(8550, 185667, 6);
		}

		public static string Np()
		{
			return CachedStrings[8551] ?? rdp(8551, 185673, 6);
		}

		public static string NQ()
		{
			return CachedStrings[8552] ?? rdp(8552, 185679, 6);
		}

		public static string Nq()
		{
			return CachedStrings[8553] ?? rdp(8553, 185685, 6);
		}

		public static string NR()
		{
			return CachedStrings[8554] ?? rdp(8554, 185691, 6);
		}

		public static string Nr()
		{
			return CachedStrings[8555] ?? rdp(8555, 185697, 6);
		}

		public static string NS()
		{
			return CachedStrings[8556] ?? rdp(8556, 185703, 6);
		}

		public static string Ns()
		{
			return CachedStrings[8557] ?? rdp(8557, 185709, 6);
		}

		public static string NT()
		{
			return CachedStrings[8558] ?? rdp(8558, 185715, 6);
		}

		public static string Nt()
		{
			return CachedStrings[8559] ?? rdp(8559, 185721, 6);
		}

		public static string NU()
		{
			return CachedStrings[8560] ?? rdp(8560, 185727, 6);
		}

		public static string Nu()
		{
			return CachedStrings[8561] ?? rdp(8561, 185733, 6);
		}

		public static string NV()
		{
			return CachedStrings[8562] ?? rdp(8562, 185739, 6);
		}

		public static string Nv()
		{
			return CachedStrings[8563] ?? rdp(8563, 185745, 6);
		}

		public static string NW()
		{
			return CachedStrings[8564] ?? rdp(8564, 185751, 6);
		}

		public static string Nw()
		{
			return CachedStrings[8565] ?? rdp(8565, 185757, 6);
		}

		public static string NX()
		{
			return CachedStrings[8566] ?? rdp(8566, 185763, 6);
		}

		public static string Nx()
		{
			return CachedStrings[8567] ?? rdp(8567, 185769, 6);
		}

		public static string NY()
		{
			return CachedStrings[8568] ?? rdp(8568, 185775, 6);
		}

		public static string Ny()
		{
			return CachedStrings[8569] ?? rdp(8569, 185781, 6);
		}

		public static string NZ()
		{
			return CachedStrings[8570] ?? rdp(8570, 185787, 6);
		}

		public static string Nz()
		{
			return CachedStrings[8571] ?? rdp(8571, 185793, 6);
		}

		public static string nA()
		{
			return CachedStrings[8572] ?? rdp(8572, 185799, 6);
		}

		public static string na()
		{
			return CachedStrings[8573] ?? rdp(8573, 185805, 6);
		}

		public static string nB()
		{
			return CachedStrings[8574] ?? rdp(8574, 185811, 6);
		}

		public static string nb()
		{
			return CachedStrings[8575] ?? rdp(8575, 185817, 6);
		}

		public static string nC()
		{
			return CachedStrings[8576] ?? rdp(8576, 185823, 6);
		}

		public static string nc()
		{
			return CachedStrings[8577] ?? rdp(8577, 185829, 6);
		}

		public static string nD()
		{
			return CachedStrings[8578] ?? rdp(8578, 185835, 6);
		}

		public static string nd()
		{
			return CachedStrings[8579] ?? rdp(8579, 185841, 6);
		}

		public static string nE()
		{
			return CachedStrings[8580] ?? rdp(8580, 185847, 6);
		}

		public static string nF()
		{
			return CachedStrings[8581] ?? rdp(8581, 185853, 6);
		}

		public static string nf()
		{
			return CachedStrings[8582] ?? rdp(8582, 185859, 6);
		}

		public static string nG()
		{
			return CachedStrings[8583] ?? rdp(8583, 185865, 6);
		}

		public static string ng()
		{
			return CachedStrings[8584] ?? rdp(8584, 185871, 6);
		}

		public static string nH()
		{
			return CachedStrings[8585] ?? rdp(8585, 185877, 6);
		}

		public static string nh()
		{
			return CachedStrings[8586] ?? rdp(8586, 185883, 6);
		}

		public static string nI()
		{
			return CachedStrings[8587] ?? rdp(8587, 185889, 6);
		}

		public static string ni()
		{
			return CachedStrings[8588] ?? rdp(8588, 185895, 6);
		}

		public static string nJ()
		{
			return CachedStrings[8589] ?? rdp(8589, 185901, 6);
		}

		public static string nj()
		{
			return CachedStrings[8590] ?? rdp(8590, 185907, 6);
		}

		public static string nK()
		{
			return CachedStrings[8591] ?? rdp(8591, 185913, 6);
		}

		public static string q()
		{
			return CachedStrings[8592] ?? rdp(8592, 185919, 6);
		}

		public static string nk()
		{
			return CachedStrings[8593] ?? rdp(8593, 185925, 6);
		}

		public static string yN()
		{
			return CachedStrings[8594] ?? rdp(8594, 185931, 6);
		}

		public static string Tz()
		{
			return CachedStrings[8595] ?? rdp(8595, 185937, 6);
		}

		public static string vx()
		{
			return CachedStrings[8596] ?? rdp(8596, 185943, 6);
		}

		public static string Vt()
		{
			return CachedStrings[8597] ?? rdp(8597, 185949, 6);
		}

		public static string vY()
		{
			return CachedStrings[8598] ?? rdp(8598, 185955, 6);
		}

		public static string vy()
		{
			return CachedStrings[8599] ?? rdp(8599, 185961, 6);
		}

		public static string vZ()
		{
			return CachedStrings[8600] ?? rdp(8600, 185967, 6);
		}

		public static string bY()
		{
			return CachedStrings[8601] ?? rdp(8601, 185973, 6);
		}

		public static string vi()
		{
			return CachedStrings[8602] ?? rdp(8602, 185979, 6);
		}

		public static string vz()
		{
			return CachedStrings[8603] ?? rdp(8603, 185985, 6);
		}

		public static string WA()
		{
			return CachedStrings[8604] ?? rdp(8604, 185991, 6);
		}

		public static string Wa()
		{
			return CachedStrings[8605] ?? rdp(8605, 185997, 6);
		}

		public static string WB()
		{
			return CachedStrings[8606] ?? rdp(8606, 186003, 6);
		}

		public static string Wb()
		{
			return CachedStrings[8607] ?? rdp(8607, 186009, 6);
		}

		public static string WC()
		{
			return CachedStrings[8608] ?? rdp(8608, 186015, 6);
		}

		public static string Wc()
		{
			return CachedStrings[8609] ?? rdp(8609, 186021, 6);
		}

		public static string WD()
		{
			return CachedStrings[8610] ?? rdp(8610, 186027, 6);
		}

		public static string VG()
		{
			return CachedStrings[8611] ?? rdp(8611, 186033, 6);
		}

		public static string Wd()
		{
			return CachedStrings[8612] ?? rdp(8612, 186039, 6);
		}

		public static string WE()
		{
			return CachedStrings[8613] ?? rdp(8613, 186045, 6);
		}

		public static string We()
		{
			return CachedStrings[8614] ?? rdp(8614, 186051, 6);
		}

		public static string WF()
		{
			return CachedStrings[8615] ?? rdp(8615, 186057, 6);
		}

		public static string Wf()
		{
			return CachedStrings[8616] ?? rdp(8616, 186063, 6);
		}

		public static string WG()
		{
			return CachedStrings[8617] ?? rdp(8617, 186069, 6);
		}

		public static string Wg()
		{
			return CachedStrings[8618] ?? rdp(8618, 186075, 6);
		}

		public static string WH()
		{
			return CachedStrings[8619] ?? rdp(8619, 186081, 6);
		}

		public static string Wh()
		{
			return CachedStrings[8620] ?? rdp(8620, 186087, 6);
		}

		public static string e()
		{
			return CachedStrings[8621] ?? rdp(8621, 186093, 6);
		}

		public static string F()
		{
			return CachedStrings[8622] ?? rdp(8622, 186099, 6);
		}

		public static string f()
		{
			return CachedStrings[8623] ?? rdp(8623, 186105, 6);
		}

		public static string Wx()
		{
			return CachedStrings[8624] ?? rdp(8624, 186111, 6);
		}

		public static string WY()
		{
			return CachedStrings[8625] ?? rdp(8625, 186117, 6);
		}

		public static string Wy()
		{
			return CachedStrings[8626] ?? rdp(8626, 186123, 6);
		}

		public static string G()
		{
			return CachedStrings[8627] ?? rdp(8627, 186129, 6);
		}

		public static string WZ()
		{
			return CachedStrings[8628] ?? rdp(8628, 186135, 6);
		}

		public static string g()
		{
			return CachedStrings[8629] ?? rdp(8629, 186141, 6);
		}

		public static string h()
		{
			return CachedStrings[8630] ?? rdp(8630, 186147, 6);
		}

		public static string I()
		{
			return CachedStrings[8631] ?? rdp(8631, 186153, 6);
		}

		public static string i()
		{
			return CachedStrings[8632] ?? rdp(8632, 186159, 6);
		}

		public static string Wi()
		{
			return CachedStrings[8633] ?? rdp(8633, 186165, 6);
		}

		public static string Wz()
		{
			return CachedStrings[8634] ?? rdp(8634, 186171, 6);
		}

		public static string wA()
		{
			return CachedStrings[8635] ?? rdp(8635, 186177, 6);
		}

		public static string WO()
		{
			return CachedStrings[8636] ?? rdp(8636, 186183, 6);
		}

		public static string wa()
		{
			return CachedStrings[8637] ?? rdp(8637, 186189, 6);
		}

		public static string wB()
		{
			return CachedStrings[8638] ?? rdp(8638, 186195, 6);
		}

		public static string WL()
		{
			return CachedStrings[8639] ?? rdp(8639, 186201, 6);
		}

		public static string wb()
		{
			return CachedStrings[8640] ?? rdp(8640, 186207, 6);
		}

		public static string wC()
		{
			return CachedStrings[8641] ?? rdp(8641, 186213, 6);
		}

		public static string Wr()
		{
			return CachedStrings[8642] ?? rdp(8642, 186219, 6);
		}

		public static string wc()
		{
			return CachedStrings[8643] ?? rdp(8643, 186225, 6);
		}

		public static string wD()
		{
			return CachedStrings[8644] ?? rdp(8644, 186231, 6);
		}

		public static string Wo()
		{
			return CachedStrings[8645] ?? rdp(8645, 186237, 6);
		}

		public static string wd()
		{
			return CachedStrings[8646] ?? rdp(8646, 186243, 6);
		}

		public static string Wt()
		{
			return CachedStrings[8647] ?? rdp(8647, 186249, 6);
		}

		public static string VF()
		{
			return CachedStrings[8648] ?? rdp(8648, 186255, 6);
		}

		public static string wE()
		{
			return CachedStrings[8649] ?? rdp(8649, 186261, 6);
		}

		public static string WP()
		{
			return CachedStrings[8650] ?? rdp(8650, 186267, 6);
		}

		public static string we()
		{
			return CachedStrings[8651] ?? rdp(8651, 186273, 6);
		}

		public static string wF()
		{
			return CachedStrings[8652] ?? rdp(8652, 186279, 6);
		}

		public static string Wp()
		{
			return CachedStrings[8653] ?? rdp(8653, 186285, 6);
		}

		public static string wf()
		{
			return CachedStrings[8654] ?? rdp(8654, 186291, 6);
		}

		public static string wG()
		{
			return CachedStrings[8655] ?? rdp(8655, 186297, 6);
		}

		public static string Wu()
		{
			return CachedStrings[8656] ?? rdp(8656, 186303, 6);
		}

		public static string wg()
		{
			return CachedStrings[8657] ?? rdp(8657, 186309, 6);
		}

		public static string wH()
		{
			return CachedStrings[8658] ?? rdp(8658, 186315, 6);
		}

		public static string WJ()
		{
			return CachedStrings[8659] ?? rdp(8659, 186321, 6);
		}

		public static string wh()
		{
			return CachedStrings[8660] ?? rdp(8660, 186327, 6);
		}

		public static string wI()
		{
			return CachedStrings[8661] ?? rdp(8661, 186333, 6);
		}

		public static string WS()
		{
			return CachedStrings[8662] ?? rdp(8662, 186339, 6);
		}

		public static string wi()
		{
			return CachedStrings[8663] ?? rdp(8663, 186345, 6);
		}

		public static string wJ()
		{
			return CachedStrings[8664] ?? rdp(8664, 186351, 6);
		}

		public static string WQ()
		{
			return CachedStrings[8665] ?? rdp(8665, 186357, 6);
		}

		public static string wj()
		{
			return CachedStrings[8666] ?? rdp(8666, 186363, 6);
		}

		public static string wK()
		{
			return CachedStrings[8667] ?? rdp(8667, 186369, 6);
		}

		public static string wk()
		{
			return CachedStrings[8668] ?? rdp(8668, 186375, 6);
		}

		public static string Wl()
		{
			return CachedStrings[8669] ?? rdp(8669, 186381, 6);
		}

		public static string wL()
		{
			return CachedStrings[8670] ?? rdp(8670, 186387, 6);
		}

		public static string wl()
		{
			return CachedStrings[8671] ?? rdp(8671, 186393, 6);
		}

		public static string WM()
		{
			return CachedStrings[8672] ?? rdp(8672, 186399, 6);
		}

		public static string wM()
		{
			return CachedStrings[8673] ?? rdp(8673, 186405, 6);
		}

		public static string wm()
		{
			return CachedStrings[8674] ?? rdp(8674, 186411, 6);
		}

		public static string Ws()
		{
			return CachedStrings[8675] ?? rdp(8675, 186417, 6);
		}

		public static string wN()
		{
			return CachedStrings[8676] ?? rdp(8676, 186423, 6);
		}

		public static string wn()
		{
			return CachedStrings[8677] ?? rdp(8677, 186429, 6);
		}

		public static string Wm()
		{
			return CachedStrings[8678] ?? rdp(8678, 186435, 6);
		}

		public static string wO()
		{
			return CachedStrings[8679] ?? rdp(8679, 186441, 6);
		}

		public static string wo()
		{
			return CachedStrings[8680] ?? rdp(8680, 186447, 6);
		}

		public static string Wq()
		{
			return CachedStrings[8681] ?? rdp(8681, 186453, 6);
		}

		public static string wP()
		{
			return CachedStrings[8682] ?? rdp(8682, 186459, 6);
		}

		public static string wp()
		{
			return CachedStrings[8683] ?? rdp(8683, 186465, 6);
		}

		public static string WV()
		{
			return CachedStrings[8684] ?? rdp(8684, 186471, 6);
		}

		public static string wQ()
		{
			return CachedStrings[8685] ?? rdp(8685, 186477, 6);
		}

		public static string wq()
		{
			return CachedStrings[8686] ?? rdp(8686, 186483, 6);
		}

		public static string Wv()
		{
			return CachedStrings[8687] ?? rdp(8687, 186489, 6);
		}

		public static string wR()
		{
			return CachedStrings[8688] ?? rdp(8688, 186495, 6);
		}

		public static string wr()
		{
			return CachedStrings[8689] ?? rdp(8689, 186501, 6);
		}

		public static string WW()
		{
			return CachedStrings[8690] ?? rdp(8690, 186507, 6);
		}

		public static string wS()
		{
			return CachedStrings[8691] ?? rdp(8691, 186513, 6);
		}

		public static string ws()
		{
			return CachedStrings[8692] ?? rdp(8692, 186519, 6);
		}

		public static string Wj()
		{
			return CachedStrings[8693] ?? rdp(8693, 186525, 6);
		}

		public static string wT()
		{
			return CachedStrings[8694] ?? rdp(8694, 186531, 6);
		}

		public static string wt()
		{
			return CachedStrings[8695] ?? rdp(8695, 186537, 6);
		}

		public static string WK()
		{
			return CachedStrings[8696] ?? rdp(8696, 186543, 6);
		}

		public static string wU()
		{
			return CachedStrings[8697] ?? rdp(8697, 186549, 6);
		}

		public static string wu()
		{
			return CachedStrings[8698] ?? rdp(8698, 186555, 6);
		}

		public static string WI()
		{
			return CachedStrings[8699] ?? rdp(8699, 186561, 6);
		}

		public static string wV()
		{
			return CachedStrings[8700] ?? rdp(8700, 186567, 6);
		}

		public static string wv()
		{
			return CachedStrings[8701] ?? rdp(8701, 186573, 6);
		}

		public static string WR()
		{
			return CachedStrings[8702] ?? rdp(8702, 186579, 6);
		}

		public static string wW()
		{
			return CachedStrings[8703] ?? rdp(8703, 186585, 6);
		}

		public static string ww()
		{
			return CachedStrings[8704] ?? rdp(8704, 186591, 6);
		}

		public static string WX()
		{
			return CachedStrings[8705] ?? rdp(8705, 186597, 6);
		}

		public static string wX()
		{
			return CachedStrings[8706] ?? rdp(8706, 186603, 6);
		}

		public static string wY()
		{
			return CachedStrings[8707] ?? rdp(8707, 186609, 6);
		}

		public static string wx()
		{
			return CachedStrings[8708] ?? rdp(8708, 186615, 6);
		}

		public static string Ww()
		{
			return CachedStrings[8709] ?? rdp(8709, 186621, 6);
		}

		public static string wy()
		{
			return CachedStrings[8710] ?? rdp(8710, 186627, 6);
		}

		public static string wZ()
		{
			return CachedStrings[8711] ?? rdp(8711, 186633, 6);
		}

		public static string wz()
		{
			return CachedStrings[8712] ?? rdp(8712, 186639, 6);
		}

		public static string XA()
		{
			return CachedStrings[8713] ?? rdp(8713, 186645, 6);
		}

		public static string WT()
		{
			return CachedStrings[8714] ?? rdp(8714, 186651, 6);
		}

		public static string Xa()
		{
			return CachedStrings[8715] ?? rdp(8715, 186657, 6);
		}

		public static string XB()
		{
			return CachedStrings[8716] ?? rdp(8716, 186663, 6);
		}

		public static string Xb()
		{
			return CachedStrings[8717] ?? rdp(8717, 186669, 6);
		}

		public static string WU()
		{
			return CachedStrings[8718] ?? rdp(8718, 186675, 6);
		}

		public static string XC()
		{
			return CachedStrings[8719] ?? rdp(8719, 186681, 6);
		}

		public static string Xc()
		{
			return CachedStrings[8720] ?? rdp(8720, 186687, 6);
		}

		public static string WN()
		{
			return CachedStrings[8721] ?? rdp(8721, 186693, 6);
		}

		public static string XD()
		{
			return CachedStrings[8722] ?? rdp(8722, 186699, 6);
		}

		public static string Xd()
		{
			return CachedStrings[8723] ?? rdp(8723, 186705, 6);
		}

		public static string XE()
		{
			return CachedStrings[8724] ?? rdp(8724, 186711, 6);
		}

		public static string Xe()
		{
			return CachedStrings[8725] ?? rdp(8725, 186717, 6);
		}

		public static string Wn()
		{
			return CachedStrings[8726] ?? rdp(8726, 186723, 6);
		}

		public static string XF()
		{
			return CachedStrings[8727] ?? rdp(8727, 186729, 6);
		}

		public static string Xf()
		{
			return CachedStrings[8728] ?? rdp(8728, 186735, 6);
		}

		public static string Wk()
		{
			return CachedStrings[8729] ?? rdp(8729, 186741, 6);
		}

		public static string XG()
		{
			return CachedStrings[8730] ?? rdp(8730, 186747, 6);
		}

		public static string Xg()
		{
			return CachedStrings[8731] ?? rdp(8731, 186753, 6);
		}

		public static string J()
		{
			return CachedStrings[8732] ?? rdp(8732, 186759, 6);
		}

		public static string XH()
		{
			return CachedStrings[8733] ?? rdp(8733, 186765, 6);
		}

		public static string Xh()
		{
			return CachedStrings[8734] ?? rdp(8734, 186771, 6);
		}

		public static string XI()
		{
			return CachedStrings[8735] ?? rdp(8735, 186777, 6);
		}

		public static string Xi()
		{
			return CachedStrings[8736] ?? rdp(8736, 186783, 6);
		}

		public static string XJ()
		{
			return CachedStrings[8737] ?? rdp(8737, 186789, 6);
		}

		public static string bx()
		{
			return CachedStrings[8738] ?? rdp(8738, 186795, 6);
		}

		public static string Xj()
		{
			return CachedStrings[8739] ?? rdp(8739, 186801, 6);
		}

		public static string XK()
		{
			return CachedStrings[8740] ?? rdp(8740, 186807, 6);
		}

		public static string Xk()
		{
			return CachedStrings[8741] ?? rdp(8741, 186813, 6);
		}

		public static string XL()
		{
			return CachedStrings[8742] ?? rdp(8742, 186819, 6);
		}

		public static string Xl()
		{
			return CachedStrings[8743] ?? rdp(8743, 186825, 6);
		}

		public static string XM()
		{
			return CachedStrings[8744] ?? rdp(8744, 186831, 6);
		}

		public static string hm()
		{
			return CachedStrings[8745] ?? rdp(8745, 186837, 6);
		}

		public static string Xm()
		{
			return CachedStrings[8746] ?? rdp(8746, 186843, 6);
		}

		public static string XN()
		{
			return CachedStrings[8747] ?? rdp(8747, 186849, 6);
		}

		public static string Xn()
		{
			return CachedStrings[8748] ?? rdp(8748, 186855, 6);
		}

		public static string XO()
		{
			return CachedStrings[8749] ?? rdp(8749, 186861, 6);
		}

		public static string Xo()
		{
			return CachedStrings[8750] ?? rdp(8750, 186867, 6);
		}

		public static string XP()
		{
			return CachedStrings[8751] ?? rdp(8751, 186873, 6);
		}

		public static string Xp()
		{
			return CachedStrings[8752] ?? rdp(8752, 186879, 6);
		}

		public static string vH()
		{
			return CachedStrings[8753] ?? rdp(8753, 186885, 6);
		}

		public static string XQ()
		{
			return CachedStrings[8754] ?? rdp(8754, 186891, 6);
		}

		public static string an()
		{
			return CachedStrings[8755] ?? rdp(8755, 186897, 6);
		}

		public static string Xq()
		{
			return CachedStrings[8756] ?? rdp(8756, 186903, 6);
		}

		public static string Vp()
		{
			return CachedStrings[8757] ?? rdp(8757, 186909, 6);
		}

		public static string XR()
		{
			return CachedStrings[8758] ?? rdp(8758, 186915, 6);
		}

		public static string Xr()
		{
			return CachedStrings[8759] ?? rdp(8759, 186921, 6);
		}

		public static string XS()
		{
			return CachedStrings[8760] ?? rdp(8760, 186927, 6);
		}

		public static string Xs()
		{
			return CachedStrings[8761] ?? rdp(8761, 186933, 6);
		}

		public static string XT()
		{
			return CachedStrings[8762] ?? rdp(8762, 186939, 6);
		}

		public static string Xt()
		{
			return CachedStrings[8763] ?? rdp(8763, 186945, 6);
		}

		public static string XU()
		{
			return CachedStrings[8764] ?? rdp(8764, 186951, 6);
		}

		public static string aG()
		{
			return CachedStrings[8765] ?? rdp(8765, 186957, 6);
		}

		public static string ae()
		{
			return CachedStrings[8766] ?? rdp(8766, 186963, 6);
		}

		public static string Xu()
		{
			return CachedStrings[8767] ?? rdp(8767, 186969, 6);
		}

		public static string XV()
		{
			return CachedStrings[8768] ?? rdp(8768, 186975, 6);
		}

		public static string ab()
		{
			return CachedStrings[8769] ?? rdp(8769, 186981, 6);
		}

		public static string Xv()
		{
			return CachedStrings[8770] ?? rdp(8770, 186987, 6);
		}

		public static string XW()
		{
			return CachedStrings[8771] ?? rdp(8771, 186993, 6);
		}

		public static string Xw()
		{
			return CachedStrings[8772] ?? rdp(8772, 186999, 6);
		}

		public static string XY()
		{
			return CachedStrings[8773] ?? rdp(8773, 187005, 6);
		}

		public static string Xy()
		{
			return CachedStrings[8774] ?? rdp(8774, 187011, 6);
		}

		public static string XZ()
		{
			return CachedStrings[8775] ?? rdp(8775, 187017, 6);
		}

		public static string vp()
		{
			return CachedStrings[8776] ?? rdp(8776, 187023, 6);
		}

		public static string Xz()
		{
			return CachedStrings[8777] ?? rdp(8777, 187029, 6);
		}

		public static string xA()
		{
			return CachedStrings[8778] ?? rdp(8778, 187035, 6);
		}

		public static string xa()
		{
			return CachedStrings[8779] ?? rdp(8779, 187041, 6);
		}

		public static string xB()
		{
			return CachedStrings[8780] ?? rdp(8780, 187047, 6);
		}

		public static string xb()
		{
			return CachedStrings[8781] ?? rdp(8781, 187053, 6);
		}

		public static string xC()
		{
			return CachedStrings[8782] ?? rdp(8782, 187059, 6);
		}

		public static string xc()
		{
			return CachedStrings[8783] ?? rdp(8783, 187065, 6);
		}

		public static string vq()
		{
			return CachedStrings[8784] ?? rdp(8784, 187071, 6);
		}

		public static string xD()
		{
			return CachedStrings[8785] ?? rdp(8785, 187077, 6);
		}

		public static string qk()
		{
			return CachedStrings[8786] ?? rdp(8786, 187083, 6);
		}

		public static string xG()
		{
			return CachedStrings[8787] ?? rdp(8787, 187089, 6);
		}

		public static string aD()
		{
			return CachedStrings[8788] ?? rdp(8788, 187095, 6);
		}

		public static string TitleText()
		{
			return CachedStrings[8789] ?? rdp(8789, 187101, 6);
		}

		public static string RatioSeparator()
		{
			return CachedStrings[8790] ?? rdp(8790, 187107, 6);
		}

		public static string NumberPrefix()
		{
			return CachedStrings[8791] ?? rdp(8791, 187113, 6);
		}

		public static string UK()
		{
			return CachedStrings[8792] ?? rdp(8792, 187119, 6);
		}

		public static string tP()
		{
			return CachedStrings[8793] ?? rdp(8793, 187125, 6);
		}

		public static string tx()
		{
			return CachedStrings[8794] ?? rdp(8794, 187131, 6);
		}

		public static string UE()
		{
			return CachedStrings[8795] ?? rdp(8795, 187137, 6);
		}

		public static string Sw()
		{
			return CachedStrings[8796] ?? rdp(8796, 187143, 6);
		}

		public static string cB()
		{
			return CachedStrings[8797] ?? rdp(8797, 187149, 6);
		}

		public static string sB()
		{
			return CachedStrings[8798] ?? rdp(8798, 187155, 6);
		}

		public static string sx()
		{
			return CachedStrings[8799] ?? rdp(8799, 187161, 6);
		}

		public static string sP()
		{
			return CachedStrings[8800] ?? rdp(8800, 187167, 6);
		}

		public static string sZ()
		{
			return CachedStrings[8801] ?? rdp(8801, 187173, 6);
		}

		public static string sK()
		{
			return CachedStrings[8802] ?? rdp(8802, 187179, 6);
		}

		public static string tn()
		{
			return CachedStrings[8803] ?? rdp(8803, 187185, 6);
		}

		public static string Ul()
		{
			return CachedStrings[8804] ?? rdp(8804, 187191, 6);
		}

		public static string Tx()
		{
			return CachedStrings[8805] ?? rdp(8805, 187197, 6);
		}

		public static string sI()
		{
			return CachedStrings[8806] ?? rdp(8806, 187203, 6);
		}

		public static string CY()
		{
			return CachedStrings[8807] ?? rdp(8807, 187209, 6);
		}

		public static string tS()
		{
			return CachedStrings[8808] ?? rdp(8808, 187215, 6);
		}

		public static string Ur()
		{
			return CachedStrings[8809] ?? rdp(8809, 187221, 6);
		}

		public static string sz()
		{
			return CachedStrings[8810] ?? rdp(8810, 187227, 6);
		}

		public static string sT()
		{
			return CachedStrings[8811] ?? rdp(8811, 187233, 6);
		}

		public static string UN()
		{
			return CachedStrings[8812] ?? rdp(8812, 187239, 6);
		}

		public static string Ue()
		{
			return CachedStrings[8813] ?? rdp(8813, 187245, 6);
		}

		public static string Vd()
		{
			return CachedStrings[8814] ?? rdp(8814, 187251, 6);
		}

		public static string Uu()
		{
			return CachedStrings[8815] ?? rdp(8815, 187257, 6);
		}

		public static string VE()
		{
			return CachedStrings[8816] ?? rdp(8816, 187263, 6);
		}

		public static string Ve()
		{
			return CachedStrings[8817] ?? rdp(8817, 187269, 6);
		}

		public static string tq()
		{
			return CachedStrings[8818] ?? rdp(8818, 187275, 6);
		}

		public static string Vf()
		{
			return CachedStrings[8819] ?? rdp(8819, 187281, 6);
		}

		public static string Vg()
		{
			return CachedStrings[8820] ?? rdp(8820, 187287, 6);
		}

		public static string VH()
		{
			return CachedStrings[8821] ?? rdp(8821, 187293, 6);
		}

		public static string Vh()
		{
			return CachedStrings[8822] ?? rdp(8822, 187299, 6);
		}

		public static string VI()
		{
			return CachedStrings[8823] ?? rdp(8823, 187305, 6);
		}

		public static string Vi()
		{
			return CachedStrings[8824] ?? rdp(8824, 187311, 6);
		}

		public static string VJ()
		{
			return CachedStrings[8825] ?? rdp(8825, 187317, 6);
		}

		public static string Vj()
		{
			return CachedStrings[8826] ?? rdp(8826, 187323, 6);
		}

		public static string TankName()
		{
			return CachedStrings[8827] ?? rdp(8827, 187329, 6);
		}

		public static string HolyName()
		{
			return CachedStrings[8828] ?? rdp(8828, 187335, 6);
		}

		public static string ShadowName()
		{
			return CachedStrings[8829] ?? rdp(8829, 187341, 6);
		}

		public static string WarriorName()
		{
			return CachedStrings[8830] ?? rdp(8830, 187347, 6);
		}

		public static string DefaultHeroName()
		{
			return CachedStrings[8831] ?? rdp(8831, 187353, 6);
		}

		public static string IceCagePrefix()
		{
			return CachedStrings[8832] ?? rdp(8832, 187359, 6);
		}

		public static string IceCageLabel()
		{
			return CachedStrings[8833] ?? rdp(8833, 187365, 6);
		}

		public static string SlowPrefix()
		{
			return CachedStrings[8834] ?? rdp(8834, 187371, 6);
		}

		public static string SlowLabel()
		{
			return CachedStrings[8835] ?? rdp(8835, 187377, 6);
		}

		public static string HealingAuraPrefix()
		{
			return CachedStrings[8836] ?? rdp(8836, 187383, 6);
		}

		public static string HealingAuraLabel()
		{
			return CachedStrings[8837] ?? rdp(8837, 187389, 6);
		}

		public static string CursePrefix()
		{
			return CachedStrings[8838] ?? rdp(8838, 187395, 6);
		}

		public static string CurseLabel()
		{
			return CachedStrings[8839] ?? rdp(8839, 187401, 6);
		}

		public static string BurnPrefix()
		{
			return CachedStrings[8840] ?? rdp(8840, 187407, 6);
		}

		public static string BurnLabel()
		{
			return CachedStrings[8841] ?? rdp(8841, 187413, 6);
		}

		public static string FrostPrefix()
		{
			return CachedStrings[8842] ?? rdp(8842, 187419, 6);
		}

		public static string FrostLabel()
		{
			return CachedStrings[8843] ?? rdp(8843, 187425, 6);
		}

		public static string PoisonPrefix()
		{
			return CachedStrings[8844] ?? rdp(8844, 187431, 6);
		}

		public static string PoisonLabel()
		{
			return CachedStrings[8845] ?? rdp(8845, 187437, 6);
		}

		public static string BindingPrefix()
		{
			return CachedStrings[8846] ?? rdp(8846, 187443, 6);
		}

		public static string BindingLabel()
		{
			return CachedStrings[8847] ?? rdp(8847, 187449, 6);
		}

		public static string CurseFadePrefix()
		{
			return CachedStrings[8848] ?? rdp(8848, 187455, 6);
		}

		public static string CurseFadeLabel()
		{
			return CachedStrings[8849] ?? rdp(8849, 187461, 6);
		}

		public static string CleansePrefix()
		{
			return CachedStrings[8850] ?? rdp(8850, 187467, 6);
		}

		public static string CleanseLabel()
		{
			return CachedStrings[8851] ?? rdp(8851, 187473, 6);
		}

		public static string VW()
		{
			return CachedStrings[8852] ?? rdp(8852, 187479, 6);
		}

		public static string Vq()
		{
			return CachedStrings[8853] ?? rdp(8853, 187485, 6);
		}

		public static string Vs()
		{
			return CachedStrings[8854] ?? rdp(8854, 187491, 6);
		}

		public static string Vr()
		{
			return CachedStrings[8855] ?? rdp(8855, 187497, 6);
		}

		public static string Vn()
		{
			return CachedStrings[8856] ?? rdp(8856, 187503, 6);
		}

		public static string iO()
		{
			return CachedStrings[8857] ?? rdp(8857, 187509, 6);
		}

		public static string Vw()
		{
			return CachedStrings[8858] ?? rdp(8858, 187515, 6);
		}

		public static string VX()
		{
			return CachedStrings[8859] ?? rdp(8859, 187521, 6);
		}

		public static string Vx()
		{
			return CachedStrings[8860] ?? rdp(8860, 187527, 6);
		}

		public static string VY()
		{
			return CachedStrings[8861] ?? rdp(8861, 187533, 6);
		}

		public static string Vy()
		{
			return CachedStrings[8862] ?? rdp(8862, 187539, 6);
		}

		public static string VZ()
		{
			return CachedStrings[8863] ?? rdp(8863, 187545, 6);
		}

		public static string Vz()
		{
			return CachedStrings[8864] ?? rdp(8864, 187551, 6);
		}

		public static string vA()
		{
			return CachedStrings[8865] ?? rdp(8865, 187557, 6);
		}

		public static string va()
		{
			return CachedStrings[8866] ?? rdp(8866, 187563, 6);
		}

		public static string vB()
		{
			return CachedStrings[8867] ?? rdp(8867, 187569, 6);
		}

		public static string vb()
		{
			return CachedStrings[8868] ?? rdp(8868, 187575, 6);
		}

		public static string vC()
		{
			return CachedStrings[8869] ?? rdp(8869, 187581, 6);
		}

		public static string vc()
		{
			return CachedStrings[8870] ?? rdp(8870, 187587, 6);
		}

		public static string vD()
		{
			return CachedStrings[8871] ?? rdp(8871, 187593, 6);
		}

		public static string vd()
		{
			return CachedStrings[8872] ?? rdp(8872, 187599, 6);
		}

		public static string su()
		{
			return CachedStrings[8873] ?? rdp(8873, 187605, 6);
		}

		public static string vE()
		{
			return CachedStrings[8874] ?? rdp(8874, 187611, 6);
		}

		public static string ve()
		{
			return CachedStrings[8875] ?? rdp(8875, 187617, 6);
		}

		public static string vF()
		{
			return CachedStrings[8876] ?? rdp(8876, 187623, 6);
		}

		public static string vf()
		{
			return CachedStrings[8877] ?? rdp(8877, 187629, 6);
		}

		public static string vG()
		{
			return CachedStrings[8878] ?? rdp(8878, 187635, 6);
		}

		public static string vg()
		{
			return CachedStrings[8879] ?? rdp(8879, 187641, 6);
		}

		public static string vh()
		{
			return CachedStrings[8880] ?? rdp(8880, 187647, 6);
		}

		public static string cy()
		{
			return CachedStrings[8881] ?? rdp(8881, 187653, 6);
		}

		public static string vI()
		{
			return CachedStrings[8882] ?? rdp(8882, 187659, 6);
		}

		public static string So()
		{
			return CachedStrings[8883] ?? rdp(8883, 187665, 6);
		}

		public static string vJ()
		{
			return CachedStrings[8884] ?? rdp(8884, 187671, 6);
		}

		public static string vj()
		{
			return CachedStrings[8885] ?? rdp(8885, 187677, 6);
		}

		public static string vK()
		{
			return CachedStrings[8886] ?? rdp(8886, 187683, 6);
		}

		public static string vk()
		{
			return CachedStrings[8887] ?? rdp(8887, 187689, 6);
		}

		public static string vL()
		{
			return CachedStrings[8888] ?? rdp(8888, 187695, 6);
		}

		public static string vl()
		{
			return CachedStrings[8889] ?? rdp(8889, 187701, 6);
		}

		public static string vM()
		{
			return CachedStrings[8890] ?? rdp(8890, 187707, 6);
		}

		public static string Sz()
		{
			return CachedStrings[8891] ?? rdp(8891, 187713, 6);
		}

		public static string vm()
		{
			return CachedStrings[8892] ?? rdp(8892, 187719, 6);
		}

		public static string vN()
		{
			return CachedStrings[8893] ?? rdp(8893, 187725, 6);
		}

		public static string TeleportCostLabel()
		{
			return CachedStrings[8894] ?? rdp(8894, 187731, 6);
		}

		public static string TeleportCostTag()
		{
			return CachedStrings[8895] ?? rdp(8895, 187737, 6);
		}

		public static string BlinkQuakeLabel()
		{
			return CachedStrings[8896] ?? rdp(8896, 187743, 6);
		}

		public static string BlinkQuakeTag()
		{
			return CachedStrings[8897] ?? rdp(8897, 187749, 6);
		}

		public static string AnchorKind()
		{
			return CachedStrings[8898] ?? rdp(8898, 187755, 6);
		}

		public static string vQ()
		{
			return CachedStrings[8899] ?? rdp(8899, 187761, 6);
		}

		public static string vR()
		{
			return CachedStrings[8900] ?? rdp(8900, 187767, 6);
		}

		public static string vr()
		{
			return CachedStrings[8901] ?? rdp(8901, 187773, 6);
		}

		public static string vS()
		{
			return CachedStrings[8902] ?? rdp(8902, 187779, 6);
		}

		public static string vs()
		{
			return CachedStrings[8903] ?? rdp(8903, 187785, 6);
		}

		public static string vT()
		{
			return CachedStrings[8904] ?? rdp(8904, 187791, 6);
		}

		public static string vt()
		{
			return CachedStrings[8905] ?? rdp(8905, 187797, 6);
		}

		public static string vU()
		{
			return CachedStrings[8906] ?? rdp(8906, 187803, 6);
		}

		public static string sM()
		{
			return CachedStrings[8907] ?? rdp(8907, 187809, 6);
		}

		public static string vu()
		{
			return CachedStrings[8908] ?? rdp(8908, 187815, 6);
		}

		public static string vV()
		{
			return CachedStrings[8909] ?? rdp(8909, 187821, 6);
		}

		public static string aA()
		{
			return CachedStrings[8910] ?? rdp(8910, 187827, 6);
		}

		public static string qi()
		{
			return CachedStrings[8911] ?? rdp(8911, 187833, 6);
		}

		public static string Qy()
		{
			return CachedStrings[8912] ?? rdp(8912, 187839, 6);
		}

		public static string qA()
		{
			return CachedStrings[8913] ?? rdp(8913, 187845, 6);
		}

		public static string xd()
		{
			return CachedStrings[8914] ?? rdp(8914, 187851, 6);
		}

		public static string xE()
		{
			return CachedStrings[8915] ?? rdp(8915, 187857, 6);
		}

		public static string xe()
		{
			return CachedStrings[8916] ?? rdp(8916, 187863, 6);
		}

		public static string xF()
		{
			return CachedStrings[8917] ?? rdp(8917, 187869, 6);
		}

		public static string xf()
		{
			return CachedStrings[8918] ?? rdp(8918, 187875, 6);
		}

		public static string R()
		{
			return CachedStrings[8919] ?? rdp(8919, 187881, 6);
		}

		public static string r()
		{
			return CachedStrings[8920] ?? rdp(8920, 187887, 6);
		}

		public static string S()
		{
			return CachedStrings[8921] ?? rdp(8921, 187893, 6);
		}

		public static string s()
		{
			return CachedStrings[8922] ?? rdp(8922, 187899, 6);
		}

		public static string T()
		{
			return CachedStrings[8923] ?? rdp(8923, 187905, 6);
		}

		public static string jw()
		{
			return CachedStrings[8924] ?? rdp(8924, 187911, 6);
		}

		public static string jX()
		{
			return CachedStrings[8925] ?? rdp(8925, 187917, 6);
		}

		public static string jx()
		{
			return CachedStrings[8926] ?? rdp(8926, 187923, 6);
		}

		public static string jY()
		{
			return CachedStrings[8927] ?? rdp(8927, 187929, 6);
		}

		public static string HW()
		{
			return CachedStrings[8928] ?? rdp(8928, 187935, 6);
		}

		public static string jZ()
		{
			return CachedStrings[8929] ?? rdp(8929, 187941, 6);
		}

		public static string jy()
		{
			return CachedStrings[8930] ?? rdp(8930, 187947, 6);
		}

		public static string jz()
		{
			return CachedStrings[8931] ?? rdp(8931, 187953, 6);
		}

		public static string KA()
		{
			return CachedStrings[8932] ?? rdp(8932, 187959, 6);
		}

		public static string Ka()
		{
			return CachedStrings[8933] ?? rdp(8933, 187965, 6);
		}

		public static string KB()
		{
			return CachedStrings[8934] ?? rdp(8934, 187971, 6);
		}

		public static string Kb()
		{
			return CachedStrings[8935] ?? rdp(8935, 187977, 6);
		}

		public static string KC()
		{
			return CachedStrings[8936] ?? rdp(8936, 187983, 6);
		}

		public static string Kc()
		{
			return CachedStrings[8937] ?? rdp(8937, 187989, 6);
		}

		public static string NatureSkillName()
		{
			return CachedStrings[8938] ?? rdp(8938, 187995, 6);
		}

		public static string FireName()
		{
			return CachedStrings[8939] ?? rdp(8939, 188001, 6);
		}

		public static string IceName()
		{
			return CachedStrings[8940] ?? rdp(8940, 188007, 6);
		}

		public static string PoisonName()
		{
			return CachedStrings[8941] ?? rdp(8941, 188013, 6);
		}

		public static string LightningName()
		{
			return CachedStrings[8942] ?? rdp(8942, 188019, 6);
		}

		public static string RadiationName()
		{
			return CachedStrings[8943] ?? rdp(8943, 188025, 6);
		}

		public static string EtherealName()
		{
			return CachedStrings[8944] ?? rdp(8944, 188031, 6);
		}

		public static string SpiritName()
		{
			return CachedStrings[8945] ?? rdp(8945, 188037, 6);
		}

		public static string EarthName()
		{
			return CachedStrings[8946] ?? rdp(8946, 188043, 6);
		}

		public static string BloodName()
		{
			return CachedStrings[8947] ?? rdp(8947, 188049, 6);
		}

		public static string EnergyName()
		{
			return CachedStrings[8948] ?? rdp(8948, 188055, 6);
		}

		public static string NatureName()
		{
			return CachedStrings[8949] ?? rdp(8949, 188061, 6);
		}

		public static string UnknownElementName()
		{
			return CachedStrings[8950] ?? rdp(8950, 188067, 6);
		}

		public static string ElementLabelSeparator()
		{
			return CachedStrings[8951] ?? rdp(8951, 188073, 6);
		}

		public static string yn()
		{
			return CachedStrings[8952] ?? rdp(8952, 188079, 6);
		}

		public static string yO()
		{
			return CachedStrings[8953] ?? rdp(8953, 188085, 6);
		}

		public static string yo()
		{
			return CachedStrings[8954] ?? rdp(8954, 188091, 6);
		}

		public static string yP()
		{
			return CachedStrings[8955] ?? rdp(8955, 188097, 6);
		}

		public static string yp()
		{
			return CachedStrings[8956] ?? rdp(8956, 188103, 6);
		}

		public static string aa()
		{
			return CachedStrings[8957] ?? rdp(8957, 188109, 6);
		}

		public static string yQ()
		{
			return CachedStrings[8958] ?? rdp(8958, 188115, 6);
		}

		public static string yq()
		{
			return CachedStrings[8959] ?? rdp(8959, 188121, 6);
		}

		public static string yR()
		{
			return CachedStrings[8960] ?? rdp(8960, 188127, 6);
		}

		public static string yr()
		{
			return CachedStrings[8961] ?? rdp(8961, 188133, 6);
		}

		public static string yS()
		{
			return CachedStrings[8962] ?? rdp(8962, 188139, 6);
		}

		public static string bU()
		{
			return CachedStrings[8963] ?? rdp(8963, 188145, 6);
		}

		public static string IS()
		{
			return CachedStrings[8964] ?? rdp(8964, 188151, 6);
		}

		public static string ys()
		{
			return CachedStrings[8965] ?? rdp(8965, 188157, 6);
		}

		public static string yT()
		{
			return CachedStrings[8966] ?? rdp(8966, 188163, 6);
		}

		public static string yt()
		{
			return CachedStrings[8967] ?? rdp(8967, 188169, 6);
		}

		public static string BL()
		{
			return CachedStrings[8968] ?? rdp(8968, 188175, 6);
		}

		public static string yU()
		{
			return CachedStrings[8969] ?? rdp(8969, 188181, 6);
		}

		public static string yu()
		{
			return CachedStrings[8970] ?? rdp(8970, 188187, 6);
		}

		public static string yV()
		{
			return CachedStrings[8971] ?? rdp(8971, 188193, 6);
		}

		public static string yv()
		{
			return CachedStrings[8972] ?? rdp(8972, 188199, 6);
		}

		public static string yW()
		{
			return CachedStrings[8973] ?? rdp(8973, 188205, 6);
		}

		public static string yw()
		{
			return CachedStrings[8974] ?? rdp(8974, 188211, 6);
		}

		public static string yX()
		{
			return CachedStrings[8975] ?? rdp(8975, 188217, 6);
		}

		public static string yx()
		{
			return CachedStrings[8976] ?? rdp(8976, 188223, 6);
		}

		public static string yY()
		{
			return CachedStrings[8977] ?? rdp(8977, 188229, 6);
		}

		public static string yy()
		{
			return CachedStrings[8978] ?? rdp(8978, 188235, 6);
		}

		public static string yZ()
		{
			return CachedStrings[8979] ?? rdp(8979, 188241, 6);
		}

		public static string yz()
		{
			return CachedStrings[8980] ?? rdp(8980, 188247, 6);
		}

		public static string ZA()
		{
			return CachedStrings[8981] ?? rdp(8981, 188253, 6);
		}

		public static string Za()
		{
			return CachedStrings[8982] ?? rdp(8982, 188259, 6);
		}

		public static string ZB()
		{
			return CachedStrings[8983] ?? rdp(8983, 188265, 6);
		}

		public static string Zb()
		{
			return CachedStrings[8984] ?? rdp(8984, 188271, 6);
		}

		public static string ZC()
		{
			return CachedStrings[8985] ?? rdp(8985, 188277, 6);
		}

		public static string Zc()
		{
			return CachedStrings[8986] ?? rdp(8986, 188283, 6);
		}

		public static string ZD()
		{
			return CachedStrings[8987] ?? rdp(8987, 188289, 6);
		}

		public static string Zd()
		{
			return CachedStrings[8988] ?? rdp(8988, 188295, 6);
		}

		public static string ZE()
		{
			return CachedStrings[8989] ?? rdp(8989, 188301, 6);
		}

		public static string Ze()
		{
			return CachedStrings[8990] ?? rdp(8990, 188307, 6);
		}

		public static string ZF()
		{
			return CachedStrings[8991] ?? rdp(8991, 188313, 6);
		}

		public static string Zf()
		{
			return CachedStrings[8992] ?? rdp(8992, 188319, 6);
		}

		public static string ZG()
		{
			return CachedStrings[8993] ?? rdp(8993, 188325, 6);
		}

		public static string hS()
		{
			return CachedStrings[8994] ?? rdp(8994, 188331, 6);
		}

		public static string hs()
		{
			return CachedStrings[8995] ?? rdp(8995, 188337, 6);
		}

		public static string hT()
		{
			return CachedStrings[8996] ?? rdp(8996, 188343, 6);
		}

		public static string ht()
		{
			return CachedStrings[8997] ?? rdp(8997, 188349, 6);
		}

		public static string hU()
		{
			return CachedStrings[8998] ?? rdp(8998, 188355, 6);
		}

		public static string hu()
		{
			return CachedStrings[8999] ?? rdp(8999, 188361, 6);
		}

		public static string hV()
		{
			return CachedStrings[9000] ?? rdp(9000, 188367, 6);
		}

		public static string hv()
		{
			return CachedStrings[9001] ?? rdp(9001, 188373, 6);
		}

		public static string hW()
		{
			return CachedStrings[9002] ?? rdp(9002, 188379, 6);
		}

		public static string hw()
		{
			return CachedStrings[9003] ?? rdp(9003, 188385, 6);
		}

		public static string hX()
		{
			return CachedStrings[9004] ?? rdp(9004, 188391, 6);
		}

		public static string hx()
		{
			return CachedStrings[9005] ?? rdp(9005, 188397, 6);
		}

		public static string hY()
		{
			return CachedStrings[9006] ?? rdp(9006, 188403, 6);
		}

		public static string hy()
		{
			return CachedStrings[9007] ?? rdp(9007, 188409, 6);
		}

		public static string hZ()
		{
			return CachedStrings[9008] ?? rdp(9008, 188415, 6);
		}

		public static string hz()
		{
			return CachedStrings[9009] ?? rdp(9009, 188421, 6);
		}

		public static string IA()
		{
			return CachedStrings[9010] ?? rdp(9010, 188427, 6);
		}

		public static string Ia()
		{
			return CachedStrings[9011] ?? rdp(9011, 188433, 6);
		}

		public static string IB()
		{
			return CachedStrings[9012] ?? rdp(9012, 188439, 6);
		}

		public static string Ib()
		{
			return CachedStrings[9013] ?? rdp(9013, 188445, 6);
		}

		public static string IC()
		{
			return CachedStrings[9014] ?? rdp(9014, 188451, 6);
		}

		public static string Ic()
		{
			return CachedStrings[9015] ?? rdp(9015, 188457, 6);
		}

		public static string ID()
		{
			return CachedStrings[9016] ?? rdp(9016, 188463, 6);
		}

		public static string Id()
		{
			return CachedStrings[9017] ?? rdp(9017, 188469, 6);
		}

		public static string IE()
		{
			return CachedStrings[9018] ?? rdp(9018, 188475, 6);
		}

		public static string Ie()
		{
			return CachedStrings[9019] ?? rdp(9019, 188481, 6);
		}

		public static string IF()
		{
			return CachedStrings[9020] ?? rdp(9020, 188487, 6);
		}

		public static string If()
		{
			return CachedStrings[9021] ?? rdp(9021, 188493, 6);
		}

		public static string IG()
		{
			return CachedStrings[9022] ?? rdp(9022, 188499, 6);
		}

		public static string Ig()
		{
			return CachedStrings[9023] ?? rdp(9023, 188505, 6);
		}

		public static string IH()
		{
			return CachedStrings[9024] ?? rdp(9024, 188511, 6);
		}

		public static string Ih()
		{
			return CachedStrings[9025] ?? rdp(9025, 188517, 6);
		}

		public static string II()
		{
			return CachedStrings[9026] ?? rdp(9026, 188523, 6);
		}

		public static string Ii()
		{
			return CachedStrings[9027] ?? rdp(9027, 188529, 6);
		}

		public static string IJ()
		{
			return CachedStrings[9028] ?? rdp(9028, 188535, 6);
		}

		public static string CB()
		{
			return CachedStrings[9029] ?? rdp(9029, 188541, 6);
		}

		public static string Ij()
		{
			return CachedStrings[9030] ?? rdp(9030, 188547, 6);
		}

		public static string IK()
		{
			return CachedStrings[9031] ?? rdp(9031, 188553, 6);
		}

		public static string Ik()
		{
			return CachedStrings[9032] ?? rdp(9032, 188559, 6);
		}

		public static string Il()
		{
			return CachedStrings[9033] ?? rdp(9033, 188565, 6);
		}

		public static string IL()
		{
			return CachedStrings[9034] ?? rdp(9034, 188571, 6);
		}

		public static string IM()
		{
			return CachedStrings[9035] ?? rdp(9035, 188577, 6);
		}

		public static string Im()
		{
			return CachedStrings[9036] ?? rdp(9036, 188583, 6);
		}

		public static string IN()
		{
			return CachedStrings[9037] ?? rdp(9037, 188589, 6);
		}

		public static string In()
		{
			return CachedStrings[9038] ?? rdp(9038, 188595, 6);
		}

		public static string IO()
		{
			return CachedStrings[9039] ?? rdp(9039, 188601, 6);
		}

		public static string Io()
		{
			return CachedStrings[9040] ?? rdp(9040, 188607, 6);
		}

		public static string IP()
		{
			return CachedStrings[9041] ?? rdp(9041, 188613, 6);
		}

		public static string Iq()
		{
			return CachedStrings[9042] ?? rdp(9042, 188619, 6);
		}

		public static string IR()
		{
			return CachedStrings[9043] ?? rdp(9043, 188625, 6);
		}

		public static string Ir()
		{
			return CachedStrings[9044] ?? rdp(9044, 188631, 6);
		}

		public static string FF()
		{
			return CachedStrings[9045] ?? rdp(9045, 188637, 6);
		}

		public static string Ff()
		{
			return CachedStrings[9046] ?? rdp(9046, 188643, 6);
		}

		public static string FG()
		{
			return CachedStrings[9047] ?? rdp(9047, 188649, 6);
		}

		public static string FA()
		{
			return CachedStrings[9048] ?? rdp(9048, 188655, 6);
		}

		public static string FH()
		{
			return CachedStrings[9049] ?? rdp(9049, 188661, 6);
		}

		public static string FI()
		{
			return CachedStrings[9050] ?? rdp(9050, 188667, 6);
		}

		public static string Fi()
		{
			return CachedStrings[9051] ?? rdp(9051, 188673, 6);
		}

		public static string Fj()
		{
			return CachedStrings[9052] ?? rdp(9052, 188679, 6);
		}

		public static string FK()
		{
			return CachedStrings[9053] ?? rdp(9053, 188685, 6);
		}

		public static string Fk()
		{
			return CachedStrings[9054] ?? rdp(9054, 188691, 6);
		}

		public static string FL()
		{
			return CachedStrings[9055] ?? rdp(9055, 188697, 6);
		}

		public static string Fl()
		{
			return CachedStrings[9056] ?? rdp(9056, 188703, 6);
		}

		public static string FM()
		{
			return CachedStrings[9057] ?? rdp(9057, 188709, 6);
		}

		public static string Fm()
		{
			return CachedStrings[9058] ?? rdp(9058, 188715, 6);
		}

		public static string FN()
		{
			return CachedStrings[9059] ?? rdp(9059, 188721, 6);
		}

		public static string Fn()
		{
			return CachedStrings[9060] ?? rdp(9060, 188727, 6);
		}

		public static string FO()
		{
			return CachedStrings[9061] ?? rdp(9061, 188733, 6);
		}

		public static string Fo()
		{
			return CachedStrings[9062] ?? rdp(9062, 188739, 6);
		}

		public static string FP()
		{
			return CachedStrings[9063] ?? rdp(9063, 188745, 6);
		}

		public static string Fp()
		{
			return CachedStrings[9064] ?? rdp(9064, 188751, 6);
		}

		public static string FQ()
		{
			return CachedStrings[9065] ?? rdp(9065, 188757, 6);
		}

		public static string Fq()
		{
			return CachedStrings[9066] ?? rdp(9066, 188763, 6);
		}

		public static string FR()
		{
			return CachedStrings[9067] ?? rdp(9067, 188769, 6);
		}

		public static string Fx()
		{
			return CachedStrings[9068] ?? rdp(9068, 188775, 6);
		}

		public static string FY()
		{
			return CachedStrings[9069] ?? rdp(9069, 188781, 6);
		}

		public static string Fy()
		{
			return CachedStrings[9070] ?? rdp(9070, 188787, 6);
		}

		public static string FZ()
		{
			return CachedStrings[9071] ?? rdp(9071, 188793, 6);
		}

		public static string Fz()
		{
			return CachedStrings[9072] ?? rdp(9072, 188799, 6);
		}

		public static string fA()
		{
			return CachedStrings[9073] ?? rdp(9073, 188805, 6);
		}

		public static string fD()
		{
			return CachedStrings[9074] ?? rdp(9074, 188811, 6);
		}

		public static string fd()
		{
			return CachedStrings[9075] ?? rdp(9075, 188817, 6);
		}

		public static string fE()
		{
			return CachedStrings[9076] ?? rdp(9076, 188823, 6);
		}

		public static string fe()
		{
			return CachedStrings[9077] ?? rdp(9077, 188829, 6);
		}

		public static string fF()
		{
			return CachedStrings[9078] ?? rdp(9078, 188835, 6);
		}

		public static string ff()
		{
			return CachedStrings[9079] ?? rdp(9079, 188841, 6);
		}

		public static string fG()
		{
			return CachedStrings[9080] ?? rdp(9080, 188847, 6);
		}

		public static string dW()
		{
			return CachedStrings[9081] ?? rdp(9081, 188853, 6);
		}

		public static string fg()
		{
			return CachedStrings[9082] ?? rdp(9082, 188859, 6);
		}

		public static string fh()
		{
			return CachedStrings[9083] ?? rdp(9083, 188865, 6);
		}

		public static string fI()
		{
			return CachedStrings[9084] ?? rdp(9084, 188871, 6);
		}

		public static string fi()
		{
			return CachedStrings[9085] ?? rdp(9085, 188877, 6);
		}

		public static string fJ()
		{
			return CachedStrings[9086] ?? rdp(9086, 188883, 6);
		}

		public static string fj()
		{
			return CachedStrings[9087] ?? rdp(9087, 188889, 6);
		}

		public static string fK()
		{
			return CachedStrings[9088] ?? rdp(9088, 188895, 6);
		}

		public static string fk()
		{
			return CachedStrings[9089] ?? rdp(9089, 188901, 6);
		}

		public static string fL()
		{
			return CachedStrings[9090] ?? rdp(9090, 188907, 6);
		}

		public static string fl()
		{
			return CachedStrings[9091] ?? rdp(9091, 188913, 6);
		}

		public static string fM()
		{
			return CachedStrings[9092] ?? rdp(9092, 188919, 6);
		}

		public static string fm()
		{
			return CachedStrings[9093] ?? rdp(9093, 188925, 6);
		}

		public static string fN()
		{
			return CachedStrings[9094] ?? rdp(9094, 188931, 6);
		}

		public static string fn()
		{
			return CachedStrings[9095] ?? rdp(9095, 188937, 6);
		}

		public static string fO()
		{
			return CachedStrings[9096] ?? rdp(9096, 188943, 6);
		}

		public static string fo()
		{
			return CachedStrings[9097] ?? rdp(9097, 188949, 6);
		}

		public static string fP()
		{
			return CachedStrings[9098] ?? rdp(9098, 188955, 6);
		}

		public static string CoreBuildingKind()
		{
			return CachedStrings[9099] ?? rdp(9099, 188961, 6);
		}

		public static string MenuFirstOption()
		{
			return CachedStrings[9100] ?? rdp(9100, 188967, 6);
		}

		public static string MenuSecondOption()
		{
			return CachedStrings[9101] ?? rdp(9101, 188973, 6);
		}

		public static string MenuThirdOption()
		{
			return CachedStrings[9102] ?? rdp(9102, 188979, 6);
		}

		public static string MenuFourthOption()
		{
			return CachedStrings[9103] ?? rdp(9103, 188985, 6);
		}

		public static string MenuFifthOption()
		{
			return CachedStrings[9104] ?? rdp(9104, 188991, 6);
		}

		public static string RunSecondOption()
		{
			return CachedStrings[9105] ?? rdp(9105, 188997, 6);
		}

		public static string RunThirdOption()
		{
			return CachedStrings[9106] ?? rdp(9106, 189003, 6);
		}

		public static string ShopSecondOption()
		{
			return CachedStrings[9107] ?? rdp(9107, 189009, 6);
		}

		public static string ShopThirdOption()
		{
			return CachedStrings[9108] ?? rdp(9108, 189015, 6);
		}

		public static string LoginRequiredMessage()
		{
			return CachedStrings[9109] ?? rdp(9109, 189021, 6);
		}

		public static string TitlePrimaryLabel()
		{
			return CachedStrings[9110] ?? rdp(9110, 189027, 6);
		}

		public static string SharedButtonLabel1()
		{
			return CachedStrings[9111] ?? rdp(9111, 189033, 6);
		}

		public static string SharedButtonLabel2()
		{
			return CachedStrings[9112] ?? rdp(9112, 189039, 6);
		}

		public static string SharedButtonLabel3()
		{
			return CachedStrings[9113] ?? rdp(9113, 189045, 6);
		}

		public static string ExtendedPrimaryLabel()
		{
			return CachedStrings[9114] ?? rdp(9114, 189051, 6);
		}

		public static string ExtendedSecondLabel()
		{
			return CachedStrings[9115] ?? rdp(9115, 189057, 6);
		}

		public static string ExtendedThirdLabel()
		{
			return CachedStrings[9116] ?? rdp(9116, 189063, 6);
		}

		public static string OnlineSessionStarted()
		{
			return CachedStrings[9117] ?? rdp(9117, 189069, 6);
		}

		public static string OfflineSessionPrefix()
		{
			return CachedStrings[9118] ?? rdp(9118, 189075, 6);
		}

		public static string OfflineSessionSuffix()
		{
			return CachedStrings[9119] ?? rdp(9119, 189081, 6);
		}

		public static string DefaultSessionName()
		{
			return CachedStrings[9120] ?? rdp(9120, 189087, 6);
		}

		public static string LevelStartedMessage()
		{
			return CachedStrings[9121] ?? rdp(9121, 189093, 6);
		}

		public static string CustomMapLoadedPrefix()
		{
			return CachedStrings[9122] ?? rdp(9122, 189099, 6);
		}

		public static string DefaultCaption()
		{
			return CachedStrings[9123] ?? rdp(9123, 189105, 6);
		}

		public static string BlankMapMessage()
		{
			return CachedStrings[9124] ?? rdp(9124, 189111, 6);
		}

		public static string LoadingStepMessage()
		{
			return CachedStrings[9125] ?? rdp(9125, 189117, 6);
		}

		public static string NotConnectedStatus()
		{
			return CachedStrings[9126] ?? rdp(9126, 189123, 6);
		}

		public static string JoiningLocalMessage()
		{
			return CachedStrings[9127] ?? rdp(9127, 189129, 6);
		}

		public static string JoinedLocalMessage()
		{
			return CachedStrings[9128] ?? rdp(9128, 189135, 6);
		}

		public static string JoiningHostedMessage()
		{
			return CachedStrings[9129] ?? rdp(9129, 189141, 6);
		}

		public static string JoinedHostedMessage()
		{
			return CachedStrings[9130] ?? rdp(9130, 189147, 6);
		}

		public static string StartLabel()
		{
			return CachedStrings[9131] ?? rdp(9131, 189153, 6);
		}

		public static string CharacterLoginRequiredMessage()
		{
			return CachedStrings[9132] ?? rdp(9132, 189159, 6);
		}

		public static string CustomMapOption1()
		{
			return CachedStrings[9133] ?? rdp(9133, 189165, 6);
		}

		public static string CustomMapOption2()
		{
			return CachedStrings[9134] ?? rdp(9134, 189171, 6);
		}

		public static string CustomMapOption3()
		{
			return CachedStrings[9135] ?? rdp(9135, 189177, 6);
		}

		public static string CustomMapOption4()
		{
			return CachedStrings[9136] ?? rdp(9136, 189183, 6);
		}

		public static string CustomMapOption5()
		{
			return CachedStrings[9137] ?? rdp(9137, 189189, 6);
		}

		public static string CustomMapOption6()
		{
			return CachedStrings[9138] ?? rdp(9138, 189195, 6);
		}

		public static string CustomMapOption7()
		{
			return CachedStrings[9139] ?? rdp(9139, 189201, 6);
		}

		public static string CustomMapOption8()
		{
			return CachedStrings[9140] ?? rdp(9140, 189207, 6);
		}

		public static string CustomMapOption9()
		{
			return CachedStrings[9141] ?? rdp(9141, 189213, 6);
		}

		public static string CustomMapOption10()
		{
			return CachedStrings[9142] ?? rdp(9142, 189219, 6);
		}

		public static string fx()
		{
			return CachedStrings[9143] ?? rdp(9143, 189225, 6);
		}

		public static string fy()
		{
			return CachedStrings[9144] ?? rdp(9144, 189231, 6);
		}

		public static string GJ()
		{
			return CachedStrings[9145] ?? rdp(9145, 189237, 6);
		}

		public static string EA()
		{
			return CachedStrings[9146] ?? rdp(9146, 189243, 6);
		}

		public static string Ea()
		{
			return CachedStrings[9147] ?? rdp(9147, 189249, 6);
		}

		public static string EB()
		{
			return CachedStrings[9148] ?? rdp(9148, 189255, 6);
		}

		public static string Eb()
		{
			return CachedStrings[9149] ?? rdp(9149, 189261, 6);
		}

		public static string EC()
		{
			return CachedStrings[9150] ?? rdp(9150, 189267, 6);
		}

		public static string Ec()
		{
			return CachedStrings[9151] ?? rdp(9151, 189273, 6);
		}

		public static string ED()
		{
			return CachedStrings[9152] ?? rdp(9152, 189279, 6);
		}

		public static string Gj()
		{
			return CachedStrings[9153] ?? rdp(9153, 189285, 6);
		}

		public static string GK()
		{
			return CachedStrings[9154] ?? rdp(9154, 189291, 6);
		}

		public static string Gk()
		{
			return CachedStrings[9155] ?? rdp(9155, 189297, 6);
		}

		public static string GL()
		{
			return CachedStrings[9156] ?? rdp(9156, 189303, 6);
		}

		public static string Gl()
		{
			return CachedStrings[9157] ?? rdp(9157, 189309, 6);
		}

		public static string GM()
		{
			return CachedStrings[9158] ?? rdp(9158, 189315, 6);
		}

		public static string Gm()
		{
			return CachedStrings[9159] ?? rdp(9159, 189321, 6);
		}

		public static string GN()
		{
			return CachedStrings[9160] ?? rdp(9160, 189327, 6);
		}

		public static string Gn()
		{
			return CachedStrings[9161] ?? rdp(9161, 189333, 6);
		}

		public static string Go()
		{
			return CachedStrings[9162] ?? rdp(9162, 189339, 6);
		}

		public static string GV()
		{
			return CachedStrings[9163] ?? rdp(9163, 189345, 6);
		}

		public static string Gv()
		{
			return CachedStrings[9164] ?? rdp(9164, 189351, 6);
		}

		public static string GP()
		{
			return CachedStrings[9165] ?? rdp(9165, 189357, 6);
		}

		public static string Gp()
		{
			return CachedStrings[9166] ?? rdp(9166, 189363, 6);
		}

		public static string aq()
		{
			return CachedStrings[9167] ?? rdp(9167, 189369, 6);
		}

		public static string GW()
		{
			return CachedStrings[9168] ?? rdp(9168, 189375, 6);
		}

		public static string Gw()
		{
			return CachedStrings[9169] ?? rdp(9169, 189381, 6);
		}

		public static string GX()
		{
			return CachedStrings[9170] ?? rdp(9170, 189387, 6);
		}

		public static string Gx()
		{
			return CachedStrings[9171] ?? rdp(9171, 189393, 6);
		}

		public static string GY()
		{
			return CachedStrings[9172] ?? rdp(9172, 189399, 6);
		}

		public static string Gr()
		{
			return CachedStrings[9173] ?? rdp(9173, 189405, 6);
		}

		public static string Gy()
		{
			return CachedStrings[9174] ?? rdp(9174, 189411, 6);
		}

		public static string GZ()
		{
			return CachedStrings[9175] ?? rdp(9175, 189417, 6);
		}

		public static string GS()
		{
			return CachedStrings[9176] ?? rdp(9176, 189423, 6);
		}

		public static string Gz()
		{
			return CachedStrings[9177] ?? rdp(9177, 189429, 6);
		}

		public static string GO()
		{
			return CachedStrings[9178] ?? rdp(9178, 189435, 6);
		}

		public static string GQ()
		{
			return CachedStrings[9179] ?? rdp(9179, 189441, 6);
		}

		public static string GU()
		{
			return CachedStrings[9180] ?? rdp(9180, 189447, 6);
		}

		public static string gA()
		{
			return CachedStrings[9181] ?? rdp(9181, 189453, 6);
		}

		public static string ga()
		{
			return CachedStrings[9182] ?? rdp(9182, 189459, 6);
		}

		public static string gB()
		{
			return CachedStrings[9183] ?? rdp(9183, 189465, 6);
		}

		public static string gb()
		{
			return CachedStrings[9184] ?? rdp(9184, 189471, 6);
		}

		public static string gC()
		{
			return CachedStrings[9185] ?? rdp(9185, 189477, 6);
		}

		public static string gc()
		{
			return CachedStrings[9186] ?? rdp(9186, 189483, 6);
		}

		public static string Gu()
		{
			return CachedStrings[9187] ?? rdp(9187, 189489, 6);
		}

		public static string gD()
		{
			return CachedStrings[9188] ?? rdp(9188, 189495, 6);
		}

		public static string gd()
		{
			return CachedStrings[9189] ?? rdp(9189, 189501, 6);
		}

		public static string gE()
		{
			return CachedStrings[9190] ?? rdp(9190, 189507, 6);
		}

		public static string ge()
		{
			return CachedStrings[9191] ?? rdp(9191, 189513, 6);
		}

		public static string gF()
		{
			return CachedStrings[9192] ?? rdp(9192, 189519, 6);
		}

		public static string gf()
		{
			return CachedStrings[9193] ?? rdp(9193, 189525, 6);
		}

		public static string Gq()
		{
			return CachedStrings[9194] ?? rdp(9194, 189531, 6);
		}

		public static string gG()
		{
			return CachedStrings[9195] ?? rdp(9195, 189537, 6);
		}

		public static string gg()
		{
			return CachedStrings[9196] ?? rdp(9196, 189543, 6);
		}

		public static string gH()
		{
			return CachedStrings[9197] ?? rdp(9197, 189549, 6);
		}

		public static string gh()
		{
			return CachedStrings[9198] ?? rdp(9198, 189555, 6);
		}

		public static string Gs()
		{
			return CachedStrings[9199] ?? rdp(9199, 189561, 6);
		}

		public static string gI()
		{
			return CachedStrings[9200] ?? rdp(9200, 189567, 6);
		}

		public static string gi()
		{
			return CachedStrings[9201] ?? rdp(9201, 189573, 6);
		}

		public static string gJ()
		{
			return CachedStrings[9202] ?? rdp(9202, 189579, 6);
		}

		public static string GT()
		{
			return CachedStrings[9203] ?? rdp(9203, 189585, 6);
		}

		public static string gj()
		{
			return CachedStrings[9204] ?? rdp(9204, 189591, 6);
		}

		public static string gK()
		{
			return CachedStrings[9205] ?? rdp(9205, 189597, 6);
		}

		public static string gl()
		{
			return CachedStrings[9206] ?? rdp(9206, 189603, 6);
		}

		public static string gk()
		{
			return CachedStrings[9207] ?? rdp(9207, 189609, 6);
		}

		public static string gM()
		{
			return CachedStrings[9208] ?? rdp(9208, 189615, 6);
		}

		public static string gm()
		{
			return CachedStrings[9209] ?? rdp(9209, 189621, 6);
		}

		public static string gL()
		{
			return CachedStrings[9210] ?? rdp(9210, 189627, 6);
		}

		public static string gN()
		{
			return CachedStrings[9211] ?? rdp(9211, 189633, 6);
		}

		public static string Gt()
		{
			return CachedStrings[9212] ?? rdp(9212, 189639, 6);
		}

		public static string gn()
		{
			return CachedStrings[9213] ?? rdp(9213, 189645, 6);
		}

		public static string gO()
		{
			return CachedStrings[9214] ?? rdp(9214, 189651, 6);
		}

		public static string go()
		{
			return CachedStrings[9215] ?? rdp(9215, 189657, 6);
		}

		public static string gP()
		{
			return CachedStrings[9216] ?? rdp(9216, 189663, 6);
		}

		public static string gp()
		{
			return CachedStrings[9217] ?? rdp(9217, 189669, 6);
		}

		public static string gQ()
		{
			return CachedStrings[9218] ?? rdp(9218, 189675, 6);
		}

		public static string gq()
		{
			return CachedStrings[9219] ?? rdp(9219, 189681, 6);
		}

		public static string gR()
		{
			return CachedStrings[9220] ?? rdp(9220, 189687, 6);
		}

		public static string gr()
		{
			return CachedStrings[9221] ?? rdp(9221, 189693, 6);
		}

		public static string gS()
		{
			return CachedStrings[9222] ?? rdp(9222, 189699, 6);
		}

		public static string gs()
		{
			return CachedStrings[9223] ?? rdp(9223, 189705, 6);
		}

		public static string gt()
		{
			return CachedStrings[9224] ?? rdp(9224, 189711, 6);
		}

		public static string gT()
		{
			return CachedStrings[9225] ?? rdp(9225, 189717, 6);
		}

		public static string gv()
		{
			return CachedStrings[9226] ?? rdp(9226, 189723, 6);
		}

		public static string gW()
		{
			return CachedStrings[9227] ?? rdp(9227, 189729, 6);
		}

		public static string gV()
		{
			return CachedStrings[9228] ?? rdp(9228, 189735, 6);
		}

		public static string gw()
		{
			return CachedStrings[9229] ?? rdp(9229, 189741, 6);
		}

		public static string gX()
		{
			return CachedStrings[9230] ?? rdp(9230, 189747, 6);
		}

		public static string gx()
		{
			return CachedStrings[9231] ?? rdp(9231, 189753, 6);
		}

		public static string gY()
		{
			return CachedStrings[9232] ?? rdp(9232, 189759, 6);
		}

		public static string gy()
		{
			return CachedStrings[9233] ?? rdp(9233, 189765, 6);
		}

		public static string gZ()
		{
			return CachedStrings[9234] ?? rdp(9234, 189771, 6);
		}

		public static string gz()
		{
			return CachedStrings[9235] ?? rdp(9235, 189777, 6);
		}

		public static string HA()
		{
			return CachedStrings[9236] ?? rdp(9236, 189783, 6);
		}

		public static string Ha()
		{
			return CachedStrings[9237] ?? rdp(9237, 189789, 6);
		}

		public static string HB()
		{
			return CachedStrings[9238] ?? rdp(9238, 189795, 6);
		}

		public static string ey()
		{
			return CachedStrings[9239] ?? rdp(9239, 189801, 6);
		}

		public static string Hb()
		{
			return CachedStrings[9240] ?? rdp(9240, 189807, 6);
		}

		public static string HC()
		{
			return CachedStrings[9241] ?? rdp(9241, 189813, 6);
		}

		public static string Hc()
		{
			return CachedStrings[9242] ?? rdp(9242, 189819, 6);
		}

		public static string HD()
		{
			return CachedStrings[9243] ?? rdp(9243, 189825, 6);
		}

		public static string Hd()
		{
			return CachedStrings[9244] ?? rdp(9244, 189831, 6);
		}

		public static string HE()
		{
			return CachedStrings[9245] ?? rdp(9245, 189837, 6);
		}

		public static string He()
		{
			return CachedStrings[9246] ?? rdp(9246, 189843, 6);
		}

		public static string HF()
		{
			return CachedStrings[9247] ?? rdp(9247, 189849, 6);
		}

		public static string ce()
		{
			return CachedStrings[9248] ?? rdp(9248, 189855, 6);
		}

		public static string Hf()
		{
			return CachedStrings[9249] ?? rdp(9249, 189861, 6);
		}

		public static string cl()
		{
			return CachedStrings[9250] ?? rdp(9250, 189867, 6);
		}

		public static string HG()
		{
			return CachedStrings[9251] ?? rdp(9251, 189873, 6);
		}

		public static string Db()
		{
			return CachedStrings[9252] ?? rdp(9252, 189879, 6);
		}

		public static string Hg()
		{
			return CachedStrings[9253] ?? rdp(9253, 189885, 6);
		}

		public static string HH()
		{
			return CachedStrings[9254] ?? rdp(9254, 189891, 6);
		}

		public static string HI()
		{
			return CachedStrings[9255] ?? rdp(9255, 189897, 6);
		}

		public static string Hh()
		{
			return CachedStrings[9256] ?? rdp(9256, 189903, 6);
		}

		public static string EK()
		{
			return CachedStrings[9257] ?? rdp(9257, 189909, 6);
		}

		public static string Hi()
		{
			return CachedStrings[9258] ?? rdp(9258, 189915, 6);
		}

		public static string cF()
		{
			return CachedStrings[9259] ?? rdp(9259, 189921, 6);
		}

		public static string HJ()
		{
			return CachedStrings[9260] ?? rdp(9260, 189927, 6);
		}

		public static string Hj()
		{
			return CachedStrings[9261] ?? rdp(9261, 189933, 6);
		}

		public static string HK()
		{
			return CachedStrings[9262] ?? rdp(9262, 189939, 6);
		}

		public static string fv()
		{
			return CachedStrings[9263] ?? rdp(9263, 189945, 6);
		}

		public static string Hk()
		{
			return CachedStrings[9264] ?? rdp(9264, 189951, 6);
		}

		public static string HL()
		{
			return CachedStrings[9265] ?? rdp(9265, 189957, 6);
		}

		public static string HM()
		{
			return CachedStrings[9266] ?? rdp(9266, 189963, 6);
		}

		public static string Hl()
		{
			return CachedStrings[9267] ?? rdp(9267, 189969, 6);
		}

		public static string Hm()
		{
			return CachedStrings[9268] ?? rdp(9268, 189975, 6);
		}

		public static string Hn()
		{
			return CachedStrings[9269] ?? rdp(9269, 189981, 6);
		}

		public static string HN()
		{
			return CachedStrings[9270] ?? rdp(9270, 189987, 6);
		}

		public static string Ho()
		{
			return CachedStrings[9271] ?? rdp(9271, 189993, 6);
		}

		public static string Hp()
		{
			return CachedStrings[9272] ?? rdp(9272, 189999, 6);
		}

		public static string HQ()
		{
			return CachedStrings[9273] ?? rdp(9273, 190005, 6);
		}

		public static string Hq()
		{
			return CachedStrings[9274] ?? rdp(9274, 190011, 6);
		}

		public static string HR()
		{
			return CachedStrings[9275] ?? rdp(9275, 190017, 6);
		}

		public static string Hr()
		{
			return CachedStrings[9276] ?? rdp(9276, 190023, 6);
		}

		public static string HS()
		{
			return CachedStrings[9277] ?? rdp(9277, 190029, 6);
		}

		public static string Hs()
		{
			return CachedStrings[9278] ?? rdp(9278, 190035, 6);
		}

		public static string HT()
		{
			return CachedStrings[9279] ?? rdp(9279, 190041, 6);
		}

		public static string HU()
		{
			return CachedStrings[9280] ?? rdp(9280, 190047, 6);
		}

		public static string Ht()
		{
			return CachedStrings[9281] ?? rdp(9281, 190053, 6);
		}

		public static string Hv()
		{
			return CachedStrings[9282] ?? rdp(9282, 190059, 6);
		}

		public static string Hw()
		{
			return CachedStrings[9283] ?? rdp(9283, 190065, 6);
		}

		public static string HX()
		{
			return CachedStrings[9284] ?? rdp(9284, 190071, 6);
		}

		public static string Hx()
		{
			return CachedStrings[9285] ?? rdp(9285, 190077, 6);
		}

		public static string HY()
		{
			return CachedStrings[9286] ?? rdp(9286, 190083, 6);
		}

		public static string Hy()
		{
			return CachedStrings[9287] ?? rdp(9287, 190089, 6);
		}

		public static string HZ()
		{
			return CachedStrings[9288] ?? rdp(9288, 190095, 6);
		}

		public static string Hz()
		{
			return CachedStrings[9289] ?? rdp(9289, 190101, 6);
		}

		public static string hA()
		{
			return CachedStrings[9290] ?? rdp(9290, 190107, 6);
		}

		public static string ha()
		{
			return CachedStrings[9291] ?? rdp(9291, 190113, 6);
		}

		public static string hB()
		{
			return CachedStrings[9292] ?? rdp(9292, 190119, 6);
		}

		public static string hb()
		{
			return CachedStrings[9293] ?? rdp(9293, 190125, 6);
		}

		public static string hC()
		{
			return CachedStrings[9294] ?? rdp(9294, 190131, 6);
		}

		public static string hc()
		{
			return CachedStrings[9295] ?? rdp(9295, 190137, 6);
		}

		public static string hD()
		{
			return CachedStrings[9296] ?? rdp(9296, 190143, 6);
		}

		public static string hd()
		{
			return CachedStrings[9297] ?? rdp(9297, 190149, 6);
		}

		public static string hE()
		{
			return CachedStrings[9298] ?? rdp(9298, 190155, 6);
		}

		public static string he()
		{
			return CachedStrings[9299] ?? rdp(9299, 190161, 6);
		}

		public static string hF()
		{
			return CachedStrings[9300] ?? rdp(9300, 190167, 6);
		}

		public static string hf()
		{
			return CachedStrings[9301] ?? rdp(9301, 190173, 6);
		}

		public static string hG()
		{
			return CachedStrings[9302] ?? rdp(9302, 190179, 6);
		}

		public static string hg()
		{
			return CachedStrings[9303] ?? rdp(9303, 190185, 6);
		}

		public static string hH()
		{
			return CachedStrings[9304] ?? rdp(9304, 190191, 6);
		}

		public static string hh()
		{
			return CachedStrings[9305] ?? rdp(9305, 190197, 6);
		}

		public static string hI()
		{
			return CachedStrings[9306] ?? rdp(9306, 190203, 6);
		}

		public static string hi()
		{
			return CachedStrings[9307] ?? rdp(9307, 190209, 6);
		}

		public static string hJ()
		{
			return CachedStrings[9308] ?? rdp(9308, 190215, 6);
		}

		public static string hj()
		{
			return CachedStrings[9309] ?? rdp(9309, 190221, 6);
		}

		public static string hK()
		{
			return CachedStrings[9310] ?? rdp(9310, 190227, 6);
		}

		public static string hk()
		{
			return CachedStrings[9311] ?? rdp(9311, 190233, 6);
		}

		public static string hL()
		{
			return CachedStrings[9312] ?? rdp(9312, 190239, 6);
		}

		public static string hl()
		{
			return CachedStrings[9313] ?? rdp(9313, 190245, 6);
		}

		public static string hM()
		{
			return CachedStrings[9314] ?? rdp(9314, 190251, 6);
		}

		public static string hN()
		{
			return CachedStrings[9315] ?? rdp(9315, 190257, 6);
		}

		public static string hn()
		{
			return CachedStrings[9316] ?? rdp(9316, 190263, 6);
		}

		public static string hO()
		{
			return CachedStrings[9317] ?? rdp(9317, 190269, 6);
		}

		public static string ho()
		{
			return CachedStrings[9318] ?? rdp(9318, 190275, 6);
		}

		public static string hp()
		{
			return CachedStrings[9319] ?? rdp(9319, 190281, 6);
		}

		public static string hQ()
		{
			return CachedStrings[9320] ?? rdp(9320, 190287, 6);
		}

		public static string hR()
		{
			return CachedStrings[9321] ?? rdp(9321, 190293, 6);
		}

		public static string hr()
		{
			return CachedStrings[9322] ?? rdp(9322, 190299, 6);
		}

		public static string dw()
		{
			return CachedStrings[9323] ?? rdp(9323, 190305, 6);
		}

		public static string IT()
		{
			return CachedStrings[9324] ?? rdp(9324, 190311, 6);
		}

		public static string It()
		{
			return CachedStrings[9325] ?? rdp(9325, 190317, 6);
		}

		public static string IU()
		{
			return CachedStrings[9326] ?? rdp(9326, 190323, 6);
		}

		public static string Iu()
		{
			return CachedStrings[9327] ?? rdp(9327, 190329, 6);
		}

		public static string IV()
		{
			return CachedStrings[9328] ?? rdp(9328, 190335, 6);
		}

		public static string Iv()
		{
			return CachedStrings[9329] ?? rdp(9329, 190341, 6);
		}

		public static string IW()
		{
			return CachedStrings[9330] ?? rdp(9330, 190347, 6);
		}

		public static string Iw()
		{
			return CachedStrings[9331] ?? rdp(9331, 190353, 6);
		}

		public static string IX()
		{
			return CachedStrings[9332] ?? rdp(9332, 190359, 6);
		}

		public static string Ix()
		{
			return CachedStrings[9333] ?? rdp(9333, 190365, 6);
		}

		public static string IY()
		{
			return CachedStrings[9334] ?? rdp(9334, 190371, 6);
		}

		public static string Iy()
		{
			return CachedStrings[9335] ?? rdp(9335, 190377, 6);
		}

		public static string IZ()
		{
			return CachedStrings[9336] ?? rdp(9336, 190383, 6);
		}

		public static string Iz()
		{
			return CachedStrings[9337] ?? rdp(9337, 190389, 6);
		}

		public static string iA()
		{
			return CachedStrings[9338] ?? rdp(9338, 190395, 6);
		}

		public static string ia()
		{
			return CachedStrings[9339] ?? rdp(9339, 190401, 6);
		}

		public static string iB()
		{
			return CachedStrings[9340] ?? rdp(9340, 190407, 6);
		}

		public static string ib()
		{
			return CachedStrings[9341] ?? rdp(9341, 190413, 6);
		}

		public static string iC()
		{
			return CachedStrings[9342] ?? rdp(9342, 190419, 6);
		}

		public static string ic()
		{
			return CachedStrings[9343] ?? rdp(9343, 190425, 6);
		}

		public static string iD()
		{
			return CachedStrings[9344] ?? rdp(9344, 190431, 6);
		}

		public static string id()
		{
			return CachedStrings[9345] ?? rdp(9345, 190437, 6);
		}

		public static string iE()
		{
			return CachedStrings[9346] ?? rdp(9346, 190443, 6);
		}

		public static string ie()
		{
			return CachedStrings[9347] ?? rdp(9347, 190449, 6);
		}

		public static string iF()
		{
			return CachedStrings[9348] ?? rdp(9348, 190455, 6);
		}

		public static string @if()
		{
			return CachedStrings[9349] ?? rdp(9349, 190461, 6);
		}

		public static string iG()
		{
			return CachedStrings[9350] ?? rdp(9350, 190467, 6);
		}

		public static string ig()
		{
			return CachedStrings[9351] ?? rdp(9351, 190473, 6);
		}

		public static string iH()
		{
			return CachedStrings[9352] ?? rdp(9352, 190479, 6);
		}

		public static string ih()
		{
			return CachedStrings[9353] ?? rdp(9353, 190485, 6);
		}

		public static string iI()
		{
			return CachedStrings[9354] ?? rdp(9354, 190491, 6);
		}

		public static string ii()
		{
			return CachedStrings[9355] ?? rdp(9355, 190497, 6);
		}

		public static string iJ()
		{
			return CachedStrings[9356] ?? rdp(9356, 190503, 6);
		}

		public static string ij()
		{
			return CachedStrings[9357] ?? rdp(9357, 190509, 6);
		}

		public static string iK()
		{
			return CachedStrings[9358] ?? rdp(9358, 190515, 6);
		}

		public static string dT()
		{
			return CachedStrings[9359] ?? rdp(9359, 190521, 6);
		}

		public static string iL()
		{
			return CachedStrings[9360] ?? rdp(9360, 190527, 6);
		}

		public static string il()
		{
			return CachedStrings[9361] ?? rdp(9361, 190533, 6);
		}

		public static string iM()
		{
			return CachedStrings[9362] ?? rdp(9362, 190539, 6);
		}

		public static string iN()
		{
			return CachedStrings[9363] ?? rdp(9363, 190545, 6);
		}

		public static string @in()
		{
			return CachedStrings[9364] ?? rdp(9364, 190551, 6);
		}

		public static string im()
		{
			return CachedStrings[9365] ?? rdp(9365, 190557, 6);
		}

		public static string Ei()
		{
			return CachedStrings[9366] ?? rdp(9366, 190563, 6);
		}

		public static string io()
		{
			return CachedStrings[9367] ?? rdp(9367, 190569, 6);
		}

		public static string iP()
		{
			return CachedStrings[9368] ?? rdp(9368, 190575, 6);
		}

		public static string iQ()
		{
			return CachedStrings[9369] ?? rdp(9369, 190581, 6);
		}

		public static string ip()
		{
			return CachedStrings[9370] ?? rdp(9370, 190587, 6);
		}

		public static string iq()
		{
			return CachedStrings[9371] ?? rdp(9371, 190593, 6);
		}

		public static string iR()
		{
			return CachedStrings[9372] ?? rdp(9372, 190599, 6);
		}

		public static string ir()
		{
			return CachedStrings[9373] ?? rdp(9373, 190605, 6);
		}

		public static string iS()
		{
			return CachedStrings[9374] ?? rdp(9374, 190611, 6);
		}

		public static string @is()
		{
			return CachedStrings[9375] ?? rdp(9375, 190617, 6);
		}

		public static string iT()
		{
			return CachedStrings[9376] ?? rdp(9376, 190623, 6);
		}

		public static string it()
		{
			return CachedStrings[9377] ?? rdp(9377, 190629, 6);
		}

		public static string iU()
		{
			return CachedStrings[9378] ?? rdp(9378, 190635, 6);
		}

		public static string iu()
		{
			return CachedStrings[9379] ?? rdp(9379, 190641, 6);
		}

		public static string iW()
		{
			return CachedStrings[9380] ?? rdp(9380, 190647, 6);
		}

		public static string iv()
		{
			return CachedStrings[9381] ?? rdp(9381, 190653, 6);
		}

		public static string iw()
		{
			return CachedStrings[9382] ?? rdp(9382, 190659, 6);
		}

		public static string iX()
		{
			return CachedStrings[9383] ?? rdp(9383, 190665, 6);
		}

		public static string ix()
		{
			return CachedStrings[9384] ?? rdp(9384, 190671, 6);
		}

		public static string iY()
		{
			return CachedStrings[9385] ?? rdp(9385, 190677, 6);
		}

		public static string iy()
		{
			return CachedStrings[9386] ?? rdp(9386, 190683, 6);
		}

		public static string iZ()
		{
			return CachedStrings[9387] ?? rdp(9387, 190689, 6);
		}

		public static string iz()
		{
			return CachedStrings[9388] ?? rdp(9388, 190695, 6);
		}

		public static string JA()
		{
			return CachedStrings[9389] ?? rdp(9389, 190701, 6);
		}

		public static string Ja()
		{
			return CachedStrings[9390] ?? rdp(9390, 190707, 6);
		}

		public static string JB()
		{
			return CachedStrings[9391] ?? rdp(9391, 190713, 6);
		}

		public static string JC()
		{
			return CachedStrings[9392] ?? rdp(9392, 190719, 6);
		}

		public static string Jb()
		{
			return CachedStrings[9393] ?? rdp(9393, 190725, 6);
		}

		public static string Jc()
		{
			return CachedStrings[9394] ?? rdp(9394, 190731, 6);
		}

		public static string JD()
		{
			return CachedStrings[9395] ?? rdp(9395, 190737, 6);
		}

		public static string Jd()
		{
			return CachedStrings[9396] ?? rdp(9396, 190743, 6);
		}

		public static string JE()
		{
			return CachedStrings[9397] ?? rdp(9397, 190749, 6);
		}

		public static string Je()
		{
			return CachedStrings[9398] ?? rdp(9398, 190755, 6);
		}

		public static string JF()
		{
			return CachedStrings[9399] ?? rdp(9399, 190761, 6);
		}

		public static string Jf()
		{
			return CachedStrings[9400] ?? rdp(9400, 190767, 6);
		}

		public static string JG()
		{
			return CachedStrings[9401] ?? rdp(9401, 190773, 6);
		}

		public static string Jg()
		{
			return CachedStrings[9402] ?? rdp(9402, 190779, 6);
		}

		public static string JH()
		{
			return CachedStrings[9403] ?? rdp(9403, 190785, 6);
		}

		public static string Jh()
		{
			return CachedStrings[9404] ?? rdp(9404, 190791, 6);
		}

		public static string JI()
		{
			return CachedStrings[9405] ?? rdp(9405, 190797, 6);
		}

		public static string Ji()
		{
			return CachedStrings[9406] ?? rdp(9406, 190803, 6);
		}

		public static string JJ()
		{
			return CachedStrings[9407] ?? rdp(9407, 190809, 6);
		}

		public static string Jj()
		{
			return CachedStrings[9408] ?? rdp(9408, 190815, 6);
		}

		public static string DefaultItemName()
		{
			return CachedStrings[9409] ?? rdp(9409, 190821, 6);
		}

		public static string BiomeShiftIce()
		{
			return CachedStrings[9410] ?? rdp(9410, 190827, 6);
		}

		public static string BiomeShiftDesert()
		{
			return CachedStrings[9411] ?? rdp(9411, 190833, 6);
		}

		public static string BiomeShiftLava()
		{
			return CachedStrings[9412] ?? rdp(9412, 190839, 6);
		}

		public static string BiomeBannerIce()
		{
			return CachedStrings[9413] ?? rdp(9413, 190845, 6);
		}

		public static string BiomeBannerDesert()
		{
			return CachedStrings[9414] ?? rdp(9414, 190851, 6);
		}

		public static string BiomeBannerLava()
		{
			return CachedStrings[9415] ?? rdp(9415, 190857, 6);
		}

		public static string dz()
		{
			return CachedStrings[9416] ?? rdp(9416, 190863, 6);
		}

		public static string dg()
		{
			return CachedStrings[9417] ?? rdp(9417, 190869, 6);
		}

		public static string dH()
		{
			return CachedStrings[9418] ?? rdp(9418, 190875, 6);
		}

		public static string di()
		{
			return CachedStrings[9419] ?? rdp(9419, 190881, 6);
		}

		public static string dJ()
		{
			return CachedStrings[9420] ?? rdp(9420, 190887, 6);
		}

		public static string dL()
		{
			return CachedStrings[9421] ?? rdp(9421, 190893, 6);
		}

		public static string dj()
		{
			return CachedStrings[9422] ?? rdp(9422, 190899, 6);
		}

		public static string dK()
		{
			return CachedStrings[9423] ?? rdp(9423, 190905, 6);
		}

		public static string dh()
		{
			return CachedStrings[9424] ?? rdp(9424, 190911, 6);
		}

		public static string dk()
		{
			return CachedStrings[9425] ?? rdp(9425, 190917, 6);
		}

		public static string dl()
		{
			return CachedStrings[9426] ?? rdp(9426, 190923, 6);
		}

		public static string dI()
		{
			return CachedStrings[9427] ?? rdp(9427, 190929, 6);
		}

		public static string dO()
		{
			return CachedStrings[9428] ?? rdp(9428, 190935, 6);
		}

		public static string @do()
		{
			return CachedStrings[9429] ?? rdp(9429, 190941, 6);
		}

		public static string dm()
		{
			return CachedStrings[9430] ?? rdp(9430, 190947, 6);
		}

		public static string dN()
		{
			return CachedStrings[9431] ?? rdp(9431, 190953, 6);
		}

		public static string dn()
		{
			return CachedStrings[9432] ?? rdp(9432, 190959, 6);
		}

		public static string dP()
		{
			return CachedStrings[9433] ?? rdp(9433, 190965, 6);
		}

		public static string dp()
		{
			return CachedStrings[9434] ?? rdp(9434, 190971, 6);
		}

		public static string dQ()
		{
			return CachedStrings[9435] ?? rdp(9435, 190977, 6);
		}

		public static string dR()
		{
			return CachedStrings[9436] ?? rdp(9436, 190983, 6);
		}

		public static string dr()
		{
			return CachedStrings[9437] ?? rdp(9437, 190989, 6);
		}

		public static string dq()
		{
			return CachedStrings[9438] ?? rdp(9438, 190995, 6);
		}

		public static string dS()
		{
			return CachedStrings[9439] ?? rdp(9439, 191001, 6);
		}

		public static string ds()
		{
			return CachedStrings[9440] ?? rdp(9440, 191007, 6);
		}

		public static string dt()
		{
			return CachedStrings[9441] ?? rdp(9441, 191013, 6);
		}

		public static string dU()
		{
			return CachedStrings[9442] ?? rdp(9442, 191019, 6);
		}

		public static string du()
		{
			return CachedStrings[9443] ?? rdp(9443, 191025, 6);
		}

		public static string dV()
		{
			return CachedStrings[9444] ?? rdp(9444, 191031, 6);
		}

		public static string dv()
		{
			return CachedStrings[9445] ?? rdp(9445, 191037, 6);
		}

		public static string dX()
		{
			return CachedStrings[9446] ?? rdp(9446, 191043, 6);
		}

		public static string dx()
		{
			return CachedStrings[9447] ?? rdp(9447, 191049, 6);
		}

		public static string dY()
		{
			return CachedStrings[9448] ?? rdp(9448, 191055, 6);
		}

		public static string dy()
		{
			return CachedStrings[9449] ?? rdp(9449, 191061, 6);
		}

		public static string dZ()
		{
			return CachedStrings[9450] ?? rdp(9450, 191067, 6);
		}

		public static string LivesLabel()
		{
			return CachedStrings[9451] ?? rdp(9451, 191073, 6);
		}

		public static string BannerDefaultSubtitle()
		{
			return CachedStrings[9452] ?? rdp(9452, 191079, 6);
		}

		public static string UnknownItemPrefix()
		{
			return CachedStrings[9453] ?? rdp(9453, 191085, 6);
		}

		public static string ItemOpenedPrefix()
		{
			return CachedStrings[9454] ?? rdp(9454, 191091, 6);
		}

		public static string ItemOpenedSuffix()
		{
			return CachedStrings[9455] ?? rdp(9455, 191097, 6);
		}

		public static string LevelBonusPrefix()
		{
			return CachedStrings[9456] ?? rdp(9456, 191103, 6);
		}

		public static string LevelBonusSuffix()
		{
			return CachedStrings[9457] ?? rdp(9457, 191109, 6);
		}

		public static string XpSuffix()
		{
			return CachedStrings[9458] ?? rdp(9458, 191115, 6);
		}

		public static string ActionLockedMessage()
		{
			return CachedStrings[9459] ?? rdp(9459, 191121, 6);
		}

		public static string NotEnoughGoldMessage()
		{
			return CachedStrings[9460] ?? rdp(9460, 191127, 6);
		}

		public static string SkillPointsPurchasedMessage()
		{
			return CachedStrings[9461] ?? rdp(9461, 191133, 6);
		}

		public static string TargetLostMessage()
		{
			return CachedStrings[9462] ?? rdp(9462, 191139, 6);
		}

		public static string BonusItemMessage()
		{
			return CachedStrings[9463] ?? rdp(9463, 191145, 6);
		}

		public static string BonusItemTitlePrefix()
		{
			return CachedStrings[9464] ?? rdp(9464, 191151, 6);
		}

		public static string BonusItemSubtitle()
		{
			return CachedStrings[9465] ?? rdp(9465, 191157, 6);
		}

		public static string ShockwaveTitlePrefix()
		{
			return CachedStrings[9466] ?? rdp(9466, 191163, 6);
		}

		public static string CoordinateSeparator()
		{
			return CachedStrings[9467] ?? rdp(9467, 191169, 6);
		}

		public static string ShockwaveSubtitle()
		{
			return CachedStrings[9468] ?? rdp(9468, 191175, 6);
		}

		public static string PulseTitlePrefix()
		{
			return CachedStrings[9469] ?? rdp(9469, 191181, 6);
		}

		public static string PulseSubtitle()
		{
			return CachedStrings[9470] ?? rdp(9470, 191187, 6);
		}

		public static string ActiveButtonLabel()
		{
			return CachedStrings[9471] ?? rdp(9471, 191193, 6);
		}

		public static string IdleButtonLabel()
		{
			return CachedStrings[9472] ?? rdp(9472, 191199, 6);
		}

		public static string JW()
		{
			return CachedStrings[9473] ?? rdp(9473, 191205, 6);
		}

		public static string JX()
		{
			return CachedStrings[9474] ?? rdp(9474, 191211, 6);
		}

		public static string Jw()
		{
			return CachedStrings[9475] ?? rdp(9475, 191217, 6);
		}

		public static string Jx()
		{
			return CachedStrings[9476] ?? rdp(9476, 191223, 6);
		}

		public static string DT()
		{
			return CachedStrings[9477] ?? rdp(9477, 191229, 6);
		}

		public static string JY()
		{
			return CachedStrings[9478] ?? rdp(9478, 191235, 6);
		}

		public static string Jy()
		{
			return CachedStrings[9479] ?? rdp(9479, 191241, 6);
		}

		public static string bG()
		{
			return CachedStrings[9480] ?? rdp(9480, 191247, 6);
		}

		public static string Jz()
		{
			return CachedStrings[9481] ?? rdp(9481, 191253, 6);
		}

		public static string bj()
		{
			return CachedStrings[9482] ?? rdp(9482, 191259, 6);
		}

		public static string bo()
		{
			return CachedStrings[9483] ?? rdp(9483, 191265, 6);
		}

		public static string jS()
		{
			return CachedStrings[9484] ?? rdp(9484, 191271, 6);
		}

		public static string js()
		{
			return CachedStrings[9485] ?? rdp(9485, 191277, 6);
		}

		public static string jT()
		{
			return CachedStrings[9486] ?? rdp(9486, 191283, 6);
		}

		public static string jt()
		{
			return CachedStrings[9487] ?? rdp(9487, 191289, 6);
		}

		public static string jU()
		{
			return CachedStrings[9488] ?? rdp(9488, 191295, 6);
		}

		public static string ju()
		{
			return CachedStrings[9489] ?? rdp(9489, 191301, 6);
		}

		public static string jV()
		{
			return CachedStrings[9490] ?? rdp(9490, 191307, 6);
		}

		public static string jv()
		{
			return CachedStrings[9491] ?? rdp(9491, 191313, 6);
		}

		public static string jW()
		{
			return CachedStrings[9492] ?? rdp(9492, 191319, 6);
		}

		public static string jL()
		{
			return CachedStrings[9493] ?? rdp(9493, 191325, 6);
		}

		public static string jl()
		{
			return CachedStrings[9494] ?? rdp(9494, 191331, 6);
		}

		public static string jM()
		{
			return CachedStrings[9495] ?? rdp(9495, 191337, 6);
		}

		public static string jm()
		{
			return CachedStrings[9496] ?? rdp(9496, 191343, 6);
		}

		public static string jN()
		{
			return CachedStrings[9497] ?? rdp(9497, 191349, 6);
		}

		public static string jn()
		{
			return CachedStrings[9498] ?? rdp(9498, 191355, 6);
		}

		public static string jO()
		{
			return CachedStrings[9499] ?? rdp(9499, 191361, 6);
		}

		public static string jP()
		{
			return CachedStrings[9500] ?? rdp(9500, 191367, 6);
		}

		public static string jo()
		{
			return CachedStrings[9501] ?? rdp(9501, 191373, 6);
		}

		public static string jp()
		{
			return CachedStrings[9502] ?? rdp(9502, 191379, 6);
		}

		public static string jQ()
		{
			return CachedStrings[9503] ?? rdp(9503, 191385, 6);
		}

		public static string jq()
		{
			return CachedStrings[9504] ?? rdp(9504, 191391, 6);
		}

		public static string jR()
		{
			return CachedStrings[9505] ?? rdp(9505, 191397, 6);
		}

		public static string jr()
		{
			return CachedStrings[9506] ?? rdp(9506, 191403, 6);
		}

		public static string CustomMapStartedPrefix()
		{
			return CachedStrings[9507] ?? rdp(9507, 191409, 6);
		}

		public static string SessionExpiredCode()
		{
			return CachedStrings[9508] ?? rdp(9508, 191415, 6);
		}

		public static string ClientVersion()
		{
			return CachedStrings[9509] ?? rdp(9509, 191421, 6);
		}

		public static string PlusSign()
		{
			return CachedStrings[9510] ?? rdp(9510, 191427, 6);
		}

		public static string Empty()
		{
			return CachedStrings[9511] ?? rdp(9511, 191433, 6);
		}

		public static string RpSuffixHigh()
		{
			return CachedStrings[9512] ?? rdp(9512, 191439, 6);
		}

		public static string RpSuffix()
		{
			return CachedStrings[9513] ?? rdp(9513, 191445, 6);
		}

		public static string ForfeitPrefix()
		{
			return CachedStrings[9514] ?? rdp(9514, 191451, 6);
		}

		public static string RpArrow()
		{
			return CachedStrings[9515] ?? rdp(9515, 191457, 6);
		}

		public static string Separator()
		{
			return CachedStrings[9516] ?? rdp(9516, 191463, 6);
		}

		public static string Closing()
		{
			return CachedStrings[9517] ?? rdp(9517, 191469, 6);
		}

		public static string ResultPrefix()
		{
			return CachedStrings[9518] ?? rdp(9518, 191475, 6);
		}

		public static string RankedTag()
		{
			return CachedStrings[9519] ?? rdp(9519, 191481, 6);
		}

		public static string UnrankedTag()
		{
			return CachedStrings[9520] ?? rdp(9520, 191487, 6);
		}

		public static string ResultSeparator()
		{
			return CachedStrings[9521] ?? rdp(9521, 191493, 6);
		}

		public static string PromotedPrefix()
		{
			return CachedStrings[9522] ?? rdp(9522, 191499, 6);
		}

		public static string RankArrow()
		{
			return CachedStrings[9523] ?? rdp(9523, 191505, 6);
		}

		public static string DemotedPrefix()
		{
			return CachedStrings[9524] ?? rdp(9524, 191511, 6);
		}

		public static string RankedSyncFailedPrefix()
		{
			return CachedStrings[9525] ?? rdp(9525, 191517, 6);
		}

		public static string NotLoggedInMessage()
		{
			return CachedStrings[9526] ?? rdp(9526, 191523, 6);
		}

		public static string SaveFailedMessage()
		{
			return CachedStrings[9527] ?? rdp(9527, 191529, 6);
		}

		public static string CloudSaveFailedPrefix()
		{
			return CachedStrings[9528] ?? rdp(9528, 191535, 6);
		}

		public static string ErrorSeparator()
		{
			return CachedStrings[9529] ?? rdp(9529, 191541, 6);
		}

		public static string NoErrorDetail()
		{
			return CachedStrings[9530] ?? rdp(9530, 191547, 6);
		}

		public static string UnknownBiome()
		{
			return CachedStrings[9531] ?? rdp(9531, 191553, 6);
		}

		public static string NumberFormat()
		{
			return CachedStrings[9532] ?? rdp(9532, 191559, 6);
		}

		public static string BiomeSeparator()
		{
			return CachedStrings[9533] ?? rdp(9533, 191565, 6);
		}

		public static string PointsPrefix()
		{
			return CachedStrings[9534] ?? rdp(9534, 191571, 6);
		}

		public static string MessageEnd()
		{
			return CachedStrings[9535] ?? rdp(9535, 191577, 6);
		}

		public static string RankedMatchStartedPrefix()
		{
			return CachedStrings[9536] ?? rdp(9536, 191583, 6);
		}

		public static string BoostOnLabel()
		{
			return CachedStrings[9537] ?? rdp(9537, 191589, 6);
		}

		public static string BoostOffLabel()
		{
			return CachedStrings[9538] ?? rdp(9538, 191595, 6);
		}

		public static string LevelSeparator()
		{
			return CachedStrings[9539] ?? rdp(9539, 191601, 6);
		}

		public static string RankedMatchStartedSuffix()
		{
			return CachedStrings[9540] ?? rdp(9540, 191607, 6);
		}

		public static string RankedStartFailedPrefix()
		{
			return CachedStrings[9541] ?? rdp(9541, 191613, 6);
		}

		public static string RankedStartFailedSuffix()
		{
			return CachedStrings[9542] ?? rdp(9542, 191619, 6);
		}

		public static string DefaultPlayerName()
		{
			return CachedStrings[9543] ?? rdp(9543, 191625, 6);
		}

		public static string ScoreSubmittingPrefix()
		{
			return CachedStrings[9544] ?? rdp(9544, 191631, 6);
		}

		public static string ScoreSubmittingSuffix()
		{
			return CachedStrings[9545] ?? rdp(9545, 191637, 6);
		}

		public static string AccountIdPrefix()
		{
			return CachedStrings[9546] ?? rdp(9546, 191643, 6);
		}

		public static string ScoreSubmittedPrefix()
		{
			return CachedStrings[9547] ?? rdp(9547, 191649, 6);
		}

		public static string ErrorMarker()
		{
			return CachedStrings[9548] ?? rdp(9548, 191655, 6);
		}

		public static string FailureMarker()
		{
			return CachedStrings[9549] ?? rdp(9549, 191661, 6);
		}

		public static string ScoreSubmitFailedPrefix()
		{
			return CachedStrings[9550] ?? rdp(9550, 191667, 6);
		}

		public static string MenuButton1()
		{
			return CachedStrings[9551] ?? rdp(9551, 191673, 6);
		}

		public static string MenuButton2()
		{
			return CachedStrings[9552] ?? rdp(9552, 191679, 6);
		}

		public static string MenuButton3()
		{
			return CachedStrings[9553] ?? rdp(9553, 191685, 6);
		}

		public static string MenuButton4()
		{
			return CachedStrings[9554] ?? rdp(9554, 191691, 6);
		}

		public static string MenuButton5()
		{
			return CachedStrings[9555] ?? rdp(9555, 191697, 6);
		}

		public static string MenuButton6()
		{
			return CachedStrings[9556] ?? rdp(9556, 191703, 6);
		}

		public static string MenuButton7()
		{
			return CachedStrings[9557] ?? rdp(9557, 191709, 6);
		}

		public static string EventLogButton()
		{
			return CachedStrings[9558] ?? rdp(9558, 191715, 6);
		}

		public static string ButtonTextureAsset()
		{
			return CachedStrings[9559] ?? rdp(9559, 191721, 6);
		}

		public static string LogoTextureAsset()
		{
			return CachedStrings[9560] ?? rdp(9560, 191727, 6);
		}

		public static string ParticleTextureAsset()
		{
			return CachedStrings[9561] ?? rdp(9561, 191733, 6);
		}

		public static string GlowEffectAsset()
		{
			return CachedStrings[9562] ?? rdp(9562, 191739, 6);
		}

		public static string FontAsset()
		{
			return CachedStrings[9563] ?? rdp(9563, 191745, 6);
		}

		public static string HudFontAsset()
		{
			return CachedStrings[9564] ?? rdp(9564, 191751, 6);
		}

		public static string SmallFontAsset()
		{
			return CachedStrings[9565] ?? rdp(9565, 191757, 6);
		}

		public static string TreeModelAsset()
		{
			return CachedStrings[9566] ?? rdp(9566, 191763, 6);
		}

		public static string StartMapName()
		{
			return CachedStrings[9567] ?? rdp(9567, 191769, 6);
		}

		public static string HealUnavailableMessage()
		{
			return CachedStrings[9568] ?? rdp(9568, 191775, 6);
		}

		public static string UnlockPrefix()
		{
			return CachedStrings[9569] ?? rdp(9569, 191781, 6);
		}

		public static string StatChangeCommandPrefix()
		{
			return CachedStrings[9570] ?? rdp(9570, 191787, 6);
		}

		public static string StatKeySeparator()
		{
			return CachedStrings[9571] ?? rdp(9571, 191793, 6);
		}

		public static string ExcludedKind1()
		{
			return CachedStrings[9572] ?? rdp(9572, 191799, 6);
		}

		public static string ExcludedKind2()
		{
			return CachedStrings[9573] ?? rdp(9573, 191805, 6);
		}

		public static string ExcludedKind3()
		{
			return CachedStrings[9574] ?? rdp(9574, 191811, 6);
		}

		public static string StatName1()
		{
			return CachedStrings[9575] ?? rdp(9575, 191817, 6);
		}

		public static string StatName2()
		{
			return CachedStrings[9576] ?? rdp(9576, 191823, 6);
		}

		public static string StatName3()
		{
			return CachedStrings[9577] ?? rdp(9577, 191829, 6);
		}

		public static string StatName4()
		{
			return CachedStrings[9578] ?? rdp(9578, 191835, 6);
		}

		public static string StatName5()
		{
			return CachedStrings[9579] ?? rdp(9579, 191841, 6);
		}

		public static string HealerKind()
		{
			return CachedStrings[9580] ?? rdp(9580, 191847, 6);
		}

		public static string StatName6()
		{
			return CachedStrings[9581] ?? rdp(9581, 191853, 6);
		}

		public static string StatName7()
		{
			return CachedStrings[9582] ?? rdp(9582, 191859, 6);
		}

		public static string StatName8()
		{
			return CachedStrings[9583] ?? rdp(9583, 191865, 6);
		}

		public static string StatName9()
		{
			return CachedStrings[9584] ?? rdp(9584, 191871, 6);
		}

		public static string StatName10()
		{
			return CachedStrings[9585] ?? rdp(9585, 191877, 6);
		}

		public static string TrackedStat1()
		{
			return CachedStrings[9586] ?? rdp(9586, 191883, 6);
		}

		public static string TrackedStat2()
		{
			return CachedStrings[9587] ?? rdp(9587, 191889, 6);
		}

		public static string TrackedStat3()
		{
			return CachedStrings[9588] ?? rdp(9588, 191895, 6);
		}

		public static string TrackedStat4()
		{
			return CachedStrings[9589] ?? rdp(9589, 191901, 6);
		}

		public static string TrackedStat5()
		{
			return CachedStrings[9590] ?? rdp(9590, 191907, 6);
		}

		public static string TrackedStat6()
		{
			return CachedStrings[9591] ?? rdp(9591, 191913, 6);
		}

		public static string TrackedStat7()
		{
			return CachedStrings[9592] ?? rdp(9592, 191919, 6);
		}

		public static string TrackedStat8()
		{
			return CachedStrings[9593] ?? rdp(9593, 191925, 6);
		}

		public static string TrackedStat9()
		{
			return CachedStrings[9594] ?? rdp(9594, 191931, 6);
		}

		public static string SequenceStartStatus()
		{
			return CachedStrings[9595] ?? rdp(9595, 191937, 6);
		}

		public static string DefaultStepLabel()
		{
			return CachedStrings[9596] ?? rdp(9596, 191943, 6);
		}

		public static string SequenceDoneStatus()
		{
			return CachedStrings[9597] ?? rdp(9597, 191949, 6);
		}

		public static string SessionTimeoutMessage()
		{
			return CachedStrings[9598] ?? rdp(9598, 191955, 6);
		}

		public static string ProfilePlayer()
		{
			return CachedStrings[9599] ?? rdp(9599, 191961, 6);
		}

		public static string ProfileWorld()
		{
			return CachedStrings[9600] ?? rdp(9600, 191967, 6);
		}

		public static string ProfileSelection()
		{
			return CachedStrings[9601] ?? rdp(9601, 191973, 6);
		}

		public static string CountPrefix()
		{
			return CachedStrings[9602] ?? rdp(9602, 191979, 6);
		}

		public static string DecorationsSuffix()
		{
			return CachedStrings[9603] ?? rdp(9603, 191985, 6);
		}

		public static string PaintedCellsSuffix()
		{
			return CachedStrings[9604] ?? rdp(9604, 191991, 6);
		}

		public static string ProfileEntities()
		{
			return CachedStrings[9605] ?? rdp(9605, 191997, 6);
		}

		public static string ProfileEffects()
		{
			return CachedStrings[9606] ?? rdp(9606, 192003, 6);
		}

		public static string ProfileSpawner()
		{
			return CachedStrings[9607] ?? rdp(9607, 192009, 6);
		}

		public static string ProfileEncounter()
		{
			return CachedStrings[9608] ?? rdp(9608, 192015, 6);
		}

		public static string ProfileSprites()
		{
			return CachedStrings[9609] ?? rdp(9609, 192021, 6);
		}

		public static string ProfileWaves()
		{
			return CachedStrings[9610] ?? rdp(9610, 192027, 6);
		}

		public static string MusicBuildingKind()
		{
			return CachedStrings[9611] ?? rdp(9611, 192033, 6);
		}

		public static string EventBuildingKind()
		{
			return CachedStrings[9612] ?? rdp(9612, 192039, 6);
		}

		public static string BannerBuildingKind()
		{
			return CachedStrings[9613] ?? rdp(9613, 192045, 6);
		}

		public static string ActivateCommand()
		{
			return CachedStrings[9614] ?? rdp(9614, 192051, 6);
		}

		public static string InventoryFullMessage()
		{
			return CachedStrings[9615] ?? rdp(9615, 192057, 6);
		}

		public static string ItemTakenPrefix()
		{
			return CachedStrings[9616] ?? rdp(9616, 192063, 6);
		}

		public static string ItemTakenFrom()
		{
			return CachedStrings[9617] ?? rdp(9617, 192069, 6);
		}

		public static string VolumeLabel()
		{
			return CachedStrings[9618] ?? rdp(9618, 192075, 6);
		}

		public static string PercentSuffix()
		{
			return CachedStrings[9619] ?? rdp(9619, 192081, 6);
		}

		public static string MusicMutedLabel()
		{
			return CachedStrings[9620] ?? rdp(9620, 192087, 6);
		}

		public static string MusicOnLabel()
		{
			return CachedStrings[9621] ?? rdp(9621, 192093, 6);
		}

		public static string GameOverText()
		{
			return CachedStrings[9622] ?? rdp(9622, 192099, 6);
		}

		public static string LoadingTitle()
		{
			return CachedStrings[9623] ?? rdp(9623, 192105, 6);
		}

		public static string LoadingDefaultStatus()
		{
			return CachedStrings[9624] ?? rdp(9624, 192111, 6);
		}

		public static string LoadingHint()
		{
			return CachedStrings[9625] ?? rdp(9625, 192117, 6);
		}

		public static string eJ()
		{
			return CachedStrings[9626] ?? rdp(9626, 192123, 6);
		}

		public static string ej()
		{
			return CachedStrings[9627] ?? rdp(9627, 192129, 6);
		}

		public static string eK()
		{
			return CachedStrings[9628] ?? rdp(9628, 192135, 6);
		}

		public static string ek()
		{
			return CachedStrings[9629] ?? rdp(9629, 192141, 6);
		}

		public static string eL()
		{
			return CachedStrings[9630] ?? rdp(9630, 192147, 6);
		}

		public static string el()
		{
			return CachedStrings[9631] ?? rdp(9631, 192153, 6);
		}

		public static string eM()
		{
			return CachedStrings[9632] ?? rdp(9632, 192159, 6);
		}

		public static string em()
		{
			return CachedStrings[9633] ?? rdp(9633, 192165, 6);
		}

		public static string eN()
		{
			return CachedStrings[9634] ?? rdp(9634, 192171, 6);
		}

		public static string en()
		{
			return CachedStrings[9635] ?? rdp(9635, 192177, 6);
		}

		public static string eO()
		{
			return CachedStrings[9636] ?? rdp(9636, 192183, 6);
		}

		public static string eo()
		{
			return CachedStrings[9637] ?? rdp(9637, 192189, 6);
		}

		public static string eP()
		{
			return CachedStrings[9638] ?? rdp(9638, 192195, 6);
		}

		public static string ep()
		{
			return CachedStrings[9639] ?? rdp(9639, 192201, 6);
		}

		public static string eQ()
		{
			return CachedStrings[9640] ?? rdp(9640, 192207, 6);
		}

		public static string eq()
		{
			return CachedStrings[9641] ?? rdp(9641, 192213, 6);
		}

		public static string eR()
		{
			return CachedStrings[9642] ?? rdp(9642, 192219, 6);
		}

		public static string er()
		{
			return CachedStrings[9643] ?? rdp(9643, 192225, 6);
		}

		public static string eS()
		{
			return CachedStrings[9644] ?? rdp(9644, 192231, 6);
		}

		public static string es()
		{
			return CachedStrings[9645] ?? rdp(9645, 192237, 6);
		}

		public static string ew()
		{
			return CachedStrings[9646] ?? rdp(9646, 192243, 6);
		}

		public static string ex()
		{
			return CachedStrings[9647] ?? rdp(9647, 192249, 6);
		}

		public static string eX()
		{
			return CachedStrings[9648] ?? rdp(9648, 192255, 6);
		}

		public static string eY()
		{
			return CachedStrings[9649] ?? rdp(9649, 192261, 6);
		}

		public static string eZ()
		{
			return CachedStrings[9650] ?? rdp(9650, 192267, 6);
		}

		public static string ez()
		{
			return CachedStrings[9651] ?? rdp(9651, 192273, 6);
		}

		public static string Fa()
		{
			return CachedStrings[9652] ?? rdp(9652, 192279, 6);
		}

		public static string FB()
		{
			return CachedStrings[9653] ?? rdp(9653, 192285, 6);
		}

		public static string Fb()
		{
			return CachedStrings[9654] ?? rdp(9654, 192291, 6);
		}

		public static string Fc()
		{
			return CachedStrings[9655] ?? rdp(9655, 192297, 6);
		}

		public static string FC()
		{
			return CachedStrings[9656] ?? rdp(9656, 192303, 6);
		}

		public static string FD()
		{
			return CachedStrings[9657] ?? rdp(9657, 192309, 6);
		}

		public static string Fd()
		{
			return CachedStrings[9658] ?? rdp(9658, 192315, 6);
		}

		public static string FE()
		{
			return CachedStrings[9659] ?? rdp(9659, 192321, 6);
		}

		public static string Fe()
		{
			return CachedStrings[9660] ?? rdp(9660, 192327, 6);
		}

		public static string Fr()
		{
			return CachedStrings[9661] ?? rdp(9661, 192333, 6);
		}

		public static string FS()
		{
			return CachedStrings[9662] ?? rdp(9662, 192339, 6);
		}

		public static string Fs()
		{
			return CachedStrings[9663] ?? rdp(9663, 192345, 6);
		}

		public static string FT()
		{
			return CachedStrings[9664] ?? rdp(9664, 192351, 6);
		}

		public static string Ft()
		{
			return CachedStrings[9665] ?? rdp(9665, 192357, 6);
		}

		public static string Fu()
		{
			return CachedStrings[9666] ?? rdp(9666, 192363, 6);
		}

		public static string FU()
		{
			return CachedStrings[9667] ?? rdp(9667, 192369, 6);
		}

		public static string FV()
		{
			return CachedStrings[9668] ?? rdp(9668, 192375, 6);
		}

		public static string MessageTitle()
		{
			return CachedStrings[9669] ?? rdp(9669, 192381, 6);
		}

		public static string MessageSuffix()
		{
			return CachedStrings[9670] ?? rdp(9670, 192387, 6);
		}

		public static string InventoryFull()
		{
			return CachedStrings[9671] ?? rdp(9671, 192393, 6);
		}

		public static string BossWarning()
		{
			return CachedStrings[9672] ?? rdp(9672, 192399, 6);
		}

		public static string SessionLostNotice()
		{
			return CachedStrings[9673] ?? rdp(9673, 192405, 6);
		}

		public static string RankBonusPrefix()
		{
			return CachedStrings[9674] ?? rdp(9674, 192411, 6);
		}

		public static string RankBonusInfix()
		{
			return CachedStrings[9675] ?? rdp(9675, 192417, 6);
		}

		public static string RankBonusSuffix()
		{
			return CachedStrings[9676] ?? rdp(9676, 192423, 6);
		}

		public static string UnitName1()
		{
			return CachedStrings[9677] ?? rdp(9677, 192429, 6);
		}

		public static string UnitName2()
		{
			return CachedStrings[9678] ?? rdp(9678, 192435, 6);
		}

		public static string UnitName3()
		{
			return CachedStrings[9679] ?? rdp(9679, 192441, 6);
		}

		public static string UnitName4()
		{
			return CachedStrings[9680] ?? rdp(9680, 192447, 6);
		}

		public static string UnitName5()
		{
			return CachedStrings[9681] ?? rdp(9681, 192453, 6);
		}

		public static string UnitName6()
		{
			return CachedStrings[9682] ?? rdp(9682, 192459, 6);
		}

		public static string UnitName7()
		{
			return CachedStrings[9683] ?? rdp(9683, 192465, 6);
		}

		public static string UnitName8()
		{
			return CachedStrings[9684] ?? rdp(9684, 192471, 6);
		}

		public static string UnitName9()
		{
			return CachedStrings[9685] ?? rdp(9685, 192477, 6);
		}

		public static string UnitName10()
		{
			return CachedStrings[9686] ?? rdp(9686, 192483, 6);
		}

		public static string cw()
		{
			return CachedStrings[9687] ?? rdp(9687, 192489, 6);
		}

		public static string cX()
		{
			return CachedStrings[9688] ?? rdp(9688, 192495, 6);
		}

		public static string cx()
		{
			return CachedStrings[9689] ?? rdp(9689, 192501, 6);
		}

		public static string cY()
		{
			return CachedStrings[9690] ?? rdp(9690, 192507, 6);
		}

		public static string cZ()
		{
			return CachedStrings[9691] ?? rdp(9691, 192513, 6);
		}

		public static string cz()
		{
			return CachedStrings[9692] ?? rdp(9692, 192519, 6);
		}

		public static string Da()
		{
			return CachedStrings[9693] ?? rdp(9693, 192525, 6);
		}

		public static string U()
		{
			return CachedStrings[9694] ?? rdp(9694, 192531, 6);
		}

		public static string u()
		{
			return CachedStrings[9695] ?? rdp(9695, 192537, 6);
		}

		public static string V()
		{
			return CachedStrings[9696] ?? rdp(9696, 192543, 6);
		}

		public static string v()
		{
			return CachedStrings[9697] ?? rdp(9697, 192549, 6);
		}

		public static string W()
		{
			return CachedStrings[9698] ?? rdp(9698, 192555, 6);
		}

		public static string w()
		{
			return CachedStrings[9699] ?? rdp(9699, 192561, 6);
		}

		public static string X()
		{
			return CachedStrings[9700] ?? rdp(9700, 192567, 6);
		}

		public static string x()
		{
			return CachedStrings[9701] ?? rdp(9701, 192573, 6);
		}

		public static string Y()
		{
			return CachedStrings[9702] ?? rdp(9702, 192579, 6);
		}

		public static string y()
		{
			return CachedStrings[9703] ?? rdp(9703, 192585, 6);
		}

		public static string Z()
		{
			return CachedStrings[9704] ?? rdp(9704, 192591, 6);
		}

		public static string z()
		{
			return CachedStrings[9705] ?? rdp(9705, 192597, 6);
		}

		public static string aB()
		{
			return CachedStrings[9706] ?? rdp(9706, 192603, 6);
		}

		public static string aC()
		{
			return CachedStrings[9707] ?? rdp(9707, 192609, 6);
		}

		public static string ac()
		{
			return CachedStrings[9708] ?? rdp(9708, 192615, 6);
		}

		public static string ad()
		{
			return CachedStrings[9709] ?? rdp(9709, 192621, 6);
		}

		public static string aE()
		{
			return CachedStrings[9710] ?? rdp(9710, 192627, 6);
		}

		public static string aF()
		{
			return CachedStrings[9711] ?? rdp(9711, 192633, 6);
		}

		public static string af()
		{
			return CachedStrings[9712] ?? rdp(9712, 192639, 6);
		}

		public static string ag()
		{
			return CachedStrings[9713] ?? rdp(9713, 192645, 6);
		}

		public static string aH()
		{
			return CachedStrings[9714] ?? rdp(9714, 192651, 6);
		}

		public static string ah()
		{
			return CachedStrings[9715] ?? rdp(9715, 192657, 6);
		}

		public static string aI()
		{
			return CachedStrings[9716] ?? rdp(9716, 192663, 6);
		}

		public static string ai()
		{
			return CachedStrings[9717] ?? rdp(9717, 192669, 6);
		}

		public static string aJ()
		{
			return CachedStrings[9718] ?? rdp(9718, 192675, 6);
		}

		public static string aj()
		{
			return CachedStrings[9719] ?? rdp(9719, 192681, 6);
		}

		public static string aK()
		{
			return CachedStrings[9720] ?? rdp(9720, 192687, 6);
		}

		public static string ak()
		{
			return CachedStrings[9721] ?? rdp(9721, 192693, 6);
		}

		public static string aL()
		{
			return CachedStrings[9722] ?? rdp(9722, 192699, 6);
		}

		public static string al()
		{
			return CachedStrings[9723] ?? rdp(9723, 192705, 6);
		}

		public static string aM()
		{
			return CachedStrings[9724] ?? rdp(9724, 192711, 6);
		}

		public static string am()
		{
			return CachedStrings[9725] ?? rdp(9725, 192717, 6);
		}

		public static string aN()
		{
			return CachedStrings[9726] ?? rdp(9726, 192723, 6);
		}

		public static string aO()
		{
			return CachedStrings[9727] ?? rdp(9727, 192729, 6);
		}

		public static string ao()
		{
			return CachedStrings[9728] ?? rdp(9728, 192735, 6);
		}

		public static string aP()
		{
			return CachedStrings[9729] ?? rdp(9729, 192741, 6);
		}

		public static string ap()
		{
			return CachedStrings[9730] ?? rdp(9730, 192747, 6);
		}

		public static string aQ()
		{
			return CachedStrings[9731] ?? rdp(9731, 192753, 6);
		}

		public static string aR()
		{
			return CachedStrings[9732] ?? rdp(9732, 192759, 6);
		}

		public static string ar()
		{
			return CachedStrings[9733] ?? rdp(9733, 192765, 6);
		}

		public static string aS()
		{
			return CachedStrings[9734] ?? rdp(9734, 192771, 6);
		}

		public static string @as()
		{
			return CachedStrings[9735] ?? rdp(9735, 192777, 6);
		}

		public static string aT()
		{
			return CachedStrings[9736] ?? rdp(9736, 192783, 6);
		}

		public static string at()
		{
			return CachedStrings[9737] ?? rdp(9737, 192789, 6);
		}

		public static string aU()
		{
			return CachedStrings[9738] ?? rdp(9738, 192795, 6);
		}

		public static string au()
		{
			return CachedStrings[9739] ?? rdp(9739, 192801, 6);
		}

		public static string aV()
		{
			return CachedStrings[9740] ?? rdp(9740, 192807, 6);
		}

		public static string av()
		{
			return CachedStrings[9741] ?? rdp(9741, 192813, 6);
		}

		public static string aW()
		{
			return CachedStrings[9742] ?? rdp(9742, 192819, 6);
		}

		public static string aw()
		{
			return CachedStrings[9743] ?? rdp(9743, 192825, 6);
		}

		public static string aX()
		{
			return CachedStrings[9744] ?? rdp(9744, 192831, 6);
		}

		public static string ax()
		{
			return CachedStrings[9745] ?? rdp(9745, 192837, 6);
		}

		public static string SO()
		{
			return CachedStrings[9746] ?? rdp(9746, 192843, 6);
		}

		public static string SP()
		{
			return CachedStrings[9747] ?? rdp(9747, 192849, 6);
		}

		public static string Sp()
		{
			return CachedStrings[9748] ?? rdp(9748, 192855, 6);
		}

		public static string SQ()
		{
			return CachedStrings[9749] ?? rdp(9749, 192861, 6);
		}

		public static string Sq()
		{
			return CachedStrings[9750] ?? rdp(9750, 192867, 6);
		}

		public static string SR()
		{
			return CachedStrings[9751] ?? rdp(9751, 192873, 6);
		}

		public static string Sr()
		{
			return CachedStrings[9752] ?? rdp(9752, 192879, 6);
		}

		public static string SS()
		{
			return CachedStrings[9753] ?? rdp(9753, 192885, 6);
		}

		public static string Ss()
		{
			return CachedStrings[9754] ?? rdp(9754, 192891, 6);
		}

		public static string ST()
		{
			return CachedStrings[9755] ?? rdp(9755, 192897, 6);
		}

		public static string St()
		{
			return CachedStrings[9756] ?? rdp(9756, 192903, 6);
		}

		public static string SU()
		{
			return CachedStrings[9757] ?? rdp(9757, 192909, 6);
		}

		public static string Su()
		{
			return CachedStrings[9758] ?? rdp(9758, 192915, 6);
		}

		public static string SV()
		{
			return CachedStrings[9759] ?? rdp(9759, 192921, 6);
		}

		public static string Sv()
		{
			return CachedStrings[9760] ?? rdp(9760, 192927, 6);
		}

		public static string SW()
		{
			return CachedStrings[9761] ?? rdp(9761, 192933, 6);
		}

		public static string SX()
		{
			return CachedStrings[9762] ?? rdp(9762, 192939, 6);
		}

		public static string Sx()
		{
			return CachedStrings[9763] ?? rdp(9763, 192945, 6);
		}

		public static string SY()
		{
			return CachedStrings[9764] ?? rdp(9764, 192951, 6);
		}

		public static string Sy()
		{
			return CachedStrings[9765] ?? rdp(9765, 192957, 6);
		}

		public static string SZ()
		{
			return CachedStrings[9766] ?? rdp(9766, 192963, 6);
		}

		public static string sA()
		{
			return CachedStrings[9767] ?? rdp(9767, 192969, 6);
		}

		public static string sa()
		{
			return CachedStrings[9768] ?? rdp(9768, 192975, 6);
		}

		public static string sb()
		{
			return CachedStrings[9769] ?? rdp(9769, 192981, 6);
		}

		public static string sC()
		{
			return CachedStrings[9770] ?? rdp(9770, 192987, 6);
		}

		public static string sc()
		{
			return CachedStrings[9771] ?? rdp(9771, 192993, 6);
		}

		public static string sD()
		{
			return CachedStrings[9772] ?? rdp(9772, 192999, 6);
		}

		public static string sd()
		{
			return CachedStrings[9773] ?? rdp(9773, 193005, 6);
		}

		public static string sE()
		{
			return CachedStrings[9774] ?? rdp(9774, 193011, 6);
		}

		public static string se()
		{
			return CachedStrings[9775] ?? rdp(9775, 193017, 6);
		}

		public static string sF()
		{
			return CachedStrings[9776] ?? rdp(9776, 193023, 6);
		}

		public static string sf()
		{
			return CachedStrings[9777] ?? rdp(9777, 193029, 6);
		}

		public static string sG()
		{
			return CachedStrings[9778] ?? rdp(9778, 193035, 6);
		}

		public static string sg()
		{
			return CachedStrings[9779] ?? rdp(9779, 193041, 6);
		}

		public static string sH()
		{
			return CachedStrings[9780] ?? rdp(9780, 193047, 6);
		}

		public static string sh()
		{
			return CachedStrings[9781] ?? rdp(9781, 193053, 6);
		}

		public static string si()
		{
			return CachedStrings[9782] ?? rdp(9782, 193059, 6);
		}

		public static string sJ()
		{
			return CachedStrings[9783] ?? rdp(9783, 193065, 6);
		}

		public static string sj()
		{
			return CachedStrings[9784] ?? rdp(9784, 193071, 6);
		}

		public static string sk()
		{
			return CachedStrings[9785] ?? rdp(9785, 193077, 6);
		}

		public static string sL()
		{
			return CachedStrings[9786] ?? rdp(9786, 193083, 6);
		}

		public static string sl()
		{
			return CachedStrings[9787] ?? rdp(9787, 193089, 6);
		}

		public static string sm()
		{
			return CachedStrings[9788] ?? rdp(9788, 193095, 6);
		}

		public static string sN()
		{
			return CachedStrings[9789] ?? rdp(9789, 193101, 6);
		}

		public static string sn()
		{
			return CachedStrings[9790] ?? rdp(9790, 193107, 6);
		}

		public static string sO()
		{
			return CachedStrings[9791] ?? rdp(9791, 193113, 6);
		}

		public static string so()
		{
			return CachedStrings[9792] ?? rdp(9792, 193119, 6);
		}

		public static string sp()
		{
			return CachedStrings[9793] ?? rdp(9793, 193125, 6);
		}

		public static string sQ()
		{
			return CachedStrings[9794] ?? rdp(9794, 193131, 6);
		}

		public static string sq()
		{
			return CachedStrings[9795] ?? rdp(9795, 193137, 6);
		}

		public static string sR()
		{
			return CachedStrings[9796] ?? rdp(9796, 193143, 6);
		}

		public static string sr()
		{
			return CachedStrings[9797] ?? rdp(9797, 193149, 6);
		}

		public static string sS()
		{
			return CachedStrings[9798] ?? rdp(9798, 193155, 6);
		}

		public static string ss()
		{
			return CachedStrings[9799] ?? rdp(9799, 193161, 6);
		}

		public static string st()
		{
			return CachedStrings[9800] ?? rdp(9800, 193167, 6);
		}

		public static string sU()
		{
			return CachedStrings[9801] ?? rdp(9801, 193173, 6);
		}

		public static string sV()
		{
			return CachedStrings[9802] ?? rdp(9802, 193179, 6);
		}

		public static string sv()
		{
			return CachedStrings[9803] ?? rdp(9803, 193185, 6);
		}

		public static string sW()
		{
			return CachedStrings[9804] ?? rdp(9804, 193191, 6);
		}

		public static string sw()
		{
			return CachedStrings[9805] ?? rdp(9805, 193197, 6);
		}

		public static string sX()
		{
			return CachedStrings[9806] ?? rdp(9806, 193203, 6);
		}

		public static string cA()
		{
			return CachedStrings[9807] ?? rdp(9807, 193209, 6);
		}

		public static string sY()
		{
			return CachedStrings[9808] ?? rdp(9808, 193215, 6);
		}

		public static string sy()
		{
			return CachedStrings[9809] ?? rdp(9809, 193221, 6);
		}

		public static string TA()
		{
			return CachedStrings[9810] ?? rdp(9810, 193227, 6);
		}

		public static string Ta()
		{
			return CachedStrings[9811] ?? rdp(9811, 193233, 6);
		}

		public static string TB()
		{
			return CachedStrings[9812] ?? rdp(9812, 193239, 6);
		}

		public static string Tb()
		{
			return CachedStrings[9813] ?? rdp(9813, 193245, 6);
		}

		public static string TC()
		{
			return CachedStrings[9814] ?? rdp(9814, 193251, 6);
		}

		public static string Tc()
		{
			return CachedStrings[9815] ?? rdp(9815, 193257, 6);
		}

		public static string TD()
		{
			return CachedStrings[9816] ?? rdp(9816, 193263, 6);
		}

		public static string Td()
		{
			return CachedStrings[9817] ?? rdp(9817, 193269, 6);
		}

		public static string TE()
		{
			return CachedStrings[9818] ?? rdp(9818, 193275, 6);
		}

		public static string Te()
		{
			return CachedStrings[9819] ?? rdp(9819, 193281, 6);
		}

		public static string TF()
		{
			return CachedStrings[9820] ?? rdp(9820, 193287, 6);
		}

		public static string Tf()
		{
			return CachedStrings[9821] ?? rdp(9821, 193293, 6);
		}

		public static string TG()
		{
			return CachedStrings[9822] ?? rdp(9822, 193299, 6);
		}

		public static string Tg()
		{
			return CachedStrings[9823] ?? rdp(9823, 193305, 6);
		}

		public static string TH()
		{
			return CachedStrings[9824] ?? rdp(9824, 193311, 6);
		}

		public static string Th()
		{
			return CachedStrings[9825] ?? rdp(9825, 193317, 6);
		}

		public static string TI()
		{
			return CachedStrings[9826] ?? rdp(9826, 193323, 6);
		}

		public static string Ti()
		{
			return CachedStrings[9827] ?? rdp(9827, 193329, 6);
		}

		public static string TJ()
		{
			return CachedStrings[9828] ?? rdp(9828, 193335, 6);
		}

		public static string Tj()
		{
			return CachedStrings[9829] ?? rdp(9829, 193341, 6);
		}

		public static string TK()
		{
			return CachedStrings[9830] ?? rdp(9830, 193347, 6);
		}

		public static string Tk()
		{
			return CachedStrings[9831] ?? rdp(9831, 193353, 6);
		}

		public static string TL()
		{
			return CachedStrings[9832] ?? rdp(9832, 193359, 6);
		}

		public static string Tl()
		{
			return CachedStrings[9833] ?? rdp(9833, 193365, 6);
		}

		public static string TM()
		{
			return CachedStrings[9834] ?? rdp(9834, 193371, 6);
		}

		public static string Tm()
		{
			return CachedStrings[9835] ?? rdp(9835, 193377, 6);
		}

		public static string TN()
		{
			return CachedStrings[9836] ?? rdp(9836, 193383, 6);
		}

		public static string Tn()
		{
			return CachedStrings[9837] ?? rdp(9837, 193389, 6);
		}

		public static string TO()
		{
			return CachedStrings[9838] ?? rdp(9838, 193395, 6);
		}

		public static string To()
		{
			return CachedStrings[9839] ?? rdp(9839, 193401, 6);
		}

		public static string TP()
		{
			return CachedStrings[9840] ?? rdp(9840, 193407, 6);
		}

		public static string Tp()
		{
			return CachedStrings[9841] ?? rdp(9841, 193413, 6);
		}

		public static string TQ()
		{
			return CachedStrings[9842] ?? rdp(9842, 193419, 6);
		}

		public static string Tq()
		{
			return CachedStrings[9843] ?? rdp(9843, 193425, 6);
		}

		public static string TR()
		{
			return CachedStrings[9844] ?? rdp(9844, 193431, 6);
		}

		public static string Tr()
		{
			return CachedStrings[9845] ?? rdp(9845, 193437, 6);
		}

		public static string TS()
		{
			return CachedStrings[9846] ?? rdp(9846, 193443, 6);
		}

		public static string Ts()
		{
			return CachedStrings[9847] ?? rdp(9847, 193449, 6);
		}

		public static string TT()
		{
			return CachedStrings[9848] ?? rdp(9848, 193455, 6);
		}

		public static string Tt()
		{
			return CachedStrings[9849] ?? rdp(9849, 193461, 6);
		}

		public static string TU()
		{
			return CachedStrings[9850] ?? rdp(9850, 193467, 6);
		}

		public static string Tu()
		{
			return CachedStrings[9851] ?? rdp(9851, 193473, 6);
		}

		public static string TV()
		{
			return CachedStrings[9852] ?? rdp(9852, 193479, 6);
		}

		public static string Tv()
		{
			return CachedStrings[9853] ?? rdp(9853, 193485, 6);
		}

		public static string TW()
		{
			return CachedStrings[9854] ?? rdp(9854, 193491, 6);
		}

		public static string Tw()
		{
			return CachedStrings[9855] ?? rdp(9855, 193497, 6);
		}

		public static string TX()
		{
			return CachedStrings[9856] ?? rdp(9856, 193503, 6);
		}

		public static string TY()
		{
			return CachedStrings[9857] ?? rdp(9857, 193509, 6);
		}

		public static string Ty()
		{
			return CachedStrings[9858] ?? rdp(9858, 193515, 6);
		}

		public static string TZ()
		{
			return CachedStrings[9859] ?? rdp(9859, 193521, 6);
		}

		public static string tA()
		{
			return CachedStrings[9860] ?? rdp(9860, 193527, 6);
		}

		public static string ta()
		{
			return CachedStrings[9861] ?? rdp(9861, 193533, 6);
		}

		public static string tB()
		{
			return CachedStrings[9862] ?? rdp(9862, 193539, 6);
		}

		public static string tb()
		{
			return CachedStrings[9863] ?? rdp(9863, 193545, 6);
		}

		public static string tC()
		{
			return CachedStrings[9864] ?? rdp(9864, 193551, 6);
		}

		public static string tc()
		{
			return CachedStrings[9865] ?? rdp(9865, 193557, 6);
		}

		public static string tD()
		{
			return CachedStrings[9866] ?? rdp(9866, 193563, 6);
		}

		public static string td()
		{
			return CachedStrings[9867] ?? rdp(9867, 193569, 6);
		}

		public static string tE()
		{
			return CachedStrings[9868] ?? rdp(9868, 193575, 6);
		}

		public static string te()
		{
			return CachedStrings[9869] ?? rdp(9869, 193581, 6);
		}

		public static string tF()
		{
			return CachedStrings[9870] ?? rdp(9870, 193587, 6);
		}

		public static string Cy()
		{
			return CachedStrings[9871] ?? rdp(9871, 193593, 6);
		}

		public static string tf()
		{
			return CachedStrings[9872] ?? rdp(9872, 193599, 6);
		}

		public static string tG()
		{
			return CachedStrings[9873] ?? rdp(9873, 193605, 6);
		}

		public static string tg()
		{
			return CachedStrings[9874] ?? rdp(9874, 193611, 6);
		}

		public static string tH()
		{
			return CachedStrings[9875] ?? rdp(9875, 193617, 6);
		}

		public static string th()
		{
			return CachedStrings[9876] ?? rdp(9876, 193623, 6);
		}

		public static string tI()
		{
			return CachedStrings[9877] ?? rdp(9877, 193629, 6);
		}

		public static string ti()
		{
			return CachedStrings[9878] ?? rdp(9878, 193635, 6);
		}

		public static string tJ()
		{
			return CachedStrings[9879] ?? rdp(9879, 193641, 6);
		}

		public static string tj()
		{
			return CachedStrings[9880] ?? rdp(9880, 193647, 6);
		}

		public static string tK()
		{
			return CachedStrings[9881] ?? rdp(9881, 193653, 6);
		}

		public static string tk()
		{
			return CachedStrings[9882] ?? rdp(9882, 193659, 6);
		}

		public static string tL()
		{
			return CachedStrings[9883] ?? rdp(9883, 193665, 6);
		}

		public static string tl()
		{
			return CachedStrings[9884] ?? rdp(9884, 193671, 6);
		}

		public static string tM()
		{
			return CachedStrings[9885] ?? rdp(9885, 193677, 6);
		}

		public static string tm()
		{
			return CachedStrings[9886] ?? rdp(9886, 193683, 6);
		}

		public static string tN()
		{
			return CachedStrings[9887] ?? rdp(9887, 193689, 6);
		}

		public static string tO()
		{
			return CachedStrings[9888] ?? rdp(9888, 193695, 6);
		}

		public static string to()
		{
			return CachedStrings[9889] ?? rdp(9889, 193701, 6);
		}

		public static string cc()
		{
			return CachedStrings[9890] ?? rdp(9890, 193707, 6);
		}

		public static string tp()
		{
			return CachedStrings[9891] ?? rdp(9891, 193713, 6);
		}

		public static string tQ()
		{
			return CachedStrings[9892] ?? rdp(9892, 193719, 6);
		}

		public static string tR()
		{
			return CachedStrings[9893] ?? rdp(9893, 193725, 6);
		}

		public static string tr()
		{
			return CachedStrings[9894] ?? rdp(9894, 193731, 6);
		}

		public static string ts()
		{
			return CachedStrings[9895] ?? rdp(9895, 193737, 6);
		}

		public static string tT()
		{
			return CachedStrings[9896] ?? rdp(9896, 193743, 6);
		}

		public static string tt()
		{
			return CachedStrings[9897] ?? rdp(9897, 193749, 6);
		}

		public static string tU()
		{
			return CachedStrings[9898] ?? rdp(9898, 193755, 6);
		}

		public static string CX()
		{
			return CachedStrings[9899] ?? rdp(9899, 193761, 6);
		}

		public static string tu()
		{
			return CachedStrings[9900] ?? rdp(9900, 193767, 6);
		}

		public static string tV()
		{
			return CachedStrings[9901] ?? rdp(9901, 193773, 6);
		}

		public static string tv()
		{
			return CachedStrings[9902] ?? rdp(9902, 193779, 6);
		}

		public static string tW()
		{
			return CachedStrings[9903] ?? rdp(9903, 193785, 6);
		}

		public static string tw()
		{
			return CachedStrings[9904] ?? rdp(9904, 193791, 6);
		}

		public static string tX()
		{
			return CachedStrings[9905] ?? rdp(9905, 193797, 6);
		}

		public static string tY()
		{
			return CachedStrings[9906] ?? rdp(9906, 193803, 6);
		}

		public static string ty()
		{
			return CachedStrings[9907] ?? rdp(9907, 193809, 6);
		}

		public static string tZ()
		{
			return CachedStrings[9908] ?? rdp(9908, 193815, 6);
		}

		public static string tz()
		{
			return CachedStrings[9909] ?? rdp(9909, 193821, 6);
		}

		public static string UA()
		{
			return CachedStrings[9910] ?? rdp(9910, 193827, 6);
		}

		public static string Ua()
		{
			return CachedStrings[9911] ?? rdp(9911, 193833, 6);
		}

		public static string UB()
		{
			return CachedStrings[9912] ?? rdp(9912, 193839, 6);
		}

		public static string Ub()
		{
			return CachedStrings[9913] ?? rdp(9913, 193845, 6);
		}

		public static string UC()
		{
			return CachedStrings[9914] ?? rdp(9914, 193851, 6);
		}

		public static string Uc()
		{
			return CachedStrings[9915] ?? rdp(9915, 193857, 6);
		}

		public static string UD()
		{
			return CachedStrings[9916] ?? rdp(9916, 193863, 6);
		}

		public static string Ud()
		{
			return CachedStrings[9917] ?? rdp(9917, 193869, 6);
		}

		public static string UF()
		{
			return CachedStrings[9918] ?? rdp(9918, 193875, 6);
		}

		public static string Uf()
		{
			return CachedStrings[9919] ?? rdp(9919, 193881, 6);
		}

		public static string Cz()
		{
			return CachedStrings[9920] ?? rdp(9920, 193887, 6);
		}

		public static string UG()
		{
			return CachedStrings[9921] ?? rdp(9921, 193893, 6);
		}

		public static string Ug()
		{
			return CachedStrings[9922] ?? rdp(9922, 193899, 6);
		}

		public static string UH()
		{
			return CachedStrings[9923] ?? rdp(9923, 193905, 6);
		}

		public static string Uh()
		{
			return CachedStrings[9924] ?? rdp(9924, 193911, 6);
		}

		public static string UI()
		{
			return CachedStrings[9925] ?? rdp(9925, 193917, 6);
		}

		public static string Ui()
		{
			return CachedStrings[9926] ?? rdp(9926, 193923, 6);
		}

		public static string UJ()
		{
			return CachedStrings[9927] ?? rdp(9927, 193929, 6);
		}

		public static string Uj()
		{
			return CachedStrings[9928] ?? rdp(9928, 193935, 6);
		}

		public static string Uk()
		{
			return CachedStrings[9929] ?? rdp(9929, 193941, 6);
		}

		public static string UL()
		{
			return CachedStrings[9930] ?? rdp(9930, 193947, 6);
		}

		public static string UM()
		{
			return CachedStrings[9931] ?? rdp(9931, 193953, 6);
		}

		public static string Um()
		{
			return CachedStrings[9932] ?? rdp(9932, 193959, 6);
		}

		public static string Un()
		{
			return CachedStrings[9933] ?? rdp(9933, 193965, 6);
		}

		public static string UO()
		{
			return CachedStrings[9934] ?? rdp(9934, 193971, 6);
		}

		public static string Uo()
		{
			return CachedStrings[9935] ?? rdp(9935, 193977, 6);
		}

		public static string UP()
		{
			return CachedStrings[9936] ?? rdp(9936, 193983, 6);
		}

		public static string Up()
		{
			return CachedStrings[9937] ?? rdp(9937, 193989, 6);
		}

		public static string UQ()
		{
			return CachedStrings[9938] ?? rdp(9938, 193995, 6);
		}

		public static string Uq()
		{
			return CachedStrings[9939] ?? rdp(9939, 194001, 6);
		}

		public static string UR()
		{
			return CachedStrings[9940] ?? rdp(9940, 194007, 6);
		}

		public static string US()
		{
			return CachedStrings[9941] ?? rdp(9941, 194013, 6);
		}

		public static string Us()
		{
			return CachedStrings[9942] ?? rdp(9942, 194019, 6);
		}

		public static string UT()
		{
			return CachedStrings[9943] ?? rdp(9943, 194025, 6);
		}

		public static string Ut()
		{
			return CachedStrings[9944] ?? rdp(9944, 194031, 6);
		}

		public static string UU()
		{
			return CachedStrings[9945] ?? rdp(9945, 194037, 6);
		}

		public static string UV()
		{
			return CachedStrings[9946] ?? rdp(9946, 194043, 6);
		}

		public static string Uv()
		{
			return CachedStrings[9947] ?? rdp(9947, 194049, 6);
		}

		public static string UW()
		{
			return CachedStrings[9948] ?? rdp(9948, 194055, 6);
		}

		public static string Uw()
		{
			return CachedStrings[9949] ?? rdp(9949, 194061, 6);
		}

		public static string UX()
		{
			return CachedStrings[9950] ?? rdp(9950, 194067, 6);
		}

		public static string Ux()
		{
			return CachedStrings[9951] ?? rdp(9951, 194073, 6);
		}

		public static string UY()
		{
			return CachedStrings[9952] ?? rdp(9952, 194079, 6);
		}

		public static string Uy()
		{
			return CachedStrings[9953] ?? rdp(9953, 194085, 6);
		}

		public static string UZ()
		{
			return CachedStrings[9954] ?? rdp(9954, 194091, 6);
		}

		public static string Uz()
		{
			return CachedStrings[9955] ?? rdp(9955, 194097, 6);
		}

		public static string uA()
		{
			return CachedStrings[9956] ?? rdp(9956, 194103, 6);
		}

		public static string ua()
		{
			return CachedStrings[9957] ?? rdp(9957, 194109, 6);
		}

		public static string uB()
		{
			return CachedStrings[9958] ?? rdp(9958, 194115, 6);
		}

		public static string ub()
		{
			return CachedStrings[9959] ?? rdp(9959, 194121, 6);
		}

		public static string uC()
		{
			return CachedStrings[9960] ?? rdp(9960, 194127, 6);
		}

		public static string cb()
		{
			return CachedStrings[9961] ?? rdp(9961, 194133, 6);
		}

		public static string uc()
		{
			return CachedStrings[9962] ?? rdp(9962, 194139, 6);
		}

		public static string uD()
		{
			return CachedStrings[9963] ?? rdp(9963, 194145, 6);
		}

		public static string ud()
		{
			return CachedStrings[9964] ?? rdp(9964, 194151, 6);
		}

		public static string uE()
		{
			return CachedStrings[9965] ?? rdp(9965, 194157, 6);
		}

		public static string ue()
		{
			return CachedStrings[9966] ?? rdp(9966, 194163, 6);
		}

		public static string uF()
		{
			return CachedStrings[9967] ?? rdp(9967, 194169, 6);
		}

		public static string uf()
		{
			return CachedStrings[9968] ?? rdp(9968, 194175, 6);
		}

		public static string uG()
		{
			return CachedStrings[9969] ?? rdp(9969, 194181, 6);
		}

		public static string ug()
		{
			return CachedStrings[9970] ?? rdp(9970, 194187, 6);
		}

		public static string uH()
		{
			return CachedStrings[9971] ?? rdp(9971, 194193, 6);
		}

		public static string uh()
		{
			return CachedStrings[9972] ?? rdp(9972, 194199, 6);
		}

		public static string uI()
		{
			return CachedStrings[9973] ?? rdp(9973, 194205, 6);
		}

		public static string ui()
		{
			return CachedStrings[9974] ?? rdp(9974, 194211, 6);
		}

		public static string uJ()
		{
			return CachedStrings[9975] ?? rdp(9975, 194217, 6);
		}

		public static string uj()
		{
			return CachedStrings[9976] ?? rdp(9976, 194223, 6);
		}

		public static string uK()
		{
			return CachedStrings[9977] ?? rdp(9977, 194229, 6);
		}

		public static string uk()
		{
			return CachedStrings[9978] ?? rdp(9978, 194235, 6);
		}

		public static string uL()
		{
			return CachedStrings[9979] ?? rdp(9979, 194241, 6);
		}

		public static string ul()
		{
			return CachedStrings[9980] ?? rdp(9980, 194247, 6);
		}

		public static string uM()
		{
			return CachedStrings[9981] ?? rdp(9981, 194253, 6);
		}

		public static string um()
		{
			return CachedStrings[9982] ?? rdp(9982, 194259, 6);
		}

		public static string uN()
		{
			return CachedStrings[9983] ?? rdp(9983, 194265, 6);
		}

		public static string un()
		{
			return CachedStrings[9984] ?? rdp(9984, 194271, 6);
		}

		public static string uO()
		{
			return CachedStrings[9985] ?? rdp(9985, 194277, 6);
		}

		public static string uo()
		{
			return CachedStrings[9986] ?? rdp(9986, 194283, 6);
		}

		public static string uP()
		{
			return CachedStrings[9987] ?? rdp(9987, 194289, 6);
		}

		public static string up()
		{
			return CachedStrings[9988] ?? rdp(9988, 194295, 6);
		}

		public static string uQ()
		{
			return CachedStrings[9989] ?? rdp(9989, 194301, 6);
		}

		public static string uq()
		{
			return CachedStrings[9990] ?? rdp(9990, 194307, 6);
		}

		public static string uR()
		{
			return CachedStrings[9991] ?? rdp(9991, 194313, 6);
		}

		public static string ur()
		{
			return CachedStrings[9992] ?? rdp(9992, 194319, 6);
		}

		public static string uS()
		{
			return CachedStrings[9993] ?? rdp(9993, 194325, 6);
		}

		public static string us()
		{
			return CachedStrings[9994] ?? rdp(9994, 194331, 6);
		}

		public static string uT()
		{
			return CachedStrings[9995] ?? rdp(9995, 194337, 6);
		}

		public static string ut()
		{
			return CachedStrings[9996] ?? rdp(9996, 194343, 6);
		}

		public static string uU()
		{
			return CachedStrings[9997] ?? rdp(9997, 194349, 6);
		}

		public static string uu()
		{
			return CachedStrings[9998] ?? rdp(9998, 194355, 6);
		}

		public static string uV()
		{
			return CachedStrings[9999] ?? rdp(9999, 194361, 6);
		}

		public static string uv()
		{
			return CachedStrings[10000] ?? rdp(10000, 194367, 7);
		}

		public static string uW()
		{
			return CachedStrings[10001] ?? rdp(10001, 194374, 7);
		}

		public static string uw()
		{
			return CachedStrings[10002] ?? rdp(10002, 194381, 7);
		}

		public static string uX()
		{
			return CachedStrings[10003] ?? rdp(10003, 194388, 7);
		}

		public static string ux()
		{
			return CachedStrings[10004] ?? rdp(10004, 194395, 7);
		}

		public static string uy()
		{
			return CachedStrings[10005] ?? rdp(10005, 194402, 7);
		}

		public static string uZ()
		{
			return CachedStrings[10006] ?? rdp(10006, 194409, 7);
		}

		public static string uz()
		{
			return CachedStrings[10007] ?? rdp(10007, 194416, 7);
		}

		public static string VA()
		{
			return CachedStrings[10008] ?? rdp(10008, 194423, 7);
		}

		public static string Va()
		{
			return CachedStrings[10009] ?? rdp(10009, 194430, 7);
		}

		public static string VB()
		{
			return CachedStrings[10010] ?? rdp(10010, 194437, 7);
		}

		public static string Vb()
		{
			return CachedStrings[10011] ?? rdp(10011, 194444, 7);
		}

		public static string VC()
		{
			return CachedStrings[10012] ?? rdp(10012, 194451, 7);
		}

		public static string Vc()
		{
			return CachedStrings[10013] ?? rdp(10013, 194458, 7);
		}

		public static string VD()
		{
			return CachedStrings[10014] ?? rdp(10014, 194465, 7);
		}

		public static string PairFormat()
		{
			return CachedStrings[10015] ?? rdp(10015, 194472, 7);
		}

		public static string Dt()
		{
			return CachedStrings[10016] ?? rdp(10016, 194479, 7);
		}

		public static string DU()
		{
			return CachedStrings[10017] ?? rdp(10017, 194486, 7);
		}

		public static string Du()
		{
			return CachedStrings[10018] ?? rdp(10018, 194493, 7);
		}

		public static string DV()
		{
			return CachedStrings[10019] ?? rdp(10019, 194500, 7);
		}

		public static string Dv()
		{
			return CachedStrings[10020] ?? rdp(10020, 194507, 7);
		}

		public static string DW()
		{
			return CachedStrings[10021] ?? rdp(10021, 194514, 7);
		}

		public static string Dw()
		{
			return CachedStrings[10022] ?? rdp(10022, 194521, 7);
		}

		public static string Dx()
		{
			return CachedStrings[10023] ?? rdp(10023, 194528, 7);
		}

		public static string DY()
		{
			return CachedStrings[10024] ?? rdp(10024, 194535, 7);
		}

		public static string Dy()
		{
			return CachedStrings[10025] ?? rdp(10025, 194542, 7);
		}

		public static string DZ()
		{
			return CachedStrings[10026] ?? rdp(10026, 194549, 7);
		}

		public static string dA()
		{
			return CachedStrings[10027] ?? rdp(10027, 194556, 7);
		}

		public static string da()
		{
			return CachedStrings[10028] ?? rdp(10028, 194563, 7);
		}

		public static string dB()
		{
			return CachedStrings[10029] ?? rdp(10029, 194570, 7);
		}

		public static string db()
		{
			return CachedStrings[10030] ?? rdp(10030, 194577, 7);
		}

		public static string dC()
		{
			return CachedStrings[10031] ?? rdp(10031, 194584, 7);
		}

		public static string dc()
		{
			return CachedStrings[10032] ?? rdp(10032, 194591, 7);
		}

		public static string dD()
		{
			return CachedStrings[10033] ?? rdp(10033, 194598, 7);
		}

		public static string dd()
		{
			return CachedStrings[10034] ?? rdp(10034, 194605, 7);
		}

		public static string Dl()
		{
			return CachedStrings[10035] ?? rdp(10035, 194612, 7);
		}

		public static string DM()
		{
			return CachedStrings[10036] ?? rdp(10036, 194619, 7);
		}

		public static string Dm()
		{
			return CachedStrings[10037] ?? rdp(10037, 194626, 7);
		}

		public static string DN()
		{
			return CachedStrings[10038] ?? rdp(10038, 194633, 7);
		}

		public static string Dn()
		{
			return CachedStrings[10039] ?? rdp(10039, 194640, 7);
		}

		public static string DP()
		{
			return CachedStrings[10040] ?? rdp(10040, 194647, 7);
		}

		public static string Dr()
		{
			return CachedStrings[10041] ?? rdp(10041, 194654, 7);
		}

		public static string Ds()
		{
			return CachedStrings[10042] ?? rdp(10042, 194661, 7);
		}

		public static string KD()
		{
			return CachedStrings[10043] ?? rdp(10043, 194668, 7);
		}

		public static string Kd()
		{
			return CachedStrings[10044] ?? rdp(10044, 194675, 7);
		}

		public static string KE()
		{
			return CachedStrings[10045] ?? rdp(10045, 194682, 7);
		}

		public static string Ke()
		{
			return CachedStrings[10046] ?? rdp(10046, 194689, 7);
		}

		public static string KF()
		{
			return CachedStrings[10047] ?? rdp(10047, 194696, 7);
		}

		public static string Kf()
		{
			return CachedStrings[10048] ?? rdp(10048, 194703, 7);
		}

		public static string KG()
		{
			return CachedStrings[10049] ?? rdp(10049, 194710, 7);
		}

		public static string Kg()
		{
			return CachedStrings[10050] ?? rdp(10050, 194717, 7);
		}

		public static string KH()
		{
			return CachedStrings[10051] ?? rdp(10051, 194724, 7);
		}

		public static string Kh()
		{
			return CachedStrings[10052] ?? rdp(10052, 194731, 7);
		}

		public static string KI()
		{
			return CachedStrings[10053] ?? rdp(10053, 194738, 7);
		}

		public static string Ki()
		{
			return CachedStrings[10054] ?? rdp(10054, 194745, 7);
		}

		public static string KJ()
		{
			return CachedStrings[10055] ?? rdp(10055, 194752, 7);
		}

		public static string Kj()
		{
			return CachedStrings[10056] ?? rdp(10056, 194759, 7);
		}

		public static string KK()
		{
			return CachedStrings[10057] ?? rdp(10057, 194766, 7);
		}

		public static string Kk()
		{
			return CachedStrings[10058] ?? rdp(10058, 194773, 7);
		}

		public static string KL()
		{
			return CachedStrings[10059] ?? rdp(10059, 194780, 7);
		}

		public static string Kl()
		{
			return CachedStrings[10060] ?? rdp(10060, 194787, 7);
		}

		public static string KM()
		{
			return CachedStrings[10061] ?? rdp(10061, 194794, 7);
		}

		public static string Km()
		{
			return CachedStrings[10062] ?? rdp(10062, 194801, 7);
		}

		public static string KN()
		{
			return CachedStrings[10063] ?? rdp(10063, 194808, 7);
		}

		public static string Kn()
		{
			return CachedStrings[10064] ?? rdp(10064, 194815, 7);
		}

		public static string KO()
		{
			return CachedStrings[10065] ?? rdp(10065, 194822, 7);
		}

		public static string Ko()
		{
			return CachedStrings[10066] ?? rdp(10066, 194829, 7);
		}

		public static string KP()
		{
			return CachedStrings[10067] ?? rdp(10067, 194836, 7);
		}

		public static string Kp()
		{
			return CachedStrings[10068] ?? rdp(10068, 194843, 7);
		}

		public static string KQ()
		{
			return CachedStrings[10069] ?? rdp(10069, 194850, 7);
		}

		public static string Kq()
		{
			return CachedStrings[10070] ?? rdp(10070, 194857, 7);
		}

		public static string KR()
		{
			return CachedStrings[10071] ?? rdp(10071, 194864, 7);
		}

		public static string Kr()
		{
			return CachedStrings[10072] ?? rdp(10072, 194871, 7);
		}

		public static string KS()
		{
			return CachedStrings[10073] ?? rdp(10073, 194878, 7);
		}

		public static string Ks()
		{
			return CachedStrings[10074] ?? rdp(10074, 194885, 7);
		}

		public static string KT()
		{
			return CachedStrings[10075] ?? rdp(10075, 194892, 7);
		}

		public static string Kt()
		{
			return CachedStrings[10076] ?? rdp(10076, 194899, 7);
		}

		public static string KU()
		{
			return CachedStrings[10077] ?? rdp(10077, 194906, 7);
		}

		public static string Ku()
		{
			return CachedStrings[10078] ?? rdp(10078, 194913, 7);
		}

		public static string KV()
		{
			return CachedStrings[10079] ?? rdp(10079, 194920, 7);
		}

		public static string Kv()
		{
			return CachedStrings[10080] ?? rdp(10080, 194927, 7);
		}

		public static string KW()
		{
			return CachedStrings[10081] ?? rdp(10081, 194934, 7);
		}

		public static string Kw()
		{
			return CachedStrings[10082] ?? rdp(10082, 194941, 7);
		}

		public static string KX()
		{
			return CachedStrings[10083] ?? rdp(10083, 194948, 7);
		}

		public static string Kx()
		{
			return CachedStrings[10084] ?? rdp(10084, 194955, 7);
		}

		public static string KY()
		{
			return CachedStrings[10085] ?? rdp(10085, 194962, 7);
		}

		public static string Ky()
		{
			return CachedStrings[10086] ?? rdp(10086, 194969, 7);
		}

		public static string KZ()
		{
			return CachedStrings[10087] ?? rdp(10087, 194976, 7);
		}

		public static string Kz()
		{
			return CachedStrings[10088] ?? rdp(10088, 194983, 7);
		}

		public static string kA()
		{
			return CachedStrings[10089] ?? rdp(10089, 194990, 7);
		}

		public static string ka()
		{
			return CachedStrings[10090] ?? rdp(10090, 194997, 7);
		}

		public static string kB()
		{
			return CachedStrings[10091] ?? rdp(10091, 195004, 7);
		}

		public static string xl()
		{
			return CachedStrings[10092] ?? rdp(10092, 195011, 7);
		}

		public static string xM()
		{
			return CachedStrings[10093] ?? rdp(10093, 195018, 7);
		}

		public static string xm()
		{
			return CachedStrings[10094] ?? rdp(10094, 195025, 7);
		}

		public static string xN()
		{
			return CachedStrings[10095] ?? rdp(10095, 195032, 7);
		}

		public static string xn()
		{
			return CachedStrings[10096] ?? rdp(10096, 195039, 7);
		}

		public static string xO()
		{
			return CachedStrings[10097] ?? rdp(10097, 195046, 7);
		}

		public static string xo()
		{
			return CachedStrings[10098] ?? rdp(10098, 195053, 7);
		}

		public static string xP()
		{
			return CachedStrings[10099] ?? rdp(10099, 195060, 7);
		}

		public static string xp()
		{
			return CachedStrings[10100] ?? rdp(10100, 195067, 7);
		}

		public static string xQ()
		{
			return CachedStrings[10101] ?? rdp(10101, 195074, 7);
		}

		public static string xq()
		{
			return CachedStrings[10102] ?? rdp(10102, 195081, 7);
		}

		public static string xR()
		{
			return CachedStrings[10103] ?? rdp(10103, 195088, 7);
		}

		public static string xr()
		{
			return CachedStrings[10104] ?? rdp(10104, 195095, 7);
		}

		public static string xS()
		{
			return CachedStrings[10105] ?? rdp(10105, 195102, 7);
		}

		public static string xs()
		{
			return CachedStrings[10106] ?? rdp(10106, 195109, 7);
		}

		public static string xT()
		{
			return CachedStrings[10107] ?? rdp(10107, 195116, 7);
		}

		public static string xt()
		{
			return CachedStrings[10108] ?? rdp(10108, 195123, 7);
		}

		public static string xU()
		{
			return CachedStrings[10109] ?? rdp(10109, 195130, 7);
		}

		public static string xu()
		{
			return CachedStrings[10110] ?? rdp(10110, 195137, 7);
		}

		public static string xV()
		{
			return CachedStrings[10111] ?? rdp(10111, 195144, 7);
		}

		public static string xv()
		{
			return CachedStrings[10112] ?? rdp(10112, 195151, 7);
		}

		public static string xW()
		{
			return CachedStrings[10113] ?? rdp(10113, 195158, 7);
		}

		public static string xw()
		{
			return CachedStrings[10114] ?? rdp(10114, 195165, 7);
		}

		public static string xX()
		{
			return CachedStrings[10115] ?? rdp(10115, 195172, 7);
		}

		public static string xx()
		{
			return CachedStrings[10116] ?? rdp(10116, 195179, 7);
		}

		public static string xY()
		{
			return CachedStrings[10117] ?? rdp(10117, 195186, 7);
		}

		public static string xy()
		{
			return CachedStrings[10118] ?? rdp(10118, 195193, 7);
		}

		public static string xZ()
		{
			return CachedStrings[10119] ?? rdp(10119, 195200, 7);
		}

		public static string Yb()
		{
			return CachedStrings[10120] ?? rdp(10120, 195207, 7);
		}

		public static string YC()
		{
			return CachedStrings[10121] ?? rdp(10121, 195214, 7);
		}

		public static string Yc()
		{
			return CachedStrings[10122] ?? rdp(10122, 195221, 7);
		}

		public static string YD()
		{
			return CachedStrings[10123] ?? rdp(10123, 195228, 7);
		}

		public static string Yd()
		{
			return CachedStrings[10124] ?? rdp(10124, 195235, 7);
		}

		public static string YE()
		{
			return CachedStrings[10125] ?? rdp(10125, 195242, 7);
		}

		public static string Bu()
		{
			return CachedStrings[10126] ?? rdp(10126, 195249, 7);
		}

		public static string Ye()
		{
			return CachedStrings[10127] ?? rdp(10127, 195256, 7);
		}

		public static string YF()
		{
			return CachedStrings[10128] ?? rdp(10128, 195263, 7);
		}

		public static string Yf()
		{
			return CachedStrings[10129] ?? rdp(10129, 195270, 7);
		}

		public static string Yg()
		{
			return CachedStrings[10130] ?? rdp(10130, 195277, 7);
		}

		public static string Yh()
		{
			return CachedStrings[10131] ?? rdp(10131, 195284, 7);
		}

		public static string YI()
		{
			return CachedStrings[10132] ?? rdp(10132, 195291, 7);
		}

		public static string Yi()
		{
			return CachedStrings[10133] ?? rdp(10133, 195298, 7);
		}

		public static string YJ()
		{
			return CachedStrings[10134] ?? rdp(10134, 195305, 7);
		}

		public static string Yj()
		{
			return CachedStrings[10135] ?? rdp(10135, 195312, 7);
		}

		public static string bl()
		{
			return CachedStrings[10136] ?? rdp(10136, 195319, 7);
		}

		public static string YK()
		{
			return CachedStrings[10137] ?? rdp(10137, 195326, 7);
		}

		public static string Yk()
		{
			return CachedStrings[10138] ?? rdp(10138, 195333, 7);
		}

		public static string YL()
		{
			return CachedStrings[10139] ?? rdp(10139, 195340, 7);
		}

		public static string Ym()
		{
			return CachedStrings[10140] ?? rdp(10140, 195347, 7);
		}

		public static string YN()
		{
			return CachedStrings[10141] ?? rdp(10141, 195354, 7);
		}

		public static string Yn()
		{
			return CachedStrings[10142] ?? rdp(10142, 195361, 7);
		}

		public static string xh()
		{
			return CachedStrings[10143] ?? rdp(10143, 195368, 7);
		}

		public static string YO()
		{
			return CachedStrings[10144] ?? rdp(10144, 195375, 7);
		}

		public static string Yo()
		{
			return CachedStrings[10145] ?? rdp(10145, 195382, 7);
		}

		public static string YP()
		{
			return CachedStrings[10146] ?? rdp(10146, 195389, 7);
		}

		public static string Yp()
		{
			return CachedStrings[10147] ?? rdp(10147, 195396, 7);
		}

		public static string YQ()
		{
			return CachedStrings[10148] ?? rdp(10148, 195403, 7);
		}

		public static string Yq()
		{
			return CachedStrings[10149] ?? rdp(10149, 195410, 7);
		}

		public static string YR()
		{
			return CachedStrings[10150] ?? rdp(10150, 195417, 7);
		}

		public static string Yr()
		{
			return CachedStrings[10151] ?? rdp(10151, 195424, 7);
		}

		public static string Bq()
		{
			return CachedStrings[10152] ?? rdp(10152, 195431, 7);
		}

		public static string YS()
		{
			return CachedStrings[10153] ?? rdp(10153, 195438, 7);
		}

		public static string Ys()
		{
			return CachedStrings[10154] ?? rdp(10154, 195445, 7);
		}

		public static string YT()
		{
			return CachedStrings[10155] ?? rdp(10155, 195452, 7);
		}

		public static string Yt()
		{
			return CachedStrings[10156] ?? rdp(10156, 195459, 7);
		}

		public static string YU()
		{
			return CachedStrings[10157] ?? rdp(10157, 195466, 7);
		}

		public static string Br()
		{
			return CachedStrings[10158] ?? rdp(10158, 195473, 7);
		}

		public static string Yu()
		{
			return CachedStrings[10159] ?? rdp(10159, 195480, 7);
		}

		public static string YV()
		{
			return CachedStrings[10160] ?? rdp(10160, 195487, 7);
		}

		public static string Yv()
		{
			return CachedStrings[10161] ?? rdp(10161, 195494, 7);
		}

		public static string YW()
		{
			return CachedStrings[10162] ?? rdp(10162, 195501, 7);
		}

		public static string Yw()
		{
			return CachedStrings[10163] ?? rdp(10163, 195508, 7);
		}

		public static string YX()
		{
			return CachedStrings[10164] ?? rdp(10164, 195515, 7);
		}

		public static string Yx()
		{
			return CachedStrings[10165] ?? rdp(10165, 195522, 7);
		}

		public static string YY()
		{
			return CachedStrings[10166] ?? rdp(10166, 195529, 7);
		}

		public static string Yy()
		{
			return CachedStrings[10167] ?? rdp(10167, 195536, 7);
		}

		public static string YZ()
		{
			return CachedStrings[10168] ?? rdp(10168, 195543, 7);
		}

		public static string Yz()
		{
			return CachedStrings[10169] ?? rdp(10169, 195550, 7);
		}

		public static string yA()
		{
			return CachedStrings[10170] ?? rdp(10170, 195557, 7);
		}

		public static string ya()
		{
			return CachedStrings[10171] ?? rdp(10171, 195564, 7);
		}

		public static string yB()
		{
			return CachedStrings[10172] ?? rdp(10172, 195571, 7);
		}

		public static string yb()
		{
			return CachedStrings[10173] ?? rdp(10173, 195578, 7);
		}

		public static string yC()
		{
			return CachedStrings[10174] ?? rdp(10174, 195585, 7);
		}

		public static string yc()
		{
			return CachedStrings[10175] ?? rdp(10175, 195592, 7);
		}

		public static string yD()
		{
			return CachedStrings[10176] ?? rdp(10176, 195599, 7);
		}

		public static string yd()
		{
			return CachedStrings[10177] ?? rdp(10177, 195606, 7);
		}

		public static string yE()
		{
			return CachedStrings[10178] ?? rdp(10178, 195613, 7);
		}

		public static string ye()
		{
			return CachedStrings[10179] ?? rdp(10179, 195620, 7);
		}

		public static string yF()
		{
			return CachedStrings[10180] ?? rdp(10180, 195627, 7);
		}

		public static string yf()
		{
			return CachedStrings[10181] ?? rdp(10181, 195634, 7);
		}

		public static string yi()
		{
			return CachedStrings[10182] ?? rdp(10182, 195641, 7);
		}

		public static string yJ()
		{
			return CachedStrings[10183] ?? rdp(10183, 195648, 7);
		}

		public static string yj()
		{
			return CachedStrings[10184] ?? rdp(10184, 195655, 7);
		}

		public static string yk()
		{
			return CachedStrings[10185] ?? rdp(10185, 195662, 7);
		}

		public static string yL()
		{
			return CachedStrings[10186] ?? rdp(10186, 195669, 7);
		}

		public static string yM()
		{
			return CachedStrings[10187] ?? rdp(10187, 195676, 7);
		}

		public static string ym()
		{
			return CachedStrings[10188] ?? rdp(10188, 195683, 7);
		}

		public static string xi()
		{
			return CachedStrings[10189] ?? rdp(10189, 195690, 7);
		}

		public static string xJ()
		{
			return CachedStrings[10190] ?? rdp(10190, 195697, 7);
		}

		public static string xj()
		{
			return CachedStrings[10191] ?? rdp(10191, 195704, 7);
		}

		public static string xK()
		{
			return CachedStrings[10192] ?? rdp(10192, 195711, 7);
		}

		public static string xk()
		{
			return CachedStrings[10193] ?? rdp(10193, 195718, 7);
		}

		public static string xL()
		{
			return CachedStrings[10194] ?? rdp(10194, 195725, 7);
		}

		public static string xH()
		{
			return CachedStrings[10195] ?? rdp(10195, 195732, 7);
		}

		public static string aBd()
		{
			return CachedStrings[10196] ?? rdp(10196, 195739, 7);
		}

		public static string abJ()
		{
			return CachedStrings[10197] ?? rdp(10197, 195746, 7);
		}

		public static string abj()
		{
			return CachedStrings[10198] ?? rdp(10198, 195753, 7);
		}

		public static string abK()
		{
			return CachedStrings[10199] ?? rdp(10199, 195760, 7);
		}

		public static string abk()
		{
			return CachedStrings[10200] ?? rdp(10200, 195767, 7);
		}

		public static string abL()
		{
			return CachedStrings[10201] ?? rdp(10201, 195774, 7);
		}

		public static string abl()
		{
			return CachedStrings[10202] ?? rdp(10202, 195781, 7);
		}

		public static string abM()
		{
			return CachedStrings[10203] ?? rdp(10203, 195788, 7);
		}

		public static string abm()
		{
			return CachedStrings[10204] ?? rdp(10204, 195795, 7);
		}

		public static string abN()
		{
			return CachedStrings[10205] ?? rdp(10205, 195802, 7);
		}

		public static string abn()
		{
			return CachedStrings[10206] ?? rdp(10206, 195809, 7);
		}

		public static string abO()
		{
			return CachedStrings[10207] ?? rdp(10207, 195816, 7);
		}

		public static string abo()
		{
			return CachedStrings[10208] ?? rdp(10208, 195823, 7);
		}

		public static string abP()
		{
			return CachedStrings[10209] ?? rdp(10209, 195830, 7);
		}

		public static string aBh()
		{
			return CachedStrings[10210] ?? rdp(10210, 195837, 7);
		}

		public static string aBI()
		{
			return CachedStrings[10211] ?? rdp(10211, 195844, 7);
		}

		public static string abp()
		{
			return CachedStrings[10212] ?? rdp(10212, 195851, 7);
		}

		public static string abQ()
		{
			return CachedStrings[10213] ?? rdp(10213, 195858, 7);
		}

		public static string abq()
		{
			return CachedStrings[10214] ?? rdp(10214, 195865, 7);
		}

		public static string aBe()
		{
			return CachedStrings[10215] ?? rdp(10215, 195872, 7);
		}

		public static string aBF()
		{
			return CachedStrings[10216] ?? rdp(10216, 195879, 7);
		}

		public static string aBH()
		{
			return CachedStrings[10217] ?? rdp(10217, 195886, 7);
		}

		public static string aBg()
		{
			return CachedStrings[10218] ?? rdp(10218, 195893, 7);
		}

		public static string aBf()
		{
			return CachedStrings[10219] ?? rdp(10219, 195900, 7);
		}

		public static string aBG()
		{
			return CachedStrings[10220] ?? rdp(10220, 195907, 7);
		}

		public static string abR()
		{
			return CachedStrings[10221] ?? rdp(10221, 195914, 7);
		}

		public static string abr()
		{
			return CachedStrings[10222] ?? rdp(10222, 195921, 7);
		}

		public static string abS()
		{
			return CachedStrings[10223] ?? rdp(10223, 195928, 7);
		}

		public static string abs()
		{
			return CachedStrings[10224] ?? rdp(10224, 195935, 7);
		}

		public static string abT()
		{
			return CachedStrings[10225] ?? rdp(10225, 195942, 7);
		}

		public static string abt()
		{
			return CachedStrings[10226] ?? rdp(10226, 195949, 7);
		}

		public static string abU()
		{
			return CachedStrings[10227] ?? rdp(10227, 195956, 7);
		}

		public static string abu()
		{
			return CachedStrings[10228] ?? rdp(10228, 195963, 7);
		}

		public static string abV()
		{
			return CachedStrings[10229] ?? rdp(10229, 195970, 7);
		}

		public static string abv()
		{
			return CachedStrings[10230] ?? rdp(10230, 195977, 7);
		}

		public static string abW()
		{
			return CachedStrings[10231] ?? rdp(10231, 195984, 7);
		}

		public static string Zg()
		{
			return CachedStrings[10232] ?? rdp(10232, 195991, 7);
		}

		public static string ZH()
		{
			return CachedStrings[10233] ?? rdp(10233, 195998, 7);
		}

		public static string Zh()
		{
			return CachedStrings[10234] ?? rdp(10234, 196005, 7);
		}

		public static string ZI()
		{
			return CachedStrings[10235] ?? rdp(10235, 196012, 7);
		}

		public static string Zi()
		{
			return CachedStrings[10236] ?? rdp(10236, 196019, 7);
		}

		public static string ZJ()
		{
			return CachedStrings[10237] ?? rdp(10237, 196026, 7);
		}

		public static string Zj()
		{
			return CachedStrings[10238] ?? rdp(10238, 196033, 7);
		}

		public static string ZK()
		{
			return CachedStrings[10239] ?? rdp(10239, 196040, 7);
		}

		public static string Zk()
		{
			return CachedStrings[10240] ?? rdp(10240, 196047, 7);
		}

		public static string ZL()
		{
			return CachedStrings[10241] ?? rdp(10241, 196054, 7);
		}

		public static string Zl()
		{
			return CachedStrings[10242] ?? rdp(10242, 196061, 7);
		}

		public static string ZM()
		{
			return CachedStrings[10243] ?? rdp(10243, 196068, 7);
		}

		public static string Zm()
		{
			return CachedStrings[10244] ?? rdp(10244, 196075, 7);
		}

		public static string ZN()
		{
			return CachedStrings[10245] ?? rdp(10245, 196082, 7);
		}

		public static string Zn()
		{
			return CachedStrings[10246] ?? rdp(10246, 196089, 7);
		}

		public static string ZO()
		{
			return CachedStrings[10247] ?? rdp(10247, 196096, 7);
		}

		public static string Zo()
		{
			return CachedStrings[10248] ?? rdp(10248, 196103, 7);
		}

		public static string Zp()
		{
			return CachedStrings[10249] ?? rdp(10249, 196110, 7);
		}

		public static string ZQ()
		{
			return CachedStrings[10250] ?? rdp(10250, 196117, 7);
		}

		public static string Zq()
		{
			return CachedStrings[10251] ?? rdp(10251, 196124, 7);
		}

		public static string ZR()
		{
			return CachedStrings[10252] ?? rdp(10252, 196131, 7);
		}

		public static string Zr()
		{
			return CachedStrings[10253] ?? rdp(10253, 196138, 7);
		}

		public static string ZS()
		{
			return CachedStrings[10254] ?? rdp(10254, 196145, 7);
		}

		public static string Zs()
		{
			return CachedStrings[10255] ?? rdp(10255, 196152, 7);
		}

		public static string ZT()
		{
			return CachedStrings[10256] ?? rdp(10256, 196159, 7);
		}

		public static string Zt()
		{
			return CachedStrings[10257] ?? rdp(10257, 196166, 7);
		}

		public static string ZU()
		{
			return CachedStrings[10258] ?? rdp(10258, 196173, 7);
		}

		public static string Zu()
		{
			return CachedStrings[10259] ?? rdp(10259, 196180, 7);
		}

		public static string ZV()
		{
			return CachedStrings[10260] ?? rdp(10260, 196187, 7);
		}

		public static string Zv()
		{
			return CachedStrings[10261] ?? rdp(10261, 196194, 7);
		}

		public static string ZW()
		{
			return CachedStrings[10262] ?? rdp(10262, 196201, 7);
		}

		public static string Zw()
		{
			return CachedStrings[10263] ?? rdp(10263, 196208, 7);
		}

		public static string ZX()
		{
			return CachedStrings[10264] ?? rdp(10264, 196215, 7);
		}

		public static string Zx()
		{
			return CachedStrings[10265] ?? rdp(10265, 196222, 7);
		}

		public static string ZY()
		{
			return CachedStrings[10266] ?? rdp(10266, 196229, 7);
		}

		public static string Zy()
		{
			return CachedStrings[10267] ?? rdp(10267, 196236, 7);
		}

		public static string ZZ()
		{
			return CachedStrings[10268] ?? rdp(10268, 196243, 7);
		}

		public static string Zz()
		{
			return CachedStrings[10269] ?? rdp(10269, 196250, 7);
		}

		public static string zA()
		{
			return CachedStrings[10270] ?? rdp(10270, 196257, 7);
		}

		public static string za()
		{
			return CachedStrings[10271] ?? rdp(10271, 196264, 7);
		}

		public static string zB()
		{
			return CachedStrings[10272] ?? rdp(10272, 196271, 7);
		}

		public static string zb()
		{
			return CachedStrings[10273] ?? rdp(10273, 196278, 7);
		}

		public static string zC()
		{
			return CachedStrings[10274] ?? rdp(10274, 196285, 7);
		}

		public static string zc()
		{
			return CachedStrings[10275] ?? rdp(10275, 196292, 7);
		}

		public static string zD()
		{
			return CachedStrings[10276] ?? rdp(10276, 196299, 7);
		}

		public static string zd()
		{
			return CachedStrings[10277] ?? rdp(10277, 196306, 7);
		}

		public static string zE()
		{
			return CachedStrings[10278] ?? rdp(10278, 196313, 7);
		}

		public static string ze()
		{
			return CachedStrings[10279] ?? rdp(10279, 196320, 7);
		}

		public static string zF()
		{
			return CachedStrings[10280] ?? rdp(10280, 196327, 7);
		}

		public static string zf()
		{
			return CachedStrings[10281] ?? rdp(10281, 196334, 7);
		}

		public static string zG()
		{
			return CachedStrings[10282] ?? rdp(10282, 196341, 7);
		}

		public static string zg()
		{
			return CachedStrings[10283] ?? rdp(10283, 196348, 7);
		}

		public static string zH()
		{
			return CachedStrings[10284] ?? rdp(10284, 196355, 7);
		}

		public static string zh()
		{
			return CachedStrings[10285] ?? rdp(10285, 196362, 7);
		}

		public static string zI()
		{
			return CachedStrings[10286] ?? rdp(10286, 196369, 7);
		}

		public static string zi()
		{
			return CachedStrings[10287] ?? rdp(10287, 196376, 7);
		}

		public static string zJ()
		{
			return CachedStrings[10288] ?? rdp(10288, 196383, 7);
		}

		public static string zj()
		{
			return CachedStrings[10289] ?? rdp(10289, 196390, 7);
		}

		public static string zK()
		{
			return CachedStrings[10290] ?? rdp(10290, 196397, 7);
		}

		public static string zk()
		{
			return CachedStrings[10291] ?? rdp(10291, 196404, 7);
		}

		public static string zL()
		{
			return CachedStrings[10292] ?? rdp(10292, 196411, 7);
		}

		public static string zl()
		{
			return CachedStrings[10293] ?? rdp(10293, 196418, 7);
		}

		public static string zM()
		{
			return CachedStrings[10294] ?? rdp(10294, 196425, 7);
		}

		public static string zm()
		{
			return CachedStrings[10295] ?? rdp(10295, 196432, 7);
		}

		public static string zN()
		{
			return CachedStrings[10296] ?? rdp(10296, 196439, 7);
		}

		public static string zn()
		{
			return CachedStrings[10297] ?? rdp(10297, 196446, 7);
		}

		public static string zO()
		{
			return CachedStrings[10298] ?? rdp(10298, 196453, 7);
		}

		public static string zo()
		{
			return CachedStrings[10299] ?? rdp(10299, 196460, 7);
		}

		public static string zP()
		{
			return CachedStrings[10300] ?? rdp(10300, 196467, 7);
		}

		public static string zp()
		{
			return CachedStrings[10301] ?? rdp(10301, 196474, 7);
		}

		public static string zQ()
		{
			return CachedStrings[10302] ?? rdp(10302, 196481, 7);
		}

		public static string zq()
		{
			return CachedStrings[10303] ?? rdp(10303, 196488, 7);
		}

		public static string zR()
		{
			return CachedStrings[10304] ?? rdp(10304, 196495, 7);
		}

		public static string zr()
		{
			return CachedStrings[10305] ?? rdp(10305, 196502, 7);
		}

		public static string zS()
		{
			return CachedStrings[10306] ?? rdp(10306, 196509, 7);
		}

		public static string zs()
		{
			return CachedStrings[10307] ?? rdp(10307, 196516, 7);
		}

		public static string zT()
		{
			return CachedStrings[10308] ?? rdp(10308, 196523, 7);
		}

		public static string zt()
		{
			return CachedStrings[10309] ?? rdp(10309, 196530, 7);
		}

		public static string zU()
		{
			return CachedStrings[10310] ?? rdp(10310, 196537, 7);
		}

		public static string zu()
		{
			return CachedStrings[10311] ?? rdp(10311, 196544, 7);
		}

		public static string zV()
		{
			return CachedStrings[10312] ?? rdp(10312, 196551, 7);
		}

		public static string zv()
		{
			return CachedStrings[10313] ?? rdp(10313, 196558, 7);
		}

		public static string zW()
		{
			return CachedStrings[10314] ?? rdp(10314, 196565, 7);
		}

		public static string zw()
		{
			return CachedStrings[10315] ?? rdp(10315, 196572, 7);
		}

		public static string zX()
		{
			return CachedStrings[10316] ?? rdp(10316, 196579, 7);
		}

		public static string zx()
		{
			return CachedStrings[10317] ?? rdp(10317, 196586, 7);
		}

		public static string zY()
		{
			return CachedStrings[10318] ?? rdp(10318, 196593, 7);
		}

		public static string zy()
		{
			return CachedStrings[10319] ?? rdp(10319, 196600, 7);
		}

		public static string zZ()
		{
			return CachedStrings[10320] ?? rdp(10320, 196607, 7);
		}

		public static string zz()
		{
			return CachedStrings[10321] ?? rdp(10321, 196614, 7);
		}

		public static string aAA()
		{
			return CachedStrings[10322] ?? rdp(10322, 196621, 7);
		}

		public static string aAa()
		{
			return CachedStrings[10323] ?? rdp(10323, 196628, 7);
		}

		public static string aAB()
		{
			return CachedStrings[10324] ?? rdp(10324, 196635, 7);
		}

		public static string aAb()
		{
			return CachedStrings[10325] ?? rdp(10325, 196642, 7);
		}

		public static string aAC()
		{
			return CachedStrings[10326] ?? rdp(10326, 196649, 7);
		}

		public static string aAc()
		{
			return CachedStrings[10327] ?? rdp(10327, 196656, 7);
		}

		public static string aAD()
		{
			return CachedStrings[10328] ?? rdp(10328, 196663, 7);
		}

		public static string aAd()
		{
			return CachedStrings[10329] ?? rdp(10329, 196670, 7);
		}

		public static string aAE()
		{
			return CachedStrings[10330] ?? rdp(10330, 196677, 7);
		}

		public static string aAe()
		{
			return CachedStrings[10331] ?? rdp(10331, 196684, 7);
		}

		public static string aAF()
		{
			return CachedStrings[10332] ?? rdp(10332, 196691, 7);
		}

		public static string aAf()
		{
			return CachedStrings[10333] ?? rdp(10333, 196698, 7);
		}

		public static string aAG()
		{
			return CachedStrings[10334] ?? rdp(10334, 196705, 7);
		}

		public static string aAg()
		{
			return CachedStrings[10335] ?? rdp(10335, 196712, 7);
		}

		public static string aAH()
		{
			return CachedStrings[10336] ?? rdp(10336, 196719, 7);
		}

		public static string aAh()
		{
			return CachedStrings[10337] ?? rdp(10337, 196726, 7);
		}

		public static string aAI()
		{
			return CachedStrings[10338] ?? rdp(10338, 196733, 7);
		}

		public static string aAi()
		{
			return CachedStrings[10339] ?? rdp(10339, 196740, 7);
		}

		public static string aAJ()
		{
			return CachedStrings[10340] ?? rdp(10340, 196747, 7);
		}

		public static string aAj()
		{
			return CachedStrings[10341] ?? rdp(10341, 196754, 7);
		}

		public static string aAK()
		{
			return CachedStrings[10342] ?? rdp(10342, 196761, 7);
		}

		public static string aAk()
		{
			return CachedStrings[10343] ?? rdp(10343, 196768, 7);
		}

		public static string aAL()
		{
			return CachedStrings[10344] ?? rdp(10344, 196775, 7);
		}

		public static string aAl()
		{
			return CachedStrings[10345] ?? rdp(10345, 196782, 7);
		}

		public static string aAM()
		{
			return CachedStrings[10346] ?? rdp(10346, 196789, 7);
		}

		public static string aAm()
		{
			return CachedStrings[10347] ?? rdp(10347, 196796, 7);
		}

		public static string aAN()
		{
			return CachedStrings[10348] ?? rdp(10348, 196803, 7);
		}

		public static string aAn()
		{
			return CachedStrings[10349] ?? rdp(10349, 196810, 7);
		}

		public static string aAO()
		{
			return CachedStrings[10350] ?? rdp(10350, 196817, 7);
		}

		public static string aAo()
		{
			return CachedStrings[10351] ?? rdp(10351, 196824, 7);
		}

		public static string aAP()
		{
			return CachedStrings[10352] ?? rdp(10352, 196831, 7);
		}

		public static string aAp()
		{
			return CachedStrings[10353] ?? rdp(10353, 196838, 7);
		}

		public static string aAQ()
		{
			return CachedStrings[10354] ?? rdp(10354, 196845, 7);
		}

		public static string aAq()
		{
			return CachedStrings[10355] ?? rdp(10355, 196852, 7);
		}

		public static string aAR()
		{
			return CachedStrings[10356] ?? rdp(10356, 196859, 7);
		}

		public static string aAr()
		{
			return CachedStrings[10357] ?? rdp(10357, 196866, 7);
		}

		public static string aAS()
		{
			return CachedStrings[10358] ?? rdp(10358, 196873, 7);
		}

		public static string aAs()
		{
			return CachedStrings[10359] ?? rdp(10359, 196880, 7);
		}

		public static string aAT()
		{
			return CachedStrings[10360] ?? rdp(10360, 196887, 7);
		}

		public static string aAt()
		{
			return CachedStrings[10361] ?? rdp(10361, 196894, 7);
		}

		public static string aAU()
		{
			return CachedStrings[10362] ?? rdp(10362, 196901, 7);
		}

		public static string aAu()
		{
			return CachedStrings[10363] ?? rdp(10363, 196908, 7);
		}

		public static string aAV()
		{
			return CachedStrings[10364] ?? rdp(10364, 196915, 7);
		}

		public static string aAv()
		{
			return CachedStrings[10365] ?? rdp(10365, 196922, 7);
		}

		public static string aAW()
		{
			return CachedStrings[10366] ?? rdp(10366, 196929, 7);
		}

		public static string aAw()
		{
			return CachedStrings[10367] ?? rdp(10367, 196936, 7);
		}

		public static string aAX()
		{
			return CachedStrings[10368] ?? rdp(10368, 196943, 7);
		}

		public static string aAx()
		{
			return CachedStrings[10369] ?? rdp(10369, 196950, 7);
		}

		public static string aAY()
		{
			return CachedStrings[10370] ?? rdp(10370, 196957, 7);
		}

		public static string aAy()
		{
			return CachedStrings[10371] ?? rdp(10371, 196964, 7);
		}

		public static string aAZ()
		{
			return CachedStrings[10372] ?? rdp(10372, 196971, 7);
		}

		public static string aAz()
		{
			return CachedStrings[10373] ?? rdp(10373, 196978, 7);
		}

		public static string aaA()
		{
			return CachedStrings[10374] ?? rdp(10374, 196985, 7);
		}

		public static string aaa()
		{
			return CachedStrings[10375] ?? rdp(10375, 196992, 7);
		}

		public static string aaB()
		{
			return CachedStrings[10376] ?? rdp(10376, 196999, 7);
		}

		public static string aab()
		{
			return CachedStrings[10377] ?? rdp(10377, 197006, 7);
		}

		public static string aaC()
		{
			return CachedStrings[10378] ?? rdp(10378, 197013, 7);
		}

		public static string aac()
		{
			return CachedStrings[10379] ?? rdp(10379, 197020, 7);
		}

		public static string aaD()
		{
			return CachedStrings[10380] ?? rdp(10380, 197027, 7);
		}

		public static string aad()
		{
			return CachedStrings[10381] ?? rdp(10381, 197034, 7);
		}

		public static string aaE()
		{
			return CachedStrings[10382] ?? rdp(10382, 197041, 7);
		}

		public static string aae()
		{
			return CachedStrings[10383] ?? rdp(10383, 197048, 7);
		}

		public static string aaF()
		{
			return CachedStrings[10384] ?? rdp(10384, 197055, 7);
		}

		public static string aaf()
		{
			return CachedStrings[10385] ?? rdp(10385, 197062, 7);
		}

		public static string aaG()
		{
			return CachedStrings[10386] ?? rdp(10386, 197069, 7);
		}

		public static string aag()
		{
			return CachedStrings[10387] ?? rdp(10387, 197076, 7);
		}

		public static string aaH()
		{
			return CachedStrings[10388] ?? rdp(10388, 197083, 7);
		}

		public static string aah()
		{
			return CachedStrings[10389] ?? rdp(10389, 197090, 7);
		}

		public static string aaI()
		{
			return CachedStrings[10390] ?? rdp(10390, 197097, 7);
		}

		public static string aai()
		{
			return CachedStrings[10391] ?? rdp(10391, 197104, 7);
		}

		public static string aaJ()
		{
			return CachedStrings[10392] ?? rdp(10392, 197111, 7);
		}

		public static string aaj()
		{
			return CachedStrings[10393] ?? rdp(10393, 197118, 7);
		}

		public static string aaK()
		{
			return CachedStrings[10394] ?? rdp(10394, 197125, 7);
		}

		public static string aak()
		{
			return CachedStrings[10395] ?? rdp(10395, 197132, 7);
		}

		public static string aaL()
		{
			return CachedStrings[10396] ?? rdp(10396, 197139, 7);
		}

		public static string aal()
		{
			return CachedStrings[10397] ?? rdp(10397, 197146, 7);
		}

		public static string aaM()
		{
			return CachedStrings[10398] ?? rdp(10398, 197153, 7);
		}

		public static string aam()
		{
			return CachedStrings[10399] ?? rdp(10399, 197160, 7);
		}

		public static string aaN()
		{
			return CachedStrings[10400] ?? rdp(10400, 197167, 7);
		}

		public static string aan()
		{
			return CachedStrings[10401] ?? rdp(10401, 197174, 7);
		}

		public static string aaO()
		{
			return CachedStrings[10402] ?? rdp(10402, 197181, 7);
		}

		public static string aao()
		{
			return CachedStrings[10403] ?? rdp(10403, 197188, 7);
		}

		public static string aaP()
		{
			return CachedStrings[10404] ?? rdp(10404, 197195, 7);
		}

		public static string aap()
		{
			return CachedStrings[10405] ?? rdp(10405, 197202, 7);
		}

		public static string aaQ()
		{
			return CachedStrings[10406] ?? rdp(10406, 197209, 7);
		}

		public static string aaq()
		{
			return CachedStrings[10407] ?? rdp(10407, 197216, 7);
		}

		public static string aaR()
		{
			return CachedStrings[10408] ?? rdp(10408, 197223, 7);
		}

		public static string aar()
		{
			return CachedStrings[10409] ?? rdp(10409, 197230, 7);
		}

		public static string aaS()
		{
			return CachedStrings[10410] ?? rdp(10410, 197237, 7);
		}

		public static string aas()
		{
			return CachedStrings[10411] ?? rdp(10411, 197244, 7);
		}

		public static string aaT()
		{
			return CachedStrings[10412] ?? rdp(10412, 197251, 7);
		}

		public static string aat()
		{
			return CachedStrings[10413] ?? rdp(10413, 197258, 7);
		}

		public static string aaU()
		{
			return CachedStrings[10414] ?? rdp(10414, 197265, 7);
		}

		public static string aau()
		{
			return CachedStrings[10415] ?? rdp(10415, 197272, 7);
		}

		public static string aaV()
		{
			return CachedStrings[10416] ?? rdp(10416, 197279, 7);
		}

		public static string aav()
		{
			return CachedStrings[10417] ?? rdp(10417, 197286, 7);
		}

		public static string aaW()
		{
			return CachedStrings[10418] ?? rdp(10418, 197293, 7);
		}

		public static string aaw()
		{
			return CachedStrings[10419] ?? rdp(10419, 197300, 7);
		}

		public static string aaX()
		{
			return CachedStrings[10420] ?? rdp(10420, 197307, 7);
		}

		public static string aax()
		{
			return CachedStrings[10421] ?? rdp(10421, 197314, 7);
		}

		public static string aaY()
		{
			return CachedStrings[10422] ?? rdp(10422, 197321, 7);
		}

		public static string aay()
		{
			return CachedStrings[10423] ?? rdp(10423, 197328, 7);
		}

		public static string aaZ()
		{
			return CachedStrings[10424] ?? rdp(10424, 197335, 7);
		}

		public static string aaz()
		{
			return CachedStrings[10425] ?? rdp(10425, 197342, 7);
		}

		public static string aBA()
		{
			return CachedStrings[10426] ?? rdp(10426, 197349, 7);
		}

		public static string aBa()
		{
			return CachedStrings[10427] ?? rdp(10427, 197356, 7);
		}

		public static string aBB()
		{
			return CachedStrings[10428] ?? rdp(10428, 197363, 7);
		}

		public static string aBb()
		{
			return CachedStrings[10429] ?? rdp(10429, 197370, 7);
		}

		public static string aBC()
		{
			return CachedStrings[10430] ?? rdp(10430, 197377, 7);
		}

		public static string aBD()
		{
			return CachedStrings[10431] ?? rdp(10431, 197384, 7);
		}

		public static string aBc()
		{
			return CachedStrings[10432] ?? rdp(10432, 197391, 7);
		}

		public static string Qk()
		{
			return CachedStrings[10433] ?? rdp(10433, 197398, 7);
		}

		public static string QL()
		{
			return CachedStrings[10434] ?? rdp(10434, 197405, 7);
		}

		public static string Ql()
		{
			return CachedStrings[10435] ?? rdp(10435, 197412, 7);
		}

		public static string QM()
		{
			return CachedStrings[10436] ?? rdp(10436, 197419, 7);
		}

		public static string Qm()
		{
			return CachedStrings[10437] ?? rdp(10437, 197426, 7);
		}

		public static string Qn()
		{
			return CachedStrings[10438] ?? rdp(10438, 197433, 7);
		}

		public static string QN()
		{
			return CachedStrings[10439] ?? rdp(10439, 197440, 7);
		}

		public static string Qo()
		{
			return CachedStrings[10440] ?? rdp(10440, 197447, 7);
		}

		public static string QO()
		{
			return CachedStrings[10441] ?? rdp(10441, 197454, 7);
		}

		public static string QP()
		{
			return CachedStrings[10442] ?? rdp(10442, 197461, 7);
		}

		public static string Qp()
		{
			return CachedStrings[10443] ?? rdp(10443, 197468, 7);
		}

		public static string QQ()
		{
			return CachedStrings[10444] ?? rdp(10444, 197475, 7);
		}

		public static string Qq()
		{
			return CachedStrings[10445] ?? rdp(10445, 197482, 7);
		}

		public static string QR()
		{
			return CachedStrings[10446] ?? rdp(10446, 197489, 7);
		}

		public static string Qr()
		{
			return CachedStrings[10447] ?? rdp(10447, 197496, 7);
		}

		public static string QS()
		{
			return CachedStrings[10448] ?? rdp(10448, 197503, 7);
		}

		public static string Qs()
		{
			return CachedStrings[10449] ?? rdp(10449, 197510, 7);
		}

		public static string QT()
		{
			return CachedStrings[10450] ?? rdp(10450, 197517, 7);
		}

		public static string Qt()
		{
			return CachedStrings[10451] ?? rdp(10451, 197524, 7);
		}

		public static string QU()
		{
			return CachedStrings[10452] ?? rdp(10452, 197531, 7);
		}

		public static string Qu()
		{
			return CachedStrings[10453] ?? rdp(10453, 197538, 7);
		}

		public static string QV()
		{
			return CachedStrings[10454] ?? rdp(10454, 197545, 7);
		}

		public static string Qv()
		{
			return CachedStrings[10455] ?? rdp(10455, 197552, 7);
		}

		public static string QW()
		{
			return CachedStrings[10456] ?? rdp(10456, 197559, 7);
		}

		public static string Qw()
		{
			return CachedStrings[10457] ?? rdp(10457, 197566, 7);
		}

		public static string QX()
		{
			return CachedStrings[10458] ?? rdp(10458, 197573, 7);
		}

		public static string Qx()
		{
			return CachedStrings[10459] ?? rdp(10459, 197580, 7);
		}

		public static string QY()
		{
			return CachedStrings[10460] ?? rdp(10460, 197587, 7);
		}

		public static string QZ()
		{
			return CachedStrings[10461] ?? rdp(10461, 197594, 7);
		}

		public static string Qz()
		{
			return CachedStrings[10462] ?? rdp(10462, 197601, 7);
		}

		public static string qa()
		{
			return CachedStrings[10463] ?? rdp(10463, 197608, 7);
		}

		public static string qB()
		{
			return CachedStrings[10464] ?? rdp(10464, 197615, 7);
		}

		public static string qb()
		{
			return CachedStrings[10465] ?? rdp(10465, 197622, 7);
		}

		public static string qC()
		{
			return CachedStrings[10466] ?? rdp(10466, 197629, 7);
		}

		public static string qc()
		{
			return CachedStrings[10467] ?? rdp(10467, 197636, 7);
		}

		public static string qD()
		{
			return CachedStrings[10468] ?? rdp(10468, 197643, 7);
		}

		public static string qd()
		{
			return CachedStrings[10469] ?? rdp(10469, 197650, 7);
		}

		public static string qE()
		{
			return CachedStrings[10470] ?? rdp(10470, 197657, 7);
		}

		public static string qe()
		{
			return CachedStrings[10471] ?? rdp(10471, 197664, 7);
		}

		public static string qF()
		{
			return CachedStrings[10472] ?? rdp(10472, 197671, 7);
		}

		public static string qf()
		{
			return CachedStrings[10473] ?? rdp(10473, 197678, 7);
		}

		public static string qG()
		{
			return CachedStrings[10474] ?? rdp(10474, 197685, 7);
		}

		public static string qg()
		{
			return CachedStrings[10475] ?? rdp(10475, 197692, 7);
		}

		public static string qH()
		{
			return CachedStrings[10476] ?? rdp(10476, 197699, 7);
		}

		public static string qh()
		{
			return CachedStrings[10477] ?? rdp(10477, 197706, 7);
		}

		public static string qI()
		{
			return CachedStrings[10478] ?? rdp(10478, 197713, 7);
		}

		public static string qJ()
		{
			return CachedStrings[10479] ?? rdp(10479, 197720, 7);
		}

		public static string qj()
		{
			return CachedStrings[10480] ?? rdp(10480, 197727, 7);
		}

		public static string qK()
		{
			return CachedStrings[10481] ?? rdp(10481, 197734, 7);
		}

		public static string qL()
		{
			return CachedStrings[10482] ?? rdp(10482, 197741, 7);
		}

		public static string ql()
		{
			return CachedStrings[10483] ?? rdp(10483, 197748, 7);
		}

		public static string qM()
		{
			return CachedStrings[10484] ?? rdp(10484, 197755, 7);
		}

		public static string qm()
		{
			return CachedStrings[10485] ?? rdp(10485, 197762, 7);
		}

		public static string qN()
		{
			return CachedStrings[10486] ?? rdp(10486, 197769, 7);
		}

		public static string qn()
		{
			return CachedStrings[10487] ?? rdp(10487, 197776, 7);
		}

		public static string qO()
		{
			return CachedStrings[10488] ?? rdp(10488, 197783, 7);
		}

		public static string qo()
		{
			return CachedStrings[10489] ?? rdp(10489, 197790, 7);
		}

		public static string qP()
		{
			return CachedStrings[10490] ?? rdp(10490, 197797, 7);
		}

		public static string qp()
		{
			return CachedStrings[10491] ?? rdp(10491, 197804, 7);
		}

		public static string qQ()
		{
			return CachedStrings[10492] ?? rdp(10492, 197811, 7);
		}

		public static string qq()
		{
			return CachedStrings[10493] ?? rdp(10493, 197818, 7);
		}

		public static string qR()
		{
			return CachedStrings[10494] ?? rdp(10494, 197825, 7);
		}

		public static string qr()
		{
			return CachedStrings[10495] ?? rdp(10495, 197832, 7);
		}

		public static string qS()
		{
			return CachedStrings[10496] ?? rdp(10496, 197839, 7);
		}

		public static string qs()
		{
			return CachedStrings[10497] ?? rdp(10497, 197846, 7);
		}

		public static string qT()
		{
			return CachedStrings[10498] ?? rdp(10498, 197853, 7);
		}

		public static string qt()
		{
			return CachedStrings[10499] ?? rdp(10499, 197860, 7);
		}

		public static string qU()
		{
			return CachedStrings[10500] ?? rdp(10500, 197867, 7);
		}

		public static string qu()
		{
			return CachedStrings[10501] ?? rdp(10501, 197874, 7);
		}

		public static string qV()
		{
			return CachedStrings[10502] ?? rdp(10502, 197881, 7);
		}

		public static string qv()
		{
			return CachedStrings[10503] ?? rdp(10503, 197888, 7);
		}

		public static string qW()
		{
			return CachedStrings[10504] ?? rdp(10504, 197895, 7);
		}

		public static string qw()
		{
			return CachedStrings[10505] ?? rdp(10505, 197902, 7);
		}

		public static string qX()
		{
			return CachedStrings[10506] ?? rdp(10506, 197909, 7);
		}

		public static string qx()
		{
			return CachedStrings[10507] ?? rdp(10507, 197916, 7);
		}

		public static string qY()
		{
			return CachedStrings[10508] ?? rdp(10508, 197923, 7);
		}

		public static string qy()
		{
			return CachedStrings[10509] ?? rdp(10509, 197930, 7);
		}

		public static string qZ()
		{
			return CachedStrings[10510] ?? rdp(10510, 197937, 7);
		}

		public static string qz()
		{
			return CachedStrings[10511] ?? rdp(10511, 197944, 7);
		}

		public static string RA()
		{
			return CachedStrings[10512] ?? rdp(10512, 197951, 7);
		}

		public static string Ra()
		{
			return CachedStrings[10513] ?? rdp(10513, 197958, 7);
		}

		public static string RB()
		{
			return CachedStrings[10514] ?? rdp(10514, 197965, 7);
		}

		public static string Rb()
		{
			return CachedStrings[10515] ?? rdp(10515, 197972, 7);
		}

		public static string RC()
		{
			return CachedStrings[10516] ?? rdp(10516, 197979, 7);
		}

		public static string Rc()
		{
			return CachedStrings[10517] ?? rdp(10517, 197986, 7);
		}

		public static string RD()
		{
			return CachedStrings[10518] ?? rdp(10518, 197993, 7);
		}

		public static string Rd()
		{
			return CachedStrings[10519] ?? rdp(10519, 198000, 7);
		}

		public static string RE()
		{
			return CachedStrings[10520] ?? rdp(10520, 198007, 7);
		}

		public static string Re()
		{
			return CachedStrings[10521] ?? rdp(10521, 198014, 7);
		}

		public static string RF()
		{
			return CachedStrings[10522] ?? rdp(10522, 198021, 7);
		}

		public static string Rf()
		{
			return CachedStrings[10523] ?? rdp(10523, 198028, 7);
		}

		public static string RG()
		{
			return CachedStrings[10524] ?? rdp(10524, 198035, 7);
		}

		public static string Rg()
		{
			return CachedStrings[10525] ?? rdp(10525, 198042, 7);
		}

		public static string RH()
		{
			return CachedStrings[10526] ?? rdp(10526, 198049, 7);
		}

		public static string Rh()
		{
			return CachedStrings[10527] ?? rdp(10527, 198056, 7);
		}

		public static string RI()
		{
			return CachedStrings[10528] ?? rdp(10528, 198063, 7);
		}

		public static string Ri()
		{
			return CachedStrings[10529] ?? rdp(10529, 198070, 7);
		}

		public static string RJ()
		{
			return CachedStrings[10530] ?? rdp(10530, 198077, 7);
		}

		public static string Rj()
		{
			return CachedStrings[10531] ?? rdp(10531, 198084, 7);
		}

		public static string RK()
		{
			return CachedStrings[10532] ?? rdp(10532, 198091, 7);
		}

		public static string Rk()
		{
			return CachedStrings[10533] ?? rdp(10533, 198098, 7);
		}

		public static string RL()
		{
			return CachedStrings[10534] ?? rdp(10534, 198105, 7);
		}

		public static string Rl()
		{
			return CachedStrings[10535] ?? rdp(10535, 198112, 7);
		}

		public static string RM()
		{
			return CachedStrings[10536] ?? rdp(10536, 198119, 7);
		}

		public static string Rm()
		{
			return CachedStrings[10537] ?? rdp(10537, 198126, 7);
		}

		public static string RN()
		{
			return CachedStrings[10538] ?? rdp(10538, 198133, 7);
		}

		public static string Rn()
		{
			return CachedStrings[10539] ?? rdp(10539, 198140, 7);
		}

		public static string RO()
		{
			return CachedStrings[10540] ?? rdp(10540, 198147, 7);
		}

		public static string Ro()
		{
			return CachedStrings[10541] ?? rdp(10541, 198154, 7);
		}

		public static string RP()
		{
			return CachedStrings[10542] ?? rdp(10542, 198161, 7);
		}

		public static string Rp()
		{
			return CachedStrings[10543] ?? rdp(10543, 198168, 7);
		}

		public static string RQ()
		{
			return CachedStrings[10544] ?? rdp(10544, 198175, 7);
		}

		public static string Rq()
		{
			return CachedStrings[10545] ?? rdp(10545, 198182, 7);
		}

		public static string RR()
		{
			return CachedStrings[10546] ?? rdp(10546, 198189, 7);
		}

		public static string Rr()
		{
			return CachedStrings[10547] ?? rdp(10547, 198196, 7);
		}

		public static string RS()
		{
			return CachedStrings[10548] ?? rdp(10548, 198203, 7);
		}

		public static string Rs()
		{
			return CachedStrings[10549] ?? rdp(10549, 198210, 7);
		}

		public static string RT()
		{
			return CachedStrings[10550] ?? rdp(10550, 198217, 7);
		}

		public static string Rt()
		{
			return CachedStrings[10551] ?? rdp(10551, 198224, 7);
		}

		public static string RU()
		{
			return CachedStrings[10552] ?? rdp(10552, 198231, 7);
		}

		public static string Ru()
		{
			return CachedStrings[10553] ?? rdp(10553, 198238, 7);
		}

		public static string RV()
		{
			return CachedStrings[10554] ?? rdp(10554, 198245, 7);
		}

		public static string Rv()
		{
			return CachedStrings[10555] ?? rdp(10555, 198252, 7);
		}

		public static string RW()
		{
			return CachedStrings[10556] ?? rdp(10556, 198259, 7);
		}

		public static string Rw()
		{
			return CachedStrings[10557] ?? rdp(10557, 198266, 7);
		}

		public static string RX()
		{
			return CachedStrings[10558] ?? rdp(10558, 198273, 7);
		}

		public static string Rx()
		{
			return CachedStrings[10559] ?? rdp(10559, 198280, 7);
		}

		public static string RY()
		{
			return CachedStrings[10560] ?? rdp(10560, 198287, 7);
		}

		public static string Ry()
		{
			return CachedStrings[10561] ?? rdp(10561, 198294, 7);
		}

		public static string RZ()
		{
			return CachedStrings[10562] ?? rdp(10562, 198301, 7);
		}

		public static string Rz()
		{
			return CachedStrings[10563] ?? rdp(10563, 198308, 7);
		}

		public static string rA()
		{
			return CachedStrings[10564] ?? rdp(10564, 198315, 7);
		}

		public static string ra()
		{
			return CachedStrings[10565] ?? rdp(10565, 198322, 7);
		}

		public static string rB()
		{
			return CachedStrings[10566] ?? rdp(10566, 198329, 7);
		}

		public static string rb()
		{
			return CachedStrings[10567] ?? rdp(10567, 198336, 7);
		}

		public static string rC()
		{
			return CachedStrings[10568] ?? rdp(10568, 198343, 7);
		}

		public static string rc()
		{
			return CachedStrings[10569] ?? rdp(10569, 198350, 7);
		}

		public static string rD()
		{
			return CachedStrings[10570] ?? rdp(10570, 198357, 7);
		}

		public static string rd()
		{
			return CachedStrings[10571] ?? rdp(10571, 198364, 7);
		}

		public static string rE()
		{
			return CachedStrings[10572] ?? rdp(10572, 198371, 7);
		}

		public static string re()
		{
			return CachedStrings[10573] ?? rdp(10573, 198378, 7);
		}

		public static string rF()
		{
			return CachedStrings[10574] ?? rdp(10574, 198385, 7);
		}

		public static string rf()
		{
			return CachedStrings[10575] ?? rdp(10575, 198392, 7);
		}

		public static string rG()
		{
			return CachedStrings[10576] ?? rdp(10576, 198399, 7);
		}

		public static string rg()
		{
			return CachedStrings[10577] ?? rdp(10577, 198406, 7);
		}

		public static string rH()
		{
			return CachedStrings[10578] ?? rdp(10578, 198413, 7);
		}

		public static string rh()
		{
			return CachedStrings[10579] ?? rdp(10579, 198420, 7);
		}

		public static string rI()
		{
			return CachedStrings[10580] ?? rdp(10580, 198427, 7);
		}

		public static string ri()
		{
			return CachedStrings[10581] ?? rdp(10581, 198434, 7);
		}

		public static string rJ()
		{
			return CachedStrings[10582] ?? rdp(10582, 198441, 7);
		}

		public static string rj()
		{
			return CachedStrings[10583] ?? rdp(10583, 198448, 7);
		}

		public static string rK()
		{
			return CachedStrings[10584] ?? rdp(10584, 198455, 7);
		}

		public static string rk()
		{
			return CachedStrings[10585] ?? rdp(10585, 198462, 7);
		}

		public static string rL()
		{
			return CachedStrings[10586] ?? rdp(10586, 198469, 7);
		}

		public static string rl()
		{
			return CachedStrings[10587] ?? rdp(10587, 198476, 7);
		}

		public static string rM()
		{
			return CachedStrings[10588] ?? rdp(10588, 198483, 7);
		}

		public static string rm()
		{
			return CachedStrings[10589] ?? rdp(10589, 198490, 7);
		}

		public static string rN()
		{
			return CachedStrings[10590] ?? rdp(10590, 198497, 7);
		}

		public static string rn()
		{
			return CachedStrings[10591] ?? rdp(10591, 198504, 7);
		}

		public static string rO()
		{
			return CachedStrings[10592] ?? rdp(10592, 198511, 7);
		}

		public static string ro()
		{
			return CachedStrings[10593] ?? rdp(10593, 198518, 7);
		}

		public static string rP()
		{
			return CachedStrings[10594] ?? rdp(10594, 198525, 7);
		}

		public static string rp()
		{
			return CachedStrings[10595] ?? rdp(10595, 198532, 7);
		}

		public static string rQ()
		{
			return CachedStrings[10596] ?? rdp(10596, 198539, 7);
		}

		public static string rq()
		{
			return CachedStrings[10597] ?? rdp(10597, 198546, 7);
		}

		public static string rR()
		{
			return CachedStrings[10598] ?? rdp(10598, 198553, 7);
		}

		public static string rr()
		{
			return CachedStrings[10599] ?? rdp(10599, 198560, 7);
		}

		public static string rS()
		{
			return CachedStrings[10600] ?? rdp(10600, 198567, 7);
		}

		public static string rs()
		{
			return CachedStrings[10601] ?? rdp(10601, 198574, 7);
		}

		public static string rT()
		{
			return CachedStrings[10602] ?? rdp(10602, 198581, 7);
		}

		public static string rt()
		{
			return CachedStrings[10603] ?? rdp(10603, 198588, 7);
		}

		public static string rU()
		{
			return CachedStrings[10604] ?? rdp(10604, 198595, 7);
		}

		public static string ru()
		{
			return CachedStrings[10605] ?? rdp(10605, 198602, 7);
		}

		public static string rV()
		{
			return CachedStrings[10606] ?? rdp(10606, 198609, 7);
		}

		public static string rv()
		{
			return CachedStrings[10607] ?? rdp(10607, 198616, 7);
		}

		public static string rW()
		{
			return CachedStrings[10608] ?? rdp(10608, 198623, 7);
		}

		public static string rw()
		{
			return CachedStrings[10609] ?? rdp(10609, 198630, 7);
		}

		public static string rX()
		{
			return CachedStrings[10610] ?? rdp(10610, 198637, 7);
		}

		public static string rx()
		{
			return CachedStrings[10611] ?? rdp(10611, 198644, 7);
		}

		public static string rY()
		{
			return CachedStrings[10612] ?? rdp(10612, 198651, 7);
		}

		public static string ry()
		{
			return CachedStrings[10613] ?? rdp(10613, 198658, 7);
		}

		public static string rZ()
		{
			return CachedStrings[10614] ?? rdp(10614, 198665, 7);
		}

		public static string rz()
		{
			return CachedStrings[10615] ?? rdp(10615, 198672, 7);
		}

		public static string SA()
		{
			return CachedStrings[10616] ?? rdp(10616, 198679, 7);
		}

		public static string Sa()
		{
			return CachedStrings[10617] ?? rdp(10617, 198686, 7);
		}

		public static string SB()
		{
			return CachedStrings[10618] ?? rdp(10618, 198693, 7);
		}

		public static string Sb()
		{
			return CachedStrings[10619] ?? rdp(10619, 198700, 7);
		}

		public static string SC()
		{
			return CachedStrings[10620] ?? rdp(10620, 198707, 7);
		}

		public static string Sc()
		{
			return CachedStrings[10621] ?? rdp(10621, 198714, 7);
		}

		public static string SD()
		{
			return CachedStrings[10622] ?? rdp(10622, 198721, 7);
		}

		public static string Sd()
		{
			return CachedStrings[10623] ?? rdp(10623, 198728, 7);
		}

		public static string SE()
		{
			return CachedStrings[10624] ?? rdp(10624, 198735, 7);
		}

		public static string Se()
		{
			return CachedStrings[10625] ?? rdp(10625, 198742, 7);
		}

		public static string SF()
		{
			return CachedStrings[10626] ?? rdp(10626, 198749, 7);
		}

		public static string Sf()
		{
			return CachedStrings[10627] ?? rdp(10627, 198756, 7);
		}

		public static string SG()
		{
			return CachedStrings[10628] ?? rdp(10628, 198763, 7);
		}

		public static string Sg()
		{
			return CachedStrings[10629] ?? rdp(10629, 198770, 7);
		}

		public static string SH()
		{
			return CachedStrings[10630] ?? rdp(10630, 198777, 7);
		}

		public static string Sh()
		{
			return CachedStrings[10631] ?? rdp(10631, 198784, 7);
		}

		public static string SI()
		{
			return CachedStrings[10632] ?? rdp(10632, 198791, 7);
		}

		public static string Si()
		{
			return CachedStrings[10633] ?? rdp(10633, 198798, 7);
		}

		public static string SJ()
		{
			return CachedStrings[10634] ?? rdp(10634, 198805, 7);
		}

		public static string Sj()
		{
			return CachedStrings[10635] ?? rdp(10635, 198812, 7);
		}

		public static string SK()
		{
			return CachedStrings[10636] ?? rdp(10636, 198819, 7);
		}

		public static string Sk()
		{
			return CachedStrings[10637] ?? rdp(10637, 198826, 7);
		}

		public static string SL()
		{
			return CachedStrings[10638] ?? rdp(10638, 198833, 7);
		}

		public static string Sl()
		{
			return CachedStrings[10639] ?? rdp(10639, 198840, 7);
		}

		public static string SM()
		{
			return CachedStrings[10640] ?? rdp(10640, 198847, 7);
		}

		public static string Sm()
		{
			return CachedStrings[10641] ?? rdp(10641, 198854, 7);
		}

		public static string SN()
		{
			return CachedStrings[10642] ?? rdp(10642, 198861, 7);
		}

		public static string DefaultTheme()
		{
			return CachedStrings[10643] ?? rdp(10643, 198868, 7);
		}

		public static string ToxicName()
		{
			return CachedStrings[10644] ?? rdp(10644, 198875, 7);
		}

		public static string ToxicSummary()
		{
			return CachedStrings[10645] ?? rdp(10645, 198882, 7);
		}

		public static string ToxicTag()
		{
			return CachedStrings[10646] ?? rdp(10646, 198889, 7);
		}

		public static string AmbientPhrase1()
		{
			return CachedStrings[10647] ?? rdp(10647, 198896, 7);
		}

		public static string AmbientPhrase2()
		{
			return CachedStrings[10648] ?? rdp(10648, 198903, 7);
		}

		public static string ToxicSubtitle()
		{
			return CachedStrings[10649] ?? rdp(10649, 198910, 7);
		}

		public static string ToxicCaption()
		{
			return CachedStrings[10650] ?? rdp(10650, 198917, 7);
		}

		public static string ToxicPrefix()
		{
			return CachedStrings[10651] ?? rdp(10651, 198924, 7);
		}

		public static string ToxicLine1()
		{
			return CachedStrings[10652] ?? rdp(10652, 198931, 7);
		}

		public static string ToxicLine2()
		{
			return CachedStrings[10653] ?? rdp(10653, 198938, 7);
		}

		public static string ToxicCue1()
		{
			return CachedStrings[10654] ?? rdp(10654, 198945, 7);
		}

		public static string ToxicCue2()
		{
			return CachedStrings[10655] ?? rdp(10655, 198952, 7);
		}

		public static string ToxicCue3()
		{
			return CachedStrings[10656] ?? rdp(10656, 198959, 7);
		}

		public static string ToxicCue4()
		{
			return CachedStrings[10657] ?? rdp(10657, 198966, 7);
		}

		public static string ToxicCue5()
		{
			return CachedStrings[10658] ?? rdp(10658, 198973, 7);
		}

		public static string ToxicHint1()
		{
			return CachedStrings[10659] ?? rdp(10659, 198980, 7);
		}

		public static string ToxicHint2()
		{
			return CachedStrings[10660] ?? rdp(10660, 198987, 7);
		}

		public static string InfernoName()
		{
			return CachedStrings[10661] ?? rdp(10661, 198994, 7);
		}

		public static string InfernoSummary()
		{
			return CachedStrings[10662] ?? rdp(10662, 199001, 7);
		}

		public static string InfernoTag()
		{
			return CachedStrings[10663] ?? rdp(10663, 199008, 7);
		}

		public static string AmbientPhrase3()
		{
			return CachedStrings[10664] ?? rdp(10664, 199015, 7);
		}

		public static string AmbientPhrase4()
		{
			return CachedStrings[10665] ?? rdp(10665, 199022, 7);
		}

		public static string InfernoSubtitle()
		{
			return CachedStrings[10666] ?? rdp(10666, 199029, 7);
		}

		public static string InfernoCaption()
		{
			return CachedStrings[10667] ?? rdp(10667, 199036, 7);
		}

		public static string InfernoPrefix()
		{
			return CachedStrings[10668] ?? rdp(10668, 199043, 7);
		}

		public static string InfernoLine1()
		{
			return CachedStrings[10669] ?? rdp(10669, 199050, 7);
		}

		public static string InfernoLine2()
		{
			return CachedStrings[10670] ?? rdp(10670, 199057, 7);
		}

		public static string InfernoCue1()
		{
			return CachedStrings[10671] ?? rdp(10671, 199064, 7);
		}

		public static string InfernoCue2()
		{
			return CachedStrings[10672] ?? rdp(10672, 199071, 7);
		}

		public static string InfernoCue3()
		{
			return CachedStrings[10673] ?? rdp(10673, 199078, 7);
		}

		public static string InfernoCue4()
		{
			return CachedStrings[10674] ?? rdp(10674, 199085, 7);
		}

		public static string InfernoHint1()
		{
			return CachedStrings[10675] ?? rdp(10675, 199092, 7);
		}

		public static string InfernoHint2()
		{
			return CachedStrings[10676] ?? rdp(10676, 199099, 7);
		}

		public static string InfernoHint3()
		{
			return CachedStrings[10677] ?? rdp(10677, 199106, 7);
		}

		public static string BloomName()
		{
			return CachedStrings[10678] ?? rdp(10678, 199113, 7);
		}

		public static string BloomSummary()
		{
			return CachedStrings[10679] ?? rdp(10679, 199120, 7);
		}

		public static string BloomTag()
		{
			return CachedStrings[10680] ?? rdp(10680, 199127, 7);
		}

		public static string AmbientPhrase5()
		{
			return CachedStrings[10681] ?? rdp(10681, 199134, 7);
		}

		public static string AmbientPhrase6()
		{
			return CachedStrings[10682] ?? rdp(10682, 199141, 7);
		}

		public static string BloomSubtitle()
		{
			return CachedStrings[10683] ?? rdp(10683, 199148, 7);
		}

		public static string BloomCaption()
		{
			return CachedStrings[10684] ?? rdp(10684, 199155, 7);
		}

		public static string BloomPrefix()
		{
			return CachedStrings[10685] ?? rdp(10685, 199162, 7);
		}

		public static string BloomLine1()
		{
			return CachedStrings[10686] ?? rdp(10686, 199169, 7);
		}

		public static string BloomLine2()
		{
			return CachedStrings[10687] ?? rdp(10687, 199176, 7);
		}

		public static string BloomCue1()
		{
			return CachedStrings[10688] ?? rdp(10688, 199183, 7);
		}

		public static string BloomCue2()
		{
			return CachedStrings[10689] ?? rdp(10689, 199190, 7);
		}

		public static string BloomCue3()
		{
			return CachedStrings[10690] ?? rdp(10690, 199197, 7);
		}

		public static string BloomCue4()
		{
			return CachedStrings[10691] ?? rdp(10691, 199204, 7);
		}

		public static string BloomCue5()
		{
			return CachedStrings[10692] ?? rdp(10692, 199211, 7);
		}

		public static string BloomHint1()
		{
			return CachedStrings[10693] ?? rdp(10693, 199218, 7);
		}

		public static string BloomHint2()
		{
			return CachedStrings[10694] ?? rdp(10694, 199225, 7);
		}

		public static string BloomHint3()
		{
			return CachedStrings[10695] ?? rdp(10695, 199232, 7);
		}

		public static string FrostName()
		{
			return CachedStrings[10696] ?? rdp(10696, 199239, 7);
		}

		public static string FrostSummary()
		{
			return CachedStrings[10697] ?? rdp(10697, 199246, 7);
		}

		public static string FrostTag()
		{
			return CachedStrings[10698] ?? rdp(10698, 199253, 7);
		}

		public static string FrostSubtitle()
		{
			return CachedStrings[10699] ?? rdp(10699, 199260, 7);
		}

		public static string FrostCaption()
		{
			return CachedStrings[10700] ?? rdp(10700, 199267, 7);
		}

		public static string FrostLine1()
		{
			return CachedStrings[10701] ?? rdp(10701, 199274, 7);
		}

		public static string FrostLine2()
		{
			return CachedStrings[10702] ?? rdp(10702, 199281, 7);
		}

		public static string FrostCue1()
		{
			return CachedStrings[10703] ?? rdp(10703, 199288, 7);
		}

		public static string FrostCue2()
		{
			return CachedStrings[10704] ?? rdp(10704, 199295, 7);
		}

		public static string FrostCue3()
		{
			return CachedStrings[10705] ?? rdp(10705, 199302, 7);
		}

		public static string FrostCue4()
		{
			return CachedStrings[10706] ?? rdp(10706, 199309, 7);
		}

		public static string FrostHint1()
		{
			return CachedStrings[10707] ?? rdp(10707, 199316, 7);
		}

		public static string FrostHint2()
		{
			return CachedStrings[10708] ?? rdp(10708, 199323, 7);
		}

		public static string FrostHint3()
		{
			return CachedStrings[10709] ?? rdp(10709, 199330, 7);
		}

		public static string FrostHint4()
		{
			return CachedStrings[10710] ?? rdp(10710, 199337, 7);
		}

		public static string FrostHint5()
		{
			return CachedStrings[10711] ?? rdp(10711, 199344, 7);
		}

		public static string CursedName()
		{
			return CachedStrings[10712] ?? rdp(10712, 199351, 7);
		}

		public static string CursedSummary()
		{
			return CachedStrings[10713] ?? rdp(10713, 199358, 7);
		}

		public static string CursedTag()
		{
			return CachedStrings[10714] ?? rdp(10714, 199365, 7);
		}

		public static string CursedSubtitle()
		{
			return CachedStrings[10715] ?? rdp(10715, 199372, 7);
		}

		public static string CursedCaption()
		{
			return CachedStrings[10716] ?? rdp(10716, 199379, 7);
		}

		public static string CursedPrefix()
		{
			return CachedStrings[10717] ?? rdp(10717, 199386, 7);
		}

		public static string CursedLine1()
		{
			return CachedStrings[10718] ?? rdp(10718, 199393, 7);
		}

		public static string CursedLine2()
		{
			return CachedStrings[10719] ?? rdp(10719, 199400, 7);
		}

		public static string CursedCue1()
		{
			return CachedStrings[10720] ?? rdp(10720, 199407, 7);
		}

		public static string CursedCue2()
		{
			return CachedStrings[10721] ?? rdp(10721, 199414, 7);
		}

		public static string CursedCue3()
		{
			return CachedStrings[10722] ?? rdp(10722, 199421, 7);
		}

		public static string CursedCue4()
		{
			return CachedStrings[10723] ?? rdp(10723, 199428, 7);
		}

		public static string CursedCue5()
		{
			return CachedStrings[10724] ?? rdp(10724, 199435, 7);
		}

		public static string CursedHint1()
		{
			return CachedStrings[10725] ?? rdp(10725, 199442, 7);
		}

		public static string CursedHint2()
		{
			return CachedStrings[10726] ?? rdp(10726, 199449, 7);
		}

		public static string CursedHint3()
		{
			return CachedStrings[10727] ?? rdp(10727, 199456, 7);
		}

		public static string CursedHint4()
		{
			return CachedStrings[10728] ?? rdp(10728, 199463, 7);
		}

		public static string TidalName()
		{
			return CachedStrings[10729] ?? rdp(10729, 199470, 7);
		}

		public static string TidalSummary()
		{
			return CachedStrings[10730] ?? rdp(10730, 199477, 7);
		}

		public static string TidalTag()
		{
			return CachedStrings[10731] ?? rdp(10731, 199484, 7);
		}

		public static string TidalSubtitle()
		{
			return CachedStrings[10732] ?? rdp(10732, 199491, 7);
		}

		public static string TidalCaption()
		{
			return CachedStrings[10733] ?? rdp(10733, 199498, 7);
		}

		public static string TidalPrefix()
		{
			return CachedStrings[10734] ?? rdp(10734, 199505, 7);
		}

		public static string TidalLine1()
		{
			return CachedStrings[10735] ?? rdp(10735, 199512, 7);
		}

		public static string TidalLine2()
		{
			return CachedStrings[10736] ?? rdp(10736, 199519, 7);
		}

		public static string TidalCue1()
		{
			return CachedStrings[10737] ?? rdp(10737, 199526, 7);
		}

		public static string TidalCue2()
		{
			return CachedStrings[10738] ?? rdp(10738, 199533, 7);
		}

		public static string TidalCue3()
		{
			return CachedStrings[10739] ?? rdp(10739, 199540, 7);
		}

		public static string TidalCue4()
		{
			return CachedStrings[10740] ?? rdp(10740, 199547, 7);
		}

		public static string TidalCue5()
		{
			return CachedStrings[10741] ?? rdp(10741, 199554, 7);
		}

		public static string TidalCue6()
		{
			return CachedStrings[10742] ?? rdp(10742, 199561, 7);
		}

		public static string TidalHint1()
		{
			return CachedStrings[10743] ?? rdp(10743, 199568, 7);
		}

		public static string TidalHint2()
		{
			return CachedStrings[10744] ?? rdp(10744, 199575, 7);
		}

		public static string TidalHint3()
		{
			return CachedStrings[10745] ?? rdp(10745, 199582, 7);
		}

		public static string TidalHint4()
		{
			return CachedStrings[10746] ?? rdp(10746, 199589, 7);
		}

		public static string VolcanicName()
		{
			return CachedStrings[10747] ?? rdp(10747, 199596, 7);
		}

		public static string VolcanicSummary()
		{
			return CachedStrings[10748] ?? rdp(10748, 199603, 7);
		}

		public static string VolcanicTag()
		{
			return CachedStrings[10749] ?? rdp(10749, 199610, 7);
		}

		public static string VolcanicSubtitle()
		{
			return CachedStrings[10750] ?? rdp(10750, 199617, 7);
		}

		public static string VolcanicCaption()
		{
			return CachedStrings[10751] ?? rdp(10751, 199624, 7);
		}

		public static string VolcanicPrefix()
		{
			return CachedStrings[10752] ?? rdp(10752, 199631, 7);
		}

		public static string VolcanicLine1()
		{
			return CachedStrings[10753] ?? rdp(10753, 199638, 7);
		}

		public static string VolcanicLine2()
		{
			return CachedStrings[10754] ?? rdp(10754, 199645, 7);
		}

		public static string VolcanicCue1()
		{
			return CachedStrings[10755] ?? rdp(10755, 199652, 7);
		}

		public static string VolcanicCue2()
		{
			return CachedStrings[10756] ?? rdp(10756, 199659, 7);
		}

		public static string VolcanicCue3()
		{
			return CachedStrings[10757] ?? rdp(10757, 199666, 7);
		}

		public static string VolcanicCue4()
		{
			return CachedStrings[10758] ?? rdp(10758, 199673, 7);
		}

		public static string VolcanicHint1()
		{
			return CachedStrings[10759] ?? rdp(10759, 199680, 7);
		}

		public static string VolcanicHint2()
		{
			return CachedStrings[10760] ?? rdp(10760, 199687, 7);
		}

		public static string VolcanicHint3()
		{
			return CachedStrings[10761] ?? rdp(10761, 199694, 7);
		}

		public static string VolcanicHint4()
		{
			return CachedStrings[10762] ?? rdp(10762, 199701, 7);
		}

		public static string RadiantName()
		{
			return CachedStrings[10763] ?? rdp(10763, 199708, 7);
		}

		public static string RadiantSummary()
		{
			return CachedStrings[10764] ?? rdp(10764, 199715, 7);
		}

		public static string RadiantTag()
		{
			return CachedStrings[10765] ?? rdp(10765, 199722, 7);
		}

		public static string RadiantSubtitle()
		{
			return CachedStrings[10766] ?? rdp(10766, 199729, 7);
		}

		public static string RadiantCaption()
		{
			return CachedStrings[10767] ?? rdp(10767, 199736, 7);
		}

		public static string MarkerLabel()
		{
			return CachedStrings[10768] ?? rdp(10768, 199743, 7);
		}

		public static string RadiantPrefix()
		{
			return CachedStrings[10769] ?? rdp(10769, 199750, 7);
		}

		public static string RadiantLine1()
		{
			return CachedStrings[10770] ?? rdp(10770, 199757, 7);
		}

		public static string RadiantLine2()
		{
			return CachedStrings[10771] ?? rdp(10771, 199764, 7);
		}

		public static string RadiantCue1()
		{
			return CachedStrings[10772] ?? rdp(10772, 199771, 7);
		}

		public static string RadiantCue2()
		{
			return CachedStrings[10773] ?? rdp(10773, 199778, 7);
		}

		public static string RadiantCue3()
		{
			return CachedStrings[10774] ?? rdp(10774, 199785, 7);
		}

		public static string RadiantCue4()
		{
			return CachedStrings[10775] ?? rdp(10775, 199792, 7);
		}

		public static string RadiantHint1()
		{
			return CachedStrings[10776] ?? rdp(10776, 199799, 7);
		}

		public static string RadiantHint2()
		{
			return CachedStrings[10777] ?? rdp(10777, 199806, 7);
		}

		public static string RadiantHint3()
		{
			return CachedStrings[10778] ?? rdp(10778, 199813, 7);
		}

		public static string DuneName()
		{
			return CachedStrings[10779] ?? rdp(10779, 199820, 7);
		}

		public static string DuneSummary()
		{
			return CachedStrings[10780] ?? rdp(10780, 199827, 7);
		}

		public static string DuneTag()
		{
			return CachedStrings[10781] ?? rdp(10781, 199834, 7);
		}

		public static string DuneSubtitle()
		{
			return CachedStrings[10782] ?? rdp(10782, 199841, 7);
		}

		public static string DuneCaption()
		{
			return CachedStrings[10783] ?? rdp(10783, 199848, 7);
		}

		public static string DunePrefix()
		{
			return CachedStrings[10784] ?? rdp(10784, 199855, 7);
		}

		public static string DuneLine1()
		{
			return CachedStrings[10785] ?? rdp(10785, 199862, 7);
		}

		public static string DuneLine2()
		{
			return CachedStrings[10786] ?? rdp(10786, 199869, 7);
		}

		public static string DuneCue1()
		{
			return CachedStrings[10787] ?? rdp(10787, 199876, 7);
		}

		public static string DuneCue2()
		{
			return CachedStrings[10788] ?? rdp(10788, 199883, 7);
		}

		public static string DuneCue3()
		{
			return CachedStrings[10789] ?? rdp(10789, 199890, 7);
		}

		public static string DuneCue4()
		{
			return CachedStrings[10790] ?? rdp(10790, 199897, 7);
		}

		public static string DuneHint1()
		{
			return CachedStrings[10791] ?? rdp(10791, 199904, 7);
		}

		public static string DuneHint2()
		{
			return CachedStrings[10792] ?? rdp(10792, 199911, 7);
		}

		public static string DuneHint3()
		{
			return CachedStrings[10793] ?? rdp(10793, 199918, 7);
		}

		public static string DuneHint4()
		{
			return CachedStrings[10794] ?? rdp(10794, 199925, 7);
		}

		public static string VoidName()
		{
			return CachedStrings[10795] ?? rdp(10795, 199932, 7);
		}

		public static string VoidSummary()
		{
			return CachedStrings[10796] ?? rdp(10796, 199939, 7);
		}

		public static string VoidTag()
		{
			return CachedStrings[10797] ?? rdp(10797, 199946, 7);
		}

		public static string VoidSubtitle()
		{
			return CachedStrings[10798] ?? rdp(10798, 199953, 7);
		}

		public static string VoidCaption()
		{
			return CachedStrings[10799] ?? rdp(10799, 199960, 7);
		}

		public static string VoidPrefix()
		{
			return CachedStrings[10800] ?? rdp(10800, 199967, 7);
		}

		public static string VoidLine1()
		{
			return CachedStrings[10801] ?? rdp(10801, 199974, 7);
		}

		public static string VoidLine2()
		{
			return CachedStrings[10802] ?? rdp(10802, 199981, 7);
		}

		public static string VoidCue1()
		{
			return CachedStrings[10803] ?? rdp(10803, 199988, 7);
		}

		public static string VoidCue2()
		{
			return CachedStrings[10804] ?? rdp(10804, 199995, 7);
		}

		public static string VoidCue3()
		{
			return CachedStrings[10805] ?? rdp(10805, 200002, 7);
		}

		public static string VoidCue4()
		{
			return CachedStrings[10806] ?? rdp(10806, 200009, 7);
		}

		public static string VoidHint1()
		{
			return CachedStrings[10807] ?? rdp(10807, 200016, 7);
		}

		public static string VoidHint2()
		{
			return CachedStrings[10808] ?? rdp(10808, 200023, 7);
		}

		public static string VoidHint3()
		{
			return CachedStrings[10809] ?? rdp(10809, 200030, 7);
		}

		public static string VoidHint4()
		{
			return CachedStrings[10810] ?? rdp(10810, 200037, 7);
		}

		public static string VoidHint5()
		{
			return CachedStrings[10811] ?? rdp(10811, 200044, 7);
		}

		public static string aEX()
		{
			return CachedStrings[10812] ?? rdp(10812, 200051, 7);
		}

		public static string aEx()
		{
			return CachedStrings[10813] ?? rdp(10813, 200058, 7);
		}

		public static string aHG()
		{
			return CachedStrings[10814] ?? rdp(10814, 200065, 7);
		}

		public static string aHg()
		{
			return CachedStrings[10815] ?? rdp(10815, 200072, 7);
		}

		public static string aHH()
		{
			return CachedStrings[10816] ?? rdp(10816, 200079, 7);
		}

		public static string aHh()
		{
			return CachedStrings[10817] ?? rdp(10817, 200086, 7);
		}

		public static string aHI()
		{
			return CachedStrings[10818] ?? rdp(10818, 200093, 7);
		}

		public static string aEY()
		{
			return CachedStrings[10819] ?? rdp(10819, 200100, 7);
		}

		public static string aEy()
		{
			return CachedStrings[10820] ?? rdp(10820, 200107, 7);
		}

		public static string aEZ()
		{
			return CachedStrings[10821] ?? rdp(10821, 200114, 7);
		}

		public static string aEz()
		{
			return CachedStrings[10822] ?? rdp(10822, 200121, 7);
		}

		public static string aeA()
		{
			return CachedStrings[10823] ?? rdp(10823, 200128, 7);
		}

		public static string aea()
		{
			return CachedStrings[10824] ?? rdp(10824, 200135, 7);
		}

		public static string aeB()
		{
			return CachedStrings[10825] ?? rdp(10825, 200142, 7);
		}

		public static string aeb()
		{
			return CachedStrings[10826] ?? rdp(10826, 200149, 7);
		}

		public static string adi()
		{
			return CachedStrings[10827] ?? rdp(10827, 200156, 7);
		}

		public static string adJ()
		{
			return CachedStrings[10828] ?? rdp(10828, 200163, 7);
		}

		public static string @add()
		{
			return CachedStrings[10829] ?? rdp(10829, 200170, 7);
		}

		public static string adE()
		{
			return CachedStrings[10830] ?? rdp(10830, 200177, 7);
		}

		public static string adj()
		{
			return CachedStrings[10831] ?? rdp(10831, 200184, 7);
		}

		public static string adK()
		{
			return CachedStrings[10832] ?? rdp(10832, 200191, 7);
		}

		public static string adk()
		{
			return CachedStrings[10833] ?? rdp(10833, 200198, 7);
		}

		public static string adL()
		{
			return CachedStrings[10834] ?? rdp(10834, 200205, 7);
		}

		public static string adl()
		{
			return CachedStrings[10835] ?? rdp(10835, 200212, 7);
		}

		public static string adM()
		{
			return CachedStrings[10836] ?? rdp(10836, 200219, 7);
		}

		public static string adm()
		{
			return CachedStrings[10837] ?? rdp(10837, 200226, 7);
		}

		public static string adN()
		{
			return CachedStrings[10838] ?? rdp(10838, 200233, 7);
		}

		public static string adn()
		{
			return CachedStrings[10839] ?? rdp(10839, 200240, 7);
		}

		public static string adO()
		{
			return CachedStrings[10840] ?? rdp(10840, 200247, 7);
		}

		public static string ado()
		{
			return CachedStrings[10841] ?? rdp(10841, 200254, 7);
		}

		public static string adp()
		{
			return CachedStrings[10842] ?? rdp(10842, 200261, 7);
		}

		public static string adQ()
		{
			return CachedStrings[10843] ?? rdp(10843, 200268, 7);
		}

		public static string adq()
		{
			return CachedStrings[10844] ?? rdp(10844, 200275, 7);
		}

		public static string adR()
		{
			return CachedStrings[10845] ?? rdp(10845, 200282, 7);
		}

		public static string adr()
		{
			return CachedStrings[10846] ?? rdp(10846, 200289, 7);
		}

		public static string adS()
		{
			return CachedStrings[10847] ?? rdp(10847, 200296, 7);
		}

		public static string ads()
		{
			return CachedStrings[10848] ?? rdp(10848, 200303, 7);
		}

		public static string adT()
		{
			return CachedStrings[10849] ?? rdp(10849, 200310, 7);
		}

		public static string adt()
		{
			return CachedStrings[10850] ?? rdp(10850, 200317, 7);
		}

		public static string adU()
		{
			return CachedStrings[10851] ?? rdp(10851, 200324, 7);
		}

		public static string adu()
		{
			return CachedStrings[10852] ?? rdp(10852, 200331, 7);
		}

		public static string adV()
		{
			return CachedStrings[10853] ?? rdp(10853, 200338, 7);
		}

		public static string adv()
		{
			return CachedStrings[10854] ?? rdp(10854, 200345, 7);
		}

		public static string adW()
		{
			return CachedStrings[10855] ?? rdp(10855, 200352, 7);
		}

		public static string adw()
		{
			return CachedStrings[10856] ?? rdp(10856, 200359, 7);
		}

		public static string adX()
		{
			return CachedStrings[10857] ?? rdp(10857, 200366, 7);
		}

		public static string adx()
		{
			return CachedStrings[10858] ?? rdp(10858, 200373, 7);
		}

		public static string adY()
		{
			return CachedStrings[10859] ?? rdp(10859, 200380, 7);
		}

		public static string ady()
		{
			return CachedStrings[10860] ?? rdp(10860, 200387, 7);
		}

		public static string adZ()
		{
			return CachedStrings[10861] ?? rdp(10861, 200394, 7);
		}

		public static string adz()
		{
			return CachedStrings[10862] ?? rdp(10862, 200401, 7);
		}

		public static string aEA()
		{
			return CachedStrings[10863] ?? rdp(10863, 200408, 7);
		}

		public static string aEa()
		{
			return CachedStrings[10864] ?? rdp(10864, 200415, 7);
		}

		public static string aEB()
		{
			return CachedStrings[10865] ?? rdp(10865, 200422, 7);
		}

		public static string aEb()
		{
			return CachedStrings[10866] ?? rdp(10866, 200429, 7);
		}

		public static string aDg()
		{
			return CachedStrings[10867] ?? rdp(10867, 200436, 7);
		}

		public static string aDH()
		{
			return CachedStrings[10868] ?? rdp(10868, 200443, 7);
		}

		public static string aDh()
		{
			return CachedStrings[10869] ?? rdp(10869, 200450, 7);
		}

		public static string aDI()
		{
			return CachedStrings[10870] ?? rdp(10870, 200457, 7);
		}

		public static string aDi()
		{
			return CachedStrings[10871] ?? rdp(10871, 200464, 7);
		}

		public static string aDJ()
		{
			return CachedStrings[10872] ?? rdp(10872, 200471, 7);
		}

		public static string aDj()
		{
			return CachedStrings[10873] ?? rdp(10873, 200478, 7);
		}

		public static string K()
		{
			return CachedStrings[10874] ?? rdp(10874, 200485, 7);
		}

		public static string aDK()
		{
			return CachedStrings[10875] ?? rdp(10875, 200492, 7);
		}

		public static string k()
		{
			return CachedStrings[10876] ?? rdp(10876, 200499, 7);
		}

		public static string aDk()
		{
			return CachedStrings[10877] ?? rdp(10877, 200506, 7);
		}

		public static string aDL()
		{
			return CachedStrings[10878] ?? rdp(10878, 200513, 7);
		}

		public static string aDl()
		{
			return CachedStrings[10879] ?? rdp(10879, 200520, 7);
		}

		public static string aDM()
		{
			return CachedStrings[10880] ?? rdp(10880, 200527, 7);
		}

		public static string aDm()
		{
			return CachedStrings[10881] ?? rdp(10881, 200534, 7);
		}

		public static string N()
		{
			return CachedStrings[10882] ?? rdp(10882, 200541, 7);
		}

		public static string aDN()
		{
			return CachedStrings[10883] ?? rdp(10883, 200548, 7);
		}

		public static string aDn()
		{
			return CachedStrings[10884] ?? rdp(10884, 200555, 7);
		}

		public static string aDO()
		{
			return CachedStrings[10885] ?? rdp(10885, 200562, 7);
		}

		public static string aDo()
		{
			return CachedStrings[10886] ?? rdp(10886, 200569, 7);
		}

		public static string aDP()
		{
			return CachedStrings[10887] ?? rdp(10887, 200576, 7);
		}

		public static string aDp()
		{
			return CachedStrings[10888] ?? rdp(10888, 200583, 7);
		}

		public static string aDQ()
		{
			return CachedStrings[10889] ?? rdp(10889, 200590, 7);
		}

		public static string aDq()
		{
			return CachedStrings[10890] ?? rdp(10890, 200597, 7);
		}

		public static string aDR()
		{
			return CachedStrings[10891] ?? rdp(10891, 200604, 7);
		}

		public static string ChainOutburstLabel()
		{
			return CachedStrings[10892] ?? rdp(10892, 200611, 7);
		}

		public static string EmberShieldSpell()
		{
			return CachedStrings[10893] ?? rdp(10893, 200618, 7);
		}

		public static string DrainHealthSpell()
		{
			return CachedStrings[10894] ?? rdp(10894, 200625, 7);
		}

		public static string ShockwaveBlastSpell()
		{
			return CachedStrings[10895] ?? rdp(10895, 200632, 7);
		}

		public static string WaterBlastSpell()
		{
			return CachedStrings[10896] ?? rdp(10896, 200639, 7);
		}

		public static string LightningChainSpell()
		{
			return CachedStrings[10897] ?? rdp(10897, 200646, 7);
		}

		public static string FireNovaSpell()
		{
			return CachedStrings[10898] ?? rdp(10898, 200653, 7);
		}

		public static string FrostBurstSpell()
		{
			return CachedStrings[10899] ?? rdp(10899, 200660, 7);
		}

		public static string EarthShatterSpell()
		{
			return CachedStrings[10900] ?? rdp(10900, 200667, 7);
		}

		public static string BurnAreaSpell()
		{
			return CachedStrings[10901] ?? rdp(10901, 200674, 7);
		}

		public static string BloodDrainSpell()
		{
			return CachedStrings[10902] ?? rdp(10902, 200681, 7);
		}

		public static string DivinePillarSpell()
		{
			return CachedStrings[10903] ?? rdp(10903, 200688, 7);
		}

		public static string NovaPulseSpell()
		{
			return CachedStrings[10904] ?? rdp(10904, 200695, 7);
		}

		public static string MeteorImpactSpell()
		{
			return CachedStrings[10905] ?? rdp(10905, 200702, 7);
		}

		public static string ImplodeSpell()
		{
			return CachedStrings[10906] ?? rdp(10906, 200709, 7);
		}

		public static string ShockStaticSpell()
		{
			return CachedStrings[10907] ?? rdp(10907, 200716, 7);
		}

		public static string BurnAllNearbySpell()
		{
			return CachedStrings[10908] ?? rdp(10908, 200723, 7);
		}

		public static string SpiralNovaSpell()
		{
			return CachedStrings[10909] ?? rdp(10909, 200730, 7);
		}

		public static string DelayedStrikesSpell()
		{
			return CachedStrings[10910] ?? rdp(10910, 200737, 7);
		}

		public static string EnergyNovaSpell()
		{
			return CachedStrings[10911] ?? rdp(10911, 200744, 7);
		}

		public static string AbsorbBarrierSpell()
		{
			return CachedStrings[10912] ?? rdp(10912, 200751, 7);
		}

		public static string LinkedSpell()
		{
			return CachedStrings[10913] ?? rdp(10913, 200758, 7);
		}

		public static string LightningStrikeSpell()
		{
			return CachedStrings[10914] ?? rdp(10914, 200765, 7);
		}

		public static string MeteorFallSpell()
		{
			return CachedStrings[10915] ?? rdp(10915, 200772, 7);
		}

		public static string FrostNovaSpreadSpell()
		{
			return CachedStrings[10916] ?? rdp(10916, 200779, 7);
		}

		public static string HealingBoltSpell()
		{
			return CachedStrings[10917] ?? rdp(10917, 200786, 7);
		}

		public static string DivineSmiteSpell()
		{
			return CachedStrings[10918] ?? rdp(10918, 200793, 7);
		}

		public static string SpiralBlastSpell()
		{
			return CachedStrings[10919] ?? rdp(10919, 200800, 7);
		}

		public static string TimeDrainSpell()
		{
			return CachedStrings[10920] ?? rdp(10920, 200807, 7);
		}

		public static string ElementalPulseSpell()
		{
			return CachedStrings[10921] ?? rdp(10921, 200814, 7);
		}

		public static string PopupKeyPrefix()
		{
			return CachedStrings[10922] ?? rdp(10922, 200821, 7);
		}

		public static string DrainPopupSuffix()
		{
			return CachedStrings[10923] ?? rdp(10923, 200828, 7);
		}

		public static string ValuePrefix()
		{
			return CachedStrings[10924] ?? rdp(10924, 200835, 7);
		}

		public static string DrainTextSuffix()
		{
			return CachedStrings[10925] ?? rdp(10925, 200842, 7);
		}

		public static string SpeedCapPopupPrefix()
		{
			return CachedStrings[10926] ?? rdp(10926, 200849, 7);
		}

		public static string SpeedCapText()
		{
			return CachedStrings[10927] ?? rdp(10927, 200856, 7);
		}

		public static string HealPopupSuffix()
		{
			return CachedStrings[10928] ?? rdp(10928, 200863, 7);
		}

		public static string aDU()
		{
			return CachedStrings[10929] ?? rdp(10929, 200870, 7);
		}

		public static string aDu()
		{
			return CachedStrings[10930] ?? rdp(10930, 200877, 7);
		}

		public static string aDV()
		{
			return CachedStrings[10931] ?? rdp(10931, 200884, 7);
		}

		public static string aDv()
		{
			return CachedStrings[10932] ?? rdp(10932, 200891, 7);
		}

		public static string aDW()
		{
			return CachedStrings[10933] ?? rdp(10933, 200898, 7);
		}

		public static string aDw()
		{
			return CachedStrings[10934] ?? rdp(10934, 200905, 7);
		}

		public static string aDX()
		{
			return CachedStrings[10935] ?? rdp(10935, 200912, 7);
		}

		public static string aDY()
		{
			return CachedStrings[10936] ?? rdp(10936, 200919, 7);
		}

		public static string aDy()
		{
			return CachedStrings[10937] ?? rdp(10937, 200926, 7);
		}

		public static string aDZ()
		{
			return CachedStrings[10938] ?? rdp(10938, 200933, 7);
		}

		public static string aDz()
		{
			return CachedStrings[10939] ?? rdp(10939, 200940, 7);
		}

		public static string adA()
		{
			return CachedStrings[10940] ?? rdp(10940, 200947, 7);
		}

		public static string ada()
		{
			return CachedStrings[10941] ?? rdp(10941, 200954, 7);
		}

		public static string adB()
		{
			return CachedStrings[10942] ?? rdp(10942, 200961, 7);
		}

		public static string adb()
		{
			return CachedStrings[10943] ?? rdp(10943, 200968, 7);
		}

		public static string adC()
		{
			return CachedStrings[10944] ?? rdp(10944, 200975, 7);
		}

		public static string adc()
		{
			return CachedStrings[10945] ?? rdp(10945, 200982, 7);
		}

		public static string adD()
		{
			return CachedStrings[10946] ?? rdp(10946, 200989, 7);
		}

		public static string ade()
		{
			return CachedStrings[10947] ?? rdp(10947, 200996, 7);
		}

		public static string adF()
		{
			return CachedStrings[10948] ?? rdp(10948, 201003, 7);
		}

		public static string adf()
		{
			return CachedStrings[10949] ?? rdp(10949, 201010, 7);
		}

		public static string adG()
		{
			return CachedStrings[10950] ?? rdp(10950, 201017, 7);
		}

		public static string adg()
		{
			return CachedStrings[10951] ?? rdp(10951, 201024, 7);
		}

		public static string adH()
		{
			return CachedStrings[10952] ?? rdp(10952, 201031, 7);
		}

		public static string adh()
		{
			return CachedStrings[10953] ?? rdp(10953, 201038, 7);
		}

		public static string aEC()
		{
			return CachedStrings[10954] ?? rdp(10954, 201045, 7);
		}

		public static string aEc()
		{
			return CachedStrings[10955] ?? rdp(10955, 201052, 7);
		}

		public static string aED()
		{
			return CachedStrings[10956] ?? rdp(10956, 201059, 7);
		}

		public static string aEd()
		{
			return CachedStrings[10957] ?? rdp(10957, 201066, 7);
		}

		public static string aEE()
		{
			return CachedStrings[10958] ?? rdp(10958, 201073, 7);
		}

		public static string characters_ball
		{
			get { return CachedStrings[10959] ?? rdp(10959, 201080, 7); }
		}

		public static string characters_ball_desc
		{
			get { return CachedStrings[10960] ?? rdp(10960, 201087, 7); }
		}

		public static string characters_ball_res
		{
			get { return CachedStrings[10961] ?? rdp(10961, 201094, 7); }
		}

		public static string characters_ball_p0
		{
			get { return CachedStrings[10962] ?? rdp(10962, 201101, 7); }
		}

		public static string characters_ball_p1
		{
			get { return CachedStrings[10963] ?? rdp(10963, 201108, 7); }
		}

		public static string characters_beholder
		{
			get { return CachedStrings[10964] ?? rdp(10964, 201115, 7); }
		}

		public static string characters_beholder_desc
		{
			get { return CachedStrings[10965] ?? rdp(10965, 201122, 7); }
		}

		public static string characters_beholder_res
		{
			get { return CachedStrings[10966] ?? rdp(10966, 201129, 7); }
		}

		public static string characters_beholder_p0
		{
			get { return CachedStrings[10967] ?? rdp(10967, 201136, 7); }
		}

		public static string characters_beholder_p1
		{
			get { return CachedStrings[10968] ?? rdp(10968, 201143, 7); }
		}

		public static string characters_beholder_p2
		{
			get { return CachedStrings[10969] ?? rdp(10969, 201150, 7); }
		}

		public static string characters_beholder_p3
		{
			get { return CachedStrings[10970] ?? rdp(10970, 201157, 7); }
		}

		public static string characters_assistant
		{
			get { return CachedStrings[10971] ?? rdp(10971, 201164, 7); }
		}

		public static string characters_assistant_desc
		{
			get { return CachedStrings[10972] ?? rdp(10972, 201171, 7); }
		}

		public static string characters_assistant_res
		{
			get { return CachedStrings[10973] ?? rdp(10973, 201178, 7); }
		}

		public static string characters_assistant_p0
		{
			get { return CachedStrings[10974] ?? rdp(10974, 201185, 7); }
		}

		public static string characters_assistant_p1
		{
			get { return CachedStrings[10975] ?? rdp(10975, 201192, 7); }
		}

		public static string monsters_imp
		{
			get { return CachedStrings[10976] ?? rdp(10976, 201199, 7); }
		}

		public static string monsters_imp_desc
		{
			get { return CachedStrings[10977] ?? rdp(10977, 201206, 7); }
		}

		public static string monsters_imp_res
		{
			get { return CachedStrings[10978] ?? rdp(10978, 201213, 7); }
		}

		public static string monsters_imp_p0
		{
			get { return CachedStrings[10979] ?? rdp(10979, 201220, 7); }
		}

		public static string monsters_imp_p1
		{
			get { return CachedStrings[10980] ?? rdp(10980, 201227, 7); }
		}

		public static string monsters_charger
		{
			get { return CachedStrings[10981] ?? rdp(10981, 201234, 7); }
		}

		public static string monsters_charger_desc
		{
			get { return CachedStrings[10982] ?? rdp(10982, 201241, 7); }
		}

		public static string monsters_charger_res
		{
			get { return CachedStrings[10983] ?? rdp(10983, 201248, 7); }
		}

		public static string monsters_charger_p0
		{
			get { return CachedStrings[10984] ?? rdp(10984, 201255, 7); }
		}

		public static string monsters_charger_p1
		{
			get { return CachedStrings[10985] ?? rdp(10985, 201262, 7); }
		}

		public static string monsters_hellknight
		{
			get { return CachedStrings[10986] ?? rdp(10986, 201269, 7); }
		}

		public static string monsters_hellknight_desc
		{
			get { return CachedStrings[10987] ?? rdp(10987, 201276, 7); }
		}

		public static string monsters_hellknight_res
		{
			get { return CachedStrings[10988] ?? rdp(10988, 201283, 7); }
		}

		public static string monsters_hellknight_p0
		{
			get { return CachedStrings[10989] ?? rdp(10989, 201290, 7); }
		}

		public static string monsters_hellknight_p1
		{
			get { return CachedStrings[10990] ?? rdp(10990, 201297, 7); }
		}

		public static string monsters_hellknight_p2
		{
			get { return CachedStrings[10991] ?? rdp(10991, 201304, 7); }
		}

		public static string monsters_lostsoul
		{
			get { return CachedStrings[10992] ?? rdp(10992, 201311, 7); }
		}

		public static string monsters_lostsoul_desc
		{
			get { return CachedStrings[10993] ?? rdp(10993, 201318, 7); }
		}

		public static string monsters_lostsoul_res
		{
			get { return CachedStrings[10994] ?? rdp(10994, 201325, 7); }
		}

		public static string monsters_lostsoul_p0
		{
			get { return CachedStrings[10995] ?? rdp(10995, 201332, 7); }
		}

		public static string monsters_lostsoul_p1
		{
			get { return CachedStrings[10996] ?? rdp(10996, 201339, 7); }
		}

		public static string monsters_lostsoul_p2
		{
			get { return CachedStrings[10997] ?? rdp(10997, 201346, 7); }
		}

		public static string monsters_chaingunner
		{
			get { return CachedStrings[10998] ?? rdp(10998, 201353, 7); }
		}

		public static string monsters_chaingunner_desc
		{
			get { return CachedStrings[10999] ?? rdp(10999, 201360, 7); }
		}

		public static string monsters_chaingunner_res
		{
			get { return CachedStrings[11000] ?? rdp(11000, 201367, 7); }
		}

		public static string monsters_chaingunner_p0
		{
			get { return CachedStrings[11001] ?? rdp(11001, 201374, 7); }
		}

		public static string monsters_chaingunner_p1
		{
			get { return CachedStrings[11002] ?? rdp(11002, 201381, 7); }
		}

		public static string monsters_arachnotron
		{
			get { return CachedStrings[11003] ?? rdp(11003, 201388, 7); }
		}

		public static string monsters_arachnotron_desc
		{
			get { return CachedStrings[11004] ?? rdp(11004, 201395, 7); }
		}

		public static string monsters_arachnotron_res
		{
			get { return CachedStrings[11005] ?? rdp(11005, 201402, 7); }
		}

		public static string monsters_arachnotron_p0
		{
			get { return CachedStrings[11006] ?? rdp(11006, 201409, 7); }
		}

		public static string monsters_arachnotron_p1
		{
			get { return CachedStrings[11007] ?? rdp(11007, 201416, 7); }
		}

		public static string monsters_arachnotron_p2
		{
			get { return CachedStrings[11008] ?? rdp(11008, 201423, 7); }
		}

		public static string monsters_zombieman
		{
			get { return CachedStrings[11009] ?? rdp(11009, 201430, 7); }
		}

		public static string monsters_zombieman_desc
		{
			get { return CachedStrings[11010] ?? rdp(11010, 201437, 7); }
		}

		public static string monsters_zombieman_res
		{
			get { return CachedStrings[11011] ?? rdp(11011, 201444, 7); }
		}

		public static string monsters_zombieman_p0
		{
			get { return CachedStrings[11012] ?? rdp(11012, 201451, 7); }
		}

		public static string monsters_zombieman_p1
		{
			get { return CachedStrings[11013] ?? rdp(11013, 201458, 7); }
		}

		public static string monsters_zombieman_p2
		{
			get { return CachedStrings[11014] ?? rdp(11014, 201465, 7); }
		}

		public static string monsters_revenant
		{
			get { return CachedStrings[11015] ?? rdp(11015, 201472, 7); }
		}

		public static string monsters_revenant_desc
		{
			get { return CachedStrings[11016] ?? rdp(11016, 201479, 7); }
		}

		public static string monsters_revenant_res
		{
			get { return CachedStrings[11017] ?? rdp(11017, 201486, 7); }
		}

		public static string monsters_revenant_p0
		{
			get { return CachedStrings[11018] ?? rdp(11018, 201493, 7); }
		}

		public static string monsters_revenant_p1
		{
			get { return CachedStrings[11019] ?? rdp(11019, 201500, 7); }
		}

		public static string monsters_imp_burning
		{
			get { return CachedStrings[11020] ?? rdp(11020, 201507, 7); }
		}

		public static string monsters_imp_burning_desc
		{
			get { return CachedStrings[11021] ?? rdp(11021, 201514, 7); }
		}

		public static string monsters_imp_burning_res
		{
			get { return CachedStrings[11022] ?? rdp(11022, 201521, 7); }
		}

		public static string monsters_imp_burning_p0
		{
			get { return CachedStrings[11023] ?? rdp(11023, 201528, 7); }
		}

		public static string monsters_imp_burning_p1
		{
			get { return CachedStrings[11024] ?? rdp(11024, 201535, 7); }
		}

		public static string monsters_mancubus
		{
			get { return CachedStrings[11025] ?? rdp(11025, 201542, 7); }
		}

		public static string monsters_mancubus_desc
		{
			get { return CachedStrings[11026] ?? rdp(11026, 201549, 7); }
		}

		public static string monsters_mancubus_res
		{
			get { return CachedStrings[11027] ?? rdp(11027, 201556, 7); }
		}

		public static string monsters_mancubus_p0
		{
			get { return CachedStrings[11028] ?? rdp(11028, 201563, 7); }
		}

		public static string monsters_mancubus_p1
		{
			get { return CachedStrings[11029] ?? rdp(11029, 201570, 7); }
		}

		public static string monsters_pain_elemental
		{
			get { return CachedStrings[11030] ?? rdp(11030, 201577, 7); }
		}

		public static string monsters_pain_elemental_desc
		{
			get { return CachedStrings[11031] ?? rdp(11031, 201584, 7); }
		}

		public static string monsters_pain_elemental_res
		{
			get { return CachedStrings[11032] ?? rdp(11032, 201591, 7); }
		}

		public static string monsters_pain_elemental_p0
		{
			get { return CachedStrings[11033] ?? rdp(11033, 201598, 7); }
		}

		public static string monsters_pain_elemental_p1
		{
			get { return CachedStrings[11034] ?? rdp(11034, 201605, 7); }
		}

		public static string monsters_baron
		{
			get { return CachedStrings[11035] ?? rdp(11035, 201612, 7); }
		}

		public static string monsters_baron_desc
		{
			get { return CachedStrings[11036] ?? rdp(11036, 201619, 7); }
		}

		public static string monsters_baron_res
		{
			get { return CachedStrings[11037] ?? rdp(11037, 201626, 7); }
		}

		public static string monsters_baron_p0
		{
			get { return CachedStrings[11038] ?? rdp(11038, 201633, 7); }
		}

		public static string monsters_baron_p1
		{
			get { return CachedStrings[11039] ?? rdp(11039, 201640, 7); }
		}

		public static string monsters_nightmare
		{
			get { return CachedStrings[11040] ?? rdp(11040, 201647, 7); }
		}

		public static string monsters_nightmare_desc
		{
			get { return CachedStrings[11041] ?? rdp(11041, 201654, 7); }
		}

		public static string monsters_nightmare_res
		{
			get { return CachedStrings[11042] ?? rdp(11042, 201661, 7); }
		}

		public static string monsters_nightmare_p0
		{
			get { return CachedStrings[11043] ?? rdp(11043, 201668, 7); }
		}

		public static string monsters_nightmare_p1
		{
			get { return CachedStrings[11044] ?? rdp(11044, 201675, 7); }
		}

		public static string monsters_shotgunner
		{
			get { return CachedStrings[11045] ?? rdp(11045, 201682, 7); }
		}

		public static string monsters_shotgunner_desc
		{
			get { return CachedStrings[11046] ?? rdp(11046, 201689, 7); }
		}

		public static string monsters_shotgunner_res
		{
			get { return CachedStrings[11047] ?? rdp(11047, 201696, 7); }
		}

		public static string monsters_shotgunner_p0
		{
			get { return CachedStrings[11048] ?? rdp(11048, 201703, 7); }
		}

		public static string monsters_shotgunner_p1
		{
			get { return CachedStrings[11049] ?? rdp(11049, 201710, 7); }
		}

		public static string monsters_cyberdemon
		{
			get { return CachedStrings[11050] ?? rdp(11050, 201717, 7); }
		}

		public static string monsters_cyberdemon_desc
		{
			get { return CachedStrings[11051] ?? rdp(11051, 201724, 7); }
		}

		public static string monsters_cyberdemon_res
		{
			get { return CachedStrings[11052] ?? rdp(11052, 201731, 7); }
		}

		public static string monsters_cyberdemon_p0
		{
			get { return CachedStrings[11053] ?? rdp(11053, 201738, 7); }
		}

		public static string monsters_mastermind
		{
			get { return CachedStrings[11054] ?? rdp(11054, 201745, 7); }
		}

		public static string monsters_mastermind_desc
		{
			get { return CachedStrings[11055] ?? rdp(11055, 201752, 7); }
		}

		public static string monsters_mastermind_res
		{
			get { return CachedStrings[11056] ?? rdp(11056, 201759, 7); }
		}

		public static string monsters_mastermind_p0
		{
			get { return CachedStrings[11057] ?? rdp(11057, 201766, 7); }
		}

		public static string monsters_mastermind_p1
		{
			get { return CachedStrings[11058] ?? rdp(11058, 201773, 7); }
		}

		public static string monsters_mastermind_p2
		{
			get { return CachedStrings[11059] ?? rdp(11059, 201780, 7); }
		}

		public static string monsters_mastermind_p3
		{
			get { return CachedStrings[11060] ?? rdp(11060, 201787, 7); }
		}

		public static string monsters_archvile
		{
			get { return CachedStrings[11061] ?? rdp(11061, 201794, 7); }
		}

		public static string monsters_archvile_desc
		{
			get { return CachedStrings[11062] ?? rdp(11062, 201801, 7); }
		}

		public static string monsters_archvile_res
		{
			get { return CachedStrings[11063] ?? rdp(11063, 201808, 7); }
		}

		public static string monsters_archvile_p0
		{
			get { return CachedStrings[11064] ?? rdp(11064, 201815, 7); }
		}

		public static string monsters_archvile_p1
		{
			get { return CachedStrings[11065] ?? rdp(11065, 201822, 7); }
		}

		public static string monsters_archvile_p2
		{
			get { return CachedStrings[11066] ?? rdp(11066, 201829, 7); }
		}

		public static string monsters_watchman
		{
			get { return CachedStrings[11067] ?? rdp(11067, 201836, 7); }
		}

		public static string monsters_watchman_desc
		{
			get { return CachedStrings[11068] ?? rdp(11068, 201843, 7); }
		}

		public static string monsters_watchman_res
		{
			get { return CachedStrings[11069] ?? rdp(11069, 201850, 7); }
		}

		public static string monsters_watchman_p0
		{
			get { return CachedStrings[11070] ?? rdp(11070, 201857, 7); }
		}

		public static string monsters_watchman_p1
		{
			get { return CachedStrings[11071] ?? rdp(11071, 201864, 7); }
		}

		public static string monsters_runner
		{
			get { return CachedStrings[11072] ?? rdp(11072, 201871, 7); }
		}

		public static string monsters_runner_desc
		{
			get { return CachedStrings[11073] ?? rdp(11073, 201878, 7); }
		}

		public static string monsters_runner_res
		{
			get { return CachedStrings[11074] ?? rdp(11074, 201885, 7); }
		}

		public static string monsters_runner_p0
		{
			get { return CachedStrings[11075] ?? rdp(11075, 201892, 7); }
		}

		public static string monsters_runner_p1
		{
			get { return CachedStrings[11076] ?? rdp(11076, 201899, 7); }
		}

		public static string monsters_spider_mastermind
		{
			get { return CachedStrings[11077] ?? rdp(11077, 201906, 7); }
		}

		public static string monsters_spider_mastermind_desc
		{
			get { return CachedStrings[11078] ?? rdp(11078, 201913, 7); }
		}

		public static string monsters_spider_mastermind_res
		{
			get { return CachedStrings[11079] ?? rdp(11079, 201920, 7); }
		}

		public static string monsters_spider_mastermind_p0
		{
			get { return CachedStrings[11080] ?? rdp(11080, 201927, 7); }
		}

		public static string monsters_spider_mastermind_p1
		{
			get { return CachedStrings[11081] ?? rdp(11081, 201934, 7); }
		}

		public static string monsters_flamingskull
		{
			get { return CachedStrings[11082] ?? rdp(11082, 201941, 7); }
		}

		public static string monsters_flamingskull_desc
		{
			get { return CachedStrings[11083] ?? rdp(11083, 201948, 7); }
		}

		public static string monsters_flamingskull_res
		{
			get { return CachedStrings[11084] ?? rdp(11084, 201955, 7); }
		}

		public static string monsters_flamingskull_p0
		{
			get { return CachedStrings[11085] ?? rdp(11085, 201962, 7); }
		}

		public static string monsters_flamingskull_p1
		{
			get { return CachedStrings[11086] ?? rdp(11086, 201969, 7); }
		}

		public static string monsters_flamingskull_p2
		{
			get { return CachedStrings[11087] ?? rdp(11087, 201976, 7); }
		}

		public static string dash_rapiddash
		{
			get { return CachedStrings[11088] ?? rdp(11088, 201983, 7); }
		}

		public static string dash_rapiddash_desc
		{
			get { return CachedStrings[11089] ?? rdp(11089, 201990, 7); }
		}

		public static string dash_rapiddash_res
		{
			get { return CachedStrings[11090] ?? rdp(11090, 201997, 7); }
		}

		public static string dash_rapiddash_p0
		{
			get { return CachedStrings[11091] ?? rdp(11091, 202004, 7); }
		}

		public static string dash_rapiddash_p1
		{
			get { return CachedStrings[11092] ?? rdp(11092, 202011, 7); }
		}

		public static string dash_soulcharge
		{
			get { return CachedStrings[11093] ?? rdp(11093, 202018, 7); }
		}

		public static string dash_soulcharge_desc
		{
			get { return CachedStrings[11094] ?? rdp(11094, 202025, 7); }
		}

		public static string dash_soulcharge_res
		{
			get { return CachedStrings[11095] ?? rdp(11095, 202032, 7); }
		}

		public static string dash_soulcharge_p0
		{
			get { return CachedStrings[11096] ?? rdp(11096, 202039, 7); }
		}

		public static string dash_soulcharge_p1
		{
			get { return CachedStrings[11097] ?? rdp(11097, 202046, 7); }
		}

		public static string boss_cyberdemon
		{
			get { return CachedStrings[11098] ?? rdp(11098, 202053, 7); }
		}

		public static string boss_cyberdemon_desc
		{
			get { return CachedStrings[11099] ?? rdp(11099, 202060, 7); }
		}

		public static string boss_cyberdemon_res
		{
			get { return CachedStrings[11100] ?? rdp(11100, 202067, 7); }
		}

		public static string boss_cyberdemon_p0
		{
			get { return CachedStrings[11101] ?? rdp(11101, 202074, 7); }
		}

		public static string boss_cyberdemon_p1
		{
			get { return CachedStrings[11102] ?? rdp(11102, 202081, 7); }
		}

		public static string monsters_possessedscientist
		{
			get { return CachedStrings[11103] ?? rdp(11103, 202088, 7); }
		}

		public static string monsters_possessedscientist_desc
		{
			get { return CachedStrings[11104] ?? rdp(11104, 202095, 7); }
		}

		public static string monsters_possessedscientist_res
		{
			get { return CachedStrings[11105] ?? rdp(11105, 202102, 7); }
		}

		public static string monsters_possessedscientist_p0
		{
			get { return CachedStrings[11106] ?? rdp(11106, 202109, 7); }
		}

		public static string monsters_possessedscientist_p1
		{
			get { return CachedStrings[11107] ?? rdp(11107, 202116, 7); }
		}

		public static string monsters_doomslayer
		{
			get { return CachedStrings[11108] ?? rdp(11108, 202123, 7); }
		}

		public static string monsters_doomslayer_desc
		{
			get { return CachedStrings[11109] ?? rdp(11109, 202130, 7); }
		}

		public static string monsters_doomslayer_res
		{
			get { return CachedStrings[11110] ?? rdp(11110, 202137, 7); }
		}

		public static string monsters_doomslayer_p0
		{
			get { return CachedStrings[11111] ?? rdp(11111, 202144, 7); }
		}

		public static string monsters_doomslayer_p1
		{
			get { return CachedStrings[11112] ?? rdp(11112, 202151, 7); }
		}

		public static string monsters_doomslayer_p2
		{
			get { return CachedStrings[11113] ?? rdp(11113, 202158, 7); }
		}

		public static string aef()
		{
			return CachedStrings[11114] ?? rdp(11114, 202165, 7);
		}

		public static string aeG()
		{
			return CachedStrings[11115] ?? rdp(11115, 202172, 7);
		}

		public static string aeg()
		{
			return CachedStrings[11116] ?? rdp(11116, 202179, 7);
		}

		public static string aeH()
		{
			return CachedStrings[11117] ?? rdp(11117, 202186, 7);
		}

		public static string aeh()
		{
			return CachedStrings[11118] ?? rdp(11118, 202193, 7);
		}

		public static string aeI()
		{
			return CachedStrings[11119] ?? rdp(11119, 202200, 7);
		}

		public static string aei()
		{
			return CachedStrings[11120] ?? rdp(11120, 202207, 7);
		}

		public static string aeJ()
		{
			return CachedStrings[11121] ?? rdp(11121, 202214, 7);
		}

		public static string aej()
		{
			return CachedStrings[11122] ?? rdp(11122, 202221, 7);
		}

		public static string aeK()
		{
			return CachedStrings[11123] ?? rdp(11123, 202228, 7);
		}

		public static string aek()
		{
			return CachedStrings[11124] ?? rdp(11124, 202235, 7);
		}

		public static string aeL()
		{
			return CachedStrings[11125] ?? rdp(11125, 202242, 7);
		}

		public static string ael()
		{
			return CachedStrings[11126] ?? rdp(11126, 202249, 7);
		}

		public static string aeM()
		{
			return CachedStrings[11127] ?? rdp(11127, 202256, 7);
		}

		public static string aEL()
		{
			return CachedStrings[11128] ?? rdp(11128, 202263, 7);
		}

		public static string aEl()
		{
			return CachedStrings[11129] ?? rdp(11129, 202270, 7);
		}

		public static string aEM()
		{
			return CachedStrings[11130] ?? rdp(11130, 202277, 7);
		}

		public static string aEm()
		{
			return CachedStrings[11131] ?? rdp(11131, 202284, 7);
		}

		public static string aEN()
		{
			return CachedStrings[11132] ?? rdp(11132, 202291, 7);
		}

		public static string aEn()
		{
			return CachedStrings[11133] ?? rdp(11133, 202298, 7);
		}

		public static string aEO()
		{
			return CachedStrings[11134] ?? rdp(11134, 202305, 7);
		}

		public static string aEo()
		{
			return CachedStrings[11135] ?? rdp(11135, 202312, 7);
		}

		public static string aEP()
		{
			return CachedStrings[11136] ?? rdp(11136, 202319, 7);
		}

		public static string aEp()
		{
			return CachedStrings[11137] ?? rdp(11137, 202326, 7);
		}

		public static string aEQ()
		{
			return CachedStrings[11138] ?? rdp(11138, 202333, 7);
		}

		public static string DistortionMapParameterName()
		{
			return CachedStrings[11139] ?? rdp(11139, 202340, 7);
		}

		public static string TextureParameterName()
		{
			return CachedStrings[11140] ?? rdp(11140, 202347, 7);
		}

		public static string LightMapScaleParameterName()
		{
			return CachedStrings[11141] ?? rdp(11141, 202354, 7);
		}

		public static string abw()
		{
			return CachedStrings[11142] ?? rdp(11142, 202361, 7);
		}

		public static string abX()
		{
			return CachedStrings[11143] ?? rdp(11143, 202368, 7);
		}

		public static string abx()
		{
			return CachedStrings[11144] ?? rdp(11144, 202375, 7);
		}

		public static string abY()
		{
			return CachedStrings[11145] ?? rdp(11145, 202382, 7);
		}

		public static string aby()
		{
			return CachedStrings[11146] ?? rdp(11146, 202389, 7);
		}

		public static string aeE()
		{
			return CachedStrings[11147] ?? rdp(11147, 202396, 7);
		}

		public static string aee()
		{
			return CachedStrings[11148] ?? rdp(11148, 202403, 7);
		}

		public static string aeF()
		{
			return CachedStrings[11149] ?? rdp(11149, 202410, 7);
		}

		public static string TransformParameterName()
		{
			return CachedStrings[11150] ?? rdp(11150, 202417, 7);
		}

		public static string TimeParameterName()
		{
			return CachedStrings[11151] ?? rdp(11151, 202424, 7);
		}

		public static string agh()
		{
			return CachedStrings[11152] ?? rdp(11152, 202431, 7);
		}

		public static string aGn()
		{
			return CachedStrings[11153] ?? rdp(11153, 202438, 7);
		}

		public static string aGN()
		{
			return CachedStrings[11154] ?? rdp(11154, 202445, 7);
		}

		public static string aGl()
		{
			return CachedStrings[11155] ?? rdp(11155, 202452, 7);
		}

		public static string aGM()
		{
			return CachedStrings[11156] ?? rdp(11156, 202459, 7);
		}

		public static string aGm()
		{
			return CachedStrings[11157] ?? rdp(11157, 202466, 7);
		}

		public static string aGp()
		{
			return CachedStrings[11158] ?? rdp(11158, 202473, 7);
		}

		public static string aGP()
		{
			return CachedStrings[11159] ?? rdp(11159, 202480, 7);
		}

		public static string aGo()
		{
			return CachedStrings[11160] ?? rdp(11160, 202487, 7);
		}

		public static string aGO()
		{
			return CachedStrings[11161] ?? rdp(11161, 202494, 7);
		}

		public static string aGq()
		{
			return CachedStrings[11162] ?? rdp(11162, 202501, 7);
		}

		public static string aGQ()
		{
			return CachedStrings[11163] ?? rdp(11163, 202508, 7);
		}

		public static string aGR()
		{
			return CachedStrings[11164] ?? rdp(11164, 202515, 7);
		}

		public static string aGS()
		{
			return CachedStrings[11165] ?? rdp(11165, 202522, 7);
		}

		public static string aGr()
		{
			return CachedStrings[11166] ?? rdp(11166, 202529, 7);
		}

		public static string aGs()
		{
			return CachedStrings[11167] ?? rdp(11167, 202536, 7);
		}

		public static string aGt()
		{
			return CachedStrings[11168] ?? rdp(11168, 202543, 7);
		}

		public static string aGT()
		{
			return CachedStrings[11169] ?? rdp(11169, 202550, 7);
		}

		public static string aGu()
		{
			return CachedStrings[11170] ?? rdp(11170, 202557, 7);
		}

		public static string aGU()
		{
			return CachedStrings[11171] ?? rdp(11171, 202564, 7);
		}

		public static string aGv()
		{
			return CachedStrings[11172] ?? rdp(11172, 202571, 7);
		}

		public static string aGW()
		{
			return CachedStrings[11173] ?? rdp(11173, 202578, 7);
		}

		public static string aGV()
		{
			return CachedStrings[11174] ?? rdp(11174, 202585, 7);
		}

		public static string aGw()
		{
			return CachedStrings[11175] ?? rdp(11175, 202592, 7);
		}

		public static string aGX()
		{
			return CachedStrings[11176] ?? rdp(11176, 202599, 7);
		}

		public static string aGx()
		{
			return CachedStrings[11177] ?? rdp(11177, 202606, 7);
		}

		public static string aGY()
		{
			return CachedStrings[11178] ?? rdp(11178, 202613, 7);
		}

		public static string aGy()
		{
			return CachedStrings[11179] ?? rdp(11179, 202620, 7);
		}

		public static string aGZ()
		{
			return CachedStrings[11180] ?? rdp(11180, 202627, 7);
		}

		public static string aGz()
		{
			return CachedStrings[11181] ?? rdp(11181, 202634, 7);
		}

		public static string aga()
		{
			return CachedStrings[11182] ?? rdp(11182, 202641, 7);
		}

		public static string agA()
		{
			return CachedStrings[11183] ?? rdp(11183, 202648, 7);
		}

		public static string agB()
		{
			return CachedStrings[11184] ?? rdp(11184, 202655, 7);
		}

		public static string agC()
		{
			return CachedStrings[11185] ?? rdp(11185, 202662, 7);
		}

		public static string agb()
		{
			return CachedStrings[11186] ?? rdp(11186, 202669, 7);
		}

		public static string agD()
		{
			return CachedStrings[11187] ?? rdp(11187, 202676, 7);
		}

		public static string agc()
		{
			return CachedStrings[11188] ?? rdp(11188, 202683, 7);
		}

		public static string agd()
		{
			return CachedStrings[11189] ?? rdp(11189, 202690, 7);
		}

		public static string agE()
		{
			return CachedStrings[11190] ?? rdp(11190, 202697, 7);
		}

		public static string age()
		{
			return CachedStrings[11191] ?? rdp(11191, 202704, 7);
		}

		public static string agF()
		{
			return CachedStrings[11192] ?? rdp(11192, 202711, 7);
		}

		public static string agf()
		{
			return CachedStrings[11193] ?? rdp(11193, 202718, 7);
		}

		public static string agG()
		{
			return CachedStrings[11194] ?? rdp(11194, 202725, 7);
		}

		public static string agg()
		{
			return CachedStrings[11195] ?? rdp(11195, 202732, 7);
		}

		public static string agH()
		{
			return CachedStrings[11196] ?? rdp(11196, 202739, 7);
		}

		public static string agI()
		{
			return CachedStrings[11197] ?? rdp(11197, 202746, 7);
		}

		public static string agi()
		{
			return CachedStrings[11198] ?? rdp(11198, 202753, 7);
		}

		public static string agJ()
		{
			return CachedStrings[11199] ?? rdp(11199, 202760, 7);
		}

		public static string agj()
		{
			return CachedStrings[11200] ?? rdp(11200, 202767, 7);
		}

		public static string agK()
		{
			return CachedStrings[11201] ?? rdp(11201, 202774, 7);
		}

		public static string agk()
		{
			return CachedStrings[11202] ?? rdp(11202, 202781, 7);
		}

		public static string agL()
		{
			return CachedStrings[11203] ?? rdp(11203, 202788, 7);
		}

		public static string agl()
		{
			return CachedStrings[11204] ?? rdp(11204, 202795, 7);
		}

		public static string agM()
		{
			return CachedStrings[11205] ?? rdp(11205, 202802, 7);
		}

		public static string agm()
		{
			return CachedStrings[11206] ?? rdp(11206, 202809, 7);
		}

		public static string agN()
		{
			return CachedStrings[11207] ?? rdp(11207, 202816, 7);
		}

		public static string agn()
		{
			return CachedStrings[11208] ?? rdp(11208, 202823, 7);
		}

		public static string cK()
		{
			return CachedStrings[11209] ?? rdp(11209, 202830, 7);
		}

		public static string ago()
		{
			return CachedStrings[11210] ?? rdp(11210, 202837, 7);
		}

		public static string agO()
		{
			return CachedStrings[11211] ?? rdp(11211, 202844, 7);
		}

		public static string agq()
		{
			return CachedStrings[11212] ?? rdp(11212, 202851, 7);
		}

		public static string agQ()
		{
			return CachedStrings[11213] ?? rdp(11213, 202858, 7);
		}

		public static string agp()
		{
			return CachedStrings[11214] ?? rdp(11214, 202865, 7);
		}

		public static string agP()
		{
			return CachedStrings[11215] ?? rdp(11215, 202872, 7);
		}

		public static string agR()
		{
			return CachedStrings[11216] ?? rdp(11216, 202879, 7);
		}

		public static string agr()
		{
			return CachedStrings[11217] ?? rdp(11217, 202886, 7);
		}

		public static string agS()
		{
			return CachedStrings[11218] ?? rdp(11218, 202893, 7);
		}

		public static string agT()
		{
			return CachedStrings[11219] ?? rdp(11219, 202900, 7);
		}

		public static string ags()
		{
			return CachedStrings[11220] ?? rdp(11220, 202907, 7);
		}

		public static string agU()
		{
			return CachedStrings[11221] ?? rdp(11221, 202914, 7);
		}

		public static string agt()
		{
			return CachedStrings[11222] ?? rdp(11222, 202921, 7);
		}

		public static string agV()
		{
			return CachedStrings[11223] ?? rdp(11223, 202928, 7);
		}

		public static string agu()
		{
			return CachedStrings[11224] ?? rdp(11224, 202935, 7);
		}

		public static string agv()
		{
			return CachedStrings[11225] ?? rdp(11225, 202942, 7);
		}

		public static string agW()
		{
			return CachedStrings[11226] ?? rdp(11226, 202949, 7);
		}

		public static string agX()
		{
			return CachedStrings[11227] ?? rdp(11227, 202956, 7);
		}

		public static string agw()
		{
			return CachedStrings[11228] ?? rdp(11228, 202963, 7);
		}

		public static string agx()
		{
			return CachedStrings[11229] ?? rdp(11229, 202970, 7);
		}

		public static string agY()
		{
			return CachedStrings[11230] ?? rdp(11230, 202977, 7);
		}

		public static string agy()
		{
			return CachedStrings[11231] ?? rdp(11231, 202984, 7);
		}

		public static string Ct()
		{
			return CachedStrings[11232] ?? rdp(11232, 202991, 7);
		}

		public static string agz()
		{
			return CachedStrings[11233] ?? rdp(11233, 202998, 7);
		}

		public static string agZ()
		{
			return CachedStrings[11234] ?? rdp(11234, 203005, 7);
		}

		public static string aHA()
		{
			return CachedStrings[11235] ?? rdp(11235, 203012, 7);
		}

		public static string aHB()
		{
			return CachedStrings[11236] ?? rdp(11236, 203019, 7);
		}

		public static string aHa()
		{
			return CachedStrings[11237] ?? rdp(11237, 203026, 7);
		}

		public static string aHC()
		{
			return CachedStrings[11238] ?? rdp(11238, 203033, 7);
		}

		public static string aHb()
		{
			return CachedStrings[11239] ?? rdp(11239, 203040, 7);
		}

		public static string aHc()
		{
			return CachedStrings[11240] ?? rdp(11240, 203047, 7);
		}

		public static string aHD()
		{
			return CachedStrings[11241] ?? rdp(11241, 203054, 7);
		}

		public static string aHd()
		{
			return CachedStrings[11242] ?? rdp(11242, 203061, 7);
		}

		public static string aHE()
		{
			return CachedStrings[11243] ?? rdp(11243, 203068, 7);
		}

		public static string aHe()
		{
			return CachedStrings[11244] ?? rdp(11244, 203075, 7);
		}

		public static string GetPortMapFailedSuffix()
		{
			return CachedStrings[11245] ?? rdp(11245, 203082, 7);
		}

		public static string PresetPrimary1()
		{
			return CachedStrings[11246] ?? rdp(11246, 203089, 7);
		}

		public static string PresetPrimary2()
		{
			return CachedStrings[11247] ?? rdp(11247, 203096, 7);
		}

		public static string PresetPrimary3()
		{
			return CachedStrings[11248] ?? rdp(11248, 203103, 7);
		}

		public static string PresetPrimary4()
		{
			return CachedStrings[11249] ?? rdp(11249, 203110, 7);
		}

		public static string PresetPrimary5()
		{
			return CachedStrings[11250] ?? rdp(11250, 203117, 7);
		}

		public static string PresetPrimary6()
		{
			return CachedStrings[11251] ?? rdp(11251, 203124, 7);
		}

		public static string PresetPrimary7()
		{
			return CachedStrings[11252] ?? rdp(11252, 203131, 7);
		}

		public static string PresetSecondary1()
		{
			return CachedStrings[11253] ?? rdp(11253, 203138, 7);
		}

		public static string PresetSecondary2()
		{
			return CachedStrings[11254] ?? rdp(11254, 203145, 7);
		}

		public static string PresetSecondary3()
		{
			return CachedStrings[11255] ?? rdp(11255, 203152, 7);
		}

		public static string PresetSecondary4()
		{
			return CachedStrings[11256] ?? rdp(11256, 203159, 7);
		}

		public static string PresetSecondary5()
		{
			return CachedStrings[11257] ?? rdp(11257, 203166, 7);
		}

		public static string PresetSecondary6()
		{
			return CachedStrings[11258] ?? rdp(11258, 203173, 7);
		}

		public static string PresetSecondary7()
		{
			return CachedStrings[11259] ?? rdp(11259, 203180, 7);
		}

		public static string GetTimestampFormat()
		{
			return CachedStrings[11260] ?? rdp(11260, 203187, 7);
		}

		public static string GetSessionSeparator()
		{
			return CachedStrings[11261] ?? rdp(11261, 203194, 7);
		}

		public static string GetPathOptionLong()
		{
			return CachedStrings[11262] ?? rdp(11262, 203201, 7);
		}

		public static string GetPathOptionShort()
		{
			return CachedStrings[11263] ?? rdp(11263, 203208, 7);
		}

		public static string GetFatalErrorContext()
		{
			return CachedStrings[11264] ?? rdp(11264, 203215, 7);
		}

		public static string GetCrashFolderName()
		{
			return CachedStrings[11265] ?? rdp(11265, 203222, 7);
		}

		public static string GetCrashFilePrefix()
		{
			return CachedStrings[11266] ?? rdp(11266, 203229, 7);
		}

		public static string GetCrashFileDateFormat()
		{
			return CachedStrings[11267] ?? rdp(11267, 203236, 7);
		}

		public static string GetCrashFileExtension()
		{
			return CachedStrings[11268] ?? rdp(11268, 203243, 7);
		}

		public static string GetContextHeader()
		{
			return CachedStrings[11269] ?? rdp(11269, 203250, 7);
		}

		public static string GetNewLine()
		{
			return CachedStrings[11270] ?? rdp(11270, 203257, 7);
		}

		public static string GetMessageHeader()
		{
			return CachedStrings[11271] ?? rdp(11271, 203264, 7);
		}

		public static string GetStackTraceHeader()
		{
			return CachedStrings[11272] ?? rdp(11272, 203271, 7);
		}

		public static string GetSourceHeader()
		{
			return CachedStrings[11273] ?? rdp(11273, 203278, 7);
		}

		public static string GetTargetSiteHeader()
		{
			return CachedStrings[11274] ?? rdp(11274, 203285, 7);
		}

		public static string GetDefaultTargetPath()
		{
			return CachedStrings[11275] ?? rdp(11275, 203292, 7);
		}

		public static string RankTitle0()
		{
			return CachedStrings[11276] ?? rdp(11276, 203299, 7);
		}

		public static string RankTitle1()
		{
			return CachedStrings[11277] ?? rdp(11277, 203306, 7);
		}

		public static string RankTitle2()
		{
			return CachedStrings[11278] ?? rdp(11278, 203313, 7);
		}

		public static string RankTitle3()
		{
			return CachedStrings[11279] ?? rdp(11279, 203320, 7);
		}

		public static string RankTitle4()
		{
			return CachedStrings[11280] ?? rdp(11280, 203327, 7);
		}

		public static string RankTitle5()
		{
			return CachedStrings[11281] ?? rdp(11281, 203334, 7);
		}

		public static string RankStep0()
		{
			return CachedStrings[11282] ?? rdp(11282, 203341, 7);
		}

		public static string RankStep1()
		{
			return CachedStrings[11283] ?? rdp(11283, 203348, 7);
		}

		public static string RankStep2()
		{
			return CachedStrings[11284] ?? rdp(11284, 203355, 7);
		}

		public static string RankStep3()
		{
			return CachedStrings[11285] ?? rdp(11285, 203362, 7);
		}

		public static string RankStep4()
		{
			return CachedStrings[11286] ?? rdp(11286, 203369, 7);
		}

		public static string RankStep5()
		{
			return CachedStrings[11287] ?? rdp(11287, 203376, 7);
		}

		public static string Category0()
		{
			return CachedStrings[11288] ?? rdp(11288, 203383, 7);
		}

		public static string Category1()
		{
			return CachedStrings[11289] ?? rdp(11289, 203390, 7);
		}

		public static string Category2()
		{
			return CachedStrings[11290] ?? rdp(11290, 203397, 7);
		}

		public static string Category3()
		{
			return CachedStrings[11291] ?? rdp(11291, 203404, 7);
		}

		public static string Category4()
		{
			return CachedStrings[11292] ?? rdp(11292, 203411, 7);
		}

		public static string Category5()
		{
			return CachedStrings[11293] ?? rdp(11293, 203418, 7);
		}

		public static string aEv()
		{
			return CachedStrings[11294] ?? rdp(11294, 203425, 7);
		}

		public static string aEw()
		{
			return CachedStrings[11295] ?? rdp(11295, 203432, 7);
		}

		public static string aEe()
		{
			return CachedStrings[11296] ?? rdp(11296, 203439, 7);
		}

		public static string aEF()
		{
			return CachedStrings[11297] ?? rdp(11297, 203446, 7);
		}

		public static string Vo()
		{
			return CachedStrings[11298] ?? rdp(11298, 203453, 7);
		}

		public static string aHF()
		{
			return CachedStrings[11299] ?? rdp(11299, 203460, 7);
		}

		public static string BMh()
		{
			return CachedStrings[11300] ?? rdp(11300, 203467, 7);
		}

		public static string BMA()
		{
			return CachedStrings[11301] ?? rdp(11301, 203474, 7);
		}

		public static string BMG()
		{
			return CachedStrings[11302] ?? rdp(11302, 203481, 7);
		}

		public static string BMf()
		{
			return CachedStrings[11303] ?? rdp(11303, 203488, 7);
		}

		public static string LogMessageCallbackKey()
		{
			return CachedStrings[11304] ?? rdp(11304, 203495, 7);
		}

		public static string BMk()
		{
			return CachedStrings[11305] ?? rdp(11305, 203502, 7);
		}

		public static string ayi()
		{
			return CachedStrings[11306] ?? rdp(11306, 203509, 7);
		}

		public static string ayJ()
		{
			return CachedStrings[11307] ?? rdp(11307, 203516, 7);
		}

		public static string ayj()
		{
			return CachedStrings[11308] ?? rdp(11308, 203523, 7);
		}

		public static string ayK()
		{
			return CachedStrings[11309] ?? rdp(11309, 203530, 7);
		}

		public static string ayk()
		{
			return CachedStrings[11310] ?? rdp(11310, 203537, 7);
		}

		public static string ayL()
		{
			return CachedStrings[11311] ?? rdp(11311, 203544, 7);
		}

		public static string ayl()
		{
			return CachedStrings[11312] ?? rdp(11312, 203551, 7);
		}

		public static string ayM()
		{
			return CachedStrings[11313] ?? rdp(11313, 203558, 7);
		}

		public static string Bhr()
		{
			return CachedStrings[11314] ?? rdp(11314, 203565, 7);
		}

		public static string BhS()
		{
			return CachedStrings[11315] ?? rdp(11315, 203572, 7);
		}

		public static string Bhs()
		{
			return CachedStrings[11316] ?? rdp(11316, 203579, 7);
		}

		public static string BhT()
		{
			return CachedStrings[11317] ?? rdp(11317, 203586, 7);
		}

		public static string Bht()
		{
			return CachedStrings[11318] ?? rdp(11318, 203593, 7);
		}

		public static string BhU()
		{
			return CachedStrings[11319] ?? rdp(11319, 203600, 7);
		}

		public static string Bhu()
		{
			return CachedStrings[11320] ?? rdp(11320, 203607, 7);
		}

		public static string BhV()
		{
			return CachedStrings[11321] ?? rdp(11321, 203614, 7);
		}

		public static string Bhv()
		{
			return CachedStrings[11322] ?? rdp(11322, 203621, 7);
		}

		public static string BhW()
		{
			return CachedStrings[11323] ?? rdp(11323, 203628, 7);
		}

		public static string Bhw()
		{
			return CachedStrings[11324] ?? rdp(11324, 203635, 7);
		}

		public static string BhX()
		{
			return CachedStrings[11325] ?? rdp(11325, 203642, 7);
		}

		public static string Bhx()
		{
			return CachedStrings[11326] ?? rdp(11326, 203649, 7);
		}

		public static string BhY()
		{
			return CachedStrings[11327] ?? rdp(11327, 203656, 7);
		}

		public static string Bhy()
		{
			return CachedStrings[11328] ?? rdp(11328, 203663, 7);
		}

		public static string BhZ()
		{
			return CachedStrings[11329] ?? rdp(11329, 203670, 7);
		}

		public static string Bhz()
		{
			return CachedStrings[11330] ?? rdp(11330, 203677, 7);
		}

		public static string BIA()
		{
			return CachedStrings[11331] ?? rdp(11331, 203684, 7);
		}

		public static string BIa()
		{
			return CachedStrings[11332] ?? rdp(11332, 203691, 7);
		}

		public static string BIB()
		{
			return CachedStrings[11333] ?? rdp(11333, 203698, 7);
		}

		public static string BIb()
		{
			return CachedStrings[11334] ?? rdp(11334, 203705, 7);
		}

		public static string BIC()
		{
			return CachedStrings[11335] ?? rdp(11335, 203712, 7);
		}

		public static string BIc()
		{
			return CachedStrings[11336] ?? rdp(11336, 203719, 7);
		}

		public static string BID()
		{
			return CachedStrings[11337] ?? rdp(11337, 203726, 7);
		}

		public static string BId()
		{
			return CachedStrings[11338] ?? rdp(11338, 203733, 7);
		}

		public static string BIE()
		{
			return CachedStrings[11339] ?? rdp(11339, 203740, 7);
		}

		public static string BIe()
		{
			return CachedStrings[11340] ?? rdp(11340, 203747, 7);
		}

		public static string BIF()
		{
			return CachedStrings[11341] ?? rdp(11341, 203754, 7);
		}

		public static string BIf()
		{
			return CachedStrings[11342] ?? rdp(11342, 203761, 7);
		}

		public static string BIG()
		{
			return CachedStrings[11343] ?? rdp(11343, 203768, 7);
		}

		public static string BIg()
		{
			return CachedStrings[11344] ?? rdp(11344, 203775, 7);
		}

		public static string BIH()
		{
			return CachedStrings[11345] ?? rdp(11345, 203782, 7);
		}

		public static string BIh()
		{
			return CachedStrings[11346] ?? rdp(11346, 203789, 7);
		}

		public static string BII()
		{
			return CachedStrings[11347] ?? rdp(11347, 203796, 7);
		}

		public static string BIi()
		{
			return CachedStrings[11348] ?? rdp(11348, 203803, 7);
		}

		public static string BIJ()
		{
			return CachedStrings[11349] ?? rdp(11349, 203810, 7);
		}

		public static string BIj()
		{
			return CachedStrings[11350] ?? rdp(11350, 203817, 7);
		}

		public static string BIK()
		{
			return CachedStrings[11351] ?? rdp(11351, 203824, 7);
		}

		public static string BIk()
		{
			return CachedStrings[11352] ?? rdp(11352, 203831, 7);
		}

		public static string auS()
		{
			return CachedStrings[11353] ?? rdp(11353, 203838, 7);
		}

		public static string Q()
		{
			return CachedStrings[11354] ?? rdp(11354, 203845, 7);
		}

		public static string BIL()
		{
			return CachedStrings[11355] ?? rdp(11355, 203852, 7);
		}

		public static string aur()
		{
			return CachedStrings[11356] ?? rdp(11356, 203859, 7);
		}

		public static string aus()
		{
			return CachedStrings[11357] ?? rdp(11357, 203866, 7);
		}

		public static string aVN()
		{
			return CachedStrings[11358] ?? rdp(11358, 203873, 7);
		}

		public static string BIl()
		{
			return CachedStrings[11359] ?? rdp(11359, 203880, 7);
		}

		public static string BIM()
		{
			return CachedStrings[11360] ?? rdp(11360, 203887, 7);
		}

		public static string aut()
		{
			return CachedStrings[11361] ?? rdp(11361, 203894, 7);
		}

		public static string BIm()
		{
			return CachedStrings[11362] ?? rdp(11362, 203901, 7);
		}

		public static string auu()
		{
			return CachedStrings[11363] ?? rdp(11363, 203908, 7);
		}

		public static string BIN()
		{
			return CachedStrings[11364] ?? rdp(11364, 203915, 7);
		}

		public static string BIn()
		{
			return CachedStrings[11365] ?? rdp(11365, 203922, 7);
		}

		public static string BIO()
		{
			return CachedStrings[11366] ?? rdp(11366, 203929, 7);
		}

		public static string BIo()
		{
			return CachedStrings[11367] ?? rdp(11367, 203936, 7);
		}

		public static string BIP()
		{
			return CachedStrings[11368] ?? rdp(11368, 203943, 7);
		}

		public static string BIp()
		{
			return CachedStrings[11369] ?? rdp(11369, 203950, 7);
		}

		public static string BIQ()
		{
			return CachedStrings[11370] ?? rdp(11370, 203957, 7);
		}

		public static string BIq()
		{
			return CachedStrings[11371] ?? rdp(11371, 203964, 7);
		}

		public static string BIR()
		{
			return CachedStrings[11372] ?? rdp(11372, 203971, 7);
		}

		public static string BIr()
		{
			return CachedStrings[11373] ?? rdp(11373, 203978, 7);
		}

		public static string BIS()
		{
			return CachedStrings[11374] ?? rdp(11374, 203985, 7);
		}

		public static string BIs()
		{
			return CachedStrings[11375] ?? rdp(11375, 203992, 7);
		}

		public static string BIT()
		{
			return CachedStrings[11376] ?? rdp(11376, 203999, 7);
		}

		public static string BIt()
		{
			return CachedStrings[11377] ?? rdp(11377, 204006, 7);
		}

		public static string BIU()
		{
			return CachedStrings[11378] ?? rdp(11378, 204013, 7);
		}

		public static string BIu()
		{
			return CachedStrings[11379] ?? rdp(11379, 204020, 7);
		}

		public static string BIV()
		{
			return CachedStrings[11380] ?? rdp(11380, 204027, 7);
		}

		public static string BIv()
		{
			return CachedStrings[11381] ?? rdp(11381, 204034, 7);
		}

		public static string BIW()
		{
			return CachedStrings[11382] ?? rdp(11382, 204041, 7);
		}

		public static string BIw()
		{
			return CachedStrings[11383] ?? rdp(11383, 204048, 7);
		}

		public static string BIX()
		{
			return CachedStrings[11384] ?? rdp(11384, 204055, 7);
		}

		public static string BIx()
		{
			return CachedStrings[11385] ?? rdp(11385, 204062, 7);
		}

		public static string BIY()
		{
			return CachedStrings[11386] ?? rdp(11386, 204069, 7);
		}

		public static string BIy()
		{
			return CachedStrings[11387] ?? rdp(11387, 204076, 7);
		}

		public static string BIZ()
		{
			return CachedStrings[11388] ?? rdp(11388, 204083, 7);
		}

		public static string BIz()
		{
			return CachedStrings[11389] ?? rdp(11389, 204090, 7);
		}

		public static string BiA()
		{
			return CachedStrings[11390] ?? rdp(11390, 204097, 7);
		}

		public static string Bia()
		{
			return CachedStrings[11391] ?? rdp(11391, 204104, 7);
		}

		public static string BiB()
		{
			return CachedStrings[11392] ?? rdp(11392, 204111, 7);
		}

		public static string Bib()
		{
			return CachedStrings[11393] ?? rdp(11393, 204118, 7);
		}

		public static string BiC()
		{
			return CachedStrings[11394] ?? rdp(11394, 204125, 7);
		}

		public static string Bic()
		{
			return CachedStrings[11395] ?? rdp(11395, 204132, 7);
		}

		public static string BiD()
		{
			return CachedStrings[11396] ?? rdp(11396, 204139, 7);
		}

		public static string Bid()
		{
			return CachedStrings[11397] ?? rdp(11397, 204146, 7);
		}

		public static string BiE()
		{
			return CachedStrings[11398] ?? rdp(11398, 204153, 7);
		}

		public static string auP()
		{
			return CachedStrings[11399] ?? rdp(11399, 204160, 7);
		}

		public static string Bie()
		{
			return CachedStrings[11400] ?? rdp(11400, 204167, 7);
		}

		public static string BiF()
		{
			return CachedStrings[11401] ?? rdp(11401, 204174, 7);
		}

		public static string Bif()
		{
			return CachedStrings[11402] ?? rdp(11402, 204181, 7);
		}

		public static string BiG()
		{
			return CachedStrings[11403] ?? rdp(11403, 204188, 7);
		}

		public static string Big()
		{
			return CachedStrings[11404] ?? rdp(11404, 204195, 7);
		}

		public static string BiH()
		{
			return CachedStrings[11405] ?? rdp(11405, 204202, 7);
		}

		public static string Bih()
		{
			return CachedStrings[11406] ?? rdp(11406, 204209, 7);
		}

		public static string BiI()
		{
			return CachedStrings[11407] ?? rdp(11407, 204216, 7);
		}

		public static string Bii()
		{
			return CachedStrings[11408] ?? rdp(11408, 204223, 7);
		}

		public static string BiJ()
		{
			return CachedStrings[11409] ?? rdp(11409, 204230, 7);
		}

		public static string Bij()
		{
			return CachedStrings[11410] ?? rdp(11410, 204237, 7);
		}

		public static string BiK()
		{
			return CachedStrings[11411] ?? rdp(11411, 204244, 7);
		}

		public static string Bik()
		{
			return CachedStrings[11412] ?? rdp(11412, 204251, 7);
		}

		public static string BiL()
		{
			return CachedStrings[11413] ?? rdp(11413, 204258, 7);
		}

		public static string aZN()
		{
			return CachedStrings[11414] ?? rdp(11414, 204265, 7);
		}

		public static string Bil()
		{
			return CachedStrings[11415] ?? rdp(11415, 204272, 7);
		}

		public static string BiM()
		{
			return CachedStrings[11416] ?? rdp(11416, 204279, 7);
		}

		public static string BhQ()
		{
			return CachedStrings[11417] ?? rdp(11417, 204286, 7);
		}

		public static string Bim()
		{
			return CachedStrings[11418] ?? rdp(11418, 204293, 7);
		}

		public static string BiN()
		{
			return CachedStrings[11419] ?? rdp(11419, 204300, 7);
		}

		public static string aYU()
		{
			return CachedStrings[11420] ?? rdp(11420, 204307, 7);
		}

		public static string Bin()
		{
			return CachedStrings[11421] ?? rdp(11421, 204314, 7);
		}

		public static string BiO()
		{
			return CachedStrings[11422] ?? rdp(11422, 204321, 7);
		}

		public static string Bio()
		{
			return CachedStrings[11423] ?? rdp(11423, 204328, 7);
		}

		public static string Bbh()
		{
			return CachedStrings[11424] ?? rdp(11424, 204335, 7);
		}

		public static string BbI()
		{
			return CachedStrings[11425] ?? rdp(11425, 204342, 7);
		}

		public static string Bbi()
		{
			return CachedStrings[11426] ?? rdp(11426, 204349, 7);
		}

		public static string BbJ()
		{
			return CachedStrings[11427] ?? rdp(11427, 204356, 7);
		}

		public static string Bbj()
		{
			return CachedStrings[11428] ?? rdp(11428, 204363, 7);
		}

		public static string BbK()
		{
			return CachedStrings[11429] ?? rdp(11429, 204370, 7);
		}

		public static string Bbk()
		{
			return CachedStrings[11430] ?? rdp(11430, 204377, 7);
		}

		public static string BbL()
		{
			return CachedStrings[11431] ?? rdp(11431, 204384, 7);
		}

		public static string Bbl()
		{
			return CachedStrings[11432] ?? rdp(11432, 204391, 7);
		}

		public static string BbM()
		{
			return CachedStrings[11433] ?? rdp(11433, 204398, 7);
		}

		public static string Bbm()
		{
			return CachedStrings[11434] ?? rdp(11434, 204405, 7);
		}

		public static string BbN()
		{
			return CachedStrings[11435] ?? rdp(11435, 204412, 7);
		}

		public static string Bbn()
		{
			return CachedStrings[11436] ?? rdp(11436, 204419, 7);
		}

		public static string BbO()
		{
			return CachedStrings[11437] ?? rdp(11437, 204426, 7);
		}

		public static string Bbo()
		{
			return CachedStrings[11438] ?? rdp(11438, 204433, 7);
		}

		public static string BbP()
		{
			return CachedStrings[11439] ?? rdp(11439, 204440, 7);
		}

		public static string aUO()
		{
			return CachedStrings[11440] ?? rdp(11440, 204447, 7);
		}

		public static string Bbp()
		{
			return CachedStrings[11441] ?? rdp(11441, 204454, 7);
		}

		public static string BbQ()
		{
			return CachedStrings[11442] ?? rdp(11442, 204461, 7);
		}

		public static string Bbq()
		{
			return CachedStrings[11443] ?? rdp(11443, 204468, 7);
		}

		public static string Bbr()
		{
			return CachedStrings[11444] ?? rdp(11444, 204475, 7);
		}

		public static string BbR()
		{
			return CachedStrings[11445] ?? rdp(11445, 204482, 7);
		}

		public static string BbS()
		{
			return CachedStrings[11446] ?? rdp(11446, 204489, 7);
		}

		public static string Bbs()
		{
			return CachedStrings[11447] ?? rdp(11447, 204496, 7);
		}

		public static string BbT()
		{
			return CachedStrings[11448] ?? rdp(11448, 204503, 7);
		}

		public static string Bbt()
		{
			return CachedStrings[11449] ?? rdp(11449, 204510, 7);
		}

		public static string BbU()
		{
			return CachedStrings[11450] ?? rdp(11450, 204517, 7);
		}

		public static string Bbu()
		{
			return CachedStrings[11451] ?? rdp(11451, 204524, 7);
		}

		public static string BbV()
		{
			return CachedStrings[11452] ?? rdp(11452, 204531, 7);
		}

		public static string aUN()
		{
			return CachedStrings[11453] ?? rdp(11453, 204538, 7);
		}

		public static string BbW()
		{
			return CachedStrings[11454] ?? rdp(11454, 204545, 7);
		}

		public static string Bbw()
		{
			return CachedStrings[11455] ?? rdp(11455, 204552, 7);
		}

		public static string Bbv()
		{
			return CachedStrings[11456] ?? rdp(11456, 204559, 7);
		}

		public static string BbX()
		{
			return CachedStrings[11457] ?? rdp(11457, 204566, 7);
		}

		public static string Bbx()
		{
			return CachedStrings[11458] ?? rdp(11458, 204573, 7);
		}

		public static string BbY()
		{
			return CachedStrings[11459] ?? rdp(11459, 204580, 7);
		}

		public static string BbZ()
		{
			return CachedStrings[11460] ?? rdp(11460, 204587, 7);
		}

		public static string Bby()
		{
			return CachedStrings[11461] ?? rdp(11461, 204594, 7);
		}

		public static string Bbz()
		{
			return CachedStrings[11462] ?? rdp(11462, 204601, 7);
		}

		public static string BCA()
		{
			return CachedStrings[11463] ?? rdp(11463, 204608, 7);
		}

		public static string BCa()
		{
			return CachedStrings[11464] ?? rdp(11464, 204615, 7);
		}

		public static string atX()
		{
			return CachedStrings[11465] ?? rdp(11465, 204622, 7);
		}

		public static string cn()
		{
			return CachedStrings[11466] ?? rdp(11466, 204629, 7);
		}

		public static string BCB()
		{
			return CachedStrings[11467] ?? rdp(11467, 204636, 7);
		}

		public static string aUn()
		{
			return CachedStrings[11468] ?? rdp(11468, 204643, 7);
		}

		public static string axT()
		{
			return CachedStrings[11469] ?? rdp(11469, 204650, 7);
		}

		public static string BCb()
		{
			return CachedStrings[11470] ?? rdp(11470, 204657, 7);
		}

		public static string BCC()
		{
			return CachedStrings[11471] ?? rdp(11471, 204664, 7);
		}

		public static string BCc()
		{
			return CachedStrings[11472] ?? rdp(11472, 204671, 7);
		}

		public static string BCD()
		{
			return CachedStrings[11473] ?? rdp(11473, 204678, 7);
		}

		public static string BCd()
		{
			return CachedStrings[11474] ?? rdp(11474, 204685, 7);
		}

		public static string BCe()
		{
			return CachedStrings[11475] ?? rdp(11475, 204692, 7);
		}

		public static string BCE()
		{
			return CachedStrings[11476] ?? rdp(11476, 204699, 7);
		}

		public static string BCf()
		{
			return CachedStrings[11477] ?? rdp(11477, 204706, 7);
		}

		public static string BCF()
		{
			return CachedStrings[11478] ?? rdp(11478, 204713, 7);
		}

		public static string BCG()
		{
			return CachedStrings[11479] ?? rdp(11479, 204720, 7);
		}

		public static string BCg()
		{
			return CachedStrings[11480] ?? rdp(11480, 204727, 7);
		}

		public static string BCh()
		{
			return CachedStrings[11481] ?? rdp(11481, 204734, 7);
		}

		public static string BCH()
		{
			return CachedStrings[11482] ?? rdp(11482, 204741, 7);
		}

		public static string BCI()
		{
			return CachedStrings[11483] ?? rdp(11483, 204748, 7);
		}

		public static string aua()
		{
			return CachedStrings[11484] ?? rdp(11484, 204755, 7);
		}

		public static string BEs()
		{
			return CachedStrings[11485] ?? rdp(11485, 204762, 7);
		}

		public static string BET()
		{
			return CachedStrings[11486] ?? rdp(11486, 204769, 7);
		}

		public static string BEt()
		{
			return CachedStrings[11487] ?? rdp(11487, 204776, 7);
		}

		public static string BEU()
		{
			return CachedStrings[11488] ?? rdp(11488, 204783, 7);
		}

		public static string aZA()
		{
			return CachedStrings[11489] ?? rdp(11489, 204790, 7);
		}

		public static string BEu()
		{
			return CachedStrings[11490] ?? rdp(11490, 204797, 7);
		}

		public static string BEV()
		{
			return CachedStrings[11491] ?? rdp(11491, 204804, 7);
		}

		public static string BEW()
		{
			return CachedStrings[11492] ?? rdp(11492, 204811, 7);
		}

		public static string BEv()
		{
			return CachedStrings[11493] ?? rdp(11493, 204818, 7);
		}

		public static string BEX()
		{
			return CachedStrings[11494] ?? rdp(11494, 204825, 7);
		}

		public static string BEw()
		{
			return CachedStrings[11495] ?? rdp(11495, 204832, 7);
		}

		public static string BEY()
		{
			return CachedStrings[11496] ?? rdp(11496, 204839, 7);
		}

		public static string BEx()
		{
			return CachedStrings[11497] ?? rdp(11497, 204846, 7);
		}

		public static string BEy()
		{
			return CachedStrings[11498] ?? rdp(11498, 204853, 7);
		}

		public static string Bea()
		{
			return CachedStrings[11499] ?? rdp(11499, 204860, 7);
		}

		public static string BeB()
		{
			return CachedStrings[11500] ?? rdp(11500, 204867, 7);
		}

		public static string Beb()
		{
			return CachedStrings[11501] ?? rdp(11501, 204874, 7);
		}

		public static string BEZ()
		{
			return CachedStrings[11502] ?? rdp(11502, 204881, 7);
		}

		public static string BEz()
		{
			return CachedStrings[11503] ?? rdp(11503, 204888, 7);
		}

		public static string BeA()
		{
			return CachedStrings[11504] ?? rdp(11504, 204895, 7);
		}

		public static string BeC()
		{
			return CachedStrings[11505] ?? rdp(11505, 204902, 7);
		}

		public static string aGJ()
		{
			return CachedStrings[11506] ?? rdp(11506, 204909, 7);
		}

		public static string aGj()
		{
			return CachedStrings[11507] ?? rdp(11507, 204916, 7);
		}

		public static string aGK()
		{
			return CachedStrings[11508] ?? rdp(11508, 204923, 7);
		}

		public static string aGk()
		{
			return CachedStrings[11509] ?? rdp(11509, 204930, 7);
		}

		public static string aGL()
		{
			return CachedStrings[11510] ?? rdp(11510, 204937, 7);
		}

		public static string atp()
		{
			return CachedStrings[11511] ?? rdp(11511, 204944, 7);
		}

		public static string atQ()
		{
			return CachedStrings[11512] ?? rdp(11512, 204951, 7);
		}

		public static string Bec()
		{
			return CachedStrings[11513] ?? rdp(11513, 204958, 7);
		}

		public static string BeD()
		{
			return CachedStrings[11514] ?? rdp(11514, 204965, 7);
		}

		public static string awl()
		{
			return CachedStrings[11515] ?? rdp(11515, 204972, 7);
		}

		public static string BeJ()
		{
			return CachedStrings[11516] ?? rdp(11516, 204979, 7);
		}

		public static string Bej()
		{
			return CachedStrings[11517] ?? rdp(11517, 204986, 7);
		}

		public static string BeK()
		{
			return CachedStrings[11518] ?? rdp(11518, 204993, 7);
		}

		public static string Bek()
		{
			return CachedStrings[11519] ?? rdp(11519, 205000, 7);
		}

		public static string BeL()
		{
			return CachedStrings[11520] ?? rdp(11520, 205007, 7);
		}

		public static string Bel()
		{
			return CachedStrings[11521] ?? rdp(11521, 205014, 7);
		}

		public static string BeM()
		{
			return CachedStrings[11522] ?? rdp(11522, 205021, 7);
		}

		public static string Bem()
		{
			return CachedStrings[11523] ?? rdp(11523, 205028, 7);
		}

		public static string BeN()
		{
			return CachedStrings[11524] ?? rdp(11524, 205035, 7);
		}

		public static string Ben()
		{
			return CachedStrings[11525] ?? rdp(11525, 205042, 7);
		}

		public static string BeO()
		{
			return CachedStrings[11526] ?? rdp(11526, 205049, 7);
		}

		public static string Beo()
		{
			return CachedStrings[11527] ?? rdp(11527, 205056, 7);
		}

		public static string BeP()
		{
			return CachedStrings[11528] ?? rdp(11528, 205063, 7);
		}

		public static string Bep()
		{
			return CachedStrings[11529] ?? rdp(11529, 205070, 7);
		}

		public static string BeQ()
		{
			return CachedStrings[11530] ?? rdp(11530, 205077, 7);
		}

		public static string Beq()
		{
			return CachedStrings[11531] ?? rdp(11531, 205084, 7);
		}

		public static string BeR()
		{
			return CachedStrings[11532] ?? rdp(11532, 205091, 7);
		}

		public static string Ber()
		{
			return CachedStrings[11533] ?? rdp(11533, 205098, 7);
		}

		public static string BeS()
		{
			return CachedStrings[11534] ?? rdp(11534, 205105, 7);
		}

		public static string Bes()
		{
			return CachedStrings[11535] ?? rdp(11535, 205112, 7);
		}

		public static string BeT()
		{
			return CachedStrings[11536] ?? rdp(11536, 205119, 7);
		}

		public static string Bet()
		{
			return CachedStrings[11537] ?? rdp(11537, 205126, 7);
		}

		public static string BeU()
		{
			return CachedStrings[11538] ?? rdp(11538, 205133, 7);
		}

		public static string Beu()
		{
			return CachedStrings[11539] ?? rdp(11539, 205140, 7);
		}

		public static string BeV()
		{
			return CachedStrings[11540] ?? rdp(11540, 205147, 7);
		}

		public static string Bev()
		{
			return CachedStrings[11541] ?? rdp(11541, 205154, 7);
		}

		public static string BCO()
		{
			return CachedStrings[11542] ?? rdp(11542, 205161, 7);
		}

		public static string BdZ()
		{
			return CachedStrings[11543] ?? rdp(11543, 205168, 7);
		}

		public static string BeW()
		{
			return CachedStrings[11544] ?? rdp(11544, 205175, 7);
		}

		public static string Bew()
		{
			return CachedStrings[11545] ?? rdp(11545, 205182, 7);
		}

		public static string BeX()
		{
			return CachedStrings[11546] ?? rdp(11546, 205189, 7);
		}

		public static string Bex()
		{
			return CachedStrings[11547] ?? rdp(11547, 205196, 7);
		}

		public static string Bey()
		{
			return CachedStrings[11548] ?? rdp(11548, 205203, 7);
		}

		public static string BeY()
		{
			return CachedStrings[11549] ?? rdp(11549, 205210, 7);
		}

		public static string Bez()
		{
			return CachedStrings[11550] ?? rdp(11550, 205217, 7);
		}

		public static string BeZ()
		{
			return CachedStrings[11551] ?? rdp(11551, 205224, 7);
		}

		public static string BFa()
		{
			return CachedStrings[11552] ?? rdp(11552, 205231, 7);
		}

		public static string BFA()
		{
			return CachedStrings[11553] ?? rdp(11553, 205238, 7);
		}

		public static string atP()
		{
			return CachedStrings[11554] ?? rdp(11554, 205245, 7);
		}

		public static string BFB()
		{
			return CachedStrings[11555] ?? rdp(11555, 205252, 7);
		}

		public static string BFb()
		{
			return CachedStrings[11556] ?? rdp(11556, 205259, 7);
		}

		public static string BFC()
		{
			return CachedStrings[11557] ?? rdp(11557, 205266, 7);
		}

		public static string BFc()
		{
			return CachedStrings[11558] ?? rdp(11558, 205273, 7);
		}

		public static string BFD()
		{
			return CachedStrings[11559] ?? rdp(11559, 205280, 7);
		}

		public static string axN()
		{
			return CachedStrings[11560] ?? rdp(11560, 205287, 7);
		}

		public static string axm()
		{
			return CachedStrings[11561] ?? rdp(11561, 205294, 7);
		}

		public static string BFd()
		{
			return CachedStrings[11562] ?? rdp(11562, 205301, 7);
		}

		public static string BFE()
		{
			return CachedStrings[11563] ?? rdp(11563, 205308, 7);
		}

		public static string BFe()
		{
			return CachedStrings[11564] ?? rdp(11564, 205315, 7);
		}

		public static string BFF()
		{
			return CachedStrings[11565] ?? rdp(11565, 205322, 7);
		}

		public static string BFf()
		{
			return CachedStrings[11566] ?? rdp(11566, 205329, 7);
		}

		public static string BFG()
		{
			return CachedStrings[11567] ?? rdp(11567, 205336, 7);
		}

		public static string axO()
		{
			return CachedStrings[11568] ?? rdp(11568, 205343, 7);
		}

		public static string BFJ()
		{
			return CachedStrings[11569] ?? rdp(11569, 205350, 7);
		}

		public static string BFI()
		{
			return CachedStrings[11570] ?? rdp(11570, 205357, 7);
		}

		public static string BFh()
		{
			return CachedStrings[11571] ?? rdp(11571, 205364, 7);
		}

		public static string BFi()
		{
			return CachedStrings[11572] ?? rdp(11572, 205371, 7);
		}

		public static string BFH()
		{
			return CachedStrings[11573] ?? rdp(11573, 205378, 7);
		}

		public static string BFg()
		{
			return CachedStrings[11574] ?? rdp(11574, 205385, 7);
		}

		public static string BCJ()
		{
			return CachedStrings[11575] ?? rdp(11575, 205392, 7);
		}

		public static string BCi()
		{
			return CachedStrings[11576] ?? rdp(11576, 205399, 7);
		}

		public static string BCj()
		{
			return CachedStrings[11577] ?? rdp(11577, 205406, 7);
		}

		public static string BCK()
		{
			return CachedStrings[11578] ?? rdp(11578, 205413, 7);
		}

		public static string BCk()
		{
			return CachedStrings[11579] ?? rdp(11579, 205420, 7);
		}

		public static string BCL()
		{
			return CachedStrings[11580] ?? rdp(11580, 205427, 7);
		}

		public static string BCl()
		{
			return CachedStrings[11581] ?? rdp(11581, 205434, 7);
		}

		public static string Bff()
		{
			return CachedStrings[11582] ?? rdp(11582, 205441, 7);
		}

		public static string BfG()
		{
			return CachedStrings[11583] ?? rdp(11583, 205448, 7);
		}

		public static string Bfg()
		{
			return CachedStrings[11584] ?? rdp(11584, 205455, 7);
		}

		public static string BfH()
		{
			return CachedStrings[11585] ?? rdp(11585, 205462, 7);
		}

		public static string BfI()
		{
			return CachedStrings[11586] ?? rdp(11586, 205469, 7);
		}

		public static string Bfh()
		{
			return CachedStrings[11587] ?? rdp(11587, 205476, 7);
		}

		public static string Bfi()
		{
			return CachedStrings[11588] ?? rdp(11588, 205483, 7);
		}

		public static string aYF()
		{
			return CachedStrings[11589] ?? rdp(11589, 205490, 7);
		}

		public static string BfJ()
		{
			return CachedStrings[11590] ?? rdp(11590, 205497, 7);
		}

		public static string aNW()
		{
			return CachedStrings[11591] ?? rdp(11591, 205504, 7);
		}

		public static string BfL()
		{
			return CachedStrings[11592] ?? rdp(11592, 205511, 7);
		}

		public static string Bfk()
		{
			return CachedStrings[11593] ?? rdp(11593, 205518, 7);
		}

		public static string Bfj()
		{
			return CachedStrings[11594] ?? rdp(11594, 205525, 7);
		}

		public static string BfK()
		{
			return CachedStrings[11595] ?? rdp(11595, 205532, 7);
		}

		public static string Bfl()
		{
			return CachedStrings[11596] ?? rdp(11596, 205539, 7);
		}

		public static string EJ()
		{
			return CachedStrings[11597] ?? rdp(11597, 205546, 7);
		}

		public static string Eo()
		{
			return CachedStrings[11598] ?? rdp(11598, 205553, 7);
		}

		public static string BfM()
		{
			return CachedStrings[11599] ?? rdp(11599, 205560, 7);
		}

		public static string Bfm()
		{
			return CachedStrings[11600] ?? rdp(11600, 205567, 7);
		}

		public static string aYV()
		{
			return CachedStrings[11601] ?? rdp(11601, 205574, 7);
		}

		public static string aYI()
		{
			return CachedStrings[11602] ?? rdp(11602, 205581, 7);
		}

		public static string BfN()
		{
			return CachedStrings[11603] ?? rdp(11603, 205588, 7);
		}

		public static string Bfn()
		{
			return CachedStrings[11604] ?? rdp(11604, 205595, 7);
		}

		public static string BfO()
		{
			return CachedStrings[11605] ?? rdp(11605, 205602, 7);
		}

		public static string BaD()
		{
			return CachedStrings[11606] ?? rdp(11606, 205609, 7);
		}

		public static string Bad()
		{
			return CachedStrings[11607] ?? rdp(11607, 205616, 7);
		}

		public static string BaE()
		{
			return CachedStrings[11608] ?? rdp(11608, 205623, 7);
		}

		public static string aUk()
		{
			return CachedStrings[11609] ?? rdp(11609, 205630, 7);
		}

		public static string Bae()
		{
			return CachedStrings[11610] ?? rdp(11610, 205637, 7);
		}

		public static string BaF()
		{
			return CachedStrings[11611] ?? rdp(11611, 205644, 7);
		}

		public static string UpdateFailedTitle()
		{
			return CachedStrings[11612] ?? rdp(11612, 205651, 7);
		}

		public static string UpdateTitle()
		{
			return CachedStrings[11613] ?? rdp(11613, 205658, 7);
		}

		public static string VersionFromPrefix()
		{
			return CachedStrings[11614] ?? rdp(11614, 205665, 7);
		}

		public static string VersionToSeparator()
		{
			return CachedStrings[11615] ?? rdp(11615, 205672, 7);
		}

		public static string NoVersionText()
		{
			return CachedStrings[11616] ?? rdp(11616, 205679, 7);
		}

		public static string DownloadingPrefix()
		{
			return CachedStrings[11617] ?? rdp(11617, 205686, 7);
		}

		public static string ApplyingInPrefix()
		{
			return CachedStrings[11618] ?? rdp(11618, 205693, 7);
		}

		public static string SecondsSuffix()
		{
			return CachedStrings[11619] ?? rdp(11619, 205700, 7);
		}

		public static string ApplyNowLabel()
		{
			return CachedStrings[11620] ?? rdp(11620, 205707, 7);
		}

		public static string UpdateFailedMessage()
		{
			return CachedStrings[11621] ?? rdp(11621, 205714, 7);
		}

		public static string CloseLabel()
		{
			return CachedStrings[11622] ?? rdp(11622, 205721, 7);
		}

		public static string ScoreFormat()
		{
			return CachedStrings[11623] ?? rdp(11623, 205728, 7);
		}

		public static string BillionSuffix()
		{
			return CachedStrings[11624] ?? rdp(11624, 205735, 7);
		}

		public static string MillionSuffix()
		{
			return CachedStrings[11625] ?? rdp(11625, 205742, 7);
		}

		public static string ThousandSuffix()
		{
			return CachedStrings[11626] ?? rdp(11626, 205749, 7);
		}

		public static string RankIcon1()
		{
			return CachedStrings[11627] ?? rdp(11627, 205756, 7);
		}

		public static string RankIcon2()
		{
			return CachedStrings[11628] ?? rdp(11628, 205763, 7);
		}

		public static string RankIcon3()
		{
			return CachedStrings[11629] ?? rdp(11629, 205770, 7);
		}

		public static string RankIcon4()
		{
			return CachedStrings[11630] ?? rdp(11630, 205777, 7);
		}

		public static string RankIcon5()
		{
			return CachedStrings[11631] ?? rdp(11631, 205784, 7);
		}

		public static string RankPrefix()
		{
			return CachedStrings[11632] ?? rdp(11632, 205791, 7);
		}

		public static string NameSuffixShort()
		{
			return CachedStrings[11633] ?? rdp(11633, 205798, 7);
		}

		public static string NameSuffixLong()
		{
			return CachedStrings[11634] ?? rdp(11634, 205805, 7);
		}

		public static string LeaderboardTitle()
		{
			return CachedStrings[11635] ?? rdp(11635, 205812, 7);
		}

		public static string Ellipsis()
		{
			return CachedStrings[11636] ?? rdp(11636, 205819, 7);
		}

		public static string BKS()
		{
			return CachedStrings[11637] ?? rdp(11637, 205826, 7);
		}

		public static string BKs()
		{
			return CachedStrings[11638] ?? rdp(11638, 205833, 7);
		}

		public static string BKT()
		{
			return CachedStrings[11639] ?? rdp(11639, 205840, 7);
		}

		public static string BKt()
		{
			return CachedStrings[11640] ?? rdp(11640, 205847, 7);
		}

		public static string ayx()
		{
			return CachedStrings[11641] ?? rdp(11641, 205854, 7);
		}

		public static string Bja()
		{
			return CachedStrings[11642] ?? rdp(11642, 205861, 7);
		}

		public static string BKU()
		{
			return CachedStrings[11643] ?? rdp(11643, 205868, 7);
		}

		public static string aeu()
		{
			return CachedStrings[11644] ?? rdp(11644, 205875, 7);
		}

		public static string asK()
		{
			return CachedStrings[11645] ?? rdp(11645, 205882, 7);
		}

		public static string BKu()
		{
			return CachedStrings[11646] ?? rdp(11646, 205889, 7);
		}

		public static string bP()
		{
			return CachedStrings[11647] ?? rdp(11647, 205896, 7);
		}

		public static string bi()
		{
			return CachedStrings[11648] ?? rdp(11648, 205903, 7);
		}

		public static string bO()
		{
			return CachedStrings[11649] ?? rdp(11649, 205910, 7);
		}

		public static string bK()
		{
			return CachedStrings[11650] ?? rdp(11650, 205917, 7);
		}

		public static string BKV()
		{
			return CachedStrings[11651] ?? rdp(11651, 205924, 7);
		}

		public static string bL()
		{
			return CachedStrings[11652] ?? rdp(11652, 205931, 7);
		}

		public static string BKv()
		{
			return CachedStrings[11653] ?? rdp(11653, 205938, 7);
		}

		public static string BKW()
		{
			return CachedStrings[11654] ?? rdp(11654, 205945, 7);
		}

		public static string bh()
		{
			return CachedStrings[11655] ?? rdp(11655, 205952, 7);
		}

		public static string CombineTitle()
		{
			return CachedStrings[11656] ?? rdp(11656, 205959, 7);
		}

		public static string CombineJoiner()
		{
			return CachedStrings[11657] ?? rdp(11657, 205966, 7);
		}

		public static string CombineHint()
		{
			return CachedStrings[11658] ?? rdp(11658, 205973, 7);
		}

		public static string Blank()
		{
			return CachedStrings[11659] ?? rdp(11659, 205980, 7);
		}

		public static string ConfirmLabel()
		{
			return CachedStrings[11660] ?? rdp(11660, 205987, 7);
		}

		public static string DeclineLabel()
		{
			return CachedStrings[11661] ?? rdp(11661, 205994, 7);
		}

		public static string CancelLabel()
		{
			return CachedStrings[11662] ?? rdp(11662, 206001, 7);
		}

		public static string ScaledKind()
		{
			return CachedStrings[11663] ?? rdp(11663, 206008, 7);
		}

		public static string OptionsKind()
		{
			return CachedStrings[11664] ?? rdp(11664, 206015, 7);
		}

		public static string IdleKind()
		{
			return CachedStrings[11665] ?? rdp(11665, 206022, 7);
		}

		public static string AltOptionsKind()
		{
			return CachedStrings[11666] ?? rdp(11666, 206029, 7);
		}

		public static string MainKind()
		{
			return CachedStrings[11667] ?? rdp(11667, 206036, 7);
		}

		public static string ReturnKind()
		{
			return CachedStrings[11668] ?? rdp(11668, 206043, 7);
		}

		public static string CommanderKind()
		{
			return CachedStrings[11669] ?? rdp(11669, 206050, 7);
		}

		public static string TargetKind()
		{
			return CachedStrings[11670] ?? rdp(11670, 206057, 7);
		}

		public static string SellLabel()
		{
			return CachedStrings[11671] ?? rdp(11671, 206064, 7);
		}

		public static string RewardClaimedMessage()
		{
			return CachedStrings[11672] ?? rdp(11672, 206071, 7);
		}

		public static string SameElementMessage()
		{
			return CachedStrings[11673] ?? rdp(11673, 206078, 7);
		}

		public static string InsufficientGoldPrefix()
		{
			return CachedStrings[11674] ?? rdp(11674, 206085, 7);
		}

		public static string InsufficientGoldSuffix()
		{
			return CachedStrings[11675] ?? rdp(11675, 206092, 7);
		}

		public static string ElementSetPrefix()
		{
			return CachedStrings[11676] ?? rdp(11676, 206099, 7);
		}

		public static string ElementSetJoiner()
		{
			return CachedStrings[11677] ?? rdp(11677, 206106, 7);
		}

		public static string ElementSetMiddle()
		{
			return CachedStrings[11678] ?? rdp(11678, 206113, 7);
		}

		public static string ElementSetSuffix()
		{
			return CachedStrings[11679] ?? rdp(11679, 206120, 7);
		}

		public static string ElementChangePrefix()
		{
			return CachedStrings[11680] ?? rdp(11680, 206127, 7);
		}

		public static string ElementChangeArrow()
		{
			return CachedStrings[11681] ?? rdp(11681, 206134, 7);
		}

		public static string ElementChangeSuffix()
		{
			return CachedStrings[11682] ?? rdp(11682, 206141, 7);
		}

		public static string ElementChangedPopupText()
		{
			return CachedStrings[11683] ?? rdp(11683, 206148, 7);
		}

		public static string ElementChangedPopupTag()
		{
			return CachedStrings[11684] ?? rdp(11684, 206155, 7);
		}

		public static string BiY()
		{
			return CachedStrings[11685] ?? rdp(11685, 206162, 7);
		}

		public static string Bix()
		{
			return CachedStrings[11686] ?? rdp(11686, 206169, 7);
		}

		public static string auW()
		{
			return CachedStrings[11687] ?? rdp(11687, 206176, 7);
		}

		public static string auw()
		{
			return CachedStrings[11688] ?? rdp(11688, 206183, 7);
		}

		public static string Biy()
		{
			return CachedStrings[11689] ?? rdp(11689, 206190, 7);
		}

		public static string Bit()
		{
			return CachedStrings[11690] ?? rdp(11690, 206197, 7);
		}

		public static string BiZ()
		{
			return CachedStrings[11691] ?? rdp(11691, 206204, 7);
		}

		public static string Biz()
		{
			return CachedStrings[11692] ?? rdp(11692, 206211, 7);
		}

		public static string BJA()
		{
			return CachedStrings[11693] ?? rdp(11693, 206218, 7);
		}

		public static string BJa()
		{
			return CachedStrings[11694] ?? rdp(11694, 206225, 7);
		}

		public static string BJB()
		{
			return CachedStrings[11695] ?? rdp(11695, 206232, 7);
		}

		public static string BJb()
		{
			return CachedStrings[11696] ?? rdp(11696, 206239, 7);
		}

		public static string BJC()
		{
			return CachedStrings[11697] ?? rdp(11697, 206246, 7);
		}

		public static string BJc()
		{
			return CachedStrings[11698] ?? rdp(11698, 206253, 7);
		}

		public static string BJD()
		{
			return CachedStrings[11699] ?? rdp(11699, 206260, 7);
		}

		public static string BJd()
		{
			return CachedStrings[11700] ?? rdp(11700, 206267, 7);
		}

		public static string BJE()
		{
			return CachedStrings[11701] ?? rdp(11701, 206274, 7);
		}

		public static string BJF()
		{
			return CachedStrings[11702] ?? rdp(11702, 206281, 7);
		}

		public static string BJe()
		{
			return CachedStrings[11703] ?? rdp(11703, 206288, 7);
		}

		public static string axo()
		{
			return CachedStrings[11704] ?? rdp(11704, 206295, 7);
		}

		public static string aUy()
		{
			return CachedStrings[11705] ?? rdp(11705, 206302, 7);
		}

		public static string aUZ()
		{
			return CachedStrings[11706] ?? rdp(11706, 206309, 7);
		}

		public static string aUz()
		{
			return CachedStrings[11707] ?? rdp(11707, 206316, 7);
		}

		public static string BJf()
		{
			return CachedStrings[11708] ?? rdp(11708, 206323, 7);
		}

		public static string bw()
		{
			return CachedStrings[11709] ?? rdp(11709, 206330, 7);
		}

		public static string BJG()
		{
			return CachedStrings[11710] ?? rdp(11710, 206337, 7);
		}

		public static string BJg()
		{
			return CachedStrings[11711] ?? rdp(11711, 206344, 7);
		}

		public static string BJH()
		{
			return CachedStrings[11712] ?? rdp(11712, 206351, 7);
		}

		public static string BJh()
		{
			return CachedStrings[11713] ?? rdp(11713, 206358, 7);
		}

		public static string BiP()
		{
			return CachedStrings[11714] ?? rdp(11714, 206365, 7);
		}

		public static string Bip()
		{
			return CachedStrings[11715] ?? rdp(11715, 206372, 7);
		}

		public static string BJI()
		{
			return CachedStrings[11716] ?? rdp(11716, 206379, 7);
		}

		public static string BJi()
		{
			return CachedStrings[11717] ?? rdp(11717, 206386, 7);
		}

		public static string BJJ()
		{
			return CachedStrings[11718] ?? rdp(11718, 206393, 7);
		}

		public static string BJj()
		{
			return CachedStrings[11719] ?? rdp(11719, 206400, 7);
		}

		public static string BJK()
		{
			return CachedStrings[11720] ?? rdp(11720, 206407, 7);
		}

		public static string BJk()
		{
			return CachedStrings[11721] ?? rdp(11721, 206414, 7);
		}

		public static string BJL()
		{
			return CachedStrings[11722] ?? rdp(11722, 206421, 7);
		}

		public static string BJl()
		{
			return CachedStrings[11723] ?? rdp(11723, 206428, 7);
		}

		public static string BJM()
		{
			return CachedStrings[11724] ?? rdp(11724, 206435, 7);
		}

		public static string BJm()
		{
			return CachedStrings[11725] ?? rdp(11725, 206442, 7);
		}

		public static string BJN()
		{
			return CachedStrings[11726] ?? rdp(11726, 206449, 7);
		}

		public static string BJn()
		{
			return CachedStrings[11727] ?? rdp(11727, 206456, 7);
		}

		public static string BJO()
		{
			return CachedStrings[11728] ?? rdp(11728, 206463, 7);
		}

		public static string aZx()
		{
			return CachedStrings[11729] ?? rdp(11729, 206470, 7);
		}

		public static string BJo()
		{
			return CachedStrings[11730] ?? rdp(11730, 206477, 7);
		}

		public static string BJP()
		{
			return CachedStrings[11731] ?? rdp(11731, 206484, 7);
		}

		public static string BEL()
		{
			return CachedStrings[11732] ?? rdp(11732, 206491, 7);
		}

		public static string aVm()
		{
			return CachedStrings[11733] ?? rdp(11733, 206498, 7);
		}

		public static string BJp()
		{
			return CachedStrings[11734] ?? rdp(11734, 206505, 7);
		}

		public static string BJQ()
		{
			return CachedStrings[11735] ?? rdp(11735, 206512, 7);
		}

		public static string BJq()
		{
			return CachedStrings[11736] ?? rdp(11736, 206519, 7);
		}

		public static string BJR()
		{
			return CachedStrings[11737] ?? rdp(11737, 206526, 7);
		}

		public static string BJr()
		{
			return CachedStrings[11738] ?? rdp(11738, 206533, 7);
		}

		public static string BJS()
		{
			return CachedStrings[11739] ?? rdp(11739, 206540, 7);
		}

		public static string BJs()
		{
			return CachedStrings[11740] ?? rdp(11740, 206547, 7);
		}

		public static string aYc()
		{
			return CachedStrings[11741] ?? rdp(11741, 206554, 7);
		}

		public static string BJt()
		{
			return CachedStrings[11742] ?? rdp(11742, 206561, 7);
		}

		public static string BJT()
		{
			return CachedStrings[11743] ?? rdp(11743, 206568, 7);
		}

		public static string BJU()
		{
			return CachedStrings[11744] ?? rdp(11744, 206575, 7);
		}

		public static string BJu()
		{
			return CachedStrings[11745] ?? rdp(11745, 206582, 7);
		}

		public static string BJV()
		{
			return CachedStrings[11746] ?? rdp(11746, 206589, 7);
		}

		public static string BJv()
		{
			return CachedStrings[11747] ?? rdp(11747, 206596, 7);
		}

		public static string BJW()
		{
			return CachedStrings[11748] ?? rdp(11748, 206603, 7);
		}

		public static string BJX()
		{
			return CachedStrings[11749] ?? rdp(11749, 206610, 7);
		}

		public static string BJw()
		{
			return CachedStrings[11750] ?? rdp(11750, 206617, 7);
		}

		public static string BJx()
		{
			return CachedStrings[11751] ?? rdp(11751, 206624, 7);
		}

		public static string BJY()
		{
			return CachedStrings[11752] ?? rdp(11752, 206631, 7);
		}

		public static string BJy()
		{
			return CachedStrings[11753] ?? rdp(11753, 206638, 7);
		}

		public static string aZl()
		{
			return CachedStrings[11754] ?? rdp(11754, 206645, 7);
		}

		public static string BJZ()
		{
			return CachedStrings[11755] ?? rdp(11755, 206652, 7);
		}

		public static string BJz()
		{
			return CachedStrings[11756] ?? rdp(11756, 206659, 7);
		}

		public static string Bfd()
		{
			return CachedStrings[11757] ?? rdp(11757, 206666, 7);
		}

		public static string be()
		{
			return CachedStrings[11758] ?? rdp(11758, 206673, 7);
		}

		public static string BjA()
		{
			return CachedStrings[11759] ?? rdp(11759, 206680, 7);
		}

		public static string BjB()
		{
			return CachedStrings[11760] ?? rdp(11760, 206687, 7);
		}

		public static string Bjb()
		{
			return CachedStrings[11761] ?? rdp(11761, 206694, 7);
		}

		public static string BjC()
		{
			return CachedStrings[11762] ?? rdp(11762, 206701, 7);
		}

		public static string Bjc()
		{
			return CachedStrings[11763] ?? rdp(11763, 206708, 7);
		}

		public static string BjD()
		{
			return CachedStrings[11764] ?? rdp(11764, 206715, 7);
		}

		public static string Bjd()
		{
			return CachedStrings[11765] ?? rdp(11765, 206722, 7);
		}

		public static string BjE()
		{
			return CachedStrings[11766] ?? rdp(11766, 206729, 7);
		}

		public static string Bje()
		{
			return CachedStrings[11767] ?? rdp(11767, 206736, 7);
		}

		public static string BjF()
		{
			return CachedStrings[11768] ?? rdp(11768, 206743, 7);
		}

		public static string Bjf()
		{
			return CachedStrings[11769] ?? rdp(11769, 206750, 7);
		}

		public static string BjG()
		{
			return CachedStrings[11770] ?? rdp(11770, 206757, 7);
		}

		public static string Bjg()
		{
			return CachedStrings[11771] ?? rdp(11771, 206764, 7);
		}

		public static string BjH()
		{
			return CachedStrings[11772] ?? rdp(11772, 206771, 7);
		}

		public static string Bjh()
		{
			return CachedStrings[11773] ?? rdp(11773, 206778, 7);
		}

		public static string BjI()
		{
			return CachedStrings[11774] ?? rdp(11774, 206785, 7);
		}

		public static string Bji()
		{
			return CachedStrings[11775] ?? rdp(11775, 206792, 7);
		}

		public static string BjJ()
		{
			return CachedStrings[11776] ?? rdp(11776, 206799, 7);
		}

		public static string BiS()
		{
			return CachedStrings[11777] ?? rdp(11777, 206806, 7);
		}

		public static string Bjj()
		{
			return CachedStrings[11778] ?? rdp(11778, 206813, 7);
		}

		public static string BjK()
		{
			return CachedStrings[11779] ?? rdp(11779, 206820, 7);
		}

		public static string Bjk()
		{
			return CachedStrings[11780] ?? rdp(11780, 206827, 7);
		}

		public static string BjL()
		{
			return CachedStrings[11781] ?? rdp(11781, 206834, 7);
		}

		public static string Bjl()
		{
			return CachedStrings[11782] ?? rdp(11782, 206841, 7);
		}

		public static string BjM()
		{
			return CachedStrings[11783] ?? rdp(11783, 206848, 7);
		}

		public static string Bjm()
		{
			return CachedStrings[11784] ?? rdp(11784, 206855, 7);
		}

		public static string BjN()
		{
			return CachedStrings[11785] ?? rdp(11785, 206862, 7);
		}

		public static string Bjn()
		{
			return CachedStrings[11786] ?? rdp(11786, 206869, 7);
		}

		public static string aZR()
		{
			return CachedStrings[11787] ?? rdp(11787, 206876, 7);
		}

		public static string BjO()
		{
			return CachedStrings[11788] ?? rdp(11788, 206883, 7);
		}

		public static string Bjo()
		{
			return CachedStrings[11789] ?? rdp(11789, 206890, 7);
		}

		public static string BjP()
		{
			return CachedStrings[11790] ?? rdp(11790, 206897, 7);
		}

		public static string Bjp()
		{
			return CachedStrings[11791] ?? rdp(11791, 206904, 7);
		}

		public static string BjQ()
		{
			return CachedStrings[11792] ?? rdp(11792, 206911, 7);
		}

		public static string Bjq()
		{
			return CachedStrings[11793] ?? rdp(11793, 206918, 7);
		}

		public static string BjR()
		{
			return CachedStrings[11794] ?? rdp(11794, 206925, 7);
		}

		public static string Bjr()
		{
			return CachedStrings[11795] ?? rdp(11795, 206932, 7);
		}

		public static string BjS()
		{
			return CachedStrings[11796] ?? rdp(11796, 206939, 7);
		}

		public static string Bjs()
		{
			return CachedStrings[11797] ?? rdp(11797, 206946, 7);
		}

		public static string BjT()
		{
			return CachedStrings[11798] ?? rdp(11798, 206953, 7);
		}

		public static string Bjt()
		{
			return CachedStrings[11799] ?? rdp(11799, 206960, 7);
		}

		public static string BjU()
		{
			return CachedStrings[11800] ?? rdp(11800, 206967, 7);
		}

		public static string Bju()
		{
			return CachedStrings[11801] ?? rdp(11801, 206974, 7);
		}

		public static string BjV()
		{
			return CachedStrings[11802] ?? rdp(11802, 206981, 7);
		}

		public static string BfQ()
		{
			return CachedStrings[11803] ?? rdp(11803, 206988, 7);
		}

		public static string Bfq()
		{
			return CachedStrings[11804] ?? rdp(11804, 206995, 7);
		}

		public static string Bfr()
		{
			return CachedStrings[11805] ?? rdp(11805, 207002, 7);
		}

		public static string BfS()
		{
			return CachedStrings[11806] ?? rdp(11806, 207009, 7);
		}

		public static string Bfs()
		{
			return CachedStrings[11807] ?? rdp(11807, 207016, 7);
		}

		public static string BfT()
		{
			return CachedStrings[11808] ?? rdp(11808, 207023, 7);
		}

		public static string Bft()
		{
			return CachedStrings[11809] ?? rdp(11809, 207030, 7);
		}

		public static string BfU()
		{
			return CachedStrings[11810] ?? rdp(11810, 207037, 7);
		}

		public static string Bfu()
		{
			return CachedStrings[11811] ?? rdp(11811, 207044, 7);
		}

		public static string BfV()
		{
			return CachedStrings[11812] ?? rdp(11812, 207051, 7);
		}

		public static string Bfv()
		{
			return CachedStrings[11813] ?? rdp(11813, 207058, 7);
		}

		public static string Bjv()
		{
			return CachedStrings[11814] ?? rdp(11814, 207065, 7);
		}

		public static string BjW()
		{
			return CachedStrings[11815] ?? rdp(11815, 207072, 7);
		}

		public static string Bjw()
		{
			return CachedStrings[11816] ?? rdp(11816, 207079, 7);
		}

		public static string BCy()
		{
			return CachedStrings[11817] ?? rdp(11817, 207086, 7);
		}

		public static string BjX()
		{
			return CachedStrings[11818] ?? rdp(11818, 207093, 7);
		}

		public static string Bjx()
		{
			return CachedStrings[11819] ?? rdp(11819, 207100, 7);
		}

		public static string BjY()
		{
			return CachedStrings[11820] ?? rdp(11820, 207107, 7);
		}

		public static string Bjy()
		{
			return CachedStrings[11821] ?? rdp(11821, 207114, 7);
		}

		public static string BjZ()
		{
			return CachedStrings[11822] ?? rdp(11822, 207121, 7);
		}

		public static string Bjz()
		{
			return CachedStrings[11823] ?? rdp(11823, 207128, 7);
		}

		public static string BKA()
		{
			return CachedStrings[11824] ?? rdp(11824, 207135, 7);
		}

		public static string BGf()
		{
			return CachedStrings[11825] ?? rdp(11825, 207142, 7);
		}

		public static string BKa()
		{
			return CachedStrings[11826] ?? rdp(11826, 207149, 7);
		}

		public static string BKB()
		{
			return CachedStrings[11827] ?? rdp(11827, 207156, 7);
		}

		public static string BGS()
		{
			return CachedStrings[11828] ?? rdp(11828, 207163, 7);
		}

		public static string BKb()
		{
			return CachedStrings[11829] ?? rdp(11829, 207170, 7);
		}

		public static string BKC()
		{
			return CachedStrings[11830] ?? rdp(11830, 207177, 7);
		}

		public static string BKc()
		{
			return CachedStrings[11831] ?? rdp(11831, 207184, 7);
		}

		public static string BKD()
		{
			return CachedStrings[11832] ?? rdp(11832, 207191, 7);
		}

		public static string BKd()
		{
			return CachedStrings[11833] ?? rdp(11833, 207198, 7);
		}

		public static string BKE()
		{
			return CachedStrings[11834] ?? rdp(11834, 207205, 7);
		}

		public static string BKe()
		{
			return CachedStrings[11835] ?? rdp(11835, 207212, 7);
		}

		public static string BKF()
		{
			return CachedStrings[11836] ?? rdp(11836, 207219, 7);
		}

		public static string BKf()
		{
			return CachedStrings[11837] ?? rdp(11837, 207226, 7);
		}

		public static string BKG()
		{
			return CachedStrings[11838] ?? rdp(11838, 207233, 7);
		}

		public static string BKg()
		{
			return CachedStrings[11839] ?? rdp(11839, 207240, 7);
		}

		public static string BKH()
		{
			return CachedStrings[11840] ?? rdp(11840, 207247, 7);
		}

		public static string BKh()
		{
			return CachedStrings[11841] ?? rdp(11841, 207254, 7);
		}

		public static string BKI()
		{
			return CachedStrings[11842] ?? rdp(11842, 207261, 7);
		}

		public static string BKi()
		{
			return CachedStrings[11843] ?? rdp(11843, 207268, 7);
		}

		public static string BKJ()
		{
			return CachedStrings[11844] ?? rdp(11844, 207275, 7);
		}

		public static string BKj()
		{
			return CachedStrings[11845] ?? rdp(11845, 207282, 7);
		}

		public static string BKK()
		{
			return CachedStrings[11846] ?? rdp(11846, 207289, 7);
		}

		public static string BKk()
		{
			return CachedStrings[11847] ?? rdp(11847, 207296, 7);
		}

		public static string BKL()
		{
			return CachedStrings[11848] ?? rdp(11848, 207303, 7);
		}

		public static string BKM()
		{
			return CachedStrings[11849] ?? rdp(11849, 207310, 7);
		}

		public static string BKl()
		{
			return CachedStrings[11850] ?? rdp(11850, 207317, 7);
		}

		public static string BKm()
		{
			return CachedStrings[11851] ?? rdp(11851, 207324, 7);
		}

		public static string BKN()
		{
			return CachedStrings[11852] ?? rdp(11852, 207331, 7);
		}

		public static string BKn()
		{
			return CachedStrings[11853] ?? rdp(11853, 207338, 7);
		}

		public static string BKO()
		{
			return CachedStrings[11854] ?? rdp(11854, 207345, 7);
		}

		public static string BKo()
		{
			return CachedStrings[11855] ?? rdp(11855, 207352, 7);
		}

		public static string BKP()
		{
			return CachedStrings[11856] ?? rdp(11856, 207359, 7);
		}

		public static string BKp()
		{
			return CachedStrings[11857] ?? rdp(11857, 207366, 7);
		}

		public static string BKQ()
		{
			return CachedStrings[11858] ?? rdp(11858, 207373, 7);
		}

		public static string BKq()
		{
			return CachedStrings[11859] ?? rdp(11859, 207380, 7);
		}

		public static string BKR()
		{
			return CachedStrings[11860] ?? rdp(11860, 207387, 7);
		}

		public static string BKr()
		{
			return CachedStrings[11861] ?? rdp(11861, 207394, 7);
		}

		public static string ais()
		{
			return CachedStrings[11862] ?? rdp(11862, 207401, 7);
		}

		public static string BBJ()
		{
			return CachedStrings[11863] ?? rdp(11863, 207408, 7);
		}

		public static string BBj()
		{
			return CachedStrings[11864] ?? rdp(11864, 207415, 7);
		}

		public static string BBK()
		{
			return CachedStrings[11865] ?? rdp(11865, 207422, 7);
		}

		public static string BBk()
		{
			return CachedStrings[11866] ?? rdp(11866, 207429, 7);
		}

		public static string BBL()
		{
			return CachedStrings[11867] ?? rdp(11867, 207436, 7);
		}

		public static string BBl()
		{
			return CachedStrings[11868] ?? rdp(11868, 207443, 7);
		}

		public static string BBM()
		{
			return CachedStrings[11869] ?? rdp(11869, 207450, 7);
		}

		public static string BBm()
		{
			return CachedStrings[11870] ?? rdp(11870, 207457, 7);
		}

		public static string BBN()
		{
			return CachedStrings[11871] ?? rdp(11871, 207464, 7);
		}

		public static string BBn()
		{
			return CachedStrings[11872] ?? rdp(11872, 207471, 7);
		}

		public static string BBO()
		{
			return CachedStrings[11873] ?? rdp(11873, 207478, 7);
		}

		public static string BBo()
		{
			return CachedStrings[11874] ?? rdp(11874, 207485, 7);
		}

		public static string BBP()
		{
			return CachedStrings[11875] ?? rdp(11875, 207492, 7);
		}

		public static string BBp()
		{
			return CachedStrings[11876] ?? rdp(11876, 207499, 7);
		}

		public static string BBQ()
		{
			return CachedStrings[11877] ?? rdp(11877, 207506, 7);
		}

		public static string BBq()
		{
			return CachedStrings[11878] ?? rdp(11878, 207513, 7);
		}

		public static string BBR()
		{
			return CachedStrings[11879] ?? rdp(11879, 207520, 7);
		}

		public static string BBr()
		{
			return CachedStrings[11880] ?? rdp(11880, 207527, 7);
		}

		public static string BBS()
		{
			return CachedStrings[11881] ?? rdp(11881, 207534, 7);
		}

		public static string BBs()
		{
			return CachedStrings[11882] ?? rdp(11882, 207541, 7);
		}

		public static string BBT()
		{
			return CachedStrings[11883] ?? rdp(11883, 207548, 7);
		}

		public static string BBt()
		{
			return CachedStrings[11884] ?? rdp(11884, 207555, 7);
		}

		public static string BBU()
		{
			return CachedStrings[11885] ?? rdp(11885, 207562, 7);
		}

		public static string BBu()
		{
			return CachedStrings[11886] ?? rdp(11886, 207569, 7);
		}

		public static string BBV()
		{
			return CachedStrings[11887] ?? rdp(11887, 207576, 7);
		}

		public static string BBv()
		{
			return CachedStrings[11888] ?? rdp(11888, 207583, 7);
		}

		public static string BBW()
		{
			return CachedStrings[11889] ?? rdp(11889, 207590, 7);
		}

		public static string BBw()
		{
			return CachedStrings[11890] ?? rdp(11890, 207597, 7);
		}

		public static string BBX()
		{
			return CachedStrings[11891] ?? rdp(11891, 207604, 7);
		}

		public static string BBx()
		{
			return CachedStrings[11892] ?? rdp(11892, 207611, 7);
		}

		public static string BBY()
		{
			return CachedStrings[11893] ?? rdp(11893, 207618, 7);
		}

		public static string BBy()
		{
			return CachedStrings[11894] ?? rdp(11894, 207625, 7);
		}

		public static string BBZ()
		{
			return CachedStrings[11895] ?? rdp(11895, 207632, 7);
		}

		public static string BBz()
		{
			return CachedStrings[11896] ?? rdp(11896, 207639, 7);
		}

		public static string Bkh()
		{
			return CachedStrings[11897] ?? rdp(11897, 207646, 7);
		}

		public static string BkI()
		{
			return CachedStrings[11898] ?? rdp(11898, 207653, 7);
		}

		public static string Bki()
		{
			return CachedStrings[11899] ?? rdp(11899, 207660, 7);
		}

		public static string BkJ()
		{
			return CachedStrings[11900] ?? rdp(11900, 207667, 7);
		}

		public static string Bkj()
		{
			return CachedStrings[11901] ?? rdp(11901, 207674, 7);
		}

		public static string BkK()
		{
			return CachedStrings[11902] ?? rdp(11902, 207681, 7);
		}

		public static string Bkk()
		{
			return CachedStrings[11903] ?? rdp(11903, 207688, 7);
		}

		public static string BkL()
		{
			return CachedStrings[11904] ?? rdp(11904, 207695, 7);
		}

		public static string Bkl()
		{
			return CachedStrings[11905] ?? rdp(11905, 207702, 7);
		}

		public static string BkM()
		{
			return CachedStrings[11906] ?? rdp(11906, 207709, 7);
		}

		public static string Bkm()
		{
			return CachedStrings[11907] ?? rdp(11907, 207716, 7);
		}

		public static string BkN()
		{
			return CachedStrings[11908] ?? rdp(11908, 207723, 7);
		}

		public static string Bkn()
		{
			return CachedStrings[11909] ?? rdp(11909, 207730, 7);
		}

		public static string BkO()
		{
			return CachedStrings[11910] ?? rdp(11910, 207737, 7);
		}

		public static string Bko()
		{
			return CachedStrings[11911] ?? rdp(11911, 207744, 7);
		}

		public static string BkP()
		{
			return CachedStrings[11912] ?? rdp(11912, 207751, 7);
		}

		public static string Bkp()
		{
			return CachedStrings[11913] ?? rdp(11913, 207758, 7);
		}

		public static string BkQ()
		{
			return CachedStrings[11914] ?? rdp(11914, 207765, 7);
		}

		public static string Bkq()
		{
			return CachedStrings[11915] ?? rdp(11915, 207772, 7);
		}

		public static string BkR()
		{
			return CachedStrings[11916] ?? rdp(11916, 207779, 7);
		}

		public static string avx()
		{
			return CachedStrings[11917] ?? rdp(11917, 207786, 7);
		}

		public static string Bkr()
		{
			return CachedStrings[11918] ?? rdp(11918, 207793, 7);
		}

		public static string BkS()
		{
			return CachedStrings[11919] ?? rdp(11919, 207800, 7);
		}

		public static string avm()
		{
			return CachedStrings[11920] ?? rdp(11920, 207807, 7);
		}

		public static string Bks()
		{
			return CachedStrings[11921] ?? rdp(11921, 207814, 7);
		}

		public static string BkT()
		{
			return CachedStrings[11922] ?? rdp(11922, 207821, 7);
		}

		public static string avn()
		{
			return CachedStrings[11923] ?? rdp(11923, 207828, 7);
		}

		public static string Bkt()
		{
			return CachedStrings[11924] ?? rdp(11924, 207835, 7);
		}

		public static string BkU()
		{
			return CachedStrings[11925] ?? rdp(11925, 207842, 7);
		}

		public static string Blj()
		{
			return CachedStrings[11926] ?? rdp(11926, 207849, 7);
		}

		public static string Bku()
		{
			return CachedStrings[11927] ?? rdp(11927, 207856, 7);
		}

		public static string BkV()
		{
			return CachedStrings[11928] ?? rdp(11928, 207863, 7);
		}

		public static string avr()
		{
			return CachedStrings[11929] ?? rdp(11929, 207870, 7);
		}

		public static string Bkv()
		{
			return CachedStrings[11930] ?? rdp(11930, 207877, 7);
		}

		public static string BkW()
		{
			return CachedStrings[11931] ?? rdp(11931, 207884, 7);
		}

		public static string avP()
		{
			return CachedStrings[11932] ?? rdp(11932, 207891, 7);
		}

		public static string Bkw()
		{
			return CachedStrings[11933] ?? rdp(11933, 207898, 7);
		}

		public static string BkX()
		{
			return CachedStrings[11934] ?? rdp(11934, 207905, 7);
		}

		public static string Bkx()
		{
			return CachedStrings[11935] ?? rdp(11935, 207912, 7);
		}

		public static string avV()
		{
			return CachedStrings[11936] ?? rdp(11936, 207919, 7);
		}

		public static string BkY()
		{
			return CachedStrings[11937] ?? rdp(11937, 207926, 7);
		}

		public static string Bky()
		{
			return CachedStrings[11938] ?? rdp(11938, 207933, 7);
		}

		public static string avU()
		{
			return CachedStrings[11939] ?? rdp(11939, 207940, 7);
		}

		public static string BkZ()
		{
			return CachedStrings[11940] ?? rdp(11940, 207947, 7);
		}

		public static string Bkz()
		{
			return CachedStrings[11941] ?? rdp(11941, 207954, 7);
		}

		public static string avS()
		{
			return CachedStrings[11942] ?? rdp(11942, 207961, 7);
		}

		public static string avp()
		{
			return CachedStrings[11943] ?? rdp(11943, 207968, 7);
		}

		public static string BLA()
		{
			return CachedStrings[11944] ?? rdp(11944, 207975, 7);
		}

		public static string BLa()
		{
			return CachedStrings[11945] ?? rdp(11945, 207982, 7);
		}

		public static string BLB()
		{
			return CachedStrings[11946] ?? rdp(11946, 207989, 7);
		}

		public static string avN()
		{
			return CachedStrings[11947] ?? rdp(11947, 207996, 7);
		}

		public static string BLb()
		{
			return CachedStrings[11948] ?? rdp(11948, 208003, 7);
		}

		public static string BLC()
		{
			return CachedStrings[11949] ?? rdp(11949, 208010, 7);
		}

		public static string BLc()
		{
			return CachedStrings[11950] ?? rdp(11950, 208017, 7);
		}

		public static string BLD()
		{
			return CachedStrings[11951] ?? rdp(11951, 208024, 7);
		}

		public static string BLd()
		{
			return CachedStrings[11952] ?? rdp(11952, 208031, 7);
		}

		public static string BLE()
		{
			return CachedStrings[11953] ?? rdp(11953, 208038, 7);
		}

		public static string BLe()
		{
			return CachedStrings[11954] ?? rdp(11954, 208045, 7);
		}

		public static string BLF()
		{
			return CachedStrings[11955] ?? rdp(11955, 208052, 7);
		}

		public static string BLf()
		{
			return CachedStrings[11956] ?? rdp(11956, 208059, 7);
		}

		public static string BLG()
		{
			return CachedStrings[11957] ?? rdp(11957, 208066, 7);
		}

		public static string BLg()
		{
			return CachedStrings[11958] ?? rdp(11958, 208073, 7);
		}

		public static string BLH()
		{
			return CachedStrings[11959] ?? rdp(11959, 208080, 7);
		}

		public static string BLh()
		{
			return CachedStrings[11960] ?? rdp(11960, 208087, 7);
		}

		public static string BLI()
		{
			return CachedStrings[11961] ?? rdp(11961, 208094, 7);
		}

		public static string BLi()
		{
			return CachedStrings[11962] ?? rdp(11962, 208101, 7);
		}

		public static string BLJ()
		{
			return CachedStrings[11963] ?? rdp(11963, 208108, 7);
		}

		public static string BLj()
		{
			return CachedStrings[11964] ?? rdp(11964, 208115, 7);
		}

		public static string BLK()
		{
			return CachedStrings[11965] ?? rdp(11965, 208122, 7);
		}

		public static string BLk()
		{
			return CachedStrings[11966] ?? rdp(11966, 208129, 7);
		}

		public static string BLL()
		{
			return CachedStrings[11967] ?? rdp(11967, 208136, 7);
		}

		public static string BLl()
		{
			return CachedStrings[11968] ?? rdp(11968, 208143, 7);
		}

		public static string Bao()
		{
			return CachedStrings[11969] ?? rdp(11969, 208150, 7);
		}

		public static string BLM()
		{
			return CachedStrings[11970] ?? rdp(11970, 208157, 7);
		}

		public static string BLm()
		{
			return CachedStrings[11971] ?? rdp(11971, 208164, 7);
		}

		public static string BLN()
		{
			return CachedStrings[11972] ?? rdp(11972, 208171, 7);
		}

		public static string BLn()
		{
			return CachedStrings[11973] ?? rdp(11973, 208178, 7);
		}

		public static string BLO()
		{
			return CachedStrings[11974] ?? rdp(11974, 208185, 7);
		}

		public static string BLo()
		{
			return CachedStrings[11975] ?? rdp(11975, 208192, 7);
		}

		public static string BLP()
		{
			return CachedStrings[11976] ?? rdp(11976, 208199, 7);
		}

		public static string BLp()
		{
			return CachedStrings[11977] ?? rdp(11977, 208206, 7);
		}

		public static string BLQ()
		{
			return CachedStrings[11978] ?? rdp(11978, 208213, 7);
		}

		public static string BLq()
		{
			return CachedStrings[11979] ?? rdp(11979, 208220, 7);
		}

		public static string BLR()
		{
			return CachedStrings[11980] ?? rdp(11980, 208227, 7);
		}

		public static string BLr()
		{
			return CachedStrings[11981] ?? rdp(11981, 208234, 7);
		}

		public static string BLS()
		{
			return CachedStrings[11982] ?? rdp(11982, 208241, 7);
		}

		public static string BLs()
		{
			return CachedStrings[11983] ?? rdp(11983, 208248, 7);
		}

		public static string BLT()
		{
			return CachedStrings[11984] ?? rdp(11984, 208255, 7);
		}

		public static string BLt()
		{
			return CachedStrings[11985] ?? rdp(11985, 208262, 7);
		}

		public static string BLU()
		{
			return CachedStrings[11986] ?? rdp(11986, 208269, 7);
		}

		public static string BLu()
		{
			return CachedStrings[11987] ?? rdp(11987, 208276, 7);
		}

		public static string BLV()
		{
			return CachedStrings[11988] ?? rdp(11988, 208283, 7);
		}

		public static string BLv()
		{
			return CachedStrings[11989] ?? rdp(11989, 208290, 7);
		}

		public static string BLW()
		{
			return CachedStrings[11990] ?? rdp(11990, 208297, 7);
		}

		public static string BLw()
		{
			return CachedStrings[11991] ?? rdp(11991, 208304, 7);
		}

		public static string BLX()
		{
			return CachedStrings[11992] ?? rdp(11992, 208311, 7);
		}

		public static string BLx()
		{
			return CachedStrings[11993] ?? rdp(11993, 208318, 7);
		}

		public static string BLY()
		{
			return CachedStrings[11994] ?? rdp(11994, 208325, 7);
		}

		public static string BLy()
		{
			return CachedStrings[11995] ?? rdp(11995, 208332, 7);
		}

		public static string BLZ()
		{
			return CachedStrings[11996] ?? rdp(11996, 208339, 7);
		}

		public static string BLz()
		{
			return CachedStrings[11997] ?? rdp(11997, 208346, 7);
		}

		public static string BlA()
		{
			return CachedStrings[11998] ?? rdp(11998, 208353, 7);
		}

		public static string Bla()
		{
			return CachedStrings[11999] ?? rdp(11999, 208360, 7);
		}

		public static string BlB()
		{
			return CachedStrings[12000] ?? rdp(12000, 208367, 7);
		}

		public static string Blb()
		{
			return CachedStrings[12001] ?? rdp(12001, 208374, 7);
		}

		public static string BlC()
		{
			return CachedStrings[12002] ?? rdp(12002, 208381, 7);
		}

		public static string Blc()
		{
			return CachedStrings[12003] ?? rdp(12003, 208388, 7);
		}

		public static string BlD()
		{
			return CachedStrings[12004] ?? rdp(12004, 208395, 7);
		}

		public static string Bld()
		{
			return CachedStrings[12005] ?? rdp(12005, 208402, 7);
		}

		public static string BlE()
		{
			return CachedStrings[12006] ?? rdp(12006, 208409, 7);
		}

		public static string Ble()
		{
			return CachedStrings[12007] ?? rdp(12007, 208416, 7);
		}

		public static string BlF()
		{
			return CachedStrings[12008] ?? rdp(12008, 208423, 7);
		}

		public static string Blf()
		{
			return CachedStrings[12009] ?? rdp(12009, 208430, 7);
		}

		public static string BlG()
		{
			return CachedStrings[12010] ?? rdp(12010, 208437, 7);
		}

		public static string Blg()
		{
			return CachedStrings[12011] ?? rdp(12011, 208444, 7);
		}

		public static string BlH()
		{
			return CachedStrings[12012] ?? rdp(12012, 208451, 7);
		}

		public static string Blh()
		{
			return CachedStrings[12013] ?? rdp(12013, 208458, 7);
		}

		public static string BlI()
		{
			return CachedStrings[12014] ?? rdp(12014, 208465, 7);
		}

		public static string Bli()
		{
			return CachedStrings[12015] ?? rdp(12015, 208472, 7);
		}

		public static string BlJ()
		{
			return CachedStrings[12016] ?? rdp(12016, 208479, 7);
		}

		public static string avO()
		{
			return CachedStrings[12017] ?? rdp(12017, 208486, 7);
		}

		public static string avq()
		{
			return CachedStrings[12018] ?? rdp(12018, 208493, 7);
		}

		public static string avo()
		{
			return CachedStrings[12019] ?? rdp(12019, 208500, 7);
		}

		public static string avR()
		{
			return CachedStrings[12020] ?? rdp(12020, 208507, 7);
		}

		public static string avs()
		{
			return CachedStrings[12021] ?? rdp(12021, 208514, 7);
		}

		public static string avT()
		{
			return CachedStrings[12022] ?? rdp(12022, 208521, 7);
		}

		public static string avu()
		{
			return CachedStrings[12023] ?? rdp(12023, 208528, 7);
		}

		public static string avQ()
		{
			return CachedStrings[12024] ?? rdp(12024, 208535, 7);
		}

		public static string avt()
		{
			return CachedStrings[12025] ?? rdp(12025, 208542, 7);
		}

		public static string avv()
		{
			return CachedStrings[12026] ?? rdp(12026, 208549, 7);
		}

		public static string avW()
		{
			return CachedStrings[12027] ?? rdp(12027, 208556, 7);
		}

		public static string avw()
		{
			return CachedStrings[12028] ?? rdp(12028, 208563, 7);
		}

		public static string BlK()
		{
			return CachedStrings[12029] ?? rdp(12029, 208570, 7);
		}

		public static string Bll()
		{
			return CachedStrings[12030] ?? rdp(12030, 208577, 7);
		}

		public static string BlM()
		{
			return CachedStrings[12031] ?? rdp(12031, 208584, 7);
		}

		public static string Blk()
		{
			return CachedStrings[12032] ?? rdp(12032, 208591, 7);
		}

		public static string BlL()
		{
			return CachedStrings[12033] ?? rdp(12033, 208598, 7);
		}

		public static string Blm()
		{
			return CachedStrings[12034] ?? rdp(12034, 208605, 7);
		}

		public static string BlN()
		{
			return CachedStrings[12035] ?? rdp(12035, 208612, 7);
		}

		public static string Bln()
		{
			return CachedStrings[12036] ?? rdp(12036, 208619, 7);
		}

		public static string BlO()
		{
			return CachedStrings[12037] ?? rdp(12037, 208626, 7);
		}

		public static string Blo()
		{
			return CachedStrings[12038] ?? rdp(12038, 208633, 7);
		}

		public static string BlP()
		{
			return CachedStrings[12039] ?? rdp(12039, 208640, 7);
		}

		public static string Blp()
		{
			return CachedStrings[12040] ?? rdp(12040, 208647, 7);
		}

		public static string BlQ()
		{
			return CachedStrings[12041] ?? rdp(12041, 208654, 7);
		}

		public static string Blq()
		{
			return CachedStrings[12042] ?? rdp(12042, 208661, 7);
		}

		public static string BlR()
		{
			return CachedStrings[12043] ?? rdp(12043, 208668, 7);
		}

		public static string Blr()
		{
			return CachedStrings[12044] ?? rdp(12044, 208675, 7);
		}

		public static string BlS()
		{
			return CachedStrings[12045] ?? rdp(12045, 208682, 7);
		}

		public static string Bls()
		{
			return CachedStrings[12046] ?? rdp(12046, 208689, 7);
		}

		public static string BlT()
		{
			return CachedStrings[12047] ?? rdp(12047, 208696, 7);
		}

		public static string Blt()
		{
			return CachedStrings[12048] ?? rdp(12048, 208703, 7);
		}

		public static string BlU()
		{
			return CachedStrings[12049] ?? rdp(12049, 208710, 7);
		}

		public static string Blu()
		{
			return CachedStrings[12050] ?? rdp(12050, 208717, 7);
		}

		public static string BlV()
		{
			return CachedStrings[12051] ?? rdp(12051, 208724, 7);
		}

		public static string Blv()
		{
			return CachedStrings[12052] ?? rdp(12052, 208731, 7);
		}

		public static string BlW()
		{
			return CachedStrings[12053] ?? rdp(12053, 208738, 7);
		}

		public static string Blw()
		{
			return CachedStrings[12054] ?? rdp(12054, 208745, 7);
		}

		public static string BlX()
		{
			return CachedStrings[12055] ?? rdp(12055, 208752, 7);
		}

		public static string aWN()
		{
			return CachedStrings[12056] ?? rdp(12056, 208759, 7);
		}

		public static string Bly()
		{
			return CachedStrings[12057] ?? rdp(12057, 208766, 7);
		}

		public static string BlY()
		{
			return CachedStrings[12058] ?? rdp(12058, 208773, 7);
		}

		public static string Blx()
		{
			return CachedStrings[12059] ?? rdp(12059, 208780, 7);
		}

		public static string BlZ()
		{
			return CachedStrings[12060] ?? rdp(12060, 208787, 7);
		}

		public static string Blz()
		{
			return CachedStrings[12061] ?? rdp(12061, 208794, 7);
		}

		public static string BEP()
		{
			return CachedStrings[12062] ?? rdp(12062, 208801, 7);
		}

		public static string BEp()
		{
			return CachedStrings[12063] ?? rdp(12063, 208808, 7);
		}

		public static string BEQ()
		{
			return CachedStrings[12064] ?? rdp(12064, 208815, 7);
		}

		public static string BEq()
		{
			return CachedStrings[12065] ?? rdp(12065, 208822, 7);
		}

		public static string BER()
		{
			return CachedStrings[12066] ?? rdp(12066, 208829, 7);
		}

		public static string BEr()
		{
			return CachedStrings[12067] ?? rdp(12067, 208836, 7);
		}

		public static string BES()
		{
			return CachedStrings[12068] ?? rdp(12068, 208843, 7);
		}

		public static string asL()
		{
			return CachedStrings[12069] ?? rdp(12069, 208850, 7);
		}

		public static string BEl()
		{
			return CachedStrings[12070] ?? rdp(12070, 208857, 7);
		}

		public static string BEM()
		{
			return CachedStrings[12071] ?? rdp(12071, 208864, 7);
		}

		public static string BEm()
		{
			return CachedStrings[12072] ?? rdp(12072, 208871, 7);
		}

		public static string BEN()
		{
			return CachedStrings[12073] ?? rdp(12073, 208878, 7);
		}

		public static string BEn()
		{
			return CachedStrings[12074] ?? rdp(12074, 208885, 7);
		}

		public static string BEO()
		{
			return CachedStrings[12075] ?? rdp(12075, 208892, 7);
		}

		public static string BEo()
		{
			return CachedStrings[12076] ?? rdp(12076, 208899, 7);
		}

		public static string ContractNotice()
		{
			return CachedStrings[12077] ?? rdp(12077, 208906, 7);
		}

		public static string BonusRollPrefix()
		{
			return CachedStrings[12078] ?? rdp(12078, 208913, 7);
		}

		public static string BonusRollMiddle()
		{
			return CachedStrings[12079] ?? rdp(12079, 208920, 7);
		}

		public static string PluralSuffix()
		{
			return CachedStrings[12080] ?? rdp(12080, 208927, 7);
		}

		public static string SingularSuffix()
		{
			return CachedStrings[12081] ?? rdp(12081, 208934, 7);
		}

		public static string BonusRollSuffix()
		{
			return CachedStrings[12082] ?? rdp(12082, 208941, 7);
		}

		public static string SkipNotice()
		{
			return CachedStrings[12083] ?? rdp(12083, 208948, 7);
		}

		public static string RerollNotice()
		{
			return CachedStrings[12084] ?? rdp(12084, 208955, 7);
		}

		public static string ItemLabelPrefix()
		{
			return CachedStrings[12085] ?? rdp(12085, 208962, 7);
		}

		public static string EquippedMiddle()
		{
			return CachedStrings[12086] ?? rdp(12086, 208969, 7);
		}

		public static string SlotSeparator()
		{
			return CachedStrings[12087] ?? rdp(12087, 208976, 7);
		}

		public static string SlotSuffix()
		{
			return CachedStrings[12088] ?? rdp(12088, 208983, 7);
		}

		public static string StoredSuffix()
		{
			return CachedStrings[12089] ?? rdp(12089, 208990, 7);
		}

		public static string DroppedNotice()
		{
			return CachedStrings[12090] ?? rdp(12090, 208997, 7);
		}

		public static string PickTitle()
		{
			return CachedStrings[12091] ?? rdp(12091, 209004, 7);
		}

		public static string PickSubtitle()
		{
			return CachedStrings[12092] ?? rdp(12092, 209011, 7);
		}

		public static string SkipLabel()
		{
			return CachedStrings[12093] ?? rdp(12093, 209018, 7);
		}

		public static string RerollLabel()
		{
			return CachedStrings[12094] ?? rdp(12094, 209025, 7);
		}

		public static string NewTag()
		{
			return CachedStrings[12095] ?? rdp(12095, 209032, 7);
		}

		public static string UnknownName()
		{
			return CachedStrings[12096] ?? rdp(12096, 209039, 7);
		}

		public static string PickHint()
		{
			return CachedStrings[12097] ?? rdp(12097, 209046, 7);
		}

		public static string LineSample()
		{
			return CachedStrings[12098] ?? rdp(12098, 209053, 7);
		}

		public static string NewItemPrefix()
		{
			return CachedStrings[12099] ?? rdp(12099, 209060, 7);
		}

		public static string NewItemLine()
		{
			return CachedStrings[12100] ?? rdp(12100, 209067, 7);
		}

		public static string NewItemFooter()
		{
			return CachedStrings[12101] ?? rdp(12101, 209074, 7);
		}

		public static string WeightFormat()
		{
			return CachedStrings[12102] ?? rdp(12102, 209081, 7);
		}

		public static string WeightSuffix()
		{
			return CachedStrings[12103] ?? rdp(12103, 209088, 7);
		}

		public static string IntegerFormat()
		{
			return CachedStrings[12104] ?? rdp(12104, 209095, 7);
		}

		public static string DurabilitySuffix()
		{
			return CachedStrings[12105] ?? rdp(12105, 209102, 7);
		}

		public static string StackSuffix()
		{
			return CachedStrings[12106] ?? rdp(12106, 209109, 7);
		}

		public static string PercentFormat()
		{
			return CachedStrings[12107] ?? rdp(12107, 209116, 7);
		}

		public static string ValueSuffix()
		{
			return CachedStrings[12108] ?? rdp(12108, 209123, 7);
		}

		public static string MinDamageSuffix()
		{
			return CachedStrings[12109] ?? rdp(12109, 209130, 7);
		}

		public static string MaxDamageSuffix()
		{
			return CachedStrings[12110] ?? rdp(12110, 209137, 7);
		}

		public static string RangeSuffix()
		{
			return CachedStrings[12111] ?? rdp(12111, 209144, 7);
		}

		public static string SpeedSuffix()
		{
			return CachedStrings[12112] ?? rdp(12112, 209151, 7);
		}

		public static string SharpnessSuffix()
		{
			return CachedStrings[12113] ?? rdp(12113, 209158, 7);
		}

		public static string TraitPrefix()
		{
			return CachedStrings[12114] ?? rdp(12114, 209165, 7);
		}

		public static string TooltipPrefix()
		{
			return CachedStrings[12115] ?? rdp(12115, 209172, 7);
		}

		public static string NoStatsLine()
		{
			return CachedStrings[12116] ?? rdp(12116, 209179, 7);
		}

		public static string Bdx()
		{
			return CachedStrings[12117] ?? rdp(12117, 209186, 7);
		}

		public static string Bdy()
		{
			return CachedStrings[12118] ?? rdp(12118, 209193, 7);
		}

		public static string BdY()
		{
			return CachedStrings[12119] ?? rdp(12119, 209200, 7);
		}

		public static string BCp()
		{
			return CachedStrings[12120] ?? rdp(12120, 209207, 7);
		}

		public static string Bdz()
		{
			return CachedStrings[12121] ?? rdp(12121, 209214, 7);
		}

		public static string BEB()
		{
			return CachedStrings[12122] ?? rdp(12122, 209221, 7);
		}

		public static string BEA()
		{
			return CachedStrings[12123] ?? rdp(12123, 209228, 7);
		}

		public static string BEa()
		{
			return CachedStrings[12124] ?? rdp(12124, 209235, 7);
		}

		public static string BEb()
		{
			return CachedStrings[12125] ?? rdp(12125, 209242, 7);
		}

		public static string BEC()
		{
			return CachedStrings[12126] ?? rdp(12126, 209249, 7);
		}

		public static string BAc()
		{
			return CachedStrings[12127] ?? rdp(12127, 209256, 7);
		}

		public static string BAD()
		{
			return CachedStrings[12128] ?? rdp(12128, 209263, 7);
		}

		public static string BAd()
		{
			return CachedStrings[12129] ?? rdp(12129, 209270, 7);
		}

		public static string BAE()
		{
			return CachedStrings[12130] ?? rdp(12130, 209277, 7);
		}

		public static string BAe()
		{
			return CachedStrings[12131] ?? rdp(12131, 209284, 7);
		}

		public static string BAF()
		{
			return CachedStrings[12132] ?? rdp(12132, 209291, 7);
		}

		public static string BAf()
		{
			return CachedStrings[12133] ?? rdp(12133, 209298, 7);
		}

		public static string BAG()
		{
			return CachedStrings[12134] ?? rdp(12134, 209305, 7);
		}

		public static string BAg()
		{
			return CachedStrings[12135] ?? rdp(12135, 209312, 7);
		}

		public static string BAH()
		{
			return CachedStrings[12136] ?? rdp(12136, 209319, 7);
		}

		public static string BAh()
		{
			return CachedStrings[12137] ?? rdp(12137, 209326, 7);
		}

		public static string BAI()
		{
			return CachedStrings[12138] ?? rdp(12138, 209333, 7);
		}

		public static string BAi()
		{
			return CachedStrings[12139] ?? rdp(12139, 209340, 7);
		}

		public static string BAJ()
		{
			return CachedStrings[12140] ?? rdp(12140, 209347, 7);
		}

		public static string BAj()
		{
			return CachedStrings[12141] ?? rdp(12141, 209354, 7);
		}

		public static string BAK()
		{
			return CachedStrings[12142] ?? rdp(12142, 209361, 7);
		}

		public static string BAk()
		{
			return CachedStrings[12143] ?? rdp(12143, 209368, 7);
		}

		public static string BAL()
		{
			return CachedStrings[12144] ?? rdp(12144, 209375, 7);
		}

		public static string BAl()
		{
			return CachedStrings[12145] ?? rdp(12145, 209382, 7);
		}

		public static string BAM()
		{
			return CachedStrings[12146] ?? rdp(12146, 209389, 7);
		}

		public static string BAm()
		{
			return CachedStrings[12147] ?? rdp(12147, 209396, 7);
		}

		public static string BAN()
		{
			return CachedStrings[12148] ?? rdp(12148, 209403, 7);
		}

		public static string BAn()
		{
			return CachedStrings[12149] ?? rdp(12149, 209410, 7);
		}

		public static string BAp()
		{
			return CachedStrings[12150] ?? rdp(12150, 209417, 7);
		}

		public static string BAo()
		{
			return CachedStrings[12151] ?? rdp(12151, 209424, 7);
		}

		public static string BAP()
		{
			return CachedStrings[12152] ?? rdp(12152, 209431, 7);
		}

		public static string BAq()
		{
			return CachedStrings[12153] ?? rdp(12153, 209438, 7);
		}

		public static string BAQ()
		{
			return CachedStrings[12154] ?? rdp(12154, 209445, 7);
		}

		public static string BAR()
		{
			return CachedStrings[12155] ?? rdp(12155, 209452, 7);
		}

		public static string BAr()
		{
			return CachedStrings[12156] ?? rdp(12156, 209459, 7);
		}

		public static string BAS()
		{
			return CachedStrings[12157] ?? rdp(12157, 209466, 7);
		}

		public static string BAs()
		{
			return CachedStrings[12158] ?? rdp(12158, 209473, 7);
		}

		public static string BAT()
		{
			return CachedStrings[12159] ?? rdp(12159, 209480, 7);
		}

		public static string BAt()
		{
			return CachedStrings[12160] ?? rdp(12160, 209487, 7);
		}

		public static string BAU()
		{
			return CachedStrings[12161] ?? rdp(12161, 209494, 7);
		}

		public static string BAu()
		{
			return CachedStrings[12162] ?? rdp(12162, 209501, 7);
		}

		public static string BAV()
		{
			return CachedStrings[12163] ?? rdp(12163, 209508, 7);
		}

		public static string BAv()
		{
			return CachedStrings[12164] ?? rdp(12164, 209515, 7);
		}

		public static string BAW()
		{
			return CachedStrings[12165] ?? rdp(12165, 209522, 7);
		}

		public static string BAw()
		{
			return CachedStrings[12166] ?? rdp(12166, 209529, 7);
		}

		public static string BAX()
		{
			return CachedStrings[12167] ?? rdp(12167, 209536, 7);
		}

		public static string BAx()
		{
			return CachedStrings[12168] ?? rdp(12168, 209543, 7);
		}

		public static string BAY()
		{
			return CachedStrings[12169] ?? rdp(12169, 209550, 7);
		}

		public static string BAy()
		{
			return CachedStrings[12170] ?? rdp(12170, 209557, 7);
		}

		public static string BAZ()
		{
			return CachedStrings[12171] ?? rdp(12171, 209564, 7);
		}

		public static string BAz()
		{
			return CachedStrings[12172] ?? rdp(12172, 209571, 7);
		}

		public static string BaA()
		{
			return CachedStrings[12173] ?? rdp(12173, 209578, 7);
		}

		public static string Baa()
		{
			return CachedStrings[12174] ?? rdp(12174, 209585, 7);
		}

		public static string BaB()
		{
			return CachedStrings[12175] ?? rdp(12175, 209592, 7);
		}

		public static string BaC()
		{
			return CachedStrings[12176] ?? rdp(12176, 209599, 7);
		}

		public static string Bab()
		{
			return CachedStrings[12177] ?? rdp(12177, 209606, 7);
		}

		public static string Bac()
		{
			return CachedStrings[12178] ?? rdp(12178, 209613, 7);
		}

		public static string Bed()
		{
			return CachedStrings[12179] ?? rdp(12179, 209620, 7);
		}

		public static string BeE()
		{
			return CachedStrings[12180] ?? rdp(12180, 209627, 7);
		}

		public static string Bee()
		{
			return CachedStrings[12181] ?? rdp(12181, 209634, 7);
		}

		public static string BeF()
		{
			return CachedStrings[12182] ?? rdp(12182, 209641, 7);
		}

		public static string Bef()
		{
			return CachedStrings[12183] ?? rdp(12183, 209648, 7);
		}

		public static string BeG()
		{
			return CachedStrings[12184] ?? rdp(12184, 209655, 7);
		}

		public static string Beg()
		{
			return CachedStrings[12185] ?? rdp(12185, 209662, 7);
		}

		public static string BeH()
		{
			return CachedStrings[12186] ?? rdp(12186, 209669, 7);
		}

		public static string Beh()
		{
			return CachedStrings[12187] ?? rdp(12187, 209676, 7);
		}

		public static string BeI()
		{
			return CachedStrings[12188] ?? rdp(12188, 209683, 7);
		}

		public static string Bei()
		{
			return CachedStrings[12189] ?? rdp(12189, 209690, 7);
		}

		public static string RoguelikeLabelPrefix()
		{
			return CachedStrings[12190] ?? rdp(12190, 209697, 7);
		}

		public static string PrimaryActionNotice()
		{
			return CachedStrings[12191] ?? rdp(12191, 209704, 7);
		}

		public static string RewardTitle()
		{
			return CachedStrings[12192] ?? rdp(12192, 209711, 7);
		}

		public static string RewardAmountPrefix()
		{
			return CachedStrings[12193] ?? rdp(12193, 209718, 7);
		}

		public static string RewardAmountSuffix()
		{
			return CachedStrings[12194] ?? rdp(12194, 209725, 7);
		}

		public static string BonusPrefix()
		{
			return CachedStrings[12195] ?? rdp(12195, 209732, 7);
		}

		public static string BonusMiddle()
		{
			return CachedStrings[12196] ?? rdp(12196, 209739, 7);
		}

		public static string BonusCountPrefix()
		{
			return CachedStrings[12197] ?? rdp(12197, 209746, 7);
		}

		public static string BonusSuffix()
		{
			return CachedStrings[12198] ?? rdp(12198, 209753, 7);
		}

		public static string NoBonus()
		{
			return CachedStrings[12199] ?? rdp(12199, 209760, 7);
		}

		public static string FooterHint()
		{
			return CachedStrings[12200] ?? rdp(12200, 209767, 7);
		}

		public static string PrimaryButton()
		{
			return CachedStrings[12201] ?? rdp(12201, 209774, 7);
		}

		public static string MainMenuButton()
		{
			return CachedStrings[12202] ?? rdp(12202, 209781, 7);
		}

		public static string masterVolume()
		{
			return CachedStrings[12203] ?? rdp(12203, 209788, 7);
		}

		public static string musicVolume()
		{
			return CachedStrings[12204] ?? rdp(12204, 209795, 7);
		}

		public static string sfxVolume()
		{
			return CachedStrings[12205] ?? rdp(12205, 209802, 7);
		}

		public static string muteMusic()
		{
			return CachedStrings[12206] ?? rdp(12206, 209809, 7);
		}

		public static string muteSfx()
		{
			return CachedStrings[12207] ?? rdp(12207, 209816, 7);
		}

		public static string fullscreen()
		{
			return CachedStrings[12208] ?? rdp(12208, 209823, 7);
		}

		public static string showFps()
		{
			return CachedStrings[12209] ?? rdp(12209, 209830, 7);
		}

		public static string vsync()
		{
			return CachedStrings[12210] ?? rdp(12210, 209837, 7);
		}

		public static string bloomEffect()
		{
			return CachedStrings[12211] ?? rdp(12211, 209844, 7);
		}

		public static string dynamicLighting()
		{
			return CachedStrings[12212] ?? rdp(12212, 209851, 7);
		}

		public static string colorGrading()
		{
			return CachedStrings[12213] ?? rdp(12213, 209858, 7);
		}

		public static string terrainRelief()
		{
			return CachedStrings[12214] ?? rdp(12214, 209865, 7);
		}

		public static string targetFrameRate()
		{
			return CachedStrings[12215] ?? rdp(12215, 209872, 7);
		}

		public static string uiScale()
		{
			return CachedStrings[12216] ?? rdp(12216, 209879, 7);
		}

		public static string startingZoom()
		{
			return CachedStrings[12217] ?? rdp(12217, 209886, 7);
		}

		public static string minZoom()
		{
			return CachedStrings[12218] ?? rdp(12218, 209893, 7);
		}

		public static string maxZoom()
		{
			return CachedStrings[12219] ?? rdp(12219, 209900, 7);
		}

		public static string zoomSpeed()
		{
			return CachedStrings[12220] ?? rdp(12220, 209907, 7);
		}

		public static string showDamageNumbers()
		{
			return CachedStrings[12221] ?? rdp(12221, 209914, 7);
		}

		public static string showHealthBars()
		{
			return CachedStrings[12222] ?? rdp(12222, 209921, 7);
		}

		public static string showMinimap()
		{
			return CachedStrings[12223] ?? rdp(12223, 209928, 7);
		}

		public static string showTooltips()
		{
			return CachedStrings[12224] ?? rdp(12224, 209935, 7);
		}

		public static string towerInfoPopup()
		{
			return CachedStrings[12225] ?? rdp(12225, 209942, 7);
		}

		public static string autoStartWaves()
		{
			return CachedStrings[12226] ?? rdp(12226, 209949, 7);
		}

		public static string minimapScale()
		{
			return CachedStrings[12227] ?? rdp(12227, 209956, 7);
		}

		public static string reducedMotion()
		{
			return CachedStrings[12228] ?? rdp(12228, 209963, 7);
		}

		public static string highContrastMode()
		{
			return CachedStrings[12229] ?? rdp(12229, 209970, 7);
		}

		public static string screenShakeIntensity()
		{
			return CachedStrings[12230] ?? rdp(12230, 209977, 7);
		}

		public static string Title()
		{
			return CachedStrings[12231] ?? rdp(12231, 209984, 7);
		}

		public static string tabAudio()
		{
			return CachedStrings[12232] ?? rdp(12232, 209991, 7);
		}

		public static string tabDisplay()
		{
			return CachedStrings[12233] ?? rdp(12233, 209998, 7);
		}

		public static string tabCamera()
		{
			return CachedStrings[12234] ?? rdp(12234, 210005, 7);
		}

		public static string tabInterface()
		{
			return CachedStrings[12235] ?? rdp(12235, 210012, 7);
		}

		public static string tabAccessibility()
		{
			return CachedStrings[12236] ?? rdp(12236, 210019, 7);
		}

		public static string apply()
		{
			return CachedStrings[12237] ?? rdp(12237, 210026, 7);
		}

		public static string reset()
		{
			return CachedStrings[12238] ?? rdp(12238, 210033, 7);
		}

		public static string goBack()
		{
			return CachedStrings[12239] ?? rdp(12239, 210040, 7);
		}

		public static string valueFormat()
		{
			return CachedStrings[12240] ?? rdp(12240, 210047, 7);
		}

		public static string enabled()
		{
			return CachedStrings[12241] ?? rdp(12241, 210054, 7);
		}

		public static string disabled()
		{
			return CachedStrings[12242] ?? rdp(12242, 210061, 7);
		}

		public static string BcP()
		{
			return CachedStrings[12243] ?? rdp(12243, 210068, 7);
		}

		public static string Bcp()
		{
			return CachedStrings[12244] ?? rdp(12244, 210075, 7);
		}

		public static string BcQ()
		{
			return CachedStrings[12245] ?? rdp(12245, 210082, 7);
		}

		public static string Bcq()
		{
			return CachedStrings[12246] ?? rdp(12246, 210089, 7);
		}

		public static string BcR()
		{
			return CachedStrings[12247] ?? rdp(12247, 210096, 7);
		}

		public static string Bcr()
		{
			return CachedStrings[12248] ?? rdp(12248, 210103, 7);
		}

		public static string BcS()
		{
			return CachedStrings[12249] ?? rdp(12249, 210110, 7);
		}

		public static string Bcs()
		{
			return CachedStrings[12250] ?? rdp(12250, 210117, 7);
		}

		public static string BcT()
		{
			return CachedStrings[12251] ?? rdp(12251, 210124, 7);
		}

		public static string Bct()
		{
			return CachedStrings[12252] ?? rdp(12252, 210131, 7);
		}

		public static string BcU()
		{
			return CachedStrings[12253] ?? rdp(12253, 210138, 7);
		}

		public static string Bcu()
		{
			return CachedStrings[12254] ?? rdp(12254, 210145, 7);
		}

		public static string BcV()
		{
			return CachedStrings[12255] ?? rdp(12255, 210152, 7);
		}

		public static string Bcv()
		{
			return CachedStrings[12256] ?? rdp(12256, 210159, 7);
		}

		public static string BcW()
		{
			return CachedStrings[12257] ?? rdp(12257, 210166, 7);
		}

		public static string Bcw()
		{
			return CachedStrings[12258] ?? rdp(12258, 210173, 7);
		}

		public static string BcX()
		{
			return CachedStrings[12259] ?? rdp(12259, 210180, 7);
		}

		public static string Bcx()
		{
			return CachedStrings[12260] ?? rdp(12260, 210187, 7);
		}

		public static string BcY()
		{
			return CachedStrings[12261] ?? rdp(12261, 210194, 7);
		}

		public static string Bcy()
		{
			return CachedStrings[12262] ?? rdp(12262, 210201, 7);
		}

		public static string BcZ()
		{
			return CachedStrings[12263] ?? rdp(12263, 210208, 7);
		}

		public static string Bcz()
		{
			return CachedStrings[12264] ?? rdp(12264, 210215, 7);
		}

		public static string BDA()
		{
			return CachedStrings[12265] ?? rdp(12265, 210222, 7);
		}

		public static string BDa()
		{
			return CachedStrings[12266] ?? rdp(12266, 210229, 7);
		}

		public static string BDB()
		{
			return CachedStrings[12267] ?? rdp(12267, 210236, 7);
		}

		public static string BDb()
		{
			return CachedStrings[12268] ?? rdp(12268, 210243, 7);
		}

		public static string BDC()
		{
			return CachedStrings[12269] ?? rdp(12269, 210250, 7);
		}

		public static string BDc()
		{
			return CachedStrings[12270] ?? rdp(12270, 210257, 7);
		}

		public static string BDD()
		{
			return CachedStrings[12271] ?? rdp(12271, 210264, 7);
		}

		public static string BDd()
		{
			return CachedStrings[12272] ?? rdp(12272, 210271, 7);
		}

		public static string BDE()
		{
			return CachedStrings[12273] ?? rdp(12273, 210278, 7);
		}

		public static string BDe()
		{
			return CachedStrings[12274] ?? rdp(12274, 210285, 7);
		}

		public static string BDF()
		{
			return CachedStrings[12275] ?? rdp(12275, 210292, 7);
		}

		public static string BDf()
		{
			return CachedStrings[12276] ?? rdp(12276, 210299, 7);
		}

		public static string BDG()
		{
			return CachedStrings[12277] ?? rdp(12277, 210306, 7);
		}

		public static string BDg()
		{
			return CachedStrings[12278] ?? rdp(12278, 210313, 7);
		}

		public static string BDH()
		{
			return CachedStrings[12279] ?? rdp(12279, 210320, 7);
		}

		public static string BDh()
		{
			return CachedStrings[12280] ?? rdp(12280, 210327, 7);
		}

		public static string BDI()
		{
			return CachedStrings[12281] ?? rdp(12281, 210334, 7);
		}

		public static string BDi()
		{
			return CachedStrings[12282] ?? rdp(12282, 210341, 7);
		}

		public static string BDJ()
		{
			return CachedStrings[12283] ?? rdp(12283, 210348, 7);
		}

		public static string aUx()
		{
			return CachedStrings[12284] ?? rdp(12284, 210355, 7);
		}

		public static string BDj()
		{
			return CachedStrings[12285] ?? rdp(12285, 210362, 7);
		}

		public static string BDK()
		{
			return CachedStrings[12286] ?? rdp(12286, 210369, 7);
		}

		public static string BDk()
		{
			return CachedStrings[12287] ?? rdp(12287, 210376, 7);
		}

		public static string BDL()
		{
			return CachedStrings[12288] ?? rdp(12288, 210383, 7);
		}

		public static string BDl()
		{
			return CachedStrings[12289] ?? rdp(12289, 210390, 7);
		}

		public static string BDM()
		{
			return CachedStrings[12290] ?? rdp(12290, 210397, 7);
		}

		public static string BDm()
		{
			return CachedStrings[12291] ?? rdp(12291, 210404, 7);
		}

		public static string BDN()
		{
			return CachedStrings[12292] ?? rdp(12292, 210411, 7);
		}

		public static string BDn()
		{
			return CachedStrings[12293] ?? rdp(12293, 210418, 7);
		}

		public static string BDO()
		{
			return CachedStrings[12294] ?? rdp(12294, 210425, 7);
		}

		public static string BDo()
		{
			return CachedStrings[12295] ?? rdp(12295, 210432, 7);
		}

		public static string BDP()
		{
			return CachedStrings[12296] ?? rdp(12296, 210439, 7);
		}

		public static string BDp()
		{
			return CachedStrings[12297] ?? rdp(12297, 210446, 7);
		}

		public static string BDQ()
		{
			return CachedStrings[12298] ?? rdp(12298, 210453, 7);
		}

		public static string BDq()
		{
			return CachedStrings[12299] ?? rdp(12299, 210460, 7);
		}

		public static string BDR()
		{
			return CachedStrings[12300] ?? rdp(12300, 210467, 7);
		}

		public static string BDr()
		{
			return CachedStrings[12301] ?? rdp(12301, 210474, 7);
		}

		public static string BDS()
		{
			return CachedStrings[12302] ?? rdp(12302, 210481, 7);
		}

		public static string BDs()
		{
			return CachedStrings[12303] ?? rdp(12303, 210488, 7);
		}

		public static string BDT()
		{
			return CachedStrings[12304] ?? rdp(12304, 210495, 7);
		}

		public static string BDt()
		{
			return CachedStrings[12305] ?? rdp(12305, 210502, 7);
		}

		public static string BDU()
		{
			return CachedStrings[12306] ?? rdp(12306, 210509, 7);
		}

		public static string BDu()
		{
			return CachedStrings[12307] ?? rdp(12307, 210516, 7);
		}

		public static string BDV()
		{
			return CachedStrings[12308] ?? rdp(12308, 210523, 7);
		}

		public static string BDv()
		{
			return CachedStrings[12309] ?? rdp(12309, 210530, 7);
		}

		public static string BDW()
		{
			return CachedStrings[12310] ?? rdp(12310, 210537, 7);
		}

		public static string BDw()
		{
			return CachedStrings[12311] ?? rdp(12311, 210544, 7);
		}

		public static string BDX()
		{
			return CachedStrings[12312] ?? rdp(12312, 210551, 7);
		}

		public static string BDx()
		{
			return CachedStrings[12313] ?? rdp(12313, 210558, 7);
		}

		public static string BDY()
		{
			return CachedStrings[12314] ?? rdp(12314, 210565, 7);
		}

		public static string BDy()
		{
			return CachedStrings[12315] ?? rdp(12315, 210572, 7);
		}

		public static string BDZ()
		{
			return CachedStrings[12316] ?? rdp(12316, 210579, 7);
		}

		public static string BDz()
		{
			return CachedStrings[12317] ?? rdp(12317, 210586, 7);
		}

		public static string BdA()
		{
			return CachedStrings[12318] ?? rdp(12318, 210593, 7);
		}

		public static string Bda()
		{
			return CachedStrings[12319] ?? rdp(12319, 210600, 7);
		}

		public static string BdB()
		{
			return CachedStrings[12320] ?? rdp(12320, 210607, 7);
		}

		public static string Bdb()
		{
			return CachedStrings[12321] ?? rdp(12321, 210614, 7);
		}

		public static string BdC()
		{
			return CachedStrings[12322] ?? rdp(12322, 210621, 7);
		}

		public static string Bdc()
		{
			return CachedStrings[12323] ?? rdp(12323, 210628, 7);
		}

		public static string BdD()
		{
			return CachedStrings[12324] ?? rdp(12324, 210635, 7);
		}

		public static string Bdd()
		{
			return CachedStrings[12325] ?? rdp(12325, 210642, 7);
		}

		public static string BdE()
		{
			return CachedStrings[12326] ?? rdp(12326, 210649, 7);
		}

		public static string Bde()
		{
			return CachedStrings[12327] ?? rdp(12327, 210656, 7);
		}

		public static string BdF()
		{
			return CachedStrings[12328] ?? rdp(12328, 210663, 7);
		}

		public static string Bdf()
		{
			return CachedStrings[12329] ?? rdp(12329, 210670, 7);
		}

		public static string BdG()
		{
			return CachedStrings[12330] ?? rdp(12330, 210677, 7);
		}

		public static string Bdg()
		{
			return CachedStrings[12331] ?? rdp(12331, 210684, 7);
		}

		public static string BdH()
		{
			return CachedStrings[12332] ?? rdp(12332, 210691, 7);
		}

		public static string Bdh()
		{
			return CachedStrings[12333] ?? rdp(12333, 210698, 7);
		}

		public static string BdI()
		{
			return CachedStrings[12334] ?? rdp(12334, 210705, 7);
		}

		public static string Bdi()
		{
			return CachedStrings[12335] ?? rdp(12335, 210712, 7);
		}

		public static string BdJ()
		{
			return CachedStrings[12336] ?? rdp(12336, 210719, 7);
		}

		public static string Bdj()
		{
			return CachedStrings[12337] ?? rdp(12337, 210726, 7);
		}

		public static string BdK()
		{
			return CachedStrings[12338] ?? rdp(12338, 210733, 7);
		}

		public static string Bdk()
		{
			return CachedStrings[12339] ?? rdp(12339, 210740, 7);
		}

		public static string BdL()
		{
			return CachedStrings[12340] ?? rdp(12340, 210747, 7);
		}

		public static string Bdl()
		{
			return CachedStrings[12341] ?? rdp(12341, 210754, 7);
		}

		public static string BdM()
		{
			return CachedStrings[12342] ?? rdp(12342, 210761, 7);
		}

		public static string Bdm()
		{
			return CachedStrings[12343] ?? rdp(12343, 210768, 7);
		}

		public static string BdN()
		{
			return CachedStrings[12344] ?? rdp(12344, 210775, 7);
		}

		public static string Bdn()
		{
			return CachedStrings[12345] ?? rdp(12345, 210782, 7);
		}

		public static string BdO()
		{
			return CachedStrings[12346] ?? rdp(12346, 210789, 7);
		}

		public static string Bdo()
		{
			return CachedStrings[12347] ?? rdp(12347, 210796, 7);
		}

		public static string BdP()
		{
			return CachedStrings[12348] ?? rdp(12348, 210803, 7);
		}

		public static string Bdp()
		{
			return CachedStrings[12349] ?? rdp(12349, 210810, 7);
		}

		public static string BdQ()
		{
			return CachedStrings[12350] ?? rdp(12350, 210817, 7);
		}

		public static string Bdq()
		{
			return CachedStrings[12351] ?? rdp(12351, 210824, 7);
		}

		public static string BdR()
		{
			return CachedStrings[12352] ?? rdp(12352, 210831, 7);
		}

		public static string Bdr()
		{
			return CachedStrings[12353] ?? rdp(12353, 210838, 7);
		}

		public static string BdS()
		{
			return CachedStrings[12354] ?? rdp(12354, 210845, 7);
		}

		public static string Bds()
		{
			return CachedStrings[12355] ?? rdp(12355, 210852, 7);
		}

		public static string BdT()
		{
			return CachedStrings[12356] ?? rdp(12356, 210859, 7);
		}

		public static string Bdt()
		{
			return CachedStrings[12357] ?? rdp(12357, 210866, 7);
		}

		public static string BdU()
		{
			return CachedStrings[12358] ?? rdp(12358, 210873, 7);
		}

		public static string Bdu()
		{
			return CachedStrings[12359] ?? rdp(12359, 210880, 7);
		}

		public static string BdV()
		{
			return CachedStrings[12360] ?? rdp(12360, 210887, 7);
		}

		public static string Bdv()
		{
			return CachedStrings[12361] ?? rdp(12361, 210894, 7);
		}

		public static string BdW()
		{
			return CachedStrings[12362] ?? rdp(12362, 210901, 7);
		}

		public static string Bdw()
		{
			return CachedStrings[12363] ?? rdp(12363, 210908, 7);
		}

		public static string BdX()
		{
			return CachedStrings[12364] ?? rdp(12364, 210915, 7);
		}

		public static string BCM()
		{
			return CachedStrings[12365] ?? rdp(12365, 210922, 7);
		}

		public static string BCm()
		{
			return CachedStrings[12366] ?? rdp(12366, 210929, 7);
		}

		public static string BCN()
		{
			return CachedStrings[12367] ?? rdp(12367, 210936, 7);
		}

		public static string BCn()
		{
			return CachedStrings[12368] ?? rdp(12368, 210943, 7);
		}

		public static string BCo()
		{
			return CachedStrings[12369] ?? rdp(12369, 210950, 7);
		}

		public static string BCP()
		{
			return CachedStrings[12370] ?? rdp(12370, 210957, 7);
		}

		public static string BCQ()
		{
			return CachedStrings[12371] ?? rdp(12371, 210964, 7);
		}

		public static string BCq()
		{
			return CachedStrings[12372] ?? rdp(12372, 210971, 7);
		}

		public static string BCR()
		{
			return CachedStrings[12373] ?? rdp(12373, 210978, 7);
		}

		public static string BCr()
		{
			return CachedStrings[12374] ?? rdp(12374, 210985, 7);
		}

		public static string BCS()
		{
			return CachedStrings[12375] ?? rdp(12375, 210992, 7);
		}

		public static string BCs()
		{
			return CachedStrings[12376] ?? rdp(12376, 210999, 7);
		}

		public static string BCT()
		{
			return CachedStrings[12377] ?? rdp(12377, 211006, 7);
		}

		public static string BCt()
		{
			return CachedStrings[12378] ?? rdp(12378, 211013, 7);
		}

		public static string BCU()
		{
			return CachedStrings[12379] ?? rdp(12379, 211020, 7);
		}

		public static string BCu()
		{
			return CachedStrings[12380] ?? rdp(12380, 211027, 7);
		}

		public static string BCV()
		{
			return CachedStrings[12381] ?? rdp(12381, 211034, 7);
		}

		public static string BCv()
		{
			return CachedStrings[12382] ?? rdp(12382, 211041, 7);
		}

		public static string BCW()
		{
			return CachedStrings[12383] ?? rdp(12383, 211048, 7);
		}

		public static string BCw()
		{
			return CachedStrings[12384] ?? rdp(12384, 211055, 7);
		}

		public static string BCX()
		{
			return CachedStrings[12385] ?? rdp(12385, 211062, 7);
		}

		public static string BCx()
		{
			return CachedStrings[12386] ?? rdp(12386, 211069, 7);
		}

		public static string BCY()
		{
			return CachedStrings[12387] ?? rdp(12387, 211076, 7);
		}

		public static string BCZ()
		{
			return CachedStrings[12388] ?? rdp(12388, 211083, 7);
		}

		public static string BCz()
		{
			return CachedStrings[12389] ?? rdp(12389, 211090, 7);
		}

		public static string BcA()
		{
			return CachedStrings[12390] ?? rdp(12390, 211097, 7);
		}

		public static string Bca()
		{
			return CachedStrings[12391] ?? rdp(12391, 211104, 7);
		}

		public static string Bcb()
		{
			return CachedStrings[12392] ?? rdp(12392, 211111, 7);
		}

		public static string BcB()
		{
			return CachedStrings[12393] ?? rdp(12393, 211118, 7);
		}

		public static string BcC()
		{
			return CachedStrings[12394] ?? rdp(12394, 211125, 7);
		}

		public static string Bcc()
		{
			return CachedStrings[12395] ?? rdp(12395, 211132, 7);
		}

		public static string Bf()
		{
			return CachedStrings[12396] ?? rdp(12396, 211139, 7);
		}

		public static string BcD()
		{
			return CachedStrings[12397] ?? rdp(12397, 211146, 7);
		}

		public static string Bcd()
		{
			return CachedStrings[12398] ?? rdp(12398, 211153, 7);
		}

		public static string BcE()
		{
			return CachedStrings[12399] ?? rdp(12399, 211160, 7);
		}

		public static string BcF()
		{
			return CachedStrings[12400] ?? rdp(12400, 211167, 7);
		}

		public static string Bce()
		{
			return CachedStrings[12401] ?? rdp(12401, 211174, 7);
		}

		public static string Bcf()
		{
			return CachedStrings[12402] ?? rdp(12402, 211181, 7);
		}

		public static string BcG()
		{
			return CachedStrings[12403] ?? rdp(12403, 211188, 7);
		}

		public static string Bcg()
		{
			return CachedStrings[12404] ?? rdp(12404, 211195, 7);
		}

		public static string aiC()
		{
			return CachedStrings[12405] ?? rdp(12405, 211202, 7);
		}

		public static string BcH()
		{
			return CachedStrings[12406] ?? rdp(12406, 211209, 7);
		}

		public static string BcI()
		{
			return CachedStrings[12407] ?? rdp(12407, 211216, 7);
		}

		public static string Bch()
		{
			return CachedStrings[12408] ?? rdp(12408, 211223, 7);
		}

		public static string Bci()
		{
			return CachedStrings[12409] ?? rdp(12409, 211230, 7);
		}

		public static string BcJ()
		{
			return CachedStrings[12410] ?? rdp(12410, 211237, 7);
		}

		public static string Bcj()
		{
			return CachedStrings[12411] ?? rdp(12411, 211244, 7);
		}

		public static string BcK()
		{
			return CachedStrings[12412] ?? rdp(12412, 211251, 7);
		}

		public static string Bck()
		{
			return CachedStrings[12413] ?? rdp(12413, 211258, 7);
		}

		public static string BcL()
		{
			return CachedStrings[12414] ?? rdp(12414, 211265, 7);
		}

		public static string Bcl()
		{
			return CachedStrings[12415] ?? rdp(12415, 211272, 7);
		}

		public static string BcM()
		{
			return CachedStrings[12416] ?? rdp(12416, 211279, 7);
		}

		public static string Bcm()
		{
			return CachedStrings[12417] ?? rdp(12417, 211286, 7);
		}

		public static string BcN()
		{
			return CachedStrings[12418] ?? rdp(12418, 211293, 7);
		}

		public static string Bcn()
		{
			return CachedStrings[12419] ?? rdp(12419, 211300, 7);
		}

		public static string BcO()
		{
			return CachedStrings[12420] ?? rdp(12420, 211307, 7);
		}

		public static string Bco()
		{
			return CachedStrings[12421] ?? rdp(12421, 211314, 7);
		}

		public static string ReadyPrompt()
		{
			return CachedStrings[12422] ?? rdp(12422, 211321, 7);
		}

		public static string ReadyButton()
		{
			return CachedStrings[12423] ?? rdp(12423, 211328, 7);
		}

		public static string ToggleButton()
		{
			return CachedStrings[12424] ?? rdp(12424, 211335, 7);
		}

		public static string NoModifiers()
		{
			return CachedStrings[12425] ?? rdp(12425, 211342, 7);
		}

		public static string TimeSeparator()
		{
			return CachedStrings[12426] ?? rdp(12426, 211349, 7);
		}

		public static string SecondsFormat()
		{
			return CachedStrings[12427] ?? rdp(12427, 211356, 7);
		}

		public static string FinalTimerLabel()
		{
			return CachedStrings[12428] ?? rdp(12428, 211363, 7);
		}

		public static string TimerLabel()
		{
			return CachedStrings[12429] ?? rdp(12429, 211370, 7);
		}

		public static string FinalTimeUp()
		{
			return CachedStrings[12430] ?? rdp(12430, 211377, 7);
		}

		public static string TimeUp()
		{
			return CachedStrings[12431] ?? rdp(12431, 211384, 7);
		}

		public static string TimeUpShort()
		{
			return CachedStrings[12432] ?? rdp(12432, 211391, 7);
		}

		public static string CollapseHint()
		{
			return CachedStrings[12433] ?? rdp(12433, 211398, 7);
		}

		public static string GetCostSuffix()
		{
			return CachedStrings[12434] ?? rdp(12434, 211405, 7);
		}

		public static string aUA()
		{
			return CachedStrings[12435] ?? rdp(12435, 211412, 7);
		}

		public static string Bfp()
		{
			return CachedStrings[12436] ?? rdp(12436, 211419, 7);
		}

		public static string Bfo()
		{
			return CachedStrings[12437] ?? rdp(12437, 211426, 7);
		}

		public static string BfP()
		{
			return CachedStrings[12438] ?? rdp(12438, 211433, 7);
		}

		public static string BfR()
		{
			return CachedStrings[12439] ?? rdp(12439, 211440, 7);
		}

		public static string BfW()
		{
			return CachedStrings[12440] ?? rdp(12440, 211447, 7);
		}

		public static string azz()
		{
			return CachedStrings[12441] ?? rdp(12441, 211454, 7);
		}

		public static string Bfw()
		{
			return CachedStrings[12442] ?? rdp(12442, 211461, 7);
		}

		public static string BfX()
		{
			return CachedStrings[12443] ?? rdp(12443, 211468, 7);
		}

		public static string Bfx()
		{
			return CachedStrings[12444] ?? rdp(12444, 211475, 7);
		}

		public static string BfY()
		{
			return CachedStrings[12445] ?? rdp(12445, 211482, 7);
		}

		public static string Bfy()
		{
			return CachedStrings[12446] ?? rdp(12446, 211489, 7);
		}

		public static string BfZ()
		{
			return CachedStrings[12447] ?? rdp(12447, 211496, 7);
		}

		public static string Bfz()
		{
			return CachedStrings[12448] ?? rdp(12448, 211503, 7);
		}

		public static string BGA()
		{
			return CachedStrings[12449] ?? rdp(12449, 211510, 7);
		}

		public static string BGB()
		{
			return CachedStrings[12450] ?? rdp(12450, 211517, 7);
		}

		public static string BGa()
		{
			return CachedStrings[12451] ?? rdp(12451, 211524, 7);
		}

		public static string BGb()
		{
			return CachedStrings[12452] ?? rdp(12452, 211531, 7);
		}

		public static string BGC()
		{
			return CachedStrings[12453] ?? rdp(12453, 211538, 7);
		}

		public static string aYw()
		{
			return CachedStrings[12454] ?? rdp(12454, 211545, 7);
		}

		public static string BGc()
		{
			return CachedStrings[12455] ?? rdp(12455, 211552, 7);
		}

		public static string BGD()
		{
			return CachedStrings[12456] ?? rdp(12456, 211559, 7);
		}

		public static string BGd()
		{
			return CachedStrings[12457] ?? rdp(12457, 211566, 7);
		}

		public static string BGE()
		{
			return CachedStrings[12458] ?? rdp(12458, 211573, 7);
		}

		public static string cf()
		{
			return CachedStrings[12459] ?? rdp(12459, 211580, 7);
		}

		public static string BGe()
		{
			return CachedStrings[12460] ?? rdp(12460, 211587, 7);
		}

		public static string BGF()
		{
			return CachedStrings[12461] ?? rdp(12461, 211594, 7);
		}

		public static string BGG()
		{
			return CachedStrings[12462] ?? rdp(12462, 211601, 7);
		}

		public static string BGg()
		{
			return CachedStrings[12463] ?? rdp(12463, 211608, 7);
		}

		public static string BGH()
		{
			return CachedStrings[12464] ?? rdp(12464, 211615, 7);
		}

		public static string BGh()
		{
			return CachedStrings[12465] ?? rdp(12465, 211622, 7);
		}

		public static string BGI()
		{
			return CachedStrings[12466] ?? rdp(12466, 211629, 7);
		}

		public static string BGi()
		{
			return CachedStrings[12467] ?? rdp(12467, 211636, 7);
		}

		public static string BGJ()
		{
			return CachedStrings[12468] ?? rdp(12468, 211643, 7);
		}

		public static string BGj()
		{
			return CachedStrings[12469] ?? rdp(12469, 211650, 7);
		}

		public static string BGK()
		{
			return CachedStrings[12470] ?? rdp(12470, 211657, 7);
		}

		public static string BGk()
		{
			return CachedStrings[12471] ?? rdp(12471, 211664, 7);
		}

		public static string BGL()
		{
			return CachedStrings[12472] ?? rdp(12472, 211671, 7);
		}

		public static string BGl()
		{
			return CachedStrings[12473] ?? rdp(12473, 211678, 7);
		}

		public static string BGM()
		{
			return CachedStrings[12474] ?? rdp(12474, 211685, 7);
		}

		public static string BGm()
		{
			return CachedStrings[12475] ?? rdp(12475, 211692, 7);
		}

		public static string BGN()
		{
			return CachedStrings[12476] ?? rdp(12476, 211699, 7);
		}

		public static string BGn()
		{
			return CachedStrings[12477] ?? rdp(12477, 211706, 7);
		}

		public static string BGO()
		{
			return CachedStrings[12478] ?? rdp(12478, 211713, 7);
		}

		public static string BGo()
		{
			return CachedStrings[12479] ?? rdp(12479, 211720, 7);
		}

		public static string BGP()
		{
			return CachedStrings[12480] ?? rdp(12480, 211727, 7);
		}

		public static string BGp()
		{
			return CachedStrings[12481] ?? rdp(12481, 211734, 7);
		}

		public static string BGQ()
		{
			return CachedStrings[12482] ?? rdp(12482, 211741, 7);
		}

		public static string BGq()
		{
			return CachedStrings[12483] ?? rdp(12483, 211748, 7);
		}

		public static string BGR()
		{
			return CachedStrings[12484] ?? rdp(12484, 211755, 7);
		}

		public static string BGr()
		{
			return CachedStrings[12485] ?? rdp(12485, 211762, 7);
		}

		public static string BGs()
		{
			return CachedStrings[12486] ?? rdp(12486, 211769, 7);
		}

		public static string BGT()
		{
			return CachedStrings[12487] ?? rdp(12487, 211776, 7);
		}

		public static string BGt()
		{
			return CachedStrings[12488] ?? rdp(12488, 211783, 7);
		}

		public static string BGU()
		{
			return CachedStrings[12489] ?? rdp(12489, 211790, 7);
		}

		public static string BGu()
		{
			return CachedStrings[12490] ?? rdp(12490, 211797, 7);
		}

		public static string BGV()
		{
			return CachedStrings[12491] ?? rdp(12491, 211804, 7);
		}

		public static string BGv()
		{
			return CachedStrings[12492] ?? rdp(12492, 211811, 7);
		}

		public static string BGW()
		{
			return CachedStrings[12493] ?? rdp(12493, 211818, 7);
		}

		public static string BGw()
		{
			return CachedStrings[12494] ?? rdp(12494, 211825, 7);
		}

		public static string BGX()
		{
			return CachedStrings[12495] ?? rdp(12495, 211832, 7);
		}

		public static string BGx()
		{
			return CachedStrings[12496] ?? rdp(12496, 211839, 7);
		}

		public static string BGY()
		{
			return CachedStrings[12497] ?? rdp(12497, 211846, 7);
		}

		public static string BGy()
		{
			return CachedStrings[12498] ?? rdp(12498, 211853, 7);
		}

		public static string BGZ()
		{
			return CachedStrings[12499] ?? rdp(12499, 211860, 7);
		}

		public static string BGz()
		{
			return CachedStrings[12500] ?? rdp(12500, 211867, 7);
		}

		public static string BgA()
		{
			return CachedStrings[12501] ?? rdp(12501, 211874, 7);
		}

		public static string Bga()
		{
			return CachedStrings[12502] ?? rdp(12502, 211881, 7);
		}

		public static string BgB()
		{
			return CachedStrings[12503] ?? rdp(12503, 211888, 7);
		}

		public static string Bgb()
		{
			return CachedStrings[12504] ?? rdp(12504, 211895, 7);
		}

		public static string BgC()
		{
			return CachedStrings[12505] ?? rdp(12505, 211902, 7);
		}

		public static string Bgc()
		{
			return CachedStrings[12506] ?? rdp(12506, 211909, 7);
		}

		public static string BgD()
		{
			return CachedStrings[12507] ?? rdp(12507, 211916, 7);
		}

		public static string Bgd()
		{
			return CachedStrings[12508] ?? rdp(12508, 211923, 7);
		}

		public static string BgE()
		{
			return CachedStrings[12509] ?? rdp(12509, 211930, 7);
		}

		public static string Bge()
		{
			return CachedStrings[12510] ?? rdp(12510, 211937, 7);
		}

		public static string Bgf()
		{
			return CachedStrings[12511] ?? rdp(12511, 211944, 7);
		}

		public static string BgF()
		{
			return CachedStrings[12512] ?? rdp(12512, 211951, 7);
		}

		public static string BgG()
		{
			return CachedStrings[12513] ?? rdp(12513, 211958, 7);
		}

		public static string Bgg()
		{
			return CachedStrings[12514] ?? rdp(12514, 211965, 7);
		}

		public static string BgH()
		{
			return CachedStrings[12515] ?? rdp(12515, 211972, 7);
		}

		public static string Bgh()
		{
			return CachedStrings[12516] ?? rdp(12516, 211979, 7);
		}

		public static string BgI()
		{
			return CachedStrings[12517] ?? rdp(12517, 211986, 7);
		}

		public static string Bgi()
		{
			return CachedStrings[12518] ?? rdp(12518, 211993, 7);
		}

		public static string BgJ()
		{
			return CachedStrings[12519] ?? rdp(12519, 212000, 7);
		}

		public static string Bgj()
		{
			return CachedStrings[12520] ?? rdp(12520, 212007, 7);
		}

		public static string BgK()
		{
			return CachedStrings[12521] ?? rdp(12521, 212014, 7);
		}

		public static string Bgk()
		{
			return CachedStrings[12522] ?? rdp(12522, 212021, 7);
		}

		public static string BgL()
		{
			return CachedStrings[12523] ?? rdp(12523, 212028, 7);
		}

		public static string aNk()
		{
			return CachedStrings[12524] ?? rdp(12524, 212035, 7);
		}

		public static string Bgl()
		{
			return CachedStrings[12525] ?? rdp(12525, 212042, 7);
		}

		public static string BgM()
		{
			return CachedStrings[12526] ?? rdp(12526, 212049, 7);
		}

		public static string Bgm()
		{
			return CachedStrings[12527] ?? rdp(12527, 212056, 7);
		}

		public static string aNn()
		{
			return CachedStrings[12528] ?? rdp(12528, 212063, 7);
		}

		public static string BgN()
		{
			return CachedStrings[12529] ?? rdp(12529, 212070, 7);
		}

		public static string aNP()
		{
			return CachedStrings[12530] ?? rdp(12530, 212077, 7);
		}

		public static string Bgn()
		{
			return CachedStrings[12531] ?? rdp(12531, 212084, 7);
		}

		public static string BgO()
		{
			return CachedStrings[12532] ?? rdp(12532, 212091, 7);
		}

		public static string Bgo()
		{
			return CachedStrings[12533] ?? rdp(12533, 212098, 7);
		}

		public static string BgP()
		{
			return CachedStrings[12534] ?? rdp(12534, 212105, 7);
		}

		public static string Bgp()
		{
			return CachedStrings[12535] ?? rdp(12535, 212112, 7);
		}

		public static string j()
		{
			return CachedStrings[12536] ?? rdp(12536, 212119, 7);
		}

		public static string BgQ()
		{
			return CachedStrings[12537] ?? rdp(12537, 212126, 7);
		}

		public static string Bgq()
		{
			return CachedStrings[12538] ?? rdp(12538, 212133, 7);
		}

		public static string aVM()
		{
			return CachedStrings[12539] ?? rdp(12539, 212140, 7);
		}

		public static string aVn()
		{
			return CachedStrings[12540] ?? rdp(12540, 212147, 7);
		}

		public static string aVO()
		{
			return CachedStrings[12541] ?? rdp(12541, 212154, 7);
		}

		public static string aVP()
		{
			return CachedStrings[12542] ?? rdp(12542, 212161, 7);
		}

		public static string aVp()
		{
			return CachedStrings[12543] ?? rdp(12543, 212168, 7);
		}

		public static string Bhf()
		{
			return CachedStrings[12544] ?? rdp(12544, 212175, 7);
		}

		public static string BhG()
		{
			return CachedStrings[12545] ?? rdp(12545, 212182, 7);
		}

		public static string axu()
		{
			return CachedStrings[12546] ?? rdp(12546, 212189, 7);
		}

		public static string aYW()
		{
			return CachedStrings[12547] ?? rdp(12547, 212196, 7);
		}

		public static string Bhg()
		{
			return CachedStrings[12548] ?? rdp(12548, 212203, 7);
		}

		public static string BhH()
		{
			return CachedStrings[12549] ?? rdp(12549, 212210, 7);
		}

		public static string Bhh()
		{
			return CachedStrings[12550] ?? rdp(12550, 212217, 7);
		}

		public static string BhI()
		{
			return CachedStrings[12551] ?? rdp(12551, 212224, 7);
		}

		public static string Bhi()
		{
			return CachedStrings[12552] ?? rdp(12552, 212231, 7);
		}

		public static string BhJ()
		{
			return CachedStrings[12553] ?? rdp(12553, 212238, 7);
		}

		public static string Bhj()
		{
			return CachedStrings[12554] ?? rdp(12554, 212245, 7);
		}

		public static string BhK()
		{
			return CachedStrings[12555] ?? rdp(12555, 212252, 7);
		}

		public static string Bhk()
		{
			return CachedStrings[12556] ?? rdp(12556, 212259, 7);
		}

		public static string BhL()
		{
			return CachedStrings[12557] ?? rdp(12557, 212266, 7);
		}

		public static string Bhl()
		{
			return CachedStrings[12558] ?? rdp(12558, 212273, 7);
		}

		public static string BhM()
		{
			return CachedStrings[12559] ?? rdp(12559, 212280, 7);
		}

		public static string Bhm()
		{
			return CachedStrings[12560] ?? rdp(12560, 212287, 7);
		}

		public static string BhN()
		{
			return CachedStrings[12561] ?? rdp(12561, 212294, 7);
		}

		public static string Bhn()
		{
			return CachedStrings[12562] ?? rdp(12562, 212301, 7);
		}

		public static string axV()
		{
			return CachedStrings[12563] ?? rdp(12563, 212308, 7);
		}

		public static string BkF()
		{
			return CachedStrings[12564] ?? rdp(12564, 212315, 7);
		}

		public static string Bkf()
		{
			return CachedStrings[12565] ?? rdp(12565, 212322, 7);
		}

		public static string BkG()
		{
			return CachedStrings[12566] ?? rdp(12566, 212329, 7);
		}

		public static string aYi()
		{
			return CachedStrings[12567] ?? rdp(12567, 212336, 7);
		}

		public static string BkH()
		{
			return CachedStrings[12568] ?? rdp(12568, 212343, 7);
		}

		public static string Bkg()
		{
			return CachedStrings[12569] ?? rdp(12569, 212350, 7);
		}

		public static string ci()
		{
			return CachedStrings[12570] ?? rdp(12570, 212357, 7);
		}

		public static string azv()
		{
			return CachedStrings[12571] ?? rdp(12571, 212364, 7);
		}

		public static string azW()
		{
			return CachedStrings[12572] ?? rdp(12572, 212371, 7);
		}

		public static string azw()
		{
			return CachedStrings[12573] ?? rdp(12573, 212378, 7);
		}

		public static string azX()
		{
			return CachedStrings[12574] ?? rdp(12574, 212385, 7);
		}

		public static string azx()
		{
			return CachedStrings[12575] ?? rdp(12575, 212392, 7);
		}

		public static string azY()
		{
			return CachedStrings[12576] ?? rdp(12576, 212399, 7);
		}

		public static string azy()
		{
			return CachedStrings[12577] ?? rdp(12577, 212406, 7);
		}

		public static string aUK()
		{
			return CachedStrings[12578] ?? rdp(12578, 212413, 7);
		}

		public static string azZ()
		{
			return CachedStrings[12579] ?? rdp(12579, 212420, 7);
		}

		public static string BAA()
		{
			return CachedStrings[12580] ?? rdp(12580, 212427, 7);
		}

		public static string BAa()
		{
			return CachedStrings[12581] ?? rdp(12581, 212434, 7);
		}

		public static string BAB()
		{
			return CachedStrings[12582] ?? rdp(12582, 212441, 7);
		}

		public static string BAC()
		{
			return CachedStrings[12583] ?? rdp(12583, 212448, 7);
		}

		public static string BAb()
		{
			return CachedStrings[12584] ?? rdp(12584, 212455, 7);
		}

		public static string ProgressionRank0()
		{
			return CachedStrings[12585] ?? rdp(12585, 212462, 7);
		}

		public static string ProgressionRank1()
		{
			return CachedStrings[12586] ?? rdp(12586, 212469, 7);
		}

		public static string ProgressionRank2()
		{
			return CachedStrings[12587] ?? rdp(12587, 212476, 7);
		}

		public static string ProgressionRank3()
		{
			return CachedStrings[12588] ?? rdp(12588, 212483, 7);
		}

		public static string ProgressionRank4()
		{
			return CachedStrings[12589] ?? rdp(12589, 212490, 7);
		}

		public static string ProgressionRank5()
		{
			return CachedStrings[12590] ?? rdp(12590, 212497, 7);
		}

		public static string ProgressionNoticePrefix()
		{
			return CachedStrings[12591] ?? rdp(12591, 212504, 7);
		}

		public static string ProgressionNoticeSuffix()
		{
			return CachedStrings[12592] ?? rdp(12592, 212511, 7);
		}

		public static string UnlockTier2A()
		{
			return CachedStrings[12593] ?? rdp(12593, 212518, 7);
		}

		public static string UnlockTier2B()
		{
			return CachedStrings[12594] ?? rdp(12594, 212525, 7);
		}

		public static string UnlockTier2C()
		{
			return CachedStrings[12595] ?? rdp(12595, 212532, 7);
		}

		public static string UnlockTier3A()
		{
			return CachedStrings[12596] ?? rdp(12596, 212539, 7);
		}

		public static string UnlockTier3B()
		{
			return CachedStrings[12597] ?? rdp(12597, 212546, 7);
		}

		public static string UnlockTier4A()
		{
			return CachedStrings[12598] ?? rdp(12598, 212553, 7);
		}

		public static string UnlockTier4B()
		{
			return CachedStrings[12599] ?? rdp(12599, 212560, 7);
		}

		public static string AutoSlotsActivatedPrefix()
		{
			return CachedStrings[12600] ?? rdp(12600, 212567, 7);
		}

		public static string AutoSlotsActivatedSuffix()
		{
			return CachedStrings[12601] ?? rdp(12601, 212574, 7);
		}

		public static string WorkerBuilding()
		{
			return CachedStrings[12602] ?? rdp(12602, 212581, 7);
		}

		public static string CoreBuildingA()
		{
			return CachedStrings[12603] ?? rdp(12603, 212588, 7);
		}

		public static string CoreBuildingB()
		{
			return CachedStrings[12604] ?? rdp(12604, 212595, 7);
		}

		public static string CoreBuildingC()
		{
			return CachedStrings[12605] ?? rdp(12605, 212602, 7);
		}

		public static string BasicTowerBuilding()
		{
			return CachedStrings[12606] ?? rdp(12606, 212609, 7);
		}

		public static string HeadquartersBuilding()
		{
			return CachedStrings[12607] ?? rdp(12607, 212616, 7);
		}

		public static string StarterBuildingA()
		{
			return CachedStrings[12608] ?? rdp(12608, 212623, 7);
		}

		public static string StarterBuildingB()
		{
			return CachedStrings[12609] ?? rdp(12609, 212630, 7);
		}

		public static string StarterBuildingC()
		{
			return CachedStrings[12610] ?? rdp(12610, 212637, 7);
		}

		public static string VaultBuilding()
		{
			return CachedStrings[12611] ?? rdp(12611, 212644, 7);
		}

		public static string LevelUpEffect()
		{
			return CachedStrings[12612] ?? rdp(12612, 212651, 7);
		}

		public static string SlotPromotionPrefix()
		{
			return CachedStrings[12613] ?? rdp(12613, 212658, 7);
		}

		public static string SlotPromotionMiddle()
		{
			return CachedStrings[12614] ?? rdp(12614, 212665, 7);
		}

		public static string SlotPromotionSuffix()
		{
			return CachedStrings[12615] ?? rdp(12615, 212672, 7);
		}

		public static string HeroTargetBuildingA()
		{
			return CachedStrings[12616] ?? rdp(12616, 212679, 7);
		}

		public static string HeroTargetBuildingB()
		{
			return CachedStrings[12617] ?? rdp(12617, 212686, 7);
		}

		public static string OutpostBuilding()
		{
			return CachedStrings[12618] ?? rdp(12618, 212693, 7);
		}

		public static string HeroArrivalPrefix()
		{
			return CachedStrings[12619] ?? rdp(12619, 212700, 7);
		}

		public static string HeroArrivalSuffix()
		{
			return CachedStrings[12620] ?? rdp(12620, 212707, 7);
		}

		public static string RangeUpgradeEffect()
		{
			return CachedStrings[12621] ?? rdp(12621, 212714, 7);
		}

		public static string AttackSpeedUpgradeEffect()
		{
			return CachedStrings[12622] ?? rdp(12622, 212721, 7);
		}

		public static string HealthUpgradeEffect()
		{
			return CachedStrings[12623] ?? rdp(12623, 212728, 7);
		}

		public static string AttackUpgradeEffect()
		{
			return CachedStrings[12624] ?? rdp(12624, 212735, 7);
		}

		public static string TierUpgradeEffect()
		{
			return CachedStrings[12625] ?? rdp(12625, 212742, 7);
		}

		public static string CritUpgradeEffect()
		{
			return CachedStrings[12626] ?? rdp(12626, 212749, 7);
		}

		public static string SlotLostPrefix()
		{
			return CachedStrings[12627] ?? rdp(12627, 212756, 7);
		}

		public static string SlotLostSeparator()
		{
			return CachedStrings[12628] ?? rdp(12628, 212763, 7);
		}

		public static string SlotLostSuffix()
		{
			return CachedStrings[12629] ?? rdp(12629, 212770, 7);
		}

		public static string LastStandPrefix()
		{
			return CachedStrings[12630] ?? rdp(12630, 212777, 7);
		}

		public static string LastStandAttackLabel()
		{
			return CachedStrings[12631] ?? rdp(12631, 212784, 7);
		}

		public static string LastStandHealthLabel()
		{
			return CachedStrings[12632] ?? rdp(12632, 212791, 7);
		}

		public static string LastStandSuffix()
		{
			return CachedStrings[12633] ?? rdp(12633, 212798, 7);
		}

		public static string LastStandTextSuffix()
		{
			return CachedStrings[12634] ?? rdp(12634, 212805, 7);
		}

		public static string LastStandTextKey()
		{
			return CachedStrings[12635] ?? rdp(12635, 212812, 7);
		}

		public static string GetBlankText()
		{
			return CachedStrings[12636] ?? rdp(12636, 212819, 7);
		}

		public static string GetBossPrefix()
		{
			return CachedStrings[12637] ?? rdp(12637, 212826, 7);
		}

		public static string GetAbilityInfix()
		{
			return CachedStrings[12638] ?? rdp(12638, 212833, 7);
		}

		public static string GetGolemName()
		{
			return CachedStrings[12639] ?? rdp(12639, 212840, 7);
		}

		public static string GetCrystalName()
		{
			return CachedStrings[12640] ?? rdp(12640, 212847, 7);
		}

		public static string GetStoneName()
		{
			return CachedStrings[12641] ?? rdp(12641, 212854, 7);
		}

		public static string GetTreeName()
		{
			return CachedStrings[12642] ?? rdp(12642, 212861, 7);
		}

		public static string GetAncientName()
		{
			return CachedStrings[12643] ?? rdp(12643, 212868, 7);
		}

		public static string GetUnknownBossName()
		{
			return CachedStrings[12644] ?? rdp(12644, 212875, 7);
		}

		public static string GetSeparator()
		{
			return CachedStrings[12645] ?? rdp(12645, 212882, 7);
		}

		public static string awZ()
		{
			return CachedStrings[12646] ?? rdp(12646, 212889, 7);
		}

		public static string awz()
		{
			return CachedStrings[12647] ?? rdp(12647, 212896, 7);
		}

		public static string aXA()
		{
			return CachedStrings[12648] ?? rdp(12648, 212903, 7);
		}

		public static string aXa()
		{
			return CachedStrings[12649] ?? rdp(12649, 212910, 7);
		}

		public static string aXB()
		{
			return CachedStrings[12650] ?? rdp(12650, 212917, 7);
		}

		public static string aXb()
		{
			return CachedStrings[12651] ?? rdp(12651, 212924, 7);
		}

		public static string aXC()
		{
			return CachedStrings[12652] ?? rdp(12652, 212931, 7);
		}

		public static string aXc()
		{
			return CachedStrings[12653] ?? rdp(12653, 212938, 7);
		}

		public static string aXD()
		{
			return CachedStrings[12654] ?? rdp(12654, 212945, 7);
		}

		public static string aXd()
		{
			return CachedStrings[12655] ?? rdp(12655, 212952, 7);
		}

		public static string aXE()
		{
			return CachedStrings[12656] ?? rdp(12656, 212959, 7);
		}

		public static string aXe()
		{
			return CachedStrings[12657] ?? rdp(12657, 212966, 7);
		}

		public static string aXF()
		{
			return CachedStrings[12658] ?? rdp(12658, 212973, 7);
		}

		public static string aXf()
		{
			return CachedStrings[12659] ?? rdp(12659, 212980, 7);
		}

		public static string aXG()
		{
			return CachedStrings[12660] ?? rdp(12660, 212987, 7);
		}

		public static string aXg()
		{
			return CachedStrings[12661] ?? rdp(12661, 212994, 7);
		}

		public static string aXH()
		{
			return CachedStrings[12662] ?? rdp(12662, 213001, 7);
		}

		public static string aXh()
		{
			return CachedStrings[12663] ?? rdp(12663, 213008, 7);
		}

		public static string aXI()
		{
			return CachedStrings[12664] ?? rdp(12664, 213015, 7);
		}

		public static string aXi()
		{
			return CachedStrings[12665] ?? rdp(12665, 213022, 7);
		}

		public static string aXJ()
		{
			return CachedStrings[12666] ?? rdp(12666, 213029, 7);
		}

		public static string aXj()
		{
			return CachedStrings[12667] ?? rdp(12667, 213036, 7);
		}

		public static string aXK()
		{
			return CachedStrings[12668] ?? rdp(12668, 213043, 7);
		}

		public static string aXk()
		{
			return CachedStrings[12669] ?? rdp(12669, 213050, 7);
		}

		public static string aXL()
		{
			return CachedStrings[12670] ?? rdp(12670, 213057, 7);
		}

		public static string aXl()
		{
			return CachedStrings[12671] ?? rdp(12671, 213064, 7);
		}

		public static string aXM()
		{
			return CachedStrings[12672] ?? rdp(12672, 213071, 7);
		}

		public static string aXm()
		{
			return CachedStrings[12673] ?? rdp(12673, 213078, 7);
		}

		public static string aXN()
		{
			return CachedStrings[12674] ?? rdp(12674, 213085, 7);
		}

		public static string cP()
		{
			return CachedStrings[12675] ?? rdp(12675, 213092, 7);
		}

		public static string aXn()
		{
			return CachedStrings[12676] ?? rdp(12676, 213099, 7);
		}

		public static string cg()
		{
			return CachedStrings[12677] ?? rdp(12677, 213106, 7);
		}

		public static string aXO()
		{
			return CachedStrings[12678] ?? rdp(12678, 213113, 7);
		}

		public static string aXo()
		{
			return CachedStrings[12679] ?? rdp(12679, 213120, 7);
		}

		public static string aXP()
		{
			return CachedStrings[12680] ?? rdp(12680, 213127, 7);
		}

		public static string aXp()
		{
			return CachedStrings[12681] ?? rdp(12681, 213134, 7);
		}

		public static string aXq()
		{
			return CachedStrings[12682] ?? rdp(12682, 213141, 7);
		}

		public static string aXQ()
		{
			return CachedStrings[12683] ?? rdp(12683, 213148, 7);
		}

		public static string SacrificeEasyName()
		{
			return CachedStrings[12684] ?? rdp(12684, 213155, 7);
		}

		public static string SacrificeEasyTip()
		{
			return CachedStrings[12685] ?? rdp(12685, 213162, 7);
		}

		public static string SacrificeNormalName()
		{
			return CachedStrings[12686] ?? rdp(12686, 213169, 7);
		}

		public static string SacrificeNormalTip()
		{
			return CachedStrings[12687] ?? rdp(12687, 213176, 7);
		}

		public static string SacrificeHardName()
		{
			return CachedStrings[12688] ?? rdp(12688, 213183, 7);
		}

		public static string SacrificeHardTip()
		{
			return CachedStrings[12689] ?? rdp(12689, 213190, 7);
		}

		public static string SacrificeNightmareName()
		{
			return CachedStrings[12690] ?? rdp(12690, 213197, 7);
		}

		public static string SacrificeNightmareTip()
		{
			return CachedStrings[12691] ?? rdp(12691, 213204, 7);
		}

		public static string SacrificeImpossibleName()
		{
			return CachedStrings[12692] ?? rdp(12692, 213211, 7);
		}

		public static string SacrificeImpossibleTip()
		{
			return CachedStrings[12693] ?? rdp(12693, 213218, 7);
		}

		public static string Milestone1Name()
		{
			return CachedStrings[12694] ?? rdp(12694, 213225, 7);
		}

		public static string Milestone1Tip()
		{
			return CachedStrings[12695] ?? rdp(12695, 213232, 7);
		}

		public static string Milestone2Name()
		{
			return CachedStrings[12696] ?? rdp(12696, 213239, 7);
		}

		public static string Milestone2Tip()
		{
			return CachedStrings[12697] ?? rdp(12697, 213246, 7);
		}

		public static string Milestone3Name()
		{
			return CachedStrings[12698] ?? rdp(12698, 213253, 7);
		}

		public static string Milestone3Tip()
		{
			return CachedStrings[12699] ?? rdp(12699, 213260, 7);
		}

		public static string Milestone4Name()
		{
			return CachedStrings[12700] ?? rdp(12700, 213267, 7);
		}

		public static string Milestone4Tip()
		{
			return CachedStrings[12701] ?? rdp(12701, 213274, 7);
		}

		public static string Milestone5Name()
		{
			return CachedStrings[12702] ?? rdp(12702, 213281, 7);
		}

		public static string Milestone5Tip()
		{
			return CachedStrings[12703] ?? rdp(12703, 213288, 7);
		}

		public static string EasyName()
		{
			return CachedStrings[12704] ?? rdp(12704, 213295, 7);
		}

		public static string EasyDescription()
		{
			return CachedStrings[12705] ?? rdp(12705, 213302, 7);
		}

		public static string NormalName()
		{
			return CachedStrings[12706] ?? rdp(12706, 213309, 7);
		}

		public static string NormalDescription()
		{
			return CachedStrings[12707] ?? rdp(12707, 213316, 7);
		}

		public static string HardName()
		{
			return CachedStrings[12708] ?? rdp(12708, 213323, 7);
		}

		public static string HardDescription()
		{
			return CachedStrings[12709] ?? rdp(12709, 213330, 7);
		}

		public static string NightmareName()
		{
			return CachedStrings[12710] ?? rdp(12710, 213337, 7);
		}

		public static string NightmareDescription()
		{
			return CachedStrings[12711] ?? rdp(12711, 213344, 7);
		}

		public static string ImpossibleName()
		{
			return CachedStrings[12712] ?? rdp(12712, 213351, 7);
		}

		public static string ImpossibleDescription()
		{
			return CachedStrings[12713] ?? rdp(12713, 213358, 7);
		}

		public static string LegendaryName()
		{
			return CachedStrings[12714] ?? rdp(12714, 213365, 7);
		}

		public static string LegendaryDescription()
		{
			return CachedStrings[12715] ?? rdp(12715, 213372, 7);
		}

		public static string LegendaryOnlyDescriptionStart()
		{
			return CachedStrings[12716] ?? rdp(12716, 213379, 7);
		}

		public static string LegendaryOnlyDescriptionEnd()
		{
			return CachedStrings[12717] ?? rdp(12717, 213386, 7);
		}

		public static string ImpossibleOptionName1()
		{
			return CachedStrings[12718] ?? rdp(12718, 213393, 7);
		}

		public static string ImpossibleOptionName2()
		{
			return CachedStrings[12719] ?? rdp(12719, 213400, 7);
		}

		public static string ImpossibleOptionName3()
		{
			return CachedStrings[12720] ?? rdp(12720, 213407, 7);
		}

		public static string ImpossibleOptionName4()
		{
			return CachedStrings[12721] ?? rdp(12721, 213414, 7);
		}

		public static string ImpossibleOptionName5()
		{
			return CachedStrings[12722] ?? rdp(12722, 213421, 7);
		}

		public static string LegendaryOptionName1()
		{
			return CachedStrings[12723] ?? rdp(12723, 213428, 7);
		}

		public static string LegendaryOptionName2()
		{
			return CachedStrings[12724] ?? rdp(12724, 213435, 7);
		}

		public static string LegendaryOptionName3()
		{
			return CachedStrings[12725] ?? rdp(12725, 213442, 7);
		}

		public static string LegendaryOptionName4()
		{
			return CachedStrings[12726] ?? rdp(12726, 213449, 7);
		}

		public static string LegendaryOptionName5()
		{
			return CachedStrings[12727] ?? rdp(12727, 213456, 7);
		}

		public static string LegendaryOptionName6()
		{
			return CachedStrings[12728] ?? rdp(12728, 213463, 7);
		}

		public static string LegendaryOptionName7()
		{
			return CachedStrings[12729] ?? rdp(12729, 213470, 7);
		}

		public static string ImpossibleOptionTip1()
		{
			return CachedStrings[12730] ?? rdp(12730, 213477, 7);
		}

		public static string ImpossibleOptionTip2()
		{
			return CachedStrings[12731] ?? rdp(12731, 213484, 7);
		}

		public static string ImpossibleOptionTip3()
		{
			return CachedStrings[12732] ?? rdp(12732, 213491, 7);
		}

		public static string ImpossibleOptionTip4()
		{
			return CachedStrings[12733] ?? rdp(12733, 213498, 7);
		}

		public static string ImpossibleOptionTip5()
		{
			return CachedStrings[12734] ?? rdp(12734, 213505, 7);
		}

		public static string LegendaryOptionTip1()
		{
			return CachedStrings[12735] ?? rdp(12735, 213512, 7);
		}

		public static string LegendaryOptionTip2()
		{
			return CachedStrings[12736] ?? rdp(12736, 213519, 7);
		}

		public static string LegendaryOptionTip4()
		{
			return CachedStrings[12737] ?? rdp(12737, 213526, 7);
		}

		public static string LegendaryOptionTip5()
		{
			return CachedStrings[12738] ?? rdp(12738, 213533, 7);
		}

		public static string LegendaryOptionTip6()
		{
			return CachedStrings[12739] ?? rdp(12739, 213540, 7);
		}

		public static string LegendaryOptionTip7()
		{
			return CachedStrings[12740] ?? rdp(12740, 213547, 7);
		}

		public static string OptionTitlePrefix()
		{
			return CachedStrings[12741] ?? rdp(12741, 213554, 7);
		}

		public static string RomanOne()
		{
			return CachedStrings[12742] ?? rdp(12742, 213561, 7);
		}

		public static string RomanTwo()
		{
			return CachedStrings[12743] ?? rdp(12743, 213568, 7);
		}

		public static string RomanThree()
		{
			return CachedStrings[12744] ?? rdp(12744, 213575, 7);
		}

		public static string RomanFour()
		{
			return CachedStrings[12745] ?? rdp(12745, 213582, 7);
		}

		public static string RomanFive()
		{
			return CachedStrings[12746] ?? rdp(12746, 213589, 7);
		}

		public static string RomanSix()
		{
			return CachedStrings[12747] ?? rdp(12747, 213596, 7);
		}

		public static string RomanSeven()
		{
			return CachedStrings[12748] ?? rdp(12748, 213603, 7);
		}

		public static string StandardTierTitle()
		{
			return CachedStrings[12749] ?? rdp(12749, 213610, 7);
		}

		public static string ChallengeTierTitle()
		{
			return CachedStrings[12750] ?? rdp(12750, 213617, 7);
		}

		public static string EasyCardHint()
		{
			return CachedStrings[12751] ?? rdp(12751, 213624, 7);
		}

		public static string NormalCardHint()
		{
			return CachedStrings[12752] ?? rdp(12752, 213631, 7);
		}

		public static string HardCardHint()
		{
			return CachedStrings[12753] ?? rdp(12753, 213638, 7);
		}

		public static string NightmareCardHint()
		{
			return CachedStrings[12754] ?? rdp(12754, 213645, 7);
		}

		public static string ImpossibleCardHint()
		{
			return CachedStrings[12755] ?? rdp(12755, 213652, 7);
		}

		public static string LegendaryCardHint()
		{
			return CachedStrings[12756] ?? rdp(12756, 213659, 7);
		}

		public static string LegendaryOnlyCardHint()
		{
			return CachedStrings[12757] ?? rdp(12757, 213666, 7);
		}

		public static string TierLockedNotice()
		{
			return CachedStrings[12758] ?? rdp(12758, 213673, 7);
		}

		public static string DifficultySetStart()
		{
			return CachedStrings[12759] ?? rdp(12759, 213680, 7);
		}

		public static string DifficultySetEnd()
		{
			return CachedStrings[12760] ?? rdp(12760, 213687, 7);
		}

		public static string SacrificeCostLabel()
		{
			return CachedStrings[12761] ?? rdp(12761, 213694, 7);
		}

		public static string SacrificeLimitStart()
		{
			return CachedStrings[12762] ?? rdp(12762, 213701, 7);
		}

		public static string SacrificeLimitMiddle()
		{
			return CachedStrings[12763] ?? rdp(12763, 213708, 7);
		}

		public static string Plural()
		{
			return CachedStrings[12764] ?? rdp(12764, 213715, 7);
		}

		public static string Singular()
		{
			return CachedStrings[12765] ?? rdp(12765, 213722, 7);
		}

		public static string SacrificeLimitEnd()
		{
			return CachedStrings[12766] ?? rdp(12766, 213729, 7);
		}

		public static string NoSacrificesNotice()
		{
			return CachedStrings[12767] ?? rdp(12767, 213736, 7);
		}

		public static string SacrificesChosenStart()
		{
			return CachedStrings[12768] ?? rdp(12768, 213743, 7);
		}

		public static string SacrificesChosenMiddle()
		{
			return CachedStrings[12769] ?? rdp(12769, 213750, 7);
		}

		public static string SacrificesChosenEnd()
		{
			return CachedStrings[12770] ?? rdp(12770, 213757, 7);
		}

		public static string OptionLevelJoin()
		{
			return CachedStrings[12771] ?? rdp(12771, 213764, 7);
		}

		public static string TierNumberLabel()
		{
			return CachedStrings[12772] ?? rdp(12772, 213771, 7);
		}

		public static string ClosingMark()
		{
			return CachedStrings[12773] ?? rdp(12773, 213778, 7);
		}

		public static string ImpossiblePlayersLabel()
		{
			return CachedStrings[12774] ?? rdp(12774, 213785, 7);
		}

		public static string LegendaryTierLabel()
		{
			return CachedStrings[12775] ?? rdp(12775, 213792, 7);
		}

		public static string SacrificeTitle()
		{
			return CachedStrings[12776] ?? rdp(12776, 213799, 7);
		}

		public static string LegendaryUnlockedTitle()
		{
			return CachedStrings[12777] ?? rdp(12777, 213806, 7);
		}

		public static string LegendaryOnlyTitle()
		{
			return CachedStrings[12778] ?? rdp(12778, 213813, 7);
		}

		public static string DifficultyTitle()
		{
			return CachedStrings[12779] ?? rdp(12779, 213820, 7);
		}

		public static string SelectedBadge()
		{
			return CachedStrings[12780] ?? rdp(12780, 213827, 7);
		}

		public static string SacrificeCounterStart()
		{
			return CachedStrings[12781] ?? rdp(12781, 213834, 7);
		}

		public static string OutOf()
		{
			return CachedStrings[12782] ?? rdp(12782, 213841, 7);
		}

		public static string SacrificeCounterEnd()
		{
			return CachedStrings[12783] ?? rdp(12783, 213848, 7);
		}

		public static string ConfirmNoSacrifice()
		{
			return CachedStrings[12784] ?? rdp(12784, 213855, 7);
		}

		public static string ConfirmSacrificeStart()
		{
			return CachedStrings[12785] ?? rdp(12785, 213862, 7);
		}

		public static string ConfirmSacrificeEnd()
		{
			return CachedStrings[12786] ?? rdp(12786, 213869, 7);
		}

		public static string SacrificeFooter()
		{
			return CachedStrings[12787] ?? rdp(12787, 213876, 7);
		}

		public static string OptionsFooter()
		{
			return CachedStrings[12788] ?? rdp(12788, 213883, 7);
		}

		public static string DifficultyFooter()
		{
			return CachedStrings[12789] ?? rdp(12789, 213890, 7);
		}

		public static string MilestoneHeading()
		{
			return CachedStrings[12790] ?? rdp(12790, 213897, 7);
		}

		public static string MilestoneRankPrefix()
		{
			return CachedStrings[12791] ?? rdp(12791, 213904, 7);
		}

		public static string MilestoneNoRank()
		{
			return CachedStrings[12792] ?? rdp(12792, 213911, 7);
		}

		public static string MilestoneReachedMark()
		{
			return CachedStrings[12793] ?? rdp(12793, 213918, 7);
		}

		public static string MilestoneOpenMark()
		{
			return CachedStrings[12794] ?? rdp(12794, 213925, 7);
		}

		public static string LockedLabel()
		{
			return CachedStrings[12795] ?? rdp(12795, 213932, 7);
		}

		public static string LevelLabel()
		{
			return CachedStrings[12796] ?? rdp(12796, 213939, 7);
		}

		public static string Plus()
		{
			return CachedStrings[12797] ?? rdp(12797, 213946, 7);
		}

		public static string LootSuffix()
		{
			return CachedStrings[12798] ?? rdp(12798, 213953, 7);
		}

		public static string HealthSuffix()
		{
			return CachedStrings[12799] ?? rdp(12799, 213960, 7);
		}

		public static string MultiplierPrefix()
		{
			return CachedStrings[12800] ?? rdp(12800, 213967, 7);
		}

		public static string MultiplierFormat()
		{
			return CachedStrings[12801] ?? rdp(12801, 213974, 7);
		}

		public static string RewardSuffix()
		{
			return CachedStrings[12802] ?? rdp(12802, 213981, 7);
		}

		public static string LegendaryLockedNote()
		{
			return CachedStrings[12803] ?? rdp(12803, 213988, 7);
		}

		public static string DangerBadge()
		{
			return CachedStrings[12804] ?? rdp(12804, 213995, 7);
		}

		public static string Minus()
		{
			return CachedStrings[12805] ?? rdp(12805, 214002, 7);
		}

		public static string Space()
		{
			return CachedStrings[12806] ?? rdp(12806, 214009, 7);
		}

		public static string InactiveSuffix()
		{
			return CachedStrings[12807] ?? rdp(12807, 214016, 7);
		}

		public static string EffectSuffix1()
		{
			return CachedStrings[12808] ?? rdp(12808, 214023, 7);
		}

		public static string EffectSuffix2()
		{
			return CachedStrings[12809] ?? rdp(12809, 214030, 7);
		}

		public static string EffectSuffix3()
		{
			return CachedStrings[12810] ?? rdp(12810, 214037, 7);
		}

		public static string EffectSuffix4()
		{
			return CachedStrings[12811] ?? rdp(12811, 214044, 7);
		}

		public static string EffectSuffix5()
		{
			return CachedStrings[12812] ?? rdp(12812, 214051, 7);
		}

		public static string EffectSuffix6()
		{
			return CachedStrings[12813] ?? rdp(12813, 214058, 7);
		}

		public static string EffectSuffix7()
		{
			return CachedStrings[12814] ?? rdp(12814, 214065, 7);
		}

		public static string DecimalFormat()
		{
			return CachedStrings[12815] ?? rdp(12815, 214072, 7);
		}

		public static string PanelTitle()
		{
			return CachedStrings[12816] ?? rdp(12816, 214079, 7);
		}

		public static string PanelHint()
		{
			return CachedStrings[12817] ?? rdp(12817, 214086, 7);
		}

		public static string EntrySubtitle()
		{
			return CachedStrings[12818] ?? rdp(12818, 214093, 7);
		}

		public static string ElementSeparator()
		{
			return CachedStrings[12819] ?? rdp(12819, 214100, 7);
		}

		public static string EffectHeader()
		{
			return CachedStrings[12820] ?? rdp(12820, 214107, 7);
		}

		public static string NoEffects()
		{
			return CachedStrings[12821] ?? rdp(12821, 214114, 7);
		}

		public static string NoneLabel()
		{
			return CachedStrings[12822] ?? rdp(12822, 214121, 7);
		}

		public static string PreviousLabel()
		{
			return CachedStrings[12823] ?? rdp(12823, 214128, 7);
		}

		public static string NextLabel()
		{
			return CachedStrings[12824] ?? rdp(12824, 214135, 7);
		}

		public static string RadiusPrefix()
		{
			return CachedStrings[12825] ?? rdp(12825, 214142, 7);
		}

		public static string RadiusSuffix()
		{
			return CachedStrings[12826] ?? rdp(12826, 214149, 7);
		}

		public static string StatsHeader()
		{
			return CachedStrings[12827] ?? rdp(12827, 214156, 7);
		}

		public static string LevelPrefix()
		{
			return CachedStrings[12828] ?? rdp(12828, 214163, 7);
		}

		public static string LevelSuffix()
		{
			return CachedStrings[12829] ?? rdp(12829, 214170, 7);
		}

		public static string PointsSuffix()
		{
			return CachedStrings[12830] ?? rdp(12830, 214177, 7);
		}

		public static string UpgradesHeader()
		{
			return CachedStrings[12831] ?? rdp(12831, 214184, 7);
		}

		public static string UpgradeLevelSuffix()
		{
			return CachedStrings[12832] ?? rdp(12832, 214191, 7);
		}

		public static string PlusTenLabel()
		{
			return CachedStrings[12833] ?? rdp(12833, 214198, 7);
		}

		public static string ResetLabel()
		{
			return CachedStrings[12834] ?? rdp(12834, 214205, 7);
		}

		public static string DefaultLavaStyle()
		{
			return CachedStrings[12835] ?? rdp(12835, 214212, 7);
		}

		public static string LobbyLockedPrefix()
		{
			return CachedStrings[12836] ?? rdp(12836, 214219, 7);
		}

		public static string LobbyLockedSuffix()
		{
			return CachedStrings[12837] ?? rdp(12837, 214226, 7);
		}

		public static string PlayerJoinedPrefix()
		{
			return CachedStrings[12838] ?? rdp(12838, 214233, 7);
		}

		public static string PlayerJoinedSuffix()
		{
			return CachedStrings[12839] ?? rdp(12839, 214240, 7);
		}

		public static string SentBuildingsPrefix()
		{
			return CachedStrings[12840] ?? rdp(12840, 214247, 7);
		}

		public static string SentBuildingsMiddle()
		{
			return CachedStrings[12841] ?? rdp(12841, 214254, 7);
		}

		public static string Period()
		{
			return CachedStrings[12842] ?? rdp(12842, 214261, 7);
		}

		public static string NoMapToSend()
		{
			return CachedStrings[12843] ?? rdp(12843, 214268, 7);
		}

		public static string MapHasNoTiles()
		{
			return CachedStrings[12844] ?? rdp(12844, 214275, 7);
		}

		public static string SendingTileChunksPrefix()
		{
			return CachedStrings[12845] ?? rdp(12845, 214282, 7);
		}

		public static string SendingTileChunksMiddle()
		{
			return CachedStrings[12846] ?? rdp(12846, 214289, 7);
		}

		public static string Times()
		{
			return CachedStrings[12847] ?? rdp(12847, 214296, 7);
		}

		public static string SendingTileChunksSuffix()
		{
			return CachedStrings[12848] ?? rdp(12848, 214303, 7);
		}

		public static string SentTileChunksPrefix()
		{
			return CachedStrings[12849] ?? rdp(12849, 214310, 7);
		}

		public static string SentTileChunksMiddle()
		{
			return CachedStrings[12850] ?? rdp(12850, 214317, 7);
		}

		public static string RelaySessionName()
		{
			return CachedStrings[12851] ?? rdp(12851, 214324, 7);
		}

		public static string VersusLabel()
		{
			return CachedStrings[12852] ?? rdp(12852, 214331, 7);
		}

		public static string ConnectingPrefix()
		{
			return CachedStrings[12853] ?? rdp(12853, 214338, 7);
		}

		public static string PortSeparator()
		{
			return CachedStrings[12854] ?? rdp(12854, 214345, 7);
		}

		public static string LobbyLocked()
		{
			return CachedStrings[12855] ?? rdp(12855, 214352, 7);
		}

		public static string PeerConnectedPrefix()
		{
			return CachedStrings[12856] ?? rdp(12856, 214359, 7);
		}

		public static string SentToPeerPrefix()
		{
			return CachedStrings[12857] ?? rdp(12857, 214366, 7);
		}

		public static string SentBuildingsToPeerSuffix()
		{
			return CachedStrings[12858] ?? rdp(12858, 214373, 7);
		}

		public static string DisconnectedPeerNull()
		{
			return CachedStrings[12859] ?? rdp(12859, 214380, 7);
		}

		public static string PlayerPrefix()
		{
			return CachedStrings[12860] ?? rdp(12860, 214387, 7);
		}

		public static string PlayerLeftSuffix()
		{
			return CachedStrings[12861] ?? rdp(12861, 214394, 7);
		}

		public static string HostDisconnected()
		{
			return CachedStrings[12862] ?? rdp(12862, 214401, 7);
		}

		public static string DisconnectedTitle()
		{
			return CachedStrings[12863] ?? rdp(12863, 214408, 7);
		}

		public static string DisconnectedMessage()
		{
			return CachedStrings[12864] ?? rdp(12864, 214415, 7);
		}

		public static string ConnectionRequestPrefix()
		{
			return CachedStrings[12865] ?? rdp(12865, 214422, 7);
		}

		public static string NetworkErrorPrefix()
		{
			return CachedStrings[12866] ?? rdp(12866, 214429, 7);
		}

		public static string PacketFailedPrefix()
		{
			return CachedStrings[12867] ?? rdp(12867, 214436, 7);
		}

		public static string PacketFailedMiddle()
		{
			return CachedStrings[12868] ?? rdp(12868, 214443, 7);
		}

		public static string CooldownKey()
		{
			return CachedStrings[12869] ?? rdp(12869, 214450, 7);
		}

		public static string TierKey()
		{
			return CachedStrings[12870] ?? rdp(12870, 214457, 7);
		}

		public static string RangeKey()
		{
			return CachedStrings[12871] ?? rdp(12871, 214464, 7);
		}

		public static string DamageKey()
		{
			return CachedStrings[12872] ?? rdp(12872, 214471, 7);
		}

		public static string HealthKey()
		{
			return CachedStrings[12873] ?? rdp(12873, 214478, 7);
		}

		public static string ArmorKey()
		{
			return CachedStrings[12874] ?? rdp(12874, 214485, 7);
		}

		public static string BonusKey()
		{
			return CachedStrings[12875] ?? rdp(12875, 214492, 7);
		}

		public static string CoreTypeKey()
		{
			return CachedStrings[12876] ?? rdp(12876, 214499, 7);
		}

		public static string SpawnTypeKey()
		{
			return CachedStrings[12877] ?? rdp(12877, 214506, 7);
		}

		public static string GateTypeKey()
		{
			return CachedStrings[12878] ?? rdp(12878, 214513, 7);
		}

		public static string LobbyFullMessage()
		{
			return CachedStrings[12879] ?? rdp(12879, 214520, 7);
		}

		public static string GoldReceivedPrefix()
		{
			return CachedStrings[12880] ?? rdp(12880, 214527, 7);
		}

		public static string GoldReceivedSuffix()
		{
			return CachedStrings[12881] ?? rdp(12881, 214534, 7);
		}

		public static string TileIdsReceivedPrefix()
		{
			return CachedStrings[12882] ?? rdp(12882, 214541, 7);
		}

		public static string TileChunksExpectedPrefix()
		{
			return CachedStrings[12883] ?? rdp(12883, 214548, 7);
		}

		public static string TileChunksExpectedSuffix()
		{
			return CachedStrings[12884] ?? rdp(12884, 214555, 7);
		}

		public static string TileChunksCompletePrefix()
		{
			return CachedStrings[12885] ?? rdp(12885, 214562, 7);
		}

		public static string ChunkCountSeparator()
		{
			return CachedStrings[12886] ?? rdp(12886, 214569, 7);
		}

		public static string TileChunksCompleteSuffix()
		{
			return CachedStrings[12887] ?? rdp(12887, 214576, 7);
		}

		public static string DecorationsReceivedPrefix()
		{
			return CachedStrings[12888] ?? rdp(12888, 214583, 7);
		}

		public static string DecorationsReceivedSuffix()
		{
			return CachedStrings[12889] ?? rdp(12889, 214590, 7);
		}

		public static string PortalTypeKey()
		{
			return CachedStrings[12890] ?? rdp(12890, 214597, 7);
		}

		public static string AssignedIdPrefix()
		{
			return CachedStrings[12891] ?? rdp(12891, 214604, 7);
		}

		public static string HubModeMessage()
		{
			return CachedStrings[12892] ?? rdp(12892, 214611, 7);
		}

		public static string SentDecorationsSuffix()
		{
			return CachedStrings[12893] ?? rdp(12893, 214618, 7);
		}

		public static string HubModeSent()
		{
			return CachedStrings[12894] ?? rdp(12894, 214625, 7);
		}

		public static string DifficultySentPrefix()
		{
			return CachedStrings[12895] ?? rdp(12895, 214632, 7);
		}

		public static string DifficultySentSuffix()
		{
			return CachedStrings[12896] ?? rdp(12896, 214639, 7);
		}

		public static string MapEffectPrefix()
		{
			return CachedStrings[12897] ?? rdp(12897, 214646, 7);
		}

		public static string StrengthKey()
		{
			return CachedStrings[12898] ?? rdp(12898, 214653, 7);
		}

		public static string SlowKey()
		{
			return CachedStrings[12899] ?? rdp(12899, 214660, 7);
		}

		public static string HalveKey()
		{
			return CachedStrings[12900] ?? rdp(12900, 214667, 7);
		}

		public static string BioKey()
		{
			return CachedStrings[12901] ?? rdp(12901, 214674, 7);
		}

		public static string StunKey()
		{
			return CachedStrings[12902] ?? rdp(12902, 214681, 7);
		}

		public static string ParalysisKey()
		{
			return CachedStrings[12903] ?? rdp(12903, 214688, 7);
		}

		public static string RainKey()
		{
			return CachedStrings[12904] ?? rdp(12904, 214695, 7);
		}

		public static string StormKey()
		{
			return CachedStrings[12905] ?? rdp(12905, 214702, 7);
		}

		public static string SpectreKey()
		{
			return CachedStrings[12906] ?? rdp(12906, 214709, 7);
		}

		public static string WraithKey()
		{
			return CachedStrings[12907] ?? rdp(12907, 214716, 7);
		}

		public static string DarkWraithKey()
		{
			return CachedStrings[12908] ?? rdp(12908, 214723, 7);
		}

		public static string RageKey()
		{
			return CachedStrings[12909] ?? rdp(12909, 214730, 7);
		}

		public static string AntiMagicKey()
		{
			return CachedStrings[12910] ?? rdp(12910, 214737, 7);
		}

		public static string BrazenKey()
		{
			return CachedStrings[12911] ?? rdp(12911, 214744, 7);
		}

		public static string BlazeKey()
		{
			return CachedStrings[12912] ?? rdp(12912, 214751, 7);
		}

		public static string IlluminateKey()
		{
			return CachedStrings[12913] ?? rdp(12913, 214758, 7);
		}

		public static string MeekKey()
		{
			return CachedStrings[12914] ?? rdp(12914, 214765, 7);
		}

		public static string StoneKey()
		{
			return CachedStrings[12915] ?? rdp(12915, 214772, 7);
		}

		public static string CharKey()
		{
			return CachedStrings[12916] ?? rdp(12916, 214779, 7);
		}

		public static string MaulKey()
		{
			return CachedStrings[12917] ?? rdp(12917, 214786, 7);
		}

		public static string HushKey()
		{
			return CachedStrings[12918] ?? rdp(12918, 214793, 7);
		}

		public static string CurseKey()
		{
			return CachedStrings[12919] ?? rdp(12919, 214800, 7);
		}

		public static string BaseArmorKey()
		{
			return CachedStrings[12920] ?? rdp(12920, 214807, 7);
		}

		public static string CounterKey()
		{
			return CachedStrings[12921] ?? rdp(12921, 214814, 7);
		}

		public static string BonusBuildingType()
		{
			return CachedStrings[12922] ?? rdp(12922, 214821, 7);
		}

		public static string ShotsKey()
		{
			return CachedStrings[12923] ?? rdp(12923, 214828, 7);
		}

		public static string MaxLevelKey()
		{
			return CachedStrings[12924] ?? rdp(12924, 214835, 7);
		}

		public static string ResettableTypeKey()
		{
			return CachedStrings[12925] ?? rdp(12925, 214842, 7);
		}

		public static string axr()
		{
			return CachedStrings[12926] ?? rdp(12926, 214849, 7);
		}

		public static string auE()
		{
			return CachedStrings[12927] ?? rdp(12927, 214856, 7);
		}

		public static string aub()
		{
			return CachedStrings[12928] ?? rdp(12928, 214863, 7);
		}

		public static string axS()
		{
			return CachedStrings[12929] ?? rdp(12929, 214870, 7);
		}

		public static string axs()
		{
			return CachedStrings[12930] ?? rdp(12930, 214877, 7);
		}

		public static string auA()
		{
			return CachedStrings[12931] ?? rdp(12931, 214884, 7);
		}

		public static string auB()
		{
			return CachedStrings[12932] ?? rdp(12932, 214891, 7);
		}

		public static string auc()
		{
			return CachedStrings[12933] ?? rdp(12933, 214898, 7);
		}

		public static string auC()
		{
			return CachedStrings[12934] ?? rdp(12934, 214905, 7);
		}

		public static string auD()
		{
			return CachedStrings[12935] ?? rdp(12935, 214912, 7);
		}

		public static string aud()
		{
			return CachedStrings[12936] ?? rdp(12936, 214919, 7);
		}

		public static string aue()
		{
			return CachedStrings[12937] ?? rdp(12937, 214926, 7);
		}

		public static string auF()
		{
			return CachedStrings[12938] ?? rdp(12938, 214933, 7);
		}

		public static string auf()
		{
			return CachedStrings[12939] ?? rdp(12939, 214940, 7);
		}

		public static string auG()
		{
			return CachedStrings[12940] ?? rdp(12940, 214947, 7);
		}

		public static string aug()
		{
			return CachedStrings[12941] ?? rdp(12941, 214954, 7);
		}

		public static string auH()
		{
			return CachedStrings[12942] ?? rdp(12942, 214961, 7);
		}

		public static string auh()
		{
			return CachedStrings[12943] ?? rdp(12943, 214968, 7);
		}

		public static string auI()
		{
			return CachedStrings[12944] ?? rdp(12944, 214975, 7);
		}

		public static string aui()
		{
			return CachedStrings[12945] ?? rdp(12945, 214982, 7);
		}

		public static string auJ()
		{
			return CachedStrings[12946] ?? rdp(12946, 214989, 7);
		}

		public static string auj()
		{
			return CachedStrings[12947] ?? rdp(12947, 214996, 7);
		}

		public static string auK()
		{
			return CachedStrings[12948] ?? rdp(12948, 215003, 7);
		}

		public static string auk()
		{
			return CachedStrings[12949] ?? rdp(12949, 215010, 7);
		}

		public static string auL()
		{
			return CachedStrings[12950] ?? rdp(12950, 215017, 7);
		}

		public static string aul()
		{
			return CachedStrings[12951] ?? rdp(12951, 215024, 7);
		}

		public static string auM()
		{
			return CachedStrings[12952] ?? rdp(12952, 215031, 7);
		}

		public static string aum()
		{
			return CachedStrings[12953] ?? rdp(12953, 215038, 7);
		}

		public static string auN()
		{
			return CachedStrings[12954] ?? rdp(12954, 215045, 7);
		}

		public static string aun()
		{
			return CachedStrings[12955] ?? rdp(12955, 215052, 7);
		}

		public static string auO()
		{
			return CachedStrings[12956] ?? rdp(12956, 215059, 7);
		}

		public static string auo()
		{
			return CachedStrings[12957] ?? rdp(12957, 215066, 7);
		}

		public static string aup()
		{
			return CachedStrings[12958] ?? rdp(12958, 215073, 7);
		}

		public static string auQ()
		{
			return CachedStrings[12959] ?? rdp(12959, 215080, 7);
		}

		public static string auq()
		{
			return CachedStrings[12960] ?? rdp(12960, 215087, 7);
		}

		public static string auR()
		{
			return CachedStrings[12961] ?? rdp(12961, 215094, 7);
		}

		public static string auT()
		{
			return CachedStrings[12962] ?? rdp(12962, 215101, 7);
		}

		public static string auU()
		{
			return CachedStrings[12963] ?? rdp(12963, 215108, 7);
		}

		public static string auv()
		{
			return CachedStrings[12964] ?? rdp(12964, 215115, 7);
		}

		public static string auV()
		{
			return CachedStrings[12965] ?? rdp(12965, 215122, 7);
		}

		public static string aEf()
		{
			return CachedStrings[12966] ?? rdp(12966, 215129, 7);
		}

		public static string auX()
		{
			return CachedStrings[12967] ?? rdp(12967, 215136, 7);
		}

		public static string aux()
		{
			return CachedStrings[12968] ?? rdp(12968, 215143, 7);
		}

		public static string auY()
		{
			return CachedStrings[12969] ?? rdp(12969, 215150, 7);
		}

		public static string auy()
		{
			return CachedStrings[12970] ?? rdp(12970, 215157, 7);
		}

		public static string auZ()
		{
			return CachedStrings[12971] ?? rdp(12971, 215164, 7);
		}

		public static string auz()
		{
			return CachedStrings[12972] ?? rdp(12972, 215171, 7);
		}

		public static string aVA()
		{
			return CachedStrings[12973] ?? rdp(12973, 215178, 7);
		}

		public static string aVa()
		{
			return CachedStrings[12974] ?? rdp(12974, 215185, 7);
		}

		public static string aVB()
		{
			return CachedStrings[12975] ?? rdp(12975, 215192, 7);
		}

		public static string aVb()
		{
			return CachedStrings[12976] ?? rdp(12976, 215199, 7);
		}

		public static string aVC()
		{
			return CachedStrings[12977] ?? rdp(12977, 215206, 7);
		}

		public static string aVc()
		{
			return CachedStrings[12978] ?? rdp(12978, 215213, 7);
		}

		public static string aVD()
		{
			return CachedStrings[12979] ?? rdp(12979, 215220, 7);
		}

		public static string aVd()
		{
			return CachedStrings[12980] ?? rdp(12980, 215227, 7);
		}

		public static string aVE()
		{
			return CachedStrings[12981] ?? rdp(12981, 215234, 7);
		}

		public static string aVe()
		{
			return CachedStrings[12982] ?? rdp(12982, 215241, 7);
		}

		public static string aVF()
		{
			return CachedStrings[12983] ?? rdp(12983, 215248, 7);
		}

		public static string aVf()
		{
			return CachedStrings[12984] ?? rdp(12984, 215255, 7);
		}

		public static string aVG()
		{
			return CachedStrings[12985] ?? rdp(12985, 215262, 7);
		}

		public static string aVg()
		{
			return CachedStrings[12986] ?? rdp(12986, 215269, 7);
		}

		public static string aVH()
		{
			return CachedStrings[12987] ?? rdp(12987, 215276, 7);
		}

		public static string aVh()
		{
			return CachedStrings[12988] ?? rdp(12988, 215283, 7);
		}

		public static string aVI()
		{
			return CachedStrings[12989] ?? rdp(12989, 215290, 7);
		}

		public static string aVi()
		{
			return CachedStrings[12990] ?? rdp(12990, 215297, 7);
		}

		public static string aVJ()
		{
			return CachedStrings[12991] ?? rdp(12991, 215304, 7);
		}

		public static string aVj()
		{
			return CachedStrings[12992] ?? rdp(12992, 215311, 7);
		}

		public static string aVK()
		{
			return CachedStrings[12993] ?? rdp(12993, 215318, 7);
		}

		public static string aVk()
		{
			return CachedStrings[12994] ?? rdp(12994, 215325, 7);
		}

		public static string aVQ()
		{
			return CachedStrings[12995] ?? rdp(12995, 215332, 7);
		}

		public static string aVq()
		{
			return CachedStrings[12996] ?? rdp(12996, 215339, 7);
		}

		public static string aVL()
		{
			return CachedStrings[12997] ?? rdp(12997, 215346, 7);
		}

		public static string aVl()
		{
			return CachedStrings[12998] ?? rdp(12998, 215353, 7);
		}

		public static string aVo()
		{
			return CachedStrings[12999] ?? rdp(12999, 215360, 7);
		}

		public static string aVR()
		{
			return CachedStrings[13000] ?? rdp(13000, 215367, 7);
		}

		public static string aVr()
		{
			return CachedStrings[13001] ?? rdp(13001, 215374, 7);
		}

		public static string aVS()
		{
			return CachedStrings[13002] ?? rdp(13002, 215381, 7);
		}

		public static string ConsumableEquivalentLabel()
		{
			return CachedStrings[13003] ?? rdp(13003, 215388, 7);
		}

		public static string TryItAgainLabel()
		{
			return CachedStrings[13004] ?? rdp(13004, 215395, 7);
		}

		public static string CashMonetaryLoyalty()
		{
			return CachedStrings[13005] ?? rdp(13005, 215402, 7);
		}

		public static string LordChoiceGoldFixed()
		{
			return CachedStrings[13006] ?? rdp(13006, 215409, 7);
		}

		public static string EthanolMoneyLabel()
		{
			return CachedStrings[13007] ?? rdp(13007, 215416, 7);
		}

		public static string LordChoiceGoldScaled()
		{
			return CachedStrings[13008] ?? rdp(13008, 215423, 7);
		}

		public static string MajordomoFamilyLabel()
		{
			return CachedStrings[13009] ?? rdp(13009, 215430, 7);
		}

		public static string DamageTakenMultiplierExtraLabel()
		{
			return CachedStrings[13010] ?? rdp(13010, 215437, 7);
		}

		public static string FlensingGuardianLabel()
		{
			return CachedStrings[13011] ?? rdp(13011, 215444, 7);
		}

		public static string DrainHpPerSecondLabel()
		{
			return CachedStrings[13012] ?? rdp(13012, 215451, 7);
		}

		public static string PariahLabel()
		{
			return CachedStrings[13013] ?? rdp(13013, 215458, 7);
		}

		public static string LoseTalentEquivalentLabel()
		{
			return CachedStrings[13014] ?? rdp(13014, 215465, 7);
		}

		public static string PariahOptOutPrefix()
		{
			return CachedStrings[13015] ?? rdp(13015, 215472, 7);
		}

		public static string GrantedItemPrefix()
		{
			return CachedStrings[13016] ?? rdp(13016, 215479, 7);
		}

		public static string GrantedFromLabel()
		{
			return CachedStrings[13017] ?? rdp(13017, 215486, 7);
		}

		public static string GrantedTraitLabel()
		{
			return CachedStrings[13018] ?? rdp(13018, 215493, 7);
		}

		public static string GrantedItemSuffix()
		{
			return CachedStrings[13019] ?? rdp(13019, 215500, 7);
		}

		public static string PariahHeader()
		{
			return CachedStrings[13020] ?? rdp(13020, 215507, 7);
		}

		public static string PariahOptOutHeader()
		{
			return CachedStrings[13021] ?? rdp(13021, 215514, 7);
		}

		public static string LordChoiceHeader()
		{
			return CachedStrings[13022] ?? rdp(13022, 215521, 7);
		}

		public static string PariahSub()
		{
			return CachedStrings[13023] ?? rdp(13023, 215528, 7);
		}

		public static string PariahOptOutSub()
		{
			return CachedStrings[13024] ?? rdp(13024, 215535, 7);
		}

		public static string ChooseNowSub()
		{
			return CachedStrings[13025] ?? rdp(13025, 215542, 7);
		}

		public static string SelectColumnsInOrderSuffix()
		{
			return CachedStrings[13026] ?? rdp(13026, 215549, 7);
		}

		public static string ColumnSubSeparator()
		{
			return CachedStrings[13027] ?? rdp(13027, 215556, 7);
		}

		public static string OfLabel()
		{
			return CachedStrings[13028] ?? rdp(13028, 215563, 7);
		}

		public static string InputLockSeconds()
		{
			return CachedStrings[13029] ?? rdp(13029, 215570, 7);
		}

		public static string CountdownSecondsFormat()
		{
			return CachedStrings[13030] ?? rdp(13030, 215577, 7);
		}

		public static string SecSuffix()
		{
			return CachedStrings[13031] ?? rdp(13031, 215584, 7);
		}

		public static string LevelUpFooterHint()
		{
			return CachedStrings[13032] ?? rdp(13032, 215591, 7);
		}

		public static string ChooseItemHeader()
		{
			return CachedStrings[13033] ?? rdp(13033, 215598, 7);
		}

		public static string SelectItemPrompt()
		{
			return CachedStrings[13034] ?? rdp(13034, 215605, 7);
		}

		public static string DialogWordEmpty()
		{
			return CachedStrings[13035] ?? rdp(13035, 215612, 7);
		}

		public static string DialogWordSeparator()
		{
			return CachedStrings[13036] ?? rdp(13036, 215619, 7);
		}

		public static string aTe()
		{
			return CachedStrings[13037] ?? rdp(13037, 215626, 7);
		}

		public static string aTF()
		{
			return CachedStrings[13038] ?? rdp(13038, 215633, 7);
		}

		public static string aTf()
		{
			return CachedStrings[13039] ?? rdp(13039, 215640, 7);
		}

		public static string aTG()
		{
			return CachedStrings[13040] ?? rdp(13040, 215647, 7);
		}

		public static string aTg()
		{
			return CachedStrings[13041] ?? rdp(13041, 215654, 7);
		}

		public static string aTH()
		{
			return CachedStrings[13042] ?? rdp(13042, 215661, 7);
		}

		public static string aTh()
		{
			return CachedStrings[13043] ?? rdp(13043, 215668, 7);
		}

		public static string aTI()
		{
			return CachedStrings[13044] ?? rdp(13044, 215675, 7);
		}

		public static string aTi()
		{
			return CachedStrings[13045] ?? rdp(13045, 215682, 7);
		}

		public static string aTJ()
		{
			return CachedStrings[13046] ?? rdp(13046, 215689, 7);
		}

		public static string aTj()
		{
			return CachedStrings[13047] ?? rdp(13047, 215696, 7);
		}

		public static string aTK()
		{
			return CachedStrings[13048] ?? rdp(13048, 215703, 7);
		}

		public static string aTk()
		{
			return CachedStrings[13049] ?? rdp(13049, 215710, 7);
		}

		public static string aTL()
		{
			return CachedStrings[13050] ?? rdp(13050, 215717, 7);
		}

		public static string aTl()
		{
			return CachedStrings[13051] ?? rdp(13051, 215724, 7);
		}

		public static string aTM()
		{
			return CachedStrings[13052] ?? rdp(13052, 215731, 7);
		}

		public static string aTm()
		{
			return CachedStrings[13053] ?? rdp(13053, 215738, 7);
		}

		public static string aTN()
		{
			return CachedStrings[13054] ?? rdp(13054, 215745, 7);
		}

		public static string aTn()
		{
			return CachedStrings[13055] ?? rdp(13055, 215752, 7);
		}

		public static string aTO()
		{
			return CachedStrings[13056] ?? rdp(13056, 215759, 7);
		}

		public static string aTo()
		{
			return CachedStrings[13057] ?? rdp(13057, 215766, 7);
		}

		public static string aTP()
		{
			return CachedStrings[13058] ?? rdp(13058, 215773, 7);
		}

		public static string aTp()
		{
			return CachedStrings[13059] ?? rdp(13059, 215780, 7);
		}

		public static string aTQ()
		{
			return CachedStrings[13060] ?? rdp(13060, 215787, 7);
		}

		public static string aTq()
		{
			return CachedStrings[13061] ?? rdp(13061, 215794, 7);
		}

		public static string aTR()
		{
			return CachedStrings[13062] ?? rdp(13062, 215801, 7);
		}

		public static string aTr()
		{
			return CachedStrings[13063] ?? rdp(13063, 215808, 7);
		}

		public static string aTS()
		{
			return CachedStrings[13064] ?? rdp(13064, 215815, 7);
		}

		public static string aTs()
		{
			return CachedStrings[13065] ?? rdp(13065, 215822, 7);
		}

		public static string aTT()
		{
			return CachedStrings[13066] ?? rdp(13066, 215829, 7);
		}

		public static string aTt()
		{
			return CachedStrings[13067] ?? rdp(13067, 215836, 7);
		}

		public static string aTU()
		{
			return CachedStrings[13068] ?? rdp(13068, 215843, 7);
		}

		public static string aTu()
		{
			return CachedStrings[13069] ?? rdp(13069, 215850, 7);
		}

		public static string aTV()
		{
			return CachedStrings[13070] ?? rdp(13070, 215857, 7);
		}

		public static string aTv()
		{
			return CachedStrings[13071] ?? rdp(13071, 215864, 7);
		}

		public static string aTW()
		{
			return CachedStrings[13072] ?? rdp(13072, 215871, 7);
		}

		public static string aTw()
		{
			return CachedStrings[13073] ?? rdp(13073, 215878, 7);
		}

		public static string aTX()
		{
			return CachedStrings[13074] ?? rdp(13074, 215885, 7);
		}

		public static string aTx()
		{
			return CachedStrings[13075] ?? rdp(13075, 215892, 7);
		}

		public static string aTY()
		{
			return CachedStrings[13076] ?? rdp(13076, 215899, 7);
		}

		public static string aTy()
		{
			return CachedStrings[13077] ?? rdp(13077, 215906, 7);
		}

		public static string aTZ()
		{
			return CachedStrings[13078] ?? rdp(13078, 215913, 7);
		}

		public static string asl()
		{
			return CachedStrings[13079] ?? rdp(13079, 215920, 7);
		}

		public static string asM()
		{
			return CachedStrings[13080] ?? rdp(13080, 215927, 7);
		}

		public static string asm()
		{
			return CachedStrings[13081] ?? rdp(13081, 215934, 7);
		}

		public static string asN()
		{
			return CachedStrings[13082] ?? rdp(13082, 215941, 7);
		}

		public static string asn()
		{
			return CachedStrings[13083] ?? rdp(13083, 215948, 7);
		}

		public static string asO()
		{
			return CachedStrings[13084] ?? rdp(13084, 215955, 7);
		}

		public static string aso()
		{
			return CachedStrings[13085] ?? rdp(13085, 215962, 7);
		}

		public static string asP()
		{
			return CachedStrings[13086] ?? rdp(13086, 215969, 7);
		}

		public static string asp()
		{
			return CachedStrings[13087] ?? rdp(13087, 215976, 7);
		}

		public static string asQ()
		{
			return CachedStrings[13088] ?? rdp(13088, 215983, 7);
		}

		public static string asq()
		{
			return CachedStrings[13089] ?? rdp(13089, 215990, 7);
		}

		public static string asR()
		{
			return CachedStrings[13090] ?? rdp(13090, 215997, 7);
		}

		public static string asr()
		{
			return CachedStrings[13091] ?? rdp(13091, 216004, 7);
		}

		public static string asS()
		{
			return CachedStrings[13092] ?? rdp(13092, 216011, 7);
		}

		public static string ass()
		{
			return CachedStrings[13093] ?? rdp(13093, 216018, 7);
		}

		public static string asT()
		{
			return CachedStrings[13094] ?? rdp(13094, 216025, 7);
		}

		public static string ast()
		{
			return CachedStrings[13095] ?? rdp(13095, 216032, 7);
		}

		public static string asU()
		{
			return CachedStrings[13096] ?? rdp(13096, 216039, 7);
		}

		public static string asu()
		{
			return CachedStrings[13097] ?? rdp(13097, 216046, 7);
		}

		public static string asV()
		{
			return CachedStrings[13098] ?? rdp(13098, 216053, 7);
		}

		public static string asv()
		{
			return CachedStrings[13099] ?? rdp(13099, 216060, 7);
		}

		public static string asW()
		{
			return CachedStrings[13100] ?? rdp(13100, 216067, 7);
		}

		public static string asw()
		{
			return CachedStrings[13101] ?? rdp(13101, 216074, 7);
		}

		public static string asX()
		{
			return CachedStrings[13102] ?? rdp(13102, 216081, 7);
		}

		public static string asx()
		{
			return CachedStrings[13103] ?? rdp(13103, 216088, 7);
		}

		public static string asY()
		{
			return CachedStrings[13104] ?? rdp(13104, 216095, 7);
		}

		public static string asy()
		{
			return CachedStrings[13105] ?? rdp(13105, 216102, 7);
		}

		public static string asZ()
		{
			return CachedStrings[13106] ?? rdp(13106, 216109, 7);
		}

		public static string asz()
		{
			return CachedStrings[13107] ?? rdp(13107, 216116, 7);
		}

		public static string aTA()
		{
			return CachedStrings[13108] ?? rdp(13108, 216123, 7);
		}

		public static string aTa()
		{
			return CachedStrings[13109] ?? rdp(13109, 216130, 7);
		}

		public static string aTB()
		{
			return CachedStrings[13110] ?? rdp(13110, 216137, 7);
		}

		public static string aTb()
		{
			return CachedStrings[13111] ?? rdp(13111, 216144, 7);
		}

		public static string aTC()
		{
			return CachedStrings[13112] ?? rdp(13112, 216151, 7);
		}

		public static string aTc()
		{
			return CachedStrings[13113] ?? rdp(13113, 216158, 7);
		}

		public static string aTD()
		{
			return CachedStrings[13114] ?? rdp(13114, 216165, 7);
		}

		public static string aTd()
		{
			return CachedStrings[13115] ?? rdp(13115, 216172, 7);
		}

		public static string aTE()
		{
			return CachedStrings[13116] ?? rdp(13116, 216179, 7);
		}

		public static string aym()
		{
			return CachedStrings[13117] ?? rdp(13117, 216186, 7);
		}

		public static string ayN()
		{
			return CachedStrings[13118] ?? rdp(13118, 216193, 7);
		}

		public static string ayn()
		{
			return CachedStrings[13119] ?? rdp(13119, 216200, 7);
		}

		public static string ayO()
		{
			return CachedStrings[13120] ?? rdp(13120, 216207, 7);
		}

		public static string ayo()
		{
			return CachedStrings[13121] ?? rdp(13121, 216214, 7);
		}

		public static string axU()
		{
			return CachedStrings[13122] ?? rdp(13122, 216221, 7);
		}

		public static string axt()
		{
			return CachedStrings[13123] ?? rdp(13123, 216228, 7);
		}

		public static string axW()
		{
			return CachedStrings[13124] ?? rdp(13124, 216235, 7);
		}

		public static string axv()
		{
			return CachedStrings[13125] ?? rdp(13125, 216242, 7);
		}

		public static string awp()
		{
			return CachedStrings[13126] ?? rdp(13126, 216249, 7);
		}

		public static string axw()
		{
			return CachedStrings[13127] ?? rdp(13127, 216256, 7);
		}

		public static string axX()
		{
			return CachedStrings[13128] ?? rdp(13128, 216263, 7);
		}

		public static string axx()
		{
			return CachedStrings[13129] ?? rdp(13129, 216270, 7);
		}

		public static string axY()
		{
			return CachedStrings[13130] ?? rdp(13130, 216277, 7);
		}

		public static string axy()
		{
			return CachedStrings[13131] ?? rdp(13131, 216284, 7);
		}

		public static string axZ()
		{
			return CachedStrings[13132] ?? rdp(13132, 216291, 7);
		}

		public static string axz()
		{
			return CachedStrings[13133] ?? rdp(13133, 216298, 7);
		}

		public static string aYA()
		{
			return CachedStrings[13134] ?? rdp(13134, 216305, 7);
		}

		public static string aYa()
		{
			return CachedStrings[13135] ?? rdp(13135, 216312, 7);
		}

		public static string aYB()
		{
			return CachedStrings[13136] ?? rdp(13136, 216319, 7);
		}

		public static string aYb()
		{
			return CachedStrings[13137] ?? rdp(13137, 216326, 7);
		}

		public static string aYC()
		{
			return CachedStrings[13138] ?? rdp(13138, 216333, 7);
		}

		public static string aYe()
		{
			return CachedStrings[13139] ?? rdp(13139, 216340, 7);
		}

		public static string aYE()
		{
			return CachedStrings[13140] ?? rdp(13140, 216347, 7);
		}

		public static string aYd()
		{
			return CachedStrings[13141] ?? rdp(13141, 216354, 7);
		}

		public static string aYD()
		{
			return CachedStrings[13142] ?? rdp(13142, 216361, 7);
		}

		public static string aYf()
		{
			return CachedStrings[13143] ?? rdp(13143, 216368, 7);
		}

		public static string aYG()
		{
			return CachedStrings[13144] ?? rdp(13144, 216375, 7);
		}

		public static string aYg()
		{
			return CachedStrings[13145] ?? rdp(13145, 216382, 7);
		}

		public static string aYH()
		{
			return CachedStrings[13146] ?? rdp(13146, 216389, 7);
		}

		public static string aYh()
		{
			return CachedStrings[13147] ?? rdp(13147, 216396, 7);
		}

		public static string Jp()
		{
			return CachedStrings[13148] ?? rdp(13148, 216403, 7);
		}

		public static string aYJ()
		{
			return CachedStrings[13149] ?? rdp(13149, 216410, 7);
		}

		public static string aYj()
		{
			return CachedStrings[13150] ?? rdp(13150, 216417, 7);
		}

		public static string aYK()
		{
			return CachedStrings[13151] ?? rdp(13151, 216424, 7);
		}

		public static string aYk()
		{
			return CachedStrings[13152] ?? rdp(13152, 216431, 7);
		}

		public static string aYL()
		{
			return CachedStrings[13153] ?? rdp(13153, 216438, 7);
		}

		public static string aYl()
		{
			return CachedStrings[13154] ?? rdp(13154, 216445, 7);
		}

		public static string aYM()
		{
			return CachedStrings[13155] ?? rdp(13155, 216452, 7);
		}

		public static string aYm()
		{
			return CachedStrings[13156] ?? rdp(13156, 216459, 7);
		}

		public static string aYN()
		{
			return CachedStrings[13157] ?? rdp(13157, 216466, 7);
		}

		public static string aYn()
		{
			return CachedStrings[13158] ?? rdp(13158, 216473, 7);
		}

		public static string aYO()
		{
			return CachedStrings[13159] ?? rdp(13159, 216480, 7);
		}

		public static string aYo()
		{
			return CachedStrings[13160] ?? rdp(13160, 216487, 7);
		}

		public static string aYP()
		{
			return CachedStrings[13161] ?? rdp(13161, 216494, 7);
		}

		public static string aYp()
		{
			return CachedStrings[13162] ?? rdp(13162, 216501, 7);
		}

		public static string aYQ()
		{
			return CachedStrings[13163] ?? rdp(13163, 216508, 7);
		}

		public static string aYq()
		{
			return CachedStrings[13164] ?? rdp(13164, 216515, 7);
		}

		public static string aYR()
		{
			return CachedStrings[13165] ?? rdp(13165, 216522, 7);
		}

		public static string aWY()
		{
			return CachedStrings[13166] ?? rdp(13166, 216529, 7);
		}

		public static string aYs()
		{
			return CachedStrings[13167] ?? rdp(13167, 216536, 7);
		}

		public static string aYS()
		{
			return CachedStrings[13168] ?? rdp(13168, 216543, 7);
		}

		public static string aYr()
		{
			return CachedStrings[13169] ?? rdp(13169, 216550, 7);
		}

		public static string aYT()
		{
			return CachedStrings[13170] ?? rdp(13170, 216557, 7);
		}

		public static string aYt()
		{
			return CachedStrings[13171] ?? rdp(13171, 216564, 7);
		}

		public static string aYu()
		{
			return CachedStrings[13172] ?? rdp(13172, 216571, 7);
		}

		public static string aYv()
		{
			return CachedStrings[13173] ?? rdp(13173, 216578, 7);
		}

		public static string aYx()
		{
			return CachedStrings[13174] ?? rdp(13174, 216585, 7);
		}

		public static string aYX()
		{
			return CachedStrings[13175] ?? rdp(13175, 216592, 7);
		}

		public static string aYY()
		{
			return CachedStrings[13176] ?? rdp(13176, 216599, 7);
		}

		public static string aYy()
		{
			return CachedStrings[13177] ?? rdp(13177, 216606, 7);
		}

		public static string aYZ()
		{
			return CachedStrings[13178] ?? rdp(13178, 216613, 7);
		}

		public static string aYz()
		{
			return CachedStrings[13179] ?? rdp(13179, 216620, 7);
		}

		public static string ayA()
		{
			return CachedStrings[13180] ?? rdp(13180, 216627, 7);
		}

		public static string aya()
		{
			return CachedStrings[13181] ?? rdp(13181, 216634, 7);
		}

		public static string ayB()
		{
			return CachedStrings[13182] ?? rdp(13182, 216641, 7);
		}

		public static string ayb()
		{
			return CachedStrings[13183] ?? rdp(13183, 216648, 7);
		}

		public static string ayC()
		{
			return CachedStrings[13184] ?? rdp(13184, 216655, 7);
		}

		public static string ayc()
		{
			return CachedStrings[13185] ?? rdp(13185, 216662, 7);
		}

		public static string ayD()
		{
			return CachedStrings[13186] ?? rdp(13186, 216669, 7);
		}

		public static string ayd()
		{
			return CachedStrings[13187] ?? rdp(13187, 216676, 7);
		}

		public static string ayE()
		{
			return CachedStrings[13188] ?? rdp(13188, 216683, 7);
		}

		public static string aye()
		{
			return CachedStrings[13189] ?? rdp(13189, 216690, 7);
		}

		public static string ayF()
		{
			return CachedStrings[13190] ?? rdp(13190, 216697, 7);
		}

		public static string ayf()
		{
			return CachedStrings[13191] ?? rdp(13191, 216704, 7);
		}

		public static string ayG()
		{
			return CachedStrings[13192] ?? rdp(13192, 216711, 7);
		}

		public static string ayg()
		{
			return CachedStrings[13193] ?? rdp(13193, 216718, 7);
		}

		public static string ayH()
		{
			return CachedStrings[13194] ?? rdp(13194, 216725, 7);
		}

		public static string ayh()
		{
			return CachedStrings[13195] ?? rdp(13195, 216732, 7);
		}

		public static string ayI()
		{
			return CachedStrings[13196] ?? rdp(13196, 216739, 7);
		}

		public static string aWS()
		{
			return CachedStrings[13197] ?? rdp(13197, 216746, 7);
		}

		public static string aWs()
		{
			return CachedStrings[13198] ?? rdp(13198, 216753, 7);
		}

		public static string aWT()
		{
			return CachedStrings[13199] ?? rdp(13199, 216760, 7);
		}

		public static string aWU()
		{
			return CachedStrings[13200] ?? rdp(13200, 216767, 7);
		}

		public static string aWt()
		{
			return CachedStrings[13201] ?? rdp(13201, 216774, 7);
		}

		public static string aWu()
		{
			return CachedStrings[13202] ?? rdp(13202, 216781, 7);
		}

		public static string aWV()
		{
			return CachedStrings[13203] ?? rdp(13203, 216788, 7);
		}

		public static string aWv()
		{
			return CachedStrings[13204] ?? rdp(13204, 216795, 7);
		}

		public static string aWW()
		{
			return CachedStrings[13205] ?? rdp(13205, 216802, 7);
		}

		public static string aWw()
		{
			return CachedStrings[13206] ?? rdp(13206, 216809, 7);
		}

		public static string aWX()
		{
			return CachedStrings[13207] ?? rdp(13207, 216816, 7);
		}

		public static string aWx()
		{
			return CachedStrings[13208] ?? rdp(13208, 216823, 7);
		}

		public static string aWy()
		{
			return CachedStrings[13209] ?? rdp(13209, 216830, 7);
		}

		public static string aWZ()
		{
			return CachedStrings[13210] ?? rdp(13210, 216837, 7);
		}

		public static string awA()
		{
			return CachedStrings[13211] ?? rdp(13211, 216844, 7);
		}

		public static string aWz()
		{
			return CachedStrings[13212] ?? rdp(13212, 216851, 7);
		}

		public static string awa()
		{
			return CachedStrings[13213] ?? rdp(13213, 216858, 7);
		}

		public static string awB()
		{
			return CachedStrings[13214] ?? rdp(13214, 216865, 7);
		}

		public static string awE()
		{
			return CachedStrings[13215] ?? rdp(13215, 216872, 7);
		}

		public static string awe()
		{
			return CachedStrings[13216] ?? rdp(13216, 216879, 7);
		}

		public static string awF()
		{
			return CachedStrings[13217] ?? rdp(13217, 216886, 7);
		}

		public static string DesktopArgument()
		{
			return CachedStrings[13218] ?? rdp(13218, 216893, 7);
		}

		public static string StyleName()
		{
			return CachedStrings[13219] ?? rdp(13219, 216900, 7);
		}

		public static string MenuTitle()
		{
			return CachedStrings[13220] ?? rdp(13220, 216907, 7);
		}

		public static string UpgradesTitle()
		{
			return CachedStrings[13221] ?? rdp(13221, 216914, 7);
		}

		public static string UpgradeCostPrefix()
		{
			return CachedStrings[13222] ?? rdp(13222, 216921, 7);
		}

		public static string UpgradeCostSuffix()
		{
			return CachedStrings[13223] ?? rdp(13223, 216928, 7);
		}

		public static string AttackUpgradeLabel()
		{
			return CachedStrings[13224] ?? rdp(13224, 216935, 7);
		}

		public static string DefenseUpgradeLabel()
		{
			return CachedStrings[13225] ?? rdp(13225, 216942, 7);
		}

		public static string SpeedUpgradeLabel()
		{
			return CachedStrings[13226] ?? rdp(13226, 216949, 7);
		}

		public static string RangeUpgradeLabel()
		{
			return CachedStrings[13227] ?? rdp(13227, 216956, 7);
		}

		public static string LuckUpgradeLabel()
		{
			return CachedStrings[13228] ?? rdp(13228, 216963, 7);
		}

		public static string NoHeroMessage()
		{
			return CachedStrings[13229] ?? rdp(13229, 216970, 7);
		}

		public static string NotEnoughRankMessage()
		{
			return CachedStrings[13230] ?? rdp(13230, 216977, 7);
		}

		public static string RangeMaxedMessage()
		{
			return CachedStrings[13231] ?? rdp(13231, 216984, 7);
		}

		public static string LuckMaxedMessage()
		{
			return CachedStrings[13232] ?? rdp(13232, 216991, 7);
		}

		public static string Monster1Name()
		{
			return CachedStrings[13233] ?? rdp(13233, 216998, 7);
		}

		public static string Monster1Description()
		{
			return CachedStrings[13234] ?? rdp(13234, 217005, 7);
		}

		public static string Monster2Name()
		{
			return CachedStrings[13235] ?? rdp(13235, 217012, 7);
		}

		public static string Monster2Description()
		{
			return CachedStrings[13236] ?? rdp(13236, 217019, 7);
		}

		public static string Monster3Name()
		{
			return CachedStrings[13237] ?? rdp(13237, 217026, 7);
		}

		public static string Monster3Description()
		{
			return CachedStrings[13238] ?? rdp(13238, 217033, 7);
		}

		public static string UnknownMonsterName()
		{
			return CachedStrings[13239] ?? rdp(13239, 217040, 7);
		}

		public static string Monster4Description()
		{
			return CachedStrings[13240] ?? rdp(13240, 217047, 7);
		}

		public static string Monster5Description()
		{
			return CachedStrings[13241] ?? rdp(13241, 217054, 7);
		}

		public static string Monster6Description()
		{
			return CachedStrings[13242] ?? rdp(13242, 217061, 7);
		}

		public static string Monster7Description()
		{
			return CachedStrings[13243] ?? rdp(13243, 217068, 7);
		}

		public static string Monster8Description()
		{
			return CachedStrings[13244] ?? rdp(13244, 217075, 7);
		}

		public static string Monster9Description()
		{
			return CachedStrings[13245] ?? rdp(13245, 217082, 7);
		}

		public static string Monster10Description()
		{
			return CachedStrings[13246] ?? rdp(13246, 217089, 7);
		}

		public static string Monster11Description()
		{
			return CachedStrings[13247] ?? rdp(13247, 217096, 7);
		}

		public static string Monster12Description()
		{
			return CachedStrings[13248] ?? rdp(13248, 217103, 7);
		}

		public static string MissingSpriteMessage()
		{
			return CachedStrings[13249] ?? rdp(13249, 217110, 7);
		}

		public static string InitialBonusText()
		{
			return CachedStrings[13250] ?? rdp(13250, 217117, 7);
		}

		public static string UpgradeButtonText()
		{
			return CachedStrings[13251] ?? rdp(13251, 217124, 7);
		}

		public static string aGH()
		{
			return CachedStrings[13252] ?? rdp(13252, 217131, 7);
		}

		public static string aGh()
		{
			return CachedStrings[13253] ?? rdp(13253, 217138, 7);
		}

		public static string aGI()
		{
			return CachedStrings[13254] ?? rdp(13254, 217145, 7);
		}

		public static string aGi()
		{
			return CachedStrings[13255] ?? rdp(13255, 217152, 7);
		}

		public static string aGg()
		{
			return CachedStrings[13256] ?? rdp(13256, 217159, 7);
		}

		public static string axQ()
		{
			return CachedStrings[13257] ?? rdp(13257, 217166, 7);
		}

		public static string axq()
		{
			return CachedStrings[13258] ?? rdp(13258, 217173, 7);
		}

		public static string axR()
		{
			return CachedStrings[13259] ?? rdp(13259, 217180, 7);
		}

		public static string axE()
		{
			return CachedStrings[13260] ?? rdp(13260, 217187, 7);
		}

		public static string axe()
		{
			return CachedStrings[13261] ?? rdp(13261, 217194, 7);
		}

		public static string axF()
		{
			return CachedStrings[13262] ?? rdp(13262, 217201, 7);
		}

		public static string axf()
		{
			return CachedStrings[13263] ?? rdp(13263, 217208, 7);
		}

		public static string axG()
		{
			return CachedStrings[13264] ?? rdp(13264, 217215, 7);
		}

		public static string axg()
		{
			return CachedStrings[13265] ?? rdp(13265, 217222, 7);
		}

		public static string axh()
		{
			return CachedStrings[13266] ?? rdp(13266, 217229, 7);
		}

		public static string axH()
		{
			return CachedStrings[13267] ?? rdp(13267, 217236, 7);
		}

		public static string axI()
		{
			return CachedStrings[13268] ?? rdp(13268, 217243, 7);
		}

		public static string axi()
		{
			return CachedStrings[13269] ?? rdp(13269, 217250, 7);
		}

		public static string axj()
		{
			return CachedStrings[13270] ?? rdp(13270, 217257, 7);
		}

		public static string axJ()
		{
			return CachedStrings[13271] ?? rdp(13271, 217264, 7);
		}

		public static string axK()
		{
			return CachedStrings[13272] ?? rdp(13272, 217271, 7);
		}

		public static string axL()
		{
			return CachedStrings[13273] ?? rdp(13273, 217278, 7);
		}

		public static string axk()
		{
			return CachedStrings[13274] ?? rdp(13274, 217285, 7);
		}

		public static string axM()
		{
			return CachedStrings[13275] ?? rdp(13275, 217292, 7);
		}

		public static string axl()
		{
			return CachedStrings[13276] ?? rdp(13276, 217299, 7);
		}

		public static string axn()
		{
			return CachedStrings[13277] ?? rdp(13277, 217306, 7);
		}

		public static string axP()
		{
			return CachedStrings[13278] ?? rdp(13278, 217313, 7);
		}

		public static string axp()
		{
			return CachedStrings[13279] ?? rdp(13279, 217320, 7);
		}

		public static string ayP()
		{
			return CachedStrings[13280] ?? rdp(13280, 217327, 7);
		}

		public static string ayp()
		{
			return CachedStrings[13281] ?? rdp(13281, 217334, 7);
		}

		public static string ayq()
		{
			return CachedStrings[13282] ?? rdp(13282, 217341, 7);
		}

		public static string ayQ()
		{
			return CachedStrings[13283] ?? rdp(13283, 217348, 7);
		}

		public static string ayR()
		{
			return CachedStrings[13284] ?? rdp(13284, 217355, 7);
		}

		public static string ayr()
		{
			return CachedStrings[13285] ?? rdp(13285, 217362, 7);
		}

		public static string ayS()
		{
			return CachedStrings[13286] ?? rdp(13286, 217369, 7);
		}

		public static string ays()
		{
			return CachedStrings[13287] ?? rdp(13287, 217376, 7);
		}

		public static string ayT()
		{
			return CachedStrings[13288] ?? rdp(13288, 217383, 7);
		}

		public static string ayt()
		{
			return CachedStrings[13289] ?? rdp(13289, 217390, 7);
		}

		public static string ayU()
		{
			return CachedStrings[13290] ?? rdp(13290, 217397, 7);
		}

		public static string ayu()
		{
			return CachedStrings[13291] ?? rdp(13291, 217404, 7);
		}

		public static string ayV()
		{
			return CachedStrings[13292] ?? rdp(13292, 217411, 7);
		}

		public static string ayv()
		{
			return CachedStrings[13293] ?? rdp(13293, 217418, 7);
		}

		public static string ayW()
		{
			return CachedStrings[13294] ?? rdp(13294, 217425, 7);
		}

		public static string ayX()
		{
			return CachedStrings[13295] ?? rdp(13295, 217432, 7);
		}

		public static string ayw()
		{
			return CachedStrings[13296] ?? rdp(13296, 217439, 7);
		}

		public static string awf()
		{
			return CachedStrings[13297] ?? rdp(13297, 217446, 7);
		}

		public static string awG()
		{
			return CachedStrings[13298] ?? rdp(13298, 217453, 7);
		}

		public static string UpgradeTitle()
		{
			return CachedStrings[13299] ?? rdp(13299, 217460, 7);
		}

		public static string UpgradeSubtitle()
		{
			return CachedStrings[13300] ?? rdp(13300, 217467, 7);
		}

		public static string OwnedBadge()
		{
			return CachedStrings[13301] ?? rdp(13301, 217474, 7);
		}

		public static string OwnedPrefix()
		{
			return CachedStrings[13302] ?? rdp(13302, 217481, 7);
		}

		public static string Locked()
		{
			return CachedStrings[13303] ?? rdp(13303, 217488, 7);
		}

		public static string ClickToUnlock()
		{
			return CachedStrings[13304] ?? rdp(13304, 217495, 7);
		}

		public static string CostPrefix()
		{
			return CachedStrings[13305] ?? rdp(13305, 217502, 7);
		}

		public static string ProgressOpen()
		{
			return CachedStrings[13306] ?? rdp(13306, 217509, 7);
		}

		public static string CountFormat()
		{
			return CachedStrings[13307] ?? rdp(13307, 217516, 7);
		}

		public static string ProgressSeparator()
		{
			return CachedStrings[13308] ?? rdp(13308, 217523, 7);
		}

		public static string ProgressClose()
		{
			return CachedStrings[13309] ?? rdp(13309, 217530, 7);
		}

		public static string aXR()
		{
			return CachedStrings[13310] ?? rdp(13310, 217537, 7);
		}

		public static string aXr()
		{
			return CachedStrings[13311] ?? rdp(13311, 217544, 7);
		}

		public static string aXS()
		{
			return CachedStrings[13312] ?? rdp(13312, 217551, 7);
		}

		public static string aXs()
		{
			return CachedStrings[13313] ?? rdp(13313, 217558, 7);
		}

		public static string aXT()
		{
			return CachedStrings[13314] ?? rdp(13314, 217565, 7);
		}

		public static string aXt()
		{
			return CachedStrings[13315] ?? rdp(13315, 217572, 7);
		}

		public static string aXU()
		{
			return CachedStrings[13316] ?? rdp(13316, 217579, 7);
		}

		public static string aXV()
		{
			return CachedStrings[13317] ?? rdp(13317, 217586, 7);
		}

		public static string aXu()
		{
			return CachedStrings[13318] ?? rdp(13318, 217593, 7);
		}

		public static string aXv()
		{
			return CachedStrings[13319] ?? rdp(13319, 217600, 7);
		}

		public static string aXW()
		{
			return CachedStrings[13320] ?? rdp(13320, 217607, 7);
		}

		public static string aXw()
		{
			return CachedStrings[13321] ?? rdp(13321, 217614, 7);
		}

		public static string aXX()
		{
			return CachedStrings[13322] ?? rdp(13322, 217621, 7);
		}

		public static string aXx()
		{
			return CachedStrings[13323] ?? rdp(13323, 217628, 7);
		}

		public static string aXY()
		{
			return CachedStrings[13324] ?? rdp(13324, 217635, 7);
		}

		public static string aXy()
		{
			return CachedStrings[13325] ?? rdp(13325, 217642, 7);
		}

		public static string aXZ()
		{
			return CachedStrings[13326] ?? rdp(13326, 217649, 7);
		}

		public static string aXz()
		{
			return CachedStrings[13327] ?? rdp(13327, 217656, 7);
		}

		public static string axA()
		{
			return CachedStrings[13328] ?? rdp(13328, 217663, 7);
		}

		public static string axa()
		{
			return CachedStrings[13329] ?? rdp(13329, 217670, 7);
		}

		public static string axB()
		{
			return CachedStrings[13330] ?? rdp(13330, 217677, 7);
		}

		public static string axb()
		{
			return CachedStrings[13331] ?? rdp(13331, 217684, 7);
		}

		public static string axC()
		{
			return CachedStrings[13332] ?? rdp(13332, 217691, 7);
		}

		public static string axc()
		{
			return CachedStrings[13333] ?? rdp(13333, 217698, 7);
		}

		public static string axD()
		{
			return CachedStrings[13334] ?? rdp(13334, 217705, 7);
		}

		public static string axd()
		{
			return CachedStrings[13335] ?? rdp(13335, 217712, 7);
		}

		public static string GetMeterTitle()
		{
			return CachedStrings[13336] ?? rdp(13336, 217719, 7);
		}

		public static string GetDamageHeader()
		{
			return CachedStrings[13337] ?? rdp(13337, 217726, 7);
		}

		public static string GetHealingHeader()
		{
			return CachedStrings[13338] ?? rdp(13338, 217733, 7);
		}

		public static string GetTankedHeader()
		{
			return CachedStrings[13339] ?? rdp(13339, 217740, 7);
		}

		public static string GetLeaderMarker()
		{
			return CachedStrings[13340] ?? rdp(13340, 217747, 7);
		}

		public static string GetPlayerPrefix()
		{
			return CachedStrings[13341] ?? rdp(13341, 217754, 7);
		}

		public static string GetCompactFormat()
		{
			return CachedStrings[13342] ?? rdp(13342, 217761, 7);
		}

		public static string GetMillionSuffix()
		{
			return CachedStrings[13343] ?? rdp(13343, 217768, 7);
		}

		public static string GetThousandSuffix()
		{
			return CachedStrings[13344] ?? rdp(13344, 217775, 7);
		}
	

		public static string BEc()
		{
			return CachedStrings[13345] ?? rdp(13345, 217782, 7);
		}

		public static string BEd()
		{
			return CachedStrings[13346] ?? rdp(13346, 217789, 7);
		}

		public static string BED()
		{
			return CachedStrings[13347] ?? rdp(13347, 217796, 7);
		}

		public static string BEe()
		{
			return CachedStrings[13348] ?? rdp(13348, 217803, 7);
		}

		public static string BEE()
		{
			return CachedStrings[13349] ?? rdp(13349, 217810, 7);
		}

		public static string BEf()
		{
			return CachedStrings[13350] ?? rdp(13350, 217817, 7);
		}

		public static string BEF()
		{
			return CachedStrings[13351] ?? rdp(13351, 217824, 7);
		}

		public static string SideSelectTitle()
		{
			return CachedStrings[13352] ?? rdp(13352, 217831, 7);
		}

		public static string SideSelectSubtitle()
		{
			return CachedStrings[13353] ?? rdp(13353, 217838, 7);
		}

		public static string LeftSideName()
		{
			return CachedStrings[13354] ?? rdp(13354, 217845, 7);
		}

		public static string RightSideName()
		{
			return CachedStrings[13355] ?? rdp(13355, 217852, 7);
		}

		public static string SideVersusMark()
		{
			return CachedStrings[13356] ?? rdp(13356, 217859, 7);
		}

		public static string CountdownGo()
		{
			return CachedStrings[13357] ?? rdp(13357, 217866, 7);
		}

		public static string CountdownCaption()
		{
			return CachedStrings[13358] ?? rdp(13358, 217873, 7);
		}

		public static string CancelCountdownButton()
		{
			return CachedStrings[13359] ?? rdp(13359, 217880, 7);
		}

		public static string StartCountdownButton()
		{
			return CachedStrings[13360] ?? rdp(13360, 217887, 7);
		}

		public static string EmptySideWarning()
		{
			return CachedStrings[13361] ?? rdp(13361, 217894, 7);
		}

		public static string WaitingForHost()
		{
			return CachedStrings[13362] ?? rdp(13362, 217901, 7);
		}

		public static string EndlessSideFooter()
		{
			return CachedStrings[13363] ?? rdp(13363, 217908, 7);
		}

		public static string SideFooter()
		{
			return CachedStrings[13364] ?? rdp(13364, 217915, 7);
		}

		public static string SideJoinedTag()
		{
			return CachedStrings[13365] ?? rdp(13365, 217922, 7);
		}

		public static string SideJoinPrompt()
		{
			return CachedStrings[13366] ?? rdp(13366, 217929, 7);
		}

		public static string SeatYouHostSuffix()
		{
			return CachedStrings[13367] ?? rdp(13367, 217936, 7);
		}

		public static string SeatYouSuffix()
		{
			return CachedStrings[13368] ?? rdp(13368, 217943, 7);
		}

		public static string SeatHostSuffix()
		{
			return CachedStrings[13369] ?? rdp(13369, 217950, 7);
		}

		public static string SideEmptyText()
		{
			return CachedStrings[13370] ?? rdp(13370, 217957, 7);
		}

		public static string EndlessSeatHint()
		{
			return CachedStrings[13371] ?? rdp(13371, 217964, 7);
		}

		public static string SeatHint()
		{
			return CachedStrings[13372] ?? rdp(13372, 217971, 7);
		}

		public static string SeatNotReady()
		{
			return CachedStrings[13373] ?? rdp(13373, 217978, 7);
		}

		public static string SeatUnreadyButton()
		{
			return CachedStrings[13374] ?? rdp(13374, 217985, 7);
		}

		public static string SeatReadyButton()
		{
			return CachedStrings[13375] ?? rdp(13375, 217992, 7);
		}

		public static string GoalColumnOffense()
		{
			return CachedStrings[13376] ?? rdp(13376, 217999, 7);
		}

		public static string GoalColumnEconomy()
		{
			return CachedStrings[13377] ?? rdp(13377, 218006, 7);
		}

		public static string GoalColumnSiege()
		{
			return CachedStrings[13378] ?? rdp(13378, 218013, 7);
		}

		public static string GoalTitle1()
		{
			return CachedStrings[13379] ?? rdp(13379, 218020, 7);
		}

		public static string GoalSubtitle1()
		{
			return CachedStrings[13380] ?? rdp(13380, 218027, 7);
		}

		public static string GoalTitle2()
		{
			return CachedStrings[13381] ?? rdp(13381, 218034, 7);
		}

		public static string GoalSubtitle2()
		{
			return CachedStrings[13382] ?? rdp(13382, 218041, 7);
		}

		public static string GoalTitle3()
		{
			return CachedStrings[13383] ?? rdp(13383, 218048, 7);
		}

		public static string GoalSubtitle3()
		{
			return CachedStrings[13384] ?? rdp(13384, 218055, 7);
		}

		public static string GoalTitle4()
		{
			return CachedStrings[13385] ?? rdp(13385, 218062, 7);
		}

		public static string GoalSubtitle4()
		{
			return CachedStrings[13386] ?? rdp(13386, 218069, 7);
		}

		public static string GoalTitle5()
		{
			return CachedStrings[13387] ?? rdp(13387, 218076, 7);
		}

		public static string GoalSubtitle5()
		{
			return CachedStrings[13388] ?? rdp(13388, 218083, 7);
		}

		public static string GoalTitle6()
		{
			return CachedStrings[13389] ?? rdp(13389, 218090, 7);
		}

		public static string GoalSubtitle6()
		{
			return CachedStrings[13390] ?? rdp(13390, 218097, 7);
		}

		public static string GoalTitle7()
		{
			return CachedStrings[13391] ?? rdp(13391, 218104, 7);
		}

		public static string GoalSubtitle7()
		{
			return CachedStrings[13392] ?? rdp(13392, 218111, 7);
		}

		public static string GoalTitle8()
		{
			return CachedStrings[13393] ?? rdp(13393, 218118, 7);
		}

		public static string GoalSubtitle8()
		{
			return CachedStrings[13394] ?? rdp(13394, 218125, 7);
		}

		public static string GoalTitle9()
		{
			return CachedStrings[13395] ?? rdp(13395, 218132, 7);
		}

		public static string GoalSubtitle9()
		{
			return CachedStrings[13396] ?? rdp(13396, 218139, 7);
		}

		public static string GoalTitle10()
		{
			return CachedStrings[13397] ?? rdp(13397, 218146, 7);
		}

		public static string GoalSubtitle10()
		{
			return CachedStrings[13398] ?? rdp(13398, 218153, 7);
		}

		public static string GoalTitle11()
		{
			return CachedStrings[13399] ?? rdp(13399, 218160, 7);
		}

		public static string GoalSubtitle11()
		{
			return CachedStrings[13400] ?? rdp(13400, 218167, 7);
		}

		public static string GoalTitle12()
		{
			return CachedStrings[13401] ?? rdp(13401, 218174, 7);
		}

		public static string GoalSubtitle12()
		{
			return CachedStrings[13402] ?? rdp(13402, 218181, 7);
		}

		public static string GoalKills()
		{
			return CachedStrings[13403] ?? rdp(13403, 218188, 7);
		}

		public static string GoalRivalKills()
		{
			return CachedStrings[13404] ?? rdp(13404, 218195, 7);
		}

		public static string GoalGold()
		{
			return CachedStrings[13405] ?? rdp(13405, 218202, 7);
		}

		public static string GoalHeldBuildings()
		{
			return CachedStrings[13406] ?? rdp(13406, 218209, 7);
		}

		public static string GoalDamage()
		{
			return CachedStrings[13407] ?? rdp(13407, 218216, 7);
		}

		public static string GoalFirstGate()
		{
			return CachedStrings[13408] ?? rdp(13408, 218223, 7);
		}

		public static string GoalSecondGate()
		{
			return CachedStrings[13409] ?? rdp(13409, 218230, 7);
		}

		public static string GoalMinutes()
		{
			return CachedStrings[13410] ?? rdp(13410, 218237, 7);
		}
	

		public static string StandardBossRewardIcon()
		{
			return CachedStrings[13411] ?? rdp(13411, 218244, 7);
		}

		public static string EmberBossRewardIcon()
		{
			return CachedStrings[13412] ?? rdp(13412, 218251, 7);
		}

		public static string GlacialBossRewardIcon()
		{
			return CachedStrings[13413] ?? rdp(13413, 218258, 7);
		}

		public static string VerdantBossRewardIcon()
		{
			return CachedStrings[13414] ?? rdp(13414, 218265, 7);
		}

		public static string RadiantBossRewardIcon()
		{
			return CachedStrings[13415] ?? rdp(13415, 218272, 7);
		}

		public static string UltimateBossRewardIcon()
		{
			return CachedStrings[13416] ?? rdp(13416, 218279, 7);
		}
	

		public static string TileLayerName1()
		{
			return CachedStrings[13417] ?? rdp(13417, 218286, 7);
		}

		public static string TileLayerName2()
		{
			return CachedStrings[13418] ?? rdp(13418, 218293, 7);
		}

		public static string TileLayerName3()
		{
			return CachedStrings[13419] ?? rdp(13419, 218300, 7);
		}

		public static string TileLayerName4()
		{
			return CachedStrings[13420] ?? rdp(13420, 218307, 7);
		}

		public static string TileLayerName5()
		{
			return CachedStrings[13421] ?? rdp(13421, 218314, 7);
		}

		public static string TileLayerName6()
		{
			return CachedStrings[13422] ?? rdp(13422, 218321, 7);
		}

		public static string TileLayerName7()
		{
			return CachedStrings[13423] ?? rdp(13423, 218328, 7);
		}

		public static string TileLayerName8()
		{
			return CachedStrings[13424] ?? rdp(13424, 218335, 7);
		}

		public static string TileLayerName9()
		{
			return CachedStrings[13425] ?? rdp(13425, 218342, 7);
		}
	

		public static string DamageSuffix()
		{
			return CachedStrings[13426] ?? rdp(13426, 218349, 7);
		}

		public static string vv()
		{
			return CachedStrings[13427] ?? rdp(13427, 218356, 7);
		}

		public static string vW()
		{
			return CachedStrings[13428] ?? rdp(13428, 218363, 7);
		}

		public static string vw()
		{
			return CachedStrings[13429] ?? rdp(13429, 218370, 7);
		}

		public static string vX()
		{
			return CachedStrings[13430] ?? rdp(13430, 218377, 7);
		}

		public static string monsters_cyberdemon_p1
		{
			get { return CachedStrings[13431] ?? rdp(13431, 218384, 7); }
		}
	}
}
