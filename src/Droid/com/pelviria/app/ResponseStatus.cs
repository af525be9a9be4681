namespace Pelviria.Droid.com.pelviria.app {
    using System;
    using System.Xml.Serialization;
    
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamarinStudio", "4.0.0.0")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.eldelia.com/pelviria/services/")]
    public enum ResponseStatus {
        
        Failure,
        
        Success,
    }
}
