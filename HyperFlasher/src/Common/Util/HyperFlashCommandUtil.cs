namespace HyperFlasher.Common.Util
{
    public class HyperFlashCommandUtil
    {
        /// <summary>
        /// Example: "&lt;DIR_/&gt;" gives "DIR_".
        /// </summary>
        public static string RemoveTags(string command)
        {
            return command.Replace("/>", "").Replace("<", "").Replace(">", "");
        }
    }
}
