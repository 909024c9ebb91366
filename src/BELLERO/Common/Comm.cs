/*
 * Shared static helpers for the WinForms application, plus a family of exceptions that carry a
 * numeric category and an error code. A static constructor captures the startup directory. AppPath
 * returns it, WriteLog writes into it, and IniFile reads it when it builds its settings path, so
 * SetAppPath must run before IniFile is first touched to move that file. The other helpers convert
 * check states, find a control's form, format postal codes, compute tax with one of six rounding
 * modes and read a colour from the settings file. Each exception subclass maps its own ErrorCode
 * enum onto the base integer code and offers static Throw helpers.
 */
namespace BELLERO.Common {
    using System;
    using System.Linq;
    using System.IO;
    using System.Windows.Forms;
    using System.Diagnostics;
    
    public class Comm {
        public static bool m_LocalServer = true;
        public static bool m_Server = true;
        public static Form MainForm = null;
        public static bool DesignMode = false;
        private static string m_AppPath = "";
        public Comm() {
        }

        /// <summary>
        /// Runs once before any Comm member is used, so AppPath is the startup directory until
        /// SetAppPath replaces it.
        /// </summary>
        static Comm() {
            Comm.m_AppPath = Application.StartupPath;
            string sx = Comm.m_AppPath;
            sx.TrimEnd('\\');
            try {
                // DesignMode becomes true only when the hosting process is named devenv. Any
                // failure reading the process name is swallowed and leaves DesignMode false.
                if ((Process.GetCurrentProcess().ProcessName != "devenv")) {
                    Comm.DesignMode = false;
                }
                else {
                    Comm.DesignMode = true;
                }
            }
            catch {
            }
        }
        
        /// <summary>
        /// Only Checked maps to true; Unchecked and Indeterminate both give false, so a round trip
        /// through Bool2CheckState never yields Indeterminate.
        /// </summary>
        public static bool CheckState2Bool(CheckState state) {
            if ((state == System.Windows.Forms.CheckState.Checked)) {
                return true;
            }
            return false;
        }
        
        public static CheckState Bool2CheckState(bool state) {
            if (state) {
                return System.Windows.Forms.CheckState.Checked;
            }
            return System.Windows.Forms.CheckState.Unchecked;
        }
        
        /// <summary>
        /// Walks up the Parent chain starting at ctl itself and returns the first Form found. It
        /// returns null when ctl is null or no ancestor is a Form.
        /// </summary>
        public static Form ParentForm(Control ctl) {
            Control item = ctl;
            while ((item != null)) {
                if ((item is Form)) {
                    break;
                }
                item = item.Parent;
            }
            return ((Form)(item));
        }
        
        public static string AppPath() {
            return Comm.m_AppPath;
        }
        
        /// <summary>
        /// Replaces the directory used by AppPath and WriteLog. IniFile builds its path once in its
        /// static constructor, so a change made after that is not seen there.
        /// </summary>
        public static void SetAppPath(string Path) {
            Comm.m_AppPath = Path;
        }
        
        /// <summary>
        /// 郵便番号を3-4にして返す
        /// </summary>
        /// <param name="post">≪入力≫郵便番号</param>
        /// <returns>≪出力≫郵便番号</returns>
        public static string FormatPost(string post) {
            // Removes hyphens and inserts one after the third character: "1234567" or "123-4567"
            // both give "123-4567". With three or fewer digits the trimmed input is returned
            // unchanged, and a null post throws on Trim.
            post = post.Trim();
            string work = post.Replace("-", string.Empty);
            if ((work.Length > 3)) {
                return string.Format("{0}-{1}", work.Substring(0, 3), work.Substring(3));
            }
            return post;
        }
        
        /// <summary>
        /// 郵便番号を〒xxx-xxxにして返す
        /// </summary>
        /// <param name="post">≪入力≫郵便番号</param>
        /// <returns>≪出力≫郵便番号</returns>
        public static string FormatPostM(string post) {
            // Uses the same split as FormatPost, with a postal mark prefix. "1234567" gives
            // "〒123-4567", a blank input gives "", and a short value such as "12" gives "〒12".
            post = post.Trim();
            string work = post.Replace("-", string.Empty);
            if ((work.Length > 3)) {
                return string.Format("〒{0}-{1}", work.Substring(0, 3), work.Substring(3));
            }
            else {
                if ((post == "")) {
                    return "";
                }
            }
            return ("〒" + post);
        }
        
