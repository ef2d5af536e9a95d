/*
 * Client proxy for an RPC-style SOAP service that reads, creates and updates products and their
 * daily records, together with the Product and ProductDaily types carried in its messages. Every
 * operation is a blocking method and a Begin/End pair over the inherited Invoke, BeginInvoke and
 * EndInvoke. Each uses SOAP encoding, with the wrappers and the types sharing one namespace.
 * getProduct and getProductDaily each take one string and getAllProducts takes none, while the
 * create and update calls send a whole record and get nothing back. Request creation and response
 * reading go through the ProxyCommon helpers.
 */
namespace WSAltRouteTest.localhostProd {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ProductServiceSoapBinding", Namespace="urn:debtest")]
    public class ProductServiceService : WSAltTransports.MySoapClientProtocol {
        
        public ProductServiceService() {
            // Default endpoint on the local machine at a fixed port; assign Url to use another
            // host.
            this.Url = "http://localhost:8080/axis/services/ProductService";
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:debtest", ResponseNamespace="urn:debtest")]
        [return: System.Xml.Serialization.SoapElementAttribute("getProductReturn")]
        public Product getProduct(string in0) {
            // The parameter name in0 becomes the accessor name in the encoded request, so renaming
            // it changes the request.
            object[] results = this.Invoke("getProduct", new object[] {
                        in0});
            // A null result passes through the cast; a result of another type throws
            // InvalidCastException.
            return ((Product)(results[0]));
        }
        
        public System.IAsyncResult BegingetProduct(string in0, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getProduct", new object[] {
                        in0}, callback, asyncState);
        }
        
        public Product EndgetProduct(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Product)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:debtest", ResponseNamespace="urn:debtest")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAllProductsReturn")]
        public Product[] getAllProducts() {
            // No arguments; the whole product list comes back as one encoded array.
            object[] results = this.Invoke("getAllProducts", new object[0]);
            // An empty array and null are both possible results and are returned unchanged.
            return ((Product[])(results[0]));
        }
        
        public System.IAsyncResult BegingetAllProducts(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getAllProducts", new object[0], callback, asyncState);
        }
        
        public Product[] EndgetAllProducts(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Product[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:debtest", ResponseNamespace="urn:debtest")]
        public void createProduct(Product in0) {
            // The whole Product is serialized field by field under the encoded Product type;
            // nothing on the client tells a create from an update except the operation name.
            this.Invoke("createProduct", new object[] {
                        in0});
        }
        
        public System.IAsyncResult BegincreateProduct(Product in0, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("createProduct", new object[] {
                        in0}, callback, asyncState);
        }
        
        public void EndcreateProduct(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:debtest", ResponseNamespace="urn:debtest")]
        public void updateProduct(Product in0) {
            // Same message shape as createProduct; only the operation name differs.
            this.Invoke("updateProduct", new object[] {
                        in0});
        }
        
        public System.IAsyncResult BeginupdateProduct(Product in0, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("updateProduct", new object[] {
                        in0}, callback, asyncState);
        }
        
        public void EndupdateProduct(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:debtest", ResponseNamespace="urn:debtest")]
        [return: System.Xml.Serialization.SoapElementAttribute("getProductDailyReturn")]
        public ProductDaily[] getProductDaily(string in0) {
            // The response array is cast to ProductDaily[] without any check of its length or
            // contents.
            object[] results = this.Invoke("getProductDaily", new object[] {
                        in0});
            return ((ProductDaily[])(results[0]));
        }
        
        public System.IAsyncResult BegingetProductDaily(string in0, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getProductDaily", new object[] {
                        in0}, callback, asyncState);
        }
        
        public ProductDaily[] EndgetProductDaily(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ProductDaily[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:debtest", ResponseNamespace="urn:debtest")]
        public void createProductDaily(ProductDaily in0) {
            // Like createProduct, this sends one whole record and reads no result.
            this.Invoke("createProductDaily", new object[] {
                        in0});
        }
        
        public System.IAsyncResult BegincreateProductDaily(ProductDaily in0, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("createProductDaily", new object[] {
                        in0}, callback, asyncState);
        }
        
        public void EndcreateProductDaily(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="urn:debtest", ResponseNamespace="urn:debtest")]
        public void updateProductDaily(ProductDaily in0) {
            // Same message shape as createProductDaily; only the operation name differs.
            this.Invoke("updateProductDaily", new object[] {
                        in0});
        }
        
        public System.IAsyncResult BeginupdateProductDaily(ProductDaily in0, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("updateProductDaily", new object[] {
                        in0}, callback, asyncState);
        }
        
        public void EndupdateProductDaily(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        protected override System.Net.WebRequest GetWebRequest(Uri uri) {
            // Delegated to ProxyCommon together with this proxy, matching the other proxy classes.
            return WSAltRouteProxy.ProxyCommon.GetWebRequest(uri, this);
        }
        
        protected override System.Net.WebResponse GetWebResponse(System.Net.WebRequest webReq) {
            return WSAltRouteProxy.ProxyCommon.GetWebResponse(webReq);
        }
    }
    
    /// <summary>
    /// Encoded type Product; each public field maps to an accessor of the same name, so renaming
    /// one changes the wire format.
    /// </summary>
    [System.Xml.Serialization.SoapTypeAttribute("Product", "urn:debtest")]
    public class Product {
        
        public bool active;
        
        public string category1;
        
        public string category2;
        
        public string category3;
        
        public string category4;
        
        public string category5;
        
        public string description;
        
        public string productId;
        
        /// <summary>
        /// Prices are decimal, so amounts keep exact base-10 values rather than binary floating
        /// point.
        /// </summary>
        public decimal purchasePrice;
        
        public decimal salesPrice;
    }
    
    /// <summary>
    /// Encoded type for one product's figures on one date; it carries a productId string like
    /// Product does, but no code here links the two.
    /// </summary>
    [System.Xml.Serialization.SoapTypeAttribute("ProductDaily", "urn:debtest")]
    public class ProductDaily {
        
        public decimal availability;
        
        /// <summary>
        /// date is a DateTime, which the serializer reads and writes as an XML dateTime value.
        /// </summary>
        public System.DateTime date;
        
        public string productId;
        
        public decimal sales;
        
        public decimal stock;
    }
}
