namespace GIS4CAD {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.3.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastConnectDBType {
            get {
                return ((string)(this["LastConnectDBType"]));
            }
            set {
                this["LastConnectDBType"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastPostgreSQLPassword {
            get {
                return ((string)(this["LastPostgreSQLPassword"]));
            }
            set {
                this["LastPostgreSQLPassword"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastMySQLPassword {
            get {
                return ((string)(this["LastMySQLPassword"]));
            }
            set {
                this["LastMySQLPassword"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastSQLServerPassword {
            get {
                return ((string)(this["LastSQLServerPassword"]));
            }
            set {
                this["LastSQLServerPassword"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection PostgreSQLUserList {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["PostgreSQLUserList"]));
            }
            set {
                this["PostgreSQLUserList"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection PostgreSQLIPList {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["PostgreSQLIPList"]));
            }
            set {
                this["PostgreSQLIPList"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection MySQLUserList {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["MySQLUserList"]));
            }
            set {
                this["MySQLUserList"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection MySQLIPList {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["MySQLIPList"]));
            }
            set {
                this["MySQLIPList"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection SQLServerUserList {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["SQLServerUserList"]));
            }
            set {
                this["SQLServerUserList"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection SQLServerIPList {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["SQLServerIPList"]));
            }
            set {
                this["SQLServerIPList"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Password {
            get {
                return ((string)(this["Password"]));
            }
            set {
                this["Password"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Email {
            get {
                return ((string)(this["Email"]));
            }
            set {
                this["Email"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsClosedPolylineAsPolygon {
            get {
                return ((bool)(this["IsClosedPolylineAsPolygon"]));
            }
            set {
                this["IsClosedPolylineAsPolygon"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ReadInsertAsPoint {
            get {
                return ((bool)(this["ReadInsertAsPoint"]));
            }
            set {
                this["ReadInsertAsPoint"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("TextString")]
        public string TextStringFieldName {
            get {
                return ((string)(this["TextStringFieldName"]));
            }
            set {
                this["TextStringFieldName"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ELE")]
        public string ElevationFieldName {
            get {
                return ((string)(this["ElevationFieldName"]));
            }
            set {
                this["ElevationFieldName"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsExportClosedLayer {
            get {
                return ((bool)(this["IsExportClosedLayer"]));
            }
            set {
                this["IsExportClosedLayer"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TilePath {
            get {
                return ((string)(this["TilePath"]));
            }
            set {
                this["TilePath"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool WritePointAsText {
            get {
                return ((bool)(this["WritePointAsText"]));
            }
            set {
                this["WritePointAsText"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsAutoParseDateTime {
            get {
                return ((bool)(this["IsAutoParseDateTime"]));
            }
            set {
                this["IsAutoParseDateTime"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsAutoParseBool {
            get {
                return ((bool)(this["IsAutoParseBool"]));
            }
            set {
                this["IsAutoParseBool"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int BakFileMaxCount {
            get {
                return ((int)(this["BakFileMaxCount"]));
            }
            set {
                this["BakFileMaxCount"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection Schemes {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["Schemes"]));
            }
            set {
                this["Schemes"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Setting_slt_search_engine {
            get {
                return ((int)(this["Setting_slt_search_engine"]));
            }
            set {
                this["Setting_slt_search_engine"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Setting_key_word {
            get {
                return ((string)(this["Setting_key_word"]));
            }
            set {
                this["Setting_key_word"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Setting_amap_key {
            get {
                return ((string)(this["Setting_amap_key"]));
            }
            set {
                this["Setting_amap_key"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Defult_amap_key {
            get {
                return ((string)(this["Defult_amap_key"]));
            }
            set {
                this["Defult_amap_key"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Defult_baidu_map_key {
            get {
                return ((string)(this["Defult_baidu_map_key"]));
            }
            set {
                this["Defult_baidu_map_key"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Defult_tencent_map_key {
            get {
                return ((string)(this["Defult_tencent_map_key"]));
            }
            set {
                this["Defult_tencent_map_key"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Setting_baidu_map_key {
            get {
                return ((string)(this["Setting_baidu_map_key"]));
            }
            set {
                this["Setting_baidu_map_key"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Setting_tencent_map_key {
            get {
                return ((string)(this["Setting_tencent_map_key"]));
            }
            set {
                this["Setting_tencent_map_key"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsCreateWhenImportPolygon {
            get {
                return ((bool)(this["IsCreateWhenImportPolygon"]));
            }
            set {
                this["IsCreateWhenImportPolygon"] = value;
            }
        }
    }
}
