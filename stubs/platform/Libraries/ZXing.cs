// Stands in for ZXing.Net.Mobile (the camera scanner) on Android: MobileBarcodeScanner reads the
// barcode held before the camera (Headless.Phone.EnqueueBarcode), else the scan is cancelled
// (null). ZXing.Result and BarcodeFormat are the real ZXing.Net package's.
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace ZXing.Mobile
{
	public class MobileBarcodeScanner
	{
		static readonly ConcurrentQueue<Result> camera = new ConcurrentQueue<Result>();

		public static void Initialize(global::Android.App.Application application)
		{
		}

		public void AutoFocus()
		{
		}

		/// <summary>Like the scanner's own screen, the result comes back on the main thread after the
		/// caller has gone on waiting.</summary>
		public Task<Result> Scan()
		{
			camera.TryDequeue(out Result result);
			var scan = new TaskCompletionSource<Result>();
			Headless.MainLoop.Post(() => scan.SetResult(result));
			return scan.Task;
		}

		internal static void Enqueue(Result result) => camera.Enqueue(result);

		internal static void ClearQueue()
		{
			while (camera.TryDequeue(out _))
			{
			}
		}
	}
}

namespace ZXing.Net.Mobile.Forms.Android
{
	public static class Platform
	{
		public static void Init()
		{
		}
	}
}
