/*
 * Writes timestamped, level-tagged lines to log files that roll over once they hold a set number
 * of lines. Init stores the base name, folder, level bitmask and per-file line limit. LogOutput
 * then filters each message by level, picks a new file when none is current or the current one has
 * reached the limit, and appends the line through WriteLog. Init and ResetLevelFilter change
 * settings without taking the lock.
 */
using System;
using System.IO;

namespace EgBM
{
    /// <summary>
    /// Process-wide singleton. All writes are serialised on Lock.
    /// </summary>
    public sealed class LogSave
    {

        static private LogSave logsave = new LogSave();
        private object Lock = new System.Object();
        /// <summary>
        /// Levels are single bits, so the filter is an OR of them. For example, 0x0007 lets INF,
        /// CRT and ERR through and drops DBG1 and DBG2.
        /// </summary>
        public const ushort INF = 0x0001;//情報「General Information」
        public const ushort CRT = 0x0002;//緊急 「Critical error」
        public const ushort ERR = 0x0004;//エラー「Error detected」(ＲＴＯＳからのエラー返信発生時)
        public const ushort DBG1 = 0x0008;//機能スタート終了 「used for debugging」（InitやstartやStop終了開始のみを出力）
        public const ushort DBG2 = 0x0010;//予備（上記以外の途中経過を保存）

        /// <summary>
        /// Several codes share a value; for example, 0x00001000 is used by RTOS_START, API_Err and
        /// FB_IN_PARAMETER, so the logged number alone does not tell them apart.
        /// </summary>
        public static readonly uint EXE_START = 0x00000000;
        public static readonly uint EXE_STOP = 0x00000001;
        public static readonly uint RTOS_START = 0x00001000;
        public static readonly uint RTOS_STOP = 0x00001001;
        public static readonly uint API_Err = 0x00001000;
        public static readonly uint StartupArg = 0x00002000;
        public static readonly uint XMLFile = 0x00004000;
        public static readonly uint TryCatch_Err = 0x00005000;
        public static readonly uint PARAMETER_Err = 0x00006000;
        public static readonly uint INFO = 0x00009000;
        public static readonly uint FB_IN_PARAMETER = 0x00001000;
        public static readonly uint FB_OUT_PARAMETER = 0x00002000;
        public static readonly uint Function_StartEnd = 0x00003000;
        //------------------------ここから変数--------------------------------//

        private string szlogname;                                       //ログのファイル名
        private string szlogdestpath;                                //ログの保存先
        private ushort uilevelfilter;                                    //ログのレベル
        /// <summary>
        /// uirecord is the line limit per file and uiLineCount counts the lines in the current
        /// file. Both are ushort, so a limit can be at most 65,535.
        /// </summary>
        private ushort uirecord;                                         //ログ1ファイルの行数上限
        private ushort uiLineCount;                                  //ログの行数記憶の数

        /// <summary>
        /// Suffix counter for a name that already exists and is full. It resets to 0 whenever a
        /// fresh name is free.
        /// </summary>
        private ushort uiSameFileCount; //時間同一結果がでた時のファイル分割数

        private bool boInitComp;
        private bool boWriteNow;
        private string szLogFileName;
        private string szLogFilePath;

        //------------------------ここから関数--------------------------------//
        private LogSave()
        {
        }
        static public LogSave GetInstance()
        {
            return logsave;
        }

