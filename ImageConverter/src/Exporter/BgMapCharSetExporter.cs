/*
 * Writes a C code file and a matching header for one char set together with the background maps
 * that use it. Both files are assembled as strings. The header declares the char set array and its
 * size and, when load functions are requested, their prototypes. The code file holds include
 * lines, one per BgMap among them, then the size, the char set data and the load function bodies.
 * The signature strings come from the same two helpers for both files, so a prototype and its
 * definition always match.
 */
using ImageConverter.Converter.CharSetConverters.Result;
using System.Collections.Generic;
using System.Linq;
using VbCommon;

namespace ImageConverter.Exporter
{
    class BgMapCharSetExporter : BaseCharSetExporter
    {
        public void Export(CharSetWithBgMaps charSet, string outputDirectory, bool exportLoadFunctions)
        {
            ExportCodeFile(charSet, outputDirectory, exportLoadFunctions);
            ExportHeaderFile(charSet, outputDirectory, exportLoadFunctions);
        }

        private void ExportHeaderFile(CharSetWithBgMaps charSet, string outputDirectory, bool exportLoadFunctions)
        {
            var data = GetHeaderFileData(charSet, exportLoadFunctions);

            HeaderFileUtil.WriteHeaderFile(data, charSet.Name, outputDirectory);
        }

        private string GetHeaderFileData(CharSetWithBgMaps charSet, bool exportLoadFunctions)
        {
            var data = string.Empty;
            data += "extern const u16 " + charSet.Name + "_size;\n";
            data += "extern const u16 " + charSet.Name + "[];\n\n";
            
            if (exportLoadFunctions)
            {
                // The prototypes reuse the signature strings that GetLoadFunctions puts before
                // each body, ending in a semicolon instead of an opening brace, so a declaration
                // and its definition cannot drift apart.
                data += GetLoadToBgMapMethod(charSet) + ";\n";
                data += GetLoadToBgMapAndWorldMethod(charSet) + ";\n";
            }

            return ExportUtil.AddGuard(charSet.Name, data);
        }

        private void ExportCodeFile(CharSetWithBgMaps charSet, string outputDirectory, bool exportLoadFunctions)
        {
            var data = GetCodeFileData(charSet, exportLoadFunctions);
            CodeFileUtil.WriteCodeFile(data, charSet.Name, outputDirectory);
        }

        private string GetCodeFileData(CharSetWithBgMaps charSet, bool exportLoadFunctions)
        {
            var data = "";
            data += GetHeaderIncludeData(charSet);
            data += GetBgMapHeaderIncludeData(charSet);
            // Includes come first, then size and data, and the load function bodies come last,
            // after the array they pass to img_copyCharSet.
            data += GetSizeData(charSet);
            data += GetCharSetData(charSet);
            data += GetLoadFunctions(charSet, exportLoadFunctions);

            return data;
        }

        private string GetBgMapHeaderIncludeData(CharSetWithBgMaps charSet)
        {
            // There is one include per BgMap so that the emitted load calls can see each map's
            // symbols; with no maps this yields only two blank lines.
            var includes = charSet.BgMaps.Select(x => "#include \"" + x.Name + ".h\"");
            return string.Join("\n", includes) + "\n\n";
        }

        private static string GetLoadFunctions(CharSetWithBgMaps charSet, bool exportLoadFunctions)
        {
            var data = "";

            if (exportLoadFunctions)
            {
                // For maps named a and b, this line becomes void img_load_X_ToBgMap(u8 a_bgMap, u8
                // b_bgMap) {, where X is the char set name. Each map then adds one load call
                // between the char set copy and the closing brace.
                data += GetLoadToBgMapMethod(charSet) + " {\n";
                data += "\timg_copyCharSet(" + charSet.Name + ", " + charSet.Name + "_size);\n";
                data += GetLoadBgMapDataToBgMapFunctions(charSet.BgMaps);
                data += "}\n\n";

                data += GetLoadToBgMapAndWorldMethod(charSet) + " {\n";
                data += "\timg_copyCharSet(" + charSet.Name + ", " + charSet.Name + "_size);\n";
                data += GetLoadBgMapDataToWorldFunctions(charSet.BgMaps);
                data += "}\n\n";
            }

            return data;
        }

        private static string GetLoadBgMapDataToBgMapFunctions(IList<BgMap> bgMaps)
        {
            var data = bgMaps.Select(x => "\timg_loadBgMapDataToBgMap(" + x.Name + ", " + x.Name + "_width, " + x.Name + "_height, " + x.Name + "_bgMap)" + ";");
            return string.Join("\n", data) + "\n";
        }

        private static string GetLoadBgMapDataToWorldFunctions(IList<BgMap> bgMaps)
        {
            var data = bgMaps.Select(x => "\timg_loadBgMapDataToWorld(" + x.Name + ", " + x.Name + "_width, " + x.Name + "_height, " + x.Name + "_bgMap, " + x.Name + "_world" + ")" + ";");
            return string.Join("\n", data) + "\n";
        }

        private static string GetLoadToBgMapMethod(CharSetWithBgMaps charSet)
        {
            var data = "void img_load_" + charSet.Name + "_ToBgMap(";
            data += GetBgMapParameters(charSet.BgMaps);
            data += ")";
            return data;
        }

        private static string GetLoadToBgMapAndWorldMethod(CharSetWithBgMaps charSet)
        {
            var data = "void img_load_" + charSet.Name + "_ToWorld(";
            data += GetBgMapAndWorldParameters(charSet.BgMaps);
            data += ")";
            return data;
        }

        private static string GetBgMapAndWorldParameters(IList<BgMap> bgMaps)
        {
            // Each map gets two parameters, in map order: for a and b the list is u8 a_bgMap, u8
            // a_world, u8 b_bgMap, u8 b_world. These match the arguments that the per-map ToWorld
            // load calls use.
            var variables = bgMaps.Select(x => "u8 " + x.Name + "_bgMap, u8 " + x.Name + "_world").ToList();
            return string.Join(", ", variables);
        }

        private static string GetBgMapParameters(IList<BgMap> bgMaps)
        {
            var variables = bgMaps.Select(x => "u8 " + x.Name + "_bgMap").ToList();
            return string.Join(", ", variables);
        }
    }
}
