using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using HyperFlasher.Common.Constants;
using HyperFlasher.Common.Handler;
using HyperFlasher.Common.Model;
using HyperFlasher.Config.Service;

namespace HyperFlasher.Common.Service
{
    /// <summary>
    /// Looks for the device on a worker thread: the last used port first, then every serial port.
    /// A port answers FirmwareInfo with a reply naming the device and its "major.minor" version.
    /// </summary>
    public class HyperFlashDiscoveryService
    {
        private const int ReplyTimeoutMilliseconds = 2000;
        private static readonly Regex VersionPattern = new Regex(@"(\d+)\.(\d+)");

        private readonly IHyperFlashDiscoveryHandler _discoveryHandler;
        private readonly ConfigurationService _configurationService;
        private ILogOutputHandler _logOutputHandler;

        public string HyperFlashComPort { get; private set; }
        public string HyperFlashVersion { get; private set; }

        public HyperFlashDiscoveryService(IHyperFlashDiscoveryHandler discoveryHandler)
        {
            _discoveryHandler = discoveryHandler;
            _configurationService = new ConfigurationService();
        }

        public void SetLogHandler(ILogOutputHandler logOutputHandler)
        {
            _logOutputHandler = logOutputHandler;
        }

        public void StartDiscovery()
        {
            HyperFlashComPort = null;
            HyperFlashVersion = null;
            new Thread(Discover) { IsBackground = true }.Start();
        }

        private void Discover()
        {
            foreach (var comPort in GetPortsToTry())
            {
                var version = RequestVersion(comPort);
                if (version != null)
                {
                    HyperFlashComPort = comPort;
                    HyperFlashVersion = version;
                    _configurationService.UpdateLastUsedComPort(comPort);
                    _discoveryHandler.OnHyperFlashFound(comPort);
                    return;
                }
            }

            _discoveryHandler.OnHyperFlashNotFound();
        }

        private IEnumerable<string> GetPortsToTry()
        {
            var lastUsedComPort = _configurationService.GetLastUsedComPort();
            var ports = SerialPort.GetPortNames().ToList();
            if (lastUsedComPort != null && ports.Remove(lastUsedComPort))
            {
                ports.Insert(0, lastUsedComPort);
            }

            return ports;
        }

        private string RequestVersion(string comPort)
        {
            Log("Trying " + comPort);
            try
            {
                using (var serialPort = new SerialPort(comPort, SerialConnectionService.BaudRate))
                {
                    serialPort.Open();
                    serialPort.DiscardInBuffer();
                    serialPort.Write(HyperFlashCommands.FirmwareInfo);

                    var reply = string.Empty;
                    var deadline = DateTime.Now.AddMilliseconds(ReplyTimeoutMilliseconds);
                    string version = null;
                    while (version == null && DateTime.Now < deadline)
                    {
                        Thread.Sleep(50);
                        reply += serialPort.ReadExisting();
                        version = GetVersionFromReply(reply);
                    }

                    Log(reply.Trim());
                    return version;
                }
            }
            catch (Exception exception)
            {
                Log(comPort + ": " + exception.Message, LogType.Warning);
                return null;
            }
        }

        /// <summary>
        /// Example: "HyperFlash32 firmware 2.15" gives "2.15"; a reply without the device name
        /// gives null.
        /// </summary>
        private static string GetVersionFromReply(string reply)
        {
            var nameIndex = reply.IndexOf("HyperFlash", StringComparison.OrdinalIgnoreCase);
            if (nameIndex < 0)
            {
                return null;
            }

            var match = VersionPattern.Match(reply, nameIndex + "HyperFlash".Length);
            return match.Success ? match.Value : null;
        }

        private void Log(string text, LogType logType = LogType.None)
        {
            Application.Current?.Dispatcher.BeginInvoke(new Action(() => _logOutputHandler?.LogLine(text, logType)));
        }
    }
}
