/*
 * Drives the settings screen through its controls, which After finds as the control following a
 * label. The first test sets one value on several tabs, presses OK and checks settings.conf. It
 * then builds a second VIO on the same file and reads the values back. The others check the
 * Add/Remove lists of phone numbers and mail addresses, a character sent to a combo box before OK,
 * and a resolution change applied to the live preview.
 */
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static VIO.Tests.Program_run;

namespace VIO.Tests
{
    /// <summary>
    /// The settings screen: OK saves every tab, a new VIO loads them back; the lists of phone
    /// numbers and mail addresses; a combo box typed into; a change of resolution.
    /// </summary>
    public class Settings_tests
    {
        [Fact]
        public void OK_saves_every_tab_and_a_new_VIO_loads_them_back()
        {
            // A fresh folder gives a save path unique to this run, so finding it later proves it
            // was saved and loaded.
            string save_path = New_folder();
            var vio = Start(Frames(Still), "DETECTION_PLAY_SOUND=1");
            try
            {
                // Settings_tab reopens the settings on each call; the values chosen differ from
                // what Start leaves, so each must be written.
                After<ComboBox>(Settings_tab(vio, "Camera"), "Format").SelectedIndex = 2;
                After<TextBox>(Settings_tab(vio, "Detection"), "Save pics path").Text = save_path;
                After<NumericUpDown>(Settings_tab(vio, "Detection"), "Refresh ref pic all x pics").Value = 4;
                After<ComboBox>(Settings_tab(vio, "Email"), "Subject - Add date").SelectedIndex = 1;
                After<TextBox>(Settings_tab(vio, "Sms"), "Body").Text = "Someone is here";
                After<NumericUpDown>(Settings_tab(vio, "Dead zones"), "Pen size").Value = 12;
                // One OK writes every tab at once and turns the left key back into "Screen Off".
                Left_key(vio).PerformClick();

                string[] saved = Settings_file();
                Assert.Contains("CAMERA_FORMAT=2", saved);
                Assert.Contains("DETECTION_SAVE_PICS_PATH=" + save_path, saved);
                Assert.Contains("DETECTION_REFRESH_REF=4", saved);
                Assert.Contains("EMAIL_DATE=1", saved);
                Assert.Contains("SMS_BODY=Someone is here", saved);
                Assert.Contains("DEADZONES_PENWIDTH=12", saved);
                Assert.Equal("Screen Off", Left_key(vio).Text);
            }
            finally
            {
                Quit(vio);
            }

            // Built directly rather than through Start, so the settings.conf written above is kept
            // and loaded.
            vio = new VIO();
            vio.Show();
            try
            {
                Assert.Equal(2, After<ComboBox>(Settings_tab(vio, "Camera"), "Format").SelectedIndex);
                Assert.Equal(save_path, After<TextBox>(Settings_tab(vio, "Detection"), "Save pics path").Text);
                Assert.Equal(4, After<NumericUpDown>(Settings_tab(vio, "Detection"), "Refresh ref pic all x pics").Value);
                Assert.Equal(1, After<ComboBox>(Settings_tab(vio, "Email"), "Subject - Add date").SelectedIndex);
                Assert.Equal("Someone is here", After<TextBox>(Settings_tab(vio, "Sms"), "Body").Text);
                Assert.Equal(12, After<NumericUpDown>(Settings_tab(vio, "Dead zones"), "Pen size").Value);
            }
            finally
            {
                Quit(vio);
            }
        }

