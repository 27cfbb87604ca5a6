/*
 * Holds the service's shared state as one process-wide instance and mirrors each property value
 * into a runtime tag named SERVICE.<service name>.<tail>. Startup must run first: it creates the
 * edge_API that every property setter writes through, sets up logging, creates the heartbeat timer
 * and passes MsgHandler to EgInit as the message callback. GetProperty then loads settings from
 * the same tag namespace through GetPropertyOne, falling back to defaults, and CreateIndicator
 * creates the status tags. Runtime messages become fnExecuteOn/Off and fnTriggerOn/Off, which set
 * flags under MainWindow's CmdLock and release its SemExecute semaphore to wake the waiting side.
 * EM_END finalizes the runtime and closes the main window.
 */
using System;
using RTedge;
using System.Reflection;
using System.Diagnostics;

namespace EgBM
{
    ///<summary>
    ///サービス共通情報クラス
    ///シングルトンクラス
    ///</summary>
    public sealed class EdgeService
    {

        #region メンバ変数

        /// <summary>サービス名と起動したサービスの実際の名前が異なる場合に、実際の名前を格納するフィールド</summary>
        public string
            ServiceRealName = "";

        /// <summary>ファクトリで起動されたときのデフォルトのサービス名、「ServiceRealName」を上書きする</summary>
        public string
            DefServiceName = "EgBM";

        /// <summary>サービス</summary>
        private static EdgeService service = new EdgeService();

        /// MainWindow
        private MainWindow _Main;
        /// <summary>ランタイム サービス管理クラス</summary>
        public edge_API EGAPI;

        /// <summary>
        /// Created stopped by Startup with a 1000 ms interval. Its ticks write ServiceIndLive and
        /// ServiceIndError through this class's setters, and EdgeFinalize calls its RefreshStop
        /// before EgFinalize.
        /// </summary>
        public ServiceLiveIndicatorTimer ServiceIndLiveTimer;

        /// <summary>
        /// ログ出力クラス
        /// </summary>
        public LogSave logSave;




        #region 定数

        /// <summary>
        /// MSG_isEM_CAMERA_TRIGGER箇所として使用している為１３ｋ～を使用
        /// </summary>
        public const int
            EM_CAMERA_TRIGGER_ON = 13001,
            EM_CAMERA_TRIGGER_OFF = 13002;

        /// <summary>SaveMode関数に引数として指定する値</summary>
        public const UInt16
            SAVE_MODE_NONE = 0,
            SAVE_MODE_MOVIE = 1,
            SAVE_MODE_IMAGE = 2;

        /// <summary>LiveMode関数に引数として指定する値</summary>
        public const UInt16
            LIVE_MODE_NONE = 0,
            LIVE_MODE_MOVIE = 1;


        ///メンテナンス関数の引数に使う値
        public const byte
            //現在のモードの変更。１２もしくはなしのみ存在
            MODE_ALL = 0x00,    //Save＆Live
            MODE_SAVE = 0x01,    //SAVEのみ
            MODE_LIVE = 0x02;    //LIVEのみ

        //カメラトリガーモード。
        // このアプリケーションでのカメラトリガーモードとは命名が異なる
        public const int
            SaveMode_Cycle = 1,     //<カメラトリガーモード1。い>
            SaveMode_Cycle_Trigger = 2,     //<カメラトリガーモード2。ろ>
            SaveMode_Trigger = 3;     //<カメラトリガーモード3。は>

        /// <summary>コマンド信号</summary>
        public const byte
            CMD_SIGNAL_DOWN = 0,
            CMD_SIGNAL_UP = 1;

        /// <summary>フラグの値</summary>
        public const byte
            TRUE = 1,
            FALSE = 0;
        #endregion

        #region Service公開変数
        /// <summary>
        /// サービスの生死を表す
        /// インジケータ（Service.<ServiceName>.Run）にも反映する
        /// 
        /// C++と格納の型が違う！
        /// </summary>
        public Boolean ServiceIndRun
        {
            // Getters here and in every property below return the cached field and never read the
            // tag back, so the field only changes through its setter.
            get { return _ServiceIndRun; }
            set
            {
                // Every setter in this class follows this order: store the field, then write the
                // same value to SERVICE.<service name>.<tail> through TagWriteValue. Any
                // assignment, even of an unchanged value, causes a tag write, and EGAPI must
                // already exist (Startup creates it), otherwise the call on a null EGAPI throws
                // NullReferenceException.
                _ServiceIndRun = value;
                // With ServiceRealName still empty this writes SERVICE.EgBM.Run, and the bool is
                // passed to EgTagWrite boxed as object.
                TagWriteValue(value, "Run");
            }
        }


        /// <summary>
        ///  状態監視用（動作中はカウンタしているとか）
        /// </summary>
        private byte ServiceIndStatus
        {
            get { return _ServiceIndStatus; }
            set
            {
                _ServiceIndStatus = value;
                // Writes SERVICE.<name>.Status, one of the tags CreateIndicator creates.
                TagWriteValue(value, "Status");
            }
        }


        /// <summary>
        /// サービスのエラー状態
        ///  MDBへ出力はマッピングに使う
        /// </summary>
        public Boolean ServiceIndError
        {
            get { return _ServiceIndError; }
            set
            {
                // The heartbeat tick sets this to true when Live_ErrorID or Save_ErrorID is
                // nonzero, so it sums up the last SetErrorID calls roughly once per timer
                // interval.
                _ServiceIndError = value;
                TagWriteValue(value, "Error");
            }
        }

        /// <summary>
        /// サービス動作のインジケータ
        /// 定期的に更新するもの
        /// </summary>
        public uint ServiceIndLive
        {
            get { return _ServiceIndLive; }
            set
            {
                // ServiceLiveIndicatorTimer increments this on each tick. Being uint, in an
                // unchecked context it wraps from 4294967295 to 0 rather than throwing.
                _ServiceIndLive = value;
                TagWriteValue(value, "Live");
            }
        }

        /// <summary>
        /// カメラ撮像したカウント数
        /// </summary>
        public Int64 ServiceCaptureCount
        {
            get { return _ServiceCaptureCount; }
            set
            {
                // CreateIndicator resets this to 0 right after creating the CaptureCount tag.
                _ServiceCaptureCount = value;
                TagWriteValue(value, "CaptureCount");
            }
        }


        /// <summary>
        /// 1～置き換え
        /// ビジー状態を表し、ビジー状況、インジケータにも配置
        /// </summary>
        public Boolean ServiceIndBusy
        {
            get { return _ServiceIndBusy; }
            set
            {
                _ServiceIndBusy = value;
                TagWriteValue(value, "Busy");
            }
        }

        /// <summary>
        /// 配置のための新規フィールド
        /// 「ビジー」でなく「Done」だが元修正に伴い名称も見直し
        /// </summary>
        public bool ServiceIndDone
        {
            get { return _ServiceIndDone; }
            set
            {
                _ServiceIndDone = value;
                TagWriteValue(value, "Done");
            }
        }

