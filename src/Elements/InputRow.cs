/*
 * A one-row, two-column grid that pairs a caption label with a borderless text entry, and Value
 * reads and writes the entry's text. All shorter constructors chain into the four-argument one,
 * which defaults to column weights 4 and 6 and a non-password entry.
 */
using Xamarin.Forms;

namespace Pelviria.Elements
{
	public class InputRow : Grid
	{
		private Label _RowLabel;
		private BorderlessEntry _RowEntry;

		public Label RowLabel {
			get { 
				return _RowLabel;
			}
		}

		public BorderlessEntry RowEntry {
			get { 
				return _RowEntry;
			}
		}

		public string Value {
			get { 
				return _RowEntry.Text;
			}
			set { 
				_RowEntry.Text = value;
			}
		}
		
		public InputRow( string label ) : this( label, 4, 6, false ) {
		}

		public InputRow( string label, bool isPassword ) : this( label, 4, 6, isPassword ) {
		}
		
		public InputRow( string label, int labelColWidth, int entryColWidth ) : this( label, labelColWidth, entryColWidth, false ) {
		}
		
		/// <summary>
		/// Both column widths are star weights, so the defaults 4 and 6 give the label 4/10 of the
		/// width and the entry 6/10. The label goes in column 0 and the entry in column 1 of the
		/// single auto-height row.
		/// </summary>
		public InputRow( string labelText, int labelColWidth, int entryColWidth, bool isPassword ) {
			
			_RowLabel = new InputLabel(labelText);
			_RowEntry = new BorderlessEntry
			{
				IsPassword = isPassword
			};

			// The background switches between the light and dark input-row colours with the app
			// theme.
			this.SetAppThemeColor(InputRow.BackgroundColorProperty, ZenColor.InputRowBackground, ZenColor.InputRowBackgroundDark);

			HorizontalOptions = LayoutOptions.Fill;
			VerticalOptions = LayoutOptions.Fill;
			
			var rowDefinitions = new RowDefinitionCollection();
			rowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto});
			this.RowDefinitions = rowDefinitions;

			var columnDefinitions = new ColumnDefinitionCollection();
			columnDefinitions.Add(new ColumnDefinition() { Width = new GridLength( labelColWidth, GridUnitType.Star)});
			columnDefinitions.Add(new ColumnDefinition() { Width = new GridLength( entryColWidth, GridUnitType.Star)});
			this.ColumnDefinitions = columnDefinitions;
			
			Padding = new Thickness( 5, 5, 5, 5 );
			Children.Add(this._RowLabel, 0, 0);
			Children.Add(this._RowEntry, 1, 0);
		}


	}
}
