/*
 * Converts between colour names, ExcelKnownColors values, default-palette slot numbers and
 * System.Drawing.Color values, using static tables. A name is matched case-sensitively against
 * DicNameToExcelKnownColors to get an enum value. That value is looked up in
 * DicExcelKnownColorsToPaletteIndex to get a slot. The Color overload of TryParse then reads that
 * slot from ExcelColorComboBox.DefaultPalette. ToName goes the other way, from enum value back to
 * the same name text. Every lookup reads the same shared tables and nothing in this class writes
 * them. For an enum member to convert in every direction it needs a name key, a slot entry and a
 * ToName case.
 */
using System.Drawing;
using System.Collections.Generic;

namespace Torridex.Windows.Forms {
    /// <summary>ExcelKnownColorsを拡張します。</summary>
    public static class ExcelKnownColorsExtension {
        /// <summary>
        /// Holds the colour names as plain strings, in the same order as the entries of the two
        /// dictionaries below and spelt the same as their keys and the ToName results. The readonly
        /// modifier fixes only which array the field refers to, not the strings stored in its
        /// elements.
        /// </summary>
        public static readonly string[] ExcelKnownColorsString = new string[] { 
            "Aqua", "Black", "BlackCustom", "Blue", "Blue_grey", "BlueCustom", "Bright_green", "Brown", "Custom0", "Custom1", "Custom10", 
            "Custom11", "Custom12", "Custom13", "Custom14", "Custom15", "Custom16", "Custom17", "Custom18", "Custom19", "Custom2", "Custom20", 
            "Custom21", "Custom22", "Custom23", "Custom24", "Custom25", "Custom26", "Custom27", "Custom28", "Custom29", "Custom3", "Custom30", 
            "Custom31", "Custom32", "Custom33", "Custom34", "Custom35", "Custom36", "Custom37", "Custom38", "Custom39", "Custom4", "Custom40", 
            "Custom41", "Custom42", "Custom43", "Custom44", "Custom45", "Custom46", "Custom47", "Custom48", "Custom49", "Custom5", 
            "Custom50", "Custom51", "Custom52", "Custom53", "Custom54", "Custom55", "Custom56", "Custom6", "Custom7", "Custom8", "Custom9", 
            "Cyan", "Dark_blue", "Dark_green", "Dark_red", "Dark_teal", "Dark_yellow", "Gold", "Green", "Grey_25_percent", "Grey_40_percent", 
            "Grey_50_percent", "Grey_80_percent", "Indigo", "Lavender", "Light_blue", "Light_green", "Light_orange", "Light_turquoise", "Light_yellow", 
            "LightGreen", "Lime", "Magenta", "None", "Olive_green", "Orange", "Pale_blue", "Pink", "Plum", "Red", "Red2", "Rose", "Sea_green", 
            "Sky_blue", "Tan", "Teal", "Turquoise", "Violet", "White", "WhiteCustom", "Yellow", "YellowCustom"
        };

