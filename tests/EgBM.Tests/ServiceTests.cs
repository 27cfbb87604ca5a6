using System.Diagnostics;
using System.Threading;
using Xunit;

namespace EgBM.Tests
{
    public class SettingsTests
    {
        // The only test that calls GetProperty: it writes back every tag it reads, so the
        // undefined FileTailName tag is defined after this.
        [Fact]
        public void GetProperty_ReadsSdxAndFallsBackOnZeroAndUndefinedTags()
        {
            EdgeService egs = TestEnv.Service();
            // A zero in these three tags is expected to be replaced by the defaults 640, 30 and
            // 300.
            egs.EGAPI.EgTagWrite("SERVICE.EgBM.Cam.Reso.WSize", "0");
            egs.EGAPI.EgTagWrite("SERVICE.EgBM.Movie.Length", "0");
            egs.EGAPI.EgTagWrite("SERVICE.EgBM.Cam.Reso.TriggerMaxSecond", "0");
            // Instance 3 is expected to give the tail name Cam3 while FileTailName is undefined.
            egs.EGAPI.EgTagWrite("SERVICE.EgBM.Cam.Instance", "3");

            egs.GetProperty();

            // These expected modes and AutoRun come from the .sdx files loaded beside the program.
            Assert.Equal(EdgeService.SAVE_MODE_MOVIE, egs.SaveMode);
            Assert.Equal(EdgeService.LIVE_MODE_MOVIE, egs.LiveMode);
            Assert.True(egs.AutoRun);
            Assert.Equal(640, egs.Cam_Reso_WSize);
            Assert.Equal(30, egs.Movie_Length);
            Assert.Equal(300, egs.Cam_Reso_TriggerMaxSecond);
            Assert.Equal("Cam3", egs.FileTailName);
            Assert.Equal("Cam3", TestEnv.Tag("FileTailName"));
        }
    }

    public class ErrorStateTests
    {
        [Fact]
        public void SetErrorID_SetsTheTargetTagsAndZeroClears()
        {
            EdgeService egs = TestEnv.Service();
            // The tag table lives for the whole process, so error numbers left by earlier tests
            // are cleared before checking.
            egs.SetErrorID(EdgeService.MODE_ALL, 0);

            egs.SetErrorID(EdgeService.MODE_SAVE, CDefine.ERR_DIRPATH);
            // The literals are typed 0u and true because the tags hold boxed values and
            // Assert.Equal compares them with Equals, so a boxed int 0 would not match a uint 0.
            Assert.Equal(CDefine.ERR_DIRPATH, TestEnv.Tag("Save.ErrorID"));
            Assert.Equal(true, TestEnv.Tag("Save.Error"));
            Assert.Equal(0u, TestEnv.Tag("Live.ErrorID"));

            egs.SetErrorID(EdgeService.MODE_LIVE, EgBMError.EGBMERR_LIVE_SERVER_IP);
            Assert.Equal(EgBMError.EGBMERR_LIVE_SERVER_IP, TestEnv.Tag("Live.ErrorID"));
            Assert.Equal(true, TestEnv.Tag("Live.Error"));
            Assert.Equal(CDefine.ERR_DIRPATH, TestEnv.Tag("Save.ErrorID"));

            // MODE_ALL writes both ErrorID tags, while MODE_SAVE and MODE_LIVE above left the
            // other side unchanged.
            egs.SetErrorID(EdgeService.MODE_ALL, CDefine.ERR_TRY_CATCH);
            Assert.Equal(CDefine.ERR_TRY_CATCH, TestEnv.Tag("Save.ErrorID"));
            Assert.Equal(CDefine.ERR_TRY_CATCH, TestEnv.Tag("Live.ErrorID"));

            egs.SetErrorID(EdgeService.MODE_ALL, 0);
            Assert.Equal(false, TestEnv.Tag("Save.Error"));
            Assert.Equal(false, TestEnv.Tag("Live.Error"));
            Assert.Equal(0u, TestEnv.Tag("Live.ErrorID"));
        }

        [Fact]
        public void LiveTimer_CountsUpAndSetsErrorWhileAnErrorIDIsSet()
        {
            EdgeService egs = TestEnv.Service();
            egs.SetErrorID(EdgeService.MODE_LIVE, EgBMError.EGBMERR_LIVESTREAM_FAIL);
            // The flag is cleared so that the Error tag checked below can only have been set by
            // the timer's run.
            egs.ServiceIndError = false;
            uint start = egs.ServiceIndLive;
            var timer = new ServiceLiveIndicatorTimer(egs, 10);

            timer.RefreshStart();
            var watch = Stopwatch.StartNew();
            // Polls every 10 ms until ServiceIndLive has gone up by two, giving up after 5 seconds
            // so a stalled timer fails the assertion instead of hanging.
            while (egs.ServiceIndLive < start + 2 && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            timer.RefreshStop();

            Assert.True(egs.ServiceIndLive >= start + 2);
            Assert.Equal(true, TestEnv.Tag("Error"));

            // With every ErrorID cleared, the running timer is expected to clear ServiceIndError
            // and the Error tag.
            egs.SetErrorID(EdgeService.MODE_ALL, 0);
            timer.RefreshStart();
            watch.Restart();
            while (egs.ServiceIndError && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            timer.RefreshStop();
            Assert.Equal(false, TestEnv.Tag("Error"));
        }
    }

    public class MessageTests
    {
        [Fact]
        public void MsgHandler_AcknowledgesMessage104AndRefusesUnknownNumbers()
        {
            EdgeService egs = TestEnv.Service();
            // Message 104 is acknowledged with 0, and an unknown number gets -1.
            Assert.Equal(0, egs.MsgHandler("RTedge", 104, new byte[0]));
            Assert.Equal(-1, egs.MsgHandler("RTedge", 99999, new byte[0]));
        }
    }
}
