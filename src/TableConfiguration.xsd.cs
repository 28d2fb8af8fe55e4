#pragma warning disable 1591

    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class TableConfigurations {
        
        private TableConfigurationsTable[] tableField;
        
        [System.Xml.Serialization.XmlElementAttribute("Table")]
        public TableConfigurationsTable[] Table {
            get {
                return this.tableField;
            }
            set {
                this.tableField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TableConfigurationsTable {
        
        private string databaseField;

        private string tableNameField;

        private string displayNameField;

        private string primaryKeyField;

        private string queryTablesField;

        private string queryFieldsField;

        private string dBTypesField;

        private string insertColumnsField;

        private string insertColumnValuesField;

        private string updateColumnsField;

        private string inMenuField;

        private string pageSizeField;

        private string colorField;

        private string optimisticConcurrencyField;

        private string isViewField;

        private string warningField;

        [XmlIgnore]
        public TableConfigurationsTableLinkedTable[] linkedTablesField;

        private TableConfigurationsTableColumn[] columnsField;

        public string Database {
            get {
                return this.databaseField;
            }
            set {
                this.databaseField = value;
            }
        }
        
        public string TableName {
            get {
                return this.tableNameField;
            }
            set {
                this.tableNameField = value;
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
        
        public string PrimaryKey {
            get {
                return this.primaryKeyField;
            }
            set {
                this.primaryKeyField = value;
            }
        }
        
        public string QueryTables {
            get {
                return this.queryTablesField;
            }
            set {
                this.queryTablesField = value;
            }
        }
        
        public string QueryFields {
            get {
                return this.queryFieldsField;
            }
            set {
                this.queryFieldsField = value;
            }
        }
        
        public string DBTypes {
            get {
                return this.dBTypesField;
            }
            set {
                this.dBTypesField = value;
            }
        }
        
        public string InsertColumns {
            get {
                return this.insertColumnsField;
            }
            set {
                this.insertColumnsField = value;
            }
        }
        
        public string InsertColumnValues {
            get {
                return this.insertColumnValuesField;
            }
            set {
                this.insertColumnValuesField = value;
            }
        }
        
        public string UpdateColumns {
            get {
                return this.updateColumnsField;
            }
            set {
                this.updateColumnsField = value;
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
        
        public string PageSize {
            get {
                return this.pageSizeField;
            }
            set {
                this.pageSizeField = value;
            }
        }
        
        public string Color {
            get {
                return this.colorField;
            }
            set {
                this.colorField = value;
            }
        }
        
        public string OptimisticConcurrency {
            get {
                return this.optimisticConcurrencyField;
            }
            set {
                this.optimisticConcurrencyField = value;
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

        [System.Xml.Serialization.XmlArrayItemAttribute("LinkedTable", IsNullable=false)]
        public TableConfigurationsTableLinkedTable[] LinkedTables {
            get {
                return this.linkedTablesField;
            }
            set {
                this.linkedTablesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Column", IsNullable=false)]
        public TableConfigurationsTableColumn[] Columns {
            get {
                return this.columnsField;
            }
            set {
                this.columnsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TableConfigurationsTableLinkedTable {
        
        private string sourceColumnField;
        
        private string foreignTableField;
        
        private string linkedColumnField;
        
        private string displayColumnField;
        
        public string SourceColumn {
            get {
                return this.sourceColumnField;
            }
            set {
                this.sourceColumnField = value;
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TableConfigurationsTableColumn {
        
        private string columnNameField;
        
        private string displayAsField;
        
        private string dataTypeField;
        
        private string displayMethodField;
        
        private string editMethodField;
        
        private string searchMethodField;
        
        private string nullableField;
        
        private string includeDisplayField;
        
        private string includeDetailField;
        
        private string sortOrderField;
        
        private string includeInsertField;
        
        private string includeUpdateField;
        
        private string validateField;

        private string sizeField;

        private string aliasField;

        public string ColumnName {
            get {
                return this.columnNameField;
            }
            set {
                this.columnNameField = value;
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
        
        public string DataType {
            get {
                return this.dataTypeField;
            }
            set {
                this.dataTypeField = value;
            }
        }
        
        public string DisplayMethod {
            get {
                return this.displayMethodField;
            }
            set {
                this.displayMethodField = value;
            }
        }
        
        public string EditMethod {
            get {
                return this.editMethodField;
            }
            set {
                this.editMethodField = value;
            }
        }
        
        public string SearchMethod {
            get {
                return this.searchMethodField;
            }
            set {
                this.searchMethodField = value;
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

        public string Alias
        {
            get
            {
                return this.aliasField;
            }
            set
            {
                this.aliasField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Nullable {
            get {
                return this.nullableField;
            }
            set {
                this.nullableField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IncludeDisplay {
            get {
                return this.includeDisplayField;
            }
            set {
                this.includeDisplayField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IncludeDetail {
            get {
                return this.includeDetailField;
            }
            set {
                this.includeDetailField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SortOrder {
            get {
                return this.sortOrderField;
            }
            set {
                this.sortOrderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IncludeInsert {
            get {
                return this.includeInsertField;
            }
            set {
                this.includeInsertField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IncludeUpdate {
            get {
                return this.includeUpdateField;
            }
            set {
                this.includeUpdateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Validate {
            get {
                return this.validateField;
            }
            set {
                this.validateField = value;
            }
        }
    }

#pragma warning restore 1591
