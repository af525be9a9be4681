/*
 * Holds the app's colour palette as static read-only Color fields, many of them paired with a
 * Dark-suffixed variant of the same name. Every value is built once during type initialisation,
 * mostly through Color.FromHex, and then shared for the life of the process. A few fields copy
 * earlier fields or depend on App.QuaralixMode. Static field initialisers run top to bottom in
 * declaration order, so where a field sits in the file can change its value.
 */
using Xamarin.Forms;

namespace Pelviria
{
	public static class ZenColor
	{
		public static readonly Color PageBackground							= Color.White;
		public static readonly Color PageBackgroundDark						= Color.FromHex("212121");

		/// <summary>
		/// FromHex accepts the digits with or without a leading '#', so "#6cc0f0" is read the same
		/// way as the bare six-digit strings around it. Six digits are read as red, green and blue
		/// at full opacity.
		/// </summary>
		public static readonly Color QuaralixBlue						= Color.FromHex("#6cc0f0");
		public static readonly Color ZenLoginBackground						= Color.FromHex("37474f");
		public static readonly Color ZenBlueGray							= Color.FromHex("465E69");
		/// <summary>
		/// ZenBlueGray and ZenCharcoalGray are read further down by HomeTileColor and the
		/// HomeTileBackground fields. Because initialisers run in declaration order, those fields
		/// must stay below these two. If they moved above, they would see these fields before
		/// assignment and get the default Color value.
		/// </summary>
		public static readonly Color ZenCharcoalGray						= Color.FromHex("3D4A50");

		public static readonly Color ListHeaderText							= Color.FromHex("F2F2F2");
		public static readonly Color ListHeaderTextDark						= Color.FromHex("FFFFFF");
		public static readonly Color ListHeaderBackground					= Color.FromHex("666666");
		public static readonly Color ListHeaderBackgroundDark				= Color.FromHex("212121");
		public static readonly Color ListSeperator							= Color.FromHex("212121");
		public static readonly Color ListSeperatorDark						= Color.FromHex("808080");
		public static readonly Color DataListBackground						= Color.FromHex("666666");
		public static readonly Color DataListBackgroundDark					= Color.FromHex("212121");
		public static readonly Color ListCellBackgroundEven					= Color.FromHex("f4f5f7");
		public static readonly Color ListCellBackgroundEvenDark				= Color.FromHex("4D4D4D");
		public static readonly Color ListCellBackgroundOdd					= Color.White;
		public static readonly Color ListCellBackgroundOddDark				= Color.FromHex("808080");
		public static readonly Color ListProgressBar						= Color.FromHex("FF7D5F");
		public static readonly Color GridCellBackground						= Color.FromHex("F2F2F2");
		public static readonly Color GridCellBackgroundDark					= Color.FromHex("4D4D4D");
		/// <summary>
		/// Eight hex digits are read as alpha followed by RGB. Here that is the colour F46036 from
		/// SaveButtonBackground at alpha 0x60, which is 96 of 255 or about 38% opacity.
		/// </summary>
		public static readonly Color ListCellBackgroundSelected				= Color.FromHex("60F46036");
		 		
		public static readonly Color DialogFrameBackground					= Color.FromHex("E6E6E6");
		public static readonly Color DialogFrameBackgroundDark				= Color.FromHex("4D4D4D");
		public static readonly Color DialogFrameBorder						= Color.Silver;
		public static readonly Color DialogFrameBorderDark					= Color.FromHex("202a33");
		public static readonly Color EntryBackground						= Color.FromHex("E6E6E6");
		public static readonly Color EntryBackgroundDark					= Color.FromHex("525252");
		public static readonly Color HomePageBackground						= Color.FromHex("393939");
		/// <summary>
		/// Hex digits are case-insensitive, so "202A33" here gives the same colour as the
		/// lower-case "202a33" used by DialogFrameBorderDark, PopupBackgroundDark and others below.
		/// </summary>
		public static readonly Color HomePageBackgroundDark					= Color.FromHex("202A33");

