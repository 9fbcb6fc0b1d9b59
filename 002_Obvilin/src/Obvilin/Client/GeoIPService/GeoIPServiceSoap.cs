namespace Obvilin.Client.GeoIPService {
    
    
    /// <remarks/>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.webservicex.net/", ConfigurationName="GeoIPService.GeoIPServiceSoap")]
    public interface GeoIPServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.webservicex.net/GetGeoIP", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Obvilin.Client.GeoIPService.GeoIP GetGeoIP(string IPAddress);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.webservicex.net/GetGeoIP", ReplyAction="*")]
        System.IAsyncResult BeginGetGeoIP(string IPAddress, System.AsyncCallback callback, object asyncState);
        
        Obvilin.Client.GeoIPService.GeoIP EndGetGeoIP(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.webservicex.net/GetGeoIPContext", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Obvilin.Client.GeoIPService.GeoIP GetGeoIPContext();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.webservicex.net/GetGeoIPContext", ReplyAction="*")]
        System.IAsyncResult BeginGetGeoIPContext(System.AsyncCallback callback, object asyncState);
        
        Obvilin.Client.GeoIPService.GeoIP EndGetGeoIPContext(System.IAsyncResult result);
    }
    
    /// <remarks/>
    public class GetGeoIPCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public GetGeoIPCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public Obvilin.Client.GeoIPService.GeoIP Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((Obvilin.Client.GeoIPService.GeoIP)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    public class GetGeoIPContextCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public GetGeoIPContextCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public Obvilin.Client.GeoIPService.GeoIP Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((Obvilin.Client.GeoIPService.GeoIP)(this.results[0]));
            }
        }
    }
}
