/*
 * Clicks the main menu's items and checks each one's check mark and the line written to
 * settings.conf right after the click. Six on/off items run from a table, each starting with the
 * opposite mark. Then the two filter items, the Stretch format and the 90° rotation are checked.
 * For the rotation the test waits for the turned preview and samples its pixels.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using static VIO.Tests.Program_run;

namespace VIO.Tests
{
    /// <summary>
    /// The main menu's shortcuts: each changes its setting and check mark, and is saved.
    /// </summary>
    public class Menu_tests
    {
        [Fact]
        public void Each_shortcut_changes_its_setting_and_check_mark_and_is_saved()
        {
            // Only this line is in settings.conf, so the other items start from VIO's defaults;
            // the Checked column is the mark each should show after its click.
            var vio = Start(Frames(Still), "DETECTION_PLAY_SOUND=1");
            try
            {
                // Item, the line that settings.conf holds after its click, the item checked after it.
                var toggles = new[]
                {
                    new { Path = new[] { "Detection", "Enable" }, Saved = "DETECTION_ENABLE=1", Checked = false },
                    new { Path = new[] { "Detection", "Save pics" }, Saved = "DETECTION_SAVE_PICS_ENABLE=0", Checked = true },
                    new { Path = new[] { "Detection", "Sound" }, Saved = "DETECTION_PLAY_SOUND=0", Checked = true },
                    new { Path = new[] { "Email", "Enable" }, Saved = "EMAIL_ENABLE=0", Checked = true },
                    new { Path = new[] { "Sms", "Enable" }, Saved = "SMS_ENABLE=0", Checked = true },
                    new { Path = new[] { "Dead zones", "Enable" }, Saved = "DEADZONES_ENABLE=0", Checked = true },
                };
                // Each click must flip the mark and already be in the file read just after it, so
                // every toggle saves at once.
                foreach (var toggle in toggles)
                {
                    MenuItem item = Menu(vio, toggle.Path);
                    Assert.NotEqual(toggle.Checked, item.Checked);
                    item.PerformClick();
                    Assert.Equal(toggle.Checked, item.Checked);
                    Assert.Contains(toggle.Saved, Settings_file());
                }

                // The two filter items act as one choice: picking Squares checks it, unchecks
                // Edges and saves 0; Edges saves 1.
                Menu(vio, "Detection", "Filter", "Squares").PerformClick();
                Assert.True(Menu(vio, "Detection", "Filter", "Squares").Checked);
                Assert.False(Menu(vio, "Detection", "Filter", "Edges").Checked);
                Assert.Contains("DETECTION_FILTER=0", Settings_file());
                Menu(vio, "Detection", "Filter", "Edges").PerformClick();
                Assert.True(Menu(vio, "Detection", "Filter", "Edges").Checked);
                Assert.Contains("DETECTION_FILTER=1", Settings_file());

                // Stretch maps to PictureBoxSizeMode.StretchImage and is saved as format 1.
                Menu(vio, "Camera", "Format", "Stretch").PerformClick();
                Assert.Equal(PictureBoxSizeMode.StretchImage, Preview(vio).SizeMode);
                Assert.Contains("CAMERA_FORMAT=1", Settings_file());

                // The turned size 240x320 only shows once a new frame is captured, hence the wait
                // of up to 10 s.
                Menu(vio, "Camera", "Rotate", "90°").PerformClick();
                Assert.Contains("CAMERA_ROTATION=1", Settings_file());
                Assert.True(Pump_until(() => Preview(vio).Image != null && Preview(vio).Image.Size == new Size(240, 320), 10));
                using (Bitmap shown = new Bitmap(Preview(vio).Image))
                {
                    // The block at x 130..190, y 90..150 of the frame, turned clockwise.
                    Assert.True(shown.GetPixel(240 - 120, 160).R > 200);
                    // A clockwise turn maps shown (x', y') back to frame (y', 239 - x'): (120,
                    // 160) comes from (160, 119), inside the block; (120, 60) comes from (60,
                    // 119), left of it, so grey.
                    Assert.True(shown.GetPixel(240 - 120, 60).R < 160);
                }
            }
            finally
            {
                Quit(vio);
            }
        }
    }
}
