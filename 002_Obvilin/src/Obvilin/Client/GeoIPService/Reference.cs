namespace Obvilin.Client.GeoIPService {
    using System;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.webservicex.net/")]
    public class GeoIP : object, System.ComponentModel.INotifyPropertyChanged {
        
        private int returnCodeField;
        
        private string ipField;
        
        private string returnCodeDetailsField;
        
        private string countryNameField;
        
        private string countryCodeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int ReturnCode {
            get {
                return this.returnCodeField;
            }
            set {
                this.returnCodeField = value;
                this.RaisePropertyChanged(StringResolver.GetString(2036243418));
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string IP {
            get {
                return this.ipField;
            }
            set {
                this.ipField = value;
                this.RaisePropertyChanged(StringResolver.GetString(2036255474));
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string ReturnCodeDetails {
            get {
                return this.returnCodeDetailsField;
            }
            set {
                this.returnCodeDetailsField = value;
                this.RaisePropertyChanged(StringResolver.GetString(2036243445));
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string CountryName {
            get {
                return this.countryNameField;
            }
            set {
                this.countryNameField = value;
                this.RaisePropertyChanged(StringResolver.GetString(2036245870));
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string CountryCode {
            get {
                return this.countryCodeField;
            }
            set {
                this.countryCodeField = value;
                this.RaisePropertyChanged(StringResolver.GetString(2036245880));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GeoIPServiceSoapClient : System.ServiceModel.ClientBase<Obvilin.Client.GeoIPService.GeoIPServiceSoap>, Obvilin.Client.GeoIPService.GeoIPServiceSoap {
        
        private System.ServiceModel.ClientBase<Obvilin.Client.GeoIPService.GeoIPServiceSoap>.BeginOperationDelegate onBeginGetGeoIPDelegate;
        
        private System.ServiceModel.ClientBase<Obvilin.Client.GeoIPService.GeoIPServiceSoap>.EndOperationDelegate onEndGetGeoIPDelegate;
        
        private System.Threading.SendOrPostCallback onGetGeoIPCompletedDelegate;
        
        private System.ServiceModel.ClientBase<Obvilin.Client.GeoIPService.GeoIPServiceSoap>.BeginOperationDelegate onBeginGetGeoIPContextDelegate;
        
        private System.ServiceModel.ClientBase<Obvilin.Client.GeoIPService.GeoIPServiceSoap>.EndOperationDelegate onEndGetGeoIPContextDelegate;
        
        private System.Threading.SendOrPostCallback onGetGeoIPContextCompletedDelegate;
        
        /// <remarks/>
        public event System.EventHandler<Obvilin.Client.GeoIPService.GetGeoIPCompletedEventArgs> GetGeoIPCompleted;
        
        /// <remarks/>
        public event System.EventHandler<Obvilin.Client.GeoIPService.GetGeoIPContextCompletedEventArgs> GetGeoIPContextCompleted;

        public GeoIPServiceSoapClient() {
        }
        
        public GeoIPServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public GeoIPServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public GeoIPServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public GeoIPServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        /// <remarks/>
        public Obvilin.Client.GeoIPService.GeoIP GetGeoIP(string IPAddress) {
            return base.Channel.GetGeoIP(IPAddress);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetGeoIP(string IPAddress, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetGeoIP(IPAddress, callback, asyncState);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Obvilin.Client.GeoIPService.GeoIP EndGetGeoIP(System.IAsyncResult result) {
            return base.Channel.EndGetGeoIP(result);
        }
        
        private System.IAsyncResult OnBeginGetGeoIP(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string iPAddress = ((string)(inValues[0]));
            return this.BeginGetGeoIP(iPAddress, callback, asyncState);
        }
        
        private object[] OnEndGetGeoIP(System.IAsyncResult result) {
            Obvilin.Client.GeoIPService.GeoIP retVal = this.EndGetGeoIP(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetGeoIPCompleted(object state) {
            if ((this.GetGeoIPCompleted != null)) {
                System.ServiceModel.ClientBase<Obvilin.Client.GeoIPService.GeoIPServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Obvilin.Client.GeoIPService.GeoIPServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetGeoIPCompleted(this, new Obvilin.Client.GeoIPService.GetGeoIPCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetGeoIPAsync(string IPAddress) {
            this.GetGeoIPAsync(IPAddress, null);
        }
        
        /// <remarks/>
        public void GetGeoIPAsync(string IPAddress, object userState) {
            if ((this.onBeginGetGeoIPDelegate == null)) {
                this.onBeginGetGeoIPDelegate = new System.ServiceModel.ClientBase<Obvilin.Client.GeoIPService.GeoIPServiceSoap>.BeginOperationDelegate(this.OnBeginGetGeoIP);
            }
            if ((this.onEndGetGeoIPDelegate == null)) {
                this.onEndGetGeoIPDelegate = new System.ServiceModel.ClientBase<Obvilin.Client.GeoIPService.GeoIPServiceSoap>.EndOperationDelegate(this.OnEndGetGeoIP);
            }
            if ((this.onGetGeoIPCompletedDelegate == null)) {
                this.onGetGeoIPCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetGeoIPCompleted);
            }
            base.InvokeAsync(this.onBeginGetGeoIPDelegate, new object[] {
                        IPAddress}, this.onEndGetGeoIPDelegate, this.onGetGeoIPCompletedDelegate, userState);
        }
        
        /// <remarks/>
        public Obvilin.Client.GeoIPService.GeoIP GetGeoIPContext() {
            return base.Channel.GetGeoIPContext();
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetGeoIPContext(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetGeoIPContext(callback, asyncState);
        }
        
        /// <remarks/>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Obvilin.Client.GeoIPService.GeoIP EndGetGeoIPContext(System.IAsyncResult result) {
            return base.Channel.EndGetGeoIPContext(result);
        }
        
        private System.IAsyncResult OnBeginGetGeoIPContext(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetGeoIPContext(callback, asyncState);
        }
        
        private object[] OnEndGetGeoIPContext(System.IAsyncResult result) {
            Obvilin.Client.GeoIPService.GeoIP retVal = this.EndGetGeoIPContext(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetGeoIPContextCompleted(object state) {
            if ((this.GetGeoIPContextCompleted != null)) {
                System.ServiceModel.ClientBase<Obvilin.Client.GeoIPService.GeoIPServiceSoap>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<Obvilin.Client.GeoIPService.GeoIPServiceSoap>.InvokeAsyncCompletedEventArgs)(state));
                this.GetGeoIPContextCompleted(this, new Obvilin.Client.GeoIPService.GetGeoIPContextCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        /// <remarks/>
        public void GetGeoIPContextAsync() {
            this.GetGeoIPContextAsync(null);
        }
        
        /// <remarks/>
        public void GetGeoIPContextAsync(object userState) {
            if ((this.onBeginGetGeoIPContextDelegate == null)) {
                this.onBeginGetGeoIPContextDelegate = new System.ServiceModel.ClientBase<Obvilin.Client.GeoIPService.GeoIPServiceSoap>.BeginOperationDelegate(this.OnBeginGetGeoIPContext);
            }
            if ((this.onEndGetGeoIPContextDelegate == null)) {
                this.onEndGetGeoIPContextDelegate = new System.ServiceModel.ClientBase<Obvilin.Client.GeoIPService.GeoIPServiceSoap>.EndOperationDelegate(this.OnEndGetGeoIPContext);
            }
            if ((this.onGetGeoIPContextCompletedDelegate == null)) {
                this.onGetGeoIPContextCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetGeoIPContextCompleted);
            }
            base.InvokeAsync(this.onBeginGetGeoIPContextDelegate, null, this.onEndGetGeoIPContextDelegate, this.onGetGeoIPContextCompletedDelegate, userState);
        }
    }
}
