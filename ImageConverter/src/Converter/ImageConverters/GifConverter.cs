/*
 * Moves animated images between System.Drawing bitmaps and GIF files. GetFrames walks every frame
 * of a source bitmap, copies each one and gives it a scaled delay. ConvertFramesToGifBitmapImage
 * writes each frame as its own GIF into a temp directory beside the assembly, then runs gifsicle
 * there to join the frames into one animated GIF, and loads that GIF as a WPF BitmapImage. The
 * temp directory is wiped and recreated on every conversion, so only the latest output is kept
 * there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using ImageConverter.Converter.ImageConverters.Result;
using Microsoft.Win32;
using VbCommon;

namespace ImageConverter.Converter.ImageConverters
{
    public class GifConverter
    {
        /// <summary>
        /// This is a relative path, so the check and the launch resolve it against the process's
        /// current directory rather than the assembly directory.
        /// </summary>
        const string GifsiclePath = @".\ThirdParty\gifsicle\gifsicle.exe";
        const string TempDirectoryName = "temp";

        public ImageFrame[] GetFrames(System.Drawing.Bitmap sourceImage)
        {
            int frameCount = ImageUtil.GetFrameCount(sourceImage);
            ImageFrame[] frames = new ImageFrame[frameCount];
            // One id is shared by all frames from the same call, which ties them to one source
            // image.
            Guid uniqueId = Guid.NewGuid();
            for (int i = 0; i < frameCount; i++)
            {
                ImageUtil.SelectActiveFrame(sourceImage, i);
                // Copied while frame i is selected, so each ImageFrame keeps its own bitmap
                // instead of the source, which is reselected on every pass. Mono's Clone() would
                // copy all frames and fall back to frame 0, so the selected frame is drawn instead.
                System.Drawing.Bitmap cloned = new System.Drawing.Bitmap(sourceImage);
                // Integer arithmetic truncates the result: a frame delay of 20 gives 200 / 40 = 5,
                // and any delay below 4 becomes 0.
                int delay = ImageUtil.GetFrameDelay(sourceImage, i) * 10 / 40;
                frames[i] = new ImageFrame(i, cloned, delay, uniqueId.ToString());
            }

            return frames;
        }

        public BitmapImage ConvertFramesToGifBitmapImage(ImageFrame[] frames, string inputName)
        {
            string tempDirectory = GetTempDirectory();
            // If gifsicle is missing, no conversion takes place and the caller gets null.
            if (Directory.Exists(tempDirectory) && File.Exists(GifsiclePath))
            {
                // Both names get the suffix. For input "cat", the frames become "cat_output0.gif",
                // "cat_output1.gif" and so on, and the joined file is "cat_output.gif".
                string outputName = inputName = inputName + "_output";
                GenerateGifFileForEachFrame(frames, inputName, tempDirectory);
                StartGifGenerator(tempDirectory, frames, inputName, outputName);
                return GenerateBitmapImage(tempDirectory, outputName);
            }

            return null;
        }

        private BitmapImage GenerateBitmapImage(string tempDirectory, string outputName)
        {
            string outputFile = Path.Combine(tempDirectory, outputName + ".gif");
            return ImageUtil.GetBitmapImageFromPath(outputFile);
        }

        private string GetTempDirectory()
        {
            // Deleting the directory first means stale frame files from an earlier run cannot be
            // picked up by gifsicle.
            string tempDirectory = Path.Combine(FileUtil.GetAssemblyDirectory(), TempDirectoryName);
            if (Directory.Exists(tempDirectory))
            {
                Directory.Delete(tempDirectory, true);
            }
            
            Directory.CreateDirectory(tempDirectory);
            return tempDirectory;
        }

        private void GenerateGifFileForEachFrame(ImageFrame[] frames, string name, string targetDirectory)
        {
            foreach (ImageFrame frame in frames)
            {
                // These names must match the ones CreateGifGenerationParams passes to gifsicle,
                // which is why both use GetGifFrameFileName.
                string frameFileName = GetGifFrameFileName(name, frame);
                string framePath = Path.Combine(targetDirectory, frameFileName);
                ImageUtil.SaveBitmapAsGif(frame.Bitmap, framePath);
            }
        }

        private void StartGifGenerator(string tempDirectory, ImageFrame[] frames, string inputName,
            string outputName)
        {
            using (Process process = new Process())
            {
                process.StartInfo = CreateStartInfo(tempDirectory, frames, inputName, outputName);
                process.Start();
                // ReadToEnd returns only when gifsicle closes the stream. The errors are read at the
                // same time, so a full error pipe cannot stall gifsicle while its output is read.
                Task<string> errors = process.StandardError.ReadToEndAsync();
                PrintProcessOutput(process);
                PrintProcessErrors(errors.Result);
                // This waits until gifsicle has finished, so the output GIF is complete before
                // GenerateBitmapImage reads it.
                process.WaitForExit();
            }
        }

        string CreateGifGenerationParams(ImageFrame[] frames, string inputName, string outputName)
        {
            // Each frame adds its delay and file name in order. Two frames with delays 5 and 3
            // under "cat_output" give: -d 5 "cat_output0.gif" -d 3 "cat_output1.gif" -o
            // "cat_output.gif".
            string value = string.Empty;
            foreach (ImageFrame frame in frames)
            {
                string frameFileName = GetGifFrameFileName(inputName, frame);
                value += $" -d {frame.Delay} \"{frameFileName}\"";
            }

            return value + $" -o \"{outputName}.gif\"";
        }

        private static string GetGifFrameFileName(string name, ImageFrame frame)
        {
            return $"{name}{frame.Index}.gif";
        }

        private static void PrintProcessErrors(string errors)
        {
            if (!string.IsNullOrWhiteSpace(errors))
            {
                Console.WriteLine(errors);
            }
        }

        private static void PrintProcessOutput(Process process)
        {
            string output = process.StandardOutput.ReadToEnd();
            if (!string.IsNullOrWhiteSpace(output))
            {
                Console.WriteLine(output);
            }
        }

        private ProcessStartInfo CreateStartInfo(string tempDirectory, ImageFrame[] frames, string inputName,
            string outputName)
        {
            string arguments = CreateGifGenerationParams(frames, inputName, outputName);
            Console.WriteLine(arguments);
            // The file names in the arguments have no directory, so WorkingDirectory must be the
            // temp directory where the frames were written. Both streams are redirected, which
            // needs UseShellExecute off.
            return new ProcessStartInfo()
            {
                FileName = GifsiclePath, Arguments = arguments,
                WindowStyle = ProcessWindowStyle.Hidden, WorkingDirectory = tempDirectory,
                RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false, CreateNoWindow = true
            };
        }
    }
}
