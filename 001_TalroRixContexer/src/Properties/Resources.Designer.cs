namespace TalroRix.Contexer.Properties {
    using System;
    using System.Drawing;
    using System.IO;


    /// <summary>
    /// 画像とアイコンのリソース (Resources.resx)。画像はファイルのバイト列として埋め込まれ、
    /// 読み出すたびに新しい Bitmap / Icon になります。
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new global::System.Resources.ResourceManager("TalroRix.Contexer.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        private static Bitmap GetBitmap(string name) {
            byte[] data = (byte[])ResourceManager.GetObject(name, resourceCulture);
            return new Bitmap(new MemoryStream(data));
        }

        private static Icon GetIcon(string name) {
            byte[] data = (byte[])ResourceManager.GetObject(name, resourceCulture);
            return new Icon(new MemoryStream(data));
        }

        internal static Bitmap AddExistingItem {
            get {
                return GetBitmap("AddExistingItem");
            }
        }

        internal static Bitmap AddMark {
            get {
                return GetBitmap("AddMark");
            }
        }

        internal static Bitmap AddNodefromFile_354 {
            get {
                return GetBitmap("AddNodefromFile_354");
            }
        }

        internal static Bitmap AlignObjectsBottomHS {
            get {
                return GetBitmap("AlignObjectsBottomHS");
            }
        }

        internal static Bitmap AlignObjectsCenteredHorizontalHS {
            get {
                return GetBitmap("AlignObjectsCenteredHorizontalHS");
            }
        }

        internal static Bitmap AlignObjectsCenteredVerticalHS {
            get {
                return GetBitmap("AlignObjectsCenteredVerticalHS");
            }
        }

        internal static Bitmap AlignObjectsLeftHS {
            get {
                return GetBitmap("AlignObjectsLeftHS");
            }
        }

        internal static Bitmap AlignObjectsRightHS {
            get {
                return GetBitmap("AlignObjectsRightHS");
            }
        }

        internal static Bitmap AlignObjectsTopHS {
            get {
                return GetBitmap("AlignObjectsTopHS");
            }
        }

        internal static Bitmap AlignTableCellMiddleCenterHS {
            get {
                return GetBitmap("AlignTableCellMiddleCenterHS");
            }
        }

        internal static Bitmap AlignTableCellMiddleLeftJustHS {
            get {
                return GetBitmap("AlignTableCellMiddleLeftJustHS");
            }
        }

        internal static Bitmap AlignTableCellMiddleRightHS {
            get {
                return GetBitmap("AlignTableCellMiddleRightHS");
            }
        }

        internal static Icon AppIcon {
            get {
                return GetIcon("AppIcon");
            }
        }

        internal static Bitmap ApplicationPage_AddItem {
            get {
                return GetBitmap("ApplicationPage_AddItem");
            }
        }

        internal static Bitmap BringToFrontHS {
            get {
                return GetBitmap("BringToFrontHS");
            }
        }

        internal static Bitmap Button_668 {
            get {
                return GetBitmap("Button_668");
            }
        }

        internal static Bitmap ControlIcon_16xLG {
            get {
                return GetBitmap("ControlIcon_16xLG");
            }
        }

        internal static Bitmap Copy {
            get {
                return GetBitmap("Copy");
            }
        }

        internal static Bitmap Delete {
            get {
                return GetBitmap("Delete");
            }
        }

        internal static Bitmap Edit_UndoHS {
            get {
                return GetBitmap("Edit_UndoHS");
            }
        }

        internal static Bitmap FilteredObject_13400_16x {
            get {
                return GetBitmap("FilteredObject_13400_16x");
            }
        }

        internal static Bitmap Folder_6221 {
            get {
                return GetBitmap("Folder_6221");
            }
        }

        internal static Icon HelpIcon {
            get {
                return GetIcon("HelpIcon");
            }
        }

        internal static Bitmap Help_16xLG_color {
            get {
                return GetBitmap("Help_16xLG_color");
            }
        }

        internal static Bitmap IFrame_5767 {
            get {
                return GetBitmap("IFrame_5767");
            }
        }

        internal static Bitmap Image_16x {
            get {
                return GetBitmap("Image_16x");
            }
        }

        internal static Bitmap LineArrow_16x {
            get {
                return GetBitmap("LineArrow_16x");
            }
        }

        internal static Bitmap NewConstant {
            get {
                return GetBitmap("NewConstant");
            }
        }

        internal static Bitmap NewWindow {
            get {
                return GetBitmap("NewWindow");
            }
        }

        internal static Bitmap NewWindow_6277 {
            get {
                return GetBitmap("NewWindow_6277");
            }
        }

        internal static Bitmap Open {
            get {
                return GetBitmap("Open");
            }
        }

        internal static Bitmap OpenFileFromProject_16x {
            get {
                return GetBitmap("OpenFileFromProject_16x");
            }
        }

        internal static Bitmap OpenFolder_16x {
            get {
                return GetBitmap("OpenFolder_16x");
            }
        }

        internal static Bitmap Paste {
            get {
                return GetBitmap("Paste");
            }
        }

        internal static Bitmap Rename {
            get {
                return GetBitmap("Rename");
            }
        }

        internal static Bitmap Save {
            get {
                return GetBitmap("Save");
            }
        }

        internal static Bitmap SendToBackHS {
            get {
                return GetBitmap("SendToBackHS");
            }
        }

        internal static Bitmap SortAscending {
            get {
                return GetBitmap("SortAscending");
            }
        }

        internal static Bitmap SortDescending {
            get {
                return GetBitmap("SortDescending");
            }
        }

        internal static Bitmap SplitScreenHorizontally {
            get {
                return GetBitmap("SplitScreenHorizontally");
            }
        }

        internal static Bitmap SplitScreenHorizontally_12972 {
            get {
                return GetBitmap("SplitScreenHorizontally_12972");
            }
        }

        internal static Bitmap SplitScreenVertically_12973 {
            get {
                return GetBitmap("SplitScreenVertically_12973");
            }
        }

        internal static Bitmap SyncArrow_16x {
            get {
                return GetBitmap("SyncArrow_16x");
            }
        }

        internal static Bitmap Table {
            get {
                return GetBitmap("Table");
            }
        }

        internal static Bitmap Table_748 {
            get {
                return GetBitmap("Table_748");
            }
        }

        internal static Bitmap TextBoxWatermark_16x_32 {
            get {
                return GetBitmap("TextBoxWatermark_16x_32");
            }
        }

        internal static Bitmap Timer_16x {
            get {
                return GetBitmap("Timer_16x");
            }
        }

        internal static Bitmap User_noHalo_16x {
            get {
                return GetBitmap("User_noHalo_16x");
            }
        }

        internal static Icon WindowsForm_817 {
            get {
                return GetIcon("WindowsForm_817");
            }
        }

        internal static Bitmap WindowsForm_817_16x {
            get {
                return GetBitmap("WindowsForm_817_16x");
            }
        }

        internal static Bitmap WritetoDatabase {
            get {
                return GetBitmap("WritetoDatabase");
            }
        }

        internal static Bitmap action_Cancel_16xLG {
            get {
                return GetBitmap("action_Cancel_16xLG");
            }
        }

        internal static Bitmap arrow_Down_16xLG {
            get {
                return GetBitmap("arrow_Down_16xLG");
            }
        }

        internal static Bitmap arrow_Sync_16xLG {
            get {
                return GetBitmap("arrow_Sync_16xLG");
            }
        }

        internal static Bitmap arrow_Up_16xLG {
            get {
                return GetBitmap("arrow_Up_16xLG");
            }
        }

        internal static Bitmap checkbox_16xLG {
            get {
                return GetBitmap("checkbox_16xLG");
            }
        }

        internal static Bitmap gear_16xLG {
            get {
                return GetBitmap("gear_16xLG");
            }
        }

        internal static Bitmap refresh_16xLG {
            get {
                return GetBitmap("refresh_16xLG");
            }
        }

        internal static Bitmap ウィザード {
            get {
                return GetBitmap("ウィザード");
            }
        }

        internal static Bitmap エンティティ {
            get {
                return GetBitmap("エンティティ");
            }
        }

        internal static Bitmap コマンド {
            get {
                return GetBitmap("コマンド");
            }
        }

        internal static Bitmap コンテキスト {
            get {
                return GetBitmap("コンテキスト");
            }
        }

        internal static Bitmap シート {
            get {
                return GetBitmap("シート");
            }
        }

        internal static Bitmap データ再構築 {
            get {
                return GetBitmap("データ再構築");
            }
        }

        internal static Bitmap ナビゲーション {
            get {
                return GetBitmap("ナビゲーション");
            }
        }

        internal static Bitmap メニュー {
            get {
                return GetBitmap("メニュー");
            }
        }

        internal static Bitmap 区分リスト {
            get {
                return GetBitmap("区分リスト");
            }
        }

        internal static Bitmap 書き出し {
            get {
                return GetBitmap("書き出し");
            }
        }

        internal static Bitmap 画面再描画 {
            get {
                return GetBitmap("画面再描画");
            }
        }

        internal static Bitmap 詳細定義 {
            get {
                return GetBitmap("詳細定義");
            }
        }

        internal static Bitmap 読込み {
            get {
                return GetBitmap("読込み");
            }
        }

        internal static Bitmap 連携_補助 {
            get {
                return GetBitmap("連携_補助");
            }
        }

        internal static Bitmap 連携_転記 {
            get {
                return GetBitmap("連携_転記");
            }
        }

        internal static Bitmap 連携_限定 {
            get {
                return GetBitmap("連携_限定");
            }
        }

        internal static Bitmap 項目一覧 {
            get {
                return GetBitmap("項目一覧");
            }
        }
    }
}