        [Fact]
        public void Add_puts_a_typed_entry_in_the_list_and_Remove_takes_the_selected_one_out()
        {
            var vio = Start(Frames(Still), "DETECTION_PLAY_SOUND=1");
            try
            {
                // Alerted names the private field holding the recipients the alerts use, read
                // after the last removal.
                foreach (var list in new[] { new { Tab = "Sms", Label = "Phone numbers", Entry = "+33612345678", Alerted = "sms_numbers" }, new { Tab = "Email", Label = "Mail to", Entry = "me@example.org", Alerted = "email_mailto" } })
                {
                    TabPage page = Settings_tab(vio, list.Tab);
                    ListBox entries = After<ListBox>(page, list.Label);
                    // The buttons and text box are found by their offset from the list, +2, +3 and
                    // +4, so this depends on the order the page's controls were added.
                    Button remove = (Button)page.Controls[page.Controls.IndexOf(entries) + 3];
                    Button add = (Button)page.Controls[page.Controls.IndexOf(entries) + 4];
                    TextBox typed = (TextBox)page.Controls[page.Controls.IndexOf(entries) + 2];

                    // Index 0 is a leading item ahead of the entries (hence Skip(1) below);
                    // selecting it shows Add and the text box.
                    entries.SelectedIndex = 0;
                    Assert.True(add.Visible && typed.Visible);
                    // Scrolled to, Add lies inside the window, where the mouse reaches it.
                    page.ScrollControlIntoView(add);
                    Assert.True(vio.ClientRectangle.Contains(vio.RectangleToClient(add.RectangleToScreen(add.ClientRectangle))));
                    typed.Text = list.Entry;
                    add.PerformClick();
                    Assert.Equal(new object[] { list.Entry }, entries.Items.Cast<object>().Skip(1));
                    Assert.False(add.Visible);

                    // Moving the selection away and back shows Add again; a second Add leaves two
                    // items, so the entry is not added twice.
                    entries.SelectedIndex = 1;
                    entries.SelectedIndex = 0;
                    add.PerformClick();
                    Assert.Equal(2, entries.Items.Count);

                    entries.SelectedIndex = 1;
                    Assert.True(remove.Visible);
                    // Removing the only entry leaves just the leading item, and the recipients
                    // field must then be empty.
                    remove.PerformClick();
                    Assert.Single(entries.Items);
                    // The alerts no longer go to the entry removed last.
                    Assert.Empty((IEnumerable)Field(vio, list.Alerted));
                }
            }
            finally
            {
                Quit(vio);
            }
        }

        [Fact]
        public void OK_after_text_is_typed_into_a_combo_box_keeps_VIO_running_and_saves_the_selected_item()
        {
            var vio = Start(Frames(Still), "DETECTION_PLAY_SOUND=1");
            try
            {
                ComboBox rotation = After<ComboBox>(Settings_tab(vio, "Camera"), "Rotation");
                rotation.SelectedIndex = 2;
                // "9" typed into the box (WM_CHAR), as the window system hands the key on.
                Message key = Message.Create(rotation.Handle, 0x0102, (System.IntPtr)'9', System.IntPtr.Zero);
                // WindowTarget.OnMessage hands the message straight to the box's window procedure,
                // without the message queue; OK must then still save index 2 and leave VIO
                // running.
                rotation.WindowTarget.OnMessage(ref key);
                Left_key(vio).PerformClick();

                Assert.Contains("CAMERA_ROTATION=2", Settings_file());
                Assert.Equal("Screen Off", Left_key(vio).Text);
            }
            finally
            {
                Quit(vio);
            }
        }

        [Fact]
        public void After_a_change_of_resolution_the_preview_shows_the_new_resolution()
        {
            var vio = Start(Frames(Still), "DETECTION_ENABLE=1");
            try
            {
                Assert.True(Pump_until(() => Preview(vio).Image != null, 10));
                Assert.Equal(new Size(320, 240), Preview(vio).Image.Size);

                // Index 1 is expected to give 640x480; the preview must switch after OK without
                // restarting VIO.
                After<ComboBox>(Settings_tab(vio, "Camera"), "Resolution (need restart)").SelectedIndex = 1;
                Left_key(vio).PerformClick();

                Assert.True(Pump_until(() => Preview(vio).Image.Size == new Size(640, 480), 10));
                Image first = Preview(vio).Image;
                // A new Image object proves frames keep arriving after the change, not just one
                // resized picture.
                Assert.True(Pump_until(() => Preview(vio).Image != first, 5), "the preview goes on");
            }
            finally
            {
                Quit(vio);
            }
        }
    }
}
