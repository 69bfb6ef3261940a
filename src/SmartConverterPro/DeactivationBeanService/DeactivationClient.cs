namespace SmartConverterPro.DeactivationBeanService {
    
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="deactivateResponse", WrapperNamespace="http://webservice.ear.store.systemic/", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public partial class deactivateResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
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