        /// <summary>
        /// 消費税計算
        /// </summary>
        /// <param name="uriage">≪入力≫売上金額</param>
        /// <param name="taxrate">≪入力≫税率</param>
        /// <param name="marume">≪入力≫丸め区分</param>
        /// <returns>≪出力≫消費税</returns>
        public static int GetTax(int uriage, int taxrate, int marume) {
            long kei;
            long msb;
            long lsb;
            long lx;

            // Each mode picks a unit kei and a threshold msb. The remainder below kei is dropped
            // when it is less than msb; otherwise the amount is raised to the next multiple of
            // kei. An msb equal to kei always truncates, an msb of 1 raises any non-zero
            // remainder, and an msb of half of kei rounds half up.
            switch (marume) {
                case 1:
                    //四捨五入-100円単位
                    kei = 100;
                    msb = 50;
                    break;
                case 2:
                    //切り捨て-100円単位
                    kei = 100;
                    msb = 100;
                    break;
                case 3:
                    //切り上げ-100円単位
                    kei = 100;
                    msb = 1;
                    break;
                case 4:
                    //四捨五入-1000円単位
                    kei = 1000;
                    msb = 500;
                    break;
                case 5:
                    //切り捨て-1000円単位
                    kei = 1000;
                    msb = 1000;
                    break;
                case 6:
                    //切り上げ-1000円単位
                    kei = 1000;
                    msb = 1;
                    break;
                default:
                    // Any marume outside 1 to 6 throws a plain Exception, not a TalsarelException.
                    throw(new System.Exception("不正な丸め区分です。"));
            }
            // The product is computed as long before Abs, so large amounts times the rate do not
            // overflow int. Rounding works on the magnitude, so negative sales round the same way
            // as positive ones.
            lx = System.Math.Abs(((long)(uriage) 
                        * taxrate));
				lsb = lx % kei;
            // Example with uriage 1234, taxrate 8 and marume 1: lx is 9872 and lsb is 72, which is
            // not below 50, so lx becomes 9900 and the result is 99. With marume 2 it would be
            // 9800 and 98.
            if ((lsb < msb)) {
							lx = lx - lsb;
						}
            else {
							lx = lx + (kei - lsb);
						}

            // Dividing by 100 treats taxrate as a percentage, and the sign of uriage is restored
            // here. Convert.ToInt32 throws OverflowException if the result does not fit in int.
            if ((uriage < 0)) {
                return System.Convert.ToInt32((-lx / 100));
            }
            else {
                return System.Convert.ToInt32((lx / 100));
            }
        }
        
        // 原価色取得
        public static System.Drawing.Color GetGenkaColor() {
						string sRGB;
						string[] sTmp;
						// Reads an R,G,B triple from section SEIKYU, key AMIKAKE, and falls back
						// to "200,230,255" when the key is absent.
						sRGB = IniFile.GetIniString("SEIKYU", "AMIKAKE", "200,230,255");
						// An empty setting falls back to the system Window colour.
						if ((sRGB == string.Empty)) {
							return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Window);
						}

						sTmp = sRGB.Split(',');
						// Anything other than exactly three comma-separated parts also falls back
						// to Window. Non-numeric parts throw FormatException, and values outside 0
						// to 255 make FromArgb throw ArgumentException.
						if ((sTmp.Length != 3)) {
							return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Window);
						}

