namespace Pelviria.Droid.com.pelviria.app {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="pelviria", Namespace="http://www.eldelia.com/pelviria/services/")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Response))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Request))]
    public class pelviria : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public pelviria() {
            this.Url = "http://www.eldelia.com/pelviria/services/pelviria.php";
        }
        
        /// <remarks/>
        public pelviria(string url) {
            this.Url = url;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.eldelia.com/pelviria/services/GetSession", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("GetSessionResponse", Namespace="http://www.eldelia.com/pelviria/services/")]
        public GetSessionResponse GetSession([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.eldelia.com/pelviria/services/")] GetSessionRequest GetSessionRequest) {
            try {
                return ((GetSessionResponse)(this.Invoke("GetSession", new object[] {
                            GetSessionRequest})[0]));
            }
            catch (Exception) {
                return new GetSessionResponse() { status = ResponseStatus.Failure, error = "Failure to connect and get session from server." };
            }
            
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetSession(GetSessionRequest GetSessionRequest, System.AsyncCallback callback, object asyncState) {
            try {
                return this.BeginInvoke("GetSession", new object[] {
                            GetSessionRequest}, callback, asyncState);
            }
            catch (Exception) {
                return null;
            }
        }
        
        /// <remarks/>
        public GetSessionResponse EndGetSession(System.IAsyncResult asyncResult) {
            try {
                return ((GetSessionResponse)(this.EndInvoke(asyncResult)[0]));
            }
            catch (Exception) {
                return new GetSessionResponse() { status = ResponseStatus.Failure, error = "Failure to connect and get session from server." };
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.eldelia.com/pelviria/services/DownloadReferenceData", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("DownloadReferenceDataResponse", Namespace="http://www.eldelia.com/pelviria/services/")]
        public DownloadReferenceDataResponse DownloadReferenceData([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.eldelia.com/pelviria/services/")] DownloadReferenceDataRequest DownloadReferenceDataRequest) {
            try {
            object[] results = this.Invoke("DownloadReferenceData", new object[] {
                        DownloadReferenceDataRequest});
            return ((DownloadReferenceDataResponse)(results[0]));
            } catch (Exception) {
                return new DownloadReferenceDataResponse() { status = ResponseStatus.Failure };
            }
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDownloadReferenceData(DownloadReferenceDataRequest DownloadReferenceDataRequest, System.AsyncCallback callback, object asyncState) {
            try {
                return this.BeginInvoke("DownloadReferenceData", new object[] {
                            DownloadReferenceDataRequest}, callback, asyncState);
            }
            catch (Exception) {
                return null;
            }            
        }
        
        /// <remarks/>
        public DownloadReferenceDataResponse EndDownloadReferenceData(System.IAsyncResult asyncResult) {
            try
            {
                object[] results = this.EndInvoke(asyncResult);
                return ((DownloadReferenceDataResponse)(results[0]));
            } catch (Exception) {
                return new DownloadReferenceDataResponse() { status = ResponseStatus.Failure };
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.eldelia.com/pelviria/services/DownloadCoreData", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("DownloadCoreDataResponse", Namespace="http://www.eldelia.com/pelviria/services/")]
        public DownloadCoreDataResponse DownloadCoreData([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.eldelia.com/pelviria/services/")] DownloadCoreDataRequest DownloadCoreDataRequest) {
            try {
            object[] results = this.Invoke("DownloadCoreData", new object[] {
                        DownloadCoreDataRequest});
            return ((DownloadCoreDataResponse)(results[0]));
            }
            catch (Exception) {
                return new DownloadCoreDataResponse() { status = ResponseStatus.Failure };
            }
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDownloadCoreData(DownloadCoreDataRequest DownloadCoreDataRequest, System.AsyncCallback callback, object asyncState) {
            try {
                return this.BeginInvoke("DownloadCoreData", new object[] {
                            DownloadCoreDataRequest}, callback, asyncState);
            }
            catch (Exception) {
                return null;
            }          
        }
        
        /// <remarks/>
        public DownloadCoreDataResponse EndDownloadCoreData(System.IAsyncResult asyncResult) {
            try {
                object[] results = this.EndInvoke(asyncResult);
                return ((DownloadCoreDataResponse)(results[0]));
            }
            catch (Exception) {
                return new DownloadCoreDataResponse() { status = ResponseStatus.Failure };
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.eldelia.com/pelviria/services/DownloadInventoryData", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("DownloadInventoryDataResponse", Namespace="http://www.eldelia.com/pelviria/services/")]
        public DownloadInventoryDataResponse DownloadInventoryData([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.eldelia.com/pelviria/services/")] DownloadInventoryDataRequest DownloadInventoryDataRequest) {
            try {
                object[] results = this.Invoke("DownloadInventoryData", new object[] {
                        DownloadInventoryDataRequest});
                return ((DownloadInventoryDataResponse)(results[0]));
            }
            catch (Exception) {
                return new DownloadInventoryDataResponse() { status = ResponseStatus.Failure };
            }
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDownloadInventoryData(DownloadInventoryDataRequest DownloadInventoryDataRequest, System.AsyncCallback callback, object asyncState) {
            try {
                return this.BeginInvoke("DownloadInventoryData", new object[] {
                            DownloadInventoryDataRequest}, callback, asyncState);
            }
            catch (Exception) {
                return null;
            }
        }
        
        /// <remarks/>
        public DownloadInventoryDataResponse EndDownloadInventoryData(System.IAsyncResult asyncResult) {
            try {
                object[] results = this.EndInvoke(asyncResult);
                return ((DownloadInventoryDataResponse)(results[0]));
            }
            catch (Exception) {
                return new DownloadInventoryDataResponse() { status = ResponseStatus.Failure };
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.eldelia.com/pelviria/services/ProcessInventoryData", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("ProcessInventoryDataResponse", Namespace="http://www.eldelia.com/pelviria/services/")]
        public ProcessInventoryDataResponse ProcessInventoryData([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.eldelia.com/pelviria/services/")] ProcessInventoryDataRequest ProcessInventoryDataRequest) {
            try {
                object[] results = this.Invoke("ProcessInventoryData", new object[] {
                        ProcessInventoryDataRequest});
                return ((ProcessInventoryDataResponse)(results[0]));
            }
            catch (Exception) {
                return new ProcessInventoryDataResponse() { status = ResponseStatus.Failure } ;
            }
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginProcessInventoryData(ProcessInventoryDataRequest ProcessInventoryDataRequest, System.AsyncCallback callback, object asyncState) {
            try {
                return this.BeginInvoke("ProcessInventoryData", new object[] {
                            ProcessInventoryDataRequest}, callback, asyncState);
            }
            catch (Exception) {
                return null;
            }
        }
        
        /// <remarks/>
        public ProcessInventoryDataResponse EndProcessInventoryData(System.IAsyncResult asyncResult) {
            try {
                object[] results = this.EndInvoke(asyncResult);
                return ((ProcessInventoryDataResponse)(results[0]));
            }
            catch (Exception) {
                return new ProcessInventoryDataResponse() { status = ResponseStatus.Failure };
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.eldelia.com/pelviria/services/GetServerUrls", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("GetServerUrlsResponse", Namespace="http://www.eldelia.com/pelviria/services/")]
        public GetServerUrlsResponse GetServerUrls([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.eldelia.com/pelviria/services/")] GetServerUrlsRequest GetServerUrlsRequest) {
            object[] results = this.Invoke("GetServerUrls", new object[] {
                        GetServerUrlsRequest});
            return ((GetServerUrlsResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetServerUrls(GetServerUrlsRequest GetServerUrlsRequest, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetServerUrls", new object[] {
                        GetServerUrlsRequest}, callback, asyncState);
        }
        
        /// <remarks/>
        public GetServerUrlsResponse EndGetServerUrls(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((GetServerUrlsResponse)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.eldelia.com/pelviria/services/RegisterDevice", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("RegisterDeviceResponse", Namespace="http://www.eldelia.com/pelviria/services/")]
        public RegisterDeviceResponse RegisterDevice([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.eldelia.com/pelviria/services/")] RegisterDeviceRequest RegisterDeviceRequest) {
            object[] results = this.Invoke("RegisterDevice", new object[] {
                        RegisterDeviceRequest});
            return ((RegisterDeviceResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginRegisterDevice(RegisterDeviceRequest RegisterDeviceRequest, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RegisterDevice", new object[] {
                        RegisterDeviceRequest}, callback, asyncState);
        }
        
        /// <remarks/>
        public RegisterDeviceResponse EndRegisterDevice(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((RegisterDeviceResponse)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.EVVENIA.com/services/GetTime", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("GetTimeResponse", Namespace="http://www.eldelia.com/pelviria/services/")]
        public GetTimeResponse GetTime([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.eldelia.com/pelviria/services/")] GetTimeRequest GetTimeRequest) {
            object[] results = this.Invoke("GetTime", new object[] {
                        GetTimeRequest});
            return ((GetTimeResponse)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginGetTime(GetTimeRequest GetTimeRequest, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetTime", new object[] {
                        GetTimeRequest}, callback, asyncState);
        }
        
        /// <remarks/>
        public GetTimeResponse EndGetTime(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((GetTimeResponse)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.eldelia.com/pelviria/services/")]
    public class User {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("roles", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Role[] roles;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int userid;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool useridSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string username;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string password;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int whid;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool whidSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int customerid;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool customeridSpecified;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.eldelia.com/pelviria/services/")]
    public class RegisterDeviceRequest : Request {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string username;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string password;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string devicename;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string serialno;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string clientversion;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string macaddress;
    }
}
