#pragma warning disable 1591

namespace Pelviria.Droid
{
	public partial class Resource
	{
		
		public class Layout
		{
			
			// aapt resource value: 0x7f0b0000
			public const int abc_action_bar_title_item = 2131427328;
			
			// aapt resource value: 0x7f0b0001
			public const int abc_action_bar_up_container = 2131427329;
			
			// aapt resource value: 0x7f0b0002
			public const int abc_action_menu_item_layout = 2131427330;
			
			// aapt resource value: 0x7f0b0003
			public const int abc_action_menu_layout = 2131427331;
			
			// aapt resource value: 0x7f0b0004
			public const int abc_action_mode_bar = 2131427332;
			
			// aapt resource value: 0x7f0b0005
			public const int abc_action_mode_close_item_material = 2131427333;
			
			// aapt resource value: 0x7f0b0006
			public const int abc_activity_chooser_view = 2131427334;
			
			// aapt resource value: 0x7f0b0007
			public const int abc_activity_chooser_view_list_item = 2131427335;
			
			// aapt resource value: 0x7f0b0008
			public const int abc_alert_dialog_button_bar_material = 2131427336;
			
			// aapt resource value: 0x7f0b0009
			public const int abc_alert_dialog_material = 2131427337;
			
			// aapt resource value: 0x7f0b000a
			public const int abc_alert_dialog_title_material = 2131427338;
			
			// aapt resource value: 0x7f0b000b
			public const int abc_cascading_menu_item_layout = 2131427339;
			
			// aapt resource value: 0x7f0b000c
			public const int abc_dialog_title_material = 2131427340;
			
			// aapt resource value: 0x7f0b000d
			public const int abc_expanded_menu_layout = 2131427341;
			
			// aapt resource value: 0x7f0b000e
			public const int abc_list_menu_item_checkbox = 2131427342;
			
			// aapt resource value: 0x7f0b000f
			public const int abc_list_menu_item_icon = 2131427343;
			
			// aapt resource value: 0x7f0b0010
			public const int abc_list_menu_item_layout = 2131427344;
			
			// aapt resource value: 0x7f0b0011
			public const int abc_list_menu_item_radio = 2131427345;
			
			// aapt resource value: 0x7f0b0012
			public const int abc_popup_menu_header_item_layout = 2131427346;
			
			// aapt resource value: 0x7f0b0013
			public const int abc_popup_menu_item_layout = 2131427347;
			
			// aapt resource value: 0x7f0b0014
			public const int abc_screen_content_include = 2131427348;
			
			// aapt resource value: 0x7f0b0015
			public const int abc_screen_simple = 2131427349;
			
			// aapt resource value: 0x7f0b0016
			public const int abc_screen_simple_overlay_action_mode = 2131427350;
			
			// aapt resource value: 0x7f0b0017
			public const int abc_screen_toolbar = 2131427351;
			
			// aapt resource value: 0x7f0b0018
			public const int abc_search_dropdown_item_icons_2line = 2131427352;
			
			// aapt resource value: 0x7f0b0019
			public const int abc_search_view = 2131427353;
			
			// aapt resource value: 0x7f0b001a
			public const int abc_select_dialog_material = 2131427354;
			
			// aapt resource value: 0x7f0b001b
			public const int abc_tooltip = 2131427355;
			
			// aapt resource value: 0x7f0b001c
			public const int BottomTabLayout = 2131427356;
			
			// aapt resource value: 0x7f0b001d
			public const int browser_actions_context_menu_page = 2131427357;
			
			// aapt resource value: 0x7f0b001e
			public const int browser_actions_context_menu_row = 2131427358;
			
			// aapt resource value: 0x7f0b001f
			public const int custom_dialog = 2131427359;
			
			// aapt resource value: 0x7f0b0020
			public const int design_bottom_navigation_item = 2131427360;
			
			// aapt resource value: 0x7f0b0021
			public const int design_bottom_sheet_dialog = 2131427361;
			
			// aapt resource value: 0x7f0b0022
			public const int design_layout_snackbar = 2131427362;
			
			// aapt resource value: 0x7f0b0023
			public const int design_layout_snackbar_include = 2131427363;
			
			// aapt resource value: 0x7f0b0024
			public const int design_layout_tab_icon = 2131427364;
			
			// aapt resource value: 0x7f0b0025
			public const int design_layout_tab_text = 2131427365;
			
			// aapt resource value: 0x7f0b0026
			public const int design_menu_item_action_area = 2131427366;
			
			// aapt resource value: 0x7f0b0027
			public const int design_navigation_item = 2131427367;
			
			// aapt resource value: 0x7f0b0028
			public const int design_navigation_item_header = 2131427368;
			
			// aapt resource value: 0x7f0b0029
			public const int design_navigation_item_separator = 2131427369;
			
			// aapt resource value: 0x7f0b002a
			public const int design_navigation_item_subheader = 2131427370;
			
			// aapt resource value: 0x7f0b002b
			public const int design_navigation_menu = 2131427371;
			
			// aapt resource value: 0x7f0b002c
			public const int design_navigation_menu_item = 2131427372;
			
			// aapt resource value: 0x7f0b002d
			public const int design_text_input_end_icon = 2131427373;
			
			// aapt resource value: 0x7f0b002e
			public const int design_text_input_start_icon = 2131427374;
			
			// aapt resource value: 0x7f0b002f
			public const int FallbackTabbarDoNotUse = 2131427375;
			
			// aapt resource value: 0x7f0b0030
			public const int FallbackToolbarDoNotUse = 2131427376;
			
			// aapt resource value: 0x7f0b0031
			public const int FlyoutContent = 2131427377;
			
			// aapt resource value: 0x7f0b0032
			public const int material_chip_input_combo = 2131427378;
			
			// aapt resource value: 0x7f0b0033
			public const int material_clock_display = 2131427379;
			
			// aapt resource value: 0x7f0b0034
			public const int material_clock_display_divider = 2131427380;
			
			// aapt resource value: 0x7f0b0035
			public const int material_clock_period_toggle = 2131427381;
			
			// aapt resource value: 0x7f0b0036
			public const int material_clock_period_toggle_land = 2131427382;
			
			// aapt resource value: 0x7f0b0037
			public const int material_clockface_textview = 2131427383;
			
			// aapt resource value: 0x7f0b0038
			public const int material_clockface_view = 2131427384;
			
			// aapt resource value: 0x7f0b0039
			public const int material_radial_view_group = 2131427385;
			
			// aapt resource value: 0x7f0b003a
			public const int material_textinput_timepicker = 2131427386;
			
			// aapt resource value: 0x7f0b003b
			public const int material_time_chip = 2131427387;
			