						return System.Drawing.Color.FromArgb(System.Convert.ToInt32(sTmp[0]), 
																	System.Convert.ToInt32(sTmp[1]), 
																	System.Convert.ToInt32(sTmp[2])); 
					}
        
        public static int GetNumValue(string Value, int Col) {
            string[] sSplit;
						// Picks the Col-th comma-separated field, so ("10,20,30", 1) gives 20. A
						// Col past the end throws IndexOutOfRangeException, and a non-numeric
						// field throws FormatException.
						sSplit = Value.Split(',');
						return System.Convert.ToInt32(sSplit[Col]);
					}

        public static string ToStringValue(params int[] val)
        {
            // The inverse of GetNumValue: (10, 20, 30) becomes "10,20,30", and no arguments give
            // an empty string.
            string[] tarr = new string[val.Length];
            for (int hh = 0; hh < val.Length; hh++)
                tarr[hh] = val[hh].ToString();

            return string.Join(",", tarr);
        }

        public static void WriteLog(string Text)
        {
            try
            {
                System.IO.StreamWriter sw;
                // Appends to Error.LOG in AppPath, creating the file if needed. Each entry is
                // wrapped in asterisks with a sortable "u" stamp of the local time. Every
                // exception, including a missing directory, is swallowed, so logging never throws
                // to the caller.
                sw = new System.IO.StreamWriter(AppPath() + "\\Error.LOG", true);
                sw.Write("***** " + System.DateTime.Now.ToString("u") + ":" + Text + " ***** \r\n");
                sw.Flush();
                sw.Close();
            }
            catch
            {
            }
        }
    }


    /// <summary>
    /// TalsarelException
    /// </summary>
    [Serializable()]
    public class TalsarelException : System.ApplicationException {
        // エラーのカテゴリ
        public enum Category {
            /// <summary>
            /// The category field stores the numeric values of these members, so their order
            /// matters to any code that compares integers.
            /// </summary>
            LicenseKey,     // ライセンスキーのエラー
            InputCheck,     // 入力範囲のエラー
            SQLServer,      // SQLServerのエラー
        };

        /// <summary>
        /// Holds a Category value as an int. It stays 0 when the message-only constructor is used,
        /// and the subclasses set it through their fixed category.
        /// </summary>
        public int category;

        // エラーのコード
        public int code;

        public TalsarelException(string msg) : 
                base(msg) {
        }

        public TalsarelException(TalsarelException.Category category, int code) : 
                base() {
            this.category = ((int)(category));
            this.code = code;
        }

        public TalsarelException(TalsarelException.Category category, int code, string msg) : 
                base(msg) {
            this.category = ((int)(category));
            this.code = code;
        }
    }
    
    /// <summary>
    /// ライセンスキー例外
    /// </summary>
    [Serializable()]
    public class LicenseKeyException : BELLERO.Common.TalsarelException {
        // エラーのコード
        public enum ErrorCode {
            /// <summary>
            /// Stored as its int value in the base code field and read back through the typed code
            /// property.
            /// </summary>
            SUCCESS,                // 正常
            UNKNOWN,                // エラー
            LICENSE_AVAILABLE,      // データベースで使うことができない
            NOT_FOUND,              // ライセンスキーがセットされていない
            INVALID_USER,           // ライセンスキー違反
        };

        public LicenseKeyException(LicenseKeyException.ErrorCode code) : 
                base(BELLERO.Common.TalsarelException.Category.LicenseKey, ((int)(code))) {
        }

        public LicenseKeyException(LicenseKeyException.ErrorCode code, string msg) : 
                base(BELLERO.Common.TalsarelException.Category.LicenseKey, ((int)(code)), msg) {
        }

        /// <summary>
        /// These helpers always throw, so a call never returns to its caller.
        /// </summary>
        public static void Throw(LicenseKeyException.ErrorCode code, string msg) {
            throw (new LicenseKeyException(code, msg));
        }

        public static void Throw(LicenseKeyException.ErrorCode code) {
            throw (new LicenseKeyException(code));
        }

        /// <summary>
        /// Hides the base integer field with a typed view. Reads and writes use the same storage,
        /// so base.code and this property always agree.
        /// </summary>
        public LicenseKeyException.ErrorCode code {
            get {
                return ((LicenseKeyException.ErrorCode)(base.code));
            }
            set {
                base.code = ((int)(value));
            }
        }
    }
    
    /// <summary>
    /// 入力チェック時の例外
    /// </summary>
    [Serializable()]
    public class InputCheckException : BELLERO.Common.TalsarelException {
        // エラーのコード
        public enum ErrorCode {
            SUCCESS,                // 正常
            UNKNOWN,                // エラー
            DATE_RANGE,             // 日付の範囲チェックでエラー
            VALUE_RANGE,            // 数値の範囲チェックでエラー
        };

        // エラー発生したコントロールが指定できる場合のみ
        public System.Windows.Forms.Control Target;

        public InputCheckException(InputCheckException.ErrorCode code) : 
                base(BELLERO.Common.TalsarelException.Category.InputCheck, ((int)(code))) {
        }

        public InputCheckException(InputCheckException.ErrorCode code, string msg) : 
                base(BELLERO.Common.TalsarelException.Category.InputCheck, ((int)(code)), msg) {
        }

        public static void Throw(InputCheckException.ErrorCode code, string msg) {
            throw (new InputCheckException(code, msg));
        }

        public static void Throw(InputCheckException.ErrorCode code) {
            throw (new InputCheckException(code));
        }

        /// <summary>
        /// Records the offending control in Target so a handler can find it. The message stays the
        /// default one.
        /// </summary>
        public static void Throw(System.Windows.Forms.Control Target, InputCheckException.ErrorCode code) {
            InputCheckException exception = new InputCheckException(code);
            exception.Target = Target;
            throw (exception);
        }

        public InputCheckException.ErrorCode code {
            get {
                return ((InputCheckException.ErrorCode)(base.code));
            }
            set {
                base.code = ((int)(value));
            }
        }
    }
    
    /// <summary>
    /// SQLServer関係の例外
    /// </summary>
    [Serializable()]
    public class SQLServerException : BELLERO.Common.TalsarelException {
        // エラーのコード
        public enum ErrorCode {
            SUCCESS,                // 正常
            UNKNOWN,                // エラー
            LOCK_TIMEOUT,           // ロックタイムアウト
        };

        // エラー発生したコントロールが指定できる場合のみ
        public System.Windows.Forms.Control Target;

        public SQLServerException(SQLServerException.ErrorCode code) : 
                base(BELLERO.Common.TalsarelException.Category.SQLServer, ((int)(code))) {
        }

        public SQLServerException(SQLServerException.ErrorCode code, string msg) : 
                base(BELLERO.Common.TalsarelException.Category.SQLServer, ((int)(code)), msg) {
        }

        public static void Throw(SQLServerException.ErrorCode code, string msg) {
            throw (new SQLServerException(code, msg));
        }

        public static void Throw(SQLServerException.ErrorCode code) {
            throw (new SQLServerException(code));
        }

        /// <summary>
        /// Follows the same pattern as InputCheckException: the control goes into Target before the
        /// throw.
        /// </summary>
        public static void Throw(System.Windows.Forms.Control Target, SQLServerException.ErrorCode code) {
            SQLServerException exception = new SQLServerException(code);
            exception.Target = Target;
            throw (exception);
        }

        public SQLServerException.ErrorCode code {
            get {
                return ((SQLServerException.ErrorCode)(base.code));
            }
            set {
                base.code = ((int)(value));
            }
        }
    }
}
