namespace SpreadsheetGear.Windows.Forms.Properties {
    
    
    /// <summary>
    ///   The user settings of the dialogs and windows: the Find and Replace history and options,
    ///   and the saved placement of the Find and Replace dialog, the print preview and the
    ///   workbook windows.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized returns a wrapper that serializes access across threads. Default always
        /// returns this one wrapper.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Values change in memory only. User-scoped values are stored per user when Save is called
        /// on this instance.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// There is no default value, so FindList is null until a collection is assigned. The key
        /// string must equal the property name, because ApplicationSettingsBase finds settings by
        /// property name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection FindList {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["FindList"]));
            }
            set {
                this["FindList"] = value;
            }
        }
        
        /// <summary>
        /// ReplaceList is also null until assigned, like FindList.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection ReplaceList {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["ReplaceList"]));
            }
            set {
                this["ReplaceList"] = value;
            }
        }
        
        /// <summary>
        /// Stored as int. The getter unboxes, so a stored value of another type throws
        /// InvalidCastException.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int FindWithin {
            get {
                return ((int)(this["FindWithin"]));
            }
            set {
                this["FindWithin"] = value;
            }
        }
        
        /// <summary>
        /// Default 0, like FindWithin and FindSearchOrder.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int FindLookIn {
            get {
                return ((int)(this["FindLookIn"]));
            }
            set {
                this["FindLookIn"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int FindSearchOrder {
            get {
                return ((int)(this["FindSearchOrder"]));
            }
            set {
                this["FindSearchOrder"] = value;
            }
        }
        
        /// <summary>
        /// The "False" default is converted to a bool by the setting's type.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FindCaseSensitive {
            get {
                return ((bool)(this["FindCaseSensitive"]));
            }
            set {
                this["FindCaseSensitive"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FindWholeCells {
            get {
                return ((bool)(this["FindWholeCells"]));
            }
            set {
                this["FindWholeCells"] = value;
            }
        }
        
        /// <summary>
        /// The size converter turns the default "0, 0" into an empty size until a size is saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
        public global::System.Drawing.Size FindReplaceDialogSize {
            get {
                return ((global::System.Drawing.Size)(this["FindReplaceDialogSize"]));
            }
            set {
                this["FindReplaceDialogSize"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to the origin until a location is saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
        public global::System.Drawing.Point FindReplaceDialogLocation {
            get {
                return ((global::System.Drawing.Point)(this["FindReplaceDialogLocation"]));
            }
            set {
                this["FindReplaceDialogLocation"] = value;
            }
        }
        
        /// <summary>
        /// Same "0, 0" default as the dialog location.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
        public global::System.Drawing.Point PrintPreviewLocation {
            get {
                return ((global::System.Drawing.Point)(this["PrintPreviewLocation"]));
            }
            set {
                this["PrintPreviewLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
        public global::System.Drawing.Size PrintPreviewSize {
            get {
                return ((global::System.Drawing.Size)(this["PrintPreviewSize"]));
            }
            set {
                this["PrintPreviewSize"] = value;
            }
        }
        
        /// <summary>
        /// "Normal" is converted to FormWindowState.Normal.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        public global::System.Windows.Forms.FormWindowState PrintPreviewWindowState {
            get {
                return ((global::System.Windows.Forms.FormWindowState)(this["PrintPreviewWindowState"]));
            }
            set {
                this["PrintPreviewWindowState"] = value;
            }
        }
        
        /// <summary>
        /// Same default as the print preview state.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        public global::System.Windows.Forms.FormWindowState WorkbookWindowWindowState {
            get {
                return ((global::System.Windows.Forms.FormWindowState)(this["WorkbookWindowWindowState"]));
            }
            set {
                this["WorkbookWindowWindowState"] = value;
            }
        }
    }
}