			// aapt resource value: 0x7f0b003c
			public const int material_time_input = 2131427388;
			
			// aapt resource value: 0x7f0b003d
			public const int material_timepicker = 2131427389;
			
			// aapt resource value: 0x7f0b003e
			public const int material_timepicker_dialog = 2131427390;
			
			// aapt resource value: 0x7f0b003f
			public const int material_timepicker_textinput_display = 2131427391;
			
			// aapt resource value: 0x7f0b0040
			public const int mr_cast_dialog = 2131427392;
			
			// aapt resource value: 0x7f0b0041
			public const int mr_cast_group_item = 2131427393;
			
			// aapt resource value: 0x7f0b0042
			public const int mr_cast_group_volume_item = 2131427394;
			
			// aapt resource value: 0x7f0b0043
			public const int mr_cast_header_item = 2131427395;
			
			// aapt resource value: 0x7f0b0044
			public const int mr_cast_media_metadata = 2131427396;
			
			// aapt resource value: 0x7f0b0045
			public const int mr_cast_route_item = 2131427397;
			
			// aapt resource value: 0x7f0b0046
			public const int mr_chooser_dialog = 2131427398;
			
			// aapt resource value: 0x7f0b0047
			public const int mr_chooser_list_item = 2131427399;
			
			// aapt resource value: 0x7f0b0048
			public const int mr_controller_material_dialog_b = 2131427400;
			
			// aapt resource value: 0x7f0b0049
			public const int mr_controller_volume_item = 2131427401;
			
			// aapt resource value: 0x7f0b004a
			public const int mr_picker_dialog = 2131427402;
			
			// aapt resource value: 0x7f0b004b
			public const int mr_picker_header_item = 2131427403;
			
			// aapt resource value: 0x7f0b004c
			public const int mr_picker_route_item = 2131427404;
			
			// aapt resource value: 0x7f0b004d
			public const int mr_playback_control = 2131427405;
			
			// aapt resource value: 0x7f0b004e
			public const int mr_volume_control = 2131427406;
			
			// aapt resource value: 0x7f0b004f
			public const int mtrl_alert_dialog = 2131427407;
			
			// aapt resource value: 0x7f0b0050
			public const int mtrl_alert_dialog_actions = 2131427408;
			
			// aapt resource value: 0x7f0b0051
			public const int mtrl_alert_dialog_title = 2131427409;
			
			// aapt resource value: 0x7f0b0052
			public const int mtrl_alert_select_dialog_item = 2131427410;
			
			// aapt resource value: 0x7f0b0053
			public const int mtrl_alert_select_dialog_multichoice = 2131427411;
			
			// aapt resource value: 0x7f0b0054
			public const int mtrl_alert_select_dialog_singlechoice = 2131427412;
			
			// aapt resource value: 0x7f0b0055
			public const int mtrl_calendar_day = 2131427413;
			
			// aapt resource value: 0x7f0b0056
			public const int mtrl_calendar_day_of_week = 2131427414;
			
			// aapt resource value: 0x7f0b0057
			public const int mtrl_calendar_days_of_week = 2131427415;
			
			// aapt resource value: 0x7f0b0058
			public const int mtrl_calendar_horizontal = 2131427416;
			
			// aapt resource value: 0x7f0b0059
			public const int mtrl_calendar_month = 2131427417;
			
			// aapt resource value: 0x7f0b005a
			public const int mtrl_calendar_month_labeled = 2131427418;
			
			// aapt resource value: 0x7f0b005b
			public const int mtrl_calendar_month_navigation = 2131427419;
			
			// aapt resource value: 0x7f0b005c
			public const int mtrl_calendar_months = 2131427420;
			
			// aapt resource value: 0x7f0b005d
			public const int mtrl_calendar_vertical = 2131427421;
			
			// aapt resource value: 0x7f0b005e
			public const int mtrl_calendar_year = 2131427422;
			
			// aapt resource value: 0x7f0b005f
			public const int mtrl_layout_snackbar = 2131427423;
			
			// aapt resource value: 0x7f0b0060
			public const int mtrl_layout_snackbar_include = 2131427424;
			
			// aapt resource value: 0x7f0b0061
			public const int mtrl_picker_actions = 2131427425;
			
			// aapt resource value: 0x7f0b0062
			public const int mtrl_picker_dialog = 2131427426;
			
			// aapt resource value: 0x7f0b0063
			public const int mtrl_picker_fullscreen = 2131427427;
			
			// aapt resource value: 0x7f0b0064
			public const int mtrl_picker_header_dialog = 2131427428;
			
			// aapt resource value: 0x7f0b0065
			public const int mtrl_picker_header_fullscreen = 2131427429;
			
			// aapt resource value: 0x7f0b0066
			public const int mtrl_picker_header_selection_text = 2131427430;
			
			// aapt resource value: 0x7f0b0067
			public const int mtrl_picker_header_title_text = 2131427431;
			
			// aapt resource value: 0x7f0b0068
			public const int mtrl_picker_header_toggle = 2131427432;
			
			// aapt resource value: 0x7f0b0069
			public const int mtrl_picker_text_input_date = 2131427433;
			
			// aapt resource value: 0x7f0b006a
			public const int mtrl_picker_text_input_date_range = 2131427434;
			
			// aapt resource value: 0x7f0b006b
			public const int notification_action = 2131427435;
			
			// aapt resource value: 0x7f0b006c
			public const int notification_action_tombstone = 2131427436;
			
			// aapt resource value: 0x7f0b006d
			public const int notification_media_action = 2131427437;
			
			// aapt resource value: 0x7f0b006e
			public const int notification_media_cancel_action = 2131427438;
			
			// aapt resource value: 0x7f0b006f
			public const int notification_template_big_media = 2131427439;
			
			// aapt resource value: 0x7f0b0070
			public const int notification_template_big_media_custom = 2131427440;
			
			// aapt resource value: 0x7f0b0071
			public const int notification_template_big_media_narrow = 2131427441;
			
			// aapt resource value: 0x7f0b0072
			public const int notification_template_big_media_narrow_custom = 2131427442;
			
			// aapt resource value: 0x7f0b0073
			public const int notification_template_custom_big = 2131427443;
			
			// aapt resource value: 0x7f0b0074
			public const int notification_template_icon_group = 2131427444;
			
			// aapt resource value: 0x7f0b0075
			public const int notification_template_lines_media = 2131427445;
			
			// aapt resource value: 0x7f0b0076
			public const int notification_template_media = 2131427446;
			
			// aapt resource value: 0x7f0b0077
			public const int notification_template_media_custom = 2131427447;
			
