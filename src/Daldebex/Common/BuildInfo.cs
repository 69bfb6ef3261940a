using System;
using System.Deployment.Application;

namespace Daldebex.Common
{
    class BuildInfo
    {
        public static string getProductName()
        {
            return System.Windows.Forms.Application.ProductName;
        }

        public static string OSVersion()
        {
            return Environment.OSVersion.VersionString;
        }

        public static Version getVersionInfo()
        {
            Version v;
            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
            {
                ApplicationDeployment appDeployment = ApplicationDeployment.CurrentDeployment;
                v = appDeployment.CurrentVersion;
            }
            else
            {
                v = new Version(System.Windows.Forms.Application.ProductVersion);
            }

            return v;
        }

        public static string getShortVersionString()
        {
            Version v = getVersionInfo();
            return v.Major + "." + v.Minor + "." + v.Build + "." + v.Revision;
        }

        public static string getFullVersionString()
        {
            Version v = getVersionInfo();
            return v.Major + "." + v.Minor + "." + v.Revision + " (Build " + v.Build + ")";
        }

        public static string getBuildLabel()
        {
            string label;
#if DEBUG
            label = "Debug";
#else
            label = "Release";
#endif

            return label;
        }

        public static int GetProductId()
        {
            return 27;
        }

    }
}
