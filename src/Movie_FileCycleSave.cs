/*
 * Records buffered frames into video files while keeping the output folder under a size limit.
 * fnWriteData pops frames from SnapShotBuff and opens a DIVX VideoWriter on the first frame
 * available. It stamps each frame with inWriteCnt and writes it. Before a file is opened,
 * fnFolderMalloc deletes files in name order until the estimated size fits inFolderCapacity
 * megabytes. With boMode false, a file closes after doFPS×inMaxMovieLength frames and the next
 * frame starts a new one; with boMode true, the file closes at the end of each call.
 * fnFileCycleSave_Start must run first, because it sets dyInfo, which the size check reads.
 */
using OpenCvSharp;
using System;
using System.IO;

namespace EgBM
{
    /// <summary>
    /// Writes frames popped from SnapShotBuff into video files under stFolderPath, making room
    /// first by deleting files in name order. Writing and stopping are coordinated through
    /// boThreadActive, boWriteNow and WriteLock.
    /// </summary>
    public class Movie_FileCycleSave
    {
        /// <summary>
        /// Shared service instance used here for logging and for recording error IDs.
        /// </summary>
        private EdgeService EGS = EdgeService.GetInstance();

        /// <summary>
        /// Null means no file is open, so the next frame written opens a new file.
        /// </summary>
        private VideoWriter fsVideo;
        /// <summary>
        /// Set by Start and cleared by Stop. Stop only releases anything while it is true, so a
        /// second Stop, or a Stop without Start, does nothing.
        /// </summary>
        private bool boThreadActive;
        /// <summary>
        /// Set true for the whole of fnWriteData so fnFileCycleSave_Stop can wait for it. The
        /// catch resets it too, so a failed write does not hold Stop.
        /// </summary>
        public  bool boWriteNow;

        /// <summary>
        /// Captured from stFolderPath only when Start activates. A later change to stFolderPath is
        /// seen by fnFolderMalloc's file listing, but not by the size check, until Stop and Start
        /// run again.
        /// </summary>
        private DirectoryInfo dyInfo;
        /// <summary>
        /// Holds frames for fnWriteData, which removes them one at a time; its limit is set to 300
        /// in the constructor.
        /// </summary>
        public FIFObuf SnapShotBuff = new FIFObuf();

        public string stFileType { get; set; }
        /// <summary>
        /// Length of one file in seconds, since it is multiplied by doFPS to get the frame count at
        /// which a file is closed.
        /// </summary>
        public int inMaxMovieLength { get; set; }
        /// <summary>
        /// Megabytes; fnMBtoByte converts it before it is compared with byte sizes.
        /// </summary>
        public int inFolderCapacity { get; set; }
        public string stFileBaseName { get; set; }
        /// <summary>
        /// DateTime format for the file name. Empty leaves the time out, so every file gets the
        /// same path.
        /// </summary>
        public string stFileNameTimeFormat { get; set; }
        public string stFileTailName { get; set; }
        public string stFileFormat { get; set; }
        public string stFolderPath { get; set; }
        public double doFPS { get; set; }
        public int inWidth { get; set; }
        public int inHeight { get; set; }
        /// <summary>
        /// Frames written to the current file. It is reset whenever the file closes and is the
        /// number drawn on each frame.
        /// </summary>
        public int inWriteCnt { get; set; }
        /// <summary>
        /// Draws inWriteCnt, not the clock time, onto each frame.
        /// </summary>
        public bool EnableTimestamp = true;
        /// <summary>
        /// Serialises fnWriteData calls so only one of them opens, writes or releases fsVideo at a
        /// time. Stop takes it too before it releases fsVideo and clears the buffer.
        /// </summary>
        private object WriteLock = new object();

        //--------------------------------------------------------------------

        public Movie_FileCycleSave(string FileType)
        {
            stFileType = FileType;                             //"MC" - 動画録画クラス or "IC" - 画像録画クラス
            inMaxMovieLength = 10;                             //動画録画時間長
            inFolderCapacity = 500;                            //録画データ上限サイズ
            inWriteCnt = 0;                                    //動画写真カウント

            SnapShotBuff.loMaxSnapBuffSize = 300;              //Snapバッファその最大サイズの指定

            // The name is built by plain concatenation, so the folder path must end with a
            // separator. A relative path resolves against the working directory.
            stFolderPath = "./FileTest/";                      //録画(画像)ファイルフォルダパス設定
            stFileBaseName = "";                               //ファイル名の先頭文字 設定
            // Resolves to the second, so two files opened within the same second get the same
            // path.
            stFileNameTimeFormat = "yyMMddHHmmss";             //ファイル名の時刻フォーマット
            stFileTailName = "";                               //ファイル名の追加文字 設定
            stFileFormat = "avi";                              //ファイルフォーマットを指定　デフォルトは"avi"
        }

