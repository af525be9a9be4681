// Stands in for Plugin.SimpleAudioPlayer: a silent player. Load finds the sound among the app's
// assets (embedded as Assets/<name>).
namespace Plugin.SimpleAudioPlayer
{
	public interface ISimpleAudioPlayer
	{
		bool Load(string fileName);
		void Play();
		void Stop();
	}

	public static class CrossSimpleAudioPlayer
	{
		public static ISimpleAudioPlayer Current { get; } = new SilentPlayer();

		sealed class SilentPlayer : ISimpleAudioPlayer
		{
			public bool Load(string fileName) => Headless.AppPackage.Current.HasAsset(fileName);

			public void Play()
			{
			}

			public void Stop()
			{
			}
		}
	}
}
