/*
 * Takes ImageData items from SnapShotBuff and writes each one as an image file into one folder,
 * deleting files first whenever the folder would go over a size cap. fnFileCycleSave_Start binds
 * the folder to measure and marks the cycle active. fnWriteData is then called with how many
 * buffered frames to write. fnFileCycleSave_Stop, which the finalizer also runs, marks the cycle
 * inactive and drops any frames still queued. The start, stop and file methods catch their own
 * exceptions and log them through EdgeService, so failures appear as log lines and fallback return
 * values rather than thrown errors.
 */
using System;
using System.IO;

namespace EgBM
{
    public class Image_FileCycleSave
    {
        EdgeService EGS = EdgeService.GetInstance();
        /// <summary>
        /// Frames queued here are what fnWriteData saves. The constructor caps the queue at 300
        /// items.
        /// </summary>
        public FIFObuf SnapShotBuff = new FIFObuf();

        /// <summary>
        /// Folder size cap in megabytes, converted by fnMBtoByte. The default 500 means 524,288,000
        /// bytes.
        /// </summary>
        public int inFolderCapacity { get; set; }
        public string stFileBaseName { get; set; }
        public string stFileNameTimeFormat { get; set; }
        public string stFileTailName { get; set; }
        public string stFileFormat { get; set; }
        public string stFolderPath { get; set; }
        public double doFPS { get; set; }
        /// <summary>
        /// inWidth and inHeight only feed the per-file space estimate in fnWriteData; they do not
        /// change the saved image.
        /// </summary>
        public int inWidth { get; set; }
        public int inHeight { get; set; }
        private bool boThreadActive;                //サイクル保存スレッド開始停止の設定
        /// <summary>
        /// Folder measured by the free-space check. It is assigned only in fnFileCycleSave_Start,
        /// from stFolderPath as it stands at that moment, so the path should be set before Start.
        /// </summary>
        DirectoryInfo dyInfo;
        public Image_FileCycleSave()
        {
            inFolderCapacity = 500;
            SnapShotBuff.loMaxSnapBuffSize = 300;
            // The trailing slash matters, because file names are built by plain concatenation with
            // stFolderPath, not Path.Combine.
            stFolderPath = "./FileTest/";
            stFileBaseName = "";
            stFileNameTimeFormat = "yyMMddHHmmss";
            stFileTailName = "_1";
            stFileFormat = "jpeg";
        }
        ~Image_FileCycleSave()
        {
            fnFileCycleSave_Stop();
        }