			// aapt resource value: 0x7f0b0078
			public const int notification_template_part_chronometer = 2131427448;
			
			// aapt resource value: 0x7f0b0079
			public const int notification_template_part_time = 2131427449;
			
			// aapt resource value: 0x7f0b007a
			public const int RootLayout = 2131427450;
			
			// aapt resource value: 0x7f0b007b
			public const int select_dialog_item_material = 2131427451;
			
			// aapt resource value: 0x7f0b007c
			public const int select_dialog_multichoice_material = 2131427452;
			
			// aapt resource value: 0x7f0b007d
			public const int select_dialog_singlechoice_material = 2131427453;
			
			// aapt resource value: 0x7f0b007e
			public const int ShellContent = 2131427454;
			
			// aapt resource value: 0x7f0b007f
			public const int support_simple_spinner_dropdown_item = 2131427455;
			
			// aapt resource value: 0x7f0b0080
			public const int Tabbar = 2131427456;
			
			// aapt resource value: 0x7f0b0081
			public const int test_action_chip = 2131427457;
			
			// aapt resource value: 0x7f0b0082
			public const int test_chip_zero_corner_radius = 2131427458;
			
			// aapt resource value: 0x7f0b0083
			public const int test_design_checkbox = 2131427459;
			
			// aapt resource value: 0x7f0b0084
			public const int test_design_radiobutton = 2131427460;
			
			// aapt resource value: 0x7f0b0085
			public const int test_reflow_chipgroup = 2131427461;
			
			// aapt resource value: 0x7f0b0086
			public const int test_toolbar = 2131427462;
			
			// aapt resource value: 0x7f0b0087
			public const int test_toolbar_custom_background = 2131427463;
			
			// aapt resource value: 0x7f0b0088
			public const int test_toolbar_elevation = 2131427464;
			
			// aapt resource value: 0x7f0b0089
			public const int test_toolbar_surface = 2131427465;
			
			// aapt resource value: 0x7f0b008a
			public const int text_view_with_line_height_from_appearance = 2131427466;
			
			// aapt resource value: 0x7f0b008b
			public const int text_view_with_line_height_from_layout = 2131427467;
			
			// aapt resource value: 0x7f0b008c
			public const int text_view_with_line_height_from_style = 2131427468;
			
			// aapt resource value: 0x7f0b008d
			public const int text_view_with_theme_line_height = 2131427469;
			
			// aapt resource value: 0x7f0b008e
			public const int text_view_without_line_height = 2131427470;
			
			// aapt resource value: 0x7f0b008f
			public const int Toolbar = 2131427471;
			
			// aapt resource value: 0x7f0b0090
			public const int zxingscanneractivitylayout = 2131427472;
			
			// aapt resource value: 0x7f0b0091
			public const int zxingscannerfragmentlayout = 2131427473;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		
		public class Plurals
		{
			
			// aapt resource value: 0x7f0c0000
			public const int mtrl_badge_content_description = 2131492864;
			
			static Plurals()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Plurals()
			{
			}
		}
		
		public class String
		{
			
			// aapt resource value: 0x7f0d00d7
			public const int abc_action_bar_home_description = 2131558615;
			
			// aapt resource value: 0x7f0d00d8
			public const int abc_action_bar_up_description = 2131558616;
			
			// aapt resource value: 0x7f0d00d9
			public const int abc_action_menu_overflow_description = 2131558617;
			
			// aapt resource value: 0x7f0d00da
			public const int abc_action_mode_done = 2131558618;
			
			// aapt resource value: 0x7f0d00db
			public const int abc_activity_chooser_view_see_all = 2131558619;
			
			// aapt resource value: 0x7f0d00dc
			public const int abc_activitychooserview_choose_application = 2131558620;
			
			// aapt resource value: 0x7f0d00dd
			public const int abc_capital_off = 2131558621;
			
			// aapt resource value: 0x7f0d00de
			public const int abc_capital_on = 2131558622;
			
			// aapt resource value: 0x7f0d00df
			public const int abc_menu_alt_shortcut_label = 2131558623;
			
			// aapt resource value: 0x7f0d00e0
			public const int abc_menu_ctrl_shortcut_label = 2131558624;
			
			// aapt resource value: 0x7f0d00e1
			public const int abc_menu_delete_shortcut_label = 2131558625;
			
			// aapt resource value: 0x7f0d00e2
			public const int abc_menu_enter_shortcut_label = 2131558626;
			
			// aapt resource value: 0x7f0d00e3
			public const int abc_menu_function_shortcut_label = 2131558627;
			
			// aapt resource value: 0x7f0d00e4
			public const int abc_menu_meta_shortcut_label = 2131558628;
			
			// aapt resource value: 0x7f0d00e5
			public const int abc_menu_shift_shortcut_label = 2131558629;
			
			// aapt resource value: 0x7f0d00e6
			public const int abc_menu_space_shortcut_label = 2131558630;
			
			// aapt resource value: 0x7f0d00e7
			public const int abc_menu_sym_shortcut_label = 2131558631;
			
			// aapt resource value: 0x7f0d00e8
			public const int abc_prepend_shortcut_label = 2131558632;
			
			// aapt resource value: 0x7f0d00e9
			public const int abc_search_hint = 2131558633;
			
			// aapt resource value: 0x7f0d00ea
			public const int abc_searchview_description_clear = 2131558634;
			
			// aapt resource value: 0x7f0d00eb
			public const int abc_searchview_description_query = 2131558635;
			
			// aapt resource value: 0x7f0d00ec
			public const int abc_searchview_description_search = 2131558636;
			
			// aapt resource value: 0x7f0d00ed
			public const int abc_searchview_description_submit = 2131558637;
			
			// aapt resource value: 0x7f0d00ee
			public const int abc_searchview_description_voice = 2131558638;
			
			// aapt resource value: 0x7f0d00ef
			public const int abc_shareactionprovider_share_with = 2131558639;
			
			// aapt resource value: 0x7f0d00f0
			public const int abc_shareactionprovider_share_with_application = 2131558640;
			
			// aapt resource value: 0x7f0d00f1
			public const int abc_toolbar_collapse_description = 2131558641;
			
			// aapt resource value: 0x7f0d0000
			public const int AcceptDelivery = 2131558400;
			
			// aapt resource value: 0x7f0d0001
			public const int ActiveRequests = 2131558401;
			
			// aapt resource value: 0x7f0d0002
			public const int AddNewCycleCount = 2131558402;
			
			// aapt resource value: 0x7f0d0003
			public const int AddUnexpectedItem = 2131558403;
			
			// aapt resource value: 0x7f0d0004
			public const int AdjustExpectedValueForSku = 2131558404;
			
