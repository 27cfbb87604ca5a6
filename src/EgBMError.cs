/*
 * Live-stream error numbers that alias CDefine codes, so each one compares equal to its CDefine
 * constant and EGBMERR_NONE equals SUCCESS.
 */
namespace EgBM
{
    /// <summary>
    /// LiveStreamが設定するエラー番号
    /// </summary>
    public static class EgBMError
    {
        public const uint EGBMERR_NONE = CDefine.SUCCESS;
        /// <summary>IPアドレスではない</summary>
        public const uint EGBMERR_LIVE_SERVER_IP = CDefine.ERR_LIVE_SERVER_IP;
        public const uint EGBMERR_LIVESTREAM_FAIL = CDefine.ERR_LIVE_SERVER_STARTERR;
    }
}
