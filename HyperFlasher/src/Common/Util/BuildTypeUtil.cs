/*
 * Reads the build mode and a boolean switch from the application's appSettings on every call, and
 * turns the mode into a title suffix.
 */
using System;
using System.Configuration;
using HyperFlasher.Common.Constants;

namespace HyperFlasher.Common.Util
{
    class BuildTypeUtil
    {
        public static BuildType GetCurrentBuildType()
        {
            var modeString = ConfigurationManager.AppSettings["mode"];

            // Enum.Parse throws if the mode setting is missing or names no BuildType member.
            return (BuildType)Enum.Parse(typeof(BuildType), modeString);
        }

        public static bool IsAdmin()
        {
            var adminModeString = ConfigurationManager.AppSettings["EnableUnsafeMemoryAccess"];

            // bool.Parse accepts only "true" or "false" and throws on anything else, including an
            // absent key.
            return bool.Parse(adminModeString);
        }

        public static string GetVersionPostfix()
        {
            var postfix = "";

            if (GetCurrentBuildType() == BuildType.Default)
            {
                postfix = " - PROTOTYPE EDITION ";
            }
            else if (GetCurrentBuildType() == BuildType.BlackWhiteRed)
            {
                postfix = " - BWR EDITION ";
            }

            return postfix;
        }
    }
}
