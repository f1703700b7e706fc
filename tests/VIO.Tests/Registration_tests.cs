/*
 * Exercises trial mode with no key file, closing and recording each message box through
 * Message_boxes. The first test opens the Register tab and checks the request code is 15 lowercase
 * hex digits. It then refuses two wrong keys: one "Wrong KEY" box each, no key file, and the tab
 * stays. The second test moves the private AppStarted back five minutes. It then waits for VIO to
 * show its trial message and close, capture thread included.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static VIO.Tests.Program_run;

namespace VIO.Tests
{
    /// <summary>
    /// The trial: the Register tab, and the end of a trial run. Every test runs unregistered.
    /// </summary>
    public class Registration_tests
    {
        [Fact]
        public void Register_shows_the_request_code_and_refuses_a_wrong_key()
        {
            var vio = Start(Frames(Still), "DETECTION_PLAY_SOUND=1");
            // The closer thread ends the modal boxes, so PerformClick returns; the using block
            // ends after Quit, so boxes shown during Exit are still closed.
            using (var boxes = new Message_boxes())
            {
                try
                {
                    TabPage page = Settings_tab(vio, "Register");
                    Assert.Matches("^[0-9a-f]{15}$", After<Label>(page, "Request Key").Text);
                    TextBox key = After<TextBox>(page, "Validation Key");
                    Button register = page.Controls.OfType<Button>().Single();

                    // Two wrong keys of different lengths, 10 and 20 characters, must both be
                    // refused.
                    key.Text = "0123456789";
                    register.PerformClick();
                    Assert.Equal(new[] { "Wrong KEY" }, boxes.Texts);
                    Assert.False(File.Exists(App_path + "key"));

                    key.Text = "0123456789abcdef0123";
                    register.PerformClick();
                    Assert.Equal(new[] { "Wrong KEY", "Wrong KEY" }, boxes.Texts);
                    Assert.Contains(page, vio.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>());
                }
                finally
                {
                    Quit(vio);
                }
            }
        }

        [Fact]
        public void After_five_minutes_of_a_trial_run_VIO_says_so_and_closes()
        {
            var vio = Start(Frames(Still), "DETECTION_PLAY_SOUND=1");
            using (var boxes = new Message_boxes())
            {
                Pump(1);
                // The thread is read before the time shift so its end can still be awaited after
                // the window is disposed.
                Thread capture = (Thread)Field(vio, "Capture_thread");

                // The run started five minutes ago.
                typeof(VIO).GetField("AppStarted", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vio, DateTime.Now.AddMinutes(-5));

                // No Quit here: VIO must dispose itself and stop capturing within 15 s, with
                // exactly the one trial message below.
                Assert.True(Pump_until(() => vio.IsDisposed && !capture.IsAlive, 15));
                Assert.Equal(new[] { "Trial Version 5 minutes done. Thank you !" }, boxes.Texts);
            }
        }
    }
}
