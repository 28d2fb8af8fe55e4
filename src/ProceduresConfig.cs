    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class ProcedureConfigurations {
        
        private ProcedureConfigurationsProc[] procField;
        
        [System.Xml.Serialization.XmlElementAttribute("Proc")]
        public ProcedureConfigurationsProc[] Proc {
            get {
                return this.procField;
            }
            set {
                this.procField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ProcedureConfigurationsProc {
        
        private string databaseField;
        
        private string procNameField;
        
        private string displayNameField;
        private string colorField;
        private string inMenuField;
        private string warningField;
        
        private ProcedureConfigurationsProcParameter[] parametersField;
        [System.Xml.Serialization.XmlIgnore()]
        public ProcedureConfigurationsProcLookupTable[] lookupTablesField;
        
        public string Database {
            get {
                return this.databaseField;
            }
            set {
                this.databaseField = value;
            }
        }

        public string ProcName {
            get {
                return this.procNameField;
            }
            set {
                this.procNameField = value;
            }
        }
        
        public string DisplayName {
            get {
                return this.displayNameField;
            }
            set {
                this.displayNameField = value;
            }
        }

        public string InMenu {
            get {
                return this.inMenuField;
            }
            set {
                this.inMenuField = value;
            }
        }

        public string Warning {
            get {
                return this.warningField;
            }
            set {
                this.warningField = value;
            }
        }

        public string Color
        {
            get
            {
                return colorField;
            }
            set
            {
                colorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Parameter", IsNullable=false)]
        public ProcedureConfigurationsProcParameter[] Parameters {
            get {
                return this.parametersField;
            }
            set {
                this.parametersField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("LookupTable", IsNullable=false)]
        public ProcedureConfigurationsProcLookupTable[] LookupTables {
            get {
                return this.lookupTablesField;
            }
            set {
                this.lookupTablesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ProcedureConfigurationsProcParameter {
        
        private string nameField;
        
        private string displayAsField;
        
        private string sizeField;
        
        private string dataTypeField;
        
        private string hasDefaultField;
        
        private string displayField;
        
        private string validateField;

        private int parameterDirection;

        private string executeMethodField;

        private int sortOrderField;

        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string DisplayAs {
            get {
                return this.displayAsField;
            }
            set {
                this.displayAsField = value;
            }
        }

        public string Size
        {
            get
            {
                return this.sizeField;
            }
            set
            {
                this.sizeField = value;
            }
        }

        public int SortOrder
        {
            get
            {
                return this.sortOrderField;
            }
            set
            {
                this.sortOrderField = value;
            }
        }

        public string DataType {
            get {
                return this.dataTypeField;
            }
            set {
                this.dataTypeField = value;
            }
        }
        
        public string HasDefault {
            get {
                return this.hasDefaultField;
            }
            set {
                this.hasDefaultField = value;
            }
        }
        
        public string Display {
            get {
                return this.displayField;
            }
            set {
                this.displayField = value;
            }
        }
        
        public string Validate {
            get {
                return this.validateField;
            }
            set {
                this.validateField = value;
            }
        }

        public int ParameterDirection
        {
            get
            {
                return this.parameterDirection;
            }
            set
            {
                this.parameterDirection = value;
            }
        }

        public string ExecuteMethod
        {
            get
            {
                return this.executeMethodField;
            }
            set
            {
                this.executeMethodField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ProcedureConfigurationsProcLookupTable
    {
        
        private string sourceParameterField;
        
        private string foreignTableField;
        
        private string linkedColumnField;
        
        private string displayColumnField;
        
        public string SourceParameter {
            get {
                return this.sourceParameterField;
            }
            set {
                this.sourceParameterField = value;
            }
        }
        
        public string ForeignTable {
            get {
                return this.foreignTableField;
            }
            set {
                this.foreignTableField = value;
            }
        }
        
        public string LinkedColumn {
            get {
                return this.linkedColumnField;
            }
            set {
                this.linkedColumnField = value;
            }
        }
        
        public string DisplayColumn {
            get {
                return this.displayColumnField;
            }
            set {
                this.displayColumnField = value;
            }
        }
    }