        /// <summary>
        /// Gives each enum value its slot in the default palette, from 0 to 64. Custom0 to Custom56
        /// fill slots 8 to 64 by the rule slot = N + 8, so Custom10 is 18 and Custom56 is 64. Named
        /// colours reuse those slots, and several values share one: Black and None are both 0,
        /// WhiteCustom and Custom1 are 9, Red2 and Custom2 are 10, and Dark_blue and Custom10 are
        /// 18. A slot therefore cannot be turned back into a single enum value. The field is not
        /// readonly, so replacing or editing it changes every palette and Color lookup.
        /// </summary>
        public static Dictionary<ExcelKnownColors, int> DicExcelKnownColorsToPaletteIndex = new Dictionary<ExcelKnownColors, int>()
        {
            {ExcelKnownColors.Aqua,49},
            {ExcelKnownColors.Black,0},
            {ExcelKnownColors.BlackCustom,64},
            {ExcelKnownColors.Blue,4},
            {ExcelKnownColors.Blue_grey,54},
            {ExcelKnownColors.BlueCustom,12},
            {ExcelKnownColors.Bright_green,11},
            {ExcelKnownColors.Brown,60},
            {ExcelKnownColors.Custom0,8},
            {ExcelKnownColors.Custom1,9},
            {ExcelKnownColors.Custom10,18},
            {ExcelKnownColors.Custom11,19},
            {ExcelKnownColors.Custom12,20},
            {ExcelKnownColors.Custom13,21},
            {ExcelKnownColors.Custom14,22},
            {ExcelKnownColors.Custom15,23},
            {ExcelKnownColors.Custom16,24},
            {ExcelKnownColors.Custom17,25},
            {ExcelKnownColors.Custom18,26},
            {ExcelKnownColors.Custom19,27},
            {ExcelKnownColors.Custom2,10},
            {ExcelKnownColors.Custom20,28},
            {ExcelKnownColors.Custom21,29},
            {ExcelKnownColors.Custom22,30},
            {ExcelKnownColors.Custom23,31},
            {ExcelKnownColors.Custom24,32},
            {ExcelKnownColors.Custom25,33},
            {ExcelKnownColors.Custom26,34},
            {ExcelKnownColors.Custom27,35},
            {ExcelKnownColors.Custom28,36},
            {ExcelKnownColors.Custom29,37},
            {ExcelKnownColors.Custom3,11},
            {ExcelKnownColors.Custom30,38},
            {ExcelKnownColors.Custom31,39},
            {ExcelKnownColors.Custom32,40},
            {ExcelKnownColors.Custom33,41},
            {ExcelKnownColors.Custom34,42},
            {ExcelKnownColors.Custom35,43},
            {ExcelKnownColors.Custom36,44},
            {ExcelKnownColors.Custom37,45},
            {ExcelKnownColors.Custom38,46},
            {ExcelKnownColors.Custom39,47},
            {ExcelKnownColors.Custom4,12},
            {ExcelKnownColors.Custom40,48},
            {ExcelKnownColors.Custom41,49},
            {ExcelKnownColors.Custom42,50},
            {ExcelKnownColors.Custom43,51},
            {ExcelKnownColors.Custom44,52},
            {ExcelKnownColors.Custom45,53},
            {ExcelKnownColors.Custom46,54},
            {ExcelKnownColors.Custom47,55},
            {ExcelKnownColors.Custom48,56},
            {ExcelKnownColors.Custom49,57},
            {ExcelKnownColors.Custom5,13},
            {ExcelKnownColors.Custom50,58},
            {ExcelKnownColors.Custom51,59},
            {ExcelKnownColors.Custom52,60},
            {ExcelKnownColors.Custom53,61},
            {ExcelKnownColors.Custom54,62},
            {ExcelKnownColors.Custom55,63},
            {ExcelKnownColors.Custom56,64},
            {ExcelKnownColors.Custom6,14},
            {ExcelKnownColors.Custom7,15},
            {ExcelKnownColors.Custom8,16},
            {ExcelKnownColors.Custom9,17},
            {ExcelKnownColors.Cyan,7},
            {ExcelKnownColors.Dark_blue,18},
            {ExcelKnownColors.Dark_green,58},
            {ExcelKnownColors.Dark_red,16},
            {ExcelKnownColors.Dark_teal,56},
            {ExcelKnownColors.Dark_yellow,19},
            {ExcelKnownColors.Gold,51},
            {ExcelKnownColors.Green,17},
            {ExcelKnownColors.Grey_25_percent,22},
            {ExcelKnownColors.Grey_40_percent,55},
            {ExcelKnownColors.Grey_50_percent,23},
            {ExcelKnownColors.Grey_80_percent,63},
            {ExcelKnownColors.Indigo,62},
            {ExcelKnownColors.Lavender,46},
            {ExcelKnownColors.Light_blue,48},
            {ExcelKnownColors.Light_green,42},
            {ExcelKnownColors.Light_orange,52},
            {ExcelKnownColors.Light_turquoise,41},
            {ExcelKnownColors.Light_yellow,43},
            {ExcelKnownColors.LightGreen,3},
            {ExcelKnownColors.Lime,50},
            {ExcelKnownColors.Magenta,6},
            {ExcelKnownColors.None,0},
            {ExcelKnownColors.Olive_green,59},
            {ExcelKnownColors.Orange,53},
            {ExcelKnownColors.Pale_blue,44},
            {ExcelKnownColors.Pink,14},
            {ExcelKnownColors.Plum,61},
            {ExcelKnownColors.Red,2},
            {ExcelKnownColors.Red2,10},
            {ExcelKnownColors.Rose,45},
            {ExcelKnownColors.Sea_green,57},
            {ExcelKnownColors.Sky_blue,40},
            {ExcelKnownColors.Tan,47},
            {ExcelKnownColors.Teal,21},
            {ExcelKnownColors.Turquoise,15},
            {ExcelKnownColors.Violet,20},
            {ExcelKnownColors.White,1},
            {ExcelKnownColors.WhiteCustom,9},
            {ExcelKnownColors.Yellow,5},
            {ExcelKnownColors.YellowCustom,13},
        };

