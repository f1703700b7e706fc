using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Vio = global::VIO.VIO;

// The tests share the program's folder (settings.conf, Temp/, DeadZones/, key): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VIO.Tests
{
    /// <summary>
    /// Runs VIO as the program does: built and shown on the test's thread, which pumps its
    /// messages, with the camera stand-in's frames in a folder of the test's own.
    /// </summary>
    static class Program_run
    {
        /// <summary>
        /// The folder of VIO.exe, where VIO keeps settings.conf, Temp/, DeadZones/ and the key.
        /// </summary>
        public static readonly string App_path = Path.GetDirectoryName(typeof(Vio).Assembly.Location) + "/";

        /// <summary>
        /// A white block moving a clear distance from frame to frame, and one standing still.
        /// </summary>
        public static readonly Point[] Moving = { new Point(30, 90), new Point(130, 90), new Point(230, 90) };
        public static readonly Point[] Still = { new Point(130, 90) };

        public static string New_folder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "vio-test-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A picture 320x240 of a grey scene with a white block 60x60 at the position.
        /// </summary>
        public static Bitmap Frame(Point block)
        {
            Bitmap frame = new Bitmap(320, 240);
            using (Graphics GRAPHICS = Graphics.FromImage(frame))
            {
                GRAPHICS.Clear(Color.Gray);
                GRAPHICS.FillRectangle(Brushes.White, block.X, block.Y, 60, 60);
            }
            return frame;
        }

        /// <summary>
        /// A folder of JPEG frames for the camera stand-in, one a block position.
        /// </summary>
        public static string Frames(params Point[] blocks)
        {
            string folder = New_folder();
            for (int i = 0; i < blocks.Length; i++)
            {
                using (Bitmap frame = Frame(blocks[i]))
                {
                    frame.Save(folder + "frame" + i + ".jpg", ImageFormat.Jpeg);
                }
            }
            return folder;
        }

        /// <summary>
        /// Starts VIO from a fresh folder of its own, with no key, no dead zones and the settings
        /// given (lines of settings.conf), the camera showing the frames of the folder.
        /// </summary>
        public static Vio Start(string frames, params string[] settings)
        {
            Directory.SetCurrentDirectory(New_folder());
            File.Delete(App_path + "settings.conf");
            File.Delete(App_path + "key");
            foreach (string folder in new[] { "DeadZones", "Temp" })
            {
                if (Directory.Exists(App_path + folder))
                {
                    Directory.Delete(App_path + folder, true);
                }
            }
            if (settings.Length > 0)
            {
                File.WriteAllLines(App_path + "settings.conf", settings);
            }
            Environment.SetEnvironmentVariable("VIO_CAMERA_DIR", frames);
            Vio vio = new Vio();
            if (!vio.IsDisposed)
            {
                vio.Show();
            }
            return vio;
        }

        /// <summary>
        /// Pumps the window's messages until the condition holds or the seconds have passed.
        /// </summary>
        public static bool Pump_until(Func<bool> condition, double seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(20);
            }
            return condition();
        }

        public static void Pump(double seconds)
        {
            Pump_until(() => false, seconds);
        }

        /// <summary>
        /// Menu > Exit, as the user ends VIO.
        /// </summary>
        public static void Quit(Vio vio)
        {
            if (!vio.IsDisposed)
            {
                Menu(vio, "Exit").PerformClick();
            }
        }

        /// <summary>
        /// The item of the main menu's "Menu" at the path of texts.
        /// </summary>
        public static MenuItem Menu(Vio vio, params string[] path)
        {
            MenuItem item = vio.MENU_main.MenuItems[1];
            foreach (string text in path)
            {
                item = item.MenuItems.Cast<MenuItem>().Single(child => child.Text == text);
            }
            return item;
        }

        /// <summary>
        /// The left soft key: "Screen Off", or "OK" while the settings are open.
        /// </summary>
        public static MenuItem Left_key(Vio vio)
        {
            return vio.MENU_main.MenuItems[0];
        }

        /// <summary>
        /// Opens the settings on the tab of that text.
        /// </summary>
        public static TabPage Settings_tab(Vio vio, string text)
        {
            Menu(vio, "Settings").PerformClick();
            TabControl tabs = vio.Controls.OfType<TabControl>().Single();
            TabPage page = tabs.TabPages.Cast<TabPage>().Single(tab => tab.Text == text);
            tabs.SelectedTab = page;
            Application.DoEvents();
            return page;
        }

        /// <summary>
        /// The control that follows the label of that text on the page.
        /// </summary>
        public static T After<T>(TabPage page, string label) where T : Control
        {
            Control lbl = page.Controls.Cast<Control>().First(control => control is Label && control.Text == label);
            return (T)page.Controls[page.Controls.IndexOf(lbl) + 1];
        }

        public static PictureBox Preview(Vio vio)
        {
            return vio.Controls.OfType<PictureBox>().Single();
        }

        /// <summary>
        /// Whether the picture holds the red outline that the filters draw around motion.
        /// </summary>
        public static bool Has_outline(Image picture)
        {
            using (Bitmap copy = new Bitmap(picture))
            {
                for (int y = 0; y < copy.Height; y++)
                {
                    for (int x = 0; x < copy.Width; x++)
                    {
                        Color pixel = copy.GetPixel(x, y);
                        if (pixel.R > 200 && pixel.G < 60 && pixel.B < 60)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A private field of VIO, for what the window does not show (its capture thread).
        /// </summary>
        public static object Field(Vio vio, string name)
        {
            return typeof(Vio).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(vio);
        }

        public static string[] Settings_file()
        {
            return File.ReadAllLines(App_path + "settings.conf");
        }
    }

    /// <summary>
    /// Closes every message box that VIO shows, as a user clicks its OK, and keeps its text.
    /// </summary>
    sealed class Message_boxes : IDisposable
    {
        public readonly List<string> Texts = new List<string>();
        private readonly HashSet<Form> closed = new HashSet<Form>();
        private readonly Thread closer;
        private volatile bool done;

        public Message_boxes()
        {
            this.closer = new Thread(this.Close_all);
            this.closer.IsBackground = true;
            this.closer.Start();
        }

        private void Close_all()
        {
            while (!this.done)
            {
                try
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        if (form.GetType().Name == "MessageBoxForm" && form.IsHandleCreated && !this.closed.Contains(form))
                        {
                            this.closed.Add(form);
                            lock (this.Texts)
                            {
                                this.Texts.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                            }
                            form.BeginInvoke(new MethodInvoker(form.Close));
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                    // The list of forms changed while it was read: read it again.
                }
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            this.done = true;
            this.closer.Join();
        }
    }
}
