namespace ObvoNix.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されるキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = global::ObvoNix.Util.ControlUtils.ResManFactory("ObvoNix.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
            set {
                resourceMan = value;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての resource lookup の
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static System.Drawing.Bitmap _08_dropDown {
            get {
                object obj = ResourceManager.GetObject("_08_dropDown", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_ctrl_combo {
            get {
                object obj = ResourceManager.GetObject("_16_ctrl_combo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_ctrl_edit {
            get {
                object obj = ResourceManager.GetObject("_16_ctrl_edit", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_ctrl_jump {
            get {
                object obj = ResourceManager.GetObject("_16_ctrl_jump", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_ctrl_select {
            get {
                object obj = ResourceManager.GetObject("_16_ctrl_select", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_ctrl_spin {
            get {
                object obj = ResourceManager.GetObject("_16_ctrl_spin", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_docking {
            get {
                object obj = ResourceManager.GetObject("_16_docking", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_dockingMouseDown {
            get {
                object obj = ResourceManager.GetObject("_16_dockingMouseDown", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_dockingMouseOver {
            get {
                object obj = ResourceManager.GetObject("_16_dockingMouseOver", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_find {
            get {
                object obj = ResourceManager.GetObject("_16_find", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_floating {
            get {
                object obj = ResourceManager.GetObject("_16_floating", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_floatingMouseDown {
            get {
                object obj = ResourceManager.GetObject("_16_floatingMouseDown", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_floatingMouseOver {
            get {
                object obj = ResourceManager.GetObject("_16_floatingMouseOver", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_help {
            get {
                object obj = ResourceManager.GetObject("_16_help", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_helpMouseDown {
            get {
                object obj = ResourceManager.GetObject("_16_helpMouseDown", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_helpMouseOver {
            get {
                object obj = ResourceManager.GetObject("_16_helpMouseOver", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_indexClose {
            get {
                object obj = ResourceManager.GetObject("_16_indexClose", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_indexNone {
            get {
                object obj = ResourceManager.GetObject("_16_indexNone", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_indexOpen {
            get {
                object obj = ResourceManager.GetObject("_16_indexOpen", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_left {
            get {
                object obj = ResourceManager.GetObject("_16_left", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_right {
            get {
                object obj = ResourceManager.GetObject("_16_right", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_swOFF {
            get {
                object obj = ResourceManager.GetObject("_16_swOFF", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_swON {
            get {
                object obj = ResourceManager.GetObject("_16_swON", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_swON2 {
            get {
                object obj = ResourceManager.GetObject("_16_swON2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_winClose {
            get {
                object obj = ResourceManager.GetObject("_16_winClose", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_winCloseMouseDown {
            get {
                object obj = ResourceManager.GetObject("_16_winCloseMouseDown", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _16_winCloseMouseOver {
            get {
                object obj = ResourceManager.GetObject("_16_winCloseMouseOver", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _24_AI {
            get {
                object obj = ResourceManager.GetObject("_24_AI", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _24_back {
            get {
                object obj = ResourceManager.GetObject("24_back", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _24_check_off {
            get {
                object obj = ResourceManager.GetObject("_24_check_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _24_check_on {
            get {
                object obj = ResourceManager.GetObject("_24_check_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _24_dlgCancel_new {
            get {
                object obj = ResourceManager.GetObject("_24_dlgCancel_new", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _24_dlgCANSEL {
            get {
                object obj = ResourceManager.GetObject("_24_dlgCANSEL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _24_dlgOK {
            get {
                object obj = ResourceManager.GetObject("_24_dlgOK", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _24_empty {
            get {
                object obj = ResourceManager.GetObject("24_empty", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _24_eyeclose {
            get {
                object obj = ResourceManager.GetObject("_24_eyeclose", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _24_eyehalfopen {
            get {
                object obj = ResourceManager.GetObject("_24_eyehalfopen", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _24_eyeopen {
            get {
                object obj = ResourceManager.GetObject("_24_eyeopen", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _24_fileSave {
            get {
                object obj = ResourceManager.GetObject("_24_fileSave", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _24_lock {
            get {
                object obj = ResourceManager.GetObject("_24_lock", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _24_lock_parent {
            get {
                object obj = ResourceManager.GetObject("_24_lock_parent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _24_next {
            get {
                object obj = ResourceManager.GetObject("24_next", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _24_unlock {
            get {
                object obj = ResourceManager.GetObject("_24_unlock", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Icon AppIcon {
            get {
                object obj = ResourceManager.GetObject("AppIcon", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_checked24 {
            get {
                object obj = ResourceManager.GetObject("button_checked24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_hover24 {
            get {
                object obj = ResourceManager.GetObject("button_hover24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_nchecked24 {
            get {
                object obj = ResourceManager.GetObject("button_nchecked24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_ncheckedHover24 {
            get {
                object obj = ResourceManager.GetObject("button_ncheckedHover24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_nhover24 {
            get {
                object obj = ResourceManager.GetObject("button_nhover24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_nnormal24 {
            get {
                object obj = ResourceManager.GetObject("button_nnormal24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_normal24 {
            get {
                object obj = ResourceManager.GetObject("button_normal24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_npressed24 {
            get {
                object obj = ResourceManager.GetObject("button_npressed24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_pressed24 {
            get {
                object obj = ResourceManager.GetObject("button_pressed24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap captionNameBG {
            get {
                object obj = ResourceManager.GetObject("captionNameBG", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap menuitem_checkmark {
            get {
                object obj = ResourceManager.GetObject("menuitem_checkmark", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap slider {
            get {
                object obj = ResourceManager.GetObject("slider", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap slider_disable {
            get {
                object obj = ResourceManager.GetObject("slider_disable", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string str_cancelConfirmDialog {
            get {
                return ResourceManager.GetString("str_cancelConfirmDialog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ' 警告 ' に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string str_Caution {
            get {
                return ResourceManager.GetString("str_Caution", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ' エラー ' に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string str_Error {
            get {
                return ResourceManager.GetString("str_Error", resourceCulture);
            }
        }
        
        internal static string str_ErrorBuildTable {
            get {
                return ResourceManager.GetString("str_ErrorBuildTable", resourceCulture);
            }
        }
        
        internal static string str_labelBrightness {
            get {
                return ResourceManager.GetString("str_labelBrightness", resourceCulture);
            }
        }
        
        internal static string str_labelColorAlpha {
            get {
                return ResourceManager.GetString("str_labelColorAlpha", resourceCulture);
            }
        }
        
        internal static string str_labelColorBlue {
            get {
                return ResourceManager.GetString("str_labelColorBlue", resourceCulture);
            }
        }
        
        internal static string str_labelColorGreen {
            get {
                return ResourceManager.GetString("str_labelColorGreen", resourceCulture);
            }
        }
        
        internal static string str_labelColorRed {
            get {
                return ResourceManager.GetString("str_labelColorRed", resourceCulture);
            }
        }
        
        internal static string str_labelColorRGBA {
            get {
                return ResourceManager.GetString("str_labelColorRGBA", resourceCulture);
            }
        }
        
        internal static string str_labelHue {
            get {
                return ResourceManager.GetString("str_labelHue", resourceCulture);
            }
        }
        
        internal static string str_labelSaturation {
            get {
                return ResourceManager.GetString("str_labelSaturation", resourceCulture);
            }
        }
        
        internal static string str_toolTipColorPicker_Alpha {
            get {
                return ResourceManager.GetString("str_toolTipColorPicker_Alpha", resourceCulture);
            }
        }
        
        internal static string str_toolTipColorPicker_Blue {
            get {
                return ResourceManager.GetString("str_toolTipColorPicker_Blue", resourceCulture);
            }
        }
        
        internal static string str_toolTipColorPicker_Brightness {
            get {
                return ResourceManager.GetString("str_toolTipColorPicker_Brightness", resourceCulture);
            }
        }
        
        internal static string str_toolTipColorPicker_Green {
            get {
                return ResourceManager.GetString("str_toolTipColorPicker_Green", resourceCulture);
            }
        }
        
        internal static string str_toolTipColorPicker_Hue {
            get {
                return ResourceManager.GetString("str_toolTipColorPicker_Hue", resourceCulture);
            }
        }
        
        internal static string str_toolTipColorPicker_Red {
            get {
                return ResourceManager.GetString("str_toolTipColorPicker_Red", resourceCulture);
            }
        }
        
        internal static string str_toolTipColorPicker_RGBA {
            get {
                return ResourceManager.GetString("str_toolTipColorPicker_RGBA", resourceCulture);
            }
        }
        
        internal static string str_toolTipColorPicker_Saturation {
            get {
                return ResourceManager.GetString("str_toolTipColorPicker_Saturation", resourceCulture);
            }
        }
        
        internal static string str_xmlColor {
            get {
                return ResourceManager.GetString("str_xmlColor", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap treeExpander {
            get {
                object obj = ResourceManager.GetObject("treeExpander", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap win_close {
            get {
                object obj = ResourceManager.GetObject("win_close", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap win_max {
            get {
                object obj = ResourceManager.GetObject("win_max", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap win_maxmin {
            get {
                object obj = ResourceManager.GetObject("win_maxmin", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap win_min {
            get {
                object obj = ResourceManager.GetObject("win_min", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