        /// <summary>
        /// Maps each name to its enum value with the default string comparer, which is ordinal and
        /// case-sensitive, so "aqua" or "Dark Blue" are not found. Each key is the string ToName
        /// returns for the value it maps to, so parsing a ToName result gives back the original
        /// value for every entry. A null name makes ContainsKey throw ArgumentNullException instead
        /// of returning false; an empty string is simply not a key and fails normally.
        /// </summary>
        public static Dictionary<string, ExcelKnownColors> DicNameToExcelKnownColors = new Dictionary<string, ExcelKnownColors>()
        {
            {"Aqua",ExcelKnownColors.Aqua},
            {"Black",ExcelKnownColors.Black},
            {"BlackCustom",ExcelKnownColors.BlackCustom},
            {"Blue",ExcelKnownColors.Blue},
            {"Blue_grey",ExcelKnownColors.Blue_grey},
            {"BlueCustom",ExcelKnownColors.BlueCustom},
            {"Bright_green",ExcelKnownColors.Bright_green},
            {"Brown",ExcelKnownColors.Brown},
            {"Custom0",ExcelKnownColors.Custom0},
            {"Custom1",ExcelKnownColors.Custom1},
            {"Custom10",ExcelKnownColors.Custom10},
            {"Custom11",ExcelKnownColors.Custom11},
            {"Custom12",ExcelKnownColors.Custom12},
            {"Custom13",ExcelKnownColors.Custom13},
            {"Custom14",ExcelKnownColors.Custom14},
            {"Custom15",ExcelKnownColors.Custom15},
            {"Custom16",ExcelKnownColors.Custom16},
            {"Custom17",ExcelKnownColors.Custom17},
            {"Custom18",ExcelKnownColors.Custom18},
            {"Custom19",ExcelKnownColors.Custom19},
            {"Custom2",ExcelKnownColors.Custom2},
            {"Custom20",ExcelKnownColors.Custom20},
            {"Custom21",ExcelKnownColors.Custom21},
            {"Custom22",ExcelKnownColors.Custom22},
            {"Custom23",ExcelKnownColors.Custom23},
            {"Custom24",ExcelKnownColors.Custom24},
            {"Custom25",ExcelKnownColors.Custom25},
            {"Custom26",ExcelKnownColors.Custom26},
            {"Custom27",ExcelKnownColors.Custom27},
            {"Custom28",ExcelKnownColors.Custom28},
            {"Custom29",ExcelKnownColors.Custom29},
            {"Custom3",ExcelKnownColors.Custom3},
            {"Custom30",ExcelKnownColors.Custom30},
            {"Custom31",ExcelKnownColors.Custom31},
            {"Custom32",ExcelKnownColors.Custom32},
            {"Custom33",ExcelKnownColors.Custom33},
            {"Custom34",ExcelKnownColors.Custom34},
            {"Custom35",ExcelKnownColors.Custom35},
            {"Custom36",ExcelKnownColors.Custom36},
            {"Custom37",ExcelKnownColors.Custom37},
            {"Custom38",ExcelKnownColors.Custom38},
            {"Custom39",ExcelKnownColors.Custom39},
            {"Custom4",ExcelKnownColors.Custom4},
            {"Custom40",ExcelKnownColors.Custom40},
            {"Custom41",ExcelKnownColors.Custom41},
            {"Custom42",ExcelKnownColors.Custom42},
            {"Custom43",ExcelKnownColors.Custom43},
            {"Custom44",ExcelKnownColors.Custom44},
            {"Custom45",ExcelKnownColors.Custom45},
            {"Custom46",ExcelKnownColors.Custom46},
            {"Custom47",ExcelKnownColors.Custom47},
            {"Custom48",ExcelKnownColors.Custom48},
            {"Custom49",ExcelKnownColors.Custom49},
            {"Custom5",ExcelKnownColors.Custom5},
            {"Custom50",ExcelKnownColors.Custom50},
            {"Custom51",ExcelKnownColors.Custom51},
            {"Custom52",ExcelKnownColors.Custom52},
            {"Custom53",ExcelKnownColors.Custom53},
            {"Custom54",ExcelKnownColors.Custom54},
            {"Custom55",ExcelKnownColors.Custom55},
            {"Custom56",ExcelKnownColors.Custom56},
            {"Custom6",ExcelKnownColors.Custom6},
            {"Custom7",ExcelKnownColors.Custom7},
            {"Custom8",ExcelKnownColors.Custom8},
            {"Custom9",ExcelKnownColors.Custom9},
            {"Cyan",ExcelKnownColors.Cyan},
            {"Dark_blue",ExcelKnownColors.Dark_blue},
            {"Dark_green",ExcelKnownColors.Dark_green},
            {"Dark_red",ExcelKnownColors.Dark_red},
            {"Dark_teal",ExcelKnownColors.Dark_teal},
            {"Dark_yellow",ExcelKnownColors.Dark_yellow},
            {"Gold",ExcelKnownColors.Gold},
            {"Green",ExcelKnownColors.Green},
            {"Grey_25_percent",ExcelKnownColors.Grey_25_percent},
            {"Grey_40_percent",ExcelKnownColors.Grey_40_percent},
            {"Grey_50_percent",ExcelKnownColors.Grey_50_percent},
            {"Grey_80_percent",ExcelKnownColors.Grey_80_percent},
            {"Indigo",ExcelKnownColors.Indigo},
            {"Lavender",ExcelKnownColors.Lavender},
            {"Light_blue",ExcelKnownColors.Light_blue},
            {"Light_green",ExcelKnownColors.Light_green},
            {"Light_orange",ExcelKnownColors.Light_orange},
            {"Light_turquoise",ExcelKnownColors.Light_turquoise},
            {"Light_yellow",ExcelKnownColors.Light_yellow},
            {"LightGreen",ExcelKnownColors.LightGreen},
            {"Lime",ExcelKnownColors.Lime},
            {"Magenta",ExcelKnownColors.Magenta},
            {"None",ExcelKnownColors.None},
            {"Olive_green",ExcelKnownColors.Olive_green},
            {"Orange",ExcelKnownColors.Orange},
            {"Pale_blue",ExcelKnownColors.Pale_blue},
            {"Pink",ExcelKnownColors.Pink},
            {"Plum",ExcelKnownColors.Plum},
            {"Red",ExcelKnownColors.Red},
            {"Red2",ExcelKnownColors.Red2},
            {"Rose",ExcelKnownColors.Rose},
            {"Sea_green",ExcelKnownColors.Sea_green},
            {"Sky_blue",ExcelKnownColors.Sky_blue},
            {"Tan",ExcelKnownColors.Tan},
            {"Teal",ExcelKnownColors.Teal},
            {"Turquoise",ExcelKnownColors.Turquoise},
            {"Violet",ExcelKnownColors.Violet},
            {"White",ExcelKnownColors.White},
            {"WhiteCustom",ExcelKnownColors.WhiteCustom},
            {"Yellow",ExcelKnownColors.Yellow},
            {"YellowCustom",ExcelKnownColors.YellowCustom},
        };

