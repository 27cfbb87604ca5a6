/*
 * Publishes live camera frames over HTTP. SetImage encodes each incoming OpenCV Mat to JPEG and
 * swaps it into a shared buffer under a lock. StartHttpServer checks the address, replaces any
 * existing HttpListener and queues the HttpServer accept loop on the thread pool. That loop hands
 * each request to HandleRequest on its own pool thread: "/" returns the per-camera HTML page, URLs
 * containing "/SnapJpeg" return the latest JPEG, and anything else gets 404. StopHttpServer sets
 * the cancel flag and stops the listener, and InitLive should run first so the page file and title
 * use the right camera number.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Media;

using System.Net;

namespace EgBM
{
    /// <summary>
    /// ストリームモードによるライブ映像を提供するクラス
    /// </summary>
    public class LiveStream : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared service used here for logging, recording error IDs per mode and reading the
        /// camera instance number.
        /// </summary>
        private EdgeService EGS = EdgeService.GetInstance();

        /// <summary>
        /// Read by the accept loop only between requests, because GetContext blocks until a request
        /// arrives, so setting it does not by itself interrupt a waiting loop.
        /// </summary>
        public bool bHttpServerCancelFlag = false;
        public bool bCaptureCancelFlag = false;

        //MainWindow参照
        private MainWindow _main;

        //HttpServer用パラメータ
        private HttpListener listener;

        /// <summary>
        /// Latest encoded frame. It starts as a one-byte array, so a SnapJpeg request before the
        /// first SetImage returns one byte rather than failing on null.
        /// </summary>
        public byte[] jpg = new byte[1];
        /// <summary>
        /// Guards both the replacement of jpg in SetImage and the copy taken in HandleRequest.
        /// </summary>
        private readonly object jpgLock = new object();
        public string HttpHost = "*";
        public UInt32 HttpPort = 8888;

        /// <summary>
        /// True while the HttpServer loop is running; it is cleared on both the normal exit and the
        /// exception path.
        /// </summary>
        public bool bIsDevWorkingF = false;

        /// <summary>
        /// Picks the page file livecam{Inst}.html and the "Camera{Inst}" title; the default is 1
        /// until InitLive copies the service's value.
        /// </summary>
        public int Inst = 1;            //カメラインスタンス

        public LiveStream(MainWindow owner)
        {
            _main = owner;
        }

        #region プロパティ変更通知

        /// <summary>
        /// Lets WPF bindings follow camimage; only the property setter raises it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 引数のプロパティ名でPropertyChangedイベント発火
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// カメラ画像
        /// </summary>
        public ImageSource camimage
        {
            get
            {
                return this.bitmapImage;
            }
            set
            {
                this.bitmapImage = value;
                OnPropertyChanged(nameof(this.camimage));   //プロパティ名を引き渡す
            }
        }
        /// <summary>
        /// Backing field for camimage. Assigning it directly skips the change notification, so
        /// bound views are not refreshed.
        /// </summary>
        public ImageSource bitmapImage;

        #endregion


        /// <summary>
        /// Call before requests for "/" are served, since HandleRequest reads Inst for the file
        /// name and page title.
        /// </summary>
        public void InitLive()
        {
            Inst = EGS.Cam_Instance;
        }

        /// <summary>
        /// httpサーバーを起動する
        /// </summary>
        /// <param name="state"></param>
        public virtual void HttpServer(object state)
        {
            // Runs on a thread-pool thread queued by StartHttpServer; any exception from the
            // listener ends the loop through the catch below.
            try
            {
                EGS.PrintLog((int)LogMode.Debug_Level3, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",HttpServer開始");

                // フラグを戻す
                bHttpServerCancelFlag = false;
                bIsDevWorkingF = true;

                while (true)
                {
                    if (bHttpServerCancelFlag == true) 
                    {
                        break;
                    }

                    // Blocks until a request arrives. Each request is queued to the pool so a slow
                    // response does not hold up accepting the next one.
                    var context = listener.GetContext();

                    // context is declared inside the loop, so each queued lambda captures its own
                    // request rather than a shared variable.
                    ThreadPool.QueueUserWorkItem(o =>
                    {
                        HandleRequest(context);
                    });
                };

                bIsDevWorkingF = false;
                EGS.PrintLog((int)LogMode.Debug_Level3, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",HttpServer終了");
                return;
            }
            catch (Exception ex)
            {
                bIsDevWorkingF = false;
                EGS.PrintLog((int)LogMode.Error, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",Try-catch,関数名:HttpServer,メッセージ内容:" + ex.Message);
            }
        }

        /// <summary>
        /// httpサーバーから来たリクエストをハンドルする
        /// </summary>
        /// <param name="context"></param>
        private void HandleRequest(HttpListenerContext context)
        {
            // RawUrl keeps the query string, so "/?a=1" misses the exact "/" match and falls to
            // 404, while "/SnapJpeg?t=5" still matches the Contains check.
            string url = context.Request.RawUrl;
            var response = context.Response;

            EGS.PrintLog((int)LogMode.Debug_Level3, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",HandleRequest開始,指定Url:" + url);
            
            if (url == "/")
            {
                try
                {
                    // With Inst = 1, any trailing backslash is trimmed from the base directory and
                    // "/livecam1.html" is appended; a missing file throws and ends in the 404
                    // branch.
                    using (FileStream htmlFile = new System.IO.FileStream(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "/" + "livecam" + Inst.ToString() + ".html", System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {

                        using (System.IO.StreamReader sr = new System.IO.StreamReader(htmlFile))
                        {
                            string Response = sr.ReadToEnd();

                            // Every "$(title)" placeholder in the template becomes, for example,
                            // "Camera1".
                            Response = Response.Replace("$(title)", "Camera" + Inst.ToString());

                            response.StatusCode = 200;
                            byte[] dataresponse = System.Text.Encoding.UTF8.GetBytes(Response);
                            response.OutputStream.Write(dataresponse, 0, dataresponse.Length);
                            response.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    EGS.PrintLog((int)LogMode.TryCatch_INFO, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",Try-catch,関数名:HandleRequest,メッセージ内容:" + ex.Message);

                    // Any failure while opening, reading or writing the page is reported to the
                    // client as 404.
                    response.StatusCode = 404;
                    response.Close();
                }
            }
            else if (url.Contains("/SnapJpeg"))
            {
                try
                {
                    // The frame is copied while the lock is held, so the network write below runs
                    // outside the lock and does not block SetImage.
                    var dataresponse = new System.IO.MemoryStream();

                    lock (jpgLock)
                    {
                        dataresponse.Write(jpg, 0, jpg.Length);
                    }

                    response.StatusCode = 200;
                    response.OutputStream.Write(dataresponse.ToArray(), 0, (int)dataresponse.Length);
                    response.Close();
                }
                catch (Exception ex)
                {
                    EGS.PrintLog((int)LogMode.Error, LogSave.TryCatch_Err, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",Try-catch,関数名:HandleRequest,メッセージ内容:" + ex.Message);

                    response.StatusCode = 404;
                    response.Close();
                }
            }
            else
            {
                // Every other path gets an empty 404 response.
                response.StatusCode = 404;
                response.Close();
            }

            EGS.PrintLog((int)LogMode.Debug_Level3, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",HandleRequest終了");
        }


        /// <summary>
        /// IP Addressの検証を行う
        /// </summary>
        /// <param name="IPaddr">確認したい文字列</param>
        /// <returns>true : ok / false : ng</returns>
        bool CheckIPAddress(String IPaddr)
        {
            try
            {
                // An empty string returns false here; a null argument throws on Length and reaches
                // the catch, which also returns false.
                if (IPaddr.Length < 1)   //長さが0だったら抜ける
                {
                    return false;
                }

                IPAddress address;
                // Accepts IPv4 and IPv6 literals only, so host names and listener wildcards such
                // as "*" are rejected.
                if (!IPAddress.TryParse(IPaddr, out address)) //IPアドレスとしてパースする
                {
                    return false; // パース出来なかった・・・つまりIPアドレスではなかったということ
                }

                return true; // パース出来たということは、IPアドレスだったとういうこと
            }
            catch (Exception ex)
            {
                EGS.PrintLog((int)LogMode.TryCatch_INFO, LogSave.TryCatch_Err, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",Try-catch,関数名:Start,メッセージ内容:" + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// LiveStreamのHttp Serverを起動する
        /// </summary>
        /// <param name="IPAddress"></param>
        /// <param name="PortNo"></param>
        /// <returns></returns>
        public bool StartHttpServer(string IPAddress, UInt32 PortNo)
        {
            try
            {
                EGS.PrintLog((int)LogMode.Debug_Level3, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",StartHttpServer開始");

                // IPアドレス形式の検証を行う
                if (!CheckIPAddress(IPAddress))
                {
                    EGS.SetErrorID(EdgeService.MODE_LIVE, EgBMError.EGBMERR_LIVE_SERVER_IP);
                    EGS.PrintLog((int)LogMode.PARAMETER_Err, LogSave.PARAMETER_Err, "ERR", "[パラメータエラー] IP Address[" + IPAddress + "]の設定が不正です。");
                    return false;
                }

                // Restarting sets the flag first, and any old listener is stopped so its prefix is
                // released before the new one is bound.
                bHttpServerCancelFlag = true;

                if (listener != null)
                {
                    listener.Stop();
                    listener = null;
                }

                listener = new System.Net.HttpListener();

                // フラグを戻す
                bHttpServerCancelFlag = false;

                String Address = String.Format("http://{0}:{1}/", IPAddress, PortNo.ToString());
                EGS.PrintLog((int)LogMode.Debug_Level3, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",listener start, IP," + Address + ",PortNo," + PortNo.ToString());
                listener.Prefixes.Add(Address);
                listener.Start();

                // The loop is only queued here, so a true return means the listener started, not
                // that the loop has begun running.
                ThreadPool.QueueUserWorkItem(HttpServer);

                // Clears any earlier live-mode error after a successful start.
                EGS.SetErrorID(EdgeService.MODE_LIVE, EgBMError.EGBMERR_NONE);


                EGS.PrintLog((int)LogMode.Debug_Level3, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",StartHttpServer終了,戻り値:" + EgBMError.EGBMERR_NONE);
                return true;
            }
            catch (Exception ex)
            {
                // Start failures close and drop the listener, so a later start begins from a fresh
                // instance.
                listener.Close();
                listener = null;

                EGS.SetErrorID(EdgeService.MODE_LIVE, EgBMError.EGBMERR_LIVESTREAM_FAIL);
                EGS.PrintLog((int)LogMode.TryCatch_INFO, LogSave.TryCatch_Err, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",Try-catch,関数名:StartHttpServer,メッセージ内容:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// LiveStreamのHttp Serverを停止する
        /// </summary>
        public void StopHttpServer()
        {
            try
            {
                EGS.PrintLog((int)LogMode.Debug_Level3, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",StopHttpServer開始");

                // The flag is set before the listener is stopped, so the loop sees the cancel flag
                // if it gets another request.
                bHttpServerCancelFlag = true;

                if (listener != null)
                {
                    listener.Stop();
                    listener = null;
                }

                EGS.PrintLog((int)LogMode.Debug_Level3, LogSave.Function_StartEnd, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",StopHttpServer終了");
                return;
            }
            catch (Exception ex)
            {
                EGS.PrintLog((int)LogMode.TryCatch_INFO, LogSave.TryCatch_Err, "DBG", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",Try-catch,関数名:StartCapture,メッセージ内容:" + ex.Message);

                // Unlike StartHttpServer, which returns false, this rethrows after logging, so
                // callers must handle the exception.
                throw;
            }
        }


        /// <summary>
        /// 外部からの視聴用として提供するMat画像を作成する
        /// </summary>
        /// <param name="img"></param>
        public void SetImage(OpenCvSharp.Mat img)
        {
            try
            {
                // A new array is assigned under the lock, so a reader copies either the old frame
                // or the new one, never a mixed one.
                lock (jpgLock)
                {
                    // Jpg形式に変換を行い、格納する
                    jpg = img.ImEncode(".jpg");
                }

                // After a successful encode, SetImage releases and disposes the caller's Mat, so
                // callers must not use img after passing it in.
                img.Release();
                img.Dispose();
            }
            catch (Exception ex)
            {
                EGS.PrintLog((int)LogMode.TryCatch_INFO, LogSave.TryCatch_Err, "ERR", "ファイル名:" + CommonFunc.GetFileName() + ",Line:" + CommonFunc.GetLine() + ",Try-catch,関数名:HttpServer,メッセージ内容:" + ex.Message);
            }
        }
    }
}
