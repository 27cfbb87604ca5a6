/*
 * Caller-info helpers for log lines: the language fills in the source path and the line number
 * when those arguments are left out, so call sites pass nothing.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace EgBM
{
    /// <summary>
    /// ログ出力で使う共通関数と定数
    /// </summary>
    public static class CommonFunc
    {
        /// <summary>GetFileNameに渡すプロジェクトのパス</summary>
        public const string PROJECTPATH = "";

        /// <summary>
        /// 呼び出し元のソースファイル名を返す。プロジェクトのパスによらずファイル名だけを返す
        /// </summary>
        public static string GetFileName(string projectPath = PROJECTPATH, [CallerFilePath] string callerFilePath = "")
        {
            // Only callerFilePath decides the result, and Path.GetFileName drops its directories.
            return Path.GetFileName(callerFilePath);
        }

        /// <summary>
        /// 呼び出し元の行番号を返す。行番号を渡した場合はその値を返す
        /// </summary>
        public static int GetLine([CallerLineNumber] int line = 0)
        {
            return line;
        }
    }
}
