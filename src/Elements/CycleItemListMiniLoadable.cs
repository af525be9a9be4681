/*
 * Shows a list of ItemMaster rows under a two-column header whose captions and column widths are
 * set by messages from CycleCountItemListMiniCell. The constructor builds the header with blank
 * labels and subscribes to five header messages. Each handler queues its change on the main thread
 * and either shows one caption across the full width or shows lot number and expiry side by side.
 * The constructor then sets the row template to that same cell type and queues the assignment of
 * the item list.
 */
using System.Collections.Generic;

using Xamarin.Forms;

using Pelviria.Lang;
using Pelviria.Rest;

namespace Pelviria.Elements
{
	public class CycleItemListMiniLoadable : DataListLoadable<ItemMaster>
	{
		/// <summary>
		/// Captions are looked up once here, so the message handlers only assign strings.
		/// </summary>
		string mSerial;
		string mLotNumber;
		string mExp;
		string mExpected;
		public CycleItemListMiniLoadable(List<ItemMaster> skuItems) : base(ListViewCachingStrategy.RecycleElement)
		{
			mSerial = App.GetString("SerialNumber");
			mLotNumber = App.GetString("LotNumber");
			mExp = App.GetString("Expiry");
			mExpected = App.GetString("Expected");

			// Both columns start as equal star widths. The handlers later set column 1 to zero
			// star so that column 0 takes the whole header.
			_Header.ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } };

			var headerOne = new DataListCellLabel();
			headerOne.SetAppThemeColor(Label.TextColorProperty, ZenColor.ListHeaderText, ZenColor.ListHeaderTextDark);
			headerOne.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);

			var headerTwo = new DataListCellLabel();
			headerTwo.SetAppThemeColor(Label.TextColorProperty, ZenColor.ListHeaderText, ZenColor.ListHeaderTextDark);
			headerTwo.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.ListHeaderBackgroundDark);

			// Both header labels stay blank until a cell sends one of the header messages.
			headerOne.Text = "";
			headerTwo.Text = "";
			headerOne.SetAppThemeColor(Label.TextColorProperty, ZenColor.ListHeaderText, ZenColor.ListHeaderTextDark);

			headerTwo.SetAppThemeColor(Label.TextColorProperty, ZenColor.ListHeaderText, ZenColor.ListHeaderTextDark);

			// Only headerOne is wrapped in a ContentView, which gives it a left padding of 5;
			// headerTwo goes straight into the grid.
			var paddedContent = new ContentView();
			paddedContent.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.PageBackgroundDark);
			paddedContent.Content = headerOne;
			paddedContent.Content.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.ListHeaderBackground, ZenColor.PageBackgroundDark);
			paddedContent.Padding = new Thickness(5, 0, 0, 0);
			_Header.BackgroundColor = Color.Default;
			_Header.Children.Add(paddedContent, 0, 0);
			_Header.Children.Add(headerTwo, 1, 0);
			_Header.HeightRequest = 20;

			// Message 1 shows only the serial caption. It hides headerTwo and collapses column 1
			// to zero width. The change is queued on the main thread because it edits layout.
			MessagingCenter.Subscribe<CycleCountItemListMiniCell>(this, "CycleDataItemHeaderChanged1", (sender) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					headerOne.Text = mSerial;
					headerTwo.IsVisible = false;
					_Header.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
					_Header.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
				});
			});
			// Message 2 is the only one that shows both columns: lot number on the left and expiry
			// on the right, in equal halves.
			MessagingCenter.Subscribe<CycleCountItemListMiniCell>(this, "CycleDataItemHeaderChanged2", (sender) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					headerOne.Text = mLotNumber;
					headerTwo.Text = mExp;
					headerTwo.IsVisible = true;
					_Header.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
					_Header.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
				});
			});
			// Messages 3, 4 and 5 use the same single-column layout as message 1 and differ only
			// in the caption shown.
			MessagingCenter.Subscribe<CycleCountItemListMiniCell>(this, "CycleDataItemHeaderChanged3", (sender) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					headerOne.Text = mLotNumber;
					headerTwo.IsVisible = false;
					_Header.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
					_Header.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
				});
			});
			MessagingCenter.Subscribe<CycleCountItemListMiniCell>(this, "CycleDataItemHeaderChanged4", (sender) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					headerOne.Text = mExp;
					headerTwo.IsVisible = false;
					_Header.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
					_Header.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
				});
			});
			MessagingCenter.Subscribe<CycleCountItemListMiniCell>(this, "CycleDataItemHeaderChanged5", (sender) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					headerOne.Text = mExpected;
					headerTwo.IsVisible = false;
					_Header.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
					_Header.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
				});
			});

			
			_Table.RowHeight = 40;
			_Table.SetAppThemeColor(VisualElement.BackgroundColorProperty, ZenColor.PageBackground, ZenColor.ListCellBackgroundEvenDark);
			
			// Rows are built from CycleCountItemListMiniCell, the sender type every handler above
			// subscribes to.
			_Table.ItemTemplate = new DataTemplate(typeof(CycleCountItemListMiniCell));
			_Table.EndRefresh();

			// The list is assigned in a queued main-thread call rather than set inline with the
			// other table settings.
			Device.BeginInvokeOnMainThread(() => {
				_Table.ItemsSource = skuItems;
			});
			
			

		}
	}
}
