/*
 * Runs VIO on folders of generated frames and judges detection by whether the preview shows the
 * red outline. The first test runs once per filter value. It waits for an outline on moving
 * frames, then points VIO_CAMERA_DIR at still frames and expects the outline to go. The second
 * paints a dead zone with one simulated mouse move and saves it. It checks the saved JPEG, enables
 * dead zones and expects no outline for motion inside the zone.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static VIO.Tests.Program_run;

namespace VIO.Tests
{
    /// <summary>
    /// Detection in the running program, with either filter, and its dead zones.
    /// </summary>
    public class Detection_tests
    {
        /// <summary>
        /// Whether the preview shows no outline over a few frames.
        /// </summary>
        private static bool Stays_without_outline(VIO vio)
        {
            // Six samples 0.4 s apart, so about 2.4 s of preview are watched; one outlined frame
            // fails the check.
            for (int sample = 0; sample < 6; sample++)
            {
                Pump(0.4);
                if (Has_outline(Preview(vio).Image))
                {
                    return false;
                }
            }
            return true;
        }

        [Theory]
        [InlineData("0")]
        [InlineData("1")]
        public void Moving_frames_are_motion_and_still_frames_are_not(string filter)
        {
            var vio = Start(Frames(Moving), "DETECTION_FILTER=" + filter, "DETECTION_PLAY_SOUND=1");
            try
            {
                Assert.True(Pump_until(() => Preview(vio).Image != null && Has_outline(Preview(vio).Image), 10));

                // The running camera is expected to read the new folder; the 1.5 s pump lets
                // frames from the moving folder already in flight pass before sampling starts.
                Environment.SetEnvironmentVariable("VIO_CAMERA_DIR", Frames(Still));
                Pump(1.5);
                Assert.True(Stays_without_outline(vio));
            }
            finally
            {
                Quit(vio);
            }
        }

        [Fact]
        public void A_drawn_dead_zone_is_saved_and_motion_inside_it_is_not_motion()
        {
            // A pen width of 200 lets the single mouse move below paint a disc large enough to
            // cover both block positions used at the end.
            var vio = Start(Frames(Still), "DEADZONES_PENWIDTH=200", "DETECTION_PLAY_SOUND=1");
            try
            {
                Assert.True(Pump_until(() => Preview(vio).Image != null, 10));
                TabPage page = Settings_tab(vio, "Dead zones");
                PictureBox mask = page.Controls.OfType<PictureBox>().Single();
                // OnMouseMove is protected, so it is invoked by reflection with the left button
                // held at the frame's centre (160, 120), as one step of a drag.
                typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(mask, new object[] { new MouseEventArgs(MouseButtons.Left, 0, 160, 120, 0) });
                page.Controls.OfType<Button>().Single(button => button.Text == "Save").PerformClick();

                // The mask file is named after the frame size, 320x240; the painted centre must be
                // reddish while the corner (5, 5), outside the pen, stays dark.
                using (Bitmap saved = new Bitmap(App_path + "DeadZones/320x240.jpg"))
                {
                    Assert.True(saved.GetPixel(160, 120).R > 150 && saved.GetPixel(160, 120).G < 60);
                    Assert.True(saved.GetPixel(5, 5).R < 60);
                }
                Assert.True(((Bitmap)mask.Image).GetPixel(160, 120).R > 150, "the saved mask is shown again");
                // While the settings are open the left key is "OK", which closes them before dead
                // zones are enabled.
                Left_key(vio).PerformClick();
                Menu(vio, "Dead zones", "Enable").PerformClick();

                // The block moves inside the circle of 200 pixels drawn around (160, 120).
                Environment.SetEnvironmentVariable("VIO_CAMERA_DIR", Frames(new Point(100, 70), new Point(160, 90)));
                // The 60x60 blocks span x 100..220, y 70..150; their farthest corner, (100, 70),
                // is about 78 px from (160, 120), inside a 100 px radius.
                Assert.True(Stays_without_outline(vio));
            }
            finally
            {
                Quit(vio);
            }
        }
    }
}
