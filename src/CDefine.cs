/*
 * Defines the numeric codes that the program returns or records as errors, and the edge states
 * used for trigger detection. The error codes are uint constants written in binary, and SUCCESS is
 * zero. Movie_FileCycleSave passes two of them to EGS.SetErrorID under EdgeService.MODE_SAVE:
 * ERR_TRY_CATCH when starting fails, and ERR_DIRPATH when the folder size cannot be read. The edge
 * states are a separate set of int constants numbered 0 to 3.
 */
namespace EgBM
{
    /// <summary>
    /// The codes are whole values, not single-bit flags. Most of them set several bits and overlap.
    /// For example, ERR_DIRPATH 0b11111 (31) contains every bit of ERR_PARAMETER_TriggerLength
    /// 0b111 (7), and ERR_FATAL_ERROR sets all 32 bits, which equals uint.MaxValue. A bit-mask test
    /// for one code would therefore also match others. ERR_TRY_CATCH is bit 16 alone (65,536), and
    /// ERR_LIVE_SERVER_IP is 0b100000001 (257). A new code must differ from every existing value,
    /// including these high ones.
    /// </summary>
    public static class CDefine//リターン値のエラーコード定義
    {
        /// <summary>ret=0なら　正常終了</summary>
        public const uint SUCCESS = 0b00000000000000000000000000000000;    //0b00000000000000000000000000000000

        /// <summary>EG_Config読み込みエラー</summary>
        public const uint ERR_PARAMETER_TriggerLength = 0b00000000000000000000000000000111;     //0b00000000000000000000000000000111

        /// <summary>カメラ未接続</summary>
        public const uint CAM_DISCONNECT_ERR = 0b00000000000000000000000000001001;     //0b00000000000000000000000000001001

        /// <summary>URLが本来のデバイスと違う</summary>
        public const uint ERR_PARAMETER_URL = 0b00000000000000000000000000001010;     //0b00000000000000000000000000001010

        /// <summary>録画モードのカメラが見つからないエラー</summary>
        public const uint ERR_CAMMODE = 0b00000000000000000000000000010011;     //0b00000000000000000000000000010011

        /// <summary>動画最大撮影時間パラメータエラー</summary>
        public const uint ERR_MOV_MaxMovieLength = 0b00000000000000000000000000010100;     //0b00000000000000000000000000010100

        /// <summary>フォルダー容量パラメータエラー</summary>
        public const uint ERR_MOV_FolderCapacity = 0b00000000000000000000000000010101;     //0b00000000000000000000000000010101

        /// <summary>ファイル名の先頭文字パラメータエラー</summary>
        public const uint ERR_MOV_FileBaseName = 0b00000000000000000000000000010110;     //0b00000000000000000000000000010110

        /// <summary>ファイル名の追加文字パラメータエラー</summary>
        public const uint ERR_MOV_FileTailName = 0b00000000000000000000000000010111;     //0b00000000000000000000000000010111

        /// <summary>トリガーモードでの保存ファイル名の追加文字パラメータエラー</summary>
        public const uint ERR_MOV_FileTriggerName = 0b00000000000000000000000000011000;     //0b00000000000000000000000000011000

        /// <summary>トリガーモードでの保存ファイル名最後の追加文字パラメータエラー</summary>
        public const uint ERR_MOV_TriggerFileTailName = 0b00000000000000000000000000011001;     //0b00000000000000000000000000011001

        /// <summary>画像フォルダー容量パラメータエラー</summary>
        public const uint ERR_IMG_FolderCapacity = 0b00000000000000000000000000011010;     //0b00000000000000000000000000011010

        /// <summary>画像ファイル名の先頭文字パラメータエラー</summary>
        public const uint ERR_IMG_FileBaseName = 0b00000000000000000000000000011011;     //0b00000000000000000000000000011011

        /// <summary>画像ファイル名の追加文字パラメータエラー</summary>
        public const uint ERR_IMG_FileTailName = 0b00000000000000000000000000011100;     //0b00000000000000000000000000011100

        /// <summary>画像プレートモードでの保存ファイル名の追加文字パラメータエラー</summary>
        public const uint ERR_IMG_FileTriggerName = 0b00000000000000000000000000011101;     //0b00000000000000000000000000011101

        /// <summary>画像プレートモードでの保存ファイル名最後の追加文字パラメータエラー</summary>
        public const uint ERR_IMG_TriggerFileTailName = 0b00000000000000000000000000011110;     //0b00000000000000000000000000011110

        /// <summary>録画(画像)ファイルフォルダパスパラメータエラー</summary>
        public const uint ERR_DIRPATH = 0b00000000000000000000000000011111;     //0b00000000000000000000000000011111

        /// <summary>Serverが起動していない</summary>
        public const uint ERR_LIVE_SERVER_STARTERR = 0b00000000000000000000000000000101;     //0b00000000000000000000000000000101

        /// <summary>allcomad.binファイルが見つからない</summary>
        public const uint ERR_LIVE_CMD_FAIL = 0b00000000000000000000000000010000;     //0b00000000000000000000000000010000

        /// <summary>IPアドレスのパラメータエラー</summary>
        public const uint ERR_LIVE_SERVER_IP = 0b00000000000000000000000100000001;     //0b00000000000000000000000100000001

        /// <summary>致命的エラー</summary>
        public const uint ERR_FATAL_ERROR = 0b11111111111111111111111111111111;     //0b11111111111111111111111111111111

        /// <summary>予期しないエラー</summary>
        public const uint ERR_TRY_CATCH = 0b00000000000000010000000000000000;     //0b00000000000000010000000000000000

        //トリガー用検知エッジ
        /// <summary>遷移なし</summary>
        public const int STATE_FALLING = 0;

        /// <summary>立ち上がりエッジ</summary>
        public const int STATE_RISE = 1;

        /// <summary>立ち上がり中</summary>
        public const int STATE_RISING = 2;

        /// <summary>立下りエッジ</summary>
        public const int STATE_FALL = 3;
    }
}
