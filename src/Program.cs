/*
 * Opens the first FTDI device, checks that it is an FT232R, reads its EEPROM and prints each of
 * the five CBUS pin settings beside a fixed default. If the user presses 1, it writes those
 * defaults back to the EEPROM. Every exit, whether it succeeds or fails, goes through AppClose,
 * which closes the device if it is open, waits for a key and ends the process with an ExitCode
 * value. Because AppClose ends the process, no code after a failed check ever runs.
 */
using System;
using FTD2XX_NET;

namespace Ft232rCbusReset
{
	// CBUS アサイン値
	internal struct FtCbusOption
	{
		/// <summary>
		/// The position in this array is the raw CBUS code stored in the EEPROM, so stored value 3
		/// prints as "Tx LED".
		/// </summary>
		public static readonly string[] name = {
			"Tx Data Enable",
			"Power On",
			"Rx LED",
			"Tx LED",
			"Tx and Rx LED",
			"Sleep",
			"48MHz clock",
			"24MHz clock",
			"12MHz clock",
			"6MHz clock",
			"IO mode",
			"Bit-bang write strobe",
			"Bit-bang read strobe"
		};	// CBUS値

		/// <summary>
		/// Entry i is the default for CBUS i; through name, 3, 2, 0, 1, 5 read as Tx LED, Rx LED,
		/// Tx Data Enable, Power On and Sleep.
		/// </summary>
		public static readonly byte[] defaultValue = { 3, 2, 0, 1, 5 };	// CBUS0～4の初期値
	}

	internal enum ExitCode
	{
		NormalTermination = 0,		// 正常終了
		FT232_OpenError = 10,		// FT232のオープンに失敗
		FT232_Error = 11,			// FT232では無い or FT232が接続されていない
		/// <summary>
		/// Takes 12 by implicit increment from FT232_Error, and the write error after it takes 13.
		/// </summary>
		FT232_EepRomReadError,		// FT232 EEPROMの読み込みに失敗
		FT232_EepRomWriteError,		// FT232 EEPROMの書き込みに失敗
		AnyReason = 255
	}


	internal class Program
	{
		private static FTDI ftdev;

		static void Main(string[] args)
		{
			Console.WriteLine("【FT232R CBUS値 リセットツール】(C)sample/2011~  http://tools.example");

			// FT232Rオープン
			ftdev = new FTDI();
			// Index 0 is the first device the driver lists, and the type check below also reads
			// entry 0 of the device list.
			if (ftdev.OpenByIndex(0) != FTDI.FT_STATUS.FT_OK)
			{
				AppClose("FT232 open error.", ExitCode.FT232_OpenError);
			}
			Console.WriteLine("FT232 open");
			Console.WriteLine();

			// FT232Rの種類確認
			UInt32 NumOfDevices = 0;
			// The count sizes the info array, so a zero count is rejected before the array is
			// built.
			if (ftdev.GetNumberOfDevices(ref NumOfDevices) != FTDI.FT_STATUS.FT_OK ||
				NumOfDevices == 0)
			{
				AppClose("FT232 device error.", ExitCode.FT232_Error);
			}
			FTDI.FT_DEVICE_INFO_NODE[] DevInfo = new FTDI.FT_DEVICE_INFO_NODE[NumOfDevices];
			if (ftdev.GetDeviceList(DevInfo) != FTDI.FT_STATUS.FT_OK)
			{
				AppClose("FT232 device error.", ExitCode.FT232_Error);
			}
			if (DevInfo[0].Type != FTDI.FT_DEVICE.FT_DEVICE_232R)
			{
				AppClose("FT232Rではありません。アプリケーションを終了します。", ExitCode.FT232_Error);
			}

			// EEPROM読み込み
			FTDI.FT232R_EEPROM_STRUCTURE eeprom = new FTDI.FT232R_EEPROM_STRUCTURE();
			if (ftdev.ReadFT232REEPROM(eeprom) != FTDI.FT_STATUS.FT_OK)
			{
				AppClose("FT232 EEPROM read error.", ExitCode.FT232_EepRomReadError);
			}
			byte[] cbusValue = new byte[] {eeprom.Cbus0, eeprom.Cbus1, eeprom.Cbus2, eeprom.Cbus3, eeprom.Cbus4};
			
			// 現在の設定値を表示
			Console.WriteLine("{0,8}{1,-21}{2}", "", "現在の値", "デフォルト値");
			for (int i=0; i<cbusValue.Length; i++)
			{
				// Both columns look up name by a raw code: the current value read from the EEPROM
				// and the default from defaultValue.
				Console.WriteLine("CBUS-{0}: {1,-25}{2}", i, FtCbusOption.name[cbusValue[i]], FtCbusOption.name[FtCbusOption.defaultValue[i]]);
			}
			Console.WriteLine();

			// ユーザの意思を確認
			Console.WriteLine("デフォルト値に書き換えますか？ [1]または[0]キーを押してください。");
			Console.Write("[1]書き換える  [0]キャンセル  ");
			ConsoleKeyInfo key;
			do
			{
				// Passing true keeps the keypress off the screen, and the loop skips every key
				// except 1 and 0, which is echoed just after.
				key = Console.ReadKey(true);
			}
			while (key.KeyChar != '1' && key.KeyChar != '0');
			Console.WriteLine(key.KeyChar);
			Console.WriteLine();

			if (key.KeyChar == '1')
			{
				// EEPROM情報を書き換える
				eeprom.Cbus0 = FtCbusOption.defaultValue[0];
				eeprom.Cbus1 = FtCbusOption.defaultValue[1];
				eeprom.Cbus2 = FtCbusOption.defaultValue[2];
				eeprom.Cbus3 = FtCbusOption.defaultValue[3];
				eeprom.Cbus4 = FtCbusOption.defaultValue[4];

				// 新しい情報でEEPROMを書き換える（FT232リセットが必要）
				Console.WriteLine("Wait...");
				if (ftdev.WriteFT232REEPROM(eeprom) == FTDI.FT_STATUS.FT_OK)
				{
					Console.WriteLine("CBUSの値を書き換えました。");
				}
				else
				{
					AppClose("書き換えに失敗しました。" + Environment.NewLine + "アプリケーションを再実行してCBUSの値を確認してください。",
						ExitCode.FT232_EepRomWriteError);
				}
			}
			else
			{
				Console.WriteLine("処理をキャンセルしました。");
			}
			Console.WriteLine();
			AppClose();
		}


		// 通常終了
		private static void AppClose()
		{
			AppClose(null, ExitCode.NormalTermination);
		}

		// 異常終了・通常終了
		private static void AppClose(string mes, ExitCode code)
		{
			// A null message, as in a normal exit, prints nothing.
			if (mes != null) Console.WriteLine(mes + Environment.NewLine);
			// AppClose can be reached after a failed open, so the device is closed only when it is
			// actually open.
			if (ftdev != null && ftdev.IsOpen)
			{
				ftdev.Close();
				Console.WriteLine("FT232 close");
			}
			Console.WriteLine("Press any key.");
			Console.ReadKey();
			// Ends the process, so AppClose never returns to its caller.
			Environment.Exit((int)code);
		}
	}
}
