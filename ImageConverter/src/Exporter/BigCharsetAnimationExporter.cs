/*
 * Generates a C handleFrame function that plays an animation made of BgMaps. Each call advances a
 * global tick counter. When the counter reaches a frame's start tick, the previous frame's map is
 * unloaded and the current one is loaded, using the function names built by
 * BigCharSetBgMapExporter. The counter and a first-call flag are file-scope globals, so they keep
 * their values between calls. Dictionary keys are the map names of the frames, in playback order.
 */
using System.Collections.Generic;
using System.Linq;
using ImageConverter.Converter.ImageConverters.Result;
using VbCommon;

namespace ImageConverter.Exporter
{
    internal class BigCharsetAnimationExporter
    {
        public void Export(string outputDirectory, string name,
            Dictionary<string, ImageFrame> namedImageFrames)
        {
            string exportName = $"animation_{name}";
            // With zero or one frame there is nothing to animate, so no files are written.
            if (namedImageFrames.Count > 1)
            {
                CreateCodeFile(outputDirectory, exportName, namedImageFrames);
                CreateHeaderFile(outputDirectory, exportName);
            }
        }

        private void CreateHeaderFile(string outputDirectory, string name)
        {
            string headerFile = GetHeaderFileData(name);
            HeaderFileUtil.WriteHeaderFile(headerFile, name, outputDirectory);
        }

        private string GetHeaderFileData(string name)
        {
            // The check runs on the prefixed export name. When it contains "vader", the sbs
            // signature with worldLeft and worldRight is used.
            bool isSbsImage = name.Contains("vader");
            string data = $"extern void {GetHandleFrameFunction(name, isSbsImage)};\n";
            return ExportUtil.AddGuard(name, data);
        }


        private void CreateCodeFile(string outputDirectory, string name, Dictionary<string, ImageFrame> namedImageFrames)
        {
            string codeFile = GetCodeFileData(name, namedImageFrames);
            CodeFileUtil.WriteCodeFile(codeFile, name, outputDirectory);
        }

        private string GetCodeFileData(string name,
            Dictionary<string, ImageFrame> namedImageFrames)
        {
            bool isSbsImage = name.Contains("vader");
            // The generated file expects allImages.h one directory above its own location.
            string data = "#include \"../allImages.h\"\n";
            data += $"#include \"{name}.h\"\n\n";
            data += $"u32 {name}_counter = 0;\n";
            // The flag starts at 1 and is cleared after the first call.
            data += $"u8 {name}_first = 1;\n\n";

            data += $"void {GetHandleFrameFunction(name, isSbsImage)}{{\n";

            // Holds the start tick of each frame. With delays 3 and 2, frames start at 0 and 3,
            // and the counter wraps after reaching 4, so one cycle takes 5 calls.
            int counter = 0;
            for (int i = 0; i < namedImageFrames.Count; i++)
            {
                // Frame 0's predecessor is the last frame, so on wrap-around the final map is
                // unloaded before the first is loaded again.
                KeyValuePair<string, ImageFrame> prevFrame = i == 0
                    ? namedImageFrames.ElementAt(namedImageFrames.Count - 1)
                    : namedImageFrames.ElementAt(i - 1);
                KeyValuePair<string, ImageFrame> currentFrame = namedImageFrames.ElementAt(i);
                data += $"\t{(i == 0 ? "" : "else ")}if({name}_counter=={counter}){{\n";
                // On the very first call nothing is loaded yet, so only frame 0 is guarded by the
                // flag to skip the unload.
                data += "\t\t" + (i == 0 ? $"if ({name}_first == 0) " : "")
                        + BigCharSetBgMapExporter.GetUnloadFunctionName(prevFrame.Key) + ";\n";
                data += $"\t\t{GetLoadToWorldFunction(currentFrame, isSbsImage)};\n";
                data += "\t}\n";
                // A frame with no delay takes one tick.
                counter += currentFrame.Value.Delay.HasValue ? currentFrame.Value.Delay.GetValueOrDefault() : 1;
            }

            // The counter wraps after reaching the last tick, counter - 1. Max keeps the bound at
            // 0 when every delay is zero.
            data += $"\tif({name}_counter!={System.Math.Max(counter - 1, 0)}){{\n";
            data += "\t\t" + $"{name}_counter++;\n";
            data += "\t" + "} else {\n";
            data += "\t\t" + $"{name}_counter=0;\n";
            data += "\t" + "}\n";
            // This is cleared on every call after the checks run, so frame 0's unload takes effect
            // from the second cycle onward.
            data += $"\t{name}_first = 0;\n";
            data += "}\n";
            return data;
        }

        private static string GetHandleFrameFunction(string name, bool isSbs)
        {
            if (!isSbs)
            {
                // The signature chosen here must match the calls that GetLoadToWorldFunction
                // emits: one world, or a left and right world.
                return $"{name}_handleFrame(u8 bgMap, u8 world)";
            }

            return $"{name}_handleFrame(u8 bgMap, u8 worldLeft, u8 worldRight)";
        }

        private static string GetLoadToWorldFunction(KeyValuePair<string, ImageFrame> currentFrame,
            bool isSbs)
        {
            if (!isSbs)
            {
                return $"{BigCharSetBgMapExporter.GetLoadToWorldBasicFunctionName(currentFrame.Key)}(bgMap, world)";
            }

            return
                $"{BigCharSetBgMapExporter.GetLoadToWorldsBasicFunctionName(currentFrame.Key)}(bgMap, worldLeft, worldRight)";
        }
    }
}
