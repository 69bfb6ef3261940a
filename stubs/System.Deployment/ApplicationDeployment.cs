// Stand-in for ClickOnce's System.Deployment.Application.ApplicationDeployment, which Mono lacks and
// this build does not reference: the program is never network deployed, so BuildInfo takes the
// product version.
using System;

namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        public static bool IsNetworkDeployed
        {
            get { return false; }
        }

        public static ApplicationDeployment CurrentDeployment
        {
            get { throw new InvalidOperationException("Application is not network deployed"); }
        }

        public Version CurrentVersion
        {
            get { return null; }
        }
    }
}
