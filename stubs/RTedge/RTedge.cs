// Stand-in for the RTedge runtime. The real runtime is a host program that starts the service,
// holds its tags, routes messages to it and keeps its system log; it is not available here.
// This plain stand-in gives only what EgBM calls: one tag table for the process, filled from the
// *.sdx files beside the program, and a system log on standard output. It sends no messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace RTedge
{
    /// <summary>
    /// ランタイム サービス管理クラス（代替）
    /// </summary>
    public class edge_API
    {
        /// <summary>ランタイムから届くメッセージ番号</summary>
        public const int
            EM_START = 1,
            EM_STOP = 2,
            EM_END = 3;

        /// <summary>メッセージ受信関数</summary>
        public delegate int InstMessFunc(string senderName, int messNo, byte[] paramArray);

        /// <summary>初期化設定</summary>
        public struct EDGECONFIG
        {
            public InstMessFunc mInstMessFunc;
        }

        public EDGECONFIG EDGE_CONFIG_DEFAULT => new EDGECONFIG();

        /// <summary>EgInitで渡された設定</summary>
        public EDGECONFIG Config { get; private set; }

        public edge_FW EGFW = new edge_FW();

        /// <summary>プロセス全体で一つのタグ表。*.sdxファイルの値は文字列のまま入る</summary>
        private static readonly Dictionary<string, object> Tags = LoadTags();

        private static Dictionary<string, object> LoadTags()
        {
            var tags = new Dictionary<string, object>();
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.sdx"))
            {
                foreach (XElement tag in XDocument.Load(file).Descendants("Tag"))
                {
                    tags[(string)tag.Attribute("Name")] = (string)tag.Attribute("Value");
                }
            }
            return tags;
        }

        public int EgInit(EDGECONFIG config)
        {
            Config = config;
            return 0;
        }

        public int EgFinalize()
        {
            return 0;
        }

        public int EgTagCreate(string tagName, int dataType, int size, string unit, string comment)
        {
            lock (Tags)
            {
                Tags.TryAdd(tagName, null);
            }
            return 0;
        }

        public int EgTagWrite(string tagName, object value)
        {
            lock (Tags)
            {
                Tags[tagName] = value;
            }
            return 0;
        }

        /// <summary>未定義のタグは-1を返す</summary>
        public int EgTagRead(string tagName, ref object value, bool option)
        {
            lock (Tags)
            {
                if (!Tags.TryGetValue(tagName, out object found))
                {
                    return -1;
                }
                value = found;
            }
            return 0;
        }

        public int EgTagReadString(string tagName, ref string value, UInt16 size)
        {
            object found = null;
            if (EgTagRead(tagName, ref found, false) != 0)
            {
                return -1;
            }
            value = Convert.ToString(found);
            return 0;
        }

        /// <summary>"Size"は文字列の長さをUInt16で返す</summary>
        public int EgTagGetProperty(string tagName, string property, ref object value)
        {
            object found = null;
            if (EgTagRead(tagName, ref found, false) != 0)
            {
                return -1;
            }
            value = (UInt16)Convert.ToString(found).Length;
            return 0;
        }
    }

    /// <summary>
    /// ランタイムのフレームワーク（代替）
    /// </summary>
    public class edge_FW
    {
        /// <summary>代替ランタイムは実際のサービス名を与えない</summary>
        public string ServiceRealName { get; }

        /// <summary>システムログ: 「サービス,モード,メッセージ」を標準出力へ</summary>
        public static void _PrintSysLog(string service, string mode, string format, params string[] args)
        {
            Console.WriteLine(service + "," + mode + "," + string.Format(format, args).Replace("%%", "%"));
        }
    }

    /// <summary>ランタイムのメッセージ番号</summary>
    public static class QUW
    {
        public const int MSG_isEM_CAMERA_TRIGGER = 10;
    }
}

namespace RTedge.EGDEFINE
{
    /// <summary>タグのデータ型</summary>
    public enum egTagDataType
    {
        TAG_BOOLEAN,
        TAG_SINT8,
        TAG_UINT8,
        TAG_SINT16,
        TAG_UINT16,
        TAG_SINT32,
        TAG_UINT32,
        TAG_SINT64,
        TAG_UINT64,
        TAG_FLOAT,
        TAG_DOUBLE,
        TAG_STRING
    }
}