        /// <summary>名前を解析して、見つかれば真を返し、enumを出力します。ブランクは出来ません。</summary>
        public static bool TryParse(string enumName, out ExcelKnownColors value) {
            // Checks for the key before reading it, because the dictionary indexer throws
            // KeyNotFoundException for a missing key. An empty or misspelt name therefore reaches
            // the failure branch instead of throwing.
            if (DicNameToExcelKnownColors.ContainsKey(enumName)) {
                value = DicNameToExcelKnownColors[enumName];
                return true;
            }
            // None is also what the name "None" itself parses to, so the out value alone cannot
            // tell a failed parse from a successful one; callers must read the returned bool.
            value = ExcelKnownColors.None;
            return false;
        }

        /// <summary>名前を解析して、見つかれば真を返し、デフォルトパレットのindexを出力します。ブランクは出来ません。</summary>
        public static bool TryParse(string enumName, out int defaultIndex) {
            // Uses the same name check as the enum overload, so the same case-sensitivity and null
            // behaviour apply; the name is turned into an enum value first and only then into a
            // slot.
            if (DicNameToExcelKnownColors.ContainsKey(enumName)) {
                // Going through the enum value instead of a separate name-to-slot table means the
                // slot always comes from DicExcelKnownColorsToPaletteIndex, so editing that one
                // table changes both this overload and the Color overload.
                ExcelKnownColors found = DicNameToExcelKnownColors[enumName];
                // Example: "Custom3" gives ExcelKnownColors.Custom3, which maps to 11, the same
                // slot as "Bright_green". The method returns true even when ToDefaultPaletteIndex
                // gives -1 for a value missing from the palette map, which is why the Color
                // overload also tests for -1.
                defaultIndex = found.ToDefaultPaletteIndex();
                return true;
            }
            // -1 marks failure because every real slot in the palette map is 0 or more.
            defaultIndex = -1;
            return false;
        }