        /// <summary>
        /// (ByVal)利用者から画像の出力要求対象 SaveMode or LiveMode いずれか
        /// (ByRef)利用者から画像の保存と生放送を行うよう指示する為、Cameraプロセス内で上記のモードの優先順位を参考にすると思われる
        /// </summary>
        public ushort SaveMode
        {
            get { return _SaveMode; }
            set
            {
                // GetProperty loads one of SAVE_MODE_NONE, SAVE_MODE_MOVIE or SAVE_MODE_IMAGE by
                // default. The setter stores any ushort as given without checking its range.
                _SaveMode = value;
                TagWriteValue(value, "SaveMode");
            }
        }

        /// <summary>
        /// (ByVal)利用者から生放送の出力API
        /// </summary>
        public ushort LiveMode
        {
            get { return _LiveMode; }
            set
            {

                // LIVE_MODE_NONE (0) is the GetProperty default. As with SaveMode, any ushort is
                // stored and written as given.
                _LiveMode = value;
                TagWriteValue(value, "LiveMode");
            }
        }

        /// <summary>
        /// 撮影サイズ幅
        /// </summary>
        public int Cam_Reso_WSize
        {
            get { return _Cam_Reso_WSize; }
            set
            {
                // GetProperty replaces a loaded 0 with 640. The 0 is written to the tag first and
                // is then overwritten.
                _Cam_Reso_WSize = value;
                TagWriteValue(value, "Cam.Reso.WSize");
            }
        }

        /// <summary>
        /// 撮影サイズ
        /// </summary>
        public int Cam_Reso_HSize
        {
            get { return _Cam_Reso_HSize; }
            set
            {
                _Cam_Reso_HSize = value;
                TagWriteValue(value, "Cam.Reso.HSize");
            }
        }

        /// <summary>
        /// Triggerモードでの小時タイムアウト
        /// </summary>
        public int Cam_Reso_TriggerMaxSecond
        {
            get { return _Cam_Reso_TriggerMaxSecond; }
            set
            {
                // GetProperty replaces a loaded 0 with 300, which is also the default for a
                // missing tag.
                _Cam_Reso_TriggerMaxSecond = value;
                TagWriteValue(value, "Cam.Reso.TriggerMaxSecond");
            }
        }

        /// <summary>
        /// 使用中のカメラを指定する
        /// </summary>
        public byte Cam_Select
        {
            get { return _Cam_Select; }
            set
            {
                _Cam_Select = value;
                TagWriteValue(value, "Cam.Select");
            }
        }

        /// <summary>
        /// 使用中のWEBカメラのアクセスURLを指定する
        /// </summary>
        public string Cam_EthernetCam_URL
        {
            get { return _Cam_EthernetCam_URL; }
            set
            {
                _Cam_EthernetCam_URL = value;
                TagWriteValue(value, "Cam.EthernetCam_URL");
            }
        }

        /// <summary>
        /// 使用中のカメラを識別する為のナンバー VBサンプルはインスタンス番号とはあるが、一意の識別子を想定
        /// </summary>
        public int Cam_Instance
        {
            get { return _Cam_Instance; }
            set
            {
                // GetProperty reads this before FileTailName, whose default is "Cam" followed by
                // this number, for example Cam1 for the default 1.
                _Cam_Instance = value;
                TagWriteValue(value, "Cam.Instance");
            }
        }

        /// <summary>
        /// CAM名 日本語可能
        /// </summary>
        public string Cam_Name
        {
            get { return _Cam_Name; }
            set
            {
                _Cam_Name = value;
                TagWriteValue(value, "Cam.Name");
            }
        }

        /// <summary>
        /// カメラトリガーモード。
        /// 使用するモードは、上記のいずれか。
        /// </summary>
        public sbyte Cam_Mode
        {
            get { return _Cam_Mode; }
            set
            {
                // Meant to hold SaveMode_Cycle (1), SaveMode_Cycle_Trigger (2) or SaveMode_Trigger
                // (3). GetProperty defaults it to 2.
                _Cam_Mode = value;
                TagWriteValue(value, "Cam.Mode");
            }
        }

        /// <summary>
        /// カメラ名の英語表示のオンオフ 
        /// （ONならカメラ名印字）
        /// </summary>
        public bool EnableCamName
        {
            get { return _EnableCamName; }
            set
            {
                _EnableCamName = value;
                TagWriteValue(value, "EnableCamName");
            }
        }

        /// <summary>
        /// 撮影時刻（YYYMMDDHHMMSS）の英語表示のオンオフ
        /// </summary>
        public bool EnableTimestamp
        {
            get { return _EnableTimestamp; }
            set
            {
                _EnableTimestamp = value;
                TagWriteValue(value, "EnableTimestamp");
            }
        }

        /// <summary>
        /// 外部トリガー表示（TriggerOn、Trigger、TriggerOFF）の英語表示のオンオフ
        /// </summary>
        public bool EnableTriggerMark
        {
            get { return _EnableTriggerMark; }
            set
            {
                _EnableTriggerMark = value;
                TagWriteValue(value, "EnableTriggerMark");
            }
        }

        /// <summary>
        /// ログレベル
        /// </summary>
        public ushort LogLevel
        {
            get { return _LogLevel; }
            set
            {
                // PrintLog ANDs this with each message level, so it works as a bit mask: 7 keeps
                // only the levels that share a bit with 1, 2 or 4. Setting it also writes the
                // LogLevel tag, so EGAPI must exist first.
                _LogLevel = value;
                TagWriteValue(value, "LogLevel");
            }
        }

        /// <summary>
        /// 容量 GB単位
        /// </summary>
        public int FolderCapacity
        {
            get { return _FolderCapacity; }
            set
            {
                // GetProperty loads it with a default of 2048 when the tag is missing. No lower
                // bound is applied.
                _FolderCapacity = value;
                TagWriteValue(value, "FolderCapacity");
            }
        }

        /// <summary>
        /// 保存ファイル命名規則
        /// </summary>
        public string FileBaseName
        {
            get { return _FileBaseName; }
            set
            {
                _FileBaseName = value;
                TagWriteValue(value, "FileBaseName");
            }
        }

        /// <summary>
        /// 保存ファイルの命名規則
        /// </summary>
        public string FileTimestampFormat
        {
            get { return _FileTimestampFormat; }
            set
            {
                _FileTimestampFormat = value;
                TagWriteValue(value, "FileTimestampFormat");
            }
        }

        /// <summary>
        /// 保存ファイル命名規則
        /// </summary>
        public string FileTailName
        {
            get { return _FileTailName; }
            set
            {
                _FileTailName = value;
                TagWriteValue(value, "FileTailName");
            }
        }

        /// <summary>
        /// 保存ファイル命名規則
        /// </summary>
        public string FileTriggerName
        {
            get { return _FileTriggerName; }
            set
            {
                _FileTriggerName = value;
                TagWriteValue(value, "FileTriggerName");
            }
        }

