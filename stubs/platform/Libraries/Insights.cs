// Stands in for Xamarin.Insights (crash and event reporting, used as the static class
// Xamarin.Insights): reports are printed to standard error.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin
{
	public static class Insights
	{
		public enum Severity
		{
			Warning,
			Error,
		}

		public static void Initialize(string apiKey, global::Android.Content.Context context)
		{
		}

		public static void Report(Exception exception, IDictionary<string, string> extraData, Severity warningLevel)
		{
			string data = extraData == null ? "" : " {" + string.Join(", ", extraData.Select(kv => kv.Key + "=" + kv.Value)) + "}";
			Headless.Output.Error($"[insights] {warningLevel}{data}: {exception}");
		}
	}
}