        /// <summary>名前を解析して、見つかれば真を返し、色を出力します。ブランクは出来ません。</summary>
        public static bool TryParse(string enumName, out Color color) {
            // Declaring index as int makes the call below bind to the int overload of TryParse
            // rather than the enum or Color one, since C# picks the overload from the type of the
            // out argument.
            int index;
            // The index comes from the palette map and is used to index ExcelColorComboBox.DefaultPalette. It
            // is only used when it is below ij.Length and is not -1. This guards both a missing
            // map entry and an array shorter than index 64. Because None shares slot 0 with Black,
            // parsing "None" gives the same colour as "Black".
            if (TryParse(enumName, out index) && ExcelColorComboBox.DefaultPalette.Length > index && index != -1) {
                // Example: "Red" maps to slot 2, so the colour is DefaultPalette[2]. "Custom56"
                // maps to slot 64 and succeeds only if DefaultPalette has at least 65 entries.
                color = ExcelColorComboBox.DefaultPalette[index];
                return true;
            }
            // Black is returned on every failure path: an unknown name, a slot past the palette's
            // end, or slot -1. It only fills the out parameter; the bool, not the colour, tells
            // the caller whether parsing worked.
            color = Color.Black;
            return false;
        }

        public static int ToDefaultPaletteIndex(this ExcelKnownColors value) {
            // Works for any enum value, including an integer cast to ExcelKnownColors that names
            // no member; such a value is not a key and falls through to -1.
            if (DicExcelKnownColorsToPaletteIndex.ContainsKey(value)) {
                return DicExcelKnownColorsToPaletteIndex[value];
            }
            // -1 is the not-found marker that the int TryParse passes on and the Color TryParse
            // rejects.
            return -1;
        }