        /// <summary>
        /// 動画の長さ秒
        /// </summary>
        public int Movie_Length
        {
            get { return _Movie_Length; }
            set
            {
                _Movie_Length = value;
                TagWriteValue(value, "Movie.Length");
            }
        }
        /// <summary>
        /// 動画保存先フォルダ
        /// </summary>
        public string Movie_Folder
        {
            get { return _Movie_Folder; }
            set
            {
                _Movie_Folder = value;
                // The GetProperty default contains %userprofile% unexpanded, and this setter
                // stores and writes the string exactly as it is.
                TagWriteValue(value, "Movie.Folder");
            }
        }

        /// <summary>
        /// 何枚にーつファイ化
        /// </summary>
        public uint Movie_FrameSkip
        {
            get { return _Movie_FrameSkip; }
            set
            {
                _Movie_FrameSkip = value;
                TagWriteValue(value, "Movie.FrameSkip");
            }
        }

        /// <summary>
        /// トリガー時の動画長さ 前
        /// </summary>
        public uint Movie_TriggerLength
        {
            get { return _Movie_TriggerLength; }
            set
            {
                _Movie_TriggerLength = value;
                TagWriteValue(value, "Movie.TriggerLength");
            }
        }

        /// <summary>
        /// トリガー時の動画長さ　後
        /// </summary>
        public uint Movie_TriggerOffset
        {
            get { return _Movie_TriggerOffset; }
            set
            {
                _Movie_TriggerOffset = value;
                TagWriteValue(value, "Movie.TriggerOffset");
            }
        }



        /// <summary>
        /// 画像保存先フォルダ
        /// </summary>
        public string Image_Folder
        {
            get { return _Image_Folder; }
            set
            {
                _Image_Folder = value;
                // As with Movie_Folder, the default path is stored and written with %userprofile%
                // left unexpanded.
                TagWriteValue(value, "Image.Folder");
            }
        }


        /// <summary>
        /// 同時間隔の設定。
        /// Image_Intervalをmsへの読み替え不要。本アプリでは読み換えは行わない
        /// FPSは最大30fpsの換算し、使えない値は丸目込みする
        /// </summary>
        public uint Image_Interval
        {
            get { return _Image_Interval; }
            set
            {
                _Image_Interval = value;
                TagWriteValue(value, "Image.Interval");
            }
        }
        /// <summary>
        /// トリガー時の動画長さ 前
        /// </summary>
        public uint Image_TriggerLength
        {
            get { return _Image_TriggerLength; }
            set
            {
                _Image_TriggerLength = value;
                TagWriteValue(value, "Image.TriggerLength");
            }
        }

        /// <summary>
        /// トリガー時の動画長さ 後
        /// </summary>
        public uint Image_TriggerOffset
        {
            get { return _Image_TriggerOffset; }
            set
            {
                _Image_TriggerOffset = value;
                TagWriteValue(value, "Image.TriggerOffset");
            }
        }


        /// <summary>
        /// IPアドレス
        /// </summary>
        public string Live_ServerIP
        {
            get { return _Live_ServerIP; }
            set
            {
                _Live_ServerIP = value;
                TagWriteValue(value, "Live.ServerIP");
            }
        }


        /// <summary>
        /// ポート
        /// </summary>
        public uint Live_PortNo
        {
            get { return _Live_PortNo; }
            set
            {
                _Live_PortNo = value;
                TagWriteValue(value, "Live.PortNo");
            }
        }

        /// <summary>
        /// 最大何枚までParallel.ForでMatをCloneするか、
        /// プロセスのThreadCountの兼ね合いもある
        /// スレッドは枠取りできるが、専有化はしない
        /// （CPUのコア数より多くのスレッドを立ててもすべては並行で動かない。）
        /// </summary>
        public Int32 MaxFrameCopyTaskCount
        {
            get { return _MaxFrameCopyTaskCount; }
            set
            {
                _MaxFrameCopyTaskCount = value;
                TagWriteValue(value, "MaxFrameCopyTaskCount");
            }
        }

        /// <summary>
        /// サービス開始直後に保存、ライブ動作モードを起動するか
        /// </summary>
        public bool
            AutoRun
        {
            get { return _AutoRun; }
            set
            {
                _AutoRun = value;
                // GetProperty loads this last, defaulting to false when the tag is missing.
                TagWriteValue(value, "AutoRun");
            }
        }

        /// <summary>
        /// AT画像を保存中にエラーが起きたか
        /// </summary>
        public bool
            Save_Error
        {
            get { return _Save_Error; }
            set
            {
                // _SetSaveErrorID sets this to true for a nonzero ID and to false for 0, right
                // after writing Save_ErrorID.
                _Save_Error = value;
                TagWriteValue(value, "Save.Error");
            }
        }


        /// <summary>
        /// AT画像を配信中にエラーが起きたか
        /// </summary>
        public bool
            Live_Error
        {
            get { return _Live_Error; }
            set
            {
                // _SetLiveErrorID sets this to true for a nonzero ID and to false for 0, right
                // after writing Live_ErrorID.
                _Live_Error = value;
                TagWriteValue(value, "Live.Error");
            }
        }


        /// <summary>
        /// Errorの内容
        /// </summary>
        public uint Save_ErrorID
        {
            get { return _Save_ErrorID; }
            set
            {
                // The heartbeat tick reads this together with Live_ErrorID to recompute
                // ServiceIndError.
                _Save_ErrorID = value;
                TagWriteValue(value, "Save.ErrorID");
            }
        }


        /// <summary>
        /// Errorの内容
        /// </summary>
        public uint Live_ErrorID
        {
            get { return _Live_ErrorID; }
            set
            {
                _Live_ErrorID = value;
                TagWriteValue(value, "Live.ErrorID");
            }
        }



        /// <summary>
        /// カウンタ(MsgCameraExecuteによりインクリメント)
        /// </summary>
        public uint
            ExecuteUpCnt
        {
            get { return _ExecuteUpCnt; }
            set
            {
                _ExecuteUpCnt = value;
                TagWriteValue(value, "ExecuteUpCnt");
            }
        }

        /// <summary>
        /// カウンタ(MsgCameraStopによりインクリメント)
        /// </summary>
        public uint
            ExecuteDownCnt
        {
            get { return _ExecuteDownCnt; }
            set
            {
                _ExecuteDownCnt = value;
                TagWriteValue(value, "ExecuteDownCnt");
            }
        }

        /// <summary>
        /// カウンタ(EM_CAMERA_TRIGGER_ON受信でインクリメント)
        /// </summary>
        public uint
            TriggerUpCnt
        {
            get { return _TriggerUpCnt; }
            set
            {
                _TriggerUpCnt = value;
                TagWriteValue(value, "TriggerUpCnt");
            }
        }
        /// <summary>
        /// カウンタ(EM_CAMERA_TRIGGER_OFF受信でインクリメント)
        /// </summary>
        public uint
            TriggerDownCnt
        {
            get { return _TriggerDownCnt; }
            set
            {
                _TriggerDownCnt = value;
                TagWriteValue(value, "TriggerDownCnt");
            }
        }

