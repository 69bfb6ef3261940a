namespace SmartConverterPro.ActivationBeanService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://webservice.ear.store.systemic/", ConfigurationName="ActivationBeanService.Activation")]
    public interface Activation {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        SmartConverterPro.ActivationBeanService.activateResponse activate(SmartConverterPro.ActivationBeanService.activateRequest request);
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="activate", WrapperNamespace="http://webservice.ear.store.systemic/", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public partial class activateRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int arg0;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string arg1;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute("arg2", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] arg2;
        
        public activateRequest() {
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="activateResponse", WrapperNamespace="http://webservice.ear.store.systemic/", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public partial class activateResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @return;
        
        public activateResponse() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ActivationClient : System.ServiceModel.ClientBase<Activation>, Activation {
        
        public ActivationClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SmartConverterPro.ActivationBeanService.activateResponse Activation.activate(SmartConverterPro.ActivationBeanService.activateRequest request) {
            return base.Channel.activate(request);
        }
        
        public string activate(int arg0, string arg1, string[] arg2) {
            SmartConverterPro.ActivationBeanService.activateRequest inValue = new SmartConverterPro.ActivationBeanService.activateRequest();
            inValue.arg0 = arg0;
            inValue.arg1 = arg1;
            inValue.arg2 = arg2;
            SmartConverterPro.ActivationBeanService.activateResponse retVal = ((Activation)(this)).activate(inValue);
            return retVal.@return;
        }
    }
}