		/// <summary>
		/// Takes the value ZenCharcoalGray already holds. This works only because ZenCharcoalGray
		/// is declared above.
		/// </summary>
		public static readonly Color HomeTileColor							= ZenCharcoalGray;
		public static readonly Color HomeTileColorDark						= Color.FromHex("37474f");
		/// <summary>
		/// App.QuaralixMode is read once, when this class is first initialised, so changing the
		/// mode afterwards leaves all four tile colours as they were until the process restarts.
		/// </summary>
		public static readonly Color HomeTileBackgroundOne					= App.QuaralixMode ? Color.FromHex("60B9EF") : ZenBlueGray;
		/// <summary>
		/// The class has no static constructor, so the language only promises that these
		/// initialisers run at some point before the first static field is used, and possibly
		/// earlier. Code that sets App.QuaralixMode therefore needs to finish before anything could
		/// touch ZenColor.
		/// </summary>
		public static readonly Color HomeTileBackgroundTwo					= App.QuaralixMode ? Color.FromHex("236F99") : ZenCharcoalGray;
		/// <summary>
		/// With QuaralixMode off, One and Four both become ZenBlueGray and Two and Three both
		/// become ZenCharcoalGray, so the four tiles show only two distinct colours.
		/// </summary>
		public static readonly Color HomeTileBackgroundThree				= App.QuaralixMode ? Color.FromHex("2F5370") : ZenCharcoalGray;
		public static readonly Color HomeTileBackgroundFour					= App.QuaralixMode ? Color.FromHex("4B92B5") : ZenBlueGray;
		/// <summary>
		/// HomeTileText stays White whatever QuaralixMode holds.
		/// </summary>
		public static readonly Color HomeTileText							= Color.White;
		public static readonly Color InputRowBackground						= Color.White;
		public static readonly Color InputRowBackgroundDark					= Color.FromHex("4D4D4D"); 
		public static readonly Color BackgroundImageInputBackground         = Color.FromHex("EFEFEF");
		public static readonly Color BackgroundImageInputBackgroundDark		= Color.FromHex("202a33");
		public static readonly Color BackgroundImageInputText				= Color.FromHex("4F4F4F");
		public static readonly Color BackgroundImageInputTextDark			= Color.FromHex("FFFFFF");
		public static readonly Color BackgroundImageInputPlaceholder		= Color.FromHex("808080");
		public static readonly Color BackgroundImageInputPlaceholderDark	= Color.FromHex("ADBBCA");
		public static readonly Color InputPickerBackground					= Color.FromHex("F2F2F2");
		public static readonly Color InputPickerBackgroundDark				= Color.FromHex("202a33");
		public static readonly Color InputPickerText						= Color.FromHex("333333");
		public static readonly Color InputPickerTextDark					= Color.FromHex("FFFFFF");

        public static readonly Color LoginSwitchText                        = Color.FromHex("4F4F4F");
        public static readonly Color LoginSwitchTextDark                    = Color.FromHex("FFFFFF");

        public static readonly Color SwitchBackground                       = Color.White;
        public static readonly Color SwitchBackgroundDark                   = Color.Black;