        public void fnFileCycleSave_Start()
        {
            try
            {
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(64) + ",fnFileCycleSave_Start開始");
                // A repeated Start while already active keeps the existing DirectoryInfo, so a
                // path change takes effect only after Stop and then Start.
                if (!boThreadActive)
                {//画像ファイル作成スレッド起動
                    dyInfo = new DirectoryInfo(stFolderPath);
                    boThreadActive = true;
                }
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(73) + ",fnFileCycleSave_Start終了");
            }
            catch (Exception ec)
            {
                EGS.PrintLog(LogSave.CRT, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(77) + ",Try-catch,関数名:fnFileCycleSave_Start,メッセージ内容:" + ec.Message);
            }
        }
        public void fnFileCycleSave_Stop()
        {
            try
            {
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(88) + ",fnFileCycleSave_Stop開始");
                if (boThreadActive)
                {
                    boThreadActive = false;
                    // Frames still queued are discarded on stop, not written.
                    SnapShotBuff.Clear();
                }
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(97) + ",fnFileCycleSave_Stop終了");
            }
            catch (Exception ec)
            {
                EGS.PrintLog(LogSave.CRT, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(101) + ",Try-catch,関数名:fnFileCycleSave_Stop,メッセージ内容:" + ec.Message);
            }
        }
        //--------------------------------------------------ファイル保存関数
        private string fnCreateFileName(ImageData imagedata)  //保存ファイル名作成
        {
            try
            {
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(115) + ",fnCreateFileName開始");
                string Name = "";
                // With the defaults the result is ./FileTest/ followed by the frame's 12-digit
                // yyMMddHHmmss time and then _1.jpeg. An empty time format gives the same name to
                // every frame. The extension from stFileFormat is what SaveImage uses to pick the
                // encoding.
                if (stFileNameTimeFormat != "")
                {
                    Name = stFolderPath + stFileBaseName + imagedata.dt.ToString(stFileNameTimeFormat) + stFileTailName + "." + stFileFormat;
                }
                else
                {
                    Name = stFolderPath + stFileBaseName + stFileTailName + "." + stFileFormat;
                }
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(131) + ",fnCreateFileName終了,戻り値:" + Name);
                return Name;
            }
            catch (Exception ec)
            {
                EGS.PrintLog(LogSave.CRT, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(136) + ",Try-catch,関数名:fnCreateFileName,メッセージ内容:" + ec.Message);
                return "";//エラーした場合
            }
        }
        /// <summary>
        /// Returns true when the folder has room for one more file of inFileSize bytes, that is,
        /// when current size plus inFileSize does not exceed the cap. An exception yields false,
        /// which makes fnFolderMalloc go on to delete files.
        /// </summary>
        private bool isEmpty_FolderFreeSize(long inFileSize)
        { //容量　     　 MB
            try
            {
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(150) + ",isEmpty_FolderFreeSize開始,引数1:" + inFileSize);

                long inFolderSize = fnGetFolderSize(dyInfo);     //現在のフォルダサイズ
                if (fnMBtoByte(inFolderCapacity) < inFolderSize + inFileSize)
                {
                    EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(156) + ",isEmpty_FolderFreeSize終了,戻り値:false");
                    return false;//フォルダ容量不足
                }
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(161) + ",isEmpty_FolderFreeSize終了,戻り値:true");
                return true;
            }
            catch (Exception ec)
            {
                EGS.PrintLog(LogSave.CRT, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(167) + ",Try-catch,関数名:isEmpty_FolderFreeSize,メッセージ内容:" + ec.Message);
                return false;
            }
        }
        /// <summary>
        /// Sums file lengths recursively through subfolders. Any error makes this call return -1,
        /// so a failing subfolder adds -1 to its parent's total.
        /// </summary>
        private long fnGetFolderSize(DirectoryInfo dirInfo)            //指定フォルダ内、フォルダを含んだサイズ
        {
            try
            {
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(181) + ",fnGetFolderSize開始,引数1" + dirInfo);

                long Size = 0;                                        //現在のサイズ
                //ファイルサイズを加算
                foreach (FileInfo fileInfo in dirInfo.GetFiles())
                {
                    Size += fileInfo.Length;
                }
                //フォルダ内のフォルダのサイズを再帰
                foreach (DirectoryInfo subFolder in dirInfo.GetDirectories())
                {
                    Size += fnGetFolderSize(subFolder);
                }
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(196) + ",fnGetFolderSize終了,戻り値: " + Size);
                return Size;
            }
            catch (Exception ec)
            {
                EGS.PrintLog(LogSave.CRT, LogSave.TryCatch_Err, "CRT", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(201) + ",Try-catch,関数名:fnGetFolderSize,メッセージ内容:" + ec.Message);
                return -1;//エラーした場合
            }
        }
        private void fnFolderMalloc(long inFileSize)
        {
            try
            {
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(214) + ",fnFolderMalloc開始,引数1" + inFileSize);

                // Deletes top-level files of stFolderPath in sorted name order, measuring again
                // after each deletion, until the estimate fits. With a fixed base name and tail,
                // the yyMMddHHmmss stamp makes the oldest frames sort first. Files in subfolders
                // count toward the size but are never deleted here.
                if (!isEmpty_FolderFreeSize(inFileSize))
                {
                    string[] filePaths = Directory.GetFiles(stFolderPath, "*");
                    Array.Sort(filePaths);
                    foreach (string filePath in filePaths)
                    {
                        File.Delete(filePath);
                        if (isEmpty_FolderFreeSize(inFileSize))
                        {
                            break;
                        }
                    }
                }
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(237) + ",fnFolderMalloc終了");
            }
            catch (Exception ec)
            {
                EGS.PrintLog(LogSave.CRT, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(241) + ",Try-catch,関数名:fnFolderMalloc,メッセージ内容:" + ec.Message);
            }
        }
        private long fnMBtoByte(int inMB)                     //MBからBytのcast
        {
            // The long literals make the multiplication 64-bit, so large capacities do not
            // overflow int.
            return inMB * 1024L * 1024L;
        }
        public void fnWriteData(int inWriteNum)
        {
            try
            {
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(265) + ",fnWriteData開始,引数1" + inWriteNum);

                // Runs inWriteNum times even if the buffer empties early; passes that find no item
                // do nothing.
                for (int i = 0; i < inWriteNum; i++)
                {  //バッファから画像データ取り出しファイルに保存
                    if (SnapShotBuff.fnExists_MemBuffItem())
                    {
                        // Reserves room for an uncompressed frame at 3 bytes per pixel before
                        // popping; for example, 640x480 gives 921,600 bytes.
                        fnFolderMalloc(inWidth * inHeight * 3);
                        ImageData data = SnapShotBuff.fnPopMemBuff_ImageData();
                        string strFilePath = fnCreateFileName(data);
                        // If fnCreateFileName failed, the path here is empty. Any exception ends
                        // the whole loop and leaves the remaining frames in the queue.
                        data.img.SaveImage(strFilePath);
                    }
                }
                EGS.PrintLog(LogSave.DBG2, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(289) + ",fnWriteData終了");
            }
            catch (Exception ec)
            {
                EGS.PrintLog(LogSave.CRT, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine(293) + ",Try-catch,関数名:fnWriteData,メッセージ内容:" + ec.Message);
            }
        }
    }
}
