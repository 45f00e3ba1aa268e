//------------------------------------------------------------------------------
// The add-in's user settings, as the settings designer writes them: each is kept per user in
// user.config by .NET's LocalFileSettingsProvider; Save() writes them, Reset() restores the defaults.
//------------------------------------------------------------------------------

namespace Valrarix.Aktenfinder.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CurrentUser {
            get {
                return ((string)(this["CurrentUser"]));
            }
            set {
                this["CurrentUser"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SavedUser {
            get {
                return ((string)(this["SavedUser"]));
            }
            set {
                this["SavedUser"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SavedPassword {
            get {
                return ((string)(this["SavedPassword"]));
            }
            set {
                this["SavedPassword"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RememberLogin {
            get {
                return ((bool)(this["RememberLogin"]));
            }
            set {
                this["RememberLogin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WinMacsLicense {
            get {
                return ((bool)(this["WinMacsLicense"]));
            }
            set {
                this["WinMacsLicense"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool InsoMacsLicense {
            get {
                return ((bool)(this["InsoMacsLicense"]));
            }
            set {
                this["InsoMacsLicense"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ScanMacsLicense {
            get {
                return ((bool)(this["ScanMacsLicense"]));
            }
            set {
                this["ScanMacsLicense"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LicensedWinMacsNotaryDossiers {
            get {
                return ((bool)(this["LicensedWinMacsNotaryDossiers"]));
            }
            set {
                this["LicensedWinMacsNotaryDossiers"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CanAccessLawyerDossiers {
            get {
                return ((bool)(this["CanAccessLawyerDossiers"]));
            }
            set {
                this["CanAccessLawyerDossiers"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CanAccessNotaryDossiers {
            get {
                return ((bool)(this["CanAccessNotaryDossiers"]));
            }
            set {
                this["CanAccessNotaryDossiers"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CanAccessInsolvencyDossiers {
            get {
                return ((bool)(this["CanAccessInsolvencyDossiers"]));
            }
            set {
                this["CanAccessInsolvencyDossiers"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CanModifyRenameTerms {
            get {
                return ((bool)(this["CanModifyRenameTerms"]));
            }
            set {
                this["CanModifyRenameTerms"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Anwaltsakten, Notarakten, Insolvenzakten")]
        public string DossiersOrder {
            get {
                return ((string)(this["DossiersOrder"]));
            }
            set {
                this["DossiersOrder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int TransferApp {
            get {
                return ((int)(this["TransferApp"]));
            }
            set {
                this["TransferApp"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int OpenInApp {
            get {
                return ((int)(this["OpenInApp"]));
            }
            set {
                this["OpenInApp"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Theme {
            get {
                return ((int)(this["Theme"]));
            }
            set {
                this["Theme"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("700")]
        public double TransferDialogViewHeight {
            get {
                return ((double)(this["TransferDialogViewHeight"]));
            }
            set {
                this["TransferDialogViewHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1200")]
        public double TransferDialogViewWidth {
            get {
                return ((double)(this["TransferDialogViewWidth"]));
            }
            set {
                this["TransferDialogViewWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MonitoredStores {
            get {
                return ((string)(this["MonitoredStores"]));
            }
            set {
                this["MonitoredStores"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FileConvert {
            get {
                return ((string)(this["FileConvert"]));
            }
            set {
                this["FileConvert"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SearchSubject {
            get {
                return ((bool)(this["SearchSubject"]));
            }
            set {
                this["SearchSubject"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SearchBody {
            get {
                return ((bool)(this["SearchBody"]));
            }
            set {
                this["SearchBody"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SearchExternalRefNrs {
            get {
                return ((bool)(this["SearchExternalRefNrs"]));
            }
            set {
                this["SearchExternalRefNrs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SearchActiveDossiersOnly {
            get {
                return ((bool)(this["SearchActiveDossiersOnly"]));
            }
            set {
                this["SearchActiveDossiersOnly"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SelectEmbedded {
            get {
                return ((bool)(this["SelectEmbedded"]));
            }
            set {
                this["SelectEmbedded"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoselectDossierClerkMailbox {
            get {
                return ((bool)(this["AutoselectDossierClerkMailbox"]));
            }
            set {
                this["AutoselectDossierClerkMailbox"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoselectOwnMailbox {
            get {
                return ((bool)(this["AutoselectOwnMailbox"]));
            }
            set {
                this["AutoselectOwnMailbox"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowConfirmationDialogForImportAndDelete {
            get {
                return ((bool)(this["DontShowConfirmationDialogForImportAndDelete"]));
            }
            set {
                this["DontShowConfirmationDialogForImportAndDelete"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WinMacsExePath {
            get {
                return ((string)(this["WinMacsExePath"]));
            }
            set {
                this["WinMacsExePath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InsoMacsExePath {
            get {
                return ((string)(this["InsoMacsExePath"]));
            }
            set {
                this["InsoMacsExePath"] = value;
            }
        }
    }
}
