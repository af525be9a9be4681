namespace Pelviria.Droid.test.pelviria.com {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="pelviria", Namespace="http://www.eldelia.example/pelviria/services/")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Response))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Request))]
    public class pelviria : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public pelviria() {
            this.Url = "https://www.eldelia.example/pelviria/services/pelviria.php";
        }
        
        public pelviria(string url) {
            this.Url = url;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.eldelia.example/pelviria/services/GetSession", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("GetSessionResponse", Namespace="http://www.eldelia.example/pelviria/services/")]
        public GetSessionResponse GetSession([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.eldelia.example/pelviria/services/")] GetSessionRequest GetSessionRequest) {
            try {
                return ((GetSessionResponse)(this.Invoke("GetSession", new object[] {
                            GetSessionRequest})[0]));
            }catch (Exception e) {
            }
            return new GetSessionResponse {status=ResponseStatus.Failure};
        }
        
        public System.IAsyncResult BeginGetSession(GetSessionRequest GetSessionRequest, System.AsyncCallback callback, object asyncState) {
            try {
                return this.BeginInvoke("GetSession", new object[] {
                            GetSessionRequest}, callback, asyncState);
            }catch (Exception e) {
            }
            return null;
        }
        
        public GetSessionResponse EndGetSession(System.IAsyncResult asyncResult) {
            try {
                return ((GetSessionResponse)(this.EndInvoke(asyncResult)[0]));
            }catch (Exception e) {
            }
            return new GetSessionResponse {status=ResponseStatus.Failure};
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.eldelia.example/pelviria/services/DownloadReferenceData", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("DownloadReferenceDataResponse", Namespace="http://www.eldelia.example/pelviria/services/")]
        public DownloadReferenceDataResponse DownloadReferenceData([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.eldelia.example/pelviria/services/")] DownloadReferenceDataRequest DownloadReferenceDataRequest) {
            try {
                return ((DownloadReferenceDataResponse)(this.Invoke("DownloadReferenceData", new object[] {
                            DownloadReferenceDataRequest})[0]));
            }catch (Exception e) {
            }
            return new DownloadReferenceDataResponse {status=ResponseStatus.Failure};
        }
        
        public System.IAsyncResult BeginDownloadReferenceData(DownloadReferenceDataRequest DownloadReferenceDataRequest, System.AsyncCallback callback, object asyncState) {
            try {
                return this.BeginInvoke("DownloadReferenceData", new object[] {
                            DownloadReferenceDataRequest}, callback, asyncState);
            }catch (Exception e) {
            }
            return null;
        }
        
        public DownloadReferenceDataResponse EndDownloadReferenceData(System.IAsyncResult asyncResult) {
            try {
                return ((DownloadReferenceDataResponse)(this.EndInvoke(asyncResult)[0]));
            }catch (Exception e) {
            }
            return new DownloadReferenceDataResponse {status=ResponseStatus.Failure};
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.eldelia.example/pelviria/services/DownloadCoreData", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("DownloadCoreDataResponse", Namespace="http://www.eldelia.example/pelviria/services/")]
        public DownloadCoreDataResponse DownloadCoreData([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.eldelia.example/pelviria/services/")] DownloadCoreDataRequest DownloadCoreDataRequest) {
            try {
                return ((DownloadCoreDataResponse)(this.Invoke("DownloadCoreData", new object[] {
                            DownloadCoreDataRequest})[0]));
            }catch (Exception e) {
            }
            return new DownloadCoreDataResponse {status=ResponseStatus.Failure};
        }

        public System.IAsyncResult BeginDownloadCoreData(DownloadCoreDataRequest DownloadCoreDataRequest, System.AsyncCallback callback, object asyncState) {
            try {
                return this.BeginInvoke("DownloadCoreData", new object[] {
                            DownloadCoreDataRequest}, callback, asyncState);
            }catch (Exception e) {
            }
            return null;
        }
        
        public DownloadCoreDataResponse EndDownloadCoreData(System.IAsyncResult asyncResult) {
            try {
                return ((DownloadCoreDataResponse)(this.EndInvoke(asyncResult)[0]));
            }catch (Exception e) {
            }
            return new DownloadCoreDataResponse {status=ResponseStatus.Failure};
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.eldelia.example/pelviria/services/DownloadInventoryData", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("DownloadInventoryDataResponse", Namespace="http://www.eldelia.example/pelviria/services/")]
        public DownloadInventoryDataResponse DownloadInventoryData([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.eldelia.example/pelviria/services/")] DownloadInventoryDataRequest DownloadInventoryDataRequest) {
            try {
                return ((DownloadInventoryDataResponse)(this.Invoke("DownloadInventoryData", new object[] {
                            DownloadInventoryDataRequest})[0]));
            }catch (Exception e) {
            }
            return new DownloadInventoryDataResponse {status=ResponseStatus.Failure};
        }
        
        public System.IAsyncResult BeginDownloadInventoryData(DownloadInventoryDataRequest DownloadInventoryDataRequest, System.AsyncCallback callback, object asyncState) {
            try {
                return this.BeginInvoke("DownloadInventoryData", new object[] {
                            DownloadInventoryDataRequest}, callback, asyncState);
            }catch (Exception e) {
            }
            return null;
        }
        
        public DownloadInventoryDataResponse EndDownloadInventoryData(System.IAsyncResult asyncResult) {
            try {
                return ((DownloadInventoryDataResponse)(this.EndInvoke(asyncResult)[0]));
            }catch (Exception e) {
            }
            return new DownloadInventoryDataResponse {status=ResponseStatus.Failure};
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.eldelia.example/pelviria/services/ProcessInventoryData", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("ProcessInventoryDataResponse", Namespace="http://www.eldelia.example/pelviria/services/")]
        public ProcessInventoryDataResponse ProcessInventoryData([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.eldelia.example/pelviria/services/")] ProcessInventoryDataRequest ProcessInventoryDataRequest) {
            try {
                return ((ProcessInventoryDataResponse)(this.Invoke("ProcessInventoryData", new object[] {
                            ProcessInventoryDataRequest})[0]));
            }catch (Exception e) {
            }
            return new ProcessInventoryDataResponse {status=ResponseStatus.Failure};
        }
        
        public System.IAsyncResult BeginProcessInventoryData(ProcessInventoryDataRequest ProcessInventoryDataRequest, System.AsyncCallback callback, object asyncState) {
            try {
                return this.BeginInvoke("ProcessInventoryData", new object[] {
                            ProcessInventoryDataRequest}, callback, asyncState);
            }catch (Exception e) {
            }
            return null;
        }
        
        public ProcessInventoryDataResponse EndProcessInventoryData(System.IAsyncResult asyncResult) {
            try {
                return ((ProcessInventoryDataResponse)(this.EndInvoke(asyncResult)[0]));
            }catch (Exception e) {
            }
            return new ProcessInventoryDataResponse {status=ResponseStatus.Failure};
        }


        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.eldelia.example/pelviria/services/GetServerUrls", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("GetServerUrlsResponse", Namespace="http://www.eldelia.example/pelviria/services/")]
        public GetServerUrlsResponse GetServerUrls([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.eldelia.example/pelviria/services/")] GetServerUrlsRequest GetServerUrlsRequest) {
            object[] results = this.Invoke("GetServerUrls", new object[] {
                        GetServerUrlsRequest});
            return ((GetServerUrlsResponse)(results[0]));
        }
        
        public System.IAsyncResult BeginGetServerUrls(GetServerUrlsRequest GetServerUrlsRequest, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetServerUrls", new object[] {
                        GetServerUrlsRequest}, callback, asyncState);
        }
        
        public GetServerUrlsResponse EndGetServerUrls(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((GetServerUrlsResponse)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.eldelia.example/pelviria/services/RegisterDevice", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("RegisterDeviceResponse", Namespace="http://www.eldelia.example/pelviria/services/")]
        public RegisterDeviceResponse RegisterDevice([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.eldelia.example/pelviria/services/")] RegisterDeviceRequest RegisterDeviceRequest) {
            object[] results = this.Invoke("RegisterDevice", new object[] {
                        RegisterDeviceRequest});
            return ((RegisterDeviceResponse)(results[0]));
        }
        
        public System.IAsyncResult BeginRegisterDevice(RegisterDeviceRequest RegisterDeviceRequest, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RegisterDevice", new object[] {
                        RegisterDeviceRequest}, callback, asyncState);
        }
        
        public RegisterDeviceResponse EndRegisterDevice(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((RegisterDeviceResponse)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.EVVENIA.example/services/GetTime", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("GetTimeResponse", Namespace="http://www.eldelia.example/pelviria/services/")]
        public GetTimeResponse GetTime([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.eldelia.example/pelviria/services/")] GetTimeRequest GetTimeRequest) {
            object[] results = this.Invoke("GetTime", new object[] {
                        GetTimeRequest});
            return ((GetTimeResponse)(results[0]));
        }
        
        public System.IAsyncResult BeginGetTime(GetTimeRequest GetTimeRequest, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetTime", new object[] {
                        GetTimeRequest}, callback, asyncState);
        }
        
        public GetTimeResponse EndGetTime(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((GetTimeResponse)(results[0]));
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.eldelia.example/pelviria/services/")]
    public class RegisterDeviceRequest : Request {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string username;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string password;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string devicename;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string serialno;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string clientversion;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string macaddress;
    }
}
