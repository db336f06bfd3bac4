using System;
using System.Web.Services;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Web.Services.Protocols;
using System.Xml;
using System.Threading;

namespace Ralbevio.LannoRex.Sketch.RalbevioWeb {
    using System.ComponentModel;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ProductActivationSoap", Namespace="http://talvinor.example/ProductActivation/")]
    public class ProductActivation : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback ActivateOperationCompleted;

        private bool useDefaultCredentialsSetExplicitly;

        public ProductActivation() {
            this.Url = global::Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Ralbevio_MockupEditor_RalbevioWeb_ProductActivation;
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
        
        /// <remarks/>
        public event ActivateCompletedEventHandler ActivateCompleted;

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://talvinor.example/ProductActivation/Activate", RequestNamespace="http://talvinor.example/ProductActivation/", ResponseNamespace="http://talvinor.example/ProductActivation/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlElement Activate(string licenseKey, string pcIdentifier, string version) {
            object[] results = this.Invoke("Activate", new object[] {
                        licenseKey,
                        pcIdentifier,
                        version});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public void ActivateAsync(string licenseKey, string pcIdentifier, string version) {
            this.ActivateAsync(licenseKey, pcIdentifier, version, null);
        }
        
        /// <remarks/>
        public void ActivateAsync(string licenseKey, string pcIdentifier, string version, object userState) {
            if ((this.ActivateOperationCompleted == null)) {
                this.ActivateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnActivateOperationCompleted);
            }
            this.InvokeAsync("Activate", new object[] {
                        licenseKey,
                        pcIdentifier,
                        version}, this.ActivateOperationCompleted, userState);
        }
        
        private void OnActivateOperationCompleted(object arg) {
            if ((this.ActivateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ActivateCompleted(this, new ActivateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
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

    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void ActivateCompletedEventHandler(object sender, ActivateCompletedEventArgs e);

    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class ActivateCompletedEventArgs : AsyncCompletedEventArgs {
        
        private object[] results;

        internal ActivateCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState)
            {
            this.results = results;
        }
        
        /// <remarks/>
        public System.Xml.XmlElement Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Xml.XmlElement)(this.results[0]));
            }
        }
    }
}