			// aapt resource value: 0x7f0d0005
			public const int Admin = 2131558405;
			
			// aapt resource value: 0x7f0d0006
			public const int AlreadyClaimed = 2131558406;
			
			// aapt resource value: 0x7f0d0007
			public const int AlreadyClaimedMessage = 2131558407;
			
			// aapt resource value: 0x7f0d0008
			public const int AlreadyClaimedMessageCO = 2131558408;
			
			// aapt resource value: 0x7f0d0009
			public const int AlreadyCompletedMessage = 2131558409;
			
			// aapt resource value: 0x7f0d000a
			public const int AlreadyOnCycleCount = 2131558410;
			
			// aapt resource value: 0x7f0d00f2
			public const int appbar_scrolling_view_behavior = 2131558642;
			
			// aapt resource value: 0x7f0d000b
			public const int AppName = 2131558411;
			
			// aapt resource value: 0x7f0d000c
			public const int AppTitle = 2131558412;
			
			// aapt resource value: 0x7f0d000d
			public const int AreYouSureHeader = 2131558413;
			
			// aapt resource value: 0x7f0d000e
			public const int Auto = 2131558414;
			
			// aapt resource value: 0x7f0d000f
			public const int AvailableCycleCounts = 2131558415;
			
			// aapt resource value: 0x7f0d0010
			public const int AwaitingShipmentFromOriginWarehouse = 2131558416;
			
			// aapt resource value: 0x7f0d0011
			public const int BasicItemType = 2131558417;
			
			// aapt resource value: 0x7f0d00f3
			public const int bottom_sheet_behavior = 2131558643;
			
			// aapt resource value: 0x7f0d00f4
			public const int bottomsheet_action_expand_halfway = 2131558644;
			
			// aapt resource value: 0x7f0d0012
			public const int CameraOptional = 2131558418;
			
			// aapt resource value: 0x7f0d0013
			public const int CameraPermissionBody = 2131558419;
			
			// aapt resource value: 0x7f0d0014
			public const int Cancel = 2131558420;
			
			// aapt resource value: 0x7f0d0015
			public const int CancelWarehouseTransferRequestBody = 2131558421;
			
			// aapt resource value: 0x7f0d0016
			public const int CancelWarehouseTransferRequestHeader = 2131558422;
			
			// aapt resource value: 0x7f0d00f5
			public const int character_counter_content_description = 2131558645;
			
			// aapt resource value: 0x7f0d00f6
			public const int character_counter_overflowed_content_description = 2131558646;
			
			// aapt resource value: 0x7f0d00f7
			public const int character_counter_pattern = 2131558647;
			
			// aapt resource value: 0x7f0d00f8
			public const int chip_text = 2131558648;
			
			// aapt resource value: 0x7f0d0017
			public const int Claim = 2131558423;
			
			// aapt resource value: 0x7f0d0018
			public const int ClaimOrder = 2131558424;
			
			// aapt resource value: 0x7f0d00f9
			public const int clear_text_end_icon_content_description = 2131558649;
			
			// aapt resource value: 0x7f0d0019
			public const int Close = 2131558425;
			
			// aapt resource value: 0x7f0d001a
			public const int Complete = 2131558426;
			
			// aapt resource value: 0x7f0d001b
			public const int CompleteLocation = 2131558427;
			
			// aapt resource value: 0x7f0d001c
			public const int CompleteLocationConfirmMessage = 2131558428;
			
			// aapt resource value: 0x7f0d001d
			public const int CompleteLocationConfirmTitle = 2131558429;
			
			// aapt resource value: 0x7f0d001e
			public const int ConfirmItems = 2131558430;
			
			// aapt resource value: 0x7f0d001f
			public const int ConfirmItemsMessage = 2131558431;
			
			// aapt resource value: 0x7f0d0020
			public const int ConfirmPick = 2131558432;
			
			// aapt resource value: 0x7f0d0021
			public const int ConnectionError = 2131558433;
			
			// aapt resource value: 0x7f0d0022
			public const int ContinueWithSSO = 2131558434;
			
			// aapt resource value: 0x7f0d00fa
			public const int copy_toast_msg = 2131558650;
			
			// aapt resource value: 0x7f0d0023
			public const int CurrentlyPicking = 2131558435;
			
			// aapt resource value: 0x7f0d0024
			public const int CycleClaimConfirmMessage = 2131558436;
			
			// aapt resource value: 0x7f0d0025
			public const int CycleCountEnterCount = 2131558437;
			
			// aapt resource value: 0x7f0d0026
			public const int CycleCountHadNoLocationsWithItems = 2131558438;
			
			// aapt resource value: 0x7f0d0027
			public const int CycleCountNumber = 2131558439;
			
			// aapt resource value: 0x7f0d0028
			public const int Damaged = 2131558440;
			
			// aapt resource value: 0x7f0d0029
			public const int DamagedWithColon = 2131558441;
			
			// aapt resource value: 0x7f0d002a
			public const int DarkModeEnabledTitle = 2131558442;
			
			// aapt resource value: 0x7f0d002b
			public const int DatabaseSaveError = 2131558443;
			
			// aapt resource value: 0x7f0d002c
			public const int Date = 2131558444;
			
			// aapt resource value: 0x7f0d002d
			public const int DateStarted = 2131558445;
			
			// aapt resource value: 0x7f0d002e
			public const int Deliverd = 2131558446;
			
			// aapt resource value: 0x7f0d002f
			public const int Description = 2131558447;
			
			// aapt resource value: 0x7f0d0030
			public const int DisableBarcodeScanner = 2131558448;
			
			// aapt resource value: 0x7f0d0031
			public const int DisableOneToOneScanning = 2131558449;
			
			// aapt resource value: 0x7f0d0032
			public const int Done = 2131558450;
			
			// aapt resource value: 0x7f0d0033
			public const int Edit = 2131558451;
			
			// aapt resource value: 0x7f0d0034
			public const int EnableBarcodeScanner = 2131558452;
			
			// aapt resource value: 0x7f0d0035
			public const int EnableDarkMode = 2131558453;
			
			// aapt resource value: 0x7f0d0036
			public const int EnableOneToOneScanning = 2131558454;
			
			// aapt resource value: 0x7f0d0037
			public const int EnablePartialOrders = 2131558455;
			
			// aapt resource value: 0x7f0d0038
			public const int EnterOrScan = 2131558456;
			
			// aapt resource value: 0x7f0d0039
			public const int EnterUsername = 2131558457;
			
			// aapt resource value: 0x7f0d003a
			public const int Error = 2131558458;
			
