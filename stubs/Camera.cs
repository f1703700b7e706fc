// Stand-in for the phone's camera (a device that this machine does not have). It "captures"
// the JPEG frames of a folder in name order: the folder named by the environment variable
// VIO_CAMERA_DIR, else camera/ beside VIO.exe.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;

namespace VIO
{
    /// <summary>
    /// A mode of the camera.
    /// </summary>
    public class CameraResolution
    {
        public int Width;
        public int Height;

        public CameraResolution(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }
    }

    /// <summary>
    /// The camera: opened at a mode, it writes its next frame as a JPEG on each picture taken.
    /// </summary>
    public class Camera
    {
        private CameraResolution resolution;
        private int frame_index = 0;

        /// <summary>
        /// The modes of the device, smallest first.
        /// </summary>
        public List<CameraResolution> GetAvailableResolutions()
        {
            return new List<CameraResolution> { new CameraResolution(320, 240), new CameraResolution(640, 480) };
        }

        public void Open(CameraResolution resolution)
        {
            this.resolution = resolution;
        }

        public void Close()
        {
            this.resolution = null;
        }

        /// <summary>
        /// Writes the next frame of the folder, scaled to the open mode, as a JPEG at path. It
        /// takes about a frame's time, as a capture does.
        /// </summary>
        public void TakePicture(string path)
        {
            Thread.Sleep(200);
            string folder = Environment.GetEnvironmentVariable("VIO_CAMERA_DIR");
            if (String.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "camera");
            }
            if (!Directory.Exists(folder))
            {
                return;
            }
            string[] frames = Directory.GetFiles(folder, "*.jpg");
            if (frames.Length == 0)
            {
                return;
            }
            Array.Sort(frames, StringComparer.Ordinal);
            this.frame_index = this.frame_index % frames.Length;
            using (Bitmap frame = new Bitmap(frames[this.frame_index]))
            using (Bitmap picture = new Bitmap(frame, this.resolution.Width, this.resolution.Height))
            {
                picture.Save(path, ImageFormat.Jpeg);
            }
            this.frame_index = this.frame_index + 1;
        }
    }
}
