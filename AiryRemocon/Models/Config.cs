/*
 * Keeps the application's settings as static state: per-zone name records stored in name.csv, and
 * numeric options stored in config.ini, both in a folder under the user's Documents directory.
 * ReadConfig must run before the values are used. It first makes sure the folder exists, copying
 * config.ini from the install directory when the user has none, then reloads both files over the
 * current values. WriteName and WriteConfig write the current static values back to the same two
 * files, overwriting them. File errors are caught and dropped, so callers get default or earlier
 * values instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text;

namespace AiryRemocon.Models
{
    /// <summary>
    /// All members are static; the single Instance holds no data of its own, and every caller
    /// shares the same lists and values.
    /// </summary>
    public class Config
    {
        //--------------------------
        // 定数
        //--------------------------
        private static string NAME_CSV = "/name.csv";
        private static string CFG_INI = "/config.ini";
        /// <summary>
        /// These keys are compared case-sensitively with the text before '=' on each config.ini
        /// line, and saveConfig writes each of them once.
        /// </summary>
        private static string CFG_LANIDX  = "lan";      // LANインターフェース番号
        private static string CFG_INTERVAL = "interval";
        private static string CFG_MAX = "max";          // 最大機器数
        /// <summary>
        /// The value for this key is a hex string with two digits per byte, which readConfig copies
        /// into DefTimer.
        /// </summary>
        private static string CFG_TIMER = "timer";
        private static string CFG_FSIZE = "fsize";
        private static string CFG_DBGSERIAL = "dbgserial";

        //--------------------------
        // メンバ変数
        //--------------------------
        public static Config Instance { get { return _instance; } }
        /// <summary>
        /// Returns the live list itself, so edits made through it are exactly what WriteName saves.
        /// </summary>
        public static List<ConfigName> Names { get { return _names; } }
        public static int LanIndex { get { return _lanIndex; } set { _lanIndex = value; } }
        public static int Interval { get { return _interval; } }
        public static int MaxDev { get { return _maxDev; } }
        /// <summary>
        /// Reset to a built-in 36-byte table on every readConfig, then overwritten from the start
        /// by the timer key's bytes.
        /// </summary>
        public static byte[] DefTimer { set; get; }

        public static int FontSize { get { return _fontSize; } }
        /// <summary>
        /// Neither readConfig nor saveConfig touches _headerFontSize, so it stays 14 unless the
        /// public field is assigned directly.
        /// </summary>
        public static int HeaderFontSize { get { return _headerFontSize; } }

        public static bool DebugSerial { set; get; }

        //--------------------------
        // 設定読込
        //--------------------------
        public static void ReadConfig()
        {
            // checkDir runs first so that config.ini exists in the user folder before readConfig
            // opens it.
            checkDir();
            readNameCsv(UserDir() + NAME_CSV);
            readConfig(UserDir() + CFG_INI);

            Show();
        }

        //--------------------------
        // 機器名保存
        //--------------------------
        public static void WriteName()
        {
            // Replaces name.csv completely with one line per entry currently in Names.
            saveNameCsv(UserDir() + NAME_CSV);
        }

        //--------------------------
        // 設定保存
        //--------------------------
        public static void WriteConfig()
        {
            // Replaces config.ini completely with the current values; keys that saveConfig does
            // not write are lost.
            saveConfig(UserDir() + CFG_INI);
        }

        //--------------------------
        // 設定用ディレクトリのチェック
        //--------------------------
        static private void checkDir()
        {
            try
            {
                // Any failure here is swallowed, and the reads that follow then fail and keep
                // their defaults.
                if (! System.IO.Directory.Exists(UserDir()))
                {
                    System.IO.Directory.CreateDirectory(UserDir());
                }
                // The copy is made only when config.ini is absent, so a user's edited file is
                // never overwritten; name.csv is not seeded and stays missing until WriteName
                // runs.
                if (! System.IO.File.Exists(UserDir() + CFG_INI))
                {
                    System.IO.File.Copy(InstallDir() + CFG_INI, UserDir() + CFG_INI);
                }
            }
            catch (Exception e)
            {
            }
        }

        //--------------------------
        // CSV書き込み
        //--------------------------
        static private void saveNameCsv(string fileName)
        {
            try
            {
                // Code-page encodings must be registered before Encoding.GetEncoding("shift_jis")
                // works on .NET Core-based runtimes.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                // 各フィールドを"で囲む（名前の , と " はそのまま読み戻せる）
                string q(string f) { return "\"" + (f ?? "").Replace("\"", "\"\"") + "\""; }
                // Each field is wrapped in quotes with inner quotes doubled, and null becomes
                // empty; for example a name A"1 is written as "A""1", which the quote-aware parser
                // in readNameCsv reads back as A"1.
                using (var writer = new System.IO.StreamWriter(fileName, false, Encoding.GetEncoding("shift_jis")))
                {
                    foreach (var name in _names)
                    {
                        // Writes six fields in the fixed order Id, Name, then the four system
                        // names, which matches the indices 0 to 5 that readNameCsv reads.
                        writer.WriteLine(q(name.Id) + "," + q(name.Name) + "," + q(name.SysaName) + "," + q(name.SysbName) + "," + q(name.SyscName) + "," + q(name.SysdName));
                    }
                    writer.Close();
                }
            }
            catch (Exception e)
            {
            }
        }

        //--------------------------
        // CSVから読込
        //--------------------------
        static private bool readNameCsv(string fileName)
        {
            // Cleared before parsing, so a reload replaces the previous records and a missing file
            // leaves the list empty.
            _names.Clear();
            try
            {
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                // TextFieldParser handles quoted fields, so commas and doubled quotes written by
                // saveNameCsv survive the round trip.
                using (var parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(fileName, Encoding.GetEncoding("shift_jis")))
                {
                    parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;    // Delimitedはフィールドが区切り文字で区切られていることを表す
                    parser.SetDelimiters(new string[] { "," });                                 // 区切り文字はコンマ
                    parser.HasFieldsEnclosedInQuotes = true;                                    // フィールドが"で囲まれていることを表す
                    parser.TrimWhiteSpace = false;                                              // 空白を取り除くか

                    while (!parser.EndOfData)
                    {
                        // ReadFieldsメソッドは次の行を読み込み、フィールドを文字列型の配列で返す
                        // 行の終端に達していた場合はnullを返す
                        string[] values = parser.ReadFields();
                        // A line with five or fewer fields stops the read and returns false; any
                        // records added before that line stay in the list.
                        if (values.Length <= 5) return false;
                        ConfigName r = new ConfigName();
                        r.Id = values[0];
                        r.Name = values[1];
                        r.SysaName  = values[2];
                        r.SysbName  = values[3];
                        r.SyscName  = values[4];
                        if (values[5] != null) r.SysdName  = values[5];
                        _names.Add(r);
                        // Re-sorts after every add, so whenever the loop ends the list is in
                        // culture-aware string.Compare order of Id, not file order.
                        _names.Sort((a, b) => string.Compare(a.Id, b.Id));
                    }
                }
            }
            catch (Exception e)
            {
                // A missing name.csv throws here, which is the normal first-run path, and leaves
                // Names empty.
                return false;
            }
            return true;
        }

        //--------------------------
        // 読込
        //--------------------------
        static private bool readConfig(string fileName)
        {
            // Only DefTimer and DebugSerial are reset; the int settings keep their current values
            // when a key is missing from the file.
            DefTimer = new byte[] {
                0x00, 0xFC, 0x0F, 0x0F, 0xFF, 0x3F, 0x00, 0x00, 0x00, 0x00, 0xC0, 0x3F, 0x00, 0xFC, 0x0F, 0x00,
                0xFF, 0x3F, 0x00, 0x00, 0x00, 0x0F, 0xFF, 0x3F, 0x00, 0x00, 0x00, 0x00, 0xC0, 0x3F, 0x00, 0x00,
                0x00, 0x00, 0xFF, 0x3F
            };
            DebugSerial = false;

            try
            {
                foreach(var line in System.IO.File.ReadLines(fileName))
                {
                    // Splits on every '=', so a line containing two '=' signs has three parts and
                    // is skipped; spaces are kept, so "lan = 1" matches no key.
                    var keyval = line.Split('=');
                    if (keyval.Length == 2)
                    {
                        // Int32.Parse throws on text that is not a number, which the catch below
                        // turns into false and stops reading the remaining lines.
                        if (keyval[0].Equals(CFG_LANIDX)) _lanIndex = Int32.Parse(keyval[1]);
                        if (keyval[0].Equals(CFG_INTERVAL)) _interval = Int32.Parse(keyval[1]);
                        if (keyval[0].Equals(CFG_MAX)) _maxDev = Int32.Parse(keyval[1]);
                        if (keyval[0].Equals(CFG_FSIZE)) _fontSize = Int32.Parse(keyval[1]);
                        if (keyval[0].Equals(CFG_DBGSERIAL)) DebugSerial = keyval[1] == "1";
                        if (keyval[0].Equals(CFG_TIMER))
                        {
                            // Fills DefTimer from index 0 one digit pair at a time; for example
                            // "0A1B" sets bytes 0 and 1 to 0x0A and 0x1B and leaves the rest of
                            // the table unchanged, and an odd trailing digit is ignored.
                            for (int i = 0; i < (keyval[1].Length/2); i++)
                            {
                                DefTimer[i] = Convert.ToByte(keyval[1].Substring(i * 2, 2), 16);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Values parsed before the failing line keep their new values.
                return false;
            }
            return true;
        }

        //--------------------------
        // 記録
        //--------------------------
        static private void saveConfig(string fileName)
        {
            try
            {
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                // No encoding is given, so config.ini uses the StreamWriter default (UTF-8),
                // unlike the shift_jis name file.
                using (var writer = new System.IO.StreamWriter(fileName, false))
                {
                    // Each line uses the key=value form that readConfig parses, so saving and then
                    // reading again restores the same values.
                    writer.WriteLine(string.Format("{0}={1}", CFG_LANIDX, _lanIndex));
                    writer.WriteLine(string.Format("{0}={1}", CFG_INTERVAL, _interval));
                    writer.WriteLine(string.Format("{0}={1}", CFG_MAX, _maxDev));
                    writer.WriteLine(string.Format("{0}={1}", CFG_FSIZE, _fontSize));
                    writer.WriteLine(string.Format("{0}={1}", CFG_DBGSERIAL, DebugSerial ? 1 : 0));
                    // readConfig can read this value back only if it is plain pairs of hex digits.
                    writer.WriteLine(string.Format("{0}={1}", CFG_TIMER, BitConv.Dump(DefTimer)));
                    writer.Close();
                }
            }
            catch (Exception e)
            {
            }
        }

        //------------------------------------
        // ユーザーデータディレクトリ名を得る
        //------------------------------------
        static public string UserDir()
        {
            // Joined with a backslash, and the file constants beginning with '/' are appended
            // directly to the result.
            return System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\AiryRemocon";
        }

        //----------------------------------------
        // インストールディレクトリ名を得る
        //----------------------------------------
        static public string InstallDir()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        //--------------------------
        // デバッグ表示
        //--------------------------
        static public string Show()
        {
            // Builds multi-line debug text: the LAN index, then one space-separated line per name
            // record.
            string str = string.Format(" LanIndex: {0}\n", _lanIndex);
            foreach (var n in _names)
            {
                str += " " + n.Id + " " + n.Name + " " + n.SysaName + " " + n.SysbName + " " + n.SyscName + " " + n.SysdName + "\n";
            }
            return str;
        }

        private static Config _instance = new Config();
        private static List<ConfigName> _names = new List<ConfigName>();
        /// <summary>
        /// These defaults apply until config.ini sets a value; later reads never put them back.
        /// </summary>
        private static int _lanIndex = 0;
        private static int _interval = 30;
        private static int _maxDev = 5;
        public static int _fontSize = 11;
        public static int _headerFontSize = 14;
    }
}
