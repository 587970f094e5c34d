namespace CaltaTro.wsLicense {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="Gartadex_LicenseBinding", Namespace="http://license.example/License")]
    public partial class Gartadex_License : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback customerEvidenceOperationCompleted;
        
        private System.Threading.SendOrPostCallback getCustomerOperationCompleted;
        
        private System.Threading.SendOrPostCallback paymentDoneOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public Gartadex_License() {
            this.Url = global::CaltaTro.Properties.Settings.Default.CaltaTro_wsLicense_Gartadex_License;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event customerEvidenceCompletedEventHandler customerEvidenceCompleted;
        
        public event getCustomerCompletedEventHandler getCustomerCompleted;
        
        public event paymentDoneCompletedEventHandler paymentDoneCompleted;
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://localhost/license/server.php/customerEvidence", RequestNamespace="http://license.example/License", ResponseNamespace="http://license.example/License")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public int customerEvidence(string email, string programName, int programType, string language, string hdd) {
            object[] results = this.Invoke("customerEvidence", new object[] {
                        email,
                        programName,
                        programType,
                        language,
                        hdd});
            return ((int)(results[0]));
        }
        
        public void customerEvidenceAsync(string email, string programName, int programType, string language, string hdd) {
            this.customerEvidenceAsync(email, programName, programType, language, hdd, null);
        }
        
        public void customerEvidenceAsync(string email, string programName, int programType, string language, string hdd, object userState) {
            if ((this.customerEvidenceOperationCompleted == null)) {
                this.customerEvidenceOperationCompleted = new System.Threading.SendOrPostCallback(this.OncustomerEvidenceOperationCompleted);
            }
            this.InvokeAsync("customerEvidence", new object[] {
                        email,
                        programName,
                        programType,
                        language,
                        hdd}, this.customerEvidenceOperationCompleted, userState);
        }
        
        private void OncustomerEvidenceOperationCompleted(object arg) {
            if ((this.customerEvidenceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.customerEvidenceCompleted(this, new customerEvidenceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://localhost/license/server.php/getCustomer", RequestNamespace="http://license.example/License", ResponseNamespace="http://license.example/License")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public srcCustomer getCustomer(int varsymbol) {
            object[] results = this.Invoke("getCustomer", new object[] {
                        varsymbol});
            return ((srcCustomer)(results[0]));
        }
        
        public void getCustomerAsync(int varsymbol) {
            this.getCustomerAsync(varsymbol, null);
        }
        
        public void getCustomerAsync(int varsymbol, object userState) {
            if ((this.getCustomerOperationCompleted == null)) {
                this.getCustomerOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetCustomerOperationCompleted);
            }
            this.InvokeAsync("getCustomer", new object[] {
                        varsymbol}, this.getCustomerOperationCompleted, userState);
        }
        
        private void OngetCustomerOperationCompleted(object arg) {
            if ((this.getCustomerCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getCustomerCompleted(this, new getCustomerCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://localhost/license/server.php/paymentDone", RequestNamespace="http://license.example/License", ResponseNamespace="http://license.example/License")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public int paymentDone(int varsymbol) {
            object[] results = this.Invoke("paymentDone", new object[] {
                        varsymbol});
            return ((int)(results[0]));
        }
        
        public void paymentDoneAsync(int varsymbol) {
            this.paymentDoneAsync(varsymbol, null);
        }
        
        public void paymentDoneAsync(int varsymbol, object userState) {
            if ((this.paymentDoneOperationCompleted == null)) {
                this.paymentDoneOperationCompleted = new System.Threading.SendOrPostCallback(this.OnpaymentDoneOperationCompleted);
            }
            this.InvokeAsync("paymentDone", new object[] {
                        varsymbol}, this.paymentDoneOperationCompleted, userState);
        }
        
        private void OnpaymentDoneOperationCompleted(object arg) {
            if ((this.paymentDoneCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.paymentDoneCompleted(this, new paymentDoneCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5476")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://license.example/License")]
    public partial class srcCustomer {
        
        private string emailField;
        
        private string hddField;
        
        public string email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
            }
        }
        
        public string hdd {
            get {
                return this.hddField;
            }
            set {
                this.hddField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void customerEvidenceCompletedEventHandler(object sender, customerEvidenceCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class customerEvidenceCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal customerEvidenceCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void getCustomerCompletedEventHandler(object sender, getCustomerCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class getCustomerCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getCustomerCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public srcCustomer Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((srcCustomer)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void paymentDoneCompletedEventHandler(object sender, paymentDoneCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class paymentDoneCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal paymentDoneCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }
}