        /// <summary>
        /// Returns the member's identifier as a fixed string, one case per member listed in the
        /// tables above, and each string is a key of DicNameToExcelKnownColors. Values that share a
        /// palette slot, such as Red2 and Custom2, still get distinct names, because the switch is
        /// on the enum value, not the slot.
        /// </summary>
        public static string ToName(this ExcelKnownColors value) {
            // A new enum member needs its own case here, or it falls to default and produces an
            // empty name that TryParse cannot read back.
            switch (value) {
                // The cases follow the same order as the name array and the dictionaries, so the
                // four lists can be compared line by line when one of them is edited.
                case ExcelKnownColors.Aqua:
                    return "Aqua";

                case ExcelKnownColors.Black:
                    return "Black";

                case ExcelKnownColors.BlackCustom:
                    return "BlackCustom";

                case ExcelKnownColors.Blue:
                    return "Blue";

                case ExcelKnownColors.Blue_grey:
                    return "Blue_grey";

                case ExcelKnownColors.BlueCustom:
                    return "BlueCustom";

                case ExcelKnownColors.Bright_green:
                    return "Bright_green";

                case ExcelKnownColors.Brown:
                    return "Brown";

                case ExcelKnownColors.Custom0:
                    return "Custom0";

                case ExcelKnownColors.Custom1:
                    return "Custom1";

                case ExcelKnownColors.Custom10:
                    return "Custom10";

                case ExcelKnownColors.Custom11:
                    return "Custom11";

                case ExcelKnownColors.Custom12:
                    return "Custom12";

                case ExcelKnownColors.Custom13:
                    return "Custom13";

                case ExcelKnownColors.Custom14:
                    return "Custom14";

                case ExcelKnownColors.Custom15:
                    return "Custom15";

                case ExcelKnownColors.Custom16:
                    return "Custom16";

                case ExcelKnownColors.Custom17:
                    return "Custom17";

                case ExcelKnownColors.Custom18:
                    return "Custom18";

                case ExcelKnownColors.Custom19:
                    return "Custom19";

                case ExcelKnownColors.Custom2:
                    return "Custom2";

                case ExcelKnownColors.Custom20:
                    return "Custom20";

                case ExcelKnownColors.Custom21:
                    return "Custom21";

                case ExcelKnownColors.Custom22:
                    return "Custom22";

                case ExcelKnownColors.Custom23:
                    return "Custom23";

                case ExcelKnownColors.Custom24:
                    return "Custom24";

                case ExcelKnownColors.Custom25:
                    return "Custom25";

                case ExcelKnownColors.Custom26:
                    return "Custom26";

                case ExcelKnownColors.Custom27:
                    return "Custom27";

                case ExcelKnownColors.Custom28:
                    return "Custom28";

                case ExcelKnownColors.Custom29:
                    return "Custom29";

                case ExcelKnownColors.Custom3:
                    return "Custom3";

                case ExcelKnownColors.Custom30:
                    return "Custom30";

                case ExcelKnownColors.Custom31:
                    return "Custom31";

                case ExcelKnownColors.Custom32:
                    return "Custom32";

                case ExcelKnownColors.Custom33:
                    return "Custom33";

                case ExcelKnownColors.Custom34:
                    return "Custom34";

                case ExcelKnownColors.Custom35:
                    return "Custom35";

                case ExcelKnownColors.Custom36:
                    return "Custom36";

                case ExcelKnownColors.Custom37:
                    return "Custom37";

                case ExcelKnownColors.Custom38:
                    return "Custom38";

                case ExcelKnownColors.Custom39:
                    return "Custom39";

                case ExcelKnownColors.Custom4:
                    return "Custom4";

                case ExcelKnownColors.Custom40:
                    return "Custom40";

                case ExcelKnownColors.Custom41:
                    return "Custom41";

                case ExcelKnownColors.Custom42:
                    return "Custom42";

                case ExcelKnownColors.Custom43:
                    return "Custom43";

                case ExcelKnownColors.Custom44:
                    return "Custom44";

                case ExcelKnownColors.Custom45:
                    return "Custom45";

                case ExcelKnownColors.Custom46:
                    return "Custom46";

                case ExcelKnownColors.Custom47:
                    return "Custom47";

                case ExcelKnownColors.Custom48:
                    return "Custom48";

                case ExcelKnownColors.Custom49:
                    return "Custom49";

                case ExcelKnownColors.Custom5:
                    return "Custom5";

                case ExcelKnownColors.Custom50:
                    return "Custom50";

                case ExcelKnownColors.Custom51:
                    return "Custom51";

                case ExcelKnownColors.Custom52:
                    return "Custom52";

                case ExcelKnownColors.Custom53:
                    return "Custom53";

                case ExcelKnownColors.Custom54:
                    return "Custom54";

                case ExcelKnownColors.Custom55:
                    return "Custom55";

                case ExcelKnownColors.Custom56:
                    return "Custom56";

                case ExcelKnownColors.Custom6:
                    return "Custom6";

                case ExcelKnownColors.Custom7:
                    return "Custom7";

                case ExcelKnownColors.Custom8:
                    return "Custom8";

                case ExcelKnownColors.Custom9:
                    return "Custom9";

                case ExcelKnownColors.Cyan:
                    return "Cyan";

                case ExcelKnownColors.Dark_blue:
                    return "Dark_blue";

                case ExcelKnownColors.Dark_green:
                    return "Dark_green";

                case ExcelKnownColors.Dark_red:
                    return "Dark_red";

                case ExcelKnownColors.Dark_teal:
                    return "Dark_teal";

                case ExcelKnownColors.Dark_yellow:
                    return "Dark_yellow";

                case ExcelKnownColors.Gold:
                    return "Gold";

                case ExcelKnownColors.Green:
                    return "Green";

                case ExcelKnownColors.Grey_25_percent:
                    return "Grey_25_percent";

                case ExcelKnownColors.Grey_40_percent:
                    return "Grey_40_percent";

                case ExcelKnownColors.Grey_50_percent:
                    return "Grey_50_percent";

                case ExcelKnownColors.Grey_80_percent:
                    return "Grey_80_percent";

                case ExcelKnownColors.Indigo:
                    return "Indigo";

                case ExcelKnownColors.Lavender:
                    return "Lavender";

                case ExcelKnownColors.Light_blue:
                    return "Light_blue";

                case ExcelKnownColors.Light_green:
                    return "Light_green";

                case ExcelKnownColors.Light_orange:
                    return "Light_orange";

                case ExcelKnownColors.Light_turquoise:
                    return "Light_turquoise";

                case ExcelKnownColors.Light_yellow:
                    return "Light_yellow";

                case ExcelKnownColors.LightGreen:
                    return "LightGreen";

                case ExcelKnownColors.Lime:
                    return "Lime";

                case ExcelKnownColors.Magenta:
                    return "Magenta";

                // None gets a real name, so it round-trips through TryParse like any colour even
                // though its palette slot 0 is the same as Black's.
                case ExcelKnownColors.None:
                    return "None";

                case ExcelKnownColors.Olive_green:
                    return "Olive_green";

                case ExcelKnownColors.Orange:
                    return "Orange";

                case ExcelKnownColors.Pale_blue:
                    return "Pale_blue";

                case ExcelKnownColors.Pink:
                    return "Pink";

                case ExcelKnownColors.Plum:
                    return "Plum";

                case ExcelKnownColors.Red:
                    return "Red";

                // Red2 is a separate member from Red: it parses only from "Red2" and sits in slot
                // 10, not in Red's slot 2.
                case ExcelKnownColors.Red2:
                    return "Red2";

                case ExcelKnownColors.Rose:
                    return "Rose";

                case ExcelKnownColors.Sea_green:
                    return "Sea_green";

                case ExcelKnownColors.Sky_blue:
                    return "Sky_blue";

                case ExcelKnownColors.Tan:
                    return "Tan";

                case ExcelKnownColors.Teal:
                    return "Teal";

                case ExcelKnownColors.Turquoise:
                    return "Turquoise";

                case ExcelKnownColors.Violet:
                    return "Violet";

                case ExcelKnownColors.White:
                    return "White";

                case ExcelKnownColors.WhiteCustom:
                    return "WhiteCustom";

                case ExcelKnownColors.Yellow:
                    return "Yellow";

                case ExcelKnownColors.YellowCustom:
                    return "YellowCustom";

                // Any value not matched above, such as an integer cast to the enum that names no
                // member, gives an empty string; passing that to TryParse returns false because it
                // is not a key.
                default:
                    return "";
            }
        }
    }
}
