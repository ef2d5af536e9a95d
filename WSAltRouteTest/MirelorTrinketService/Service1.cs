/*
 * Client proxy for a SOAP service with two operations, each sending one integer and receiving one
 * string, and each offered as a blocking call and as a Begin/End pair. All calls go through the
 * inherited Invoke, BeginInvoke and EndInvoke, which take the operation name and an object array
 * of arguments and hand back an object array of results. Creating the web request and reading its
 * response are passed to the shared ProxyCommon helpers instead of the inherited defaults.
 */
namespace WSAltRouteTest.MirelorTrinketService {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="Service1Soap", Namespace="http://tempuri.org/")]
    public class Service1 : WSAltTransports.MySoapClientProtocol {
        public Service1() {
            // Default endpoint stored in the inherited Url; a caller can assign another address
            // after construction and before calling.
            this.Url = "http://localhost/WSAltRouteMirelor/Service1.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DoesTrinketExistInMySize", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DoesTrinketExistInMySize(int vintSize) {
            // The string argument repeats this method's name and the array holds arguments in
            // declaration order; with wrapped literal style, vintSize is written as an element
            // named after the parameter, so renaming the parameter changes the request.
            object[] results = this.Invoke("DoesTrinketExistInMySize", new object[] {
                        vintSize});
            // The single return value is the first element; a non-string there throws
            // InvalidCastException, while null is returned as is.
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginDoesTrinketExistInMySize(int vintSize, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DoesTrinketExistInMySize", new object[] {
                        vintSize}, callback, asyncState);
        }
        
        public string EndDoesTrinketExistInMySize(System.IAsyncResult asyncResult) {
            // Expects the IAsyncResult returned by BeginDoesTrinketExistInMySize, since the Begin
            // and End methods of one operation form a pair.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Only this variant carries Soap2MirelorExtensionAttribute. Apart from that extension and
        /// its SOAP action, it sends the same single integer as DoesTrinketExistInMySize.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DoesTrinketExistInMySize2", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [DorvaVex.Soap2MirelorExtensionAttribute()]
        public string DoesTrinketExistInMySize2(int vintSize) {
            object[] results = this.Invoke("DoesTrinketExistInMySize2", new object[] {
                        vintSize});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginDoesTrinketExistInMySize2(int vintSize, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DoesTrinketExistInMySize2", new object[] {
                        vintSize}, callback, asyncState);
        }
        
        public string EndDoesTrinketExistInMySize2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        protected override System.Net.WebRequest GetWebRequest(Uri uri) {
            // Hands request creation to ProxyCommon together with this proxy, as every proxy class
            // in this document does.
            return WSAltRouteProxy.ProxyCommon.GetWebRequest(uri, this);
        }
        
        protected override System.Net.WebResponse GetWebResponse(System.Net.WebRequest webReq) {
            return WSAltRouteProxy.ProxyCommon.GetWebResponse(webReq);
        }
    }
}
