/*
 * Tests the movie and image savers on temporary folders: frames are pushed into SnapShotBuff and
 * fnWriteData writes them, and the assertions check file counts, rollover and which existing files
 * are deleted to stay under inFolderCapacity.
 */
using System;
using System.IO;
using System.Linq;
using OpenCvSharp;
using Xunit;

namespace EgBM.Tests
{
    public class MovieSaveTests
    {
        static Movie_FileCycleSave NewSaver(string folder)
        {
            TestEnv.Service();
            var saver = new Movie_FileCycleSave("MovieTest")
            {
                stFolderPath = folder,
                stFileBaseName = "mov_",
                stFileNameTimeFormat = "yyyyMMddHHmmssfff",
                doFPS = 5,
                inMaxMovieLength = 1,
                inWidth = 320,
                inHeight = 240,
            };
            saver.fnFileCycleSave_Start();
            return saver;
        }

        static void Push(Movie_FileCycleSave saver, int count)
        {
            // Frames are 240 rows by 320 columns to match inHeight and inWidth, and each is a flat
            // gray of i * 20, so no two frames are alike.
            object[] frames = Enumerable.Range(0, count).Select(i => (object)new Mat(240, 320, MatType.CV_8UC3, Scalar.All(i * 20))).ToArray();
            Assert.True(saver.SnapShotBuff.fnPushMemBuff(frames));
        }

        [Fact]
        public void CycleMode_RollsOverEveryFpsTimesLengthFrames()
        {
            string folder = TestEnv.NewFolder();
            Movie_FileCycleSave saver = NewSaver(folder);

            Push(saver, 12);
            // Cycle mode at 5 fps and length 1 closes a file every 5 frames, so 12 frames make
            // files of 5, 5 and 2, and after Stop all three are on disk.
            saver.fnWriteData(12, false);
            Assert.Equal(2, saver.inWriteCnt);
            saver.fnFileCycleSave_Stop();

            string[] files = Directory.GetFiles(folder, "mov_*.avi");
            Assert.Equal(3, files.Length);
            Assert.All(files, f => Assert.True(new FileInfo(f).Length > 0));
        }

        [Fact]
        public void TriggerMode_WritesOneClosedFileAfterDeletingTheOldest()
        {
            string folder = TestEnv.NewFolder();
            File.WriteAllBytes(folder + "a_old.avi", new byte[300 * 1024]);
            File.WriteAllBytes(folder + "b_old.avi", new byte[300 * 1024]);
            Movie_FileCycleSave saver = NewSaver(folder);
            // Two 300 KiB files already sit in the folder, and with a capacity of 1 the test
            // expects only a_old to be removed, which is first both by name and by write order.
            saver.inFolderCapacity = 1;

            Push(saver, 3);
            saver.fnWriteData(3, true);

            // Trigger mode writes the whole request into one clip, so inWriteCnt stays 0 and the
            // clip holds exactly 3 frames.
            Assert.Equal(0, saver.inWriteCnt);
            Assert.False(File.Exists(folder + "a_old.avi"));
            Assert.True(File.Exists(folder + "b_old.avi"));
            string clip = Assert.Single(Directory.GetFiles(folder, "mov_*.avi"));
            using (var capture = new VideoCapture(clip))
            {
                Assert.Equal(3, capture.FrameCount);
            }

            // 1920x1080x3 bytes for 400 frames is past int's range; room is still made for it.
            saver.inWidth = 1920;
            saver.inHeight = 1080;
            Assert.True(saver.SnapShotBuff.fnPushMemBuff(new object[] { new Mat(1080, 1920, MatType.CV_8UC3, Scalar.All(0)) }));
            // At 6,220,800 bytes per frame, 400 frames come to 2,488,320,000 bytes, above
            // int.MaxValue of 2,147,483,647, and both b_old and the earlier clip must be deleted.
            saver.fnWriteData(400, true);
            Assert.False(File.Exists(folder + "b_old.avi"));
            Assert.False(File.Exists(clip));
        }
    }

    public class ImageSaveTests
    {
        [Fact]
        public void WriteData_SavesJpegsNamedByTimeAfterDeletingTheOldest()
        {
            TestEnv.Service();
            string folder = TestEnv.NewFolder();
            File.WriteAllBytes(folder + "a_old.jpeg", new byte[600 * 1024]);
            File.WriteAllBytes(folder + "b_old.jpeg", new byte[600 * 1024]);
            var saver = new Image_FileCycleSave
            {
                stFolderPath = folder,
                stFileBaseName = "img_",
                stFileNameTimeFormat = "yyyyMMddHHmmssfff",
                stFileTailName = "_Cam1",
                inFolderCapacity = 1,
                inWidth = 64,
                inHeight = 48,
            };
            saver.fnFileCycleSave_Start();
            // The yyyyMMddHHmmssfff format turns this time into the 17-digit stamp in the first
            // expected name, and the second frame is one second later.
            var first = new DateTime(2026, 12, 13, 8, 30, 0, 100);
            object[] frames =
            {
                new ImageData { img = new Mat(48, 64, MatType.CV_8UC3, Scalar.Red), dt = first },
                new ImageData { img = new Mat(48, 64, MatType.CV_8UC3, Scalar.Blue), dt = first.AddSeconds(1) },
            };
            Assert.True(saver.SnapShotBuff.fnPushMemBuff(frames));

            // With two 600 KiB files and a capacity of 1, only a_old is expected to be deleted
            // before the two JPEGs are written.
            saver.fnWriteData(2);

            Assert.False(File.Exists(folder + "a_old.jpeg"));
            Assert.True(File.Exists(folder + "b_old.jpeg"));
            foreach (string name in new[] { "img_20261213083000100_Cam1.jpeg", "img_20261213083001100_Cam1.jpeg" })
            {
                using (Mat saved = Cv2.ImRead(folder + name))
                {
                    // Size takes width first, so (64, 48) matches the 48-row, 64-column Mats
                    // pushed above.
                    Assert.Equal(new Size(64, 48), saved.Size());
                }
            }
        }
    }
}
