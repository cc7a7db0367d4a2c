/*
 * Writes a .c and .h pair for an OnlyCharSet. The code file holds width, height and size
 * constants, the data as a u16 array, and three void load functions that pass these values to
 * img_loadSimpleCharSet routines. These routines target char memory, a BgMap, or a BgMap shown in
 * a world. The header declares the data as extern and gives the prototypes, using the same
 * signature helpers as the definitions so both stay in step. The code file is written before the
 * header.
 */
using ImageConverter.Converter.CharSetConverters.Result;
using VbCommon;

namespace ImageConverter.Exporter
{
    internal class OnlyCharSetExporter : BaseCharSetExporter
    {
        public void Export(OnlyCharSet charSet, string outputDirectory)
        {
            ExportCodeFile(charSet, outputDirectory);
            ExportHeaderFile(charSet, outputDirectory);
        }

        private void ExportHeaderFile(OnlyCharSet charSet, string outputDirectory)
        {
            string headerFile = GetHeaderFileData(charSet);
            HeaderFileUtil.WriteHeaderFile(headerFile, charSet.Name, outputDirectory);
        }

        private string GetHeaderFileData(OnlyCharSet charSet)
        {
            string data = string.Empty;
            data += $"extern const u16 {charSet.Name}_size;\n";
            data += $"extern const u16 {charSet.Name}_width;\n";
            data += $"extern const u16 {charSet.Name}_height;\n";
            data += $"extern const u16 {charSet.Name}[];\n\n";
            // These are the same signature strings that start the definitions in GetLoadFunctions.
            data += $"{GetLoadCharSetToWorldMethodName(charSet)};\n";
            data += $"{GetLoadCharSetToBgMapMethodName(charSet)};\n";
            data += $"{GetLoadCharSetToCharMemMethodName(charSet)};\n";

            return ExportUtil.AddGuard(charSet.Name, data);
        }

        private void ExportCodeFile(OnlyCharSet charSet, string outputDirectory)
        {
            string content = GetCodeFileData(charSet);
            CodeFileUtil.WriteCodeFile(content, charSet.Name, outputDirectory);
        }

        private string GetCodeFileData(OnlyCharSet charSet)
        {
            string data = string.Empty;
            // The code file includes its own header, so its definitions are checked against the
            // extern declarations.
            data += GetHeaderIncludeData(charSet);
            data += GetCharSetWidthHeightData(charSet);
            // The size constant is the element count, and it is passed as the length to every load
            // routine.
            data += GetSizeData(charSet);
            data += GetCharSetData(charSet);
            data += GetLoadFunctions(charSet);
            return data;
        }


        private static string GetLoadFunctions(OnlyCharSet charSet)
        {
            string data = "";
            if (charSet != null)
            {
                // Each routine receives the array together with its _size constant. The BgMap and
                // world variants also receive _width and _height.
                data += $"{GetLoadCharSetToCharMemMethodName(charSet)}{{\n";
                data += $"\timg_loadSimpleCharSetToCharMem({charSet.Name}, {charSet.Name}_size, charMemOffset);\n";
                data += "}\n\n";
                data += $"{GetLoadCharSetToBgMapMethodName(charSet)}{{\n";
                data +=
                    $"\timg_loadSimpleCharSetToBgMap({charSet.Name}, {charSet.Name}_size, {charSet.Name}_width, {charSet.Name}_height, bgMap);\n";
                data += "}\n\n";
                data += $"{GetLoadCharSetToWorldMethodName(charSet)} {{\n";
                data +=
                    $"\timg_loadSimpleCharSetToWorld({charSet.Name}, {charSet.Name}_size, {charSet.Name}_width, {charSet.Name}_height, bgMap, world);\n";
                data += "}\n\n";
            }

            return data;
        }

        private static string GetLoadCharSetToWorldMethodName(OnlyCharSet charSet)
        {
            // For a charset named "font" this gives "void img_load_font_ToWorld(u8 bgMap, u8
            // world)".
            return $"void img_load_{charSet.Name}_ToWorld(u8 bgMap, u8 world)";
        }

        private static string GetLoadCharSetToBgMapMethodName(OnlyCharSet charSet)
        {
            return $"void img_load_{charSet.Name}_ToBgMap(u8 bgMap)";
        }

        private static string GetLoadCharSetToCharMemMethodName(OnlyCharSet charSet)
        {
            // The caller chooses the char memory offset where loading begins.
            return $"void img_load_{charSet.Name}_ToCharMem(u16 charMemOffset)";
        }

        private string GetCharSetWidthHeightData(OnlyCharSet onlyCharSet)
        {
            string name = onlyCharSet.Name;
            string data = $"const u16 {name}_width = {onlyCharSet.Width};\n";
            data += $"const u16 {name}_height = {onlyCharSet.Height};\n";
            // No blank line is added here, because GetSizeData, which comes next, ends with one.
            return data;
        }
    }
}
