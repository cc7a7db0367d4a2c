namespace HyperFlasher.Properties
{
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the strings in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new ResourceManager("HyperFlasher.Properties.Resources", typeof(Resources).Assembly));

        internal static string Text_Status => ResourceManager.GetString("Text_Status");

        internal static string Text_Version => ResourceManager.GetString("Text_Version");

        internal static string Text_SearchingForHyperFlash => ResourceManager.GetString("Text_SearchingForHyperFlash");

        internal static string Text_FoundHyperflash => ResourceManager.GetString("Text_FoundHyperflash");

        internal static string Text_NoHyperFlashFound => ResourceManager.GetString("Text_NoHyperFlashFound");

        internal static string Text_HyperFlashIsUpToDate => ResourceManager.GetString("Text_HyperFlashIsUpToDate");

        internal static string Text_NewFirmwareVersionAvailable => ResourceManager.GetString("Text_NewFirmwareVersionAvailable");

        internal static string Text_DownloadingUpdate => ResourceManager.GetString("Text_DownloadingUpdate");

        internal static string Text_InitializingUpdate => ResourceManager.GetString("Text_InitializingUpdate");

        internal static string Text_UpdatingFirmware => ResourceManager.GetString("Text_UpdatingFirmware");

        internal static string Text_VerifiyingUpdate => ResourceManager.GetString("Text_VerifiyingUpdate");

        internal static string Text_UpdateSuccessful => ResourceManager.GetString("Text_UpdateSuccessful");

        internal static string Text_UpdateFailed => ResourceManager.GetString("Text_UpdateFailed");

        internal static string Text_CheckingForUpdates => ResourceManager.GetString("Text_CheckingForUpdates");

        internal static string Text_NewVersionAvailable => ResourceManager.GetString("Text_NewVersionAvailable");

        internal static string Text_NoUpdateAvailable => ResourceManager.GetString("Text_NoUpdateAvailable");

        internal static string Text_ImportLabel => ResourceManager.GetString("Text_ImportLabel");

        internal static string Text_ConvertToLabel => ResourceManager.GetString("Text_ConvertToLabel");

        internal static string Text_ImportIcon => ResourceManager.GetString("Text_ImportIcon");

        internal static string Text_ConvertToIcon => ResourceManager.GetString("Text_ConvertToIcon");

        internal static string Text_PaddingMode1 => ResourceManager.GetString("Text_PaddingMode1");

        internal static string Text_PaddingMode2 => ResourceManager.GetString("Text_PaddingMode2");

        internal static string Text_PaddingMode3 => ResourceManager.GetString("Text_PaddingMode3");

        internal static string Text_Recommended => ResourceManager.GetString("Text_Recommended");

        internal static string Text_SdContainsFilesWarning => ResourceManager.GetString("Text_SdContainsFilesWarning");

        internal static string Text_Patreon => ResourceManager.GetString("Text_Patreon");

        internal static string Text_HF32Info => ResourceManager.GetString("Text_HF32Info");
    }
}
