using System.Diagnostics;
using System.Xml.Serialization;
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.ComponentModel;
namespace FenvaRio.ErrorReport{
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.support.example/ErrorReport")]
    public class ExceptionInfo {
        
        private string exceptionTypeField;
        
        private string messageField;
        
        private string stackTraceField;
        
        private string sourceField;
        
        private string targetSiteField;
        
        private ExceptionInfo innerExceptionField;
        
        private ExceptionData[] dataField;
        
        private string argumentExceptionParamNameField;
        
        public string ExceptionType {
            get {
                return this.exceptionTypeField;
            }
            set {
                this.exceptionTypeField = value;
            }
        }
        
        public string Message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }
        
        public string StackTrace {
            get {
                return this.stackTraceField;
            }
            set {
                this.stackTraceField = value;
            }
        }
        
        public string Source {
            get {
                return this.sourceField;
            }
            set {
                this.sourceField = value;
            }
        }
        
        public string TargetSite {
            get {
                return this.targetSiteField;
            }
            set {
                this.targetSiteField = value;
            }
        }
        
        public ExceptionInfo InnerException {
            get {
                return this.innerExceptionField;
            }
            set {
                this.innerExceptionField = value;
            }
        }
        
        public ExceptionData[] Data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
        
        public string ArgumentExceptionParamName {
            get {
                return this.argumentExceptionParamNameField;
            }
            set {
                this.argumentExceptionParamNameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.support.example/ErrorReport")]
    public class AssemblyInfo {
        
        private string fullNameField;
        
        private string codebaseField;
        
        private bool gACField;
        
        private string cLRVersionField;
        
        public string FullName {
            get {
                return this.fullNameField;
            }
            set {
                this.fullNameField = value;
            }
        }
        
        public string Codebase {
            get {
                return this.codebaseField;
            }
            set {
                this.codebaseField = value;
            }
        }
        
        public bool GAC {
            get {
                return this.gACField;
            }
            set {
                this.gACField = value;
            }
        }
        
        public string CLRVersion {
            get {
                return this.cLRVersionField;
            }
            set {
                this.cLRVersionField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.support.example/ErrorReport")]
    public class AppInfo {
        
        private string nameField;
        
        private string versionField;
        
        private string filenameField;
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        public string Filename {
            get {
                return this.filenameField;
            }
            set {
                this.filenameField = value;
            }
        }
    }

    /// <remarks>One crash report: the program, when, where and what failed, the loaded assemblies and the trace.</remarks>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.support.example/ErrorReport")]
    public class Report {
        public AppInfo Application { get; set; }
        public System.DateTime ProblemDate { get; set; }
        public EnvironmentInfo Environment { get; set; }
        public ExceptionInfo Exception { get; set; }
        public AssemblyInfo[] LoadedAssemblies { get; set; }
        public string Trace { get; set; }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.support.example/ErrorReport")]
    public class EnvironmentInfo {
        public string CLRVersion { get; set; }
        public int CPUCount { get; set; }
        public string MachineName { get; set; }
        public bool OS64Bit { get; set; }
        public string OSVersion { get; set; }
        public int SysPageSize { get; set; }
        public int SystemRuntime { get; set; }
        public string UserDomain { get; set; }
        public string Username { get; set; }
        public long WorkingSet { get; set; }
    }

    /// <remarks>One entry of Exception.Data.</remarks>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.support.example/ErrorReport")]
    public class ExceptionData {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
