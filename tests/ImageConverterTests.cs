/*
 * Checks the image conversion tool end to end: images saved with a conversion config are turned
 * into C source and header files, and the colour reduction steps are checked pixel by pixel.
 * SaveWithConfig writes a picture and its config; the tests then run VbImageConverter on a folder
 * and read the generated text, or call ConfiguredImageConverter on a bitmap and inspect its steps
 * and result. Output pixels use four red levels, 0, 85, 170 and 255, which the char sets store at
 * two bits per pixel.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using ImageConverter;
using ImageConverter.Configuration;
using ImageConverter.Converter.ImageConverters;
using ImageConverter.Generators;
using VbCommon;
using VbCommon.Discovery;
using Xunit;

namespace HyperFlasher.Tests
{
    public class ImageConverterTests
    {
        /// <summary>
        /// The config is saved for the image path, which puts an .xml with the same base name
        /// beside the image, as the config test below shows; the image path is returned so the call
        /// can be nested.
        /// </summary>
        private static string SaveWithConfig(Bitmap bitmap, string path, CharSetGeneratorType type)
        {
            TestImages.Save(bitmap, path);
            new ImageConfigSaver().Save(new ImageConversionConfig { CharSetGeneratorType = type }, path);
            return path;
        }

        private static string Read(TempFolder folder, params string[] parts) => File.ReadAllText(folder.File(parts));

        [Fact]
        public void OnlyCharSet_WritesEachTileRowAsU16_LeftmostPixelInLowBits()
        {
            using (var folder = new TempFolder())
            {
                SaveWithConfig(TestImages.Make(8, 8, (0, 0, 255), (7, 1, 100), (1, 2, 50)), folder.File("in", "hero.bmp"), CharSetGeneratorType.OnlyCharSet);

                new VbImageConverter().GenerateCodeFilesForDirectory(folder.File("in"), folder.File("out"));

                var code = Read(folder, "out", "charset_hero.c");
                // Rows 0 to 2 of the single tile: pixel 0 at level 3 gives 0x0003, pixel 7 at
                // level 2 (value 100) gives 2 shifted by 14 = 0x8000, and pixel 1 at level 1
                // (value 50) gives 1 shifted by 2 = 0x0004; the other rows are empty.
                Assert.Contains("const u16 charset_hero[] = {\n0x0003, 0x8000, 0x0004, 0x0000, 0x0000, 0x0000, 0x0000, 0x0000,\n};", code);
                // The size counts u16 words, eight per 8x8 tile.
                Assert.Contains("const u16 charset_hero_size = 8;", code);
                Assert.Contains("#ifndef IMG_CHARSET_HERO_H", Read(folder, "out", "charset_hero.h"));
            }
        }

        [Fact]
        public void BgMapAndCharSet_ReusesTilesAndMarksFlips()
        {
            using (var folder = new TempFolder())
            {
                // Tiles: A, A again, A mirrored left-right, A mirrored top-bottom.
                var image = TestImages.Make(32, 8, (0, 0, 255), (8, 0, 255), (23, 0, 255), (24, 7, 255));
                // The char set is named after the folder and the map after the file, as the output
                // names below show.
                SaveWithConfig(image, folder.File("level", "map.bmp"), CharSetGeneratorType.BgMapAndCharSet);

                new VbImageConverter().GenerateCodeFilesForDirectory(folder.File("level"), folder.File("out"));

                // All four map entries point at char 0; the third carries 0x2000 for the
                // left-right mirror and the fourth 0x1000 for the top-bottom one.
                Assert.Contains("{\n0x0000, 0x0000, 0x2000, 0x1000,", Read(folder, "out", "bgmap_map.c"));
                var charSet = Read(folder, "out", "charset_level.c");
                // Size 8 is a single tile, so the repeated and mirrored tiles were not stored
                // again.
                Assert.Contains("const u16 charset_level_size = 8;", charSet);
                Assert.Contains("img_loadBgMapDataToBgMap(bgmap_map, bgmap_map_width, bgmap_map_height, bgmap_map_bgMap);", charSet);
            }
        }

        [Fact]
        public void OneBigCharset_GathersTheTree_AndAnimatesGifFrames()
        {
            using (var folder = new TempFolder())
            {
                var frame0 = new int[64]; frame0[0] = 1;
                var frame1 = new int[64]; frame1[7] = 1;
                // Palette index 1 is set at pixel 0 in the first frame and at pixel 7 in the
                // second, with delays of 40 and 80.
                var gif = TestImages.SaveGif(folder.File("images", "sub", "walk.gif"), 8, 8, true, (frame0, 40), (frame1, 80));
                new ImageConfigSaver().Save(new ImageConversionConfig { CharSetGeneratorType = CharSetGeneratorType.OneBigCharset }, gif);
                SaveWithConfig(TestImages.Make(8, 8), folder.File("images", "sky.bmp"), CharSetGeneratorType.OneBigCharset);

                new VbImageConverter().GenerateCodeFilesForDirectory(folder.File("images"), folder.File("out"), CharSetGeneratorType.OneBigCharset);

                var charSet = Read(folder, "out", "charset_bfc.c");
                // 24 words are three tiles: the two GIF frames from the subfolder and the blank
                // sky image, gathered into one char set named bfc.
                Assert.Contains("const u16 charset_bfc_size = 24;", charSet);
                Assert.Contains("0x0003,", charSet);
                // Frame 1's pixel 7 at level 3 lands in the top two bits of its first row.
                Assert.Contains("0xC000,", charSet);
                Assert.Contains("bfc_loadNormalImage(charset_bfc, bgmap_walk_1, bgMap", Read(folder, "out", "bgmap_walk_1.c"));
                var animation = Read(folder, "out", "animation_walk.c");
                // Frame 0 loads at tick 0 and unloads frame 1 first, except on the very first
                // pass.
                Assert.Contains("if(animation_walk_counter==0){\n\t\tif (animation_walk_first == 0) bgmap_walk_1Unload();\n\t\tbgmap_walk_0LoadToWorld(bgMap, world);", animation);
                // Delays of 40 and 80 hundredths become 10 and 20 ticks.
                Assert.Contains("else if(animation_walk_counter==10){\n\t\tbgmap_walk_0Unload();\n\t\tbgmap_walk_1LoadToWorld(bgMap, world);", animation);
                // Frames last 10 and 20 ticks, so the last tick is 10 + 20 - 1 = 29.
                Assert.Contains("if(animation_walk_counter!=29)", animation);
                // A single-frame image gets no animation file.
                Assert.False(File.Exists(folder.File("out", "animation_sky.c")));
            }
        }

        [Fact]
        public void AllowedGenerators_LimitTheRunAndOnlyOneBigCharsetSearchesSubfolders()
        {
            using (var folder = new TempFolder())
            {
                SaveWithConfig(TestImages.Make(8, 8), folder.File("in", "a.bmp"), CharSetGeneratorType.OnlyCharSet);
                SaveWithConfig(TestImages.Make(8, 8), folder.File("in", "b.bmp"), CharSetGeneratorType.BgMapAndCharSet);
                SaveWithConfig(TestImages.Make(8, 8), folder.File("in", "sub", "c.bmp"), CharSetGeneratorType.OnlyCharSet);

                new VbImageConverter().GenerateCodeFilesForDirectory(folder.File("in"), folder.File("out"), CharSetGeneratorType.OnlyCharSet);

                // b.bmp is left out by its generator type, and sub/c.bmp because only
                // OneBigCharset images are searched for in subfolders.
                Assert.Equal(new[] { "charset_a.c", "charset_a.h" }, Directory.GetFiles(folder.File("out")).Select(Path.GetFileName).OrderBy(x => x));

                // With no allowed types, a OneBigCharset image that lies only in a subfolder is found.
                SaveWithConfig(TestImages.Make(8, 8), folder.File("tree", "sub", "d.bmp"), CharSetGeneratorType.OneBigCharset);
                new VbImageConverter().GenerateCodeFilesForDirectory(folder.File("tree"), folder.File("all"));
                // The bfc char set comes from d.bmp, which sits only in tree/sub.
                Assert.True(File.Exists(folder.File("all", "charset_bfc.c")));
            }
        }

        [Fact]
        public void FontCharSet_UsesTheFolderFontTypeAndEndsAtOffset16384()
        {
            using (var folder = new TempFolder())
            {
                var font = TestImages.Save(TestImages.Make(16, 8, (0, 0, 255)), folder.File("font.bmp"));

                // The font type comes from the output folder's name, 8x16_full, and not from a
                // config file.
                new FontCharSetGenerator().ConvertToFontCharSet(folder.File("fonts", "8x16_full"), font);

                var code = Read(folder, "fonts", "8x16_full", "charset_font.c");
                Assert.Contains("text_fontType = TEXT_FONTTYPE_8X16_FULL;", code);
                // A 16x8 font is two tiles, 16 words, so it is copied to 16384 - 16 = 16368 and
                // ends at 16384.
                Assert.Contains("img_copyCharSetToOffset(charset_font, charset_font_size, 16368);", code);
                Assert.Contains("0x0003,", code);
                Assert.Contains("void font_load_charset_font();", Read(folder, "fonts", "8x16_full", "charset_font.h"));
                // Font conversion writes no config beside the source image.
                Assert.False(File.Exists(folder.File("font.xml")));
            }
        }

        [Fact]
        public void FourColors_MapsColourGroupsToRedLevelsByRed()
        {
            var image = TestImages.Filled(4, 1, (x, y) => new[] { Color.FromArgb(200, 0, 0), Color.FromArgb(10, 10, 10), Color.FromArgb(100, 90, 90), Color.FromArgb(205, 5, 5) }[x]);
            // With a fuzzyness of 16, (200,0,0) and (205,5,5) fall into one colour group.
            var config = new ImageConversionConfig { ConverterType = ImageConverterType.FourColors, FourColorsConfig = new FourColorsConfig { Fuzzyness = 16 } };

            var result = new ConfiguredImageConverter().Convert(image, config).Single();

            Assert.Equal(2, result.ConversionSteps.Count);
            var converted = result.ConvertedBitmap.Bitmap;
            // The three groups, ordered by red, get the three lowest levels: 10 gives 0, 100 gives
            // 85, and 200 and 205 both give 170.
            Assert.Equal(new[] { 170, 0, 85, 170 }, Enumerable.Range(0, 4).Select(x => (int)converted.GetPixel(x, 0).R));
        }

        [Fact]
        public void Greyscale_AddsGreyAndThresholdedRedSteps()
        {
            var image = TestImages.Filled(4, 1, (x, y) => Color.FromArgb(new[] { 20, 60, 120, 240 }[x], new[] { 20, 60, 120, 240 }[x], new[] { 20, 60, 120, 240 }[x]));
            var config = new ImageConversionConfig { ConverterType = ImageConverterType.Greyscale };

            var result = new ConfiguredImageConverter().Convert(image, config).Single();

            // Three steps: the source, the grey image and the thresholded red image.
            Assert.Equal(3, result.ConversionSteps.Count);
            var converted = result.ConvertedBitmap.Bitmap;
            // With the default thresholds, 20, 60, 120 and 240 map to 0, 85, 170 and 255.
            Assert.Equal(new[] { 0, 85, 170, 255 }, Enumerable.Range(0, 4).Select(x => (int)converted.GetPixel(x, 0).R));
        }

        [Fact]
        public void Histogram_UsesTheMostFrequentColoursAsThresholds()
        {
            var levels = new[] { 0, 64, 128, 192, 192 };
            var image = TestImages.Filled(5, 1, (x, y) => Color.FromArgb(levels[x], levels[x], levels[x]));

            // Histogram and HistogramGreyscale differ by the grey step, as the step counts below
            // show.
            var plain = new ConfiguredImageConverter().Convert(image, new ImageConversionConfig { ConverterType = ImageConverterType.Histogram }).Single();
            var grey = new ConfiguredImageConverter().Convert(image, new ImageConversionConfig { ConverterType = ImageConverterType.HistogramGreyscale }).Single();

            Assert.Equal(2, plain.ConversionSteps.Count);
            Assert.Equal(3, grey.ConversionSteps.Count);
            // The four distinct greys become the four levels in order, and both pixels at 192 give
            // 255.
            Assert.Equal(new[] { 0, 85, 170, 255, 255 }, Enumerable.Range(0, 5).Select(x => (int)plain.ConvertedBitmap.Bitmap.GetPixel(x, 0).R));
        }

        [Fact]
        public void SideBySideStep_RunsBeforeRedscaleOnlyWithADepthMap()
        {
            using (var folder = new TempFolder())
            {
                var depthMap = TestImages.Save(TestImages.Filled(40, 2, (x, y) => Color.FromArgb(85, 85, 85)), folder.File("depth.bmp"));
                var config = new ImageConversionConfig { ConverterType = ImageConverterType.Greyscale };
                // Activating side-by-side is not enough on its own; the depth map file must exist
                // too.
                config.SbsConversionConfig.IsActive = true;
                config.SbsConversionConfig.DepthMapImagePath = depthMap;

                var result = new ConfiguredImageConverter().Convert(TestImages.Make(40, 2, (20, 0, 255)), config).Single();

                // source, depth map, side-by-side, grey, red
                Assert.Equal(5, result.ConversionSteps.Count);
                // The side-by-side result puts two 40-pixel views next to each other.
                Assert.Equal(80, result.ConvertedBitmap.Bitmap.Width);

                config.SbsConversionConfig.DepthMapImagePath = folder.File("missing.bmp");
                // With a missing depth map the depth and side-by-side steps are dropped and the
                // usual three steps remain.
                Assert.Equal(3, new ConfiguredImageConverter().Convert(TestImages.Make(40, 2), config).Single().ConversionSteps.Count);
            }
        }

        [Fact]
        public void GifFrames_AreConvertedOneByOneWithDelayAndSharedGuid()
        {
            using (var folder = new TempFolder())
            {
                // Frame 0 is all palette index 0 with delay 40, and frame 1 is all index 1 with
                // delay 8.
                var gif = TestImages.SaveGif(folder.File("anim.gif"), 8, 8, false, (new int[64], 40), (Enumerable.Repeat(1, 64).ToArray(), 8));

                // Converting the loaded GIF yields one result per frame.
                var results = new ConfiguredImageConverter().Convert(ImageUtil.GetBitmapWithoutLock(gif), new ImageConversionConfig());

                Assert.Equal(2, results.Length);
                // Delays in hundredths are divided by four: 40 gives 10 and 8 gives 2.
                Assert.Equal(new int?[] { 10, 2 }, results.Select(x => x.ConvertedBitmap.Delay));
                Assert.Equal(new int?[] { 0, 1 }, results.Select(x => x.ConvertedBitmap.Index));
                // All frames of one source share a single Guid, which ties them together.
                Assert.Single(results.Select(x => x.ConvertedBitmap.Guid).Distinct());
                Assert.Equal(0, results[0].ConvertedBitmap.Bitmap.GetPixel(3, 3).R);
                Assert.Equal(255, results[1].ConvertedBitmap.Bitmap.GetPixel(3, 3).R);
            }
        }

        [Fact]
        public void ImageConfig_IsWrittenWhenMissingAndReadBack()
        {
            using (var folder = new TempFolder())
            {
                var image = TestImages.Save(TestImages.Make(8, 8), folder.File("pic.png"));

                // Loading an image that has no config writes pic.xml using the converter type
                // given here.
                var config = new ImageConfigLoader().Load(image, ImageConverterType.Histogram);
                Assert.True(File.Exists(folder.File("pic.xml")));
                Assert.Equal(ImageConverterType.Histogram, config.ConverterType);

                config.CharSetGeneratorType = CharSetGeneratorType.OneBigCharset;
                config.GreyscaleConfig.Threshold2 = 99;
                new ImageConfigSaver().Save(config, image);
                var loaded = new ImageConfigLoader().Load(image);

                Assert.Equal(CharSetGeneratorType.OneBigCharset, loaded.CharSetGeneratorType);
                Assert.Equal(99, loaded.GreyscaleConfig.Threshold2);
                // Depth keeps its default of 12 through the save and the reload.
                Assert.Equal(12, loaded.SbsConversionConfig.Depth);
            }
        }

        [Fact]
        public void DirectoryDiscovery_MirrorsResourceFoldersUnderGenerated()
        {
            var discovery = new DirectoryDiscovery();
            var project = Path.Combine("p", "game");
            var input = Path.Combine(project, "resources", "images", "level1");

            // The part of the input path below resources is repeated below generated.
            Assert.Equal(Path.Combine(project, "generated", "images", "level1"), discovery.GetGeneratedOutputDirectory(project, input));
            Assert.Equal(Path.Combine(project, "resources", "fonts"), discovery.GetResourceFontRootDirectory(project));
            Assert.Equal(Path.Combine(project, "generated", "images"), discovery.GetGeneratedImageRootDirectory(project));
        }
    }
}