			// aapt resource value: 0x7f0d003b
			public const int ErrorDownloadCoreDatabase = 2131558459;
			
			// aapt resource value: 0x7f0d003c
			public const int ErrorDownloadInventoryDatabase = 2131558460;
			
			// aapt resource value: 0x7f0d003d
			public const int ErrorDownloadRefernceDatabase = 2131558461;
			
			// aapt resource value: 0x7f0d003e
			public const int ErrorProcessInventoryData = 2131558462;
			
			// aapt resource value: 0x7f0d00fb
			public const int error_icon_content_description = 2131558651;
			
			// aapt resource value: 0x7f0d003f
			public const int Exp = 2131558463;
			
			// aapt resource value: 0x7f0d0040
			public const int Expected = 2131558464;
			
			// aapt resource value: 0x7f0d0041
			public const int ExpectedDeliveries = 2131558465;
			
			// aapt resource value: 0x7f0d0042
			public const int ExpiresWithColonAndTrailingSpace = 2131558466;
			
			// aapt resource value: 0x7f0d0043
			public const int Expiry = 2131558467;
			
			// aapt resource value: 0x7f0d0044
			public const int ExpiryDate = 2131558468;
			
			// aapt resource value: 0x7f0d00fc
			public const int exposed_dropdown_menu_content_description = 2131558652;
			
			// aapt resource value: 0x7f0d00fd
			public const int fab_transformation_scrim_behavior = 2131558653;
			
			// aapt resource value: 0x7f0d00fe
			public const int fab_transformation_sheet_behavior = 2131558654;
			
			// aapt resource value: 0x7f0d0045
			public const int FailedToGetUser = 2131558469;
			
			// aapt resource value: 0x7f0d0046
			public const int FailedToScan = 2131558470;
			
			// aapt resource value: 0x7f0d00ff
			public const int fallback_menu_item_copy_link = 2131558655;
			
			// aapt resource value: 0x7f0d0100
			public const int fallback_menu_item_open_in_browser = 2131558656;
			
			// aapt resource value: 0x7f0d0101
			public const int fallback_menu_item_share_link = 2131558657;
			
			// aapt resource value: 0x7f0d0047
			public const int FindPO = 2131558471;
			
			// aapt resource value: 0x7f0d0048
			public const int Found = 2131558472;
			
			// aapt resource value: 0x7f0d0049
			public const int FoundWithColon = 2131558473;
			
			// aapt resource value: 0x7f0d004a
			public const int FullyPicked = 2131558474;
			
			// aapt resource value: 0x7f0d004b
			public const int FullyReceived = 2131558475;
			
			// aapt resource value: 0x7f0d0102
			public const int hide_bottom_view_on_scroll_behavior = 2131558658;
			
			// aapt resource value: 0x7f0d0103
			public const int icon_content_description = 2131558659;
			
			// aapt resource value: 0x7f0d004c
			public const int InformationRequiredBody = 2131558476;
			
			// aapt resource value: 0x7f0d004d
			public const int InformationRequiredHeader = 2131558477;
			
			// aapt resource value: 0x7f0d004e
			public const int InvalidUsernameOrPassword = 2131558478;
			
			// aapt resource value: 0x7f0d004f
			public const int Inventory = 2131558479;
			
			// aapt resource value: 0x7f0d0050
			public const int ItemFound = 2131558480;
			
			// aapt resource value: 0x7f0d0104
			public const int item_view_role_description = 2131558660;
			
			// aapt resource value: 0x7f0d0051
			public const int ItemNotFound = 2131558481;
			
			// aapt resource value: 0x7f0d0052
			public const int ItemNotInList = 2131558482;
			
			// aapt resource value: 0x7f0d0053
			public const int KitItemType = 2131558483;
			
			// aapt resource value: 0x7f0d0054
			public const int LeaveScreen = 2131558484;
			
			// aapt resource value: 0x7f0d0055
			public const int LeaveScreenMessage = 2131558485;
			
			// aapt resource value: 0x7f0d0105
			public const int library_name = 2131558661;
			
			// aapt resource value: 0x7f0d0056
			public const int LightModeEnabledTitle = 2131558486;
			
			// aapt resource value: 0x7f0d0057
			public const int LimitReached = 2131558487;
			
			// aapt resource value: 0x7f0d0058
			public const int Location = 2131558488;
			
			// aapt resource value: 0x7f0d0059
			public const int LocationInActiveCycleCount = 2131558489;
			
			// aapt resource value: 0x7f0d005a
			public const int LocationNotFound = 2131558490;
			
			// aapt resource value: 0x7f0d005b
			public const int Locations = 2131558491;
			
			// aapt resource value: 0x7f0d005c
			public const int Login = 2131558492;
			
			// aapt resource value: 0x7f0d005d
			public const int LoginError = 2131558493;
			
			// aapt resource value: 0x7f0d005e
			public const int Logout = 2131558494;
			
			// aapt resource value: 0x7f0d005f
			public const int LogoutBody = 2131558495;
			
			// aapt resource value: 0x7f0d0060
			public const int LotNoWithColonAndTrailingSpace = 2131558496;
			
			// aapt resource value: 0x7f0d0061
			public const int LotNumber = 2131558497;
			
			// aapt resource value: 0x7f0d0062
			public const int Manually = 2131558498;
			
			// aapt resource value: 0x7f0d0106
			public const int material_clock_display_divider = 2131558662;
			
			// aapt resource value: 0x7f0d0107
			public const int material_clock_toggle_content_description = 2131558663;
			
			// aapt resource value: 0x7f0d0108
			public const int material_hour_selection = 2131558664;
			
			// aapt resource value: 0x7f0d0109
			public const int material_hour_suffix = 2131558665;
			
			// aapt resource value: 0x7f0d010a
			public const int material_minute_selection = 2131558666;
			
			// aapt resource value: 0x7f0d010b
			public const int material_minute_suffix = 2131558667;
			
			// aapt resource value: 0x7f0d010c
			public const int material_slider_range_end = 2131558668;
			
			// aapt resource value: 0x7f0d010d
			public const int material_slider_range_start = 2131558669;
			
			// aapt resource value: 0x7f0d010e
			public const int material_timepicker_am = 2131558670;
			
			// aapt resource value: 0x7f0d010f
			public const int material_timepicker_clock_mode_description = 2131558671;
			
			// aapt resource value: 0x7f0d0110
			public const int material_timepicker_hour = 2131558672;
			
			// aapt resource value: 0x7f0d0111
			public const int material_timepicker_minute = 2131558673;
			
			// aapt resource value: 0x7f0d0112
			public const int material_timepicker_pm = 2131558674;
			
