// Stands in for XLabs.Forms.Controls: PopupLayout and AutoCompleteView, small working
// replacements built on Xamarin.Forms with the members Pelviria uses.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
	/// <summary>A layout that shows its Content and could float a popup over it. Pelviria never
	/// shows a popup through it, so there is never one to dismiss.</summary>
	public class PopupLayout : ContentView
	{
		public PopupLayout(bool isModal)
		{
		}

		public void DismissPopup()
		{
		}
	}

	/// <summary>An entry with a suggestion list under it: typing shows the suggestions whose text
	/// contains what was typed; picking one runs SelectedCommand with it.</summary>
	public class AutoCompleteView : ContentView
	{
		public static readonly BindableProperty TextColorProperty =
			BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(AutoCompleteView), Color.Default,
				propertyChanged: (view, oldValue, newValue) => ((AutoCompleteView)view).entry.TextColor = (Color)newValue);

		readonly Entry entry = new Entry();
		readonly ListView list = new ListView { IsVisible = false };
		IEnumerable suggestions;

		public AutoCompleteView()
		{
			entry.TextChanged += (sender, e) => Filter();
			list.ItemSelected += (sender, e) =>
			{
				if (e.SelectedItem == null)
					return;
				list.IsVisible = false;
				SelectedCommand?.Execute(e.SelectedItem);
				list.SelectedItem = null;
			};
			Content = new StackLayout { Spacing = 0, Children = { entry, list } };
		}

		public Color TextColor
		{
			get => (Color)GetValue(TextColorProperty);
			set => SetValue(TextColorProperty, value);
		}

		public string Text
		{
			get => entry.Text;
			set => entry.Text = value;
		}

		public string Placeholder
		{
			get => entry.Placeholder;
			set => entry.Placeholder = value;
		}

		/// <summary>Kept for the caller; no search button is drawn.</summary>
		public bool ShowSearchButton { get; set; }

		public ICommand SelectedCommand { get; set; }

		public IEnumerable Suggestions
		{
			get => suggestions;
			set
			{
				suggestions = value;
				Filter();
			}
		}

		/// <summary>The item's place among the suggestions, or -1.</summary>
		public int GetSuggestionIndex(object item)
		{
			int index = 0;
			foreach (object suggestion in suggestions ?? Enumerable.Empty<object>())
			{
				if (Equals(suggestion, item))
					return index;
				index++;
			}
			return -1;
		}

		void Filter()
		{
			string typed = entry.Text ?? "";
			List<object> matches = typed.Length == 0 || suggestions == null
				? new List<object>()
				: suggestions.Cast<object>().Where(s => s != null && s.ToString().IndexOf(typed, System.StringComparison.OrdinalIgnoreCase) >= 0).ToList();
			list.ItemsSource = matches;
			list.IsVisible = matches.Count > 0 && !(matches.Count == 1 && matches[0].ToString() == typed);
		}
	}
}