        public static readonly Color LabelBackground						= Color.FromHex("D2E5FC");
		public static readonly Color LabelBackgroundDark					= Color.FromHex("4D4D4D");
        public static readonly Color DialogLabelBackground                  = Color.FromHex("E6E6E6");
        public static readonly Color DialogLabelBackgroundDark              = Color.FromHex("4D4D4D");
		public static readonly Color LabelText								= Color.FromHex("333333");
		public static readonly Color LabelTextDark							= Color.FromHex("FFFFFF");
		public static readonly Color PickerInputLabelBackground				= Color.FromHex("E6E6E6");
		public static readonly Color PickerInputLabelBackgroundDark			= Color.FromHex("212121");
		/// <summary>
		/// F46036 is written out separately here and in SaveButtonBackground, PopupSaveBackground
		/// and PopupLineSeperator, and it is also the RGB part of ListCellBackgroundSelected. None
		/// of these refers to another, so changing this shade means editing each of them.
		/// </summary>
		public static readonly Color PickerLabelBackground					= Color.FromHex("F46036");
		public static readonly Color PickerLabelText						= Color.FromHex("F2F2F2");
		public static readonly Color PickerLabelTextDark					= Color.FromHex("FFFFFF");
		public static readonly Color CancelButtonBackground					= Color.FromHex("B3B3B3");
		public static readonly Color ButtonText								= Color.White;
		public static readonly Color SaveButtonBackground					= Color.FromHex("F46036");
		public static readonly Color SaveButtonBackgroundDark				= Color.FromHex("FABFAE");
		public static readonly Color SaveButtonText							= Color.FromHex("F2F2F2");

		/// <summary>
		/// The menu and navigation bar colours below have no Dark counterpart in this class.
		/// </summary>
		public static readonly Color MenuText								= Color.FromHex("B7B7B7");
		public static readonly Color MenuBackground							= Color.FromHex("393939");

		public static readonly Color NavBarBackground						= Color.FromHex("4D4D4D");
		public static readonly Color NavBarText								= Color.White;

		public static readonly Color PopupBackground						= Color.FromHex("E6E6E6");
		public static readonly Color PopupBackgroundDark					= Color.FromHex("202a33");
		public static readonly Color PopupCancelBackground                  = Color.FromHex("E6E6E6");
		public static readonly Color PopupCancelBackgroundDark              = Color.FromHex("4D4D4D");
		public static readonly Color PopupCancelText                        = Color.FromHex("808080");
		public static readonly Color PopupCancelTextDark                    = Color.FromHex("FFFFFF");
		public static readonly Color PopupSaveBackground					= Color.FromHex("F46036");
		public static readonly Color PopupSaveText							= Color.FromHex("F2F2F2");
		public static readonly Color PopupLineSeperator						= Color.FromHex("F46036");
		public static readonly Color PopupAllBackground						= Color.FromHex("E6E6E6");
		public static readonly Color PopupAllBackgroundDark					= Color.FromHex("202a33");
		public static readonly Color PopupAllText   						= Color.FromHex("4D4D4D");
		public static readonly Color PopupAllTextDark    					= Color.FromHex("ADBBCA");

		public static readonly Color SAYTBackground							= Color.FromHex("F2F2F2");
		public static readonly Color SAYTBackgroundDark						= Color.FromHex("808080");
		public static readonly Color SAYTText								= Color.FromHex("4F4F4F");
		public static readonly Color SAYTTextDark							= Color.FromHex("FFFFFF");

		public static readonly Color SearchBarText							= Color.FromHex("4F4F4F");
		public static readonly Color SearchBarTextDark						= Color.FromHex("FFFFFF");
		public static readonly Color SearchBarPlaceholder					= Color.FromHex("808080");
		public static readonly Color SearchBarPlaceholderDark				= Color.FromHex("C3C3C3");

		/// <summary>
		/// SerialBackground and SerialListBackground hold identical values in both light and dark
		/// forms. They are still separate fields, so editing one leaves the other unchanged.
		/// </summary>
		public static readonly Color SerialBackground						= Color.FromHex("E6E6E6");
		public static readonly Color SerialBackgroundDark					= Color.FromHex("525252");
		public static readonly Color SerialListBackground					= Color.FromHex("E6E6E6");
		public static readonly Color SerialListBackgroundDark				= Color.FromHex("525252");
		public static readonly Color PurchaseOrderListBackground			= Color.FromHex("666666");
		public static readonly Color PurchaseOrderListBackgroundDark		= Color.FromHex("4D4D4D");

		// Cycle Count Anomaly Color
		public static readonly Color CycleCountAnomaly						= Color.FromHex("#FFB300");

	}
}
