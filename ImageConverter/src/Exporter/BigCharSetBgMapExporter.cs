/*
 * BgMap exporter that also emits load and unload C functions for each map. These call bfc_
 * routines with the shared charset_bfc. The static name builders are internal so
 * BigCharsetAnimationExporter can produce calls to the same functions. The full signatures serve
 * both as header prototypes and as definitions. The Basic variants give the bare function name for
 * call sites.
 */
namespace ImageConverter.Exporter
{
    internal class BigCharSetBgMapExporter : BgMapExporter
    {
        protected override string AddHeaderLoadFunctions(string bgMapName)
        {
            // These prototypes reuse the exact signature strings of the definitions below, so the
            // header and the code cannot drift apart.
            string data = $"\nvoid {GetLoadToWorldFunctionName(bgMapName)};\n";
            data += $"\nvoid {GetLoadToWorldsFunctionName(bgMapName)};\n";
            data += $"void {GetUnloadFunctionName(bgMapName)};\n\n";
            return data;
        }

        protected override string GetLoadFunctions(string bgMapName)
        {
            string data = $"void {GetLoadToWorldFunctionName(bgMapName)}{{\n";
            // charset_bfc comes from the extra include added in GetHeaderIncludeData.
            data += $"\tbfc_loadNormalImage(charset_bfc, {bgMapName}, bgMap, {bgMapName}_width, {bgMapName}_height, world);\n";
            data += "}\n\n";
            // The LoadToWorlds variant passes separate left and right worlds to bfc_loadSbsImage.
            data += $"void {GetLoadToWorldsFunctionName(bgMapName)}{{\n";
            data +=
                $"\tbfc_loadSbsImage(charset_bfc, {bgMapName}, bgMap, {bgMapName}_width, {bgMapName}_height, worldLeft, worldRight);\n";
            data += "}\n\n";

            data += $"void {GetUnloadFunctionName(bgMapName)}{{\n";
            data += $"\tbfc_unloadImage({bgMapName}, {bgMapName}_width, {bgMapName}_height);\n";
            data += "}\n\n";
            return data;
        }

        protected override string GetHeaderIncludeData(string bgMapName)
        {
            // charset_bfc.h is included before the map's own header, because the generated
            // functions refer to charset_bfc.
            string data = "#include \"charset_bfc.h\"\n";
            data += base.GetHeaderIncludeData(bgMapName);
            return data;
        }

        internal static string GetUnloadFunctionName(string bgMapName)
        {
            // For "frame0" this gives "frame0Unload()", used both as a prototype and as a call.
            return $"{bgMapName}Unload()";
        }

        internal static string GetLoadToWorldFunctionName(string bgMapName)
        {
            // For "frame0" this gives "frame0LoadToWorld(u8 bgMap, u8 world)".
            return $"{GetLoadToWorldBasicFunctionName(bgMapName)}(u8 bgMap, u8 world)";
        }

        internal static string GetLoadToWorldsFunctionName(string bgMapName)
        {
            return $"{GetLoadToWorldsBasicFunctionName(bgMapName)}(u8 bgMap, u8 worldLeft, u8 worldRight)";
        }

        internal static string GetLoadToWorldBasicFunctionName(string bgMapName)
        {
            return $"{bgMapName}LoadToWorld";
        }

        internal static string GetLoadToWorldsBasicFunctionName(string bgMapName)
        {
            return $"{bgMapName}LoadToWorlds";
        }
    }
}
