namespace Pelviria.Droid.test.pelviria.com {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.eldelia.example/pelviria/services/")]
    public class User {
        
        [System.Xml.Serialization.XmlElementAttribute("roles", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Role[] roles;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int userid;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool useridSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string username;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string password;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int whid;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool whidSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int customerid;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool customeridSpecified;
    }
}
