/*
 * Drives the service heartbeat: a System.Timers.Timer raises ticks that increment
 * EdgeService.ServiceIndLive and recompute ServiceIndError, stopping itself during each tick and
 * restarting afterwards only while refresh is on.
 */
using System;
using System.Timers;

namespace EgBM
{
    public class ServiceLiveIndicatorTimer
    {
        /// <summary>
        /// Guarded by RefreshLock. It tells the tick handler whether to restart the timer, so a
        /// RefreshStop during a tick keeps it stopped.
        /// </summary>
        bool IsStartF = false;
        private EdgeService ServiceBody;
        private Timer timer;
        private Object RefreshLock = new Object();

        public ServiceLiveIndicatorTimer(EdgeService _body, double interval)
        {
            ServiceBody = _body;

            timer = new Timer(interval);
            timer.Elapsed += OnTimedEvent;
        }
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            try
            {
                // 処理中はタイマーを止める
                timer.Stop();
                // サービス生存確認を代入
                ServiceBody.ServiceIndLive++;
                // エラー状態
                ServiceBody.ServiceIndError = (ServiceBody.Live_ErrorID != 0u) || (ServiceBody.Save_ErrorID != 0u);
            }
            finally
            {
                // タイマーが停止した際に再度タイマー実行
                lock (RefreshLock)
                {
                    if (IsStartF) { timer.Start(); }
                }
            }
        }

        public void RefreshStart()
        {
            lock (RefreshLock)
            {
                // Repeated calls do nothing while refresh is already running.
                if (IsStartF == false)
                {
                    timer.Start();
                    IsStartF = true;
                }
            }
        }
        public void RefreshStop()
        {
            lock (RefreshLock)
            {
                timer.Stop();
                IsStartF = false;
            }
        }
    }
}
