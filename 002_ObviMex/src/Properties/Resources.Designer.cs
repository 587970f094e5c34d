namespace ObviMex.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ObviMex.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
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
        
        internal static string tAbout {
            get {
                return ResourceManager.GetString("tAbout", resourceCulture);
            }
        }
        
        internal static string tActiveConfiguration {
            get {
                return ResourceManager.GetString("tActiveConfiguration", resourceCulture);
            }
        }
        
        internal static string tActivePrinterMustHaveFormat {
            get {
                return ResourceManager.GetString("tActivePrinterMustHaveFormat", resourceCulture);
            }
        }
        
        internal static string tAdd {
            get {
                return ResourceManager.GetString("tAdd", resourceCulture);
            }
        }
        
        internal static string tApplication {
            get {
                return ResourceManager.GetString("tApplication", resourceCulture);
            }
        }
        
        internal static string tAppStart {
            get {
                return ResourceManager.GetString("tAppStart", resourceCulture);
            }
        }

        internal static string tBadDirectory {
            get {
                return ResourceManager.GetString("tBadDirectory", resourceCulture);
            }
        }

        internal static string tBadSuffixes {
            get {
                return ResourceManager.GetString("tBadSuffixes", resourceCulture);
            }
        }
        
        internal static string tBlocked {
            get {
                return ResourceManager.GetString("tBlocked", resourceCulture);
            }
        }
        
        internal static string tCannotSetTo {
            get {
                return ResourceManager.GetString("tCannotSetTo", resourceCulture);
            }
        }
        
        internal static string tDateTimeSetToHistory {
            get {
                return ResourceManager.GetString("tDateTimeSetToHistory", resourceCulture);
            }
        }
        
        internal static string tDecrypt {
            get {
                return ResourceManager.GetString("tDecrypt", resourceCulture);
            }
        }
        
        internal static string tDeleteStatus {
            get {
                return ResourceManager.GetString("tDeleteStatus", resourceCulture);
            }
        }
        
        internal static string tDeleteStatuses {
            get {
                return ResourceManager.GetString("tDeleteStatuses", resourceCulture);
            }
        }
        
        internal static string tDone {
            get {
                return ResourceManager.GetString("tDone", resourceCulture);
            }
        }
        
        internal static string tDuplicityLicense {
            get {
                return ResourceManager.GetString("tDuplicityLicense", resourceCulture);
            }
        }
        
        internal static string tDuplicityPubklucKey {
            get {
                return ResourceManager.GetString("tDuplicityPubklucKey", resourceCulture);
            }
        }
        
        internal static string tError {
            get {
                return ResourceManager.GetString("tError", resourceCulture);
            }
        }
        
        internal static string tFile {
            get {
                return ResourceManager.GetString("tFile", resourceCulture);
            }
        }
        
        internal static string tFileTypes {
            get {
                return ResourceManager.GetString("tFileTypes", resourceCulture);
            }
        }
        
        internal static string tFormat {
            get {
                return ResourceManager.GetString("tFormat", resourceCulture);
            }
        }
        
        internal static string tFormatChange {
            get {
                return ResourceManager.GetString("tFormatChange", resourceCulture);
            }
        }
        
        internal static string tFormats {
            get {
                return ResourceManager.GetString("tFormats", resourceCulture);
            }
        }
        
        internal static string tForQueue {
            get {
                return ResourceManager.GetString("tForQueue", resourceCulture);
            }
        }
        
        internal static string tGeneral {
            get {
                return ResourceManager.GetString("tGeneral", resourceCulture);
            }
        }
        
        internal static string tIncorrectLicense {
            get {
                return ResourceManager.GetString("tIncorrectLicense", resourceCulture);
            }
        }
        
        internal static string tInstallDate {
            get {
                return ResourceManager.GetString("tInstallDate", resourceCulture);
            }
        }
        
        internal static string tItemsPrinted {
            get {
                return ResourceManager.GetString("tItemsPrinted", resourceCulture);
            }
        }
        
        internal static string tJobAlreadyInQueue {
            get {
                return ResourceManager.GetString("tJobAlreadyInQueue", resourceCulture);
            }
        }
        
        internal static string tJobNameDuplicity {
            get {
                return ResourceManager.GetString("tJobNameDuplicity", resourceCulture);
            }
        }

        internal static string tLanguage {
            get {
                return ResourceManager.GetString("tLanguage", resourceCulture);
            }
        }

        internal static string tLicenseFeatureMorePrinters {
            get {
                return ResourceManager.GetString("tLicenseFeatureMorePrinters", resourceCulture);
            }
        }
        
        internal static string tLicenseType {
            get {
                return ResourceManager.GetString("tLicenseType", resourceCulture);
            }
        }
        
        internal static string tNoItemSelected {
            get {
                return ResourceManager.GetString("tNoItemSelected", resourceCulture);
            }
        }
        
        internal static string tNoJobInQueue {
            get {
                return ResourceManager.GetString("tNoJobInQueue", resourceCulture);
            }
        }
        
        internal static string tNoLicense {
            get {
                return ResourceManager.GetString("tNoLicense", resourceCulture);
            }
        }
        
        internal static string tNoPrintQueueFound {
            get {
                return ResourceManager.GetString("tNoPrintQueueFound", resourceCulture);
            }
        }
        
        internal static string tNoPublicKey {
            get {
                return ResourceManager.GetString("tNoPublicKey", resourceCulture);
            }
        }
        
        internal static string tNotifyWww {
            get {
                return ResourceManager.GetString("tNotifyWww", resourceCulture);
            }
        }
        
        internal static string tOffline {
            get {
                return ResourceManager.GetString("tOffline", resourceCulture);
            }
        }
        
        internal static string tPaperOut {
            get {
                return ResourceManager.GetString("tPaperOut", resourceCulture);
            }
        }
        
        internal static string tPaused {
            get {
                return ResourceManager.GetString("tPaused", resourceCulture);
            }
        }
        
        internal static string tPrint {
            get {
                return ResourceManager.GetString("tPrint", resourceCulture);
            }
        }
        
        internal static string tPrinter {
            get {
                return ResourceManager.GetString("tPrinter", resourceCulture);
            }
        }
        
        internal static string tPrinterDuplicity {
            get {
                return ResourceManager.GetString("tPrinterDuplicity", resourceCulture);
            }
        }
        
        internal static string tPrinterNotDefined {
            get {
                return ResourceManager.GetString("tPrinterNotDefined", resourceCulture);
            }
        }
        
        internal static string tPrinterNotSetForFormat {
            get {
                return ResourceManager.GetString("tPrinterNotSetForFormat", resourceCulture);
            }
        }
        
        internal static string tPrinters {
            get {
                return ResourceManager.GetString("tPrinters", resourceCulture);
            }
        }
        
        internal static string tPrintersText {
            get {
                return ResourceManager.GetString("tPrintersText", resourceCulture);
            }
        }
        
        internal static string tPrinting {
            get {
                return ResourceManager.GetString("tPrinting", resourceCulture);
            }
        }
        
        internal static string tPrintingJobs {
            get {
                return ResourceManager.GetString("tPrintingJobs", resourceCulture);
            }
        }
        
        internal static string tPrintReady {
            get {
                return ResourceManager.GetString("tPrintReady", resourceCulture);
            }
        }
        
        internal static string tRemove {
            get {
                return ResourceManager.GetString("tRemove", resourceCulture);
            }
        }
        
        internal static string tRemoveGroup {
            get {
                return ResourceManager.GetString("tRemoveGroup", resourceCulture);
            }
        }
        
        internal static string tSave {
            get {
                return ResourceManager.GetString("tSave", resourceCulture);
            }
        }
        
        internal static string tSaveValues {
            get {
                return ResourceManager.GetString("tSaveValues", resourceCulture);
            }
        }
        
        internal static string tSelect {
            get {
                return ResourceManager.GetString("tSelect", resourceCulture);
            }
        }
        
        internal static string tSettings {
            get {
                return ResourceManager.GetString("tSettings", resourceCulture);
            }
        }
        
        internal static string tSetTo {
            get {
                return ResourceManager.GetString("tSetTo", resourceCulture);
            }
        }
        
        internal static string tSpooling {
            get {
                return ResourceManager.GetString("tSpooling", resourceCulture);
            }
        }
        
        internal static string tStandardLicenseUser {
            get {
                return ResourceManager.GetString("tStandardLicenseUser", resourceCulture);
            }
        }
        
        internal static string tStatus {
            get {
                return ResourceManager.GetString("tStatus", resourceCulture);
            }
        }
        
        internal static string tSubkey {
            get {
                return ResourceManager.GetString("tSubkey", resourceCulture);
            }
        }
        
        internal static string tSuffixesComma {
            get {
                return ResourceManager.GetString("tSuffixesComma", resourceCulture);
            }
        }
        
        internal static string tTools {
            get {
                return ResourceManager.GetString("tTools", resourceCulture);
            }
        }
        
        internal static string tTrialExpired {
            get {
                return ResourceManager.GetString("tTrialExpired", resourceCulture);
            }
        }
        
        internal static string tTrialExpires {
            get {
                return ResourceManager.GetString("tTrialExpires", resourceCulture);
            }
        }
        
        internal static string tUserIntervention {
            get {
                return ResourceManager.GetString("tUserIntervention", resourceCulture);
            }
        }
        
        internal static string tWorkingDirectory {
            get {
                return ResourceManager.GetString("tWorkingDirectory", resourceCulture);
            }
        }
        
        internal static string txtNewWwwVersion {
            get {
                return ResourceManager.GetString("txtNewWwwVersion", resourceCulture);
            }
        }
    }
}
