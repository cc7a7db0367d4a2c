using VbCommon;

namespace ImageConverter.Exporter
{
    internal abstract class ExportUtil
    {
        /// <summary>
        /// Formats the binary data as a C u16 array, eight values per line
        /// </summary>
        /// <param name="name">the target name of the data</param>
        /// <param name="binaryData">the binary data</param>
        /// <returns>the binary data</returns>
        public static string GetBinaryData(string name, ushort[] binaryData)
        {
            string data = $"const u16 {name}[] = {{\n";
            int newLineCounter = 0;
            for (int i = 0; i < binaryData.Length; i++)
            {
                ushort binaryLetter = binaryData[i];
                // Pads to four hex digits, so 10 becomes 0x000A. A u16 never exceeds FFFF, so the
                // value never runs longer.
                data += "0x" + FillUp(binaryLetter.ToString("X")) + ",";
                // The counter runs 0 to 7, so a newline follows every eighth value and a space
                // follows the others. The last value keeps its trailing comma.
                data += GetSeparator(newLineCounter);
                newLineCounter = GetIncreasedNewLineCounter(newLineCounter);
            }

            data += "};\n\n";
            return data;
        }


        /// <summary>
        /// Wraps a string with a C Ifndef
        /// </summary>
        /// <param name="name">the target file name to avoid duplicate references</param>
        /// <param name="data">the string to wrap in</param>
        /// <returns>the wrapped string</returns>
        public static string AddGuard(string name, string data)
        {
            // Every image header passes "IMG" as the guard prefix.
            return HeaderFileUtil.AddGuard(name, "IMG", data);
        }


        private static string FillUp(string value)
        {
            while (value.Length < 4)
            {
                value = "0" + value;
            }

            return value;
        }

        private static string GetSeparator(int newLineCounter)
        {
            return (newLineCounter == 7 ? "\n" : " ");
        }

        private static int GetIncreasedNewLineCounter(int newLineCounter)
        {
            int returnValue = newLineCounter + 1;
            if (returnValue == 8)
            {
                returnValue = 0;
            }

            return returnValue;
        }
    }
}
