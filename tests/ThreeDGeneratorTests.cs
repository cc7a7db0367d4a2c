/*
 * Tests how c_3DGenerator builds anaglyph and stereo images from a picture and a depth map. The
 * picture is a black 40 by 2 bitmap with one white pixel at (20,0), and the depth map is flat, so
 * every pixel moves by the same amount. That lets each test check the exact columns the pixel
 * lands on. Results are read from properties on the generator after a generate call returns, or
 * after the completion event has fired.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using _3DImageGenerator;
using Xunit;

namespace HyperFlasher.Tests
{
    public class ThreeDGeneratorTests
    {
        // Depth 85 of 255 with the default 12 pixels gives a shift of 4.
        private static Bitmap Image() => TestImages.Make(40, 2, (20, 0, 255));
        /// <summary>
        /// Every depth pixel is grey 85, so the whole image shifts evenly; the width parameter
        /// builds padded or mismatched maps.
        /// </summary>
        private static Bitmap Depth(int width = 40) => TestImages.Filled(width, 2, (x, y) => Color.FromArgb(85, 85, 85));
        /// <summary>
        /// Each test builds a new generator because results stay on the instance.
        /// </summary>
        private static c_3DGenerator Generator(bool swap = false) => new c_3DGenerator { Smoothing = false, SwapRightLeft = swap };

        [Fact]
        public void Anaglyph_MovesRedRightAndCyanLeftByDepth_AndSaves()
        {
            var generator = Generator();
            Assert.True(generator.GenerateAnaglyph(Image(), Depth()));

            // The red view moves right, 20+4=24, and the cyan view (G) moves left, 20-4=16; each
            // column carries only one of them.
            Assert.Equal(255, generator.Anaglyph.GetPixel(24, 0).R);
            Assert.Equal(0, generator.Anaglyph.GetPixel(24, 0).G);
            Assert.Equal(255, generator.Anaglyph.GetPixel(16, 0).G);
            Assert.Equal(0, generator.Anaglyph.GetPixel(16, 0).R);

            // Width 41 pads each row to 124 bytes; the rightward shift still moves whole pixels.
            var padded = Generator();
            Assert.True(padded.GenerateAnaglyph(TestImages.Make(41, 2, (20, 1, 255)), Depth(41)));
            Assert.Equal(255, padded.Anaglyph.GetPixel(24, 1).R);

            using (var folder = new TempFolder())
            {
                // Reloading both files checks the size survives lossy JPEG and that the format
                // argument was used for PNG.
                Assert.True(generator.SaveAnaglyph(folder.File("a.jpg"), ImageFormat.Jpeg));
                Assert.True(generator.SaveAnaglyph(folder.File("a.png"), ImageFormat.Png));
                Assert.Equal(40, new Bitmap(folder.File("a.jpg")).Width);
                Assert.Equal(ImageFormat.Png.Guid, new Bitmap(folder.File("a.png")).RawFormat.Guid);
            }
        }

        [Fact]
        public void Stereo_ShiftsEachViewAndJoinsThemSideBySide()
        {
            var generator = Generator();
            Assert.True(generator.GenerateStereoscopic(Image(), Depth()));

            // The blue channel is checked because a white source pixel is 255 in every channel.
            Assert.Equal(255, generator.Stereoscopic_RightChannel.GetPixel(24, 0).B);
            Assert.Equal(255, generator.Stereoscopic_LeftChannel.GetPixel(16, 0).B);
            // In a padded row a pixel with its own depth lands whole, colour channels in place.
            var padded = Generator();
            // Only the moved pixel has depth 85 here; the rest of the depth map is black.
            Assert.True(padded.GenerateStereoscopic(TestImages.Filled(41, 2, (x, y) => x == 20 && y == 1 ? Color.Blue : Color.Black), TestImages.Make(41, 2, (20, 1, 85))));
            Assert.Equal(Color.Blue.ToArgb(), padded.Stereoscopic_RightChannel.GetPixel(24, 1).ToArgb());
            var sideBySide = generator.Stereoscopic_SideBySide;
            // The left view fills columns 0 to 39 and the right view 40 to 79, so the right view's
            // pixel 24 appears at 64.
            Assert.Equal(80, sideBySide.Width);
            Assert.Equal(255, sideBySide.GetPixel(16, 0).R);
            Assert.Equal(255, sideBySide.GetPixel(40 + 24, 0).R);
            using (var folder = new TempFolder())
            {
                Assert.True(generator.SaveStereoscopic(folder.File("sbs.jpg")));
                Assert.Equal(80, new Bitmap(folder.File("sbs.jpg")).Width);
            }
        }

        [Fact]
        public void SwapRightLeft_ExchangesTheViews()
        {
            // Swapping trades the columns from the unswapped case: the right view gets 16 and the
            // left view gets 24.
            var generator = Generator(swap: true);
            generator.GenerateStereoscopic(Image(), Depth());

            Assert.Equal(255, generator.Stereoscopic_RightChannel.GetPixel(16, 0).B);
            Assert.Equal(255, generator.Stereoscopic_LeftChannel.GetPixel(24, 0).B);
        }

        [Fact]
        public void MismatchedSizes_Throw()
        {
            // A width mismatch (30 vs 40) and a height mismatch (3 vs 2) each throw on their own.
            Assert.Throws<ArgumentException>(() => Generator().GenerateAnaglyph(Image(), TestImages.Make(30, 2)));
            Assert.Throws<ArgumentException>(() => Generator().GenerateStereoscopic(Image(), TestImages.Make(40, 3)));
        }

        [Fact]
        public void Async_RaisesCompletionEventWithUserCode()
        {
            var generator = Generator();
            var done = new ManualResetEventSlim();
            object received = null;
            var success = false;
            // The handler stores the flag and the user code, then releases the waiting test
            // thread.
            generator.AnaglyphComplete += (ok, code) => { success = ok; received = code; done.Set(); };

            generator.GenerateAnaglyphAsync(Image(), Depth(), "job-1");

            // The timeout stops a missing event from hanging the run; the image is read only after
            // the event has fired.
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            Assert.True(success);
            Assert.Equal("job-1", received);
            Assert.Equal(255, generator.Anaglyph.GetPixel(24, 0).R);
        }
    }
}