			// aapt resource value: 0x7f0d0113
			public const int material_timepicker_select_time = 2131558675;
			
			// aapt resource value: 0x7f0d0114
			public const int material_timepicker_text_input_mode_description = 2131558676;
			
			// aapt resource value: 0x7f0d0063
			public const int Menu = 2131558499;
			
			// aapt resource value: 0x7f0d0064
			public const int MissingFieldsBody = 2131558500;
			
			// aapt resource value: 0x7f0d0065
			public const int MissingFieldsHeader = 2131558501;
			
			// aapt resource value: 0x7f0d0066
			public const int MissingItemsConfirmation = 2131558502;
			
			// aapt resource value: 0x7f0d0115
			public const int mr_button_content_description = 2131558677;
			
			// aapt resource value: 0x7f0d0116
			public const int mr_cast_button_connected = 2131558678;
			
			// aapt resource value: 0x7f0d0117
			public const int mr_cast_button_connecting = 2131558679;
			
			// aapt resource value: 0x7f0d0118
			public const int mr_cast_button_disconnected = 2131558680;
			
			// aapt resource value: 0x7f0d0119
			public const int mr_cast_dialog_title_view_placeholder = 2131558681;
			
			// aapt resource value: 0x7f0d011a
			public const int mr_chooser_searching = 2131558682;
			
			// aapt resource value: 0x7f0d011b
			public const int mr_chooser_title = 2131558683;
			
			// aapt resource value: 0x7f0d011c
			public const int mr_controller_album_art = 2131558684;
			
			// aapt resource value: 0x7f0d011d
			public const int mr_controller_casting_screen = 2131558685;
			
			// aapt resource value: 0x7f0d011e
			public const int mr_controller_close_description = 2131558686;
			
			// aapt resource value: 0x7f0d011f
			public const int mr_controller_collapse_group = 2131558687;
			
			// aapt resource value: 0x7f0d0120
			public const int mr_controller_disconnect = 2131558688;
			
			// aapt resource value: 0x7f0d0121
			public const int mr_controller_expand_group = 2131558689;
			
			// aapt resource value: 0x7f0d0122
			public const int mr_controller_no_info_available = 2131558690;
			
			// aapt resource value: 0x7f0d0123
			public const int mr_controller_no_media_selected = 2131558691;
			
			// aapt resource value: 0x7f0d0124
			public const int mr_controller_pause = 2131558692;
			
			// aapt resource value: 0x7f0d0125
			public const int mr_controller_play = 2131558693;
			
			// aapt resource value: 0x7f0d0126
			public const int mr_controller_stop = 2131558694;
			
			// aapt resource value: 0x7f0d0127
			public const int mr_controller_stop_casting = 2131558695;
			
			// aapt resource value: 0x7f0d0128
			public const int mr_controller_volume_slider = 2131558696;
			
			// aapt resource value: 0x7f0d0129
			public const int mr_dialog_default_group_name = 2131558697;
			
			// aapt resource value: 0x7f0d012a
			public const int mr_dialog_groupable_header = 2131558698;
			
			// aapt resource value: 0x7f0d012b
			public const int mr_dialog_transferable_header = 2131558699;
			
			// aapt resource value: 0x7f0d012c
			public const int mr_system_route_name = 2131558700;
			
			// aapt resource value: 0x7f0d012d
			public const int mr_user_route_category_name = 2131558701;
			
			// aapt resource value: 0x7f0d012e
			public const int mtrl_badge_numberless_content_description = 2131558702;
			
			// aapt resource value: 0x7f0d012f
			public const int mtrl_chip_close_icon_content_description = 2131558703;
			
			// aapt resource value: 0x7f0d0130
			public const int mtrl_exceed_max_badge_number_content_description = 2131558704;
			
			// aapt resource value: 0x7f0d0131
			public const int mtrl_exceed_max_badge_number_suffix = 2131558705;
			
			// aapt resource value: 0x7f0d0132
			public const int mtrl_picker_a11y_next_month = 2131558706;
			
			// aapt resource value: 0x7f0d0133
			public const int mtrl_picker_a11y_prev_month = 2131558707;
			
			// aapt resource value: 0x7f0d0134
			public const int mtrl_picker_announce_current_selection = 2131558708;
			
			// aapt resource value: 0x7f0d0135
			public const int mtrl_picker_cancel = 2131558709;
			
			// aapt resource value: 0x7f0d0136
			public const int mtrl_picker_confirm = 2131558710;
			
			// aapt resource value: 0x7f0d0137
			public const int mtrl_picker_date_header_selected = 2131558711;
			
			// aapt resource value: 0x7f0d0138
			public const int mtrl_picker_date_header_title = 2131558712;
			
			// aapt resource value: 0x7f0d0139
			public const int mtrl_picker_date_header_unselected = 2131558713;
			
			// aapt resource value: 0x7f0d013a
			public const int mtrl_picker_day_of_week_column_header = 2131558714;
			
			// aapt resource value: 0x7f0d013b
			public const int mtrl_picker_invalid_format = 2131558715;
			
			// aapt resource value: 0x7f0d013c
			public const int mtrl_picker_invalid_format_example = 2131558716;
			
			// aapt resource value: 0x7f0d013d
			public const int mtrl_picker_invalid_format_use = 2131558717;
			
			// aapt resource value: 0x7f0d013e
			public const int mtrl_picker_invalid_range = 2131558718;
			
			// aapt resource value: 0x7f0d013f
			public const int mtrl_picker_navigate_to_year_description = 2131558719;
			
			// aapt resource value: 0x7f0d0140
			public const int mtrl_picker_out_of_range = 2131558720;
			
			// aapt resource value: 0x7f0d0141
			public const int mtrl_picker_range_header_only_end_selected = 2131558721;
			
			// aapt resource value: 0x7f0d0142
			public const int mtrl_picker_range_header_only_start_selected = 2131558722;
			
			// aapt resource value: 0x7f0d0143
			public const int mtrl_picker_range_header_selected = 2131558723;
			
			// aapt resource value: 0x7f0d0144
			public const int mtrl_picker_range_header_title = 2131558724;
			
			// aapt resource value: 0x7f0d0145
			public const int mtrl_picker_range_header_unselected = 2131558725;
			
			// aapt resource value: 0x7f0d0146
			public const int mtrl_picker_save = 2131558726;
			
			// aapt resource value: 0x7f0d0147
			public const int mtrl_picker_text_input_date_hint = 2131558727;
			
			// aapt resource value: 0x7f0d0148
			public const int mtrl_picker_text_input_date_range_end_hint = 2131558728;
			
			// aapt resource value: 0x7f0d0149
			public const int mtrl_picker_text_input_date_range_start_hint = 2131558729;
			
