/*
 * Writes a converted character set out as a C code file and a matching header, both named after
 * the set. Export writes the code file first, then the header. The code file joins the include,
 * size, data and load-function sections in that order. The load function sets the font type, which
 * is taken from the output directory path, and copies the character data so that it ends at offset
 * 16384. The load-function signature is built in one place and used as both the header declaration
 * and the code definition.
 */
using System.Text;
using ImageConverter.Converter.CharSetConverters.Result;
using VbCommon;

namespace ImageConverter.Exporter
{
    internal class FontCharSetExporter : BaseCharSetExporter
    {
        public void Export(OnlyCharSet charSet, string outputDirectory)
        {
            ExportCodeFile(charSet, outputDirectory);
            ExportHeaderFile(charSet, outputDirectory);
        }

        private void ExportHeaderFile(OnlyCharSet charSet, string outputDirectory)
        {
            string data = GetHeaderFileData(charSet);

            HeaderFileUtil.WriteHeaderFile(data, charSet.Name, outputDirectory);
        }

        private string GetHeaderFileData(OnlyCharSet charSet)
        {
            string data = string.Empty;

            data += $"extern const u16 {charSet.Name}_size;\n";
            data += $"extern const u16 {charSet.Name}[];\n\n";
            // The same signature string is used as the definition in the code file, so the header
            // prototype always matches it.
            data += $"{GetLoadFontMethodName(charSet)};\n";

            return ExportUtil.AddGuard(charSet.Name, data);
        }

        private void ExportCodeFile(OnlyCharSet charSet, string outputDirectory)
        {
            string fontType = GetFontType(outputDirectory);
            string data = GetCodeFileData(charSet, fontType);

            CodeFileUtil.WriteCodeFile(data, charSet.Name, outputDirectory);
        }

        private string GetFontType(string outputDirectory)
        {
            // Default used when the path contains none of the four markers below.
            string fontType = "TEXT_FONTTYPE_8X8_UPPER";

            // Checks run in the order shown and the first match wins. For example,
            // ".../8x16_full/out" matches only the fourth check and gives TEXT_FONTTYPE_8X16_FULL.
            if (outputDirectory.Contains("8x8_upper"))
            {
                fontType = "TEXT_FONTTYPE_8X8_UPPER";
            }
            else if (outputDirectory.Contains("8x8_full"))
            {
                fontType = "TEXT_FONTTYPE_8X8_FULL";
            }
            else if (outputDirectory.Contains("8x16_upper"))
            {
                fontType = "TEXT_FONTTYPE_8X16_UPPER";
            }
            else if (outputDirectory.Contains("8x16_full"))
            {
                fontType = "TEXT_FONTTYPE_8X16_FULL";
            }

            return fontType;
        }

        private string GetCodeFileData(OnlyCharSet charSet, string fontType)
        {
            return string.Empty +
                   GetHeaderIncludeData(charSet) +
                   GetSizeData(charSet) +
                   GetCharSetData(charSet) +
                   GetLoadFunctions(charSet, fontType);
        }

        private static string GetLoadFunctions(OnlyCharSet charSet, string fontType)
        {
            var sb = new StringBuilder();
            // A null set produces an empty load-function section instead of failing here.
            if (charSet != null)
            {
                sb.Append($"{GetLoadFontMethodName(charSet)} {{\n");
                sb.Append($"\ttext_fontType = {fontType};\n");
                // The offset places the data so that its end falls at 16384. For example, a
                // Data.Length of 1024 gives 15360.
                sb.Append($"\timg_copyCharSetToOffset({charSet.Name}, {charSet.Name}_size, {16384 - charSet.Data.Length});\n");
                sb.Append("}\n\n");
            }
            return sb.ToString();
        }

        private static string GetLoadFontMethodName(OnlyCharSet charSet)
        {
            return "void font_load_" + charSet.Name + "()";
        }
    }
}
