/*
 * Binds the ribbon's commands to the form designer of whichever context the project has selected,
 * so that ribbon edits go straight into that context, its ContextLayout pages and items, and the
 * selected property. InitializeComponents wraps each ribbon command ID in a RibbonLib control and
 * hooks its handler once. RefreshFromContext then loads project, context, layout and designer and
 * pushes their state back into the controls, and RefreshElementState and BindProperty do the same
 * for the selected layout item and its property. Handlers read control values, often record a
 * MultiPartChange with the undo service before changing the selected items, then redraw the
 * designer or the panel and mark the project dirty. The context, layout, project and designer
 * fields stay null until RefreshFromContext has run, so the handlers that dereference them depend
 * on it having been called first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer {
	/// <summary>
	/// Keeps one RibbonLib wrapper field for each ribbon command it drives, next to the selection
	/// it edits. RefreshFromContext replaces context, layout, project and designer together, while
	/// SelectedProperty follows BindProperty.
	/// </summary>
	internal class PanelRibbonController {
		private MainForm mainForm;
		private Context context;
		private ContextLayout layout;
		private Project project;
		/// <summary>
		/// Designer surface of the context's cached view. It is null when the context has no view,
		/// which is why several handlers check it before redrawing.
		/// </summary>
		private FormDesignerPanel designer;
		/// <summary>
		/// Fetched from the main form's services after the controls exist. Most handlers that
		/// record undo actions use this field.
		/// </summary>
		private UndoService undoService;
		private RibbonLib.Ribbon ribbon;
		private RibbonLib.Controls.RibbonButton applyLayoutButton;
		private RibbonLib.Controls.RibbonComboBox panelTypeCombo;
		private RibbonLib.Controls.RibbonComboBox edgeCombo;
		private RibbonLib.Controls.RibbonCheckBox visibleCheck;
		private RibbonLib.Controls.RibbonCheckBox headerCheck;
		private RibbonLib.Controls.RibbonCheckBox showNamesCheck;
		private RibbonLib.Controls.RibbonCheckBox lockedCheck;
		private RibbonLib.Controls.RibbonDropDownColorPicker panelColorPicker;
		private RibbonLib.Controls.RibbonCheckBox allowInsertCheck;
		private RibbonLib.Controls.RibbonCheckBox allowUpdateCheck;
		private RibbonLib.Controls.RibbonCheckBox allowDeleteCheck;
		private RibbonLib.Controls.RibbonCheckBox footerCheck;
		private RibbonLib.Controls.RibbonCheckBox enabledCheck;
		private RibbonLib.Controls.RibbonCheckBox sortedCheck;
		private RibbonLib.Controls.RibbonCheckBox autoSizeCheck;
		private RibbonLib.Controls.RibbonCheckBox enumerationContextCheck;
		private RibbonLib.Controls.RibbonComboBox sizeModeCombo;
		private RibbonLib.Controls.RibbonCheckBox dirtyCheck;
		private RibbonLib.Controls.RibbonCheckBox calculatedCheck;
		private RibbonLib.Controls.RibbonButton addLabelButton;
		private RibbonLib.Controls.RibbonButton addBlankButton;
		private RibbonLib.Controls.RibbonButton addLinkedButton;
		private RibbonLib.Controls.RibbonButton addSpacerButton;
		private RibbonLib.Controls.RibbonButton groupButton;
		private RibbonLib.Controls.RibbonButton ungroupButton;
		private RibbonLib.Controls.RibbonCheckBox layoutDirtyCheck;
		private RibbonLib.Controls.RibbonCheckBox registerCheck;
		private RibbonLib.Controls.RibbonCheckBox cancelCheck;
		private RibbonLib.Controls.RibbonCheckBox newCheck;
		private RibbonLib.Controls.RibbonCheckBox deleteCheck;
		private RibbonLib.Controls.RibbonButton addCommandButton;
		private RibbonLib.Controls.RibbonButton addFunctionButton;
		private RibbonLib.Controls.RibbonSplitButtonGallery controlGallery;
		private RibbonLib.Controls.RibbonSplitButtonGallery addAllGallery;
		private RibbonLib.Controls.RibbonToggleButton sequenceToggle;
		private RibbonLib.Controls.RibbonSpinner maxRetriesSpinner;
		private RibbonLib.Controls.RibbonButton addPageButton;
		private RibbonLib.Controls.RibbonButton deletePageButton;
		private RibbonLib.Controls.RibbonButton renamePageButton;
		private RibbonLib.Controls.RibbonButton pageUpButton;
		private RibbonLib.Controls.RibbonButton pageDownButton;
		private RibbonLib.Controls.RibbonButton arrangeSizesButton;
		private RibbonLib.Controls.RibbonButton arrangeLocationsButton;
		private RibbonLib.Controls.RibbonSpinner widthSpinner;
		private RibbonLib.Controls.RibbonSpinner heightSpinner;
		private RibbonLib.Controls.RibbonSpinner leftSpinner;
		private RibbonLib.Controls.RibbonSpinner topSpinner;
		private RibbonLib.Controls.RibbonSpinner borderWidthSpinner;
		private RibbonLib.Controls.RibbonDropDownColorPicker foreColorPicker;
		private RibbonLib.Controls.RibbonDropDownColorPicker backColorPicker;
		private RibbonLib.Controls.RibbonToggleButton alignLeftToggle;
		private RibbonLib.Controls.RibbonToggleButton alignCenterToggle;
		private RibbonLib.Controls.RibbonToggleButton alignRightToggle;
		private RibbonLib.Controls.RibbonToggleButton anchorLeftToggle;
		private RibbonLib.Controls.RibbonToggleButton anchorTopToggle;
		private RibbonLib.Controls.RibbonToggleButton anchorRightToggle;
		private RibbonLib.Controls.RibbonToggleButton anchorBottomToggle;
		private RibbonLib.Controls.RibbonButton bringToFrontButton;
		private RibbonLib.Controls.RibbonButton sendToBackButton;
		private RibbonLib.Controls.RibbonButton alignSelectedButton;
		private RibbonLib.Controls.RibbonDropDownButton alignDropDown;
		private RibbonLib.Controls.RibbonTabGroup propertyTabGroup;
		private RibbonLib.Controls.RibbonTabGroup elementTabGroup;
		private RibbonLib.Controls.RibbonComboBox dataTypeCombo;
		private RibbonLib.Controls.RibbonComboBox controlKindCombo;
		private RibbonLib.Controls.RibbonComboBox formatCombo;
		private RibbonLib.Controls.RibbonComboBox cellStyleCombo;
		private RibbonLib.Controls.RibbonComboBox enumerationCombo;
		private RibbonLib.Controls.RibbonCheckBox keyCheck;
		private RibbonLib.Controls.RibbonCheckBox notNullCheck;
		private RibbonLib.Controls.RibbonCheckBox invisibleCheck;
		private RibbonLib.Controls.RibbonCheckBox editableCheck;
		private RibbonLib.Controls.RibbonCheckBox visibleInListCheck;
		private RibbonLib.Controls.RibbonComboBox aggregateCombo;
		private RibbonLib.Controls.RibbonButton expressionButton;
		private RibbonLib.Controls.RibbonButton initialButton;
		private RibbonLib.Controls.RibbonButton defaultStyleButton;
		private RibbonLib.Controls.RibbonButton applyPropertyButton;
		private RibbonLib.Controls.RibbonCheckBox formItemCheck;
		private RibbonLib.Controls.RibbonCheckBox hiddenCheck;
		private RibbonLib.Controls.RibbonCheckBox checkedCheck;
		private RibbonLib.Controls.RibbonCheckBox nullableCheck;
		private RibbonLib.Controls.RibbonCheckBox customCheck;
		private RibbonLib.Controls.RibbonCheckBox offImeModeCheck;
		private RibbonLib.Controls.RibbonFontControl fontControl;
		/// <summary>
		/// Cache of 16x16 color swatch bitmaps keyed by color, filled by GetSwatchImage so that
		/// each color is drawn only once.
		/// </summary>
		private Dictionary<Color, Bitmap> swatchImages = new Dictionary<Color, Bitmap>();
		/// <summary>
		/// Created lazily by the first FillControlGallery call and reused afterwards.
		/// </summary>
		private RibbonLib.Interop.IUIImage placeholderImage;

		/// <summary>
		/// Property currently shown in the property tabs. BindProperty sets it; the enumeration,
		/// IME mode, expression, default style and apply handlers read it.
		/// </summary>
		internal Context.Property SelectedProperty;

		/// <summary>
		/// Only creates the controls and fetches the undo service. Context, layout, project and
		/// designer stay null until RefreshFromContext runs.
		/// </summary>
		internal PanelRibbonController(MainForm paramMainForm, RibbonLib.Ribbon paramRibbon) {
			mainForm = paramMainForm;
			ribbon = paramRibbon;
			InitializeComponents();
			undoService = paramMainForm.GetService<UndoService>();
		}
		/// <summary>
		/// Creates every ribbon control wrapper with its command ID and attaches its handler. Each
		/// ID has to match a command defined in the ribbon markup for the wrapper to receive that
		/// command's events. Controls that other handlers only read, such as the allow-insert
		/// checks applied by OnApplyLayoutExecute, get no ExecuteEvent handler of their own.
		/// </summary>
		private void InitializeComponents() {
			layoutDirtyCheck = CreateCheckBox(3012);
			layoutDirtyCheck.ExecuteEvent += OnLayoutDirtyExecute;
			registerCheck = CreateCheckBox(2909);
			registerCheck.Label = "確定";
			registerCheck.ExecuteEvent += OnRegisterExecute;
			cancelCheck = CreateCheckBox(2910);
			cancelCheck.Label = "取消";
			cancelCheck.ExecuteEvent += OnCancelExecute;
			newCheck = CreateCheckBox(2911);
			newCheck.Label = "新規";
			newCheck.ExecuteEvent += OnNewExecute;
			deleteCheck = CreateCheckBox(2912);
			deleteCheck.Label = "削除";
			deleteCheck.ExecuteEvent += OnDeleteExecute;
			addCommandButton = CreateButton(2926);
			addCommandButton.ExecuteEvent += OnAddCommandExecute;
			addFunctionButton = CreateButton(2927);
			addFunctionButton.ExecuteEvent += OnAddFunctionExecute;

			// Both galleries share OnGalleryItemsSourceReady, which fills controlGallery's
			// collection only. addAllGallery's execute handler works on the whole unplaced set
			// rather than on its own items.
			controlGallery = CreateGallery(3022);
			controlGallery.ExecuteEvent += OnControlGalleryExecute;
			controlGallery.ItemsSourceReady += OnGalleryItemsSourceReady;
			addAllGallery = CreateGallery(3026);
			addAllGallery.ExecuteEvent += OnAddAllExecute;
			addAllGallery.ItemsSourceReady += OnGalleryItemsSourceReady;

			borderWidthSpinner = CreateSpinner(2904);
			borderWidthSpinner.DecimalPlaces = 0;		// 整数入力
			borderWidthSpinner.ExecuteEvent += OnBorderWidthExecute;

			widthSpinner = CreateSpinner(2905);
			widthSpinner.DecimalPlaces = 0;		// 整数入力
			// RepresentativeString sizes the spinner's edit box so that four digits fit.
			widthSpinner.RepresentativeString = "0000";
			widthSpinner.ExecuteEvent += OnWidthExecute;
			heightSpinner = CreateSpinner(2906);
			heightSpinner.DecimalPlaces = 0;	// 整数入力
			heightSpinner.RepresentativeString = "0000";
			heightSpinner.ExecuteEvent += OnHeightExecute;
			leftSpinner = CreateSpinner(2907);
			leftSpinner.DecimalPlaces = 0;			// 整数入力
			leftSpinner.RepresentativeString = "0000";
			leftSpinner.ExecuteEvent += OnLeftExecute;
			topSpinner = CreateSpinner(2908);
			topSpinner.DecimalPlaces = 0;			// 整数入力
			topSpinner.RepresentativeString = "0000";
			topSpinner.ExecuteEvent += OnTopExecute;

			// Vertical positioning is switched off. OnFontExecute reads only family, size, bold,
			// italic, underline, strikethrough and, when nothing is selected, the background
			// color.
			fontControl = new RibbonLib.Controls.RibbonFontControl(ribbon, 2916);
			fontControl.VerticalPositioning = RibbonLib.Interop.FontVerticalPosition.NotAvailable;
			fontControl.ExecuteEvent += OnFontExecute;

			// panelTypeCombo and edgeCombo have no ExecuteEvent handler. Their selections are read
			// only when OnApplyLayoutExecute runs.
			panelTypeCombo = CreateComboBox(2609);
			panelTypeCombo.RepresentativeString = "XXXXXXXXX";	// ギャラリー幅広めに
			panelTypeCombo.ItemsSourceReady += OnPanelTypeItemsReady;
			edgeCombo = CreateComboBox(2612);
			edgeCombo.RepresentativeString = "XXX";	// ギャラリー幅広めに
			edgeCombo.ItemsSourceReady += OnEdgeItemsReady;
			// These checkboxes also have no handler. OnApplyLayoutExecute copies their values into
			// the context and layout, and UpdateLayoutControls loads them back.
			calculatedCheck = CreateCheckBox(1216);
			enumerationContextCheck = CreateCheckBox(1207);
			sizeModeCombo = CreateComboBox(1208);
			allowInsertCheck = CreateCheckBox(1201);
			allowUpdateCheck = CreateCheckBox(1202);
			allowDeleteCheck = CreateCheckBox(1203);
			footerCheck = CreateCheckBox(1204);
			enabledCheck = CreateCheckBox(1205);
			dirtyCheck = CreateCheckBox(1213);
			dirtyCheck.ExecuteEvent += OnDirtyExecute;
			sortedCheck = CreateCheckBox(1217);
			sortedCheck.ExecuteEvent += OnSortedExecute;
			autoSizeCheck = CreateCheckBox(1218);
			autoSizeCheck.ExecuteEvent += OnAutoSizeExecute;
			applyLayoutButton = CreateButton(1210);
			applyLayoutButton.ExecuteEvent += OnApplyLayoutExecute;
			visibleCheck = CreateCheckBox(2206);
			visibleCheck.ExecuteEvent += OnVisibleExecute;
			headerCheck = CreateCheckBox(2207);
			headerCheck.ExecuteEvent += OnHeaderExecute;
			showNamesCheck = CreateCheckBox(1211);
			showNamesCheck.ExecuteEvent += OnShowNamesExecute;
			lockedCheck = CreateCheckBox(2208);
			lockedCheck.ExecuteEvent += OnLockedExecute;
			panelColorPicker = new RibbonLib.Controls.RibbonDropDownColorPicker(ribbon, 2613);
			panelColorPicker.ExecuteEvent += OnPanelColorExecute;

			// The two tab group wrappers only get their labels set, by BindProperty, from the
			// selected property's Id.
			propertyTabGroup = new RibbonLib.Controls.RibbonTabGroup(ribbon, 1102);
			elementTabGroup = new RibbonLib.Controls.RibbonTabGroup(ribbon, 1304);
			// The property-tab combos and checks that have no handler of their own are read
			// together by OnApplyPropertyExecute and written back by BindProperty.
			dataTypeCombo = CreateComboBox(1301);
			dataTypeCombo.RepresentativeString = "XXXXXXXXXX";	// ギャラリー幅広めに
			dataTypeCombo.ItemsSourceReady += OnDataTypeItemsReady;
			dataTypeCombo.ExecuteEvent += OnDataTypeExecute;
			controlKindCombo = CreateComboBox(1302);
			controlKindCombo.RepresentativeString = "XXXXXXXXXX";	// ギャラリー幅広めに
			controlKindCombo.ItemsSourceReady += OnControlKindItemsReady;
			formatCombo = CreateComboBox(1308);
			formatCombo.RepresentativeString = "XXXXXXXXXXXX";	// ギャラリー幅広めに
			cellStyleCombo = CreateComboBox(1328);
			cellStyleCombo.RepresentativeString = "XXXXXXXX";	// ギャラリー幅広めに
			cellStyleCombo.ItemsSourceReady += OnCellStyleItemsReady;
			enumerationCombo = CreateComboBox(1323);
			enumerationCombo.RepresentativeString = "XXXXXXXXXX";		// ギャラリー幅広めに
			enumerationCombo.ItemsSourceReady += OnEnumerationItemsReady;
			enumerationCombo.ExecuteEvent += OnEnumerationExecute;
			invisibleCheck = CreateCheckBox(1314);
			keyCheck = CreateCheckBox(1317);
			notNullCheck = CreateCheckBox(1326);
			editableCheck = CreateCheckBox(1325);
			visibleInListCheck = CreateCheckBox(1319);
			aggregateCombo = CreateComboBox(1320);
			aggregateCombo.RepresentativeString = "XXXXXXXX";	// ギャラリー幅広めに
			aggregateCombo.ItemsSourceReady += OnAggregateItemsReady;
			expressionButton = CreateButton(1322);
			expressionButton.ExecuteEvent += OnExpressionExecute;
			initialButton = CreateButton(1329);
			initialButton.ExecuteEvent += OnInitialExecute;
			defaultStyleButton = CreateButton(1318);
			defaultStyleButton.ExecuteEvent += OnDefaultStyleExecute;
			formItemCheck = CreateCheckBox(1316);
			formItemCheck.ExecuteEvent += OnFormItemExecute;
			hiddenCheck = CreateCheckBox(1315);
			hiddenCheck.ExecuteEvent += OnHiddenExecute;
			checkedCheck = CreateCheckBox(1310);
			checkedCheck.ExecuteEvent += OnCheckedExecute;
			customCheck = CreateCheckBox(1313);
			customCheck.ExecuteEvent += OnCustomExecute;
			nullableCheck = CreateCheckBox(1311);
			nullableCheck.ExecuteEvent += OnNullableExecute;
			offImeModeCheck = CreateCheckBox(1307);
			offImeModeCheck.ExecuteEvent += OnOffImeModeExecute;
			applyPropertyButton = CreateButton(1306);
			applyPropertyButton.ExecuteEvent += OnApplyPropertyExecute;
			foreColorPicker = new RibbonLib.Controls.RibbonDropDownColorPicker(ribbon, 2919);
			foreColorPicker.ExecuteEvent += OnForeColorExecute;
			backColorPicker = new RibbonLib.Controls.RibbonDropDownColorPicker(ribbon, 2917);
			backColorPicker.ExecuteEvent += OnBackColorExecute;
			// The three alignment toggles act as a radio group: each time ApplyAlignment or
			// RefreshElementState updates them, exactly one is left on.
			alignLeftToggle = CreateToggleButton(2913);
			alignLeftToggle.SmallImage = ToUIImage(Properties.Resources.AlignTableCellMiddleLeftJustHS);
			alignLeftToggle.ExecuteEvent += OnAlignLeftExecute;
			alignCenterToggle = CreateToggleButton(2914);
			alignCenterToggle.SmallImage = ToUIImage(Properties.Resources.AlignTableCellMiddleCenterHS);
			alignCenterToggle.ExecuteEvent += OnAlignCenterExecute;
			alignRightToggle = CreateToggleButton(2915);
			alignRightToggle.SmallImage = ToUIImage(Properties.Resources.AlignTableCellMiddleRightHS);
			alignRightToggle.ExecuteEvent += OnAlignRightExecute;

			// Command buttons carry their CommandId in Tag and share OnCommandButtonExecute, which
			// forwards that ID to the active view. A further button of this kind needs only a Tag
			// and that handler.
			bringToFrontButton = CreateButton(3001);
			bringToFrontButton.Tag = CommandId.eSetBackLocation;
			bringToFrontButton.SmallImage = ToUIImage(Properties.Resources.BringToFrontHS);
			bringToFrontButton.ExecuteEvent += OnCommandButtonExecute;
			sendToBackButton = CreateButton(3002);
			sendToBackButton.Tag = CommandId.eSetForwardLocation;
			sendToBackButton.SmallImage = ToUIImage(Properties.Resources.SendToBackHS);
			sendToBackButton.ExecuteEvent += OnCommandButtonExecute;

			// The dropdown is kept in a field so that RefreshElementState can enable or disable
			// the whole group at once. The align and distribute buttons inside it are not stored.
			alignDropDown = new RibbonLib.Controls.RibbonDropDownButton(ribbon, 3023);
			RibbonLib.Controls.RibbonButton alignLeftButton = CreateButton(3003);
			alignLeftButton.Tag = CommandId.eAlignLeft;
			alignLeftButton.SmallImage = ToUIImage(Properties.Resources.AlignObjectsLeftHS);
			alignLeftButton.ExecuteEvent += OnCommandButtonExecute;
			RibbonLib.Controls.RibbonButton alignCenterVertButton = CreateButton(3004);
			alignCenterVertButton.Tag = CommandId.eAlignCenter;
			alignCenterVertButton.SmallImage = ToUIImage(Properties.Resources.AlignObjectsCenteredVerticalHS);
			alignCenterVertButton.ExecuteEvent += OnCommandButtonExecute;
			RibbonLib.Controls.RibbonButton alignRightButton = CreateButton(3005);
			alignRightButton.Tag = CommandId.eAlignRight;
			alignRightButton.SmallImage = ToUIImage(Properties.Resources.AlignObjectsRightHS);
			alignRightButton.ExecuteEvent += OnCommandButtonExecute;
			RibbonLib.Controls.RibbonButton alignTopButton = CreateButton(3006);
			alignTopButton.Tag = CommandId.eAlignTop;
			alignTopButton.SmallImage = ToUIImage(Properties.Resources.AlignObjectsTopHS);
			alignTopButton.ExecuteEvent += OnCommandButtonExecute;
			RibbonLib.Controls.RibbonButton alignCenterHorzButton = CreateButton(3007);
			alignCenterHorzButton.Tag = CommandId.eAlignMiddle;
			alignCenterHorzButton.SmallImage = ToUIImage(Properties.Resources.AlignObjectsCenteredHorizontalHS);
			alignCenterHorzButton.ExecuteEvent += OnCommandButtonExecute;
			RibbonLib.Controls.RibbonButton alignBottomButton = CreateButton(3008);
			alignBottomButton.Tag = CommandId.eAlignBottom;
			alignBottomButton.SmallImage = ToUIImage(Properties.Resources.AlignObjectsBottomHS);
			alignBottomButton.ExecuteEvent += OnCommandButtonExecute;
			RibbonLib.Controls.RibbonButton distributeHorzButton = CreateButton(3024);
			distributeHorzButton.Tag = CommandId.eSpaceHorizontal;
			distributeHorzButton.ExecuteEvent += OnCommandButtonExecute;
			RibbonLib.Controls.RibbonButton distributeVertButton = CreateButton(3025);
			distributeVertButton.Tag = CommandId.eSpaceVertical;
			distributeVertButton.ExecuteEvent += OnCommandButtonExecute;

			// This button sends CommandId.eEditContext through the same Tag dispatch as the align
			// buttons.
			alignSelectedButton = CreateButton(3219);
			alignSelectedButton.Tag = CommandId.eEditContext;
			alignSelectedButton.ExecuteEvent += OnCommandButtonExecute;

			// All four anchor toggles share one image; only their command IDs and handlers tell
			// them apart.
			anchorTopToggle = CreateToggleButton(2920);
			anchorTopToggle.SmallImage = ToUIImage(Properties.Resources.AlignTableCellMiddleLeftJustHS);
			anchorTopToggle.ExecuteEvent += OnAnchorTopExecute;
			anchorLeftToggle = CreateToggleButton(2921);
			anchorLeftToggle.SmallImage = ToUIImage(Properties.Resources.AlignTableCellMiddleLeftJustHS);
			anchorLeftToggle.ExecuteEvent += OnAnchorLeftExecute;
			anchorRightToggle = CreateToggleButton(2922);
			anchorRightToggle.SmallImage = ToUIImage(Properties.Resources.AlignTableCellMiddleLeftJustHS);
			anchorRightToggle.ExecuteEvent += OnAnchorRightExecute;
			anchorBottomToggle = CreateToggleButton(2923);
			anchorBottomToggle.SmallImage = ToUIImage(Properties.Resources.AlignTableCellMiddleLeftJustHS);
			anchorBottomToggle.ExecuteEvent += OnAnchorBottomExecute;
			addPageButton = CreateButton(3013);
			addPageButton.ExecuteEvent += OnAddPageExecute;
			deletePageButton = CreateButton(3014);
			deletePageButton.ExecuteEvent += OnDeletePageExecute;
			renamePageButton = CreateButton(3015);
			renamePageButton.ExecuteEvent += OnRenamePageExecute;
			pageUpButton = CreateButton(3016);
			pageUpButton.ExecuteEvent += OnPageUpExecute;
			pageDownButton = CreateButton(3017);
			pageDownButton.ExecuteEvent += OnPageDownExecute;
			arrangeSizesButton = CreateButton(3010);
			arrangeSizesButton.ExecuteEvent += OnArrangeSizesExecute;
			arrangeLocationsButton = CreateButton(3011);
			arrangeLocationsButton.ExecuteEvent += OnArrangeLocationsExecute;
			// This spinner edits a global setting rather than anything in the layout.
			// OnMaxRetriesExecute writes the setting and RefreshFromContext reads it back into the
			// spinner.
			maxRetriesSpinner = CreateSpinner(3021);
			maxRetriesSpinner.ExecuteEvent += OnMaxRetriesExecute;
			maxRetriesSpinner.DecimalPlaces = 0;		// 整数入力
			maxRetriesSpinner.RepresentativeString = "000";
			addLabelButton = CreateButton(2901);
			addLabelButton.ExecuteEvent += OnAddLabelExecute;
			addBlankButton = CreateButton(2902);
			addBlankButton.ExecuteEvent += OnAddBlankExecute;
			addLinkedButton = CreateButton(2903);
			addLinkedButton.ExecuteEvent += OnAddLinkedExecute;
			addSpacerButton = CreateButton(2918);
			addSpacerButton.ExecuteEvent += OnAddSpacerExecute;
			groupButton = CreateButton(2924);
			groupButton.ExecuteEvent += OnGroupExecute;
			ungroupButton = CreateButton(2925);
			ungroupButton.ExecuteEvent += OnUngroupExecute;
			sequenceToggle = CreateToggleButton(3019);
			sequenceToggle.ExecuteEvent += OnSequenceExecute;

		}
		/// <summary>
		/// The Create helpers only bind a wrapper to this controller's ribbon, so they must run
		/// after the constructor has assigned the ribbon field.
		/// </summary>
		private RibbonLib.Controls.RibbonButton CreateButton(uint paramUInt32) {
			return new RibbonLib.Controls.RibbonButton(ribbon, paramUInt32);
		}
		private RibbonLib.Controls.RibbonToggleButton CreateToggleButton(uint paramUInt32) {
			return new RibbonLib.Controls.RibbonToggleButton(ribbon, paramUInt32);
		}
		private RibbonLib.Controls.RibbonCheckBox CreateCheckBox(uint paramUInt32) {
			return new RibbonLib.Controls.RibbonCheckBox(ribbon, paramUInt32);
		}
		private RibbonLib.Controls.RibbonComboBox CreateComboBox(uint paramUInt32) {
			return new RibbonLib.Controls.RibbonComboBox(ribbon, paramUInt32);
		}
		private RibbonLib.Controls.RibbonSplitButtonGallery CreateGallery(uint paramUInt32) {
			return new RibbonLib.Controls.RibbonSplitButtonGallery(ribbon, paramUInt32);
		}
		private RibbonLib.Controls.RibbonDropDownColorPicker CreateColorPicker(uint paramUInt32) {
			return new RibbonLib.Controls.RibbonDropDownColorPicker(ribbon, paramUInt32);
		}
		private RibbonLib.Controls.RibbonSpinner CreateSpinner(uint paramUInt32) {
			return new RibbonLib.Controls.RibbonSpinner(ribbon, paramUInt32);
		}
		/// <summary>
		/// MakeTransparent turns the pixels equal to Color.Transparent transparent in the passed
		/// bitmap itself, and the bitmap is then converted for the ribbon.
		/// </summary>
		private RibbonLib.Interop.IUIImage ToUIImage(Bitmap paramBitmap) {
			paramBitmap.MakeTransparent(Color.Transparent);
			return ribbon.ConvertToUIImage(paramBitmap);
		}
		/// <summary>
		/// Dispatches on the CommandId stored in the sending button's Tag; when no view is active
		/// the click is ignored. The cast relies on every subscriber being a RibbonButton with a
		/// CommandId Tag, as set up in InitializeComponents.
		/// </summary>
		private void OnCommandButtonExecute(object paramObject, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			RibbonLib.Controls.RibbonButton ribbonButton = paramObject as RibbonLib.Controls.RibbonButton;
			AddinView activeForm = mainForm.GetActiveView();
			if(activeForm == null) return;
			activeForm.ExecuteCommand((CommandId) ribbonButton.Tag);
		}
		private void OnAlignLeftExecute(object paramObject1, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			ApplyAlignment(ContextLayout.TextAlignment.Left);
		}
		private void OnAlignCenterExecute(object paramObject1, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			ApplyAlignment(ContextLayout.TextAlignment.Center);
		}
		private void OnAlignRightExecute(object paramObject1, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			ApplyAlignment(ContextLayout.TextAlignment.Right);
		}
		/// <summary>
		/// Records a MultiPartChange over the current selection before changing it, then sets the
		/// alignment on each selected item and turns on only the matching toggle. Any value other
		/// than Center or Right turns on the Left toggle. Example: choosing Right with two items
		/// selected gives both items Alignment Right and leaves the toggles off, off, on.
		/// </summary>
		private void ApplyAlignment(ContextLayout.TextAlignment paramAlignment) {
			List<ContextLayout.LayoutItem> list = layout.GetSelectedItems();
			undoService.AddAction(MultiPartChange.Create(context, list));
			foreach(ContextLayout.LayoutItem item in list) {
				item.Alignment = paramAlignment;
			}
			switch(paramAlignment) {
				case ContextLayout.TextAlignment.Center:
				alignLeftToggle.BooleanValue = false;
				alignCenterToggle.BooleanValue = true;
				alignRightToggle.BooleanValue = false;
				break;
				case ContextLayout.TextAlignment.Right:
				alignLeftToggle.BooleanValue = false;
				alignCenterToggle.BooleanValue = false;
				alignRightToggle.BooleanValue = true;
				break;
				default:
				alignLeftToggle.BooleanValue = true;
				alignCenterToggle.BooleanValue = false;
				alignRightToggle.BooleanValue = false;
				break;
			}
			// designer is null for a context that has no view yet; the selected items are still
			// updated.
			if(designer != null)
				designer.RefreshView();
		}
		private void OnAnchorLeftExecute(object paramObject1, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			ApplyAnchor(AnchorStyles.Left, anchorLeftToggle.BooleanValue);
		}
		private void OnAnchorTopExecute(object paramObject1, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			ApplyAnchor(AnchorStyles.Top, anchorTopToggle.BooleanValue);
		}
		private void OnAnchorBottomExecute(object paramObject1, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			ApplyAnchor(AnchorStyles.Bottom, anchorBottomToggle.BooleanValue);
		}
		private void OnAnchorRightExecute(object paramObject1, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			ApplyAnchor(AnchorStyles.Right, anchorRightToggle.BooleanValue);
		}
		/// <summary>
		/// Adds or clears one anchor flag on the selected items, touching only those whose flag
		/// differs from the wanted state. The toggle's BooleanValue after the click is that wanted
		/// state. Example: an item anchored Top|Left becomes Top when the Left toggle is turned
		/// off, and an item anchored Top becomes Top|Left when it is turned on.
		/// </summary>
		private void ApplyAnchor(AnchorStyles paramAnchorStyles, bool paramBoolean) {
			foreach(ContextLayout.LayoutItem item in layout.GetSelectedItems()) {
				if((item.Anchor & paramAnchorStyles) == paramAnchorStyles) {
					if(!paramBoolean) {
						item.Anchor = (AnchorStyles) (((int) item.Anchor) & ~((int) paramAnchorStyles));
					}
				} else {
					if(paramBoolean) {
						item.Anchor |= paramAnchorStyles;
					}
				}
			}
		}
		/// <summary>
		/// Proposes the first free name made of the base text plus a counter, lets the user edit
		/// it, then creates the page. The counter starts at 1 and the loop stops at the first
		/// unused name, so with Names {ページ1, ページ2} the proposal is ページ3.
		/// </summary>
		private void OnAddPageExecute(object paramObject, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			string str = "ページ";
			string inputText = str;
			int num = 1;
			do {
				inputText = str + (num++).ToString();
			}
			while(layout.Names.Contains(inputText));
			InputDialog dialog = new InputDialog("新しいページ名の入力");
			// ValidateNewPageName keeps the dialog from accepting an empty or duplicate name.
			dialog.ValidateName += ValidateNewPageName;
			if(!dialog.ShowInput(ref inputText, mainForm))
				return;
			// When there are no pages yet, no items are added. Instead every existing item is
			// moved onto the new page, so the first page takes over the current layout.
			if(layout.Names.Count == 0) {
				foreach(ContextLayout.LayoutItem item in layout.Items) {
					item.ContextKey = inputText;
				}
			} else {
				// A later page gets its own preset buttons, checked or not according to the ribbon
				// checkboxes. It also gets every button-triggered user command that is not a
				// system command, unchecked, and every property not yet placed on any page.
				UserCommand registerCommand;
				UserCommand cancelCommand;
				UserCommand newCommand;
				UserCommand deleteCommand;
				layout.FindPresetCommands(out registerCommand, out cancelCommand, out newCommand, out deleteCommand);
				layout.AddCommandButton(newCommand, inputText, newCheck.BooleanValue);
				layout.AddCommandButton(cancelCommand, inputText, cancelCheck.BooleanValue);
				layout.AddCommandButton(registerCommand, inputText, registerCheck.BooleanValue);
				layout.AddCommandButton(deleteCommand, inputText, deleteCheck.BooleanValue);
				foreach(UserCommand userCommand in context.UserCommands) {
					if(userCommand.Trigger == UserCommand.TriggerType.Button && !userCommand.IsSystemCommand) {
						layout.AddCommandButton(userCommand, inputText, false);
					}
				}
				// Passing null to GetUnplacedProperties skips the page filter, so a property
				// already placed on any page is left off the new one. LayoutItems runs after each
				// property is added.
				foreach(Context.Property property in GetUnplacedProperties(null)) {
					layout.AddPropertyItems(property, inputText, false);
					layout.LayoutItems(null);
				}
			}
			// The name is added to Names only after the page's items have been created.
			layout.Names.Add(inputText);
			designer.RefreshView();
		}
		/// <summary>
		/// Returns true only for a non-empty name not already in Names. Each failure shows a
		/// warning over the main form and returns false.
		/// </summary>
		private bool ValidateNewPageName(string paramString) {
			if(string.IsNullOrEmpty(paramString)) {
				Startup.ShowWarning((LocalizedMessage) "ページ名を入力してください。", mainForm);
			} else if(layout.Names.Contains(paramString)) {
				Startup.ShowWarning(LocalizedMessage.CreateMessage("{0}というページは、既にこのパネルで定義されています。", new object[] {paramString}), mainForm);
			} else {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Removes the current page. If other pages remain, the first of them becomes current and
		/// every item matching the deleted page is dropped. If none remain, those items are kept
		/// with ContextKey set to null and layout.Name becomes null. Example: deleting A from [A,
		/// B] leaves [B], removes A's items and makes B current.
		/// </summary>
		private void OnDeletePageExecute(object paramObject, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			if(layout.Name == null) return;
			layout.Names.Remove(layout.Name);
			string nextName = null;
			// layout.Name still holds the deleted page during the item loops below; it is
			// reassigned only at the end, after MatchesCurrentName has picked out the affected
			// items.
			if(layout.Names.Count > 0) {
				nextName = layout.Names[0];
				List<ContextLayout.LayoutItem> list = layout.Items;
				List<ContextLayout.LayoutItem> remaining = new List<ContextLayout.LayoutItem>();
				foreach(ContextLayout.LayoutItem item in list) {
					if(!layout.MatchesCurrentName(item)) remaining.Add(item);
				}
				// The list obtained from layout.Items is rebuilt in place with only the kept
				// items.
				list.Clear();
				list.AddRange(remaining);
			} else {
				foreach(ContextLayout.LayoutItem item in layout.Items) {
					if(layout.MatchesCurrentName(item))
						item.ContextKey = nextName;
				}
			}
			layout.Name = nextName;
			designer.RefreshView();
			// RefreshFromContext reloads the ribbon for the page that is now current.
			RefreshFromContext();
		}
		/// <summary>
		/// Renames the current page and its items' ContextKey while keeping the page order; the
		/// current Name follows the new name.
		/// </summary>
		private void OnRenamePageExecute(object paramObject, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			if(layout.Name == null) return;
			string str = layout.Name;
			string inputText = str;
			InputDialog dialog = new InputDialog("ページ名の変更");
			dialog.ValidateName += ValidateRenamedPageName;
			if(!dialog.ShowInput(ref inputText, mainForm))
				return;
			// Builds a new Names list with the old name swapped for the new one at the same
			// position: renaming B to X in [A, B, C] gives [A, X, C].
			List<string> list = new List<string>();
			foreach(string name in layout.Names) {
				if(name == str)
					list.Add(inputText);
				else
					list.Add(name);
			}
			layout.Names = list;
			foreach(ContextLayout.LayoutItem item in layout.Items) {
				if(item.ContextKey == str)
					item.ContextKey = inputText;
			}
			layout.Name = inputText;
		}
		/// <summary>
		/// Unlike ValidateNewPageName, this accepts the current page's own name, so confirming the
		/// dialog unchanged succeeds. Any other name already in Names is rejected with a warning.
		/// </summary>
		private bool ValidateRenamedPageName(string paramString) {
			if(string.IsNullOrEmpty(paramString)) {
				Startup.ShowWarning((LocalizedMessage) "ページ名を入力してください。", mainForm);
			} else {
				if(paramString == layout.Name)
					return true;
				if(layout.Names.Contains(paramString)) {
					Startup.ShowWarning((LocalizedMessage) (paramString + "というページは、既にこのパネルで定義されています。"), mainForm);
				} else {
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Moves the current page one place earlier in Names, so [A, B, C] with B current becomes
		/// [B, A, C]. On the first page nothing moves, but FilterByNames and the redraw still run.
		/// </summary>
		private void OnPageUpExecute(object paramObject, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			string name = layout.Name;
			if(name == null) return;
			List<string> list = layout.Names;
			// Nothing happens when there is no current page or it is missing from Names.
			if((list.Count == 0) || !list.Contains(name)) return;
			int index = list.IndexOf(name);
			if(0 < index) {
				list.Remove(name);
				list.Insert(index - 1, name);
			}
			layout.FilterByNames(list);
			designer.RefreshView();
		}
		/// <summary>
		/// Mirror of OnPageUpExecute: [A, B, C] with B current becomes [A, C, B]. On the last page
		/// the order is kept.
		/// </summary>
		private void OnPageDownExecute(object paramObject, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			string name = layout.Name;
			if(name == null)
				return;
			List<string> list = layout.Names;
			if((list.Count == 0) || !list.Contains(name))
				return;
			int index = list.IndexOf(name);
			if((index + 1) < list.Count) {
				list.Remove(name);
				list.Insert(index + 1, name);
			}
			layout.FilterByNames(list);
			designer.RefreshView();
		}
		private void OnArrangeSizesExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			designer.ApplyAutoArrange(true);
		}
		private void OnArrangeLocationsExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			designer.ApplyAutoArrange(false);
		}
		/// <summary>
		/// The cast truncates the spinner's decimal toward zero before it is stored in the global
		/// AppConstants.MaxRetries.
		/// </summary>
		private void OnMaxRetriesExecute(object paramObject, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			AppConstants.MaxRetries = (int) maxRetriesSpinner.DecimalValue;
		}
		/// <summary>
		/// Takes plain EventArgs and is internal, so it can also be called outside the ribbon event
		/// path. It asks for a caption, accepting an empty one, and places a label of the layout's
		/// default control size at the next free point of the current page. Cancelling the dialog
		/// adds nothing.
		/// </summary>
		internal void OnAddLabelExecute(object paramObject, EventArgs paramEventArgs) {
			InputDialog dialog = new InputDialog("ラベルの見出しの入力");
			dialog.AllowEmpty = true;
			if(dialog.ShowDialog(mainForm) != DialogResult.OK)
				return;
			string caption = dialog.InputText;
			Size size = layout.DefaultControlSize();
			ContextLayout.LayoutItem item = layout.AddLabelItem(caption);
			item.Location = layout.GetNextPoint(layout.Name);
			item.Height = size.Height;
			item.Width = size.Width;
			item.IsHidden = true;
			item.IsPlaced = true;
			designer.SelectOnly(item);
			designer.RefreshView();
		}
		internal void OnAddBlankExecute(object paramObject, EventArgs paramEventArgs) {
			ContextLayout.LayoutItem item = layout.AddLineItem();
			item.IsActive = true;
			item.IsPlaced = true;
			designer.SelectOnly(item);
			designer.RefreshView();
		}
		/// <summary>
		/// Of the add handlers here, this one records the addition with the undo service, through a
		/// PartAddCommand for the new box item. It fetches the service from the main form rather
		/// than using the field.
		/// </summary>
		internal void OnAddLinkedExecute(object paramObject, EventArgs paramEventArgs) {
			ContextLayout.LayoutItem item = layout.AddBoxItem();
			item.IsPlaced = true;
			mainForm.GetService<UndoService>().AddAction(new PartAddCommand(item));
			designer.SelectOnly(item);
			designer.RefreshView();
		}
		internal void OnAddSpacerExecute(object paramObject1, EventArgs paramEventArgs) {
			ContextLayout.LayoutItem item = layout.AddEllipseItem();
			item.IsPlaced = true;
			designer.SelectOnly(item);
			designer.RefreshView();
		}
		internal void OnGroupExecute(object paramObject1, EventArgs paramEventArgs) {
			designer.AddImage();
			designer.RefreshView();
		}
		internal void OnUngroupExecute(object paramObject1, EventArgs paramEventArgs) {
			designer.AddNewItem();
			designer.RefreshView();
		}
		/// <summary>
		/// Clamps the spinner value to at most 20, so 35 becomes 20, and applies it only to graphic
		/// items. The undo snapshot still covers every selected item.
		/// </summary>
		private void OnBorderWidthExecute(object paramObject, EventArgs paramEventArgs) {
			int num = (int) borderWidthSpinner.DecimalValue;
			if(num > 20) num = 20;
			List<ContextLayout.LayoutItem> list = layout.GetSelectedItems();
			undoService.AddAction(MultiPartChange.Create(context, list));
			foreach(ContextLayout.LayoutItem item in list) {
				if(!item.IsGraphic)
					continue;
				item.BorderWidth = num;
			}
			designer.RefreshView();
		}
		/// <summary>
		/// Raised for either gallery when its item collection becomes available; it rebuilds
		/// controlGallery from the unplaced properties.
		/// </summary>
		private void OnGalleryItemsSourceReady(object paramObject, EventArgs paramEventArgs) {
			FillControlGallery();
		}
		/// <summary>
		/// Places the clicked property on the current page, then removes that entry from the
		/// gallery so it keeps listing only unplaced properties. The entry is found by reference,
		/// comparing each collection item with the executed property set; without a match the
		/// gallery is left as it is. An entry without a Context.Property Tag only causes a redraw.
		/// </summary>
		private void OnControlGalleryExecute(object paramObject, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			RibbonLib.GalleryItemPropertySet itemProperty = paramExecuteEventArgs.CommandExecutionProperties as RibbonLib.GalleryItemPropertySet;
			if(itemProperty == null) return;
			RibbonLib.Interop.IUICollection items = controlGallery.ItemsSource;
			Context.Property property = itemProperty.Tag as Context.Property;
			if(property != null) {
				layout.AddPropertyItems(property, layout.Name, true);
				layout.LayoutItems(null);
			}
			designer.RefreshView();
			uint itemCount;
			items.GetCount(out itemCount);
			for(uint i = 0; i < itemCount; i++) {
				object item;
				items.GetItem(i, out item);
				if(itemProperty == item) {
					items.RemoveAt(i);
					break;
				}
			}
		}
		/// <summary>
		/// Places every property not yet on the current page, runs LayoutItems once for the whole
		/// batch and empties the gallery. context.StoreState is the same layout that
		/// RefreshFromContext stored in the layout field, so its Name is the current page.
		/// </summary>
		private void OnAddAllExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			foreach(Context.Property property in GetUnplacedProperties(context.StoreState.Name)) {
				layout.AddPropertyItems(property, layout.Name, true);
			}
			layout.LayoutItems(null);
			controlGallery.ItemsSource.Clear();
			designer.RefreshView();
		}
		/// <summary>
		/// Flips the designer's sequence-numbering mode and forces the toggle to match it, rather
		/// than using the toggle's own state. Entering the mode puts a prompt in the status bar.
		/// </summary>
		private void OnSequenceExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			designer.IsSequenceNumbered = !designer.IsSequenceNumbered;
			sequenceToggle.BooleanValue = designer.IsSequenceNumbered;
			if(designer.IsSequenceNumbered) {
				mainForm.SetStatusText("強調表示された入力域をタブ移動順に選択してください。");
			}
		}
		private void OnLayoutDirtyExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			layout.IsDirty = layoutDirtyCheck.BooleanValue;
			designer.RefreshView();
		}
		/// <summary>
		/// Each preset checkbox handler writes its state for one preset button type into the layout
		/// and redraws. UpdateLayoutControls reads the same flags back.
		/// </summary>
		private void OnRegisterExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			layout.SetPresetChecked(UserCommand.PresetButtonType.Register, registerCheck.BooleanValue);
			designer.RefreshView();
		}
		private void OnCancelExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			layout.SetPresetChecked(UserCommand.PresetButtonType.Cancel, cancelCheck.BooleanValue);
			designer.RefreshView();
		}
		private void OnNewExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			layout.SetPresetChecked(UserCommand.PresetButtonType.New, newCheck.BooleanValue);
			designer.RefreshView();
		}
		private void OnDeleteExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			layout.SetPresetChecked(UserCommand.PresetButtonType.Delete, deleteCheck.BooleanValue);
			designer.RefreshView();
		}
		private void OnAddCommandExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			designer.AddCommand();
		}
		private void OnAddFunctionExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			designer.AddFunctionButton();
		}
		/// <summary>
		/// With nothing selected, only the font control's background color is used: it becomes the
		/// form background, and the canvas is repainted when a designer exists. Otherwise the
		/// handler records undo, builds the style from the bold, italic, underline and
		/// strikethrough states, and stores family and style as a compact font string on each
		/// selected item.
		/// </summary>
		private void OnFontExecute(object paramObject, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			List<ContextLayout.LayoutItem> list = layout.GetSelectedItems();
			if(list.Count == 0) {
				context.FormBackColor = fontControl.BackgroundColor;
				if(designer != null) {
					designer.SetCanvasBackColor(context.FormBackColor);
					return;
				}
			} else if(designer != null) {
				undoService.AddAction(MultiPartChange.Create(context, list));
				FontStyle fontStyle = FontStyle.Regular;
				if(fontControl.Bold == RibbonLib.Interop.FontProperties.Set) {
					fontStyle |= FontStyle.Bold;
				}
				if(fontControl.Italic == RibbonLib.Interop.FontProperties.Set) {
					fontStyle |= FontStyle.Italic;
				}
				if(fontControl.Underline == RibbonLib.Interop.FontUnderline.Set) {
					fontStyle |= FontStyle.Underline;
				}
				if(fontControl.Strikethrough == RibbonLib.Interop.FontProperties.Set) {
					fontStyle |= FontStyle.Strikeout;
				}
				// The Font is built with a fixed size of 9; the size chosen in the control is
				// applied separately below.
				Font font = new Font(fontControl.Family, 9, fontStyle);
				int size = (int) fontControl.Size;
				foreach(ContextLayout.LayoutItem item in list) {
					item.FontName = ContextLayout.FontToCompactString(font);
					// A size of 0 is what UpdateFont shows for a selection with mixed sizes, so
					// skipping it keeps each item's own FontSize.
					if(size > 0)
						item.FontSize = size;
				}
				designer.RefreshView();
			}
		}
		/// <summary>
		/// Color.Transparent stands for no color: the picker is switched to its no-color swatch
		/// type and shown with SystemColors.Control. Any other color is shown as it is, and
		/// ColorType is left unchanged for it here.
		/// </summary>
		private void SetPickerColor(RibbonLib.Controls.RibbonDropDownColorPicker paramRibbonDropDownColorPicker, Color paramColor) {
			if(paramColor == Color.Transparent) {
				paramRibbonDropDownColorPicker.ColorType = RibbonLib.Interop.SwatchColorType.NoColor;
				paramColor = SystemColors.Control;
			}
			paramRibbonDropDownColorPicker.Color = paramColor;
		}
		/// <summary>
		/// Returns a ribbon image of a 16x16 swatch filled with the color and outlined in gray. The
		/// bitmap is drawn on the first request for a color and cached in swatchImages, but the
		/// ribbon image is converted again on each call.
		/// </summary>
		private RibbonLib.Interop.IUIImage GetSwatchImage(Color paramColor) {
			Bitmap swatch;
			if(!swatchImages.TryGetValue(paramColor, out swatch)) {
				swatch = new Bitmap(16, 16);
				Graphics localGraphics = Graphics.FromImage(swatch);
				localGraphics.Clear(paramColor);
				localGraphics.DrawRectangle(Pens.Gray, 0, 0, 15, 15);
				localGraphics.Dispose();
				swatchImages[paramColor] = swatch;
			}
			return ribbon.ConvertToUIImage(swatch);
		}
		/// <summary>
		/// The four position and size spinners follow one pattern: read the integer value, record a
		/// MultiPartChange of the selection, assign the value to every selected item and redraw.
		/// Example: entering 120 in the width spinner with three items selected makes all three 120
		/// wide.
		/// </summary>
		private void OnWidthExecute(object paramObject, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			int width = (int) widthSpinner.DecimalValue;
			List<ContextLayout.LayoutItem> list = layout.GetSelectedItems();
			undoService.AddAction(MultiPartChange.Create(context, list));
			foreach(ContextLayout.LayoutItem item in list) {
				item.Width = width;
			}
			designer.RefreshView();
		}
		private void OnHeightExecute(object paramObject, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			int height = (int) heightSpinner.DecimalValue;
			List<ContextLayout.LayoutItem> list = layout.GetSelectedItems();
			undoService.AddAction(MultiPartChange.Create(context, list));
			foreach(ContextLayout.LayoutItem item in list) {
				item.Height = height;
			}
			designer.RefreshView();
		}
		private void OnLeftExecute(object paramObject, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			int num = (int) leftSpinner.DecimalValue;
			List<ContextLayout.LayoutItem> list = layout.GetSelectedItems();
			undoService.AddAction(MultiPartChange.Create(context, list));
			foreach(ContextLayout.LayoutItem item in list) {
				item.Left = num;
			}
			designer.RefreshView();
		}
		private void OnTopExecute(object paramObject, RibbonLib.Controls.Events.ExecuteEventArgs paramExecuteEventArgs) {
			int num = (int) topSpinner.DecimalValue;
			List<ContextLayout.LayoutItem> list = layout.GetSelectedItems();
			undoService.AddAction(MultiPartChange.Create(context, list));
			foreach(ContextLayout.LayoutItem item in list) {
				item.Top = num;
			}
			designer.RefreshView();
		}
		/// <summary>
		/// SetPickerColor is called with the picker's own color, which switches it to the no-color
		/// type when that color is Transparent. The chosen color then goes to every selected item.
		/// </summary>
		private void OnForeColorExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			SetPickerColor(foreColorPicker, foreColorPicker.Color);
			foreach(ContextLayout.LayoutItem item in layout.GetSelectedItems()) {
				item.ForeColor = foreColorPicker.Color;
			}
			designer.RefreshView();
		}
		/// <summary>
		/// Maps the picker's swatch type to a color: no color becomes Transparent, automatic
		/// becomes the Control system color, and any other type uses the picked color. The result
		/// goes to every selected item or, when nothing is selected, to the form background and the
		/// canvas. RefreshElementState leaves this picker enabled with no selection, which is the
		/// case that reaches the form background.
		/// </summary>
		private void OnBackColorExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			if(designer == null) return;
			Color color = backColorPicker.Color;
			if(backColorPicker.ColorType == RibbonLib.Interop.SwatchColorType.NoColor) {
				color = Color.Transparent;
			} else if(backColorPicker.ColorType == RibbonLib.Interop.SwatchColorType.Automatic) {
				color = Color.FromKnownColor(KnownColor.Control);
			}
			SetPickerColor(backColorPicker, color);
			List<ContextLayout.LayoutItem> list = layout.GetSelectedItems();
			// The undo snapshot is taken even when the list is empty and only the form color
			// changes.
			undoService.AddAction(MultiPartChange.Create(context, list));
			if(0 < list.Count) {
				foreach(ContextLayout.LayoutItem item in list) {
					item.BackColor = color;
				}
				designer.RefreshView();
			} else {
				context.FormBackColor = color;
				designer.SetCanvasBackColor(context.FormBackColor);
			}
		}
		/// <summary>
		/// Copies the layout checkboxes and the panel-type and edge combos into the context and
		/// layout, then rebuilds the cached view. Intermediary contexts are skipped entirely.
		/// Turning Calculated on also clears IsDirty and unchecks dirtyCheck.
		/// </summary>
		private void OnApplyLayoutExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			if(context.ContextType == Context.UseType.Intermediary) return;
			AddinView panelForm = context.GetCachedSource();
			layout.ShowFooter = footerCheck.BooleanValue;
			layout.IsEnabled = enabledCheck.BooleanValue;
			context.AllowInsert = allowInsertCheck.BooleanValue;
			context.AllowUpdate = allowUpdateCheck.BooleanValue;
			context.AllowDelete = allowDeleteCheck.BooleanValue;
			context.IsEnumerationContext = enumerationContextCheck.BooleanValue;
			context.IsCalculated = calculatedCheck.BooleanValue;
			if(context.IsCalculated) {
				context.IsDirty = false;
				dirtyCheck.BooleanValue = false;
			}
			// flag starts true when the current mode is neither Form nor Both. The grid, menu and
			// canvas choices clear it and the form and both choices keep it, so it stays true only
			// when switching from another mode into Form or Both. Example: Grid to 入力フォーム keeps it
			// true; Form to 両方 leaves it false.
			bool flag = (layout.ViewMode != ContextLayout.ViewMode2.Form) && (layout.ViewMode != ContextLayout.ViewMode2.Both);
			// The form and menu choices both map to ViewMode2.Form and differ only in IsBusy,
			// which the form choice sets false and the menu choice true.
			switch(panelTypeCombo.StringValue) {
				case "表形式":
				layout.ViewMode = ContextLayout.ViewMode2.Grid;
				flag = false;
				break;
				case "入力フォーム":
				layout.ViewMode = ContextLayout.ViewMode2.Form;
				layout.IsBusy = false;
				break;
				case "両方":
				layout.ViewMode = ContextLayout.ViewMode2.Both;
				break;
				case "メニュー":
				layout.ViewMode = ContextLayout.ViewMode2.Form;
				layout.IsBusy = true;
				flag = false;
				break;
				case "作図画面":
				layout.ViewMode = ContextLayout.ViewMode2.Canvas;
				flag = false;
				break;
			}
			layout.AnchorSide = ContextLayout.ParseEdge(edgeCombo.StringValue);
			panelForm.RebuildLayout();
			// Items are reset, and the view rebuilt a second time, only when flag is set and
			// nothing is selected.
			if(flag && layout.CountSelected() == 0L) {
				layout.ResetItems();
				panelForm.RebuildLayout();
				if(designer != null) {
					designer.RefreshView();
				}
			}
			// UpdateViewModeSelection reselects both combos from the selected context's stored
			// layout after the change.
			UpdateViewModeSelection();
			panelForm.RefreshPanel();
			project.MarkDirty();
		}
		/// <summary>
		/// The label order fixes the indexes that UpdateViewModeSelection selects: 0 grid, 1 form,
		/// 2 both, 3 menu, and 4 canvas, which exists only when the optional feature is on.
		/// OnApplyLayoutExecute matches the same labels as strings, so a label changed here needs
		/// its case there changed too.
		/// </summary>
		private void OnPanelTypeItemsReady(object sender, EventArgs e) {
			RibbonLib.Interop.IUICollection items = panelTypeCombo.ItemsSource;
			FillCollection(items, new string[] {
				"表形式",
				"入力フォーム",
				"両方",
				"メニュー"
			});
			if(Startup.HasOptionalFeature) {
				items.Add(new RibbonLib.GalleryItemPropertySet {
					Label = "作図画面",
					CategoryID = uint.MaxValue
				});
			}
			// Grid is preselected each time the items are filled.
			panelTypeCombo.StringValue = "表形式";
		}
		/// <summary>
		/// The order top, bottom, left, right matches edgeCombo indexes 0 to 3 in
		/// UpdateViewModeSelection. Left is preselected.
		/// </summary>
		private void OnEdgeItemsReady(object sender, EventArgs e) {
			FillCollection(edgeCombo.ItemsSource, new string[] {
				"上",
				"下",
				"左",
				"右"
			});
			edgeCombo.StringValue = "左";
		}
		/// <summary>
		/// Pushes the selected context's view mode and anchor edge into the two combos.
		/// panelTypeCombo is enabled only when the context has a cached view, and edgeCombo only
		/// for Form and Both. A Form layout selects index 3 (menu) when IsBusy is set and 1 (form)
		/// otherwise. Modes or edges outside the listed cases leave the selection unchanged.
		/// </summary>
		internal void UpdateViewModeSelection() {
			if(project == null) return;
			Context selectedContext = project.SelectedContext;
			if(selectedContext == null) return;
			bool panelVisible = selectedContext.GetCachedSource() != null;
			panelTypeCombo.Enabled = panelVisible;
			ContextLayout sheet = selectedContext.StoreState;
			if(sheet == null) return;
			switch(sheet.ViewMode) {
				case ContextLayout.ViewMode2.Grid:
				panelTypeCombo.SelectedItem = 0;
				edgeCombo.Enabled = false;
				break;
				case ContextLayout.ViewMode2.Form:
				if(sheet.IsBusy) {
					panelTypeCombo.SelectedItem = 3;
				} else {
					panelTypeCombo.SelectedItem = 1;
				}
				edgeCombo.Enabled = true;
				break;
				case ContextLayout.ViewMode2.Both:
				panelTypeCombo.SelectedItem = 2;
				edgeCombo.Enabled = true;
				break;
				case ContextLayout.ViewMode2.Canvas:
				panelTypeCombo.SelectedItem = 4;
				edgeCombo.Enabled = false;
				break;
				default:
				break;
			}
			switch(sheet.AnchorSide) {
				case ContextLayout.Edge.Top:
				edgeCombo.SelectedItem = 0;
				return;
				case ContextLayout.Edge.Bottom:
				edgeCombo.SelectedItem = 1;
				return;
				case ContextLayout.Edge.Left:
				edgeCombo.SelectedItem = 2;
				return;
				case ContextLayout.Edge.Right:
				edgeCombo.SelectedItem = 3;
				return;
				default:
				return;
			}
		}
		/// <summary>
		/// These checkbox handlers each write one flag to the context or its layout and mark the
		/// project dirty.
		/// </summary>
		private void OnDirtyExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			context.IsDirty = dirtyCheck.BooleanValue;
			project.MarkDirty();
		}
		private void OnSortedExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			context.IsSorted = sortedCheck.BooleanValue;
			project.MarkDirty();
		}
		private void OnAutoSizeExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			context.StoreState.IsAutoSize = autoSizeCheck.BooleanValue;
			project.MarkDirty();
		}
		/// <summary>
		/// The four display flags below also refresh the cached panel view before marking the
		/// project dirty.
		/// </summary>
		private void OnVisibleExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			layout.IsVisible = visibleCheck.BooleanValue;
			RefreshPanel();
			project.MarkDirty();
		}
		private void OnHeaderExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			layout.ShowHeader = headerCheck.BooleanValue;
			RefreshPanel();
			project.MarkDirty();
		}
		private void OnShowNamesExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			layout.ShowNames = showNamesCheck.BooleanValue;
			RefreshPanel();
			project.MarkDirty();
		}
		private void OnLockedExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			layout.IsLocked = lockedCheck.BooleanValue;
			RefreshPanel();
			project.MarkDirty();
		}

		/// <summary>
		/// SetPickerColor normalizes both no color and automatic to the no-color state.
		/// context.PanelColor is written only when the picker then reports a color other than
		/// Transparent, and the cached panel is refreshed in every case.
		/// </summary>
		private void OnPanelColorExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			AddinView panel = context.GetCachedSource();
			RibbonLib.Interop.SwatchColorType colorType = panelColorPicker.ColorType;
			if(colorType == RibbonLib.Interop.SwatchColorType.NoColor ||
					colorType == RibbonLib.Interop.SwatchColorType.Automatic) {
				SetPickerColor(panelColorPicker, Color.Transparent);
			} else {
				SetPickerColor(panelColorPicker, panelColorPicker.Color);
			}
			if(panelColorPicker.Color != Color.Transparent) {
				context.PanelColor = panelColorPicker.Color;
			}
			project.MarkDirty();
			panel.RefreshPanel();
		}
		/// <summary>
		/// Precondition: the selected context has a cached view, whose panel is refreshed directly.
		/// </summary>
		private void RefreshPanel() {
			context.GetCachedSource().RefreshPanel();
		}
		/// <summary>
		/// Fills the data type combo with the model's display names; a null collection is skipped.
		/// </summary>
		private void OnDataTypeItemsReady(object sender, EventArgs e) {
			RibbonLib.Interop.IUICollection items = dataTypeCombo.ItemsSource;
			if(items == null) return;
			FillCollection(items, Model.japaneseTypeNames);
		}
		/// <summary>
		/// Only refills the format list for the chosen type. The property's data type changes only
		/// when OnApplyPropertyExecute runs.
		/// </summary>
		private void OnDataTypeExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			Model.DataTypes type = Model.GetDataTypeByName(dataTypeCombo.StringValue);
			FillFormats(type);
		}
		/// <summary>
		/// The labels list the control kinds. ParseKind and KindToLabel convert between these
		/// labels and ControlKind, so the labels have to stay in step with them. Some kinds share
		/// an icon.
		/// </summary>
		private void OnControlKindItemsReady(object sender, EventArgs e) {
			RibbonLib.Interop.IUICollection items = controlKindCombo.ItemsSource;
			if(items == null) return;
			items.Clear();
			AddGalleryItem(items, "テキスト", Canvas.ImageResource.TextBox_16x);
			AddGalleryItem(items, "テキスト(複数行)", Canvas.ImageResource.Textarea_16x);
			AddGalleryItem(items, "プルダウン", Canvas.ImageResource.ComboBoxItem_16x);
			AddGalleryItem(items, "プルダウンリスト", Canvas.ImageResource.ComboBoxItem_16x);
			AddGalleryItem(items, "ラジオボタン", Canvas.ImageResource.RadioButton_16x);
			AddGalleryItem(items, "チェックボックス", Canvas.ImageResource.CheckBox_16x);
			AddGalleryItem(items, "カレンダー", Canvas.ImageResource.Calendar_16x);
			AddGalleryItem(items, "画像", Canvas.ImageResource.Image_16x);
			AddGalleryItem(items, "ファイル", Canvas.ImageResource.Document_16x);
			AddGalleryItem(items, "ブラウザ", Canvas.ImageResource.WebApplication_16x);
			AddGalleryItem(items, "プレビュー", Canvas.ImageResource.PreviewWebTab_16x);
			AddGalleryItem(items, "リストボックス", Canvas.ImageResource.ListBox_16x_32);
			AddGalleryItem(items, "スピンボックス", Canvas.ImageResource.NumericListBox_16x);
			AddGalleryItem(items, "進捗バー", Canvas.ImageResource.ProgressBar_16x);
			AddGalleryItem(items, "ガントバー(β)", Canvas.ImageResource.ProgressBar_16x);
		}
		private void AddGalleryItem(RibbonLib.Interop.IUICollection paramIUICollection1, string paramString, Bitmap paramBitmap) {
			paramIUICollection1.Add(new RibbonLib.GalleryItemPropertySet {
				Label = paramString,
				ItemImage = ribbon.ConvertToUIImage(paramBitmap),
				CategoryID = uint.MaxValue
			});
		}
		/// <summary>
		/// Cell style labels come from ContextLayout.AlignmentLabels; ParseAlignment and
		/// AlignmentToLabel map between them and the stored style.
		/// </summary>
		private void OnCellStyleItemsReady(object sender, EventArgs e) {
			RibbonLib.Interop.IUICollection items = cellStyleCombo.ItemsSource;
			if(items == null) return;
			FillCollection(items, ContextLayout.AlignmentLabels);
		}
		/// <summary>
		/// The choices come from the project for the current context. BindProperty also calls this
		/// handler directly to refresh them before it selects a property's enumeration.
		/// </summary>
		private void OnEnumerationItemsReady(object sender, EventArgs e) {
			if(enumerationCombo.ItemsSource == null) return;
			FillCollection(enumerationCombo.ItemsSource, project.GetEnumerationChoices(context));
		}
		/// <summary>
		/// Reacts only to the special new-entry label, opening the enumeration dialog for
		/// SelectedProperty. On OK the new enumeration is assigned and OnEnumerationCreated is
		/// posted through BeginInvokeOnUi to refill the list and select it; on cancel the selection
		/// is cleared. Picking an existing enumeration changes nothing until OnApplyPropertyExecute
		/// reads the combo.
		/// </summary>
		private void OnEnumerationExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			RibbonLib.GalleryItemPropertySet gpSelected = enumerationCombo.GetGalleryItem(enumerationCombo.SelectedItem);
			if(gpSelected == null) return;
			if(gpSelected.Label == "(新規)") {
				EnumerationDialog enumerationDialog = new EnumerationDialog(project);
				if(enumerationDialog.ShowForProperty(SelectedProperty)) {
					SelectedProperty.Enumeration = enumerationDialog.SelectedEnumeration;
					mainForm.BeginInvokeOnUi(new MethodInvoker(OnEnumerationCreated));
				} else {
					enumerationCombo.SelectItem("");
				}
			}
		}
		/// <summary>
		/// Aggregate labels come from AggregateCalculator; OnApplyPropertyExecute parses the
		/// selected label back.
		/// </summary>
		private void OnAggregateItemsReady(object sender, EventArgs e) {
			RibbonLib.Interop.IUICollection items = aggregateCombo.ItemsSource;
			if(items == null) return;
			FillCollection(items, AggregateCalculator.AggregateLabels);
		}
		/// <summary>
		/// Only selected items that are PropertyItems pass the flag to their bound property; items
		/// of other kinds are skipped.
		/// </summary>
		private void OnFormItemExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			foreach(ContextLayout.LayoutItem item in layout.GetSelectedItems()) {
				ContextLayout.PropertyItem propertyItem = item as ContextLayout.PropertyItem;
				if(propertyItem != null) {
					propertyItem.BoundProperty.IsFormItem = formItemCheck.BooleanValue;
				}
			}
			designer.RefreshView();
		}
		/// <summary>
		/// Unlike the property flags, hidden and checked apply to every selected item, whatever its
		/// kind.
		/// </summary>
		private void OnHiddenExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			foreach(ContextLayout.LayoutItem item in layout.GetSelectedItems()) {
				item.IsHidden = hiddenCheck.BooleanValue;
			}
			designer.RefreshView();
		}
		private void OnCheckedExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			foreach(ContextLayout.LayoutItem item in layout.GetSelectedItems()) {
				item.IsChecked = checkedCheck.BooleanValue;
			}
			designer.RefreshView();
		}
		/// <summary>
		/// Uses the same PropertyItem filter as OnFormItemExecute.
		/// </summary>
		private void OnCustomExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			foreach(ContextLayout.LayoutItem item in layout.GetSelectedItems()) {
				ContextLayout.PropertyItem propertyItem = item as ContextLayout.PropertyItem;
				if(propertyItem != null) {
					propertyItem.BoundProperty.IsCustom = customCheck.BooleanValue;
				}
			}
			designer.RefreshView();
		}
		private void OnNullableExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			foreach(ContextLayout.LayoutItem item in layout.GetSelectedItems()) {
				ContextLayout.PropertyItem propertyItem = item as ContextLayout.PropertyItem;
				if(propertyItem != null) {
					propertyItem.BoundProperty.IsNullable = nullableCheck.BooleanValue;
				}
			}
			designer.RefreshView();
		}
		/// <summary>
		/// Writes straight to SelectedProperty without waiting for apply. BindProperty enables this
		/// check only while a property is bound.
		/// </summary>
		private void OnOffImeModeExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			SelectedProperty.OffImeMode = offImeModeCheck.BooleanValue;
		}
		/// <summary>
		/// Shows the expression dialog for the selected property and refreshes the cached panel
		/// only when the dialog returns true.
		/// </summary>
		private void OnExpressionExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			ExpressionForm expressionForm = new ExpressionForm(SelectedProperty);
			if(expressionForm.ShowExpressionDialog()) {
				context.GetCachedSource().RefreshPanel();
			}
		}
		private void OnInitialExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			ExpressionForm expressionForm = new ExpressionForm(SelectedProperty);
			if(expressionForm.ShowInitialDialog()) {
				context.GetCachedSource().RefreshPanel();
			}
		}
		/// <summary>
		/// Resets the property to its default style, then rebinds it so the ribbon shows the new
		/// values.
		/// </summary>
		private void OnDefaultStyleExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			Model.DataTypes oldDataType = SelectedProperty.DataType;
			SelectedProperty.SetDefaultStyle();
			BindProperty(SelectedProperty);
		}
		/// <summary>
		/// Writes the property-tab controls into SelectedProperty in a fixed order, then refreshes
		/// the views and rebinds. Enumeration and cell style are written first, so they stay
		/// changed even when a later check returns early.
		/// </summary>
		private void OnApplyPropertyExecute(object sender, RibbonLib.Controls.Events.ExecuteEventArgs e) {
			Context.Property property = SelectedProperty;
			if(property == null) return;
			Context propertyContext = property.Context;
			string comboSelText = enumerationCombo.StringValue;
			if(string.IsNullOrEmpty(comboSelText))
				property.Enumeration = null;
			else
				property.Enumeration = project.GetEnumeration(comboSelText);
			string comboSelText1 = cellStyleCombo.StringValue;
			property.CellStyle = ContextLayout.ParseAlignment(comboSelText1);
			Enumeration enumeration = property.Enumeration;
			ContextLayout.ControlKind style = ContextLayout.ParseKind(controlKindCombo.StringValue);
			// A radio button cannot be combined with an enumeration that has its own EnumContext.
			// The handler returns after the warning, with enumeration and cell style already
			// written.
			if((style == ContextLayout.ControlKind.RadioButton) && (enumeration != null) && (enumeration.EnumContext != null)) {
				Startup.ShowWarning((LocalizedMessage) "区分コンテキストが設定された項目ではラジオボタンに設定できません。");
				return;
			}
			// flag and flag3 record whether the control kind and the format changed. Both are
			// applied only after the data type step succeeds.
			bool flag = property.CellEditor != style;
			string comboSelText2 = formatCombo.StringValue;
			// The format counts as changed when a non-empty combo text differs from the property's
			// format, or when an empty combo meets an existing format. Examples: combo n0 against
			// 0.00 gives true; empty against g gives true and clears it; empty against null or
			// empty gives false.
			bool flag3 = (((comboSelText2.Length > 0) && (property.Format != comboSelText2)) || ((comboSelText2.Length == 0) && !string.IsNullOrEmpty(property.Format)));
			Model.DataTypes type = Model.GetDataTypeByName(dataTypeCombo.StringValue);
			// An enumeration dictates the data type: its DataType overrides the combo whenever the
			// two differ.
			if(enumeration != null && type != enumeration.DataType) {
				type = enumeration.DataType;
			}
			// When the type differs and ChangeAttributeDataType returns false, none of the later
			// settings are applied.
			if((property.DataType != type) && !ContextForm.ChangeAttributeDataType(property, type)) {
				return;
			}
			if(flag)
				property.CellEditor = style;
			if(flag3)
				property.Format = formatCombo.StringValue;
			RibbonLib.GalleryItemPropertySet localGalleryItemPropertySet = aggregateCombo.GetGalleryItem(aggregateCombo.SelectedItem);
			// The aggregate choice is stored in property.Alignment.
			property.Alignment = AggregateCalculator.ParseAggregate(localGalleryItemPropertySet.Label);
			property.IsVisibleInList = visibleInListCheck.BooleanValue;
			// Invisible is kept only for numeric data types and forced to false for all others.
			if(Model.IsNumericType(SelectedProperty.DataType)) {
				property.IsInvisible = invisibleCheck.BooleanValue;
			} else {
				property.IsInvisible = false;
			}
			// Only turning the key on is handled. After the user confirms, the property becomes
			// the primary key and the context class is rebuilt; declining unchecks the box.
			// Unchecking the box on a key property does nothing here.
			if((keyCheck.BooleanValue == true) && (property.IsKey != true)) {
				if(Startup.AskYesNo((LocalizedMessage) "主キーを変更すると、キーが重複する行は削除されます。\nよろしいですか?", null, "項目設定", true, "変更")) {
					Entity entityClass = property.Context.EntityClass;
					property.SetAsPrimaryKey();
					property.Context.MakeContextClass();
				} else {
					keyCheck.BooleanValue = false;
				}
			}
			// Not-null belongs to the underlying attribute, so properties without one are skipped;
			// BindProperty also disables the check for them.
			if(property.Attribute != null) {
				property.Attribute.IsNotNull = notNullCheck.BooleanValue;
			}
			bool flag2 = editableCheck.BooleanValue;
			property.Editable = flag2;
			// Touch and MarkDirty register the change. The designer and cached panel are then
			// redrawn when they exist, and BindProperty reloads the controls from the stored
			// values.
			propertyContext.Touch();
			propertyContext.Project.MarkDirty();
			if(designer != null)
				designer.RefreshView();
			AddinView panel = propertyContext.GetCachedSource();
			if(panel != null) {
				panel.RefreshPanel();
			}
			BindProperty(property);
			// AutoMinimizeRibbon is used up once: the first apply after it is set minimizes the
			// ribbon and clears the flag.
			if(mainForm.AutoMinimizeRibbon) {
				mainForm.AutoMinimizeRibbon = false;
				ribbon.Minimized = true;
			}
		}
		/// <summary>
		/// Reloads project, context and layout from the main form and pushes their state into the
		/// ribbon. Without a selected context, or when its type is not the default UseType value,
		/// layout becomes null and no control is updated. UpdateLayoutControls must run before
		/// RefreshElementState, because it assigns designer and UpdateFont reads designer.Font.
		/// With a selection, the first selected item drives the element controls; otherwise they
		/// are disabled.
		/// </summary>
		internal void RefreshFromContext() {
			project = mainForm.Project;
			context = project.SelectedContext;
			if((context == null) || (context.ContextType != default(Context.UseType))) {
				layout = null;
				return;
			}
			layout = context.StoreState;
			UpdateLayoutControls();
			maxRetriesSpinner.DecimalValue = AppConstants.MaxRetries;
			if(0 < layout.GetSelectedItems().Count) {
				ContextLayout.LayoutItem item = layout.FirstSelectedItem;
				RefreshElementState(item);
			} else {
				RefreshElementState(null);
			}
			// Invalidating controlGallery lets its items be rebuilt for the new context.
			controlGallery.InvalidateItems();
			ribbon.Flash();
		}
		/// <summary>
		/// Enables controls according to the context type and HasForm and loads their values.
		/// intermediary is true for every context type except Intermediary.
		/// </summary>
		private void UpdateLayoutControls() {
			AddinView panel = context.GetCachedSource();
			// A panel added a moment ago has no view yet (AddPanel shows its sheet afterwards).
			designer = panel != null ? panel.DesignerPanel : null;

			bool intermediary = context.ContextType != Context.UseType.Intermediary;
			bool panelOnly = context.ContextType == Context.UseType.Panel;
			bool form = context.HasForm;
			footerCheck.Enabled = panelOnly;
			enabledCheck.Enabled = panelOnly;
			dirtyCheck.Enabled = intermediary;
			allowInsertCheck.Enabled = intermediary;
			allowUpdateCheck.Enabled = intermediary;
			allowDeleteCheck.Enabled = intermediary;

			if(layout != null) {
				visibleCheck.BooleanValue = layout.IsVisible;
				showNamesCheck.BooleanValue = layout.ShowNames;
				lockedCheck.BooleanValue = layout.IsLocked;
				headerCheck.BooleanValue = layout.ShowHeader;
				footerCheck.BooleanValue = layout.ShowFooter;
				enabledCheck.BooleanValue = layout.IsEnabled;
				cancelCheck.BooleanValue = layout.GetPresetChecked(UserCommand.PresetButtonType.Cancel);	// 取消
				registerCheck.BooleanValue = layout.GetPresetChecked(UserCommand.PresetButtonType.Register);	// 確定
				// The New and Delete presets show as checked only when the context allows update
				// and delete respectively. The same conditions gate their Enabled state further
				// down.
				newCheck.BooleanValue = layout.GetPresetChecked(UserCommand.PresetButtonType.New) && (context.AllowUpdate);	// 新規
				deleteCheck.BooleanValue = layout.GetPresetChecked(UserCommand.PresetButtonType.Delete) && (context.AllowDelete);	// 削除
				layoutDirtyCheck.BooleanValue = layout.IsDirty;
				if(designer != null) {
					sequenceToggle.BooleanValue = designer.IsSequenceNumbered;
				}
				autoSizeCheck.BooleanValue = layout.IsAutoSize;
			}
			allowInsertCheck.BooleanValue = context.AllowInsert;
			allowUpdateCheck.BooleanValue = context.AllowUpdate;
			allowDeleteCheck.BooleanValue = context.AllowDelete;
			enumerationContextCheck.BooleanValue = context.IsEnumerationContext;
			dirtyCheck.BooleanValue = context.IsDirty;
			calculatedCheck.BooleanValue = context.IsCalculated;

			panelTypeCombo.Enabled = panelOnly;
			edgeCombo.Enabled = panelOnly;
			panelColorPicker.Enabled = panelOnly;
			// A Transparent panel color is shown as no color by SetPickerColor.
			SetPickerColor(panelColorPicker, context.PanelColor);

			sortedCheck.BooleanValue = context.IsSorted;
			sortedCheck.Enabled = panelOnly;
			autoSizeCheck.Enabled = panelOnly;

			addLabelButton.Enabled = form;
			addBlankButton.Enabled = form;
			addLinkedButton.Enabled = form;
			addSpacerButton.Enabled = form;
			groupButton.Enabled = form;
			ungroupButton.Enabled = form;

			layoutDirtyCheck.Enabled = form;
			registerCheck.Enabled = form;
			cancelCheck.Enabled = form;
			newCheck.Enabled = form && (context.AllowUpdate);	// 新規
			deleteCheck.Enabled = form && (context.AllowDelete);	// 削除

			controlGallery.Enabled = form;
			sequenceToggle.Enabled = form;
			maxRetriesSpinner.Enabled = form;
			addPageButton.Enabled = form;
			deletePageButton.Enabled = form;
			renamePageButton.Enabled = form;
			pageUpButton.Enabled = form;
			pageDownButton.Enabled = form;

			arrangeSizesButton.Enabled = form;
			arrangeLocationsButton.Enabled = form;
		}
		/// <summary>
		/// Shows the border width when all selected graphic items share one non-zero width;
		/// otherwise the spinner is disabled. Example: widths 2 and 2 show 2; 2 and 3 disable it;
		/// no graphic items leave num at 0 and disable it. A width of 0 counts as not yet seen, so
		/// 0 then 4 counts as a shared 4.
		/// </summary>
		private void UpdateBorderWidth() {
			int num = 0;
			bool flag = true;
			foreach(ContextLayout.LayoutItem item in layout.GetSelectedItems()) {
				if(item.IsGraphic) {
					if(num == 0) {
						num = item.BorderWidth;
					} else if(num != item.BorderWidth) {
						flag = false;
					}
				}
			}
			if(flag && (num != 0)) {
				borderWidthSpinner.DecimalValue = num;
				borderWidthSpinner.Enabled = true;
			} else {
				borderWidthSpinner.Enabled = false;
			}
		}
		/// <summary>
		/// Shows a size only when every selected item has the same non-zero FontSize, otherwise 0,
		/// which OnFontExecute skips when applying. Family and style come from the last selected
		/// item's Font, or from designer.Font when nothing is selected, so designer must be
		/// non-null here.
		/// </summary>
		private void UpdateFont() {
			int num = 0;
			Font localFont = designer.Font;
			bool flag = true;
			foreach(ContextLayout.LayoutItem item in layout.GetSelectedItems()) {
				if(num == 0) {
					num = item.FontSize;
				} else if(num != item.FontSize) {
					flag = false;
				}
				localFont = item.Font;
			}
			if(flag && (num != 0)) {
				fontControl.Size = num;
			} else {
				fontControl.Size = 0;
			}
			if(localFont != null) {
				fontControl.Family = localFont.Name;
				fontControl.Bold = localFont.Bold ? RibbonLib.Interop.FontProperties.Set : RibbonLib.Interop.FontProperties.NotSet;
				fontControl.Italic = localFont.Italic ? RibbonLib.Interop.FontProperties.Set : RibbonLib.Interop.FontProperties.NotSet;
				fontControl.Underline = localFont.Underline ? RibbonLib.Interop.FontUnderline.Set : RibbonLib.Interop.FontUnderline.NotSet;
				fontControl.Strikethrough = localFont.Strikeout ? RibbonLib.Interop.FontProperties.Set : RibbonLib.Interop.FontProperties.NotSet;
			}
		}
		/// <summary>
		/// Fore and back colors are shown only when the selected items agree. Transparent doubles
		/// as the not-yet-seen marker, so transparent items before the first other color are
		/// skipped. Example: back colors Red and Red show Red; Red and Blue show Transparent.
		/// </summary>
		private void UpdateColors() {
			Color forecolor = Color.Transparent;
			Color backcolor = Color.Transparent;
			bool forecolorInvariant = true;
			bool backcolorInvariant = true;
			foreach(ContextLayout.LayoutItem item in layout.GetSelectedItems()) {
				if(forecolor == Color.Transparent) {
					forecolor = item.ForeColor;
				} else if(forecolor != item.ForeColor) {
					forecolorInvariant = false;
				}
				if(backcolor == Color.Transparent) {
					backcolor = item.BackColor;
				} else if(backcolor != item.BackColor) {
					backcolorInvariant = false;
				}
			}
			if(forecolorInvariant && forecolor != Color.Transparent) {
				fontControl.ForegroundColor = forecolor;
			} else {
				fontControl.ForegroundColor = Color.Transparent;
			}
			if(backcolorInvariant && backcolor != Color.Transparent) {
				fontControl.BackgroundColor = backcolor;
			} else {
				fontControl.BackgroundColor = Color.Transparent;
			}
			// 背景色を描画色に組み込む
			backColorPicker.Color = fontControl.BackgroundColor;
		}

		/// <summary>
		/// Starts from all of the context's properties and removes each one bound to a PropertyItem
		/// that has a value. A non-null page name counts only the items on that page. Example:
		/// properties A, B and C, with B on page P1 and C on P2, give A and C for P1 and only A for
		/// null.
		/// </summary>
		private List<Context.Property> GetUnplacedProperties(string paramString) {
			List<Context.Property> list = new List<Context.Property>();
			foreach(Context.Property property in context.PropertyList) {
				list.Add(property);
			}
			foreach(ContextLayout.LayoutItem item in layout.Items) {
				if(!item.HasValue) continue;
				if((paramString != null) && (item.ContextKey != paramString))
					continue;
				ContextLayout.PropertyItem propertyItem = item as ContextLayout.PropertyItem;
				if(propertyItem == null) continue;
				Context.Property property = propertyItem.BoundProperty;
				if(list.Contains(property))
					list.Remove(property);
			}
			return list;
		}
		/// <summary>
		/// Rebuilds controlGallery from the properties not yet on the current page, sorted by
		/// DeclarationIdComparer and labelled with their Id. Each entry's Tag holds its property,
		/// which OnControlGalleryExecute reads back. The placeholder image is created before the
		/// no-context return, so it exists even without a context.
		/// </summary>
		private void FillControlGallery() {
			RibbonLib.Interop.IUICollection items = controlGallery.ItemsSource;
			if(items == null) return;
			items.Clear();
			if(placeholderImage == null) {
				placeholderImage = ToUIImage(Properties.Resources.TextBoxWatermark_16x_32);
			}
			if(context == null) return;
			List<Context.Property> list = GetUnplacedProperties(context.StoreState.Name);
			list.Sort(DeclarationIdComparer.Instance);
			foreach(Context.Property property in list) {
				items.Add(new RibbonLib.GalleryItemPropertySet {
					Label = property.Id,
					Tag = property
				});
			}
		}
		/// <summary>
		/// Replaces the collection's contents with one entry per label, in array order; a null
		/// collection is ignored. The index-based selections elsewhere in this class rely on that
		/// order.
		/// </summary>
		internal static void FillCollection(RibbonLib.Interop.IUICollection paramIUICollection1, string[] paramArrayOfString) {
			if(paramIUICollection1 == null) return;
			paramIUICollection1.Clear();
			foreach(string label in paramArrayOfString) {
				paramIUICollection1.Add(new RibbonLib.GalleryItemPropertySet {
					Label = label,
					CategoryID = uint.MaxValue
				});
			}
		}
		/// <summary>
		/// Shows a property in the property tabs and stores it in SelectedProperty. For null, only
		/// offImeModeCheck is disabled, and the other controls keep the values they had before.
		/// </summary>
		internal void BindProperty(Context.Property paramProperty) {
			this.project = mainForm.Project;
			SelectedProperty = paramProperty;
			bool hasProperty = paramProperty != null;
			offImeModeCheck.Enabled = hasProperty;
			if(!hasProperty) return;
			Model.DataTypes dataType = paramProperty.DataType;
			propertyTabGroup.Label = paramProperty.Id;
			string str = paramProperty.Id;
			if(paramProperty.Attribute != null) {
				str += " (属性:" + paramProperty.Attribute.Id + ")";
			}
			elementTabGroup.Label = str;
			ribbon.Flash();
			bool flag = SelectedProperty.Attribute != null;
			keyCheck.Enabled = flag;
			notNullCheck.Enabled = flag;
			if(flag) {
				keyCheck.BooleanValue = SelectedProperty.IsKey;
				notNullCheck.BooleanValue = SelectedProperty.Attribute.IsNotNull;
			} else {
				keyCheck.BooleanValue = false;
				notNullCheck.BooleanValue = false;
			}
			editableCheck.Enabled = !SelectedProperty.IsFixed;
			editableCheck.BooleanValue = SelectedProperty.Editable;
			dataTypeCombo.SelectItem(Model.GetDataTypeDisplayName(dataType));	// タイプ
			controlKindCombo.SelectItem(ContextLayout.KindToLabel(paramProperty.CellEditor));	// 形式
			cellStyleCombo.SelectItem(ContextLayout.AlignmentToLabel(paramProperty.CellStyle));
			// The enumeration choices are refilled before selecting, so the property's enumeration
			// is in the list. With no enumeration, the combo text is cleared.
			OnEnumerationItemsReady(enumerationCombo, EventArgs.Empty);
			if(paramProperty.Enumeration != null) {
				enumerationCombo.SelectItem(paramProperty.Enumeration.Id);
			} else {
				enumerationCombo.StringValue = null;
			}
			visibleInListCheck.BooleanValue = SelectedProperty.IsVisibleInList;
			aggregateCombo.SelectItem(AggregateCalculator.AggregateToLabel(paramProperty.Alignment));
			invisibleCheck.BooleanValue = SelectedProperty.IsInvisible;
			offImeModeCheck.BooleanValue = paramProperty.OffImeMode;
			// The formats for the data type are filled in before the format text is set.
			FillFormats(dataType);
			formatCombo.StringValue = paramProperty.Format;
			formItemCheck.BooleanValue = paramProperty.IsFormItem;
			nullableCheck.BooleanValue = paramProperty.IsNullable;
			customCheck.BooleanValue = paramProperty.IsCustom;
		}
		/// <summary>
		/// Fills formatCombo with preset format strings for numeric, DateTime and TimeSpan types;
		/// every other type gets only the empty entry. The empty first entry means no format, which
		/// OnApplyPropertyExecute uses to clear an existing one.
		/// </summary>
		private void FillFormats(Model.DataTypes paramDataType) {
			string[] formats;
			if(Model.IsNumericType(paramDataType)) {
				formats = new string[] {
					"",
					"0.00",
					"n0",
					"g",
					"p1",
					"c2",
					"####.##",
					"0個",
					"0%",
					"'N'0",
					"0.00;[0.00];なし"
				};
			} else if(paramDataType == Model.DataTypes.DateTime) {
				formats = new string[] {
					"",
					"yyyy/MM/dd",
					"yy/MM/dd",
					"HH:mm:ss",
					"M/d H:mm",
					"yyyy/MM/dd HH:mm",
					"yyyy/MM/dd HH:mm:ss",
					"M/d",
					"M/d(ddd)",
					"M/d tt",
					"yyyy年M月d日",
					"yyyy年M月d日 (dddd) tt h時m分s秒",
					"gy年MM月dd日(dddd)",
					"Y",
					"O",
					"R",
					"G"
				};		// ギャラリー
			} else if(paramDataType == Model.DataTypes.TimeSpan) {
				formats = new string[] {
					"",
					"h:mm",
					"hh:mm:ss",
					"d.h:mm:ss",
					"d.hh:mm:ss.ff",
					"h時間m分s秒",
					"d日h時間m分s秒"
				};		// ギャラリー
			} else {
				formats = new string[] {
					""
				};		// ギャラリー
			}
			FillCollection(formatCombo.ItemsSource, formats);
		}
		/// <summary>
		/// Enables or disables the element controls for the given item, which is null when nothing
		/// is selected, and loads their values from it. backColorPicker stays enabled either way,
		/// because with no selection OnBackColorExecute colors the form.
		/// </summary>
		internal void RefreshElementState(ContextLayout.LayoutItem paramItem) {
			bool enabled = paramItem != null;
			borderWidthSpinner.Enabled = enabled;
			fontControl.Enabled = enabled;
			leftSpinner.Enabled = enabled;
			topSpinner.Enabled = enabled;
			widthSpinner.Enabled = enabled;
			heightSpinner.Enabled = enabled;
			formItemCheck.Enabled = enabled;
			nullableCheck.Enabled = enabled;
			customCheck.Enabled = enabled;
			backColorPicker.Enabled = true;
			foreColorPicker.Enabled = enabled;
			alignLeftToggle.Enabled = enabled;
			alignCenterToggle.Enabled = enabled;
			alignRightToggle.Enabled = enabled;
			anchorLeftToggle.Enabled = enabled;
			anchorTopToggle.Enabled = enabled;
			anchorRightToggle.Enabled = enabled;
			anchorBottomToggle.Enabled = enabled;
			alignDropDown.Enabled = enabled;
			sendToBackButton.Enabled = enabled;
			bringToFrontButton.Enabled = enabled;
			// The main form's item command, when it exists, follows the same enabled state.
			if(mainForm.HasItemCommand) {
				mainForm.ItemCommand.Enabled = enabled;
			}
			// UpdateColors sets backColorPicker from the whole selection; the SetPickerColor calls
			// below then replace it with this item's own colors.
			if(enabled) {
				UpdateBorderWidth();
				UpdateFont();		// フォント
				UpdateColors();		// 背景色、文字色
				leftSpinner.DecimalValue = paramItem.Left;
				topSpinner.DecimalValue = paramItem.Top;
				widthSpinner.DecimalValue = paramItem.Width;
				heightSpinner.DecimalValue = paramItem.Height;
				SetPickerColor(foreColorPicker, paramItem.ForeColor);
				SetPickerColor(backColorPicker, paramItem.BackColor);
				// isWatermark is true for FormTab items. For those, hidden can be edited and
				// checked cannot; for other kinds it is the other way round.
				bool isWatermark = paramItem.Kind == ContextLayout.LayoutItem.ItemKind.FormTab;
				hiddenCheck.Enabled = isWatermark;
				checkedCheck.Enabled = !isWatermark;
				hiddenCheck.BooleanValue = paramItem.IsHidden;
				checkedCheck.BooleanValue = paramItem.IsChecked;
				ContextLayout.PropertyItem propertyItem = paramItem as ContextLayout.PropertyItem;
				Context.Property property = propertyItem != null ? propertyItem.BoundProperty : null;
				mainForm.ShowProperty(property);
				BindProperty(property);
				anchorLeftToggle.BooleanValue = (paramItem.Anchor & AnchorStyles.Left) == AnchorStyles.Left;
				anchorTopToggle.BooleanValue = (paramItem.Anchor & AnchorStyles.Top) == AnchorStyles.Top;
				anchorRightToggle.BooleanValue = (paramItem.Anchor & AnchorStyles.Right) == AnchorStyles.Right;
				anchorBottomToggle.BooleanValue = (paramItem.Anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom;

				// The counts come from this one item, so each is 0 or 1. Center turns on only the
				// center toggle, Right only the right one, and Left or any other value the left
				// one.
				int countLeft = 0;
				int countMiddleAnchor = 0;
				int countRight = 0;
				switch(paramItem.Alignment) {
					case ContextLayout.TextAlignment.Left:
					++countLeft;
					break;
					case ContextLayout.TextAlignment.Center:
					++countMiddleAnchor;
					break;
					case ContextLayout.TextAlignment.Right:
					++countRight;
					break;
				}
				if(countLeft < countMiddleAnchor && countRight < countMiddleAnchor) {
					alignLeftToggle.BooleanValue = false;
					alignCenterToggle.BooleanValue = true;
					alignRightToggle.BooleanValue = false;
				} else if(countLeft < countRight && countMiddleAnchor < countRight) {
					alignLeftToggle.BooleanValue = false;
					alignCenterToggle.BooleanValue = false;
					alignRightToggle.BooleanValue = true;
				} else {
					alignLeftToggle.BooleanValue = true;
					alignCenterToggle.BooleanValue = false;
					alignRightToggle.BooleanValue = false;
				}
			} else {
				checkedCheck.Enabled = false;
				hiddenCheck.Enabled = false;
				// With no item, the back color picker shows the form background.
				SetPickerColor(backColorPicker, context.FormBackColor);
			}
		}
		/// <summary>
		/// Posted from OnEnumerationExecute. It refills the choices so the new enumeration appears,
		/// then selects it by Id.
		/// </summary>
		private void OnEnumerationCreated() {
			FillCollection(enumerationCombo.ItemsSource, project.GetEnumerationChoices(context));
			enumerationCombo.SelectItem(SelectedProperty.Enumeration.Id);
			enumerationCombo.StringValue = SelectedProperty.Enumeration.Id;
		}
	}
}