        /// <summary>
        /// Nothing is touched on disk here; the folder and first file are created on the first
        /// LogOutput that passes the filter. Calling Init again resets the count and forces a new
        /// file.
        /// </summary>
        public bool Init(string szLogName, string szLogDestPath, ushort uiLevelFilter, ushort uiRecord)      //初期設定関数//どのIFAACでも同じ
        {
            try
            {
                szlogname = szLogName;
                szlogdestpath = szLogDestPath;
                uilevelfilter = uiLevelFilter;
                uirecord = uiRecord;

                uiLineCount = 0;

                boWriteNow = false;
                boInitComp = true;
                return true;

            }
            catch
            {
                return false;
            }
        }
        public bool ResetLevelFilter(ushort uiLevelFilter)
        {
            try
            {
                uilevelfilter = uiLevelFilter;
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Returns 0 when the line is written, 1 before Init, 2 when the level is filtered out, and
        /// 3 when rollover or writing fails.
        /// </summary>
        public int LogOutput(ushort uiLevel, uint ulErrCode, string szMsg)
        {
            try
            {
                lock (Lock)
                {

                    // 初期化完了しているか確認
                    if (!boInitComp)
                    {
                        return 1;
                    }

                    // レベル
                    if ((uilevelfilter & uiLevel) == 0)
                    {
                        return 2;
                    }

                    // With uirecord 1000, the 1000th write brings the count to 1000, so the next
                    // call rolls over to a new file before writing.
                    if (uiLineCount >= uirecord)
                    {
                        boWriteNow = false;
                    }

                    if (!boWriteNow)
                    {

                        uiLineCount = 0;

                        // 現在時刻を保持
                        DateTime dtNow;
                        dtNow = DateTime.Now;

                        // フォルダ存在確認
                        DirectoryInfo di = new DirectoryInfo(szlogdestpath);
                        if (!di.Exists)
                        {
                            di.Create();
                        }

                        // ファイル名作成
                        szLogFileName = szlogname + "_" + dtNow.ToString("yyyyMMddHHmmss") + ".log";
                        szLogFilePath = System.IO.Path.Combine(szlogdestpath, szLogFileName);

                        // ファイル存在確認
                        if (!System.IO.File.Exists(szLogFilePath))
                        {
                            uiSameFileCount = 0;

                            // The file is created and closed at once; WriteLog reopens it in
                            // append mode for every line.
                            System.IO.File.Create(szLogFilePath).Close();

                        }
                        // ファイル空き容量確認
                        else
                        {
                            // An existing file with the same second-resolution name is reused, and
                            // its lines are counted so the limit covers them. Only if it is
                            // already full does the name gain a (n) suffix from uiSameFileCount.
                            using (System.IO.StreamReader sr = System.IO.File.OpenText(szLogFilePath))
                            {
                                while (sr.ReadLine() != null)
                                {
                                    uiLineCount++;
                                }

                                //指定行数より大きい場合
                                if (uiLineCount >= uirecord)
                                {

                                    uiLineCount = 0;
                                    uiSameFileCount++;

                                    szLogFileName = szlogname + "_" + dtNow.ToString("yyyyMMddHHmmss") + "(" + uiSameFileCount + ").log";
                                    szLogFilePath = System.IO.Path.Combine(szlogdestpath, szLogFileName);
                                }
                            }
                        }

                        boWriteNow = true;
                    }

                    // A failed write is reported as 3, like an exception.
                    if (!WriteLog(szLogFilePath, uiLevel, ulErrCode, szMsg))
                    {
                        return 3;
                    }

                    return 0;
                }
            }
            catch
            {
                return 3;
            }


        }
        private bool WriteLog(string LogFilePath, ushort uiLevel, uint ulErrCode, string cMsg)//ログに書くための関数
        {
            try
            {
                DateTime dtNow;
                dtNow = DateTime.Now;

                string Level;
                switch (uiLevel)
                {
                    case (LogSave.INF):
                        Level = "INF";
                        break;
                    case (LogSave.CRT):
                        Level = "CRT";
                        break;
                    case (LogSave.ERR):
                        Level = "ERR";
                        break;
                    case (LogSave.DBG1):
                        Level = "DBG1";
                        break;
                    case (LogSave.DBG2):
                        Level = "DBG2";
                        break;
                    default:
                        Level = "";
                        break;
                }

                using (System.IO.StreamWriter LogFile = new System.IO.StreamWriter(LogFilePath, true, System.Text.Encoding.GetEncoding("UTF-8")))
                {

                    // The code is padded to at least four hex digits, so EXE_STOP prints as
                    // 0x0001. A level that is not exactly one known bit, such as 0x0003, passes
                    // the filter if any of its bits match but gets an empty level field.
                    string szMsg = string.Format(@"{0},{1},0x{2:x4},{3}", dtNow, Level, ulErrCode, cMsg);

                    LogFile.WriteLine(szMsg);
                    // The count rises only after WriteLine returns, so it follows the lines
                    // written to the current file.
                    uiLineCount++;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
