/*
 * Helpers shared by charset exporters that build C source fragments for one charset: an include of
 * its own header, its data as a u16 array, and a size constant.
 */
using ImageConverter.Converter.CharSetConverters.Result;

namespace ImageConverter.Exporter
{
    internal abstract class BaseCharSetExporter
    {
        protected string GetHeaderIncludeData(BaseCharSet charSet)
        {
            return $"#include \"{charSet.Name}.h\"\n";
        }

        protected string GetCharSetData(BaseCharSet charSet)
        {
            return ExportUtil.GetBinaryData(charSet.Name, charSet.Data);
        }

        protected string GetSizeData(BaseCharSet charSet)
        {
            // Data.Length counts u16 elements, not bytes. A charset with 512 values gives "_size =
            // 512".
            return $"const u16 {charSet.Name}_size = {charSet.Data.Length};\n\n";
        }
    }
}
