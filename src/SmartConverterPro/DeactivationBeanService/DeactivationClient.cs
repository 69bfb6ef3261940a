namespace SmartConverterPro.DeactivationBeanService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://webservice.ear.store.systemic/", ConfigurationName="DeactivationBeanService.Deactivation")]
    public interface Deactivation {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        SmartConverterPro.DeactivationBeanService.deactivateResponse deactivate(SmartConverterPro.DeactivationBeanService.deactivateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        string deactivateNoList([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] int arg0, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string arg1, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string arg2);
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="deactivate", WrapperNamespace="http://webservice.ear.store.systemic/", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public partial class deactivateRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int arg0;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string arg1;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute("arg2", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] arg2;
        
        public deactivateRequest() {
        }
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="deactivateResponse", WrapperNamespace="http://webservice.ear.store.systemic/", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public partial class deactivateResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @return;
        
        public deactivateResponse() {
        }
        
        public deactivateResponse(string @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class DeactivationClient : System.ServiceModel.ClientBase<Deactivation>, Deactivation {
        
        public DeactivationClient() {
        }
        
        public DeactivationClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DeactivationClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DeactivationClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DeactivationClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SmartConverterPro.DeactivationBeanService.deactivateResponse Deactivation.deactivate(SmartConverterPro.DeactivationBeanService.deactivateRequest request) {
            return base.Channel.deactivate(request);
        }
        
        public string deactivate(int arg0, string arg1, string[] arg2) {
            SmartConverterPro.DeactivationBeanService.deactivateRequest inValue = new SmartConverterPro.DeactivationBeanService.deactivateRequest();
            inValue.arg0 = arg0;
            inValue.arg1 = arg1;
            inValue.arg2 = arg2;
            SmartConverterPro.DeactivationBeanService.deactivateResponse retVal = ((Deactivation)(this)).deactivate(inValue);
            return retVal.@return;
        }
        
        public string deactivateNoList(int arg0, string arg1, string arg2) {
            return base.Channel.deactivateNoList(arg0, arg1, arg2);
        }
    }
}
