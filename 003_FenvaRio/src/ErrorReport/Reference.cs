namespace FenvaRio.ErrorReport {

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    public delegate void reportProblemCompletedEventHandler(object sender, reportProblemCompletedEventArgs e);
}
