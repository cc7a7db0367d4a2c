/*
 * Plain data holder for a firmware version string and address string, filled from XML.
 */
using System;

namespace HyperFlasher.FirmwareManager.Model
{
	public class FirmwareInfo
	{
		public string Version { get; set; }
		public string Address { get; set; }
	}
}