        /// <summary>
        /// ExecuteOn設定状態
        /// </summary>
        public byte
            ExecuteFlag
        {
            get { return _ExecuteFlag; }
            set
            {
                // Holds TRUE (1) or FALSE (0). fnExecuteOn and fnExecuteOff set it under CmdLock
                // before releasing SemExecute.
                _ExecuteFlag = value;
                TagWriteValue(value, "ExecuteFlag");
            }
        }

        /// <summary>
        /// ExecuteOn設定状態(User用)
        /// </summary>
        public byte
            SaveTriggerFlag
        {
            get { return _SaveTriggerFlag; }
            set
            {
                // fnTriggerOn sets TRUE, also for QUW.MSG_isEM_CAMERA_TRIGGER, and fnTriggerOff
                // sets FALSE, each under CmdLock before releasing SemExecute.
                _SaveTriggerFlag = value;
                TagWriteValue(value, "SaveTriggerFlag");

            }
        }
        #endregion
        #region Service公開メソッド

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <returns>なし</returns>
        private EdgeService()
        {
        }

        /// <summary>
        /// インスタンスの取得
        /// </summary>
        /// <returns>シングルトンインスタンス</returns>
        public static EdgeService GetInstance()
        {
            // service is a static field that the CLR initializes once per type, and the
            // constructor is private, so every call returns the same object.
            return service;
        }

        #endregion
        #region Service内部メソッド
        /// <summary>
        /// 指定されたタグに値を書き込む
        /// </summary>
        /// <param name="newValue">書き込む値</param>
        /// <param name="TagTailName">タグ名の末尾</param>
        private void TagWriteValue(object newValue, string TagTailName)
        {
            // Builds the full tag name. For example, TagTailName "Cam.Reso.WSize" with the default
            // name gives SERVICE.EgBM.Cam.Reso.WSize. The service name is resolved on every call,
            // so writes made before Startup copies ServiceRealName go to DefServiceName.
            string TagName = string.Format("SERVICE.{0}.{1}", GetServiceName(), TagTailName);
            // The value is passed boxed, so EgTagWrite receives whatever CLR type the property has
            // (bool, uint, string and so on).
            EGAPI.EgTagWrite(TagName, newValue);
        }