			// aapt resource value: 0x7f0d014a
			public const int mtrl_picker_text_input_day_abbr = 2131558730;
			
			// aapt resource value: 0x7f0d014b
			public const int mtrl_picker_text_input_month_abbr = 2131558731;
			
			// aapt resource value: 0x7f0d014c
			public const int mtrl_picker_text_input_year_abbr = 2131558732;
			
			// aapt resource value: 0x7f0d014d
			public const int mtrl_picker_toggle_to_calendar_input_mode = 2131558733;
			
			// aapt resource value: 0x7f0d014e
			public const int mtrl_picker_toggle_to_day_selection = 2131558734;
			
			// aapt resource value: 0x7f0d014f
			public const int mtrl_picker_toggle_to_text_input_mode = 2131558735;
			
			// aapt resource value: 0x7f0d0150
			public const int mtrl_picker_toggle_to_year_selection = 2131558736;
			
			// aapt resource value: 0x7f0d0067
			public const int Next = 2131558503;
			
			// aapt resource value: 0x7f0d0068
			public const int No = 2131558504;
			
			// aapt resource value: 0x7f0d0069
			public const int NoCycleCountsInProgress = 2131558505;
			
			// aapt resource value: 0x7f0d006a
			public const int NoLocationError = 2131558506;
			
			// aapt resource value: 0x7f0d006b
			public const int NoLotNumberError = 2131558507;
			
			// aapt resource value: 0x7f0d006c
			public const int NoQuantityError = 2131558508;
			
			// aapt resource value: 0x7f0d006d
			public const int NoTransfersInProgress = 2131558509;
			
			// aapt resource value: 0x7f0d006e
			public const int NonserializedItemType = 2131558510;
			
			// aapt resource value: 0x7f0d006f
			public const int NotesWithColon = 2131558511;
			
			// aapt resource value: 0x7f0d0070
			public const int OfflineCurrentPageToRootBody = 2131558512;
			
			// aapt resource value: 0x7f0d0071
			public const int OfflineCurrentPageToRootHeader = 2131558513;
			
			// aapt resource value: 0x7f0d0072
			public const int Ok = 2131558514;
			
			// aapt resource value: 0x7f0d0073
			public const int Order = 2131558515;
			
			// aapt resource value: 0x7f0d0074
			public const int OrderNotFullyAllocated = 2131558516;
			
			// aapt resource value: 0x7f0d0077
			public const int Ordered = 2131558519;
			
			// aapt resource value: 0x7f0d0078
			public const int Orders = 2131558520;
			
			// aapt resource value: 0x7f0d0079
			public const int OrdersReadyToPick = 2131558521;
			
			// aapt resource value: 0x7f0d0075
			public const int OrderUnallocatedBody = 2131558517;
			
			// aapt resource value: 0x7f0d0076
			public const int OrderUnallocatedTitle = 2131558518;
			
			// aapt resource value: 0x7f0d007a
			public const int Origin = 2131558522;
			
			// aapt resource value: 0x7f0d007b
			public const int OverDeliverError = 2131558523;
			
			// aapt resource value: 0x7f0d0151
			public const int overflow_tab_title = 2131558737;
			
			// aapt resource value: 0x7f0d007e
			public const int PartialOrderCompletedMessage = 2131558526;
			
			// aapt resource value: 0x7f0d007f
			public const int Password = 2131558527;
			
			// aapt resource value: 0x7f0d0152
			public const int password_toggle_content_description = 2131558738;
			
			// aapt resource value: 0x7f0d0153
			public const int path_password_eye = 2131558739;
			
			// aapt resource value: 0x7f0d0154
			public const int path_password_eye_mask_strike_through = 2131558740;
			
			// aapt resource value: 0x7f0d0155
			public const int path_password_eye_mask_visible = 2131558741;
			
			// aapt resource value: 0x7f0d0156
			public const int path_password_strike_through = 2131558742;
			
			// aapt resource value: 0x7f0d0080
			public const int Per = 2131558528;
			
			// aapt resource value: 0x7f0d0081
			public const int PerishableItemType = 2131558529;
			
			// aapt resource value: 0x7f0d0082
			public const int PermissionDenied = 2131558530;
			
			// aapt resource value: 0x7f0d0083
			public const int PermissionDeniedHeader = 2131558531;
			
			// aapt resource value: 0x7f0d0084
			public const int Pick = 2131558532;
			
			// aapt resource value: 0x7f0d0085
			public const int PickAll = 2131558533;
			
			// aapt resource value: 0x7f0d0086
			public const int PickClaimError = 2131558534;
			
			// aapt resource value: 0x7f0d0087
			public const int PickClaimFailure = 2131558535;
			
			// aapt resource value: 0x7f0d0088
			public const int PickError = 2131558536;
			
			// aapt resource value: 0x7f0d0089
			public const int PickOrderItemSearch = 2131558537;
			
			// aapt resource value: 0x7f0d008a
			public const int PickOrderSearch = 2131558538;
			
			// aapt resource value: 0x7f0d008b
			public const int PickUnClaimFailure = 2131558539;
			
			// aapt resource value: 0x7f0d008c
			public const int Picked = 2131558540;
			
			// aapt resource value: 0x7f0d008d
			public const int Picking = 2131558541;
			
			// aapt resource value: 0x7f0d008e
			public const int PickingConfirmationBody = 2131558542;
			
			// aapt resource value: 0x7f0d008f
			public const int PickingConfirmationHeader = 2131558543;
			
			// aapt resource value: 0x7f0d007c
			public const int POMessage = 2131558524;
			
			// aapt resource value: 0x7f0d007d
			public const int PONumber = 2131558525;
			
			// aapt resource value: 0x7f0d0090
			public const int Previous = 2131558544;
			
			// aapt resource value: 0x7f0d0091
			public const int QTY = 2131558545;
			
			// aapt resource value: 0x7f0d0092
			public const int QTYWithColonAndTrialingSpace = 2131558546;
			
			// aapt resource value: 0x7f0d0093
			public const int QuickReceiveBody = 2131558547;
			
			// aapt resource value: 0x7f0d0094
			public const int QuickReceiveHeader = 2131558548;
			
			// aapt resource value: 0x7f0d0095
			public const int Receive = 2131558549;
			
			// aapt resource value: 0x7f0d0096
			public const int ReceivePO = 2131558550;
			
			// aapt resource value: 0x7f0d0097
			public const int ReceivePOMessage = 2131558551;
			
			// aapt resource value: 0x7f0d0098
			public const int Receiving = 2131558552;
			
