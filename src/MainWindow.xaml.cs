/*
 * Runs a hidden camera-recording service: it loads settings, measures the camera frame rate, then
 * reacts to Execute and Trigger flag edges by saving movie chunks, still images or a live stream.
 * A background task waits on SemExecute and, under CmdLock, runs CmdExecute, which compares EGS
 * flags with boPrevExecute and boPrevTrigger to choose rise, on or fall handlers. An Execute rise
 * queues thGetImage, which reads and resizes frames while boPrevExecute is TRUE and hands clones
 * to thMovieShutter, thImageShutter and Live. The shutter tasks fill ring buffers and pass frame
 * sets to the cycle and trigger savers, sharing flags and counters with the capture loop.
 */
using System;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using OpenCvSharp;

using RTedge.EGDEFINE;


namespace EgBM
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// fnInitInstance overwrites this only when EGS.Cam_Instance is 1 to 4; otherwise it stays
        /// 1. The capture code opens local device inCamIns - 1, so instance 3 opens device 2, and
        /// SetPlaceName uses it for the default name "Camera#3".
        /// </summary>
        public static int inCamIns = 1;// C#Object Listの使用するカメラのインデックス

        // =========================================================
        // private property variable
        // =========================================================

        // EGS private
        //
        // snapshot
        private bool boTriggerNow_Movie = false;
        /// <summary>
        /// Set by fnMovTrigger_Rise; while true, thMovieShutter counts kept frames in
        /// inOffSetCnt_Movie until the trigger offset is reached, writes the trigger clip and then
        /// clears it.
        /// </summary>
        private bool boOffsetCntFlg_Movie = false;
        /// <summary>
        /// Incremented by JudgExecMovieShutter only when a frame skip is configured, and reset to 0
        /// each time thGetImage starts; its remainder against inMovie_FrameSkip + 1 decides which
        /// frames are kept.
        /// </summary>
        private UInt32 uinGetImgCnt_Movie = 0;
        /// <summary>
        /// Counts frames pushed into the movie ring buffer in cycle modes; when it reaches
        /// inCycleNum_Movie, thMovieShutter writes one cycle chunk and sets it back to 0.
        /// </summary>
        private int inShutterCnt_Movie = 0;
        /// <summary>
        /// Frames counted since a movie trigger; compared with inMovie_TriggerOffset * doMovieFPS
        /// to decide when the trigger clip is written. fnClearCounter resets it when capture stops.
        /// </summary>
        private int inOffSetCnt_Movie = 0;
        /// <summary>
        /// Rate of the frames actually kept after frame skip, set on each movie Execute rise; for
        /// example doFPS 30 with Movie_FrameSkip 2 gives 10. It sizes the ring buffer, the cycle
        /// chunk and the trigger offset.
        /// </summary>
        private double doMovieFPS = 0;
        /// <summary>
        /// Result of fnCheckMovSettings, computed once in fnInitCam; any nonzero value makes
        /// fnMovExecute_Rise publish it as Save_ErrorID and refuse to start movie saving.
        /// </summary>
        private uint uinSettingErr_Movie = 0;       // 動画設定エラー
        // Save and live modes that the last Execute rise ran with, so that the fall stops the
        // same parts even when the settings changed in between.
        private ushort usRiseSaveMode = 0;
        private ushort usRiseLiveMode = 0;

        /// <summary>
        /// Number of thMovieShutter tasks currently running: each task adds one at start and
        /// removes one in its finally block. JudgExecMovieShutter drops the frame once this exceeds
        /// inMaxTaskCnt, so a slow writer cannot pile up unbounded tasks.
        /// </summary>
        public int inShutterTaskCnt_Movie = 0;
        //
        // camera
        private bool boCaptureFlg = false;
        /// <summary>
        /// Created by thTimer on each still-image Execute rise and stopped, disposed and set to
        /// null by fnImgExecute_Fall. Its Elapsed handler only raises boShutterFlg_Img;
        /// System.Timers.Timer repeats by default, so one tick per interval.
        /// </summary>
        private System.Timers.Timer timer;
        //
        // image
        private bool boTriggerNow_Image = false;
        /// <summary>
        /// Set by fnImgTrigger_Up and cleared when the trigger snapshot is written; while it is
        /// set, further trigger passes do not restart the offset count.
        /// </summary>
        private bool boOffsetCntFlg_Image = false;
        /// <summary>
        /// Images counted since a still-image trigger; compared with inImage_TriggerOffset, so the
        /// offset is measured in stored images, not seconds.
        /// </summary>
        private int inOffSetCnt_Image = 0;
        /// <summary>
        /// Raised by the timer tick and cleared by the capture loop right after it has dispatched a
        /// frame with the flag, so each tick causes at most one timed image.
        /// </summary>
        private bool boShutterFlg_Img = false;
        /// <summary>
        /// Holds the result of fnCheckImgSettings from fnInitCam; a nonzero value blocks
        /// fnImgExecute_Rise.
        /// </summary>
        private uint uinSettingErr_Img = 0;       // 静止画設定エラー

        /// <summary>
        /// Same in-flight task counter as the movie one, for thImageShutter tasks, checked against
        /// inMaxTaskCnt by JudgExecImageShutter.
        /// </summary>
        public int inShutterTaskCnt_Image = 0;
        //
        // cycle_save
        private double doFPS = 0;

        // トリガマーク共通
        private bool boEthCamUseFlg = false;//カメラが解放されているか（bool型）
        /// <summary>
        /// Becomes true only after every step of InitEndFunc has returned; if init throws, it stays
        /// false and CmdExecute logs and ignores every command.
        /// </summary>
        public bool IsInitEndFlag = false;//init済みかを判定する

        /// <summary>
        /// Whole-frame rectangle of the resized size; drawing it with thickness 2 outlines the
        /// frame that follows a trigger.
        /// </summary>
        private OpenCvSharp.Rect rect;

        /// <summary>
        /// Receives a cloned frame per capture when live mode is not OFF, and its HTTP server is
        /// started and stopped by the live rise and fall handlers; it is also the window's
        /// DataContext.
        /// </summary>
        private LiveStream Live;

        // Indicator管理 
        private EdgeService EGS = EdgeService.GetInstance();

        // Executeトリガ管理
        public System.Threading.Semaphore SemExecute = new System.Threading.Semaphore(0, 5); // Executeトリガ用セマフォ
        /// <summary>
        /// CancelExecuteTask cancels this token and then wakes the semaphore so thExecuteTask can
        /// leave its loop.
        /// </summary>
        public CancellationTokenSource ExecuteTokenSource = new CancellationTokenSource();    // キャンセル用トークンソース
        /// <summary>
        /// Held across each whole CmdExecute run, so edge detection, the handlers and the boPrev
        /// flags they update are done as one step and never interleave.
        /// </summary>
        public object CmdLock = new object();

        /// <summary>
        /// Writes movie files at every cycle chunk; the trigger saver below writes clips around a
        /// trigger. Both take frames from Movie_FrameBuff through their own SnapShotBuff.
        /// </summary>
        public Movie_FileCycleSave MovieFCS_Cycle = new Movie_FileCycleSave("Movie_Cycle");
        public Movie_FileCycleSave MovieFCS_Trigger = new Movie_FileCycleSave("Movie_Trigger");
        /// <summary>
        /// Ring of cloned movie frames filled by thMovieShutter; its size is set on each movie rise
        /// and it is cleared on the movie fall.
        /// </summary>
        public RINGbuf Movie_FrameBuff = new RINGbuf();

        public Image_FileCycleSave ImageFCS_Cycle = new Image_FileCycleSave();
        public Image_FileCycleSave ImageFCS_Trigger = new Image_FileCycleSave();
        /// <summary>
        /// Ring of ImageData entries filled by thImageShutter, sized to the trigger image count on
        /// each still-image rise and cleared on fall.
        /// </summary>
        public RINGbuf Image_FrameBuff = new RINGbuf();

        /// <summary>
        /// Reused as the target of VideoCapture.Read by both fnGetFPS and thGetImage; each frame is
        /// resized into a new Mat before anything else touches it.
        /// </summary>
        private OpenCvSharp.Mat img = new OpenCvSharp.Mat();

        /// <summary>
        /// Output frame size; the 640x480 defaults are replaced from EGS in fnInitCam.
        /// fnAddAttributes also scales text position and size by these relative to 640x480.
        /// </summary>
        private int ReSizeWidth = 640;
        private int ReSizeHeight = 480;

        /// <summary>
        /// Loaded from EGS.Cam_Reso_TriggerMaxSecond and written to the settings log;
        /// fnMovExecute_Rise compares the trigger length with the EGS value itself.
        /// </summary>
        private int TriggerMaxSec = 30;//初期値30
        private string stEthernetCam_URL = string.Empty;
        private Boolean boEnableTimestamp = true;
        private Boolean boEnablePlaceName = true;
        private string stPlaceName = string.Empty;
        private Boolean boEnableTriggerMark = true;

        /// <summary>
        /// Kept at 10 unless EGS.MaxFrameCopyTaskCount is positive, so a zero or negative setting
        /// leaves the default in force.
        /// </summary>
        private int inMaxTaskCnt = 10;  //コピー処理最大タスク数（Property）

        // =========================================================
        // constructor
        // =========================================================
        public MainWindow()
        {
            // Hides and minimizes the window before the XAML is loaded, so the service starts
            // without appearing on screen or in the taskbar.
            ChangeUI();
            InitializeComponent();

            // LiveStream receives this window and becomes the binding source before EGS and the
            // settings are started.
            Live = new LiveStream(this);
            this.DataContext = Live;

            // サービスを初期化 
            EGS.Startup(this);

            // プロジェクトに特化した初期化処理
            InitEndFunc();

            // 起動ログ出力
            EGS.PrintLog((ushort)LogLevel.INFO, LogSave.EXE_START, "OPE", "挙動監視 動画・静止画保存サービスが開始されました。");

            // Runs FinalizeMember at logoff or system shutdown, closing the savers and stopping
            // the command task even if the window events do not arrive.
            Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(SystemEvents_SessionEnding);

            // Started last, after InitEndFunc has returned, so the first CmdExecute sees
            // IsInitEndFlag already set; a semaphore release made during init stays counted until
            // this task waits on it.
            Task.Run(() => { thExecuteTask(ExecuteTokenSource.Token); });
        }

        /// <summary>
        /// 初期化終了
        /// </summary>
        public void InitEndFunc()
        {
            // The order matters: properties must be loaded before the log level and camera
            // settings read them, and fnInitInstance must run before fnInitCam opens the camera.
            try
            {
                // Clears the error ID for all modes first, so only errors raised during this start
                // remain visible.
                EGS.SetErrorID(EdgeService.MODE_ALL, CDefine.SUCCESS);

                //インディケータ作成
                EGS.CreateIndicator();

                // Loads the configuration into EGS; every later step here reads its values from
                // EGS.
                EGS.GetProperty();
                //LogLevel設定初期化
                LogLevelReset();

                //ライブカウントのタイマー起動
                EGS.ServiceIndLiveTimer.RefreshStart();

                // Picks the camera index used by fnInitCam, which opens the camera to measure the
                // frame rate.
                fnInitInstance();
                fnInitCam();
                fnInitLive();

                // Set only when every step above returned, which enables CmdExecute.
                IsInitEndFlag = true;

                // AutoRunなら EM_START と同じく動作を開始する（コマンドスレッドが受け取る）
                if (EGS.AutoRun) { EGS.fnExecuteOn(); }
            }
            catch (Exception ex)
            {
                // Any init failure sets MULTI_ERR for all modes and leaves IsInitEndFlag false, so
                // the service keeps running but ignores Execute and Trigger.
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.FATAL, LogSave.TryCatch_Err, "ERR", "FATAL ERROR : {0}", new string[] { System.Reflection.MethodBase.GetCurrentMethod().Name + " : " + ex.Message });
            }

        }

        /// <summary>
        /// LiveStream初期化終了
        /// </summary>
        public void fnInitLive()
        {
            // Runs after fnInitCam, so the live stream is prepared once the size and camera
            // settings are known.
            Live.InitLive();
        }

        /// <summary>
        /// UIの変更
        /// </summary>
        private void ChangeUI()
        {

            try
            {
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(177) + ",ChangeUI開始");


                // Removing the taskbar entry, minimizing and hiding together keep the window out
                // of view; this runs before InitializeComponent in the constructor.
                this.ShowInTaskbar = false;
                this.WindowState = WindowState.Minimized;
                this.Hide();


                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(186) + ",ChangeUI終了");
            }
            catch (Exception ex)
            {
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(191) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }

        }

        /// <summary>
        /// Log Level 設定
        /// </summary>
        public void LogLevelReset()
        {
            // Reads the LogLevel tag as UInt16 through GetPropertyOne and passes it to the log
            // filter, so messages above the new level are dropped from then on. It runs at init
            // and on every Execute rise.
            EGS.LogLevel = (ushort)EGS.GetPropertyOne(egTagDataType.TAG_UINT16, "LogLevel", (ushort)7, 0);
            EGS.logSave.ResetLevelFilter(EGS.LogLevel);
            EGS.PrintLog((ushort)LogLevel.DEBUG, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(202) + ",LogLevelReset,LogLevel:" + EGS.LogLevel);
        }


        /// <summary>
        /// EdgeAIInstance1回の実行に対して1回　
        /// </summary>
        public void fnInitInstance()
        {
            // Values outside 1 to 4 are ignored and inCamIns keeps its previous value, which
            // starts as 1.
            if (EGS.Cam_Instance > 0 && EGS.Cam_Instance < 5)
            {
                inCamIns = EGS.Cam_Instance;
            }
        }

        /// <summary>
        /// ユーザー設定の読、カメラ設定
        /// </summary>
        /// <returns></returns>
        public Boolean fnInitCam()
        {
            // Copies sizes and flags from EGS, measures the frame rate, then configures the two
            // movie savers and two image savers and validates each group. The settings checks must
            // follow the saver setup because they read the savers' fields.
            try
            {

                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(220) + ",fnInitCam開始");

                // Output size and trigger limit come from EGS; the frame-rate measurement and the
                // savers all use this size.
                ReSizeWidth = EGS.Cam_Reso_WSize;
                ReSizeHeight = EGS.Cam_Reso_HSize;
                TriggerMaxSec = EGS.Cam_Reso_TriggerMaxSecond;

                // Must precede fnGetFPS, which opens either the Ethernet URL or the local device
                // according to boEthCamUseFlg.
                SetEthernetCam();    //Ethernetカメラの有効無効設定

                SetTimeStamp();     //タイムスタンプの有効無効設定

                SetPlaceName();     //撮影場所のテキスト表示有効無効設定

                SetTriggerMark();     //入力トリガマークの表示有効無効設定

                // A zero or negative value keeps the default task limit.
                if (EGS.MaxFrameCopyTaskCount > 0)
                {
                    inMaxTaskCnt = EGS.MaxFrameCopyTaskCount;
                }

                EGS.PrintLog((ushort)LogLevel.DEBUG, LogSave.XMLFile, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(236) +
                    "boEthCamUseFlg:" + boEthCamUseFlg + ",EthernetCam_URL:" + stEthernetCam_URL + ",boEnableTimestamp:" + boEnableTimestamp + ",boEnablePlaceName:" + boEnablePlaceName + ",PlaceName:" + stPlaceName + ",boEnableTriggerMark:" + boEnableTriggerMark);

                EGS.PrintLog((ushort)LogLevel.DEBUG, LogSave.XMLFile, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(237) +
                        "WidthSize:" + ReSizeWidth + ",HeightSize:" + ReSizeHeight + ",TriggerMaxSecond:" + TriggerMaxSec + ",MaxTaskCount:" + inMaxTaskCnt);

                // カメラ設定 
                doFPS = fnGetFPS(10);
                // doFPS came from fnGetFPS(10), which reads frames for about fifteen seconds and
                // returns a whole number; 30 gives 29 here. fnMovExecute_Rise later replaces this
                // count with doMovieFPS.
                inCycleNum_Movie = (int)doFPS - 1;


                // The trigger mark rectangle covers the whole resized frame, e.g. 0,0 to 640x480.
                rect = new OpenCvSharp.Rect(0, 0, ReSizeWidth, ReSizeHeight);


                // 動画1秒ごと保存　fps = 1/1 * 25 = 25
                MovieFCS_Cycle.inMaxMovieLength = EGS.Movie_Length;
                // The cycle movie saver takes the maximum length, folder capacity, output size,
                // naming parts, format, folder and frame rate from the settings.
                MovieFCS_Cycle.inFolderCapacity = EGS.FolderCapacity;
                MovieFCS_Cycle.inWidth = ReSizeWidth;
                MovieFCS_Cycle.inHeight = ReSizeHeight;
                MovieFCS_Cycle.stFileBaseName = EGS.FileBaseName;
                MovieFCS_Cycle.stFileNameTimeFormat = EGS.FileTimestampFormat;
                MovieFCS_Cycle.stFileTailName = EGS.FileTailName;
                MovieFCS_Cycle.stFileFormat = "avi";
                MovieFCS_Cycle.stFolderPath = EGS.Movie_Folder;
                // A null folder becomes empty before ExpandEnvironmentVariables, which would throw
                // on null.
                if (MovieFCS_Cycle.stFolderPath == null) MovieFCS_Cycle.stFolderPath = "";
                MovieFCS_Cycle.doFPS = doFPS;
                // Expands %NAME% tokens so the folder can be given through environment variables.
                MovieFCS_Cycle.stFolderPath = Environment.ExpandEnvironmentVariables(MovieFCS_Cycle.stFolderPath);

                // A failure is only logged and setup continues; an empty folder path makes
                // SafeCreateDirectory return false, and fnCheckMovSettings then also reports
                // SAVE_PATH_ERR.
                if (!SafeCreateDirectory(MovieFCS_Cycle.stFolderPath))
                {
                    EGS.PrintLog((ushort)LogLevel.ERROR, uinSettingErr_Movie, "ERR", "[設定エラー] フォルダが作成できません。[{0}]", new string[] { MovieFCS_Cycle.stFolderPath });
                }

                // 動画トリガ保存
                MovieFCS_Trigger.inMaxMovieLength = EGS.Movie_Length;
                // The trigger movie saver uses the same folder and settings but FileTriggerName as
                // its base name.
                MovieFCS_Trigger.inFolderCapacity = EGS.FolderCapacity;
                MovieFCS_Trigger.inWidth = ReSizeWidth;
                MovieFCS_Trigger.inHeight = ReSizeHeight;
                MovieFCS_Trigger.stFileBaseName = EGS.FileTriggerName;
                MovieFCS_Trigger.stFileNameTimeFormat = EGS.FileTimestampFormat;
                MovieFCS_Trigger.stFileTailName = EGS.FileTailName;
                MovieFCS_Trigger.stFileFormat = "avi";
                MovieFCS_Trigger.stFolderPath = EGS.Movie_Folder;
                if (MovieFCS_Trigger.stFolderPath == null) MovieFCS_Trigger.stFolderPath = "";
                MovieFCS_Trigger.doFPS = doFPS;
                MovieFCS_Trigger.stFolderPath = Environment.ExpandEnvironmentVariables(MovieFCS_Trigger.stFolderPath);
                // The result is not checked for the trigger saver; the cycle saver above already
                // logs a failure for the same folder.
                SafeCreateDirectory(MovieFCS_Trigger.stFolderPath);

                // Only the first failing check is kept; 0 means all movie settings passed.
                uinSettingErr_Movie = fnCheckMovSettings();


                // The image savers mirror the movie savers with jpeg files and Image_Folder,
                // without a maximum movie length.
                ImageFCS_Cycle.inFolderCapacity = EGS.FolderCapacity;
                ImageFCS_Cycle.inWidth = ReSizeWidth;
                ImageFCS_Cycle.inHeight = ReSizeHeight;
                ImageFCS_Cycle.stFileBaseName = EGS.FileBaseName;
                ImageFCS_Cycle.stFileNameTimeFormat = EGS.FileTimestampFormat;
                ImageFCS_Cycle.stFileTailName = EGS.FileTailName;
                ImageFCS_Cycle.stFileFormat = "jpeg";
                ImageFCS_Cycle.stFolderPath = EGS.Image_Folder;
                if (ImageFCS_Cycle.stFolderPath == null) ImageFCS_Cycle.stFolderPath = "";
                ImageFCS_Cycle.doFPS = doFPS;
                ImageFCS_Cycle.stFolderPath = Environment.ExpandEnvironmentVariables(ImageFCS_Cycle.stFolderPath);
                // Same folder expansion and creation as the movie savers, with the result not
                // checked.
                SafeCreateDirectory(ImageFCS_Cycle.stFolderPath);

                ImageFCS_Trigger.inFolderCapacity = EGS.FolderCapacity;
                ImageFCS_Trigger.inWidth = ReSizeWidth;
                ImageFCS_Trigger.inHeight = ReSizeHeight;
                ImageFCS_Trigger.stFileBaseName = EGS.FileTriggerName;
                ImageFCS_Trigger.stFileNameTimeFormat = EGS.FileTimestampFormat;
                ImageFCS_Trigger.stFileTailName = EGS.FileTailName;
                ImageFCS_Trigger.stFileFormat = "jpeg";
                ImageFCS_Trigger.stFolderPath = EGS.Image_Folder;
                if (ImageFCS_Trigger.stFolderPath == null) ImageFCS_Trigger.stFolderPath = "";
                ImageFCS_Trigger.doFPS = doFPS;
                ImageFCS_Trigger.stFolderPath = Environment.ExpandEnvironmentVariables(ImageFCS_Trigger.stFolderPath);
                SafeCreateDirectory(ImageFCS_Trigger.stFolderPath);

                // Stored until the next still-image Execute rise, which reports it and refuses to
                // start.
                uinSettingErr_Img = fnCheckImgSettings();


                // Returns true after all four savers are configured, even if a folder could not be
                // created.
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(313) + ",fntCam終了,戻り値:true");
                return true;

            }
            catch (Exception ex)
            {
                // InitEndFunc does not inspect this false result, so it still runs fnInitLive and
                // sets IsInitEndFlag after a failure caught here.
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(319) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
                return false;//異常終了など
            }

        }

        //Ethernetカメラの有効無効設定
        private void SetEthernetCam()
        {
            //EthernetCamの設定がある場合
            if (EGS.Cam_Select == (int)CamSelectKind.EthernetCamera)
            {
                // The URL copy is used for the settings log; thGetImage and fnGetFPS read
                // EGS.Cam_EthernetCam_URL directly.
                boEthCamUseFlg = true;
                stEthernetCam_URL = EGS.Cam_EthernetCam_URL;
            }
            else
            { boEthCamUseFlg = false; }
        }

        //タイムスタンプの有効無効設定
        private void SetTimeStamp()
        {
            // The timestamp flag goes both to this window, where fnAddAttributes stamps each
            // frame, and to the two movie savers.
            if (EGS.EnableTimestamp)
            {
                boEnableTimestamp = true;
                MovieFCS_Cycle.EnableTimestamp = true;
                MovieFCS_Trigger.EnableTimestamp = true;
            }
            else
            {
                boEnableTimestamp = false;
                MovieFCS_Cycle.EnableTimestamp = false;
                MovieFCS_Trigger.EnableTimestamp = false;
            }
        }

        //撮影場所のテキスト表示有効無効設定
        private void SetPlaceName()
        {
            if (EGS.EnableCamName)
            {
                boEnablePlaceName = true;
                // An empty camera name falls back to "Camera#" plus the instance number, e.g.
                // instance 2 gives "Camera#2".
                if (EGS.Cam_Name.Length > 0)
                {
                    stPlaceName = EGS.Cam_Name;
                }
                else
                {
                    stPlaceName = "Camera#" + inCamIns.ToString();
                }
            }
            else
            {
                // With the place name disabled the text is empty, so fnAddAttributes prints only
                // the timestamp when that is enabled.
                boEnablePlaceName = false;
                stPlaceName = "";
            }
        }

        //トリガ―マークの有効無効設定
        private void SetTriggerMark()
        {
            if (EGS.EnableTriggerMark)
            {
                // thMovieShutter and thImageShutter draw the red outline on the first frame after
                // a trigger only when this is true.
                boEnableTriggerMark = true;
            }
            else
            {
                boEnableTriggerMark = false;
            }

        }

        /// <summary>
        /// Executeが立ち上がったことを認識する
        /// </summary>
        private Boolean IsExecuteRise()//陽性
        {
            // True only on the pass where ExecuteFlag is TRUE and the last handled state was
            // FALSE, the same test as STATE_RISE in GetExecuteState.
            if (EGS.ExecuteFlag == EdgeService.TRUE)
            {
                if (boPrevExecute == EdgeService.FALSE)
                { return true; }
            }
            return false;
        }
        /// <summary>
        /// The last Execute level that was acted on: set TRUE at the end of a successful
        /// fnExecute_Rise and FALSE in fnExecute_Fall. The capture loop runs only while it is TRUE,
        /// and the shutter checks require it too.
        /// </summary>
        public byte boPrevExecute { get; set; } = 0;
        /// <summary>
        /// Set TRUE by fnTrigger_Rise after the run-mode check and FALSE by fnTrigger_Fall;
        /// GetTriggerState compares it with SaveTriggerFlag.
        /// </summary>
        public byte boPrevTrigger { get; set; } = 0;

        /// <summary>
        /// Copies of the EGS recording settings taken on each Execute rise, so the capture tasks
        /// keep using the values that saving was started with.
        /// </summary>
        public int inMovie_Mode { get; set; }
        public int inMovie_FrameSkip { get; set; }
        public int inMovie_TriggerLength { get; set; }
        public int inMovie_TriggerOffset { get; set; }
        /// <summary>
        /// Frames per cycle movie chunk, set to doMovieFPS on each movie rise, so a chunk is
        /// written about once per second of kept frames.
        /// </summary>
        public int inCycleNum_Movie { get; set; }
        public int inImage_Timer { get; set; }
        public int inImage_Mode { get; set; }
        /// <summary>
        /// Images kept for a still-image trigger; at least 1, or Image_TriggerLength when that is
        /// positive.
        /// </summary>
        public int inRecordCnt_Image { get; set; }
        public int inImage_TriggerOffset { get; set; }
        /// <summary>
        /// Filled with the camera's native frame size when fnGetFPS opens it.
        /// </summary>
        private int inWidth { get; set; }
        private int inHeight { get; set; }

        /// <summary>
        /// Executeの状態を返す
        /// </summary>
        /// <returns></returns>
        private int GetExecuteState()
        {
            // Maps the current flag and the last handled level to four states: FALSE to TRUE gives
            // STATE_RISE, TRUE and TRUE gives STATE_RISING, TRUE to FALSE gives STATE_FALL, and
            // FALSE and FALSE gives STATE_FALLING.
            if (EGS.ExecuteFlag == EdgeService.TRUE)
            {
                if (boPrevExecute == EdgeService.FALSE)
                {
                    // 立ち上がり
                    return CDefine.STATE_RISE;
                }
                // オン中
                return CDefine.STATE_RISING;
            }
            // Falling edge is reported once. After fnExecute_Fall clears boPrevExecute, this
            // returns STATE_FALLING.
            if (boPrevExecute == EdgeService.TRUE)
            {
                // 立下り
                return CDefine.STATE_FALL;
            }
            // Both the flag and the last handled level are FALSE, so there is nothing to do.
            return CDefine.STATE_FALLING;
        }

        /// <summary>
        /// Triggerの状態を返す
        /// </summary>
        /// <returns></returns>
        private int GetTriggerState()
        {
            // Same four-state mapping as GetExecuteState, applied to SaveTriggerFlag and
            // boPrevTrigger.
            if (EGS.SaveTriggerFlag == EdgeService.TRUE)
            {
                if (boPrevTrigger == EdgeService.FALSE)
                {
                    // 立ち上がり
                    return CDefine.STATE_RISE;
                }
                // オン中
                return CDefine.STATE_RISING;
            }
            // Reported once per trigger release, since fnTrigger_Fall clears boPrevTrigger.
            if (boPrevTrigger == EdgeService.TRUE)
            {
                // 立下り
                return CDefine.STATE_FALL;
            }
            return CDefine.STATE_FALLING;
        }

        /// <summary>
        /// Executeの非同期処理キャンセル
        /// </summary>
        public void CancelExecuteTask()
        {
            // Cancelling first and then releasing matters: the woken task sees the cancellation
            // right after WaitOne and leaves without running CmdExecute again.
            ExecuteTokenSource.Cancel();
            SemExecute.Release();
        }

        /// <summary>
        /// Excuteトリガを実行する非同期処理
        /// </summary>
        /// <param name="ctoken"></param>
        public void thExecuteTask(CancellationToken ctoken)
        {
            // Runs on a pool task for the life of the window, handling one command per semaphore
            // signal until cancelled.
            try
            {
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(475) + ",ExecuteTask開始");
                while (true)
                {
                    // Blocks until a release; the semaphore counts from 0 up to at most 5 pending
                    // signals, and each signal yields one CmdExecute pass.
                    SemExecute.WaitOne();
                    // Checked after waking, because CancelExecuteTask releases the semaphore only
                    // to unblock this wait.
                    if (ctoken.IsCancellationRequested)
                        break;

                    // Serializes command handling with any other holder of CmdLock.
                    lock (CmdLock)
                    {
                        // An exception inside CmdExecute is caught there, so the loop keeps
                        // serving commands after a failed pass.
                        CmdExecute();
                    }

                }
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(491) + ",ExecuteTask終了");
            }
            catch (Exception ex)
            {
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(496) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }
        }




        /// <summary>
        /// Excute信号によって、処理を開始または終了する
        /// </summary>
        public void CmdExecute()
        {
            // Each pass reloads properties, handles the Execute edge first and the Trigger edge
            // second, so a pass where both rise starts capture before the trigger is handled.
            try
            {
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(506) + ",CmdExecute開始");
                
                // Commands arriving before init finished, or after it failed, are dropped rather
                // than queued.
                if (!IsInitEndFlag)
                {
                    EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.INFO, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(510) + ",IsInitEndFlag=FALSE return.");
                    return;
                }

                // Refreshes the flags and modes from EGS so the edge checks below see current
                // values.
                EGS.GetProperty();

                // The Execute edge is handled before the Trigger edge.
                int state = GetExecuteState();
                switch (state)
                {
                    // Starts saving and live handling and the capture thread if needed.
                    case CDefine.STATE_RISE:
                        //立ち上がり
                        fnExecute_Rise();
                        break;
                    // Nothing to do while Execute stays on.
                    case CDefine.STATE_RISING:
                        //オン中
                        break;
                    // Stops what the matching rise started, using the modes recorded then.
                    case CDefine.STATE_FALL:
                        //立下り                            
                        fnExecute_Fall();
                        break;
                    // Execute has been off since the last pass.
                    case CDefine.STATE_FALLING:
                    default:
                        //オフ中                            
                        break;
                }

                // The trigger state is evaluated even when Execute is off; fnCheckRun and the
                // capture loop decide whether it has any effect.
                state = GetTriggerState();
                switch (state)
                {
                    // A new trigger press arms the trigger capture.
                    case CDefine.STATE_RISE:
                        //立ち上がり
                        fnTrigger_Rise();
                        break;
                    // Calling the rise handler while the trigger is held re-arms it each pass; for
                    // movies this restarts the offset count, while for still images
                    // fnImgTrigger_Up ignores it during a count in progress.
                    case CDefine.STATE_RISING:
                        //オン中
                        fnTrigger_Rise();
                        break;
                    // Only clears the trigger state and the Done indicator; a countdown already
                    // running still completes.
                    case CDefine.STATE_FALL:
                        //立下り    
                        fnTrigger_Fall();
                        break;
                    // The trigger has been off since the last pass.
                    case CDefine.STATE_FALLING:
                    default:
                        //オフ中     
                        break;
                }

                // Reached only when no handler threw; failures are logged by the catch below.
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(553) + ",CmdExecute終了");

            }
            catch (Exception ex)
            {
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(558) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }


        }

        /// <summary>
        /// 動作モードの動作をしない場合、falseを返す
        /// </summary>
        private Boolean fnCheckRun()
        {
            // Nothing runs when both modes are OFF, or when SaveMode is above IMAGEMODE and
            // LiveMode is above VIDEOMODE at the same time; for example Save OFF with Live
            // VIDEOMODE runs live only.
            if ((EGS.SaveMode == (uint)RunMode.OFF && EGS.LiveMode == (uint)RunMode.OFF) ||
                (EGS.SaveMode > (uint)RunMode.IMAGEMODE && EGS.LiveMode > (uint)RunMode.VIDEOMODE))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// エラーステータスのリセット
        /// </summary>
        private void fnResetErrorStatus()
        {
            try
            {
                // Only a MODE_ERR is cleared here; any other save or live error ID remains until
                // something else resets it.
                if (EGS.Save_ErrorID == (uint)ErrBitID.MODE_ERR) { EGS.SetErrorID(EdgeService.MODE_SAVE, CDefine.SUCCESS); }//保存モード異常　→　正常な場合はエラー解除 
                if (EGS.Live_ErrorID == (uint)ErrBitID.MODE_ERR) { EGS.SetErrorID(EdgeService.MODE_LIVE, CDefine.SUCCESS); }//LIVEモード異常　→　エラー解除
            }
            catch (Exception ex)
            {
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(589) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }

        }

        /// <summary>
        /// 実行フラグの立ち上がり
        /// </summary>
        private void fnExecute_Rise()
        {
            // Counts the rise, refreshes the log level, clears mode errors, checks the modes,
            // records them, starts save and live handling and the capture thread if none is
            // running, then marks the service busy.
            try
            {
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(599) + ",fnExecute_Rise開始");

                // The rise is counted even when the mode check below stops it.
                EGS.ExecuteUpCnt++;

                //ログレベル再取得
                LogLevelReset();
                //エラー状態リセット
                fnResetErrorStatus();
                //動作モードチェック
                if (fnCheckRun() == false)
                { return; }
                // The modes are recorded only when the run check passes, so fnExecute_Fall stops
                // exactly what this rise started even if settings change meanwhile.
                usRiseSaveMode = EGS.SaveMode;
                usRiseLiveMode = EGS.LiveMode;

                if (EGS.SaveMode != (uint)RunMode.OFF)
                { fnExecute_RiseSave(); }
                if (EGS.LiveMode != (uint)RunMode.OFF)
                { fnExecute_RiseLive(); }
                // カメラが動作していない場合はタスクを再開する
                if (boCaptureFlg == false)
                {
                    // Queued on the thread pool; boCaptureFlg stays true while a capture loop
                    // runs, so a new rise does not open a second reader on the same camera.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(thGetImage));
                }

                //indBusy=true(処理中)                
                EGS.ServiceIndBusy = true;
                // Set last: if the run check returns early or a step throws, boPrevExecute stays
                // FALSE and the next pass with Execute still on tries the rise again.
                boPrevExecute = EdgeService.TRUE;

                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(624) + ",fnExecute_Rise終了");
            }
            catch (Exception ex)
            {
                // Any failure during the rise marks all modes with MULTI_ERR.
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(629) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }
        }

        /// <summary>
        /// 実行フラグの立ち下がり
        /// </summary>
        private void fnExecute_Fall()
        {
            try
            {
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(639) + ",fnExecute_Fall開始");

                // Counts the fall; the recorded rise modes decide what is stopped, not the current
                // settings.
                EGS.ExecuteDownCnt++;

                if (usRiseSaveMode != (uint)RunMode.OFF)
                { fnExecute_FallSave(); }
                if (usRiseLiveMode != (uint)RunMode.OFF)
                { fnExecute_FallLive(); }

                // Clears Busy and Done; clearing boPrevExecute also makes the capture loop exit on
                // its next frame and the shutter checks return false.
                EGS.ServiceIndBusy = false;
                EGS.ServiceIndDone = false;
                boPrevExecute = EdgeService.FALSE;

                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(658) + ",fnExecute_Fall終了");
            }
            catch (Exception ex)
            {
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(663) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }
        }

        /// <summary>
        /// 保存処理の立ち上がり
        /// </summary>
        private void fnExecute_RiseSave()
        {
            // A SaveMode other than movie or image starts no saving.
            if (EGS.SaveMode == (uint)RunMode.MOVIEMODE)
            { fnMovExecute_Rise(); }
            else if (EGS.SaveMode == (uint)RunMode.IMAGEMODE)
            { fnImgExecute_Rise(); }
        }

        /// <summary>
        /// 保存処理の立ち下がり
        /// </summary>
        private void fnExecute_FallSave()
        {
            // Uses the mode recorded at rise, so a movie started under MOVIEMODE is stopped even
            // if SaveMode was changed to IMAGEMODE since.
            if (usRiseSaveMode == (uint)RunMode.MOVIEMODE)
            { fnMovExecute_Fall(); }
            else if (usRiseSaveMode == (uint)RunMode.IMAGEMODE)
            { fnImgExecute_Fall(); }
        }

        /// <summary>
        /// Live処理の立ち上がり
        /// </summary>
        private void fnExecute_RiseLive()
        {
            try
            {
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(694) + ",fnExecute_RiseLive開始");

                // Only VIDEOMODE starts the HTTP server; any other non-OFF live mode still feeds
                // frames to Live through JudgExecLive.
                if (EGS.LiveMode == (uint)RunMode.VIDEOMODE)
                {
                    Live.StartHttpServer(EGS.Live_ServerIP, EGS.Live_PortNo);
                }

                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(700) + ",fnExecute_RiseLive終了");

            }
            catch (Exception ex)
            {
                // A failure here is only logged and sets no error ID, so the save side of the same
                // rise continues.
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(704) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }
        }

        /// <summary>
        /// Live処理の立ち下がり
        /// </summary>
        private void fnExecute_FallLive()
        {
            try
            {
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(714) + ",fnExecute_FallLive開始");

                // Stops the server only when the rise recorded VIDEOMODE.
                if (usRiseLiveMode == (uint)RunMode.VIDEOMODE)
                {
                    Live.StopHttpServer();
                }

                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(720) + ",fnExecute_FallLive終了");

            }
            catch (Exception ex)
            {
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(725) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }
        }

        /// <summary>
        /// トリガ処理の立ち上がり
        /// </summary>
        private void fnTrigger_Rise()
        {
            try
            {
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(735) + ",fnTrigger_Rise開始");

                // Counts every trigger rise and held pass, including those the mode check rejects.
                EGS.TriggerUpCnt++;

                //動作モードチェック
                if (fnCheckRun() == false)
                { return; }

                // The save mode decides which trigger path is armed; with saving OFF only the
                // counters and boPrevTrigger change.
                if (EGS.SaveMode == (uint)RunMode.MOVIEMODE)
                { fnMovTrigger_Rise(); }
                else if (EGS.SaveMode == (uint)RunMode.IMAGEMODE)
                { fnImgTrigger_Up(); }

                // Not set when the mode check fails, so the next pass reports STATE_RISE again.
                boPrevTrigger = EdgeService.TRUE;

                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(749) + ",fnTrigger_Rise終了");
            }
            catch (Exception ex)
            {
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(754) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }

        }

        /// <summary>
        /// トリガ処理の立ち下がり
        /// </summary>
        private void fnTrigger_Fall()
        {
            try
            {
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(764) + ",fnTrigger_Fall開始");

                EGS.TriggerDownCnt++;

                // Does not clear the offset-count flags, so a trigger capture already counting
                // down is still written after the trigger is released.
                boPrevTrigger = EdgeService.FALSE;
                EGS.ServiceIndDone = false;

                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(772) + ",fnTrigger_Fall終了");

            }
            catch (Exception ex)
            {
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(777) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }
        }

        /// <summary>
        /// 動画設定のチェックします
        /// </summary>
        private uint fnCheckMovSettings()
        {
            //Movie Length
            if (MovieFCS_Cycle.inMaxMovieLength < 1 || MovieFCS_Cycle.inMaxMovieLength > 300)
            {
                // Movie length must be 1 to 300; the first failing check is returned, so a length
                // of 0 is reported even when the folder is also empty.
                return (uint)ErrBitID.MOVIE_CYCLE_CAP_MIN_ERR;
            }

            //FolderCapacity
            if (MovieFCS_Cycle.inFolderCapacity < 1 || MovieFCS_Cycle.inFolderCapacity > 16384)
            {
                // Folder capacity must be 1 to 16384.
                return (uint)ErrBitID.MOVIE_CYCLE_CAP_MAX_ERR;
            }

            // FileBaseName Length
            if (MovieFCS_Cycle.stFileBaseName.Length > 20)
            {
                // File name parts are limited to 20 characters each for both movie savers.
                return (uint)ErrBitID.MOVIE_CYCLE_BASENAME_LEN_ERR;
            }
            // FileTail Length
            if (MovieFCS_Cycle.stFileTailName.Length > 20)
            {
                return (uint)ErrBitID.MOVIE_CYCLE_TAILNAME_LEN_ERR;
            }

            // FileBaseName Length
            if (MovieFCS_Trigger.stFileBaseName.Length > 20)
            {
                return (uint)ErrBitID.MOVIE_TRG_NAME_LEN_ERR;
            }
            // FileTail Length
            if (MovieFCS_Trigger.stFileTailName.Length > 20)
            {
                return (uint)ErrBitID.MOVIE_TRG_TAIL_LEN_ERR;
            }

            // Camera Mode
            if (EGS.Cam_Mode == 0 || EGS.Cam_Mode > 3)
            {
                // Camera mode must be 1, 2 or 3; 0 or anything above 3 is rejected.
                return (uint)ErrBitID.CAM_MODE_ERR;
            }

            //Move Folder
            if (string.IsNullOrEmpty(EGS.Movie_Folder))
            {
                // The raw setting is tested, so a null or empty folder fails even though fnInitCam
                // replaced null with an empty string in the saver.
                return (uint)ErrBitID.SAVE_PATH_ERR;
            }

            // 0 means every movie check passed.
            return 0;
        }

        /// <summary>
        /// 静止画設定のチェックします
        /// </summary>
        private uint fnCheckImgSettings()
        {
            //FolderCapacity
            if (ImageFCS_Cycle.inFolderCapacity < 1 || MovieFCS_Cycle.inFolderCapacity > 16384)
            {
                // Same checks as the movie settings, without the length range; the first failing
                // check is returned.
                return (uint)ErrBitID.IMG_CYCLE_CAP_MAX_ERR;
            }

            // FileBaseName Length
            if (ImageFCS_Cycle.stFileBaseName.Length > 20)
            {
                return (uint)ErrBitID.IMG_CYCLE_BASENAME_LEN_ERR;
            }
            // FileTail Length
            if (ImageFCS_Cycle.stFileTailName.Length > 20)
            {
                return (uint)ErrBitID.IMG_CYCLE_TAILNAME_LEN_ERR;
            }

            // FileBaseName Length
            if (ImageFCS_Trigger.stFileBaseName.Length > 20)
            {
                return (uint)ErrBitID.IMG_TRG_BASENAME_LEN_ERR;
            }
            // FileTail Length
            if (ImageFCS_Trigger.stFileTailName.Length > 20)
            {
                return (uint)ErrBitID.IMG_TRG_TAILNAME_LEN_ERR;
            }

            // Camera Mode
            if (EGS.Cam_Mode == 0 || EGS.Cam_Mode > 3)
            {
                return (uint)ErrBitID.CAM_MODE_ERR;
            }
            //Img Folder
            if (string.IsNullOrEmpty(EGS.Image_Folder))
            {
                return (uint)ErrBitID.SAVE_PATH_ERR;
            }

            // 0 means every still-image check passed.
            return 0;
        }

        // ========================================================
        // 指定した仕様で Open CV を使ってビデオを生成する処理
        // ========================================================

        /// <summary>
        /// 動画処理を実行する
        /// 
        /// PLCのExecuteビットが立ち上がった状態で、
        /// カメラからの映像取得を開始して動画の作成を開始する。
        /// 
        /// 撮影タイプがトリガーの場合、
        /// PLCのTriggerビットが立っている間にトリガー録画処理を実行して
        /// 録画処理に切り替える。
        /// 
        /// </summary>
        /// 
        /// 【オフセット】
        /// 指定された秒数分の画角カウントを開始する
        /// 指定された秒数が経過した時点で、記録する
        public void fnMovExecute_Rise()
        {
            // Reports a stored setting error and stops, rejects too long trigger clips, then
            // derives the kept frame rate, sizes the ring and snapshot buffers and starts both
            // movie savers.
            try
            {
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(892) + ",fnMovExecute_Up開始" + ",引数1:Execute:" + EGS.ExecuteFlag + ",Trigger:" + EGS.SaveTriggerFlag + ",DataNo:" + EGS.Cam_Instance + ",Mode:" + EGS.Cam_Mode + ",FrameSkip:" + EGS.Movie_FrameSkip + ",Movie_Length:" + EGS.Movie_Length + ",TriggerOffset:" + EGS.Movie_TriggerOffset);

                // A nonzero setting error blocks movie saving for every rise until settings are
                // reloaded at the next init.
                if (uinSettingErr_Movie != 0)
                {
                    // Publishes the error so the indicators show it, then logs a message matching
                    // the error ID.
                    EGS.Save_Error = true;
                    EGS.Save_ErrorID = uinSettingErr_Movie;
                    switch (uinSettingErr_Movie)
                    {
                        case (uint)ErrBitID.MOVIE_CYCLE_CAP_MIN_ERR:
                            EGS.PrintLog((ushort)LogLevel.ERROR, uinSettingErr_Movie, "ERR", "[設定エラー] Movie.Length設定が範囲外設定です。1秒～300秒内で設定してください。");
                            break;
                        case (uint)ErrBitID.MOVIE_CYCLE_CAP_MAX_ERR:
                            EGS.PrintLog((ushort)LogLevel.ERROR, uinSettingErr_Movie, "ERR", "[設定エラー] FolderCapacity設定が範囲外設定です。16,384MB以内で設定してください。");
                            break;
                        case (uint)ErrBitID.MOVIE_CYCLE_BASENAME_LEN_ERR:
                            EGS.PrintLog((ushort)LogLevel.ERROR, uinSettingErr_Movie, "ERR", "[設定エラー] FileBaseName設定の文字数が20文字を超えています。最大20文字で設定してください。");
                            break;
                        case (uint)ErrBitID.MOVIE_CYCLE_TAILNAME_LEN_ERR:
                            EGS.PrintLog((ushort)LogLevel.ERROR, uinSettingErr_Movie, "ERR", "[設定エラー] FileTailName設定の文字数が20文字を超えています。最大20文字で設定してください。");
                            break;
                        case (uint)ErrBitID.MOVIE_TRG_NAME_LEN_ERR:
                            EGS.PrintLog((ushort)LogLevel.ERROR, uinSettingErr_Movie, "ERR", "[設定エラー] FileTriggerName設定の文字数が20文字を超えています。最大20文字で設定してください。");
                            break;
                        case (uint)ErrBitID.MOVIE_TRG_TAIL_LEN_ERR:
                            EGS.PrintLog((ushort)LogLevel.ERROR, uinSettingErr_Movie, "ERR", "[設定エラー] FileTailName設定の文字数が20文字を超えています。最大20文字で設定してください。");
                            break;
                        case (uint)ErrBitID.CAM_MODE_ERR:
                            EGS.PrintLog((ushort)LogLevel.ERROR, uinSettingErr_Movie, "ERR", "[設定エラー] Cam.Mode設定が正しくありません。");
                            break;
                        case (uint)ErrBitID.SAVE_PATH_ERR:
                            EGS.PrintLog((ushort)LogLevel.ERROR, uinSettingErr_Movie, "ERR", "[設定エラー] Movie.Folderが設定されていません。");
                            break;
                        default:
                            break;
                    }

                    EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(931) + ",fnMovExecute_Up終了");

                    return;
                }

                // The trigger length limit only applies in modes that use triggers.
                if ((EGS.Cam_Mode == (int)RecordMode.TRIGGER) || (EGS.Cam_Mode == (int)RecordMode.CYCLE_TRG))
                {
                    if (EGS.Movie_TriggerLength > EGS.Cam_Reso_TriggerMaxSecond)
                    {
                        //  エラー
                        EGS.Save_ErrorID = (uint)ErrBitID.ILLEGAL_TRG_LEN_ERR;
                        // Sets the error ID and returns without starting the savers; boPrevExecute
                        // is still set by fnExecute_Rise afterwards.
                        EGS.PrintLog((ushort)LogLevel.ERROR, uinSettingErr_Movie, "ERR", "[設定値エラー] Movie.TriggerLength設定値が大きすぎます。TriggerLengtht設定値を小さくしてください。");

                        EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(944) + ",fnMovExecute_Up終了");

                        return;
                    }
                }

                // Copies the settings used by the capture tasks for this run.
                inMovie_FrameSkip = (int)EGS.Movie_FrameSkip;
                inMovie_Mode = EGS.Cam_Mode;
                inMovie_TriggerLength = (int)EGS.Movie_TriggerLength;
                inMovie_TriggerOffset = (int)EGS.Movie_TriggerOffset;

                // Keeping one frame of every FrameSkip + 1 divides the rate; doFPS 30 with skip 2
                // gives 10, with skip 0 the rate is unchanged.
                if (inMovie_FrameSkip > 0)
                {
                    doMovieFPS = doFPS / (inMovie_FrameSkip + 1);
                }
                else
                {
                    doMovieFPS = doFPS;
                }

                // Logs the skip, rate and trigger buffer frame count, e.g. offset 3 at 10 fps is
                // 30.
                EGS.PrintLog((ushort)LogLevel.DEBUG, LogSave.INFO, "DBG", "EXECUTE Start,inMovie_FrameSkip," + inMovie_FrameSkip + ",FPS," + doMovieFPS + ",TriggerBufferSize," + inMovie_TriggerOffset * (int)doMovieFPS);

                // Both savers get the kept frame rate so written movies play at real speed.
                MovieFCS_Cycle.doFPS = doMovieFPS;
                MovieFCS_Trigger.doFPS = doMovieFPS;

                // One chunk is one second of kept frames, truncated to a whole number; 7.5 fps
                // gives 7.
                inCycleNum_Movie = (int)doMovieFPS;

                // RingBufferのサイズ
                if ((inMovie_TriggerLength * (int)doMovieFPS) > inCycleNum_Movie)
                {
                    // Sized for the whole trigger clip.
                    Movie_FrameBuff.loMaxRingBuffSize = inMovie_TriggerLength * (int)doMovieFPS;
                }
                else
                {
                    // Sized for one cycle chunk.
                    Movie_FrameBuff.loMaxRingBuffSize = inCycleNum_Movie;
                }

                // The snapshot buffers get the same capacity so any peek from the ring fits.
                MovieFCS_Cycle.SnapShotBuff.loMaxSnapBuffSize = Movie_FrameBuff.loMaxRingBuffSize;
                MovieFCS_Trigger.SnapShotBuff.loMaxSnapBuffSize = Movie_FrameBuff.loMaxRingBuffSize;

                // Both savers are started regardless of mode; only the frame counts in
                // thMovieShutter decide which one receives data.
                MovieFCS_Cycle.fnFileCycleSave_Start();
                MovieFCS_Trigger.fnFileCycleSave_Start();

                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(987) + ",fnMovExecute_Up終了");

            }
            catch (Exception ex)
            {
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(992) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }
        }

        /// <summary>
        /// 動画処理を停止する
        /// 
        /// PLCのExecuteビットが立ち下がった状態で、
        /// カメラからの映像取得を停止して動画の作成を停止する。
        /// </summary>
        public void fnMovExecute_Fall()
        {

            try
            {

                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1003) + ",fnMovExecute_Down開始");

                // The ring is cleared first so frames from this run cannot end up in the next
                // run's clips, then both savers are stopped.
                Movie_FrameBuff.Clear();
                MovieFCS_Cycle.fnFileCycleSave_Stop();
                MovieFCS_Trigger.fnFileCycleSave_Stop();
                // Logs the Execute level still recorded at this point, before fnExecute_Fall
                // clears it.
                EGS.PrintLog((ushort)LogLevel.DEBUG, LogSave.INFO, "DBG", "Execute_Down. boFBExecute_Movie[" + boPrevExecute);

                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1010) + ",fnMovExecute_Down終了");
            }
            catch (Exception ex)
            {
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1015) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }
        }

        /// <summary>
        /// 動画トリガ処理を開始する
        /// 
        /// カメラからの映像RingBufferに保持し続ける
        /// カウンタ用フラグを起動させて画像内に赤枠を表示する
        /// </summary>
        public void fnMovTrigger_Rise()
        {

            try
            {

                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1026) + ",fnMovTrigger_Rise開始");

                // 動画RingBufferにデータ格納
                boOffsetCntFlg_Movie = true;
                // thMovieShutter consumes this once to outline the next kept frame; the offset
                // flag set above starts the countdown to the trigger clip.
                boTriggerNow_Movie = true;

                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1031) + ",fnMovTrigger_Rise終了");

            }
            catch (Exception ex)
            {
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1036) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }
        }

        //// ========================================================
        //// 指定した仕様で Open CV を使って静止画を生成する処理
        //// ========================================================

        /// <summary>
        /// 静止画処理を実行する
        /// 
        /// PLCのExecuteビットが立ち上がった状態で、
        /// カメラからの映像取得を開始して静止画の作成を開始する。
        /// 
        /// 撮影タイプがトリガーの場合、
        /// PLCのTriggerビットが立っている間にトリガー録画処理を実行して
        /// 録画処理に切り替える。
        /// </summary>
        public void fnImgExecute_Rise()//並列処理
        {
            // Same pattern as the movie rise: report a stored error, copy settings, size buffers,
            // start both image savers and start the interval timer.
            try
            {
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1048) + ",fnMovExecute_Up開始" + ",引数1:Execute:" + EGS.ExecuteFlag + ",Trigger:" + EGS.SaveTriggerFlag + ",DataNo:" + EGS.Cam_Instance + ",Mode:" + EGS.Cam_Mode + ",Interval:" + EGS.Image_Interval + ",Image_TriggerLength:" + EGS.Image_TriggerLength + ",TriggerOffset:" + EGS.Image_TriggerOffset);

                // A nonzero setting error blocks still-image saving for every rise.
                if (uinSettingErr_Img != 0)
                {
                    // Publishes the error, then logs the message matching it.
                    EGS.Save_Error = true;
                    EGS.Save_ErrorID = uinSettingErr_Img;

                    switch (uinSettingErr_Img)
                    {
                        case (uint)ErrBitID.IMG_CYCLE_CAP_MAX_ERR:
                            EGS.PrintLog((ushort)LogLevel.ERROR, uinSettingErr_Img, "ERR", "[設定エラー] FolderCapacity設定が範囲外設定です。16,384MB以内で設定してください。");
                            break;
                        case (uint)ErrBitID.IMG_CYCLE_BASENAME_LEN_ERR:
                            EGS.PrintLog((ushort)LogLevel.ERROR, uinSettingErr_Img, "ERR", "[設定エラー] FileBaseName設定の文字数が20文字を超えています。最大20文字で設定してください。");
                            break;
                        case (uint)ErrBitID.IMG_CYCLE_TAILNAME_LEN_ERR:
                            EGS.PrintLog((ushort)LogLevel.ERROR, uinSettingErr_Img, "ERR", "[設定エラー] FileTailName設定の文字数が20文字を超えています。最大20文字で設定してください。");
                            break;
                        case (uint)ErrBitID.IMG_TRG_BASENAME_LEN_ERR:
                            EGS.PrintLog((ushort)LogLevel.ERROR, uinSettingErr_Img, "ERR", "[設定エラー] FileTriggerName設定の文字数が20文字を超えています。最大20文字で設定してください。");
                            break;
                        case (uint)ErrBitID.IMG_TRG_TAILNAME_LEN_ERR:
                            EGS.PrintLog((ushort)LogLevel.ERROR, uinSettingErr_Img, "ERR", "[設定エラー] FileTailName設定の文字数が20文字を超えています。最大20文字で設定してください。");
                            break;
                        case (uint)ErrBitID.SAVE_PATH_ERR:
                            EGS.PrintLog((ushort)LogLevel.ERROR, uinSettingErr_Img, "ERR", "[設定エラー] Image.Folderが設定されていません。");
                            break;
                        default:
                            break;
                    }

                    EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1081) + ",fnImgExecute_Up終了");

                    return;
                }

                // グローバル変数に生成情報を保持
                inImage_Timer = (int)EGS.Image_Interval;
                // Mode and interval are copied so the shutter tasks use the values from this rise.
                inImage_Mode = EGS.Cam_Mode;
                // At least one image is kept for a trigger when Image_TriggerLength is 0 or less.
                inRecordCnt_Image = 1;

                if ((int)EGS.Image_TriggerLength > 0)
                {
                    inRecordCnt_Image = (int)EGS.Image_TriggerLength;
                }

                // Counted in stored images after the trigger, not in seconds.
                inImage_TriggerOffset = (int)EGS.Image_TriggerOffset;//0 PLC設定は小さいものが過去側

                // RingBufferのサイズ
                Image_FrameBuff.loMaxRingBuffSize = inRecordCnt_Image;
                // The ring and both snapshot buffers share one capacity, the trigger image count.
                ImageFCS_Cycle.SnapShotBuff.loMaxSnapBuffSize = inRecordCnt_Image;
                ImageFCS_Trigger.SnapShotBuff.loMaxSnapBuffSize = inRecordCnt_Image;

                // Both image savers are started regardless of mode.
                ImageFCS_Cycle.fnFileCycleSave_Start();
                ImageFCS_Trigger.fnFileCycleSave_Start();
                // The timer starts last, so the first timed image arrives one interval after the
                // rise.
                thTimer();
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1107) + ",fnImgExecute_Up終了");
            }
            catch (Exception ex)
            {
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1112) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }
        }

        /// <summary>
        /// 静止画処理を停止する
        /// 
        /// PLCのExecuteビットが立ち下がった状態で、
        /// カメラからの映像取得を停止して静止画の作成を停止する。
        /// </summary>
        public void fnImgExecute_Fall()
        {
            try
            {
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1124) + ",fnImgExecute_Down開始");
                // タイマー停止
                timer?.Stop();
                // タイマーの破棄
                timer?.Dispose();
                // Setting null keeps the ?. calls harmless on a repeated fall; the next rise
                // creates a new timer. The image savers stay started; FinalizeMember stops them.
                timer = null;

                // 静止画用IRingBufferを削除する
                Image_FrameBuff.Clear();
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1131) + ",fnImgExecute_Down終了");

            }
            catch (Exception ex)
            {
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1136) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }
        }

        /// <summary>
        /// 静止画トリガ処理を開始する
        /// 
        /// カメラからの映像RingBufferに保持し続ける
        /// カウンタ用フラグを起動させて画像内に赤枠を表示する
        /// </summary>
        public void fnImgTrigger_Up()
        {

            try
            {

                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1146) + ",fnImgTrigger_Up開始");

                // 静止画RingBufferにデータ格納
                if (!boOffsetCntFlg_Image)
                {
                    // Arms the trigger only when no countdown is running, so held-trigger passes
                    // from CmdExecute do not restart it.
                    boTriggerNow_Image = true;
                    boOffsetCntFlg_Image = true;
                }

                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1159) + ",fnImgTrigger_Up終了");

            }
            catch (Exception ex)
            {
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1164) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }

        }


        /// <summary>
        /// タイムスタンプ追記処理
        /// </summary>
        /// <param name="mat"></param>
        public void fnAddAttributes(Mat mat)
        {
            // タイムスタンプ追記処理
            if (boEnableTimestamp || boEnablePlaceName)
            {
                // Stamps the timestamp and place name at the top left with a black copy two pixels
                // below and right of a white copy, so the text stays readable on light and dark
                // images.
                string st_timestamp = "";
                string st_placename = "";

                if (boEnableTimestamp)
                {
                    // Month/day and 24-hour time of the moment the frame is stamped.
                    st_timestamp = string.Format("{0:MM/dd HH:mm:ss}", DateTime.Now);
                }

                if (boEnablePlaceName)
                {
                    st_placename = stPlaceName;
                }

                // The parts are joined with a space even when one of them is empty.
                string str_timestamp = st_timestamp + " " + st_placename;
                // Position and font scale follow the output size: at 640x480 the shadow is at
                // 22,22 and the text at 20,20 with scale 0.7; at 1280x960 they become 44,44, 40,40
                // and 1.4.
                mat.PutText(str_timestamp, new OpenCvSharp.Point(22 * ReSizeWidth / 640, 22 * ReSizeHeight / 480), HersheyFonts.HersheyDuplex,
                0.7 * ReSizeWidth / 640, Scalar.Black, 1, LineTypes.Link8, false);

                mat.PutText(str_timestamp, new OpenCvSharp.Point(20 * ReSizeWidth / 640, 20 * ReSizeHeight / 480), HersheyFonts.HersheyDuplex,
                0.7 * ReSizeWidth / 640, Scalar.White, 1, LineTypes.Link8, false);

            }
        }

        /// <summary>
        /// 動画カメラスレッドスナップショット OK
        /// マトリクスをメモリ登録し、トリガした時にメモリ登録した中から転送する
        /// </summary>
        public bool JudgExecMovieShutter()
        {
            // Decides on the capture thread whether this frame becomes a movie shutter task; only
            // MOVIEMODE with Execute handled as on qualifies.
            if (EGS.SaveMode != (uint)RunMode.MOVIEMODE)
            { return false; }

            if (boPrevExecute == EdgeService.TRUE)
            {
                // 撮影Taskが1/3秒間ためたら捨てる安全弁
                if (inShutterTaskCnt_Movie > inMaxTaskCnt)
                {
                    // The frame is dropped and logged rather than queued, so capture keeps pace
                    // with the camera.
                    EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.API_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1212) + ",関数名:JudgExecMovieShutter,フレームコピータスクが上限を越えるためコピー処理を実施しませんでした。1フレーム欠損しました。[MaxTaskCnt : " + inMaxTaskCnt + "],[ShutterTaskCnt_Movie :" + inShutterTaskCnt_Movie + "]");
                    return false;
                }

                // The check reads the current EGS setting, while the modulo uses inMovie_FrameSkip
                // copied at the rise.
                if (EGS.Movie_FrameSkip != 0)
                {
                    uinGetImgCnt_Movie++;
                    // With skip 2 the counter values 3, 6, 9 pass and the others are dropped,
                    // keeping one frame in three.
                    if ((uint)(uinGetImgCnt_Movie % (inMovie_FrameSkip + 1)) != 0)
                    { return false; }
                }
                // No skip configured, so every frame is kept.
                return true;
            }

            return false;
        }

        /// <summary>
        /// 動画シャッター処理
        /// </summary>
        /// <param name="mat"></param>
        public void thMovieShutter(Mat mat)
        {
            // Pushes a clone into the ring, writes a cycle chunk when enough frames accumulated,
            // and counts the trigger offset to write the trigger clip; it runs on its own task per
            // frame.
            try
            {
                // シャッター処理実行カウント
                Interlocked.Increment(ref inShutterTaskCnt_Movie);
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1240) + ",thMovieShutter開始,uinGetImgCnt_Movie," + uinGetImgCnt_Movie + ",inMovie_FrameSkip," + inMovie_FrameSkip + ",ShutterTaskCnt_Movie:" + inShutterTaskCnt_Movie);

                // Only the first kept frame after a trigger gets the mark.
                if (boTriggerNow_Movie)
                {
                    boTriggerNow_Movie = false;

                    if (boEnableTriggerMark)
                    {
                        // Scalar is in OpenCV's BGR order, so 0,0,255 draws red.
                        Cv2.Rectangle(mat, rect, new Scalar(0, 0, 255), 2);
                    }
                }

                // The ring holds its own clone, so this task can release the received Mat at the
                // end.
                Movie_FrameBuff.fnPokeMemBuff(mat.Clone());
                // In cycle modes every kept frame counts toward the next chunk.
                if (inMovie_Mode == (int)RecordMode.CYCLE || inMovie_Mode == (int)RecordMode.CYCLE_TRG)
                {
                    // CycleRecordingモードの場合だけ動画分割保存する 
                    Interlocked.Increment(ref inShutterCnt_Movie);//保存モード1 or 3
                    // At 10 fps a chunk of the last 10 frames is written on every tenth frame.
                    if (inShutterCnt_Movie >= inCycleNum_Movie)
                    {
                        Movie_fnSnapShot(MovieFCS_Cycle, inCycleNum_Movie, false);
                        // Reset after the write request so the next chunk counts from zero.
                        Interlocked.Exchange(ref inShutterCnt_Movie, 0);

                    }
                }

                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.INFO, "DBG", ",inMovie_Mode," + inMovie_Mode + ",boOffsetCntFlg_Movie," + boOffsetCntFlg_Movie + ",inOffSetCnt_Movie," + inOffSetCnt_Movie + ",inShutterCnt_Movie," + inShutterCnt_Movie);
                // In trigger modes the offset count runs only after a trigger armed it.
                if (inMovie_Mode == (int)RecordMode.TRIGGER || inMovie_Mode == (int)RecordMode.CYCLE_TRG)
                {
                    if (boOffsetCntFlg_Movie)
                    {
                        // Logs every tenth count to show countdown progress.
                        if (inOffSetCnt_Movie % 10 == 0)
                        {
                            EGS.PrintLog((ushort)LogLevel.DEBUG, LogSave.INFO, "DBG", "Trigger Info inOffSetCnt_Movie=[" + inOffSetCnt_Movie + "]");
                        }

                        // Waits offset seconds times the kept rate in frames, e.g. offset 3 at 10
                        // fps waits 30 frames, so the clip ends that far after the trigger.
                        if (inOffSetCnt_Movie == (inMovie_TriggerOffset * (int)doMovieFPS))
                        {
                            EGS.PrintLog((ushort)LogLevel.DEBUG, LogSave.INFO, "DBG", "Trigger SnapShot Start");

                            // ディレイ終了
                            boOffsetCntFlg_Movie = false;
                            // Disarms and resets the countdown before writing, so one trigger
                            // writes one clip.
                            Interlocked.Exchange(ref inOffSetCnt_Movie, 0);

                            // TirggerRecordingモード、かつ　保持すべきフレーム数に満たない場合は保持しているすべてのフレーム数をFileに書き出す予約処理を行う
                            if (Movie_FrameBuff.queue.Count >= (inMovie_TriggerLength * (int)doMovieFPS))
                            {
                                // Writes the full clip length when the ring holds enough frames,
                                // e.g. 10 s at 10 fps is 100 frames.
                                Movie_fnSnapShot(MovieFCS_Trigger, (inMovie_TriggerLength * (int)doMovieFPS), true);
                            }
                            else
                            {
                                // When fewer frames exist, e.g. only 50 since the rise, all of
                                // them are written.
                                Movie_fnSnapShot(MovieFCS_Trigger, Movie_FrameBuff.queue.Count, true);
                            }

                            EGS.PrintLog((ushort)LogLevel.DEBUG, LogSave.INFO, "DBG", "Trigger SnapShot End");
                            // Done tells the indicator side that the trigger clip was handed to
                            // the saver.
                            EGS.ServiceIndDone = true;

                        }
                        else
                        {
                            // Not yet at the offset, so the countdown advances by one frame.
                            Interlocked.Increment(ref inOffSetCnt_Movie);
                        }
                    }
                }

                // Frees the clone the capture loop made for this task.
                mat.Release();
                mat.Dispose();
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1313) + ",thMovieShutter終了,uinGetImgCnt_Movie:" + uinGetImgCnt_Movie);
                return;
            }
            catch (Exception ex)
            {
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1318) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
                return;

            }
            finally
            {
                // Decrements the in-flight count on every exit path; a count already at 0 is
                // logged instead of going negative.
                if (inShutterTaskCnt_Movie == 0)
                {
                    EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.API_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1323) + ",関数名:thMovieShutter,inShutterTaskCnt_Movie==0");
                }
                else
                {
                    // タスク実行中カウント
                    Interlocked.Decrement(ref inShutterTaskCnt_Movie);
                }
            }
        }

        /// <summary>
        /// 静止画カメラスレッドスナップショット
        /// マトリクスをメモリ登録し、トリガした時にメモリ登録した中から転送する
        /// </summary>
        public bool JudgExecImageShutter()
        {
            // Decides whether this frame goes to a still-image task: only IMAGEMODE with Execute
            // on, and only on a timer tick or a pending trigger.
            if (EGS.SaveMode != (uint)RunMode.IMAGEMODE)
            {
                return false;
            }

            if (boPrevExecute == EdgeService.TRUE)
            {
                // 撮影Taskが1/3秒間ためたら捨てる安全弁
                if (inShutterTaskCnt_Image > inMaxTaskCnt)
                {
                    // Drops the frame when too many image tasks are running, like the movie check.
                    EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.API_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1343) + ",関数名:JudgExecMovieShutter,フレームコピータスクが上限を越えるためコピー処理を実施しませんでした。1フレーム欠損しました。[MaxTaskCnt : " + inMaxTaskCnt + "],[ShutterTaskCnt_Movie :" + inShutterTaskCnt_Image + "]");
                    return false;
                }

                // A frame is taken only on a timer tick or right after a trigger, not on every
                // capture.
                if ((boShutterFlg_Img == true || boTriggerNow_Image == true))
                { return true; }
            }

            return false;
        }

        /// <summary>
        /// 静止画シャッター処理
        /// 
        /// 複数のTaskから呼ばれる
        /// </summary>
        /// <param name="mat"></param>
        public void thImageShutter(Mat mat, bool boShutterFlg)
        {
            // Runs per selected frame on its own task; timed frames are stored and may close a
            // trigger countdown, untimed frames are stored only for a pending trigger.
            try
            {
                // シャッター処理実行カウント
                Interlocked.Increment(ref inShutterTaskCnt_Image);
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1363) + ",thImageShutter開始,ShutterTaskCnt_Image:" + inShutterTaskCnt_Image);
                // A fresh ImageData per call, so tasks running at the same time do not share one
                // entry.
                ImageData imagedata = new ImageData();

                // The flag is the value the capture loop read before clearing boShutterFlg_Img, so
                // it reflects the tick that selected this frame.
                if (boShutterFlg)//タイマー起動中
                {
                    // The first timed image after a trigger gets the red outline.
                    if (boTriggerNow_Image)
                    {//立ち上がり1回目限定
                        boTriggerNow_Image = false;
                        if (boEnableTriggerMark)
                        {
                            Cv2.Rectangle(mat, rect, new Scalar(0, 0, 255), 2);
                        }
                    }

                    // imagedata belongs to this task, so concurrent tasks cannot overwrite it and it
                    // goes into the ring buffer as it is.
                    imagedata.img = mat;
                    // The timestamp stored with the image is taken when the task runs, not when
                    // the frame was read.
                    imagedata.dt = DateTime.Now;
                    Image_FrameBuff.fnPokeMemBuff(imagedata);
                    // In cycle modes every timed image is written on its own as one file.
                    if (inImage_Mode == (int)RecordMode.CYCLE || inImage_Mode == (int)RecordMode.CYCLE_TRG)
                    {
                        Image_fnSnapShot(ImageFCS_Cycle, 1);
                    }
                    // In trigger modes an armed countdown counts timed images.
                    if ((inImage_Mode == (int)RecordMode.TRIGGER || inImage_Mode == (int)RecordMode.CYCLE_TRG) && boOffsetCntFlg_Image)
                    {
                        // The pending trigger is consumed here so the capture loop does not start
                        // another untimed task for it.
                        boTriggerNow_Image = false;
                        // Offset 0 writes on the first counted image; offset 2 on the third.
                        if (inOffSetCnt_Image == inImage_TriggerOffset)
                        {
                            boOffsetCntFlg_Image = false;
                            Interlocked.Exchange(ref inOffSetCnt_Image, 0);

                            // オフセットが規定回数分カウントした場合、録画を開始し、ファイル出力する
                            if (Image_FrameBuff.queue.Count >= EGS.Image_TriggerLength)
                            {
                                // Writes Image_TriggerLength images when the ring holds that many.
                                Image_fnSnapShot(ImageFCS_Trigger, (int)EGS.Image_TriggerLength);
                            }
                            else
                            {
                                // Otherwise every stored image is written, e.g. 2 when only 2
                                // exist.
                                Image_fnSnapShot(ImageFCS_Trigger, Image_FrameBuff.queue.Count);
                            }
                            // Signals that the trigger images were handed to the saver.
                            EGS.ServiceIndDone = true;
                        }
                        else
                        {
                            // Not yet at the offset, so one more image is counted.
                            Interlocked.Increment(ref inOffSetCnt_Image);
                        }
                    }
                }
                else//タイマー起動中でない
                {
                    // A trigger arrived between ticks: the triggered frame is stored at once
                    // rather than waiting for the next tick.
                    if (boTriggerNow_Image)
                    {

                        // Only trigger modes store an untimed frame; in cycle mode the frame is
                        // not stored.
                        if ((inImage_Mode == (int)RecordMode.TRIGGER || inImage_Mode == (int)RecordMode.CYCLE_TRG))
                        {
                            //オフセットをカウントを始めた時だけ
                            boTriggerNow_Image = false;
                            if (boEnableTriggerMark)
                            {
                                Cv2.Rectangle(mat, rect, new Scalar(0, 0, 255), 2);
                            }

                            // The ring keeps this Mat, so it is not released in this task.
                            imagedata.img = mat;
                            imagedata.dt = DateTime.Now;
                            Image_FrameBuff.fnPokeMemBuff(imagedata);
                            // With offset 0 the trigger images are written right away from this
                            // untimed frame.
                            if (inOffSetCnt_Image == inImage_TriggerOffset)
                            {
                                // オフセットが規定回数分カウントした場合、録画を開始し、ファイル出力する           
                                // バッファから必要なメモリを取得し、リストに転送↓↓
                                if (Image_FrameBuff.queue.Count >= EGS.Image_TriggerLength)
                                {
                                    Image_fnSnapShot(ImageFCS_Trigger, (int)EGS.Image_TriggerLength);
                                }
                                else
                                {
                                    Image_fnSnapShot(ImageFCS_Trigger, Image_FrameBuff.queue.Count);
                                }

                                // Disarms the countdown after the write request, so later ticks do
                                // not write again.
                                Interlocked.Exchange(ref inOffSetCnt_Image, 0);
                                boOffsetCntFlg_Image = false;
                                EGS.ServiceIndDone = true;
                            }
                            else
                            {
                                // Not yet at the offset, so the untimed image counts as one.
                                Interlocked.Increment(ref inOffSetCnt_Image);
                            }
                            // Clears the pending trigger so the capture loop does not send more
                            // untimed frames for it.
                            boTriggerNow_Image = false;
                        }
                    }

                    else
                    {
                        // ここに入る想定はしていません。boShutterFlg_Img、boTriggerNow_Imageのどちらかは必ずTRUEであるため
                        EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1476) + ",関数名:thImageShutter,入らない条件に入りました。boShutterFlg = " + boShutterFlg + " boTriggerNow_Image = " + boTriggerNow_Image + " inImage_Timer = " + inImage_Timer);
                    }
                }
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1478) + ",thImageShutter終了");
                return;
            }
            catch (Exception ex)
            {
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1483) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
                return;
            }
            finally
            {
                if (inShutterTaskCnt_Image == 0)
                {
                    EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.API_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1488) + ",関数名:thMovieShutter,inShutterTaskCnt_Image==0");
                }
                else
                {
                    // タスク実行中カウント
                    Interlocked.Decrement(ref inShutterTaskCnt_Image);
                }
            }
        }

        /// <summary>
        /// タイマー
        /// </summary>
        private void thTimer()
        {
            try
            {
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1502) + ",thTimer開始");

                // The interval is in seconds and the timer takes milliseconds, so 5 gives 5000. An
                // interval of 0 makes the Timer constructor throw, the empty catch swallows it,
                // and no timed images are taken.
                timer = new System.Timers.Timer(inImage_Timer * 1000);
                timer.Elapsed += (sender, e) =>
                {
                    // Raised on a thread-pool thread; it only sets the flag and the capture loop
                    // picks the frame.
                    boShutterFlg_Img = true;
                };

                // Ticks repeat every interval until fnImgExecute_Fall stops the timer.
                timer.Start();
            }
            catch { }
        }

        /// <summary>
        /// 一定間隔でログを挙動監視サービスログに出力する
        /// </summary>
        /// <param name="GetImgCnt_Movie"></param>
        /// <param name="Movie_FrameSkip"></param>
        private void fnWriteLog_GetImageTask_Counter(uint GetImgCnt_Movie, int Movie_FrameSkip)
        {
            // Logs when the counter is a multiple of 100; the counter only advances with a frame
            // skip in movie mode, so otherwise it stays 0 and every frame is logged at TotalDebug.
            if (GetImgCnt_Movie % 100 == 0)
            {
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.INFO, "DBG", "uinGetImgCnt_Movie:" + GetImgCnt_Movie + ",Movie_FrameSkip:" + Movie_FrameSkip);
            }
        }

        /// <summary>
        /// webカメラスレッド
        /// 
        /// webカメラからの画像取得、画像の編集処理の実施
        /// </summary>
        /// <param name="state"></param>
        private void thGetImage(object state)
        {
            // Opens the camera, then loops reading frames while boPrevExecute is TRUE, resizing
            // and stamping each one and handing clones to the movie, image and live consumers; it
            // stops on Execute fall or an empty frame.
            try
            {
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1537) + ",thGetImage開始");

                // Marks the loop as running so fnExecute_Rise does not queue a second one.
                boCaptureFlg = true; //カメラ動作中フラグをTrueに

                VideoCapture videoCap = null;

                // The Ethernet camera is opened by URL, the local camera by zero-based device
                // index.
                if (boEthCamUseFlg == true)
                {
                    // An empty URL stops capture with CAM_NON_ERR; the finally block still clears
                    // boCaptureFlg.
                    if (EGS.Cam_EthernetCam_URL.Length == 0)
                    {
                        EGS.SetErrorID(EdgeService.MODE_ALL, (uint)ErrBitID.CAM_NON_ERR);   //カメラ 接続なし/使用不可
                        EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.INFO, "ERR", "カメラのURLが指定されていないため処理を中断します。");
                        return;
                    }
                    videoCap = new VideoCapture(EGS.Cam_EthernetCam_URL);
                }
                else
                {
                    // Device index is the one-based instance minus 1.
                    videoCap = new VideoCapture(inCamIns - 1);
                    // Sets the capture Mode property to 0 on the local device before reading.
                    videoCap.Set(VideoCaptureProperties.Mode, 0);
                }

                EGS.PrintLog((ushort)LogLevel.INFO, LogSave.Function_StartEnd, "INFO", "カメラから画像データ取得を開始します。");

                // カウンタを初期化する
                uinGetImgCnt_Movie = 0;

                // The capture is disposed when the loop ends by any path.
                using (videoCap)
                {
                    while (true)
                    {
                        // Checked before each read, so capture stops within one frame of
                        // fnExecute_Fall.
                        if (boPrevExecute != EdgeService.TRUE) { break; }

                        // Reads into the shared img; the resize below makes a new Mat for this
                        // frame.
                        videoCap.Read(img);

                        // Counts every frame read, whether or not it is saved.
                        EGS.ServiceCaptureCount++;

                        fnWriteLog_GetImageTask_Counter(uinGetImgCnt_Movie, inMovie_FrameSkip);

                        // カメラが無い時は、処理が終了する
                        if (img.Empty())
                        {
                            // An empty read means the camera is gone: capture stops with
                            // CAM_DISCONNECT_ERR.
                            boCaptureFlg = false;
                            EGS.SetErrorID(EdgeService.MODE_ALL, (uint)ErrBitID.CAM_DISCONNECT_ERR);
                            EGS.PrintLog((ushort)LogLevel.ERROR, 0, "ERR", "カメラが切断されたため、映像の取得を中止しました。");
                            break;
                        }

                        // 画像取得サイズの変更と編集処理
                        Mat mat = img.Resize(new OpenCvSharp.Size(ReSizeWidth, ReSizeHeight), 0, 0, InterpolationFlags.Linear);
                        // Stamped before cloning, so movie, image and live frames all carry the
                        // text.
                        fnAddAttributes(mat);

                        // Each consumer gets its own clone because this loop releases mat at the
                        // end of the iteration.
                        if (JudgExecMovieShutter())
                        {
                            // 読み込んだ画像に対して処理を行う                            
                            Mat imgClone = mat.Clone();
                            // The movie task runs in parallel; it releases the clone itself.
                            Task.Run(() => { thMovieShutter(imgClone); });
                        }
                        // The image check also runs in movie mode but returns false there, so at
                        // most one save path takes the frame.
                        if (JudgExecImageShutter())
                        {
                            Mat imgClone = mat.Clone();
                            // The tick flag is copied before it is cleared below, so the task
                            // knows whether this is a timed frame.
                            bool nowShutterFlag = boShutterFlg_Img;
                            Task.Run(() => { thImageShutter(imgClone, nowShutterFlag); });

                            // 保存を開始したらFalseに戻す
                            if (boShutterFlg_Img)
                            {
                                // Cleared only after dispatch, so one tick produces one timed
                                // image.
                                boShutterFlg_Img = false;
                            }
                        }

                        // Live gets a frame whenever live mode is not OFF.
                        if (JudgExecLive())
                        {
                            Mat liveClone = mat.Clone();
                            Live.SetImage(liveClone);
                        }

                        // The frame made by Resize is freed here; all consumers hold clones.
                        mat.Release();
                        mat.Dispose();
                    }
                }

                // Reached after a normal loop exit on Execute fall or camera loss.
                EGS.PrintLog((ushort)LogLevel.INFO, LogSave.Function_StartEnd, "INFO", "カメラから画像データ取得が終了しました。");

                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1619) + ",thGetImage終了");

                return;
            }
            catch (Exception ex)
            {
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1624) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }
            finally
            {
                // Runs on every exit path, including the early return for an empty URL.
                EGS.PrintLog((ushort)LogLevel.DEBUG, LogSave.Function_StartEnd, "DBG", "カメラ読込スレッド終了");
                // Resets the offset and cycle counters so the next capture run starts counting
                // from zero.
                fnClearCounter();

                // Allows the next Execute rise to start a new capture thread.
                boCaptureFlg = false; //カメラ動作中フラグをFalseに
            }

        }

        /// <summary>
        /// Baseline and last reading of the process working set in MiB, kept across calls.
        /// </summary>
        static int lastMemory = 0;
        static int firstMemory = 0;
        private void CheckMemory()
        {
            // Shifting by 20 turns bytes into MiB, e.g. 157286400 bytes gives 150.
            int memorySize = (int)(Environment.WorkingSet >> 20);
            // The first call stores the baseline, so its differences start at 0 for the baseline.
            if (firstMemory == 0)
            {
                firstMemory = memorySize;
            }

            // Reports the baseline, current value, change since the last call and change since the
            // baseline.
            string label = string.Format("初回{0}MB、現在{1}MB、前回差分{2}MB、初回からの差分{3}MB", firstMemory, memorySize, memorySize - lastMemory, memorySize - firstMemory);
            EGS.PrintLog((ushort)LogLevel.INFO, LogSave.Function_StartEnd, "INFO", label);

            // Stored for the difference in the next call.
            lastMemory = memorySize;
        }

        /// <summary>
        /// カウンタ、フラグをクリアする
        /// </summary>
        private void fnClearCounter()
        {
            // カメラの終了時
            Interlocked.Exchange(ref inOffSetCnt_Movie, 0);
            // Flags such as the offset-count flags are not reset here, only the counters.
            Interlocked.Exchange(ref inShutterCnt_Movie, 0);
            Interlocked.Exchange(ref inOffSetCnt_Image, 0);
        }

        /// <summary>
        /// カメラ設定を取得し、FPSを計算する関数
        /// </summary>
        /// <returns>指定した秒数から計算したFPS値</returns>
        private int fnGetFPS(int second)
        {
            // Opens the camera, reads frames for 5 + second seconds, counts only frames after the
            // first 5, and divides by second to return whole frames per second.
            try
            {
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1664) + ",fnGetFPS開始,引数1:" + second);

                // 取得したフレーム数をカウントするFrameCT_Movieを初期化する
                VideoCapture videoCap;
                // The count starts at 0 and is set to 1 below before reading.
                int FrameCT_Movie = 0;

                // Uses the same camera selection as thGetImage.
                if (boEthCamUseFlg == true)
                {
                    videoCap = new VideoCapture(EGS.Cam_EthernetCam_URL);
                }
                else
                {
                    videoCap = new VideoCapture(inCamIns - 1);
                    videoCap.Set(VideoCaptureProperties.Mode, 0);
                }

                // An open failure is only written to the console; the first Read then returns an
                // empty image and the loop below ends early.
                if (!videoCap.IsOpened())
                {
                    Console.WriteLine("ビデオのオープンに失敗しました。");
                }

                // The count starts at 1 before any frame is read, so 299 counted frames over 10 s
                // give 300 / 10 = 30.
                FrameCT_Movie++; //フレーム数カウント
                using (videoCap)
                {
                    // Records the camera's native frame size before reading.
                    inWidth = videoCap.FrameWidth;
                    inHeight = videoCap.FrameHeight;

                    // Frames in the first 5 seconds are read but not counted, so startup delay
                    // does not lower the result.
                    DateTime TimeNow = DateTime.Now; //現在時刻取得
                    // Counting starts 5 seconds from now.
                    DateTime SynTimeStart = TimeNow.AddSeconds(5); //再生開始時刻（開始まで５秒後に設定）
                    // Counting stops second seconds after it starts.
                    DateTime SynTimeEnd = TimeNow.AddSeconds(5 + second);   //再生終了時刻（開始後指定した秒数まで設定）

                    // Reads as fast as the camera delivers; the loop is driven by the wall clock,
                    // not by a frame count.
                    while (TimeNow < SynTimeEnd) //現在時刻が再生終了時刻になるまで
                    {
                        // The time is taken before the read, so a frame read just after the end
                        // time can still be counted once.
                        TimeNow = DateTime.Now; //時刻更新                        
                        videoCap.Read(img); //画像取得
                        // An empty frame ends measurement early, which lowers the result.
                        if (img.Empty())
                        {
                            EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.INFO, "ERR", "フレームデータ取得失敗");
                            break;
                        }

                        // 画像取得サイズの変更と編集処理
                        Mat mat = img.Resize(new OpenCvSharp.Size(EGS.Cam_Reso_WSize, EGS.Cam_Reso_HSize), 0, 0, InterpolationFlags.Linear);
                        // An empty resize result also ends the measurement.
                        if (mat.Empty())
                        {
                            EGS.PrintLog((ushort)LogLevel.DEBUG, LogSave.INFO, "INFO", "フレームデータ取得失敗");
                            break;
                        }

                        // Only frames after the warm-up count.
                        if (TimeNow > SynTimeStart)
                        {
                            FrameCT_Movie++; //フレーム数カウント
                        }

                        // Each measurement frame is freed at once.
                        mat.Release();
                        mat.Dispose();
                    }
                }

                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1725) + ",fnGetFPS終了,戻り値:" + FrameCT_Movie / second);
                // Integer division truncates, e.g. 295 / 10 gives 29.
                return FrameCT_Movie / second; //FPS値を戻す
            }
            catch (OpenCvSharpException oce)
            {
                // On failure 0 is returned, which makes inCycleNum_Movie -1 in fnInitCam.
                EGS.PrintLog((ushort)LogLevel.DEBUG, LogSave.TryCatch_Err, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1730) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + oce.Message);
                return 0;
            }
            catch (Exception ex)
            {
                // Any other failure also returns 0.
                EGS.PrintLog((ushort)LogLevel.DEBUG, LogSave.TryCatch_Err, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1736) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
                return 0;
            }
        }



        /// <summary>
        /// スナップショットを行う 動画用
        /// </summary>
        /// <param name="inRecordCnt"></param>
        /// <param name="boMode">false 分割書き込み</param>
        private void Movie_fnSnapShot(Movie_FileCycleSave FCS, int inRecordCnt, Boolean boMode)
        {
            // Copies inRecordCnt frames from the movie ring into the saver's snapshot buffer and
            // starts the write on a separate task, so the shutter task is not blocked by file
            // output.
            try
            {
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1752) + ",Movie_fnSnapShot開始,引数2:" + inRecordCnt + ",引数3:" + boMode);
                // Nothing is written when the ring holds fewer than inRecordCnt frames.
                if (Movie_FrameBuff.fnExists_MemBuffItem(inRecordCnt))
                {
                    // The peeked frames stay in the ring, so they can also be part of later chunks
                    // or clips.
                    object[] peekObj = Movie_FrameBuff.fnPeekMemBuff(inRecordCnt);
                    // フレームバッファから書き出す数指定して取得する
                    // 取得した数が書き出す数と合っている場合のみファイルを出力する
                    if (FCS.SnapShotBuff.fnPushMemBuff(peekObj))
                    {
                        // The caller passes false for cycle chunks and true for trigger clips.
                        Task.Run(() => { FCS.fnWriteData(inRecordCnt, boMode); });
                    }
                    else
                    {
                        // A push the snapshot buffer rejects is logged and those frames are not
                        // written.
                        EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.INFO, "ERR", "ERR fnPushMemBuff.");
                    }
                }
                else
                {
                    // Logs the requested count and the ring size when the ring is too short.
                    EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.INFO, "ERR", "Not Data Frame Buffer. Peek RecordCnt[{0}], Que Count[{1}].", new string[] { inRecordCnt.ToString(), Movie_FrameBuff.queue.Count.ToString() });
                }
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1776) + ",Movie_fnSnapShot終了");
            }
            catch (Exception ex)
            {
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1781) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }
        }

        /// <summary>
        /// スナップショットを行う 静止画用
        /// </summary>
        /// <param name="inRecordCnt"></param>
        private void Image_fnSnapShot(Image_FileCycleSave FCS, int inRecordCnt)
        {
            try
            {
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1794) + ",Image_fnSnapShot開始,引数2:" + inRecordCnt);
                // Same peek and push as the movie version, but the write runs on the calling
                // shutter task.
                if (Image_FrameBuff.fnExists_MemBuffItem(inRecordCnt))
                {
                    object[] peekObj = Image_FrameBuff.fnPeekMemBuff(inRecordCnt);
                    // フレームバッファから書き出す数指定して取得する
                    // 取得した数が書き出す数と合っている場合のみファイルを出力する
                    if (FCS.SnapShotBuff.fnPushMemBuff(peekObj))
                    {
                        // Written synchronously; a short ring or a rejected push writes nothing
                        // and logs nothing.
                        FCS.fnWriteData(inRecordCnt);
                    }
                }
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1812) + ",Image_fnSnapShot終了");
            }
            catch (Exception ex)
            {
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1817) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }

        }

        public Boolean JudgExecLive()
        {
            // Any non-OFF live mode passes frames to Live, whether or not the HTTP server was
            // started.
            if (EGS.LiveMode == (uint)RunMode.OFF) { return false; }

            return true;

        }

        /// <summary>
        /// CVDの例外を回避したフォルダ作成
        /// CVDはアーカイブ機能を付与した静的フォルダのみ作成可能
        /// *******************************************
        /// 作成先フォルダが存在しない場合はCVD内で例外
        /// *******************************************
        /// </summary> 
        public static bool SafeCreateDirectory(string path)
        {
            // Returns true if the folder exists or could be created; failures surface as
            // exceptions, and the catch turns them, including an empty path, into false.
            try
            {
                if (System.IO.Directory.Exists(path))
                    return true;
                if (System.IO.Directory.CreateDirectory(path) == null)
                    return false;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// インスタンス破棄処理
        /// </summary>
        private void FinalizeMember()
        {
            // Stops all four savers, cancels the command task and finalizes EGS, in that order;
            // the window events and session end all call it.
            try
            {
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1863) + ",FinalizeMember開始");
                // 保存用ファイルをすべて閉じる。
                MovieFCS_Cycle.fnFileCycleSave_Stop();
                // The movie trigger saver and both image savers are stopped too, so open files are
                // closed.
                MovieFCS_Trigger.fnFileCycleSave_Stop();
                ImageFCS_Cycle.fnFileCycleSave_Stop();
                ImageFCS_Trigger.fnFileCycleSave_Stop();

                // Ends thExecuteTask before EGS is finalized.
                CancelExecuteTask();

                // EGS is finalized after the savers and the command task stop.
                EGS.EdgeFinalize();

                // 終了ログ出力
                EGS.PrintLog((ushort)LogLevel.INFO, LogSave.EXE_STOP, "INFO", "動画・静止画保存サービスが停止されました。");
                EGS.PrintLog((ushort)LogLevel.TotalDebug, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1873) + ",FinalizeMember終了");

            }
            catch (Exception ex)
            {
                // A failure in any step skips the steps after it.
                EGS.SetErrorID(EdgeService.MODE_ALL, Convert.ToUInt32(ErrBitID.MULTI_ERR));
                EGS.PrintLog((ushort)LogLevel.ERROR, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName(CommonFunc.PROJECTPATH) + ",Line:" + CommonFunc.GetLine(1878) + ",Try-catch,関数名:" + System.Reflection.MethodBase.GetCurrentMethod().Name + ",メッセージ内容:" + ex.Message);
            }


        }

        /// <summary>
        /// At logoff or shutdown the same cleanup runs as when the window closes.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            FinalizeMember();
        }

        /// <summary>
        /// Unloading the window cleans up and then ends the application.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // 終了処理（メモリ開放など）
            FinalizeMember();
            // Shutdown ends the WPF application after cleanup.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// 終了してもTASKが残り動いている場合がある
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // 終了処理（メモリ開放など）
            FinalizeMember();
            // Closing the window also runs the cleanup and ends the application.
            Application.Current.Shutdown();
        }

    }


}
