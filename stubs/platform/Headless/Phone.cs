// The stand-ins' own device controls for tests and the launcher (no outside API): the network the
// phone is on, the app's data folder, and the barcodes held before the camera.
using System.IO;
using Xamarin.Essentials;
using ZXing;

namespace Headless
{
	public static class Phone
	{
		/// <summary>Connectivity.NetworkAccess. Setting a different value raises
		/// Connectivity.ConnectivityChanged on the main thread and waits for its handlers.</summary>
		public static NetworkAccess NetworkAccess
		{
			get => Connectivity.NetworkAccess;
			set
			{
				if (value == Connectivity.NetworkAccess)
					return;
				Ui.Run(() => Connectivity.Change(value));
			}
		}

		/// <summary>FileSystem.AppDataDirectory: a folder on this machine, made if missing.</summary>
		public static string AppDataDirectory
		{
			get => FileSystem.AppDataDirectory;
			set => FileSystem.SetAppDataDirectory(Directory.CreateDirectory(value).FullName);
		}

		/// <summary>Holds a barcode before the camera: the next MobileBarcodeScanner.Scan() reads it.</summary>
		public static void EnqueueBarcode(string text, BarcodeFormat format = BarcodeFormat.CODE_128)
		{
			ZXing.Mobile.MobileBarcodeScanner.Enqueue(new Result(text, null, null, format));
		}

		internal static void Reset()
		{
			Connectivity.Reset();
			ZXing.Mobile.MobileBarcodeScanner.ClearQueue();
		}
	}
}
