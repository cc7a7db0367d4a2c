/*
 * Downloads a firmware info XML from a URL chosen by build type, and on request a firmware zip,
 * into the tempFirmware folder using WebClient asynchronous downloads. Each completion callback is
 * queued onto the WPF dispatcher. There the info file is deserialized or the zip is extracted, and
 * the result or a failure is passed to the injected handler. GetLatestFirmwareVersion prepares the
 * folder, so it should run before DownloadFirmware. Both download paths share _targetFilePath with
 * their callbacks.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Windows;
using HyperFlasher.Common.Util;
using HyperFlasher.FirmwareManager.Handler;
using HyperFlasher.FirmwareManager.Serializer;

namespace HyperFlasher.FirmwareManager.Service
{
	internal class FirmwareDownloadService
	{
		private readonly FirmwareInfoDeserializer _firmwareInfoDeserializer;
		private readonly IFirmwareDownloadHandler _firmwareDownloadHandler;

		/// <summary>
		/// Set just before each download starts and read by the completion callbacks, so it holds
		/// the path of whichever download began last.
		/// </summary>
		private string _targetFilePath;
		
		private const string FirmwareInfoFileName = "firmwareinfo.xml";
		private const string FirmwareZipFileName = "firmwareinfo.zip";
		private const string FirmwareInfoUrlBwr = "https://firmware-releases.example/hf-firmware-bwr-info.xml";
		private const string FirmwareInfoUrlProto = "https://firmware-releases.example/hf-firmware-proto-info.xml";
		private const string FirmwareInfoUrlProd = "https://firmware-releases.example/hf-firmware-prod-info.xml";

		public FirmwareDownloadService(IFirmwareDownloadHandler firmwareDownloadHandler)
		{
			_firmwareDownloadHandler = firmwareDownloadHandler;
			_firmwareInfoDeserializer = new FirmwareInfoDeserializer();
		}

		public void GetLatestFirmwareVersion()
		{
			FileUtil.EnsureEmptyDirectoryExists("tempFirmware");
			GetOnlineFirmwareInfo();
		}

		private void GetOnlineFirmwareInfo()
		{
			var targetFilePath = Path.Combine("tempFirmware", FirmwareInfoFileName);
			DownloadFirmwareInfoFile(targetFilePath);
		}

		public void DownloadFirmware(string address)
		{
			var targetFilePath = Path.Combine("tempFirmware", FirmwareZipFileName);
			DownloadFirmwareFile(address, targetFilePath);
		}

		private void DownloadFirmwareFile(string sourceFilePath, string targetFilePath)
		{
			_targetFilePath = targetFilePath;
			// The Uri constructor throws UriFormatException for a relative or malformed address
			// before any download starts.
			Uri url = new Uri(sourceFilePath);
			using (WebClient client = new WebClient())
			{
				client.DownloadFileCompleted += Client_DownloadFirmwareFileCompleted;
				client.DownloadFileAsync(url, targetFilePath);
			}
		}

		private void DownloadFirmwareInfoFile(string targetFilePath)
		{
			_targetFilePath = targetFilePath;
			Uri url = GetUpdateAddress();
			using (WebClient client = new WebClient())
			{
				client.DownloadFileCompleted += Client_DownloadFirmwareInfoFileCompleted;
				client.DownloadFileAsync(url, targetFilePath);
			}
		}

		/// <summary>
		/// Prototype gives the proto URL and BlackWhiteRed gives the bwr URL; any other build type
		/// keeps the production URL.
		/// </summary>
		private static Uri GetUpdateAddress()
		{
			Uri url = new Uri(FirmwareInfoUrlProd);
			if (BuildTypeUtil.GetCurrentBuildType() == Common.Constants.BuildType.Prototype)
			{
				url = new Uri(FirmwareInfoUrlProto);
			}
			else if (BuildTypeUtil.GetCurrentBuildType() == Common.Constants.BuildType.BlackWhiteRed)
			{
				url = new Uri(FirmwareInfoUrlBwr);
			}

			return url;
		}

		private void Client_DownloadFirmwareFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			// If Application.Current is null, the action is never queued and the handler hears of
			// neither success nor failure.
			Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
			{
				if (e.Error == null)
				{
					// The folder that GetLatestFirmwareVersion emptied, where the zip was downloaded.
					var extractPath = Path.GetFullPath("tempFirmware");
					ZipFile.ExtractToDirectory(_targetFilePath, extractPath);
					// Only the top folder is searched and the extension match is case-sensitive,
					// so a file named fw.HEX, or one inside a subfolder, is missed and null is
					// passed on.
					var firmwareFilePath = Directory.GetFiles(extractPath).FirstOrDefault(x => Path.GetExtension(x) == ".hex");

					_firmwareDownloadHandler.OnDownloadFirmwareFileCompleted(firmwareFilePath);
				}
				else
				{
					_firmwareDownloadHandler.OnDownloadFirmwareFileFailed();
				}
			}));
		}

		private void Client_DownloadFirmwareInfoFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
			{
				if (e.Error == null)
				{
					// Yields null if the downloaded file is missing; malformed XML makes
					// XmlSerializer throw inside this dispatcher action.
					var details = _firmwareInfoDeserializer.Deserialize(_targetFilePath);
					_firmwareDownloadHandler.OnDownloadFirmwareInfoFileCompleted(details);
				}
				else
				{
					_firmwareDownloadHandler.OnDownloadFirmwareInfoFileFailed();
				}
			}));
		}
	}
}
