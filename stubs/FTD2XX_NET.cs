// Stand-in for FTDI's FTD2XX_NET wrapper of the D2XX USB driver, with only what Program.cs calls.
// Device 0 is a text file named by the environment variable FTD2XX_DEVICE, holding one line:
// the chip's FT_DEVICE name and its five CBUS values, e.g. "FT_DEVICE_232R 10 10 4 0 12".
using System;
using System.IO;

namespace FTD2XX_NET
{
	public class FTDI
	{
		public enum FT_STATUS
		{
			FT_OK,
			FT_DEVICE_NOT_FOUND,
			FT_EEPROM_READ_FAILED,
			FT_EEPROM_WRITE_FAILED,
			FT_OTHER_ERROR
		}

		public enum FT_DEVICE
		{
			FT_DEVICE_BM,
			FT_DEVICE_232R
		}

		public class FT_DEVICE_INFO_NODE
		{
			public FT_DEVICE Type;
		}

		public class FT232R_EEPROM_STRUCTURE
		{
			public byte Cbus0, Cbus1, Cbus2, Cbus3, Cbus4;
		}

		private static readonly string path = Environment.GetEnvironmentVariable("FTD2XX_DEVICE");

		public bool IsOpen { get; private set; }

		private static string[] Fields()
		{
			return File.ReadAllText(path).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		}

		public FT_STATUS OpenByIndex(UInt32 index)
		{
			IsOpen = index == 0 && File.Exists(path);
			return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_FOUND;
		}

		public FT_STATUS GetNumberOfDevices(ref UInt32 devcount)
		{
			devcount = File.Exists(path) ? 1u : 0u;
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
		{
			FT_DEVICE type;
			if (!Enum.TryParse(Fields()[0], out type)) return FT_STATUS.FT_OTHER_ERROR;
			// Only Type is set, on the first node; the real FTDI library fills each node's flags,
			// IDs, serial number and description.
			devicelist[0] = new FT_DEVICE_INFO_NODE { Type = type };
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS ReadFT232REEPROM(FT232R_EEPROM_STRUCTURE ee232r)
		{
			string[] f = Fields();
			byte[] v = new byte[5];
			if (f.Length != 6) return FT_STATUS.FT_EEPROM_READ_FAILED;
			for (int i = 0; i < 5; i++)
			{
				if (!byte.TryParse(f[i + 1], out v[i])) return FT_STATUS.FT_EEPROM_READ_FAILED;
			}
			ee232r.Cbus0 = v[0];
			ee232r.Cbus1 = v[1];
			ee232r.Cbus2 = v[2];
			ee232r.Cbus3 = v[3];
			ee232r.Cbus4 = v[4];
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS WriteFT232REEPROM(FT232R_EEPROM_STRUCTURE ee232r)
		{
			try
			{
				// Only the chip name and the CBUS bytes are kept; the real call writes the whole
				// FT232R EEPROM from the structure.
				File.WriteAllText(path, string.Join(" ", Fields()[0], ee232r.Cbus0, ee232r.Cbus1, ee232r.Cbus2, ee232r.Cbus3, ee232r.Cbus4) + "\n");
				return FT_STATUS.FT_OK;
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return FT_STATUS.FT_EEPROM_WRITE_FAILED;
			}
		}

		public FT_STATUS Close()
		{
			IsOpen = false;
			return FT_STATUS.FT_OK;
		}
	}
}
