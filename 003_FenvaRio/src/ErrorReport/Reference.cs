namespace FenvaRio.ErrorReport {

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    public delegate void reportProblemCompletedEventHandler(object sender, reportProblemCompletedEventArgs e);
}

namespace FenvaRio.ErrorReport {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <remarks>The client of the support site's report service (SOAP 1.1); Url comes from the program's settings.</remarks>
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ReportServiceSoap", Namespace="http://www.support.example/ErrorReport")]
    public partial class ReportService : System.Web.Services.Protocols.SoapHttpClientProtocol {

        private System.Threading.SendOrPostCallback reportProblemOperationCompleted;

        public ReportService() {
            this.Url = global::FenvaRio.Properties.Settings.Default.GARVATRO_Database_Utility_ErrorReport_ReportService;
        }

        public event reportProblemCompletedEventHandler reportProblemCompleted;

        /// <remarks>Sends the report; the answer is the number the service filed it under.</remarks>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.support.example/ErrorReport/reportProblem", RequestNamespace="http://www.support.example/ErrorReport", ResponseNamespace="http://www.support.example/ErrorReport", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string reportProblem(Report report) {
            object[] results = this.Invoke("reportProblem", new object[] {
                        report});
            return ((string)(results[0]));
        }

        public void reportProblemAsync(Report report) {
            this.reportProblemAsync(report, null);
        }

        public void reportProblemAsync(Report report, object userState) {
            if ((this.reportProblemOperationCompleted == null)) {
                this.reportProblemOperationCompleted = new System.Threading.SendOrPostCallback(this.OnreportProblemOperationCompleted);
            }
            this.InvokeAsync("reportProblem", new object[] {
                        report}, this.reportProblemOperationCompleted, userState);
        }

        private void OnreportProblemOperationCompleted(object arg) {
            if ((this.reportProblemCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.reportProblemCompleted(this, new reportProblemCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class reportProblemCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal reportProblemCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
