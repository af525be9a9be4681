// Stands in for Android.OS.Bundle, Android.Runtime and Android.Views.View (Mono.Android): the
// types and members Pelviria names.
using System;

namespace Android.OS
{
	/// <summary>Saved instance state. Nothing is saved here: OnCreate gets null, as on a first start.</summary>
	public class Bundle
	{
	}
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}

	public static class ResourceIdManager
	{
		/// <summary>Resource ids here are the designer's constants, so there is nothing to update.</summary>
		public static void UpdateIdValues()
		{
		}
	}
}

namespace Android.Views
{
	public class View
	{
		internal View()
		{
		}

		public string ContentDescription { get; set; }
	}
}
