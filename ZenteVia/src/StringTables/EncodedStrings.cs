#pragma warning disable
using System.Runtime.InteropServices;

namespace StringTables
{
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal class EncodedStrings
{
			/// <summary>
			/// Holds the stored form only until the static constructor finishes, and plain UTF-8
			/// bytes after that. Other code in the assembly can write to it. A write after
			/// initialization changes what uncached getters return, while slots already cached keep
			/// their old text.
			/// </summary>
			internal static byte[] EncodedBytes;

			/// <summary>
			/// One slot per getter, filled lazily. A null slot means that string has not been
			/// decoded yet, so clearing a slot only forces a fresh decode from EncodedBytes on the
			/// next call.
			/// </summary>
			internal static string[] StringCache;

			
/// <summary>
/// Decodes length bytes starting at offset as UTF-8 and stores the result under index, so later
/// calls skip the decode. The length counts bytes, not characters, so a string with multi-byte
/// characters comes back shorter than length. A range that runs past the end of EncodedBytes throws
/// ArgumentOutOfRangeException. Byte sequences that are not valid UTF-8 become U+FFFD replacement
/// characters instead of an error.
/// </summary>
private static string Decode(int index, int offset, int length) {
				string text = System.Text.Encoding.UTF8.GetString(EncodedBytes, offset, length);
				// There is no lock here. If two threads miss the cache at the same time, each
				// decodes and stores its own string. Both have the same content, so callers see
				// equal values, though not necessarily the same instance.
				StringCache[index] = text;
				return text;
			}

						/// <summary>
						/// Each getter reads one fixed slot and treats null as "not yet decoded".
						/// The byte ranges are contiguous: each offset is the previous offset plus
						/// the previous length. For example, GetString1 starts at 0 + 13 = 13 and
						/// GetString2 at 13 + 7 = 20. Changing one length means changing every
						/// offset after it.
						/// </summary>
						public static string GetString0()
			{
				// The index passed to Decode must equal the slot read on the left. A mismatch
				// would cache this text under another getter's slot, and that getter would then
				// return the wrong string without decoding.
				return StringCache[0] ?? Decode(0, 0, 13);
			}
public static string GetString1()
			{
				return StringCache[1] ?? Decode(1, 13, 7);
			}
public static string GetString2()
			{
				return StringCache[2] ?? Decode(2, 20, 6);
			}
public static string GetString3()
			{
				return StringCache[3] ?? Decode(3, 26, 44);
			}
public static string GetString4()
			{
				return StringCache[4] ?? Decode(4, 70, 32);
			}
public static string GetString5()
			{
				return StringCache[5] ?? Decode(5, 102, 6);
			}
public static string GetString6()
			{
				return StringCache[6] ?? Decode(6, 108, 2);
			}
public static string GetString7()
			{
				return StringCache[7] ?? Decode(7, 110, 4);
			}
public static string GetString8()
			{
				return StringCache[8] ?? Decode(8, 114, 2);
			}
public static string GetString9()
			{
				return StringCache[9] ?? Decode(9, 116, 2);
			}
public static string GetString10()
			{
				return StringCache[10] ?? Decode(10, 118, 24);
			}
public static string GetString11()
			{
				return StringCache[11] ?? Decode(11, 142, 1);
			}
public static string GetString12()
			{
				return StringCache[12] ?? Decode(12, 143, 1);
			}
public static string GetString13()
			{
				return StringCache[13] ?? Decode(13, 144, 1);
			}
public static string GetString14()
			{
				return StringCache[14] ?? Decode(14, 145, 1);
			}
public static string GetString15()
			{
				return StringCache[15] ?? Decode(15, 146, 4);
			}
public static string GetString16()
			{
				return StringCache[16] ?? Decode(16, 150, 26);
			}
public static string GetString17()
			{
				return StringCache[17] ?? Decode(17, 176, 4);
			}
public static string GetString18()
			{
				return StringCache[18] ?? Decode(18, 180, 4);
			}
public static string GetString19()
			{
				return StringCache[19] ?? Decode(19, 184, 4);
			}
public static string GetString20()
			{
				return StringCache[20] ?? Decode(20, 188, 4);
			}
public static string GetString21()
			{
				return StringCache[21] ?? Decode(21, 192, 29);
			}
public static string GetString22()
			{
				return StringCache[22] ?? Decode(22, 221, 16);
			}
public static string GetString23()
			{
				return StringCache[23] ?? Decode(23, 237, 4);
			}
public static string GetString24()
			{
				return StringCache[24] ?? Decode(24, 241, 8);
			}
public static string GetString25()
			{
				return StringCache[25] ?? Decode(25, 249, 6);
			}
public static string GetString26()
			{
				return StringCache[26] ?? Decode(26, 255, 3);
			}
public static string GetString27()
			{
				return StringCache[27] ?? Decode(27, 258, 8);
			}
public static string GetString28()
			{
				return StringCache[28] ?? Decode(28, 266, 3);
			}
public static string GetString29()
			{
				return StringCache[29] ?? Decode(29, 269, 9);
			}
public static string GetString30()
			{
				return StringCache[30] ?? Decode(30, 278, 30);
			}
public static string GetString31()
			{
				return StringCache[31] ?? Decode(31, 308, 40);
			}
public static string GetString32()
			{
				return StringCache[32] ?? Decode(32, 348, 1);
			}
public static string GetString33()
			{
				return StringCache[33] ?? Decode(33, 349, 2);
			}
public static string GetString34()
			{
				return StringCache[34] ?? Decode(34, 351, 1);
			}
public static string GetString35()
			{
				return StringCache[35] ?? Decode(35, 352, 2);
			}
public static string GetString36()
			{
				return StringCache[36] ?? Decode(36, 354, 1);
			}
public static string GetString37()
			{
				return StringCache[37] ?? Decode(37, 355, 3);
			}
public static string GetString38()
			{
				return StringCache[38] ?? Decode(38, 358, 3);
			}
public static string GetString39()
			{
				return StringCache[39] ?? Decode(39, 361, 2);
			}
public static string GetString40()
			{
				return StringCache[40] ?? Decode(40, 363, 3);
			}
public static string GetString41()
			{
				return StringCache[41] ?? Decode(41, 366, 9);
			}
public static string GetString42()
			{
				return StringCache[42] ?? Decode(42, 375, 1);
			}
public static string GetString43()
			{
				return StringCache[43] ?? Decode(43, 376, 2);
			}
public static string GetString44()
			{
				return StringCache[44] ?? Decode(44, 378, 11);
			}
public static string GetString45()
			{
				return StringCache[45] ?? Decode(45, 389, 2);
			}
public static string GetString46()
			{
				return StringCache[46] ?? Decode(46, 391, 4);
			}
public static string GetString47()
			{
				return StringCache[47] ?? Decode(47, 395, 1);
			}
public static string GetString48()
			{
				return StringCache[48] ?? Decode(48, 396, 52);
			}
public static string GetString49()
			{
				return StringCache[49] ?? Decode(49, 448, 52);
			}
public static string GetString50()
			{
				return StringCache[50] ?? Decode(50, 500, 13);
			}
public static string GetString51()
			{
				return StringCache[51] ?? Decode(51, 513, 19);
			}
public static string GetString52()
			{
				return StringCache[52] ?? Decode(52, 532, 5);
			}
public static string GetString53()
			{
				return StringCache[53] ?? Decode(53, 537, 14);
			}
public static string GetString54()
			{
				return StringCache[54] ?? Decode(54, 551, 3);
			}
public static string GetString55()
			{
				return StringCache[55] ?? Decode(55, 554, 4);
			}
public static string GetString56()
			{
				return StringCache[56] ?? Decode(56, 558, 10);
			}
public static string GetString57()
			{
				return StringCache[57] ?? Decode(57, 568, 16);
			}
public static string GetString58()
			{
				return StringCache[58] ?? Decode(58, 584, 15);
			}
public static string GetString59()
			{
				return StringCache[59] ?? Decode(59, 599, 11);
			}
public static string GetString60()
			{
				return StringCache[60] ?? Decode(60, 610, 2);
			}
public static string GetString61()
			{
				return StringCache[61] ?? Decode(61, 612, 8);
			}
public static string GetString62()
			{
				return StringCache[62] ?? Decode(62, 620, 23);
			}
public static string GetString63()
			{
				return StringCache[63] ?? Decode(63, 643, 26);
			}
public static string GetString64()
			{
				return StringCache[64] ?? Decode(64, 669, 37);
			}
public static string GetString65()
			{
				return StringCache[65] ?? Decode(65, 706, 24);
			}
public static string GetString66()
			{
				return StringCache[66] ?? Decode(66, 730, 4);
			}
public static string GetString67()
			{
				return StringCache[67] ?? Decode(67, 734, 25);
			}
public static string GetString68()
			{
				return StringCache[68] ?? Decode(68, 759, 4);
			}
public static string GetString69()
			{
				return StringCache[69] ?? Decode(69, 763, 23);
			}
public static string GetString70()
			{
				return StringCache[70] ?? Decode(70, 786, 44);
			}
public static string GetString71()
			{
				return StringCache[71] ?? Decode(71, 830, 52);
			}
public static string GetString72()
			{
				return StringCache[72] ?? Decode(72, 882, 52);
			}
public static string GetString73()
			{
				return StringCache[73] ?? Decode(73, 934, 8);
			}
public static string GetString74()
			{
				return StringCache[74] ?? Decode(74, 942, 2);
			}
public static string GetString75()
			{
				return StringCache[75] ?? Decode(75, 944, 4);
			}
public static string GetString76()
			{
				return StringCache[76] ?? Decode(76, 948, 2);
			}
public static string GetString77()
			{
				return StringCache[77] ?? Decode(77, 950, 4);
			}
public static string GetString78()
			{
				return StringCache[78] ?? Decode(78, 954, 2);
			}
public static string GetString79()
			{
				return StringCache[79] ?? Decode(79, 956, 4);
			}
public static string GetString80()
			{
				return StringCache[80] ?? Decode(80, 960, 2);
			}
public static string GetString81()
			{
				return StringCache[81] ?? Decode(81, 962, 4);
			}
public static string GetString82()
			{
				return StringCache[82] ?? Decode(82, 966, 52);
			}
public static string GetString83()
			{
				return StringCache[83] ?? Decode(83, 1018, 6);
			}
public static string GetString84()
			{
				return StringCache[84] ?? Decode(84, 1024, 4);
			}
public static string GetString85()
			{
				return StringCache[85] ?? Decode(85, 1028, 2);
			}
public static string GetString86()
			{
				return StringCache[86] ?? Decode(86, 1030, 9);
			}
public static string GetString87()
			{
				return StringCache[87] ?? Decode(87, 1039, 52);
			}
public static string GetString88()
			{
				return StringCache[88] ?? Decode(88, 1091, 8);
			}
public static string GetString89()
			{
				return StringCache[89] ?? Decode(89, 1099, 52);
			}
public static string GetString90()
			{
				return StringCache[90] ?? Decode(90, 1151, 16);
			}
public static string GetString91()
			{
				return StringCache[91] ?? Decode(91, 1167, 9);
			}
public static string GetString92()
			{
				return StringCache[92] ?? Decode(92, 1176, 11);
			}
public static string GetString93()
			{
				return StringCache[93] ?? Decode(93, 1187, 18);
			}
public static string GetString94()
			{
				return StringCache[94] ?? Decode(94, 1205, 52);
			}
public static string GetString95()
			{
				return StringCache[95] ?? Decode(95, 1257, 17);
			}
public static string GetString96()
			{
				return StringCache[96] ?? Decode(96, 1274, 27);
			}
public static string GetString97()
			{
				return StringCache[97] ?? Decode(97, 1301, 35);
			}
public static string GetString98()
			{
				return StringCache[98] ?? Decode(98, 1336, 16);
			}
public static string GetString99()
			{
				return StringCache[99] ?? Decode(99, 1352, 3);
			}
public static string GetString100()
			{
				return StringCache[100] ?? Decode(100, 1355, 5);
			}
public static string GetString101()
			{
				return StringCache[101] ?? Decode(101, 1360, 2);
			}
public static string GetString102()
			{
				return StringCache[102] ?? Decode(102, 1362, 41);
			}
public static string GetString103()
			{
				return StringCache[103] ?? Decode(103, 1403, 5);
			}
public static string GetString104()
			{
				return StringCache[104] ?? Decode(104, 1408, 3);
			}
public static string GetString105()
			{
				return StringCache[105] ?? Decode(105, 1411, 7);
			}
public static string GetString106()
			{
				return StringCache[106] ?? Decode(106, 1418, 3);
			}
public static string GetString107()
			{
				return StringCache[107] ?? Decode(107, 1421, 7);
			}
public static string GetString108()
			{
				return StringCache[108] ?? Decode(108, 1428, 4);
			}
public static string GetString109()
			{
				return StringCache[109] ?? Decode(109, 1432, 1);
			}
public static string GetString110()
			{
				return StringCache[110] ?? Decode(110, 1433, 5);
			}
public static string GetString111()
			{
				return StringCache[111] ?? Decode(111, 1438, 2);
			}
public static string GetString112()
			{
				return StringCache[112] ?? Decode(112, 1440, 6);
			}
public static string GetString113()
			{
				return StringCache[113] ?? Decode(113, 1446, 5);
			}
public static string GetString114()
			{
				// This range is far longer than its neighbours: 1451 + 650 = 2101, which is
				// exactly where GetString115 starts.
				return StringCache[114] ?? Decode(114, 1451, 650);
			}
public static string GetString115()
			{
				return StringCache[115] ?? Decode(115, 2101, 1);
			}
public static string GetString116()
			{
				return StringCache[116] ?? Decode(116, 2102, 2);
			}
public static string GetString117()
			{
				return StringCache[117] ?? Decode(117, 2104, 15);
			}
public static string GetString118()
			{
				return StringCache[118] ?? Decode(118, 2119, 4);
			}
public static string GetString119()
			{
				return StringCache[119] ?? Decode(119, 2123, 1);
			}
public static string GetString120()
			{
				return StringCache[120] ?? Decode(120, 2124, 5);
			}
public static string GetString121()
			{
				return StringCache[121] ?? Decode(121, 2129, 4);
			}
public static string GetString122()
			{
				return StringCache[122] ?? Decode(122, 2133, 1);
			}
public static string GetString123()
			{
				return StringCache[123] ?? Decode(123, 2134, 1);
			}
public static string GetString124()
			{
				return StringCache[124] ?? Decode(124, 2135, 2);
			}
public static string GetString125()
			{
				return StringCache[125] ?? Decode(125, 2137, 1);
			}
public static string GetString126()
			{
				return StringCache[126] ?? Decode(126, 2138, 13);
			}
public static string GetString127()
			{
				return StringCache[127] ?? Decode(127, 2151, 7);
			}
public static string GetString128()
			{
				return StringCache[128] ?? Decode(128, 2158, 6);
			}
public static string GetString129()
			{
				return StringCache[129] ?? Decode(129, 2164, 12);
			}
public static string GetString130()
			{
				return StringCache[130] ?? Decode(130, 2176, 5);
			}
public static string GetString131()
			{
				return StringCache[131] ?? Decode(131, 2181, 6);
			}
public static string GetString132()
			{
				return StringCache[132] ?? Decode(132, 2187, 11);
			}
public static string GetString133()
			{
				return StringCache[133] ?? Decode(133, 2198, 4);
			}
public static string GetString134()
			{
				return StringCache[134] ?? Decode(134, 2202, 1);
			}
public static string GetString135()
			{
				return StringCache[135] ?? Decode(135, 2203, 9);
			}
public static string GetString136()
			{
				return StringCache[136] ?? Decode(136, 2212, 7);
			}
public static string GetString137()
			{
				return StringCache[137] ?? Decode(137, 2219, 2);
			}
public static string GetString138()
			{
				return StringCache[138] ?? Decode(138, 2221, 1);
			}
public static string GetString139()
			{
				return StringCache[139] ?? Decode(139, 2222, 6);
			}
public static string GetString140()
			{
				return StringCache[140] ?? Decode(140, 2228, 2);
			}
public static string GetString141()
			{
				return StringCache[141] ?? Decode(141, 2230, 2);
			}
public static string GetString142()
			{
				return StringCache[142] ?? Decode(142, 2232, 1);
			}
public static string GetString143()
			{
				return StringCache[143] ?? Decode(143, 2233, 3);
			}
public static string GetString144()
			{
				return StringCache[144] ?? Decode(144, 2236, 2);
			}
public static string GetString145()
			{
				return StringCache[145] ?? Decode(145, 2238, 9);
			}
public static string GetString146()
			{
				return StringCache[146] ?? Decode(146, 2247, 4);
			}
public static string GetString147()
			{
				return StringCache[147] ?? Decode(147, 2251, 2);
			}
public static string GetString148()
			{
				return StringCache[148] ?? Decode(148, 2253, 2);
			}
public static string GetString149()
			{
				return StringCache[149] ?? Decode(149, 2255, 2);
			}
public static string GetString150()
			{
				return StringCache[150] ?? Decode(150, 2257, 2);
			}
public static string GetString151()
			{
				return StringCache[151] ?? Decode(151, 2259, 7);
			}
public static string GetString152()
			{
				return StringCache[152] ?? Decode(152, 2266, 3);
			}
public static string GetString153()
			{
				return StringCache[153] ?? Decode(153, 2269, 10);
			}
public static string GetString154()
			{
				return StringCache[154] ?? Decode(154, 2279, 5);
			}
public static string GetString155()
			{
				return StringCache[155] ?? Decode(155, 2284, 10);
			}
public static string GetString156()
			{
				return StringCache[156] ?? Decode(156, 2294, 9);
			}
public static string GetString157()
			{
				return StringCache[157] ?? Decode(157, 2303, 7);
			}
public static string GetString158()
			{
				return StringCache[158] ?? Decode(158, 2310, 15);
			}
public static string GetString159()
			{
				return StringCache[159] ?? Decode(159, 2325, 10);
			}
public static string GetString160()
			{
				return StringCache[160] ?? Decode(160, 2335, 2);
			}
public static string GetString161()
			{
				return StringCache[161] ?? Decode(161, 2337, 3);
			}
public static string GetString162()
			{
				return StringCache[162] ?? Decode(162, 2340, 7);
			}
public static string GetString163()
			{
				return StringCache[163] ?? Decode(163, 2347, 2);
			}
public static string GetString164()
			{
				return StringCache[164] ?? Decode(164, 2349, 4);
			}
public static string GetString165()
			{
				return StringCache[165] ?? Decode(165, 2353, 4);
			}
public static string GetString166()
			{
				return StringCache[166] ?? Decode(166, 2357, 3);
			}
public static string GetString167()
			{
				return StringCache[167] ?? Decode(167, 2360, 4);
			}
public static string GetString168()
			{
				return StringCache[168] ?? Decode(168, 2364, 11);
			}
public static string GetString169()
			{
				return StringCache[169] ?? Decode(169, 2375, 6);
			}
public static string GetString170()
			{
				return StringCache[170] ?? Decode(170, 2381, 15);
			}
public static string GetString171()
			{
				return StringCache[171] ?? Decode(171, 2396, 26);
			}
public static string GetString172()
			{
				return StringCache[172] ?? Decode(172, 2422, 15);
			}
public static string GetString173()
			{
				return StringCache[173] ?? Decode(173, 2437, 3);
			}
public static string GetString174()
			{
				return StringCache[174] ?? Decode(174, 2440, 6);
			}
public static string GetString175()
			{
				return StringCache[175] ?? Decode(175, 2446, 15);
			}
public static string GetString176()
			{
				return StringCache[176] ?? Decode(176, 2461, 9);
			}
public static string GetString177()
			{
				return StringCache[177] ?? Decode(177, 2470, 10);
			}
public static string GetString178()
			{
				return StringCache[178] ?? Decode(178, 2480, 10);
			}
public static string GetString179()
			{
				// The last range ends at 2490 + 17 = 2507, so the table must hold at least 2507
				// bytes for every getter to succeed.
				return StringCache[179] ?? Decode(179, 2490, 17);
			}
		/// <summary>
		/// The runtime runs this once, before the first access to any static member, so every
		/// getter finds both arrays allocated and the bytes already decoded. If it throws, the
		/// runtime raises TypeInitializationException on every later use of the type.
		/// </summary>
		static EncodedStrings()
		{
			// The size must cover every getter. Slots 0 through 179 are used, so a new getter
			// needs this raised, or its cache write throws IndexOutOfRangeException.
			StringCache = new string[180];
			// Strings are packed back to back with no separators or length prefixes. The offset
			// and length pairs in the getters are the only record of where each one starts and
			// ends. Inserting, removing or resizing bytes here shifts every later offset. Because
			// the mask depends on position, bytes moved to a new index also decode to different
			// values.
			EncodedBytes = new byte[]
			{
				143, 237, 251, 229, 239, 247, 152, 155, 251, 151, 150, 139, 131, 130, 233, 234, 247, 246, 146, 156,
				155, 243, 236, 249, 152, 150, 149, 229, 240, 153, 243, 208, 228, 238, 250, 232, 250, 230, 227, 227,
				209, 236, 230, 245, 241, 230, 246, 224, 182, 216, 241, 235, 253, 234, 245, 233, 212, 255, 255, 230,
				184, 217, 209, 193, 198, 218, 198, 217, 196, 202, 201, 185, 164, 205, 166, 136, 138, 130, 162, 144,
				148, 152, 140, 144, 145, 145, 208, 190, 157, 131, 128, 148, 132, 219, 184, 196, 230, 159, 167, 185,
				228, 234, 184, 191, 163, 160, 165, 158, 128, 243, 225, 132, 158, 159, 155, 245, 244, 250, 155, 237,
				230, 243, 237, 236, 235, 247, 151, 186, 90, 91, 77, 91, 14, 127, 77, 73, 81, 3, 29, 28,
				27, 13, 96, 15, 98, 98, 124, 9, 13, 21, 123, 13, 6, 19, 13, 12, 11, 23, 119, 90,
				122, 123, 109, 123, 46, 91, 126, 108, 97, 102, 115, 33, 59, 58, 57, 47, 94, 43, 42, 51,
				89, 47, 45, 55, 86, 35, 33, 59, 91, 39, 38, 63, 79, 63, 46, 71, 40, 6, 0, 8,
				36, 22, 14, 2, 18, 14, 11, 11, 86, 43, 10, 22, 24, 22, 16, 24, 94, 61, 32, 91,
				83, 82, 53, 49, 14, 122, 120, 10, 98, 127, 98, 127, 114, 115, 112, 107, 99, 3, 117, 117,
				112, 3, 104, 0, 110, 27, 108, 111, 120, 10, 96, 21, 102, 102, 126, 13, 154, 242, 240, 153,
				247, 159, 232, 157, 147, 137, 237, 149, 158, 234, 225, 241, 232, 242, 251, 149, 234, 229, 135, 157,
				245, 214, 222, 212, 196, 214, 192, 208, 238, 171, 234, 240, 174, 204, 229, 255, 225, 246, 233, 245,
				192, 235, 235, 242, 180, 213, 221, 205, 165, 191, 218, 242, 224, 254, 241, 229, 172, 183, 209, 237,
				137, 142, 132, 133, 129, 129, 204, 163, 161, 195, 164, 147, 143, 139, 136, 197, 210, 200, 214, 202,
				222, 146, 153, 137, 128, 154, 147, 216, 162, 179, 198, 182, 140, 248, 237, 142, 247, 255, 139, 253,
				247, 135, 246, 140, 245, 247, 180, 164, 190, 132, 170, 188, 189, 171, 131, 165, 128, 255, 160, 176,
				178, 136, 187, 183, 70, 68, 70, 78, 113, 96, 0, 93, 67, 71, 127, 15, 14, 26, 25, 24,
				7, 6, 5, 4, 3, 2, 1, 0, 15, 14, 13, 12, 11, 10, 9, 8, 55, 54, 53, 52,
				51, 50, 49, 48, 63, 62, 61, 60, 59, 58, 57, 56, 39, 38, 37, 36, 35, 34, 33, 32,
				47, 46, 45, 44, 43, 42, 41, 60, 66, 75, 43, 0, 28, 12, 25, 4, 22, 37, 12, 14,
				17, 73, 42, 32, 46, 91, 85, 89, 57, 45, 62, 49, 82, 48, 62, 50, 86, 39, 55, 55,
				106, 27, 58, 38, 41, 61, 45, 32, 98, 99, 96, 97, 102, 103, 100, 101, 122, 123, 120, 112,
				118, 127, 27, 56, 60, 54, 34, 48, 34, 50, 48, 111, 138, 210, 209, 208, 215, 130, 225, 224,
				143, 199, 196, 129, 238, 239, 158, 200, 215, 129, 203, 202, 158, 234, 232, 254, 155, 155, 144, 243,
				217, 214, 198, 209, 170, 216, 225, 243, 235, 181, 172, 173, 250, 163, 160, 236, 235, 174, 172, 165,
				201, 250, 254, 252, 190, 197, 166, 189, 178, 254, 253, 189, 182, 212, 225, 225, 202, 175, 141, 153,
				154, 135, 214, 205, 202, 195, 164, 147, 143, 139, 136, 197, 190, 158, 136, 141, 150, 197, 220, 221,
				159, 158, 220, 209, 176, 146, 145, 145, 240, 235, 142, 248, 238, 162, 161, 226, 175, 170, 174, 232,
				129, 245, 245, 229, 242, 150, 189, 173, 172, 182, 191, 253, 167, 189, 185, 165, 165, 247, 249, 245,
				71, 70, 1, 110, 23, 31, 12, 5, 99, 65, 83, 78, 74, 82, 80, 64, 26, 88, 87, 86,
				76, 91, 85, 83, 83, 71, 85, 66, 31, 112, 13, 1, 42, 35, 93, 103, 103, 123, 127, 45,
				114, 102, 114, 33, 107, 110, 106, 112, 110, 126, 56, 127, 123, 122, 120, 61, 96, 114, 100, 116,
				54, 122, 123, 113, 15, 66, 47, 88, 89, 79, 68, 53, 59, 67, 16, 13, 7, 9, 1, 69,
				9, 30, 20, 28, 29, 11, 21, 18, 28, 90, 55, 65, 86, 45, 84, 93, 7, 36, 62, 44,
				110, 59, 35, 109, 49, 34, 38, 36, 102, 36, 40, 32, 59, 41, 57, 55, 61, 58, 117, 16,
				97, 115, 3, 113, 126, 4, 36, 60, 196, 207, 196, 204, 142, 224, 226, 141, 193, 207, 207, 194,
				205, 208, 205, 214, 223, 146, 255, 141, 158, 239, 141, 147, 130, 147, 152, 245, 193, 210, 216, 217,
				170, 186, 168, 250, 235, 236, 227, 227, 230, 163, 230, 238, 244, 167, 247, 245, 243, 245, 252, 245,
				251, 191, 239, 237, 251, 253, 189, 228, 230, 190, 188, 184, 199, 198, 197, 196, 195, 194, 193, 192,
				207, 206, 205, 204, 203, 202, 201, 200, 215, 214, 213, 212, 211, 210, 209, 208, 223, 222, 221, 220,
				219, 218, 217, 216, 231, 230, 229, 228, 227, 226, 225, 224, 239, 238, 237, 236, 235, 234, 233, 232,
				247, 242, 240, 249, 146, 158, 133, 152, 128, 233, 240, 146, 185, 167, 164, 176, 88, 11, 124, 91,
				79, 76, 73, 94, 2, 106, 83, 78, 74, 70, 80, 76, 85, 85, 24, 116, 87, 83, 80, 84,
				92, 84, 16, 17, 22, 23, 20, 21, 42, 43, 40, 41, 46, 38, 36, 45, 86, 113, 97, 98,
				99, 39, 62, 37, 58, 54, 38, 57, 62, 54, 91, 45, 50, 75, 48, 72, 81, 38, 52, 79,
				74, 45, 47, 88, 78, 55, 68, 77, 46, 34, 57, 36, 52, 93, 68, 38, 21, 11, 8, 28,
				12, 95, 44, 28, 22, 83, 57, 2, 25, 27, 21, 1, 35, 36, 38, 105, 28, 38, 34, 42,
				49, 99, 96, 97, 102, 103, 100, 101, 122, 123, 120, 121, 126, 127, 124, 125, 114, 122, 120, 113,
				6, 54, 48, 117, 237, 153, 136, 241, 142, 230, 140, 231, 146, 141, 144, 145, 150, 135, 226, 141,
				154, 247, 249, 224, 251, 237, 134, 157, 230, 219, 194, 222, 195, 208, 220, 152, 194, 228, 228, 236,
				174, 203, 254, 228, 238, 239, 233, 239, 225, 167, 164, 165, 186, 187, 184, 185, 190, 191, 188, 189,
				178, 179, 176, 177, 182, 183, 180, 181, 202, 203, 193, 193, 206, 171, 158, 132, 142, 143, 192, 201,
				198, 171, 165, 188, 191, 169, 194, 217, 188, 144, 157, 143, 150, 211, 191, 132, 130, 155, 157, 155,
				175, 235, 141, 173, 169, 170, 236, 128, 171, 175, 172, 168, 168, 160, 228, 229, 250, 251, 248, 249,
				254, 255, 252, 253, 242, 243, 240, 241, 246, 247, 253, 146, 26, 11, 112, 25, 0, 31, 28, 29,
				2, 122, 16, 15, 22, 23, 20, 5, 99, 11, 22, 9, 14, 15, 28, 123, 117, 2, 16, 105,
				6, 25, 4, 5, 58, 43, 81, 78, 63, 47, 84, 61, 44, 51, 48, 49, 38, 94, 52, 43,
				42, 43, 40, 57, 88, 55, 60, 77, 96, 124, 119, 99, 119, 122, 52, 65, 15, 25, 5, 0,
				0, 14, 24, 4, 13, 13, 64, 65, 70, 71, 68, 69, 90, 91, 88, 89, 94, 95, 92, 93,
				82, 83, 80, 81, 86, 87, 84, 85, 106, 107, 104, 105, 110, 111, 108, 109, 107, 14, 117, 97,
				110, 20, 52, 44, 52, 63, 52, 60, 126, 12, 8, 18, 2, 122, 23, 97, 118, 13, 101, 101,
				132, 155, 152, 153, 142, 135, 255, 204, 196, 198, 128, 194, 202, 194, 197, 215, 219, 213, 219, 220,
				151, 248, 140, 157, 234, 131, 158, 129, 134, 135, 148, 236, 186, 165, 184, 185, 190, 175, 164, 223,
				231, 247, 245, 243, 232, 167, 240, 234, 186, 244, 234, 240, 249, 246, 242, 180, 223, 161, 176, 185,
				198, 229, 251, 242, 152, 138, 133, 201, 171, 161, 168, 196, 211, 205, 208, 180, 178, 161, 201, 221,
				148, 148, 216, 186, 151, 141, 159, 136, 155, 135, 182, 157, 153, 128, 218, 187, 143, 159, 232, 153,
				141, 141, 236, 136, 186, 179, 175, 179, 178, 231, 233, 229, 157, 190, 182, 188, 172, 190, 168, 184,
				182, 233, 240, 241, 131, 131, 151, 245, 89, 93, 79, 95, 75, 93, 95, 68, 77, 77, 17, 15,
				23, 81, 77, 64, 77, 121, 87, 65, 14, 31, 12, 29, 18, 68, 89, 85, 66, 95, 89, 88,
				98, 110, 97, 110, 102, 123, 127, 121, 123, 111, 101, 12, 12, 39, 36, 37, 58, 53, 122, 118,
				127, 109, 120, 48, 97, 102, 114, 98, 98, 101, 117, 97, 15, 75, 19, 73, 8, 6, 0, 1,
				88, 67, 67, 80, 94, 86, 92, 84, 56, 64, 88, 10, 10, 13, 19, 22, 23, 73, 80, 82,
				68, 64, 70, 66, 120, 10, 115, 105, 61, 59, 62, 34, 41, 38, 109, 54, 47, 35, 48, 45,
				96, 123, 104, 119, 107, 100, 124, 32, 95, 89, 112, 113, 118, 119, 122, 33, 216, 202, 203, 204,
				142, 212, 140, 203, 203, 207, 204, 155, 134, 201, 203, 203, 223, 128, 152, 202, 202, 205, 211, 214,
				215, 158, 220, 216, 216, 210, 215, 212, 250, 177, 168, 251, 225, 250, 226, 233, 185, 163, 243, 245,
				244, 232, 239, 224, 183, 247, 241, 247, 251, 245, 243, 244, 252, 169, 176, 227, 249, 226, 250, 241,
				209, 203, 149, 228, 228, 207, 204, 205, 194, 205, 144, 128, 130, 202, 135, 138, 138, 139, 157, 139,
				222, 132, 220, 155, 155, 159, 156, 203, 214, 212, 196, 193, 253, 243, 253, 254, 245, 239, 191, 185,
				176, 172, 171, 164, 252, 231, 231, 245, 236, 238, 158, 237, 232, 228, 252, 174, 166, 161, 191, 186,
				179, 250, 163, 188, 78, 95, 64, 19, 14, 31, 2, 31, 25, 3, 93, 44, 44, 7, 4, 5,
				26, 21, 72, 88, 90, 18, 88, 79, 91, 95, 92, 17, 77, 23, 82, 92, 102, 103, 50, 41,
				45, 62, 62, 60, 48, 50, 50, 58, 38, 122, 9, 15, 58, 59, 56, 57, 48, 111, 125, 121,
				63, 99, 127, 102, 115, 101, 52, 110, 74, 13, 1, 5, 2, 85, 76, 78, 38, 32, 82, 87,
				84, 81, 95, 69, 9, 15, 10, 22, 21, 26, 70, 93, 81, 74, 73, 64, 52, 70, 54, 78,
				106, 56, 60, 59, 33, 36, 41, 96, 53, 42, 36, 53, 46, 125, 100, 117, 116, 105, 99, 121,
				35, 82, 86, 125, 114, 115, 112, 127, 38, 54, 48, 120, 205, 217, 199, 220, 192, 203, 140, 214,
				130, 197, 201, 205, 202, 157, 132, 134, 136, 142, 142, 138, 251, 253, 135, 157, 193, 199, 194, 222,
				221, 210, 142, 149, 169, 186, 205, 189, 190, 206, 202, 182, 162, 240, 244, 243, 233, 236, 225, 168,
				237, 242, 252, 237, 246, 165, 188, 173, 188, 161, 171, 177, 235, 154, 158, 181, 202, 203, 200, 199,
				157, 134, 128, 134, 145, 128, 146, 132, 131, 137, 201, 135, 149, 159, 129, 217, 133, 223, 154, 148,
				158, 159, 202, 209, 152, 152, 154, 144, 241, 235, 187, 189, 188, 160, 167, 168, 248, 227, 227, 247,
				246, 134, 241, 131, 155, 224, 248, 170, 170, 173, 179, 182, 183, 254, 167, 184, 178, 163, 188, 239,
				10, 27, 6, 27, 27, 20, 12, 80, 47, 41, 0, 1, 6, 7, 10, 86, 83, 87, 83, 74,
				93, 77, 89, 88, 92, 30, 68, 84, 78, 67, 20, 78, 42, 109, 97, 101, 98, 53, 44, 46,
				71, 55, 69, 53, 67, 48, 63, 37, 124, 116, 118, 109, 51, 121, 125, 112, 123, 127, 105, 43,
				54, 122, 123, 123, 5, 24, 24, 8, 13, 10, 64, 77, 17, 2, 14, 18, 75, 20, 1, 23,
				19, 29, 67, 89, 24, 16, 18, 9, 95, 0, 25, 11, 19, 77, 84, 71, 58, 51, 115, 105,
				51, 66, 70, 109, 98, 99, 96, 111, 53, 46, 40, 46, 41, 56, 42, 60, 59, 49, 113, 46,
				43, 62, 50, 62, 58, 119, 47, 117, 204, 194, 196, 197, 148, 143, 194, 194, 204, 198, 155, 129,
				213, 211, 214, 202, 209, 222, 130, 153, 157, 134, 143, 254, 135, 245, 244, 138, 150, 196, 192, 199,
				229, 224, 237, 164, 249, 230, 232, 249, 234, 185, 160, 177, 168, 181, 191, 165, 231, 150, 146, 185,
				190, 248, 245, 249, 240, 252, 241, 227, 242, 186, 231, 224, 136, 152, 156, 155, 143, 155, 137, 157,
				131, 151, 136, 133, 133, 139, 133, 150, 137, 137, 157, 154, 138, 207, 133, 143, 138, 193, 147, 158,
				134, 135, 145, 135, 231, 191, 186, 168, 173, 170, 191, 238, 132, 128, 132, 242, 242, 131, 183, 177,
				168, 180, 179, 188, 173, 171, 174, 178, 185, 182, 253, 166, 191, 179, 160, 189, 94, 89, 73, 74,
				75, 91, 94, 76, 65, 70, 13, 66, 73, 87, 84, 64, 72, 22, 72, 88, 90, 76, 76, 92,
				86, 30, 29, 69, 68, 86, 90, 70, 108, 100, 122, 100, 124, 96, 120, 108, 118, 102, 40, 45,
				38, 46, 103, 108, 104, 120, 116, 124, 125, 103, 127, 100, 96, 35, 62, 34, 100, 110, 100, 116,
				14, 70, 12, 27, 7, 3, 0, 1, 11, 13, 5, 25, 87, 30, 85, 29, 72, 2, 74, 90,
				56, 57, 58, 59, 52, 53, 64, 95, 68, 4, 29, 25, 33, 56, 43, 59, 43, 42, 34, 46,
				45, 46, 48, 108, 50, 53, 37, 43, 41, 55, 57, 45, 59, 119, 117, 125, 32, 60, 36, 48,
				34, 50, 124, 118, 156, 155, 233, 156, 232, 238, 223, 196, 206, 200, 211, 194, 212, 194, 193, 203,
				151, 217, 215, 221, 199, 220, 201, 201, 237, 208, 217, 195, 213, 219, 209, 248, 170, 171, 201, 169,
				174, 191, 172, 188, 162, 178, 160, 161, 220, 225, 237, 233, 246, 245, 247, 247, 251, 175, 178, 165,
				230, 246, 232, 229, 226, 242, 236, 225, 199, 138, 134, 138, 134, 128, 158, 128, 139, 135, 132, 141,
				131, 148, 141, 137, 145, 136, 155, 139, 155, 154, 146, 208, 134, 150, 136, 133, 158, 131, 128, 133,
				240, 228, 231, 190, 185, 184, 226, 186, 241, 237, 175, 179, 161, 232, 246, 245, 234, 235, 247, 170,
				168, 184, 140, 188, 182, 146, 160, 180, 164, 163, 161, 167, 79, 98, 70, 79, 65, 15, 87, 13,
				105, 70, 89, 1, 27, 7, 8, 5, 126, 94, 94, 80, 80, 86, 72, 84, 93, 93, 16, 12,
				22, 71, 85, 81, 39, 123, 103, 126, 107, 125, 124, 108, 102, 46, 103, 115, 105, 114, 106, 97,
				106, 122, 124, 52, 125, 112, 108, 109, 119, 97, 99, 120, 122, 124, 103, 118, 24, 14, 13, 7,
				67, 28, 21, 0, 0, 12, 12
			};
			// The table is rewritten in place, so this loop must run exactly once and must finish
			// before any Decode call. A second pass would turn the bytes back into their stored
			// form. A Decode that ran earlier would return the stored bytes read as text.
			for (int i = 0; i < EncodedBytes.Length; i++)
			{
				// Each stored byte is XORed with its own index and with 170. XOR undoes itself, so
				// the same expression both encodes and decodes. The cast keeps only the low 8
				// bits, so the index mask repeats every 256 bytes: for i = 300, 300 ^ 170 = 390
				// and (byte)390 = 134, the same mask as 44 ^ 170 gives at i = 44.
				EncodedBytes[i] = (byte)(EncodedBytes[i] ^ i ^ 170);
			}
		}
	}
}
