namespace SmartConverterPro.SupportBeanService {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class SupportClient : System.ServiceModel.ClientBase<Support>, Support {
        
        public SupportClient() {
        }
        
        public SupportClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public SupportClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SupportClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SupportClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string logProblem(int arg0, string arg1, int arg2, string arg3, string arg4) {
            return base.Channel.logProblem(arg0, arg1, arg2, arg3, arg4);
        }
    }
}
