using System;
using System.IO;
using System.Media;
using System.Threading;

namespace VIO
{
    /// <summary>
    /// The sound played on motion, from a WAV file.
    /// </summary>
    public class Sound
    {
        private SoundPlayer player;
        private Timer stop_timer;
        private int length_ms;

        public Sound(string path)
        {
            this.player = new SoundPlayer(path);
            this.stop_timer = new Timer(delegate { this.player.Stop(); });

            // The length of the sound, from the byte rate in the WAV header.
            byte[] wav = File.ReadAllBytes(path);
            this.length_ms = (int)((wav.Length - 44) * 1000L / BitConverter.ToInt32(wav, 28));
        }

        /// <summary>
        /// Plays the sound without holding up the caller. A sound still playing is stopped first,
        /// and the sound is stopped once its length has passed: with no sound device, Mono's
        /// player would go on forever.
        /// </summary>
        public void Play()
        {
            this.player.Stop();
            this.player.Play();
            this.stop_timer.Change(this.length_ms + 100, Timeout.Infinite);
        }
    }
}
