/*
 * Writes a .c and .h pair for each BgMap, both named after the map. The code file holds an include
 * of its own header, width and height constants, and the map data as a u16 array, followed by
 * optional load functions. The header declares these as extern and is wrapped in an include guard.
 * The two virtual hooks, GetLoadFunctions and AddHeaderLoadFunctions, return nothing here. A
 * subclass that overrides one should override the other too, so that definitions and prototypes
 * match.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ImageConverter.Converter.CharSetConverters.Result;
using VbCommon;

namespace ImageConverter.Exporter
{
    internal class BgMapExporter
    {
        internal void Export(IList<BgMap> bgMaps, string outputDirectory)
        {
            // Each map is handled on its own: the code file is written first, then the header.
            foreach (BgMap bgMap in bgMaps)
            {
                CreateCodeFile(outputDirectory, bgMap);
                CreateHeaderFile(outputDirectory, bgMap);
            }
        }


        private void CreateHeaderFile(string outputDirectory, BgMap bgMap)
        {
            string headerFile = GetHeaderFileData(bgMap);
            HeaderFileUtil.WriteHeaderFile(headerFile, bgMap.Name, outputDirectory);
        }

        private string GetHeaderFileData(BgMap bgMap)
        {
            string data = $"extern const u16 {bgMap.Name}_width;\n";
            data += $"extern const u16 {bgMap.Name}_height;\n";
            data += $"extern const u16 {bgMap.Name}[];\n";
            // Load-function prototypes go inside the guard, after the extern data declarations.
            data += AddHeaderLoadFunctions(bgMap.Name);

            return ExportUtil.AddGuard(bgMap.Name, data);
        }

        protected virtual string AddHeaderLoadFunctions(string bgMapName)
        {
            return string.Empty;
        }

        private void CreateCodeFile(string outputDirectory, BgMap bgMap)
        {
            string codeFileString = GetCodeFileData(bgMap);
            CodeFileUtil.WriteCodeFile(codeFileString, bgMap.Name, outputDirectory);
        }

        private string GetCodeFileData(BgMap bgMap)
        {
            string data = "";
            // This call is virtual, so a subclass can add includes ahead of the map's own header.
            data += GetHeaderIncludeData(bgMap.Name);
            data += GetWidthHeightData(bgMap);
            data += GetBgMapData(bgMap);
            data += GetLoadFunctions(bgMap.Name);
            return data;
        }

        protected virtual string GetLoadFunctions(string bgMapName)
        {
            return string.Empty;
        }

        /// <summary>
        /// The default include is followed by a blank line that separates it from the constants.
        /// </summary>
        protected virtual string GetHeaderIncludeData(string name)
        {
            return $"#include \"{name}.h\"\n\n";
        }


        private string GetWidthHeightData(BgMap bgMap)
        {
            // For a map named "title" with width 48, this emits "const u16 title_width = 48;".
            string data = $"const u16 {bgMap.Name}_width = {bgMap.Width};\n";
            data += $"const u16 {bgMap.Name}_height = {bgMap.Height};\n";
            return data + "\n";
        }

        private string GetBgMapData(BgMap bgMap)
        {
            return ExportUtil.GetBinaryData(bgMap.Name, bgMap.Data);
        }
    }
}
