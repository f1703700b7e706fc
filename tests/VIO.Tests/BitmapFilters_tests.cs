using System.Drawing;
using System.Drawing.Imaging;
using Xunit;
using static VIO.Tests.Program_run;

namespace VIO.Tests
{
    /// <summary>
    /// The picture filters and the turn of a picture.
    /// </summary>
    public class BitmapFilters_tests
    {
        /// <summary>
        /// A mask with a red dead zone around the block positions given, saved as JPEG as VIO does.
        /// </summary>
        private static Bitmap Mask(Rectangle zone)
        {
            // A fresh folder for each call, so one mask's file never replaces another's.
            string path = New_folder() + "mask.jpg";
            // The mask has the 320x240 frame size; everything outside the zone stays black and is
            // not dead.
            using (Bitmap mask = new Bitmap(320, 240).AllBlack())
            {
                using (Graphics GRAPHICS = Graphics.FromImage(mask))
                {
                    GRAPHICS.FillRectangle(new SolidBrush(Color.FromArgb(200, 0, 0)), zone);
                }
                mask.Save(path, ImageFormat.Jpeg);
            }
            // Read back from the file, so the filter gets the colours as the JPEG stored them, as
            // with a mask VIO has saved.
            return new Bitmap(path);
        }

        private static int Squares(Bitmap reference, Bitmap captured, Bitmap deadzones, bool deadzones_enabled)
        {
            // viewed starts null; Filter_Squares has to hand back a picture the size of the
            // captured frame.
            Bitmap viewed = null;
            int squares_detected = 0;
            reference.Filter_Squares(ref captured, ref viewed, ref deadzones, ref squares_detected, 30, 20, true, deadzones_enabled);
            Assert.Equal(captured.Size, viewed.Size);
            return squares_detected;
        }

        [Fact]
        public void Squares_count_a_moved_block_and_not_a_still_frame_nor_a_block_in_a_dead_zone()
        {
            Bitmap reference = Frame(new Point(30, 90));
            Bitmap moved = Frame(new Point(150, 90));
            Bitmap mask = Mask(new Rectangle(0, 60, 320, 120));

            Assert.True(Squares(reference, moved, mask, false) >= 5);
            // A frame with the block where the reference has it: no change, so no squares.
            Assert.Equal(0, Squares(reference, Frame(new Point(30, 90)), mask, false));
            // The zone covers rows 60 to 180 across the full width, where both block positions
            // lie, so enabling dead zones removes every square.
            Assert.Equal(0, Squares(reference, moved, mask, true));
            // After a change of resolution the reference is larger: the common area is compared.
            Assert.True(Squares(new Bitmap(reference, 640, 480), moved, mask, false) >= 5);
        }

        [Fact]
        public void Edges_find_a_moved_block_and_ignore_a_few_scattered_changed_pixels()
        {
            Bitmap reference = Frame(new Point(30, 90));
            Bitmap deadzones = null;

            Bitmap captured = Frame(new Point(150, 90));
            Bitmap viewed = null;
            bool detected = false;
            // Dead zones are null and disabled here; 25 is the difference threshold.
            Bitmap difference = reference.Filter_Difference(ref captured, ref viewed, ref deadzones, 25, false);
            difference.Filter_Edges_zones_in(ref captured, ref viewed, ref detected, 50, true);
            Assert.True(detected);
            Assert.True(Has_outline(viewed));

            Bitmap scattered = Frame(new Point(30, 90));
            for (int i = 0; i < 8; i++)
            {
                // Eight single pixels, 37 apart across and 25 down: (10, 20), (47, 45) and on to
                // (269, 195); no two touch.
                scattered.SetPixel(10 + i * 37, 20 + i * 25, Color.Black);
            }
            detected = false;
            difference = reference.Filter_Difference(ref scattered, ref viewed, ref deadzones, 25, false);
            // The changed pixel is white in the difference, so leaving it out is the work of
            // Edges, not of Difference.
            Assert.Equal(Color.White.ToArgb(), difference.GetPixel(10, 20).ToArgb());
            difference.Filter_Edges_zones_in(ref scattered, ref viewed, ref detected, 50, true);
            Assert.False(detected);
        }

        [Fact]
        public void Rotate_90_turns_the_picture_clockwise()
        {
            Bitmap picture = new Bitmap(4, 2).AllBlack();
            picture.SetPixel(0, 0, Color.White);

            // Clockwise, the top-left pixel of a 4x2 picture becomes the top-right pixel, (1, 0),
            // of the 2x4 result.
            Bitmap turned = picture.Rotate(90);

            Assert.Equal(new Size(2, 4), turned.Size);
            Assert.Equal(Color.White.ToArgb(), turned.GetPixel(1, 0).ToArgb());
            // Rotate returns a new picture and leaves its source as it was.
            Assert.Equal(Color.White.ToArgb(), picture.GetPixel(0, 0).ToArgb());
            Assert.Equal(new Size(4, 2), picture.Size);
        }
    }
}
