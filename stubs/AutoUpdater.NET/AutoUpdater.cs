// Stand-in for Autoupdater.NET.Official (not served by NuGet here), with the members that
// UpdateApplicationWindow calls. Start reads the update XML at the URL (<item><version/><url/></item>),
// compares its version with the running program's and raises CheckForUpdateEvent on the caller's
// synchronization context; DownloadUpdate fetches the installer and starts it.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public static class AutoUpdater
    {
        public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

        public static bool Synchronous { get; set; }
        public static bool Mandatory { get; set; }
        public static bool ShowRemindLaterButton { get; set; }
        public static bool ShowSkipButton { get; set; }

        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        public static void Start(string appCast)
        {
            var context = SynchronizationContext.Current;
            if (Synchronous || context == null)
            {
                CheckForUpdateEvent?.Invoke(CheckForUpdate(appCast));
                return;
            }

            ThreadPool.QueueUserWorkItem(_ =>
            {
                var args = CheckForUpdate(appCast);
                context.Post(state => CheckForUpdateEvent?.Invoke(args), null);
            });
        }

        /// <summary>
        /// A feed that cannot be read or parsed reports no update, with the failure in Error.
        /// </summary>
        private static UpdateInfoEventArgs CheckForUpdate(string appCast)
        {
            var installed = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
            var args = new UpdateInfoEventArgs { InstalledVersion = installed };
            try
            {
                string xml;
                using (var client = new WebClient())
                {
                    xml = client.DownloadString(appCast);
                }

                var item = XDocument.Parse(xml).Root;
                args.CurrentVersion = new Version(item.Element("version").Value.Trim());
                args.DownloadURL = item.Element("url").Value.Trim();
                args.IsUpdateAvailable = args.CurrentVersion > installed;
            }
            catch (Exception e)
            {
                args.Error = e;
                args.IsUpdateAvailable = false;
            }

            return args;
        }

        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            var fileName = Path.GetFileName(new Uri(args.DownloadURL).LocalPath);
            var installerPath = Path.Combine(Path.GetTempPath(), string.IsNullOrEmpty(fileName) ? "update.exe" : fileName);
            using (var client = new WebClient())
            {
                client.DownloadFile(args.DownloadURL, installerPath);
            }

            Process.Start(new ProcessStartInfo(installerPath) { UseShellExecute = true });
            return true;
        }
    }

    public class UpdateInfoEventArgs : EventArgs
    {
        public bool IsUpdateAvailable { get; set; }
        public Version CurrentVersion { get; set; }
        public Version InstalledVersion { get; set; }
        public Exception Error { get; set; }
        internal string DownloadURL { get; set; }
    }
}
