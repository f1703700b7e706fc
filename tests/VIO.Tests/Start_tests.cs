/*
 * Starts VIO on still frames and checks the preview, the folders made beside VIO.exe, a clean Exit
 * and a bad setting. The capture thread is read through a private field so Exit can be shown to
 * end it. The log test compares only the text added to the error log while the test runs.
 */
using System.Drawing;
using System.IO;
using System.Threading;
using Xunit;
using static VIO.Tests.Program_run;

namespace VIO.Tests
{
    /// <summary>
    /// The start, the live preview, Exit and the error log.
    /// </summary>
    public class Start_tests
    {
        [Fact]
        public void Start_shows_the_camera_frames_in_the_preview()
        {
            var vio = Start(Frames(Still), "DETECTION_ENABLE=1");
            try
            {
                // The block spans 130..190 by 90..150, so (160, 120) is white and (10, 10) is
                // grey, R 128.
                Assert.True(Pump_until(() => Preview(vio).Image != null, 10));
                Image shown = Preview(vio).Image;
                Assert.Equal(new Size(320, 240), shown.Size);
                using (Bitmap copy = new Bitmap(shown))
                {
                    Assert.True(copy.GetPixel(160, 120).R > 200, "the frame's white block is shown");
                    Assert.True(copy.GetPixel(10, 10).R < 160, "the frame's grey scene is shown");
                }
                Assert.True(Directory.Exists(App_path + "Temp"));
                Assert.True(Directory.Exists(App_path + "DeadZones"));
                // Start sets the current directory to a fresh folder, so a Temp there would mean
                // VIO used a relative path.
                Assert.False(Directory.Exists("Temp"));
            }
            finally
            {
                Quit(vio);
            }
        }

        [Fact]
        public void Exit_ends_the_capture_thread_and_closes_the_window()
        {
            var vio = Start(Frames(Still));
            Pump(1);
            Thread capture = (Thread)Field(vio, "Capture_thread");
            Assert.True(capture.IsAlive);

            Menu(vio, "Exit").PerformClick();

            Assert.True(Pump_until(() => !capture.IsAlive, 5));
            Assert.True(vio.IsDisposed);
        }

        [Fact]
        public void A_setting_that_cannot_be_read_is_logged_and_closes_the_window()
        {
            // The log sits at the root of the current drive; only text appended after this length
            // is examined.
            string log = "/VIO-errors.log";
            int length_before = File.Exists(log) ? File.ReadAllText(log).Length : 0;

            // A non-numeric format makes VIO close while being built, so Start skips Show and
            // returns it already disposed.
            var vio = Start(Frames(Still), "CAMERA_FORMAT=wide");

            Assert.True(vio.IsDisposed);
            Assert.Contains("|||Message:", File.ReadAllText(log).Substring(length_before));
        }
    }
}