        /// <summary>
        /// 指定されたキーの値（文字列型）を取得
        /// シングルトン公開メソッドから呼ばれる
        /// </summary>
        /// <param name="TagName">タグ名</param>
        /// <param name="strValue">設定値を格納する文字列型変数を指定する</param>
        /// <returns>true:取得成功　false:取得失敗</returns>
        private bool fnTagReadString(string TagName, ref string strValue)
        {
            // Reads in two steps: query the tag's Size property, then pass that size to
            // EgTagReadString to fill strValue. Returns true only when both calls return 0. A
            // failed Size query is logged at DBG1, a failed read at ERR and any exception at ERR,
            // and each of these returns false.
            try
            {
                int iRet = 0;   //OP_SUCCESS
                // Passed by ref so that EgTagGetProperty can hand back the Size value.
                object objValue = 0;

                //保存文字列の長さを取得
                iRet = EGAPI.EgTagGetProperty(TagName, "Size", ref objValue);

                if (iRet == 0)       //OP_SUCCESS
                {
                    //文字列のタグをRead
                    iRet = EGAPI.EgTagReadString(TagName, ref strValue, (UInt16)objValue);

                    if (iRet != 0)        //OP_SUCCESS
                    {
                        PrintLog(LogSave.ERR, LogSave.INFO, "ERR", string.Format("'{0}': TagReadString Error[{1}].", TagName, iRet));
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    // A nonzero result from the Size query is treated as the tag not being
                    // defined. It is logged only at DBG1 because the caller, GetPropertyOne, then
                    // falls back to its default.
                    PrintLog(LogSave.DBG1, LogSave.INFO, "DBG", string.Format("'{0}': Not Defined XML.", TagName));
                }

                return false;
            }
            catch (Exception e)
            {
                // MethodBase.GetCurrentMethod().Name gives fnTagReadString here, and the combined
                // text becomes the single argument that fills {0}.
                PrintLog(LogSave.ERR, LogSave.TryCatch_Err, "ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// SDXファイルに記載された設定値を取得。.GetServiceName()から組み立てられたservicenameが用いられ、ファンクションパラメータから組み立てられたURLから値を取得する。
        /// </summary>
        /// <param name="Type">データ型を指定(この型でキャストされて返ってくる) ※1</param>
        /// <param name="TagTailName">SDXファイルから取得する 設定値の識別子を記載したSDXファイル名を設定 </param>
        /// <param name="defvalue">取得失敗時のデフォルト値</param>
        /// <param name="strsize">strValueを格納する配列のサイズを指定（データ型に文字列が入る場合のみ有効）</param>
        /// <returns>object型(従って、直接参照するとオブジェクトされた型になっている)</returns>
        public object GetPropertyOne(RTedge.EGDEFINE.egTagDataType Type, string TagTailName, object defvalue, UInt16 strsize)
        {
            // RValue starts as the caller's default, so every early return and the catch give back
            // defvalue unchanged, still in its own boxed type.
            object RValue = defvalue;

            try
            {
                int iRet = 0;
                String strValue = "";
                object objValue = new object();

                //タグ名
                String UserKeyArea = string.Format("SERVICE.{0}.{1}", GetServiceName(), TagTailName);

                // The first switch only fetches: strings go through fnTagReadString into strValue,
                // and every other type goes through EgTagRead into objValue. A failed fetch
                // returns defvalue at once, so the second switch runs only after a successful
                // read.
                switch (Type)
                {
                    case RTedge.EGDEFINE.egTagDataType.TAG_STRING:
                        if (fnTagReadString(UserKeyArea, ref strValue) == false)
                        {
                            return RValue;
                        }
                        break;

                    default:
                        iRet = EGAPI.EgTagRead(UserKeyArea, ref objValue, false);
                        if (iRet != 0)
                        {
                            PrintLog(LogSave.DBG1, LogSave.INFO, "DBG", string.Format("'{0}': Not Defined XML.", UserKeyArea));
                            return RValue;
                        }
                        break;
                }

                // Converts the fetched value to the exact CLR type for Type, so callers can unbox
                // it with a direct cast, such as (int) for TAG_SINT32. Convert also narrows: a
                // stored 300 read as TAG_UINT8 throws OverflowException, and the catch then
                // returns defvalue. A Type with no case here leaves RValue as defvalue.
                switch (Type)//格納されているのは当然ながらobject
                {
                    case RTedge.EGDEFINE.egTagDataType.TAG_BOOLEAN:
                        RValue = (iRet == 0) ? Convert.ToBoolean(objValue) : (bool)defvalue;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.TAG_SINT8:
                        RValue = (iRet == 0) ? Convert.ToSByte(objValue) : (sbyte)defvalue;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.TAG_UINT8:
                        RValue = (iRet == 0) ? Convert.ToByte(objValue) : (byte)defvalue;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.TAG_SINT16:
                        RValue = (iRet == 0) ? Convert.ToInt16(objValue) : (Int16)defvalue;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.TAG_UINT16:
                        RValue = (iRet == 0) ? Convert.ToUInt16(objValue) : (UInt16)defvalue;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.TAG_SINT32:
                        RValue = (iRet == 0) ? Convert.ToInt32(objValue) : (Int32)defvalue;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.TAG_UINT32:
                        RValue = (iRet == 0) ? Convert.ToUInt32(objValue) : (UInt32)defvalue;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.TAG_SINT64:
                        RValue = (iRet == 0) ? Convert.ToInt64(objValue) : (Int64)defvalue;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.TAG_UINT64:
                        RValue = (iRet == 0) ? Convert.ToUInt64(objValue) : (UInt64)defvalue;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.TAG_FLOAT:
                        RValue = (iRet == 0) ? Convert.ToSingle(objValue) : (Single)defvalue;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.TAG_DOUBLE:
                        RValue = (iRet == 0) ? Convert.ToDouble(objValue) : (Double)defvalue;
                        break;
                    case RTedge.EGDEFINE.egTagDataType.TAG_STRING:
                        RValue = (iRet == 0) ? strValue : "";
                        break;

                }
                // Logged only at DBG2. The string path logs strValue because objValue still holds
                // the placeholder object in that case.
                if (Type == RTedge.EGDEFINE.egTagDataType.TAG_STRING)
                {
                    PrintLog(LogSave.DBG2, LogSave.INFO, "DBG", string.Format("'{0}': {1}", UserKeyArea, strValue));
                }
                else
                {
                    PrintLog(LogSave.DBG2, LogSave.INFO, "DBG", string.Format("'{0}': {1}", UserKeyArea, objValue));
                }
                return RValue;
            }
            catch (Exception e)
            {
                // Any exception, including a conversion overflow, is logged under the name
                // GetPropertyOne, and the caller gets defvalue.
                PrintLog(LogSave.ERR, LogSave.TryCatch_Err, "ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return RValue;
            }
        }

        /// <summary>
        /// 設定値をすべて取得する
        /// </summary>
        /// <returns>常に0</returns>
        public int GetProperty()
        {

            //撮像定義に登録されている対象機能モード
            SaveMode = Convert.ToUInt16(GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_UINT16, "SaveMode", SAVE_MODE_NONE, 0));
            // Convert.ToUInt16 handles the UInt16 reads. The other reads below cast directly,
            // which works because each default is boxed in the same type that the conversion for
            // its tag type produces: int for TAG_SINT32, uint for TAG_UINT32, byte, sbyte and
            // bool.
            LiveMode = Convert.ToUInt16(GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_UINT16, "LiveMode", LIVE_MODE_NONE, 0));

            //撮像解像度登録情報
            Cam_Reso_WSize = (int)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_SINT32, "Cam.Reso.WSize", 640, 0);
            // A loaded 0 falls back to 640. The setter first writes 0 to the tag, then this branch
            // writes 640, while a negative value is kept.
            if (Cam_Reso_WSize == 0)
            {
                Cam_Reso_WSize = 640;
            }
            Cam_Reso_HSize = (int)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_SINT32, "Cam.Reso.HSize", 480, 0);
            // The same zero fallback applies to the height (480) and, just below, to the trigger
            // timeout (300).
            if (Cam_Reso_HSize == 0)
            {
                Cam_Reso_HSize = 480;
            }
            Cam_Reso_TriggerMaxSecond = (int)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_SINT32, "Cam.Reso.TriggerMaxSecond", 300, 0);

            if (Cam_Reso_TriggerMaxSecond == 0)
            {
                Cam_Reso_TriggerMaxSecond = 300;
            }

            //【予備】使用カメラ選択情報

            Cam_Select = (byte)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_UINT8, "Cam.Select",
                   (byte)0x00, 0);
            // String reads return the given default when the tag is missing or its read fails. The
            // 256 size argument is passed along as given.
            Cam_EthernetCam_URL = (string)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_STRING, "Cam.EthernetCam_URL",
                   "", 256);
            Cam_Instance = (int)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_SINT32, "Cam.Instance", 1, 0);
            Cam_Name = (string)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_STRING, "Cam.Name", "", 256);

            // The default SaveMode_Cycle_Trigger (2) is cast to sbyte so that the (sbyte) unbox
            // succeeds whether the default or the converted TAG_SINT8 value comes back.
            Cam_Mode = (sbyte)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_SINT8, "Cam.Mode", (sbyte)SaveMode_Cycle_Trigger, 0);

            EnableCamName = (bool)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_BOOLEAN, "EnableCamName", true, 0);
            EnableTimestamp = (bool)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_BOOLEAN, "EnableTimestamp", true, 0);
            EnableTriggerMark = (bool)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_BOOLEAN, "EnableTriggerMark", true, 0);

            // Reading LogLevel here replaces the 7 set in Startup, so from the next PrintLog call
            // on, messages are filtered by the configured mask.
            LogLevel = Convert.ToUInt16(GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_UINT16, "LogLevel", (ushort)7, 0));

            FolderCapacity = (int)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_SINT32, "FolderCapacity", 2048, 0);

            FileBaseName = (string)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_STRING, "FileBaseName", "Cycle_", 256);

            FileTimestampFormat = (string)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_STRING, "FileTimestampFormat", "yyyyMMddHHmmss", 256);

            // Relies on Cam_Instance having been loaded above. With Cam.Instance = 3 and no
            // FileTailName tag, the tail becomes "Cam3".
            FileTailName = (string)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_STRING, "FileTailName", "Cam" + Cam_Instance.ToString(), 256);

            FileTriggerName = (string)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_STRING, "FileTriggerName", "Trigger_", 256);


            //Movie_Lengthは0以下だと落ちるだろうから、デフォルト値を与える
            Movie_Length = (int)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_SINT32, "Movie.Length", 30, 0);
            // Only exactly 0 gets the 30-second fallback, and a negative length passes through.
            if (Movie_Length == 0)
            {
                Movie_Length = 30;
            }
            //動画保存先フォルダ
            Movie_Folder = (string)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_STRING, "Movie.Folder", "%userprofile%/Videos/EgBM/", 256);


            // No zero fallback here: a FrameSkip of 0 is kept as loaded.
            Movie_FrameSkip = (uint)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_UINT32, "Movie.FrameSkip", 1u, 0);

            Movie_TriggerLength = (uint)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_UINT32, "Movie.TriggerLength", 10u, 0);
       
            // A zero pre-trigger length falls back to 10. Movie_TriggerOffset just below has no
            // fallback, so 0 is kept there.
            if (Movie_TriggerLength == 0)
            {
                Movie_TriggerLength = 10;
            }
            Movie_TriggerOffset = (uint)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_UINT32, "Movie.TriggerOffset", 5u, 0);



            //画像保存先フォルダ

            Image_Folder = (string)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_STRING, "Image.Folder", "%userprofile%/Pictures/EgBM/", 256);


            //最短だと100mm送り１０FPSの自動送りになる
            Image_Interval = (uint)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_UINT32, "Image.Interval", 10u, 0);
            // Zero falls back to 10, the same value used when the tag is missing.
            if (Image_Interval == 0)
            {
                Image_Interval = 10;
            }

            Image_TriggerLength = (uint)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_UINT32, "Image.TriggerLength", 10u, 0);
            // Same zero fallback to 10 as Image_Interval. Image_TriggerOffset below keeps 0.
            if (Image_TriggerLength == 0)
            {
                Image_TriggerLength = 10;
            }
            Image_TriggerOffset = (uint)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_UINT32, "Image.TriggerOffset", 5u, 0);

            //【予備】分析サーバ登録情報

            Live_ServerIP = (string)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_STRING, "Live.ServerIP", "127.0.0.1", 256);

            Live_PortNo = (uint)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_UINT32, "Live.PortNo", 8888u, 0);



            // Defaults to 10 when the tag is missing, and no range is applied here.
            MaxFrameCopyTaskCount = (int)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_SINT32, "MaxFrameCopyTaskCount", 10, 0);
            AutoRun
                = (bool)GetPropertyOne(RTedge.EGDEFINE.egTagDataType.TAG_BOOLEAN, "AutoRun",
                false, 0);
            // Always returns 0. A failed read shows only in the log and in the default that was
            // applied.
            return 0;
        }

        /// <summary>
        /// インジケータを作る
        /// </summary>
        /// <returns>タグ作成結果の論理和</returns>
        public int CreateIndicator()
        {
            // OR-ing the return codes gives 0 only if every EgTagCreate returned 0. Any nonzero
            // code leaves bits set, but the result does not tell which tag failed.
            int iRet = 0;

            // The numeric type and size arguments go to EgTagCreate as written. Each tag shares
            // its tail with a property (Status, Run, Busy, Done, CaptureCount, Save.Error and so
            // on), whose setter later writes to it.
            iRet |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.Status", GetServiceName()),
            3, 1, "", "service status");
            iRet |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.Save.Error", GetServiceName()),
                1, 1, "", "service save mode error");
            iRet |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.Live.Error", GetServiceName()),
            1, 1, "", "service live mode error");
            iRet |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.Run", GetServiceName()),
            1, 1, "", "service runnning");
            iRet |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.CaptureCount", GetServiceName()),
            7, 4, "", "camera capture count.");
            iRet |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.Done", GetServiceName()),
            1, 1, "", "service is Done");
            iRet |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.Busy", GetServiceName()),
            1, 1, "", "service is busy");
            iRet |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.Save.ErrorID", GetServiceName()),
            7, 4, "", "service save mode last Error ID");
            iRet |= EGAPI.EgTagCreate(string.Format("SERVICE.{0}.Live.ErrorID", GetServiceName()),
            7, 4, "", "service live mode last Error ID");
            // Reset after the tags exist, so the setter's write of 0 has its CaptureCount tag to
            // go to.
            ServiceCaptureCount = 0;
            return iRet;
        }

        /// <summary>
        /// ファクトリよりサービスが起動され、
        /// ランタイムパッケージで管理できるSDK（EDGEアプリケーションと呼ばれる）として生きながらえるための起動時処理を行う。
        /// 暗黙的に実行される
        /// </summary>
        /// <param name="Main">メインウィンドウ</param>
        /// <returns>0:成功　-1:例外発生</returns>
        public int Startup(MainWindow Main)
        {

            try
            {
                // Must run before fnExecuteOn/Off and fnTriggerOn/Off, which use _Main for CmdLock
                // and SemExecute.
                _Main = Main;

                // 設定情報取得
                EGAPI = new edge_API();

                // ログ出力生成
                logSave = LogSave.GetInstance();

                //ログレベルの初期値
                LogLevel = 7;

                // EGAPI must already exist at this point because setting LogLevel just above wrote
                // a tag through it. ServiceRealName is still empty then, so that tag was
                // SERVICE.EgBM.LogLevel.
                logSave.Init("EgComera", "./Log", LogLevel, 1000);

                // The timer is created stopped. The Live counter does not change until
                // RefreshStart is called.
                ServiceIndLiveTimer = new ServiceLiveIndicatorTimer(this, 1000);

                // Starts from the library's default config and only sets MsgHandler as the
                // instance message callback before calling EgInit.
                edge_API.EDGECONFIG CONFIG = EGAPI.EDGE_CONFIG_DEFAULT;
                CONFIG.mInstMessFunc = MsgHandler;
                // A nonzero EgInit result is logged, but Startup still goes on and returns 0. Only
                // an exception gives -1.
                if (EGAPI.EgInit(CONFIG) != 0)
                {
                    PrintLog(LogSave.ERR, LogSave.API_Err, "ERR", "Failed to initialize. Please check the environment.");

                }
                // サービスリアルネームが指定されていたら取得（無くても動く）
                if (EGAPI.EGFW.ServiceRealName != null)
                {
                    // Only a non-null name replaces the empty default. From here on, every tag
                    // name uses it, such as SERVICE.<real name>.Run instead of SERVICE.EgBM.Run.
                    ServiceRealName = EGAPI.EGFW.ServiceRealName;
                }

                return 0;
            }
            catch (Exception e)
            {
                // Any exception in the steps above is logged at CRT and reported as -1.
                PrintLog(LogSave.CRT, LogSave.TryCatch_Err, "ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return -1;
            }

        }

        /// <summary>
        /// サービス名の取得
        /// リアルネームが設定されていればそれを、なければデフォルトのサービス名を返す
        /// </summary>
        /// <returns>ServiceRealName または DefServiceName</returns>
        public string GetServiceName()
        {
            // ServiceRealName starts as "" and Startup replaces it only with a non-null value. The
            // Length check therefore picks the real name once one is set, and otherwise "EgBM".
            if (ServiceRealName.Length > 0)
            {
                return ServiceRealName;
            }
            return DefServiceName;
        }

        /// <summary>
        /// ログ出力
        /// </summary>
        /// <param name="uiLevel">ログレベル</param>
        /// <param name="ulErrCode">エラーコード</param>
        /// <param name="stMode">シンボル</param>
        /// <param name="stFormatMess">書式文字列</param>
        /// <param name="args">任意の文</param>
        /// <returns>なし</returns>
        public void PrintLog(UInt16 uiLevel, UInt32 ulErrCode, string stMode, string stFormatMess, params String[] args)
        {
            // With LogLevel 7, a message whose level has no bit among 1, 2 and 4 is dropped here,
            // before any text is built.
            if ((LogLevel & uiLevel) == 0)
            {
                return;
            }

            // Each '%' is doubled before the text goes to the runtime's syslog call, which
            // presumably reads '%' as a format marker. The fallback below formats the original
            // text, so '%' appears once in the local log.
            String stRequestMess = stFormatMess.Replace("%", "%%");

            try
            {
                // Passes the escaped text and the args unchanged to the runtime's syslog call.
                edge_FW._PrintSysLog(GetServiceName(), stMode, stRequestMess, args);
            }
            catch
            {
                // If the syslog call throws, the message falls back to logSave as
                // "<service>,<mode>,<message>", for example EgBM,ERR,FATAL ERROR : GetPropertyOne
                // : ….
                String stMess = String.Format("{0},{1},{2}", GetServiceName()
                                , stMode
                                , String.Format(stFormatMess, args));

                // The local log keeps the caller's level and error code.
                logSave.LogOutput(uiLevel, ulErrCode, stMess);

            }
        }

        /// <summary>
        /// 機能オンON
        /// </summary>
        /// <returns>なし</returns>
        public void fnExecuteOn()
        {

            // CmdLock serializes this with the other command methods. The flags are written before
            // SemExecute is released, so the side woken by the semaphore can read the new values,
            // and each call adds one release.
            lock (_Main.CmdLock)
            {
                // Also writes the Run tag, so the runtime sees the service as running.
                ServiceIndRun = true;
                ExecuteFlag = TRUE;    //true:
                // ExecuteFlag.ToString() gives "1" here, which fills {0} in the log text.
                PrintLog(LogSave.DBG1, LogSave.INFO, "DBG", "fnExecuteOn IN ExecuteFlag  : {0}", ExecuteFlag.ToString());

                 _Main.SemExecute.Release();

                 PrintLog(LogSave.DBG1, LogSave.INFO, "DBG", "fnExecuteOn OUT ExecuteFlag : {0}", ExecuteFlag.ToString());

            }

        }

        /// <summary>
        /// 機能OFF
        /// </summary>
        /// <returns>なし</returns>
        public void fnExecuteOff()
        {
            // Mirrors fnExecuteOn: Run and ExecuteFlag become false and FALSE, then one semaphore
            // release wakes the waiting side.
            lock (_Main.CmdLock)
            {
                ServiceIndRun = false;
                ExecuteFlag = FALSE;//false:
                _Main.SemExecute.Release();
            }
        }

        /// <summary>
        /// カメラ操作トガルON
        /// </summary>
        /// <returns>なし</returns>
        public void fnTriggerOn()
        {
            // Only SaveTriggerFlag changes, while ExecuteFlag and Run keep their values.
            lock (_Main.CmdLock)
            {
                SaveTriggerFlag = TRUE;
                _Main.SemExecute.Release();
            }
        }

        /// <summary>
        /// カメラ操作トガルOFF
        /// </summary>
        /// <returns>なし</returns>
        public void fnTriggerOff()
        {
            lock (_Main.CmdLock)
            {
                // Clears the trigger flag and wakes the waiting side once, under the same lock as
                // the other commands.
                SaveTriggerFlag = FALSE;
                _Main.SemExecute.Release();
            }
        }

        #endregion

        #region Service InternalメソッドAPI_TERMINATE関連
        /// <summary>
        /// ライブインジケータの更新を止め、ランタイムの終了処理を行う
        /// </summary>
        /// <returns>なし</returns>
        public void EdgeFinalize()
        {
            // The heartbeat is stopped before EgFinalize so that it does not restart and write
            // tags afterwards. A tick that is already running may still finish. Requires Startup
            // to have created the timer.
            ServiceIndLiveTimer.RefreshStop();
            EGAPI.EgFinalize();
        }

        /// <summary>
        /// 終期化処理
        /// （終了処理後、メインウィンドウを閉じる）
        /// </summary>
        /// <returns>0</returns>
        public int Cleanup()
        {
            EdgeFinalize();

            // CloseMainWindow only asks the main window to close and returns without waiting for
            // the process to exit.
            Process.GetCurrentProcess().CloseMainWindow();

            return 0;
        }

        /// <summary>
        /// メッセージ受信時の処理
        ///　受信したメッセージによって、各処理に対応した処理が実行される
        /// </summary>
        /// <returns>0:処理済み　-1:未対応または例外発生</returns>
        public int MsgHandler(String senderName, Int32 messNo, byte[] paramArray)
        {
            try
            {
                // Each handled message runs its action inside this call and returns 0, and unknown
                // numbers return -1. QUW.MSG_isEM_CAMERA_TRIGGER leads to the same action as
                // EM_CAMERA_TRIGGER_ON (13001), while 104 is accepted without any action.
                switch (messNo)
                {

                    case edge_API.EM_START:
                        fnExecuteOn();
                        return 0;
                    case edge_API.EM_END:
                        // EM_END finalizes the runtime and closes the window from inside this
                        // callback.
                        Cleanup();
                        return 0;
                    case edge_API.EM_STOP:
                        fnExecuteOff();
                        return 0;
                    case EM_CAMERA_TRIGGER_ON:
                        fnTriggerOn();
                        return 0;
                    case EM_CAMERA_TRIGGER_OFF:
                        fnTriggerOff();
                        return 0;
                    case QUW.MSG_isEM_CAMERA_TRIGGER:
                        fnTriggerOn();
                        return 0;
                    case 104:
                        return 0;
                }
                return -1;
            }
            catch (Exception e)
            {
                // An exception thrown by any action is logged and reported as -1.
                PrintLog(LogSave.ERR, LogSave.TryCatch_Err, "ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + e.Message);
                return -1;
            }

        }

        #endregion

        #region エラー状態
        /// <summary>
        /// Save.ErrorID、Save.Errorの設定を行う
        /// </summary>
        /// <param name="ErrorID">エラー番号</param>
        /// <returns>なし</returns>
        private void _SetSaveErrorID(uint ErrorID)
        {
            // An ID of 0 clears the error: 0 gives Save.ErrorID 0 and Save.Error false, while 7
            // gives 7 and true. The ID tag is written before the flag tag.
            Save_ErrorID = ErrorID;
            if (Save_ErrorID == 0u)
            {
                Save_Error = false;
            }
            else
            {
                Save_Error = true;
            }
        }
        /// <summary>
        /// Live.ErrorID、Live.Errorの設定を行う
        /// </summary>
        /// <param name="ErrorID">エラー番号</param>
        /// <returns>なし</returns>
        private void _SetLiveErrorID(uint ErrorID)
        {
            // Same rule for Live: a nonzero ID sets Live.Error, and 0 clears it.
            Live_ErrorID = ErrorID;
            if (Live_ErrorID == 0u)
            {
                Live_Error = false;
            }
            else
            {
                Live_Error = true;

            }
        }

        /// <summary>
        /// 引数がSAVE or LIVE のエラー番号設定する。
        /// </summary>
        /// <param name="byTarget">どちらのエラー番号を設定するか、</param>
        /// <param name="ErrorID">エラー番号</param>
        /// <returns>なし</returns>
        public void SetErrorID(byte byTarget, uint ErrorID)
        {
            // MODE_SAVE (1) sets only Save, and MODE_LIVE (2) only Live. MODE_ALL (0) and any
            // other byte set both to the same ID, so SetErrorID(MODE_ALL, 0) clears both, and the
            // next heartbeat tick sets ServiceIndError to false.
            if (byTarget == MODE_SAVE)
            {
                _SetSaveErrorID(ErrorID);
            }
            else if (byTarget == MODE_LIVE)
            {
                _SetLiveErrorID(ErrorID);
            }
            else
            {
                _SetSaveErrorID(ErrorID);
                _SetLiveErrorID(ErrorID);
            }
        }

        #endregion

        #region "非公開メンバ変数"
        /// <summary>
        /// サービスの生死
        /// </summary>
        private Boolean
           _ServiceIndRun;

        /// <summary>
        ///  状態監視用
        /// </summary>
        private byte _ServiceIndStatus;

        /// <summary>
        /// サービスのエラー状態
        /// </summary>
        private Boolean _ServiceIndError;

        /// <summary>
        /// サービス動作のインジケータ
        ///　	定期的に更新するもの
        /// </summary>
        private uint _ServiceIndLive;

        /// <summary>
        /// 動画フレームカウント
        /// </summary>
        private Int64 _ServiceCaptureCount;

        /// <summary>
        /// ビジー状態
        /// </summary>
        private Boolean _ServiceIndBusy;

        /// <summary>
        /// 完了状態
        /// </summary>
        private bool _ServiceIndDone;

        /// <summary>
        /// 保存対象
        /// </summary>
        private UInt16 _SaveMode;

        /// <summary>
        ///　保存対象
        /// </summary>
        private UInt16 _LiveMode;

        /// <summary>
        /// 撮影サイズ幅
        /// </summary>
        private int _Cam_Reso_WSize;

        /// <summary>
        /// 撮影サイズ
        /// </summary>
        private int _Cam_Reso_HSize;

        /// <summary>
        /// Triggerモードでの小時タイムアウト
        /// </summary>
        private int _Cam_Reso_TriggerMaxSecond;

        /// <summary>
        /// 使用中のカメラを指定する
        /// </summary>
        private byte _Cam_Select;

        /// <summary>
        /// 使用中のWEBカメラを指定する
        /// </summary>
        private string _Cam_EthernetCam_URL = "";

        /// <summary>
        /// 使用中のカメラを識別する為のナンバー
        /// </summary>
        private int _Cam_Instance;

        /// <summary>
        /// CAM名
        /// </summary>
        private string _Cam_Name = "";

        /// <summary>
        /// カメラトリガーモード。
        /// 使用するモードは、上記のいずれか。
        /// </summary>
        private sbyte _Cam_Mode;

        /// <summary>
        /// カメラ名の英語表示
        /// </summary>
        private bool _EnableCamName;

        /// <summary>
        /// 撮影時刻（YYYMMDDHHMMSS）の英語表示
        /// </summary>
        private bool _EnableTimestamp;

        /// <summary>
        /// 外部トリガー表示（TriggerOn、Trigger、TriggerOFF）の英語表示
        /// </summary>
        private bool _EnableTriggerMark;

        /// <summary>
        /// ログレベル ビット演算できる形で使用
        /// </summary>
        private ushort _LogLevel;

        /// <summary>
        /// フォルダ容量
        /// </summary>
        private Int32 _FolderCapacity;



        /// <summary>
        /// 保存ファイル命名規則
        /// </summary>
        private string _FileBaseName = "";

        /// <summary>
        /// 保存ファイルの命名規則
        /// </summary>
        private string _FileTimestampFormat = "";

        /// <summary>
        /// 保存ファイルの命名規則
        /// </summary>
        private string _FileTailName = "";

        /// <summary>
        /// 保存ファイルの命名規則
        /// </summary>
        private string _FileTriggerName = "";

        /// <summary>
        /// Length    動画の長さ
        /// </summary>
        private int _Movie_Length;

        /// <summary>
        /// 動画保存先フォルダ
        /// </summary>
        private string _Movie_Folder = "";

        /// <summary>
        /// 何枚にーつファイ化
        /// </summary>
        private uint _Movie_FrameSkip;

        /// <summary>
        /// トリガー時の動画長さ 前
        /// </summary>
        private uint _Movie_TriggerLength;

        /// <summary>
        /// トリガー時の動画長さ　後
        /// </summary>
        private uint _Movie_TriggerOffset;

        /// <summary>
        /// 画像保存先フォルダ
        /// </summary>
        private string _Image_Folder = "";

        /// <summary>
        /// 同時間隔の設定。
        /// Image_Intervalをmsへの読み替え不要。本アプリでは読み換えは行わない
        /// FPSは最大30fpsの換算し、使えない値は丸目込みする
        /// </summary>
        private uint _Image_Interval;

        /// <summary>
        /// トリガー時の動画長さ 前
        /// </summary>
        private uint _Image_TriggerLength;

        /// <summary>
        /// トリガー時の動画長さ後
        /// </summary>
        private uint _Image_TriggerOffset;

        /// <summary>
        /// IPアドレス
        /// </summary>
        private string _Live_ServerIP = "";

        /// <summary>
        /// ポート
        /// </summary>
        private uint _Live_PortNo;

        /// <summary>
        /// 最大何枚までParallel.ForでMatをCloneするか、
        /// プロセスのThreadCountの兼ね合いもある
        /// スレッドは枠取りできるが、専有化はしない
        /// （CPUのコア数より多くのスレッドを立ててもすべては並行で動かない。）
        /// </summary>
        private Int32 _MaxFrameCopyTaskCount;

        /// <summary>
        /// サービス開始直後に保存、ライブ動作モードを起動するか
        /// </summary>
        private Boolean
            _AutoRun;

        /// <summary>
        /// AT画像を保存中にエラーが起きたか
        /// </summary>
        private Boolean
            _Save_Error;


        /// <summary>
        /// AT画像を配信中にエラーが起きたか
        /// </summary>
        private Boolean
            _Live_Error;


        /// <summary>
        /// エラーの内容
        /// </summary>
        private uint
            _Save_ErrorID;


        /// <summary>
        /// エラーの内容
        /// </summary>
        private uint
            _Live_ErrorID;

        /// <summary>
        /// カウンタ(MsgCameraExecuteによりインクリメント)
        /// </summary>
        private uint
            _ExecuteUpCnt;

        /// <summary>
        /// カウンタ(MsgCameraStopによりインクリメント)
        /// </summary>
        private uint
            _ExecuteDownCnt;

        /// <summary>
        /// カウンタ(EM_CAMERA_TRIGGER_ON受信でインクリメント)
        /// </summary>
        private uint
            _TriggerUpCnt;

        /// <summary>
        /// カウンタ(EM_CAMERA_TRIGGER_OFF受信でインクリメント)
        /// </summary>
        private uint
            _TriggerDownCnt;

        /// <summary>
        /// ExecuteOn設定状態
        /// </summary>
        private byte
            _ExecuteFlag;

        /// <summary>
        /// ExecuteOn設定状態(User用)
        /// </summary>
        private byte
            _SaveTriggerFlag;

        #endregion

        #endregion

    }

}
