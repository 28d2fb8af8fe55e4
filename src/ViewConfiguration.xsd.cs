using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public partial class ViewConfigurations {
    
    private ViewConfigurationsView[] viewField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("View")]
    public ViewConfigurationsView[] View {
        get {
            return this.viewField;
        }
        set {
            this.viewField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class ViewConfigurationsView {
    
    private string databaseField;
    
    private string viewNameField;
    
    private string displayNameField;
    
    private string primaryKeyField;
    
    private string queryTablesField;
    
    private string queryFieldsField;
    
    private string dBTypesField;
    
    private string inMenuField;
    
    private string warningField;
    
    private int pageSizeField;
    
    private string colorField;
    
    private string isViewField;
    
    private ViewConfigurationsViewColumn[] columnsField;
    
    /// <remarks/>
    public string Database {
        get {
            return this.databaseField;
        }
        set {
            this.databaseField = value;
        }
    }
    
    /// <remarks/>
    public string ViewName {
        get {
            return this.viewNameField;
        }
        set {
            this.viewNameField = value;
        }
    }
    
    /// <remarks/>
    public string DisplayName {
        get {
            return this.displayNameField;
        }
        set {
            this.displayNameField = value;
        }
    }
    
    /// <remarks/>
    public string PrimaryKey {
        get {
            return this.primaryKeyField;
        }
        set {
            this.primaryKeyField = value;
        }
    }
    
    /// <remarks/>
    public string QueryTables {
        get {
            return this.queryTablesField;
        }
        set {
            this.queryTablesField = value;
        }
    }
    
    /// <remarks/>
    public string QueryFields {
        get {
            return this.queryFieldsField;
        }
        set {
            this.queryFieldsField = value;
        }
    }
    
    /// <remarks/>
    public string DBTypes {
        get {
            return this.dBTypesField;
        }
        set {
            this.dBTypesField = value;
        }
    }
    
    /// <remarks/>
    public string InMenu {
        get {
            return this.inMenuField;
        }
        set {
            this.inMenuField = value;
        }
    }
    
    /// <remarks/>
    public string Warning {
        get {
            return this.warningField;
        }
        set {
            this.warningField = value;
        }
    }
    
    /// <remarks/>
    public int PageSize {
        get {
            return this.pageSizeField;
        }
        set {
            this.pageSizeField = value;
        }
    }
    
    /// <remarks/>
    public string Color {
        get {
            return this.colorField;
        }
        set {
            this.colorField = value;
        }
    }
    
    /// <remarks/>
    public string IsView {
        get {
            return this.isViewField;
        }
        set {
            this.isViewField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("Column", IsNullable=false)]
    public ViewConfigurationsViewColumn[] Columns {
        get {
            return this.columnsField;
        }
        set {
            this.columnsField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class ViewConfigurationsViewColumn {
    
    private string columnNameField;
    
    private string displayAsField;
    
    private string dataTypeField;
    
    private string displayMethodField;
    
    private string searchMethodField;
    
    private string nullableField;
    
    private string includeDisplayField;
    
    private string includeDetailField;
    
    private int sortOrderField;
    
    /// <remarks/>
    public string ColumnName {
        get {
            return this.columnNameField;
        }
        set {
            this.columnNameField = value;
        }
    }
    
    /// <remarks/>
    public string DisplayAs {
        get {
            return this.displayAsField;
        }
        set {
            this.displayAsField = value;
        }
    }
    
    /// <remarks/>
    public string DataType {
        get {
            return this.dataTypeField;
        }
        set {
            this.dataTypeField = value;
        }
    }
    
    /// <remarks/>
    public string DisplayMethod {
        get {
            return this.displayMethodField;
        }
        set {
            this.displayMethodField = value;
        }
    }
    
    /// <remarks/>
    public string SearchMethod {
        get {
            return this.searchMethodField;
        }
        set {
            this.searchMethodField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Nullable {
        get {
            return this.nullableField;
        }
        set {
            this.nullableField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string IncludeDisplay {
        get {
            return this.includeDisplayField;
        }
        set {
            this.includeDisplayField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string IncludeDetail {
        get {
            return this.includeDetailField;
        }
        set {
            this.includeDetailField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int SortOrder {
        get {
            return this.sortOrderField;
        }
        set {
            this.sortOrderField = value;
        }
    }
}
