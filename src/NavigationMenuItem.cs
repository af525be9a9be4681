/*
 * Holds a menu entry's name, target page type and icon path, all set once in the constructor;
 * ToString returns the name.
 */
using System;

using Xamarin.Forms;

namespace Pelviria
{
	public class NavigationMenuItem
	{
		public NavigationMenuItem(string name, Type pageType, string image)
		{
			this.Name = name;
			this.PageType = pageType;
			this.Icon = image;
		}

		public string Name { get; private set; }
		public Type PageType { get; private set; }
		public string Icon { get; private set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