			// aapt resource value: 0x7f0d0099
			public const int RememberUsername = 2131558553;
			
			// aapt resource value: 0x7f0d009a
			public const int Remove = 2131558554;
			
			// aapt resource value: 0x7f0d009b
			public const int RemoveClaim = 2131558555;
			
			// aapt resource value: 0x7f0d009c
			public const int RemoveLocation = 2131558556;
			
			// aapt resource value: 0x7f0d009d
			public const int RemoveLocationConfirmMessage = 2131558557;
			
			// aapt resource value: 0x7f0d009e
			public const int RemoveLocationConfirmTitle = 2131558558;
			
			// aapt resource value: 0x7f0d009f
			public const int Request = 2131558559;
			
			// aapt resource value: 0x7f0d00a0
			public const int RequestTransfer = 2131558560;
			
			// aapt resource value: 0x7f0d00a1
			public const int RequestWarehouseTransfer = 2131558561;
			
			// aapt resource value: 0x7f0d00a2
			public const int RequiredBy = 2131558562;
			
			// aapt resource value: 0x7f0d00a4
			public const int Save = 2131558564;
			
			// aapt resource value: 0x7f0d00a5
			public const int SaveItem = 2131558565;
			
			// aapt resource value: 0x7f0d00a6
			public const int SaveItemMessage = 2131558566;
			
			// aapt resource value: 0x7f0d00a7
			public const int SaveMyEdits = 2131558567;
			
			// aapt resource value: 0x7f0d00a8
			public const int Scan = 2131558568;
			
			// aapt resource value: 0x7f0d00a9
			public const int ScanMore = 2131558569;
			
			// aapt resource value: 0x7f0d00aa
			public const int ScanOrSearchItems = 2131558570;
			
			// aapt resource value: 0x7f0d00ab
			public const int ScanOrSearchLocation = 2131558571;
			
			// aapt resource value: 0x7f0d00ac
			public const int ScanOrType = 2131558572;
			
			// aapt resource value: 0x7f0d00ad
			public const int ScanSerial = 2131558573;
			
			// aapt resource value: 0x7f0d00ae
			public const int ScannedSerial = 2131558574;
			
			// aapt resource value: 0x7f0d00a3
			public const int SKU = 2131558563;
			
			// aapt resource value: 0x7f0d00af
			public const int SearchBy = 2131558575;
			
			// aapt resource value: 0x7f0d00b0
			public const int SearchComplete = 2131558576;
			
			// aapt resource value: 0x7f0d00b1
			public const int SearchCycleCountLocation = 2131558577;
			
			// aapt resource value: 0x7f0d00b2
			public const int SearchFailed = 2131558578;
			
			// aapt resource value: 0x7f0d00b3
			public const int SearchInventoryPlaceholder = 2131558579;
			
			// aapt resource value: 0x7f0d0157
			public const int search_menu_title = 2131558743;
			
			// aapt resource value: 0x7f0d00b4
			public const int SelectLocation = 2131558580;
			
			// aapt resource value: 0x7f0d00b5
			public const int SelectOneValidLocationForCycleCount = 2131558581;
			
			// aapt resource value: 0x7f0d00b6
			public const int SelectReplenishmentOption = 2131558582;
			
			// aapt resource value: 0x7f0d00b7
			public const int SelectWarehouse = 2131558583;
			
			// aapt resource value: 0x7f0d00b8
			public const int SerialAlreadyScanned = 2131558584;
			
			// aapt resource value: 0x7f0d00b9
			public const int SerialNoWithColonAndTrailingSpace = 2131558585;
			
			// aapt resource value: 0x7f0d00ba
			public const int SerialNotFound = 2131558586;
			
			// aapt resource value: 0x7f0d00bb
			public const int SerialNumber = 2131558587;
			
			// aapt resource value: 0x7f0d00bc
			public const int SerialResult = 2131558588;
			
			// aapt resource value: 0x7f0d00bd
			public const int SerializedItemType = 2131558589;
			
			// aapt resource value: 0x7f0d00be
			public const int Settings = 2131558590;
			
			// aapt resource value: 0x7f0d00bf
			public const int SideMenu = 2131558591;
			
			// aapt resource value: 0x7f0d00c0
			public const int SkuWithColonAndTrailingSpace = 2131558592;
			
			// aapt resource value: 0x7f0d0158
			public const int status_bar_notification_info_overflow = 2131558744;
			
			// aapt resource value: 0x7f0d00c1
			public const int StockAdjustmentError = 2131558593;
			
			// aapt resource value: 0x7f0d00c2
			public const int StoragePermDenied = 2131558594;
			
			// aapt resource value: 0x7f0d00c3
			public const int StoragePermRequired = 2131558595;
			
			// aapt resource value: 0x7f0d00c4
			public const int Submit = 2131558596;
			
			// aapt resource value: 0x7f0d00c5
			public const int Sync = 2131558597;
			
			// aapt resource value: 0x7f0d00c6
			public const int SyncDatabase = 2131558598;
			
			// aapt resource value: 0x7f0d00c7
			public const int Test1 = 2131558599;
			
			// aapt resource value: 0x7f0d00c8
			public const int ThemeModeEnabledMessage = 2131558600;
			
			// aapt resource value: 0x7f0d00c9
			public const int TracklotItemType = 2131558601;
			
			// aapt resource value: 0x7f0d00ca
			public const int TransferOrder = 2131558602;
			
			// aapt resource value: 0x7f0d00cb
			public const int TransferOrderRequestErrorBody = 2131558603;
			
			// aapt resource value: 0x7f0d00cc
			public const int TransferOrderRequestErrorHeader = 2131558604;
			
			// aapt resource value: 0x7f0d00cd
			public const int TryAgain = 2131558605;
			
			// aapt resource value: 0x7f0d00ce
			public const int UOM = 2131558606;
			
			// aapt resource value: 0x7f0d00cf
			public const int Username = 2131558607;
			
			// aapt resource value: 0x7f0d00d0
			public const int ViewInventory = 2131558608;
			
			// aapt resource value: 0x7f0d00d1
			public const int Warehouse = 2131558609;
			
			// aapt resource value: 0x7f0d00d2
			public const int WebServerURL = 2131558610;
			
			// aapt resource value: 0x7f0d00d3
			public const int WithPO = 2131558611;
			
			// aapt resource value: 0x7f0d00d4
			public const int WithoutPO = 2131558612;
			
			// aapt resource value: 0x7f0d00d5
			public const int Yes = 2131558613;
			
			// aapt resource value: 0x7f0d00d6
			public const int Pelviria = 2131558614;
			
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String()
			{
			}
		}
	}
}

#pragma warning restore 1591
