/*
 * Enums that put names on numeric codes defined elsewhere: log levels from LogSave, error numbers
 * from CDefine and modes from EdgeService. Each member is an alias, so casting it to its
 * underlying type gives the same number as the source constant.
 */
namespace EgBM
{
    /// <summary>ログレベル（LogSaveのINF, CRT, ERR, DBG1, DBG2）</summary>
    public enum LogLevel : ushort
    {
        /// <summary>
        /// The underlying type is ushort, so each LogSave level constant must fit in 0 to 65535 or
        /// this will not compile.
        /// </summary>
        INFO = LogSave.INF,
        FATAL = LogSave.CRT,
        ERROR = LogSave.ERR,
        DEBUG = LogSave.DBG1,
        TotalDebug = LogSave.DBG2
    }

    /// <summary>LiveStreamのログレベル</summary>
    public enum LogMode
    {
        TryCatch_INFO = LogSave.INF,
        /// <summary>
        /// Error and PARAMETER_Err both take LogSave.ERR, so they are the same value and ToString
        /// may give either name.
        /// </summary>
        Error = LogSave.ERR,
        PARAMETER_Err = LogSave.ERR,
        Debug_Level3 = LogSave.DBG2
    }

    /// <summary>Save.ErrorID、Live.ErrorIDに設定するエラー番号</summary>
    public enum ErrBitID : uint
    {
        MULTI_ERR = CDefine.ERR_TRY_CATCH,
        MOVIE_CYCLE_CAP_MIN_ERR = CDefine.ERR_MOV_MaxMovieLength,
        MOVIE_CYCLE_CAP_MAX_ERR = CDefine.ERR_MOV_FolderCapacity,
        MOVIE_CYCLE_BASENAME_LEN_ERR = CDefine.ERR_MOV_FileBaseName,
        MOVIE_CYCLE_TAILNAME_LEN_ERR = CDefine.ERR_MOV_FileTailName,
        MOVIE_TRG_NAME_LEN_ERR = CDefine.ERR_MOV_FileTriggerName,
        MOVIE_TRG_TAIL_LEN_ERR = CDefine.ERR_MOV_TriggerFileTailName,
        IMG_CYCLE_CAP_MAX_ERR = CDefine.ERR_IMG_FolderCapacity,
        IMG_CYCLE_BASENAME_LEN_ERR = CDefine.ERR_IMG_FileBaseName,
        IMG_CYCLE_TAILNAME_LEN_ERR = CDefine.ERR_IMG_FileTailName,
        IMG_TRG_BASENAME_LEN_ERR = CDefine.ERR_IMG_FileTriggerName,
        IMG_TRG_TAILNAME_LEN_ERR = CDefine.ERR_IMG_TriggerFileTailName,
        SAVE_PATH_ERR = CDefine.ERR_DIRPATH,
        CAM_MODE_ERR = CDefine.ERR_CAMMODE,
        /// <summary>
        /// MODE_ERR repeats CAM_MODE_ERR's code, so the two cannot be told apart once stored as a
        /// number.
        /// </summary>
        MODE_ERR = CDefine.ERR_CAMMODE,
        ILLEGAL_TRG_LEN_ERR = CDefine.ERR_PARAMETER_TriggerLength,
        /// <summary>カメラのURLがない</summary>
        CAM_NON_ERR = CDefine.ERR_PARAMETER_URL,
        CAM_DISCONNECT_ERR = CDefine.CAM_DISCONNECT_ERR
    }

    /// <summary>Cam.Select（0はローカルカメラ）</summary>
    public enum CamSelectKind
    {
        EthernetCamera = 1
    }

    /// <summary>SaveMode、LiveModeの値</summary>
    public enum RunMode
    {
        /// <summary>
        /// One enum holds both the save modes and the live mode, all taken from EdgeService
        /// constants.
        /// </summary>
        OFF = EdgeService.SAVE_MODE_NONE,
        MOVIEMODE = EdgeService.SAVE_MODE_MOVIE,
        IMAGEMODE = EdgeService.SAVE_MODE_IMAGE,
        VIDEOMODE = EdgeService.LIVE_MODE_MOVIE
    }

    /// <summary>Cam.Modeの値</summary>
    public enum RecordMode
    {
        CYCLE = EdgeService.SaveMode_Cycle,
        CYCLE_TRG = EdgeService.SaveMode_Cycle_Trigger,
        TRIGGER = EdgeService.SaveMode_Trigger
    }
}