        /// <summary>
        /// Runs on the finalizer thread, so Stop may wait there for a write still in progress.
        /// </summary>
        ~Movie_FileCycleSave()
        {
            fnFileCycleSave_Stop();
        }

        /// <summary>
        /// Only the first call after construction or after Stop takes effect; later calls leave
        /// dyInfo unchanged.
        /// </summary>
        public void fnFileCycleSave_Start()
        {
            try
            {
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(77) + ",fnFileCycleSave_Start開始");

                if (!boThreadActive)
                {
                    dyInfo = new DirectoryInfo(stFolderPath);   //ファイル保存先のDirectoryInfoを取得しておく

                    boThreadActive = true;
                }

                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(86) + ",fnFileCycleSave_Start終了");
            }
            catch (Exception ex)
            {
                // Records ERR_TRY_CATCH under MODE_SAVE, so a failed start is visible to the
                // service, not only in the log.
                EGS.SetErrorID(EdgeService.MODE_SAVE, CDefine.ERR_TRY_CATCH);
                EGS.PrintLog(LogSave.ERR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(91) + ",Try-catch,関数名:" + nameof(fnFileCycleSave_Start) + ",メッセージ内容:" + ex.Message);
            }
        }

        /// <summary>
        /// Clears the active flag, then waits for any running write, then releases the file and
        /// clears the buffer under WriteLock.
        /// </summary>
        public void fnFileCycleSave_Stop()
        {
            try
            {
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(102) + ",fnFileCycleSave_Stop開始");

                if (boThreadActive)
                {
                    boThreadActive = false;

                    // Polls every 10 ms with no time limit, so Stop blocks until fnWriteData
                    // returns or throws.
                    while (boWriteNow)
                        System.Threading.Thread.Sleep(10);              //スレッド動作用保存処理のストップwhileで止まるのを待つ

                    // fnWriteData sets boWriteNow before taking this lock, so a call that started
                    // before the wait has been waited for. A call that starts after the wait is
                    // serialised by the lock instead.
                    lock (WriteLock)
                    {
                        if (fsVideo != null)
                        {
                            fsVideo.Release();
                            fsVideo.Dispose();
                            fsVideo = null;
                            inWriteCnt = 0;
                        }

                        // Discards frames that were never written, so a restart begins with an
                        // empty buffer.
                        SnapShotBuff.Clear();
                    }
                }

                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(128) + ",fnFileCycleSave_Stop終了");
            }
            catch (Exception ex)
            {
                // Unlike Start, this catch only logs and records no error ID.
                EGS.PrintLog(LogSave.ERR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(132) + ",Try-catch,関数名:" + nameof(fnFileCycleSave_Stop) + ",メッセージ内容:" + ex.Message);
            }
        }

        //録画ファイル名作成
        private String fnCreateFileName()
        {
            try
            {
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(146) + ",fnCreateFileName開始");

                string stFileName = "";
                // With the defaults, the result is "./FileTest/" plus a 12-digit timestamp plus
                // ".avi".
                if (stFileNameTimeFormat != "")
                {
                    DateTime dtTime = DateTime.Now;
                    stFileName = stFolderPath + stFileBaseName + dtTime.ToString(stFileNameTimeFormat) + stFileTailName + "." + stFileFormat;
                }
                else
                {
                    stFileName = stFolderPath + stFileBaseName + stFileTailName + "." + stFileFormat;
                }

                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(163) + ",fnCreateFileName終了,戻り値:" + stFileName);
                return stFileName;
            }
            catch (Exception ex)
            {
                EGS.PrintLog(LogSave.ERR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(168) + ",Try-catch,関数名:" + nameof(fnCreateFileName) + ",メッセージ内容:" + ex.Message);
                // The empty path is returned to fnWriteData, which passes it to VideoWriter
                // unchanged.
                return "";
            }
        }

        // 指定サイズが収まるかをチェック
        // フォルダーサイズとリクエストサイズの合計が格納容量以下であれば、
        // 入る。

        private bool isEmpty_FolderFreeSize(long inFileSize)
        {
            try
            {
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(182) + ",isEmpty_FolderFreeSize開始,引数1:" + inFileSize);

                long lnFolderSize = fnGetFolderSize(dyInfo);

                // Example: 500 MB is 524,288,000 bytes. A folder of 300,000,000 bytes plus a
                // request of 276,480,000 gives 576,480,000, which is more than the limit, so the
                // result is false.
                if (fnMBtoByte(inFolderCapacity) < (lnFolderSize + inFileSize))
                {
                    EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(188) + ",isEmpty_FolderFreeSize終了,戻り値:false");
                    return false;
                }

                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(193) + ",isEmpty_FolderFreeSize終了,戻り値:true");
                return true;
            }
            catch (Exception ex)
            {
                EGS.PrintLog(LogSave.ERR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(199) + ",Try-catch,関数名:" + nameof(isEmpty_FolderFreeSize) + ",メッセージ内容:" + ex.Message);
                // A failure reports no room, which makes fnFolderMalloc go on deleting files.
                return false;
            }
        }

        // フォルダーサイズ
        private long fnGetFolderSize(DirectoryInfo dirInfo)
        {
            try
            {
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", $@"ファイル名:{CommonFunc.GetFileName()},Line:{CommonFunc.GetLine(213)},isEmpty_FolderFreeSize開始,引数1:{dirInfo}");

                // Counts every file in the tree recursively, including files inside subfolders.
                long folderSize = 0;
                //ファイルを見る
                foreach (System.IO.FileInfo f in dirInfo.GetFiles())
                    folderSize += f.Length;

                //ディレクトリを見る
                foreach (System.IO.DirectoryInfo d in dirInfo.GetDirectories())
                    folderSize += fnGetFolderSize(d);

                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", $@"ファイル名:{CommonFunc.GetFileName()},Line:{CommonFunc.GetLine(229)},isEmpty_FolderFreeSize終了,戻り値1:{folderSize}");
                return folderSize;
            }
            catch (Exception ex)
            {
                // Records ERR_DIRPATH and returns -1. In the comparison above, this lowers the sum
                // by one byte instead of failing.
                EGS.SetErrorID(EdgeService.MODE_SAVE, CDefine.ERR_DIRPATH);
                EGS.PrintLog(LogSave.ERR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(235) + ",Try-catch,関数名:" + nameof(fnGetFolderSize) + ",メッセージ内容:" + ex.Message);
                return -1;
            }
        }

        //フォルダ現在データサイズ + 動画データサイズがLimitサイズ以下になるよう旧動画ファイルの削除
        private void fnFolderMalloc(long inFileSize)
        {
            try
            {
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(249) + ",fnFolderMalloc開始,引数1:" + inFileSize);

                if (!isEmpty_FolderFreeSize(inFileSize))
                {
                    // Lists only top-level files, while the size also counts subfolders. If the
                    // list runs out before room is found, the loop simply ends without an error.
                    String[] stFileList = Directory.GetFiles(stFolderPath, "*");
                    // With a shared base name and a year-first time format, name order is creation
                    // order, so the oldest files are deleted first. Every file in the folder is a
                    // candidate, not only videos.
                    Array.Sort(stFileList);

                    foreach (var file in stFileList)
                    {
                        File.Delete(file);

                        // Rescans the whole tree after each deletion, so deletion stops at the
                        // first file that frees enough room.
                        if (isEmpty_FolderFreeSize(inFileSize))       //空きを確保
                        {
                            break;
                        }
                    }
                }

                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(271) + ",fnFolderMalloc終了");
            }
            catch (Exception ex)
            {
                EGS.PrintLog(LogSave.ERR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(275) + ",Try-catch,関数名:" + nameof(fnFolderMalloc) + ",メッセージ内容:" + ex.Message);
            }
        }

        //MByte→Byte変換
        private long fnMBtoByte(int inMB)
        {
            // The long literals make the multiplication 64-bit, so large megabyte counts do not
            // overflow. For example, 500 becomes 524,288,000.
            return (inMB * 1024L * 1024L);
        }

        // 録画処理の実施
        public void fnWriteData(int inWriteNum, bool boMode)
        {
            // Declared outside the try so that the catch can log how far the loop had got.
            int i = 0;
            try
            {
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", stFileType + " - ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(302) + ",fnWriteData開始,引数1:" + inWriteNum + ",引数2:" + boMode.ToString());

                // Set before waiting for the lock, so Stop sees a call that is queued as well as
                // one that is writing.
                boWriteNow = true;

                String stFileName = "";

                OpenCvSharp.Mat SnapShotMat;
                var size = new OpenCvSharp.Size(inWidth, inHeight);

                lock (WriteLock)
                {
                    // When the buffer is empty, an iteration does nothing and does not wait, so a
                    // call can write fewer than inWriteNum frames.
                    for (i = 0; i < inWriteNum; i++)
                    {
                        if (SnapShotBuff.fnExists_MemBuffItem())
                        {
                            if (fsVideo == null)
                            {
                                // Trigger mode sizes the reservation by this call's frame count;
                                // continuous mode sizes it by a full-length file.
                                if (boMode)
                                {
                                    // Reserves room for the uncompressed estimate
                                    // width×height×3×frames, multiplied in long. Example:
                                    // 640×480×3×300 is 276,480,000.
                                    fnFolderMalloc((long)inWidth * inHeight * 3 * inWriteNum);
                                }
                                else
                                {
                                    // The long product width×height×3×inMaxMovieLength is worked
                                    // out before it is converted to double for doFPS. Example:
                                    // 640×480×3×10×30 is 276,480,000 bytes.
                                    fnFolderMalloc((long)((long)inWidth * inHeight * 3 * inMaxMovieLength * doFPS));
                                }

                                stFileName = fnCreateFileName();
                                // Writes colour frames of inWidth×inHeight at doFPS; the file is
                                // opened only when a frame is actually available.
                                fsVideo = new VideoWriter(stFileName, FourCC.DIVX, doFPS, size, true);
                            }

                            SnapShotMat = SnapShotBuff.fnPopMemBuff_Mat();
                            // カウント表示
                            if (EnableTimestamp)
                            {
                                // Draws a black copy 2 px below and left of the white one for a
                                // shadow. Positions and scale are relative to 640×480. At
                                // 1280×960, black lands at (44, 916), white at (40, 920), and the
                                // font scale is 1.0.
                                SnapShotMat.PutText((inWriteCnt).ToString(), new OpenCvSharp.Point(22 * SnapShotMat.Width / 640, SnapShotMat.Height - 22 * SnapShotMat.Height / 480), OpenCvSharp.HersheyFonts.HersheyDuplex, 0.5 * SnapShotMat.Width / 640, OpenCvSharp.Scalar.Black, 1, OpenCvSharp.LineTypes.Link8, false);
                                SnapShotMat.PutText((inWriteCnt).ToString(), new OpenCvSharp.Point(20 * SnapShotMat.Width / 640, SnapShotMat.Height - 20 * SnapShotMat.Height / 480), OpenCvSharp.HersheyFonts.HersheyDuplex, 0.5 * SnapShotMat.Width / 640, OpenCvSharp.Scalar.White, 1, OpenCvSharp.LineTypes.Link8, false);
                            }
                            fsVideo.Write(SnapShotMat);

                            inWriteCnt++;
                            // Continuous mode only. For example, at 30 fps and 10 s, the file
                            // closes after 300 frames and the next frame opens a new file.
                            if (inWriteCnt >= (doFPS * inMaxMovieLength) && !boMode)
                            {
                                fsVideo.Release();
                                fsVideo.Dispose();
                                fsVideo = null;
                                inWriteCnt = 0;
                            }

                            // The popped Mat belongs to this method, so it is disposed once it has
                            // been written.
                            SnapShotMat?.Dispose();
                            SnapShotMat = null;

                            // Logs only the first and last iterations, and only when they had a
                            // frame.
                            if (i == 0 || i == inWriteNum - 1) EGS.PrintLog(LogSave.DBG1, LogSave.INFO, "DBG", stFileType + " - " + "fnWriteData IN SnapShotBuff i==" + i.ToString());
                        }
                    }

                    // トリガー保存終了時
                    if (boMode && (fsVideo != null))
                    {
                        // In trigger mode, each call produces at most one file, and the count
                        // restarts for the next call.
                        fsVideo.Release();
                        fsVideo.Dispose();
                        fsVideo = null;
                        inWriteCnt = 0;

                        EGS.PrintLog(LogSave.DBG1, LogSave.INFO, "DBG", stFileType + " - " + "fnWriteData IN トリガー保存 END");
                    }

                }
                // Cleared only after the lock is released, so Stop's wait also covers closing the
                // file.
                boWriteNow = false;

                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", stFileType + " - ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(382) + ",fnWriteData終了");
            }
            catch (Exception ex)
            {
                // Reset here as well, so a failed write does not leave Stop polling forever.
                boWriteNow = false;
                // Records the iteration that failed and the number of frames requested.
                EGS.PrintLog(LogSave.ERR, LogSave.TryCatch_Err, "ERR", stFileType + " - " + "i=[{0}],inWriteNum=[{1}]", i.ToString(), inWriteNum.ToString());
                EGS.PrintLog(LogSave.ERR, LogSave.TryCatch_Err, "ERR", stFileType + " - ファイル名:" + CommonFunc.GetFileName() + $",Line:" + CommonFunc.GetLine(387) + ",Try-catch,関数名:" + nameof(fnWriteData) + ",メッセージ内容:" + ex.Message);
            }
        }
    }
}
