/*
 * Holds an API key as a compile-time string constant for other code to read.
 */
using Android.Content;
using Xamarin;

namespace Pelviria.Droid
{
	class XamarinInsights
	{
		public const string ApiKey = "YOUR_INSIGHTS_API_KEY";
	}
}
