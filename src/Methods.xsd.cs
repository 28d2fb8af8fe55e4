using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ComponentModel;


[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public partial class Methods {
    private MethodsMethod[] methodField;
    
    [System.Xml.Serialization.XmlElementAttribute("Method")]
    public MethodsMethod[] Method {
        get {
            return this.methodField;
        }
        set {
            this.methodField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class MethodsMethod {

    private string appliesToTypesField;

    private string defaultForTypesField;

    private string expressionField;

    private string notesField;

    private string scriptField;

    private string typeField;

    private string nameField;

    public System.Xml.XmlCDataSection xml;

    public string AppliesToTypes {
        get {
            return this.appliesToTypesField;
        }
        set {
            this.appliesToTypesField = value;
        }
    }
    
    public string DefaultForTypes {
        get {
            return this.defaultForTypesField;
        }
        set {
            this.defaultForTypesField = value;
        }
    }
    
    public string Expression {
        get {
            return this.expressionField;
        }
        set {
            this.expressionField = value;
        }
    }
    
    public string Notes {
        get {
            return this.notesField;
        }
        set {
            this.notesField = value;
        }
    }

    public System.Xml.XmlCDataSection Script {
        get {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            return doc.CreateCDataSection(this.scriptField);
        }
        set {
            this.scriptField = value.Value.ToString();
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string type {
        get {
            return this.typeField;
        }
        set {
            this.typeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
}
