/*
 * Exercises licensing: trial start and expiry, refusal of forged licences, the hidden data store,
 * version strings and the activation web service. The constructor moves any existing hidden file
 * aside so each test starts as a fresh install. Dispose deletes whatever the test wrote, moves the
 * saved file back, and restores the default web proxy. The "Settings" collection keeps these tests
 * apart from other classes in that collection.
 */
using System;
using System.IO;
using System.Net;
using System.Resources;
using System.Text;
using Daldebex.Common;
using LicenceServerStandIn;
using Xunit;

namespace SmartConverterPro.Tests
{
    [Collection("Settings")]
    public class LicenceTests : IDisposable
    {
        private static readonly string hiddenFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DaldeBex", "SmartConverterPro", "vhdvideo.lib");
        private readonly IWebProxy proxy = WebRequest.DefaultWebProxy;
        private Registration reg = Registration.getInstance();

        public LicenceTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(hiddenFile));
            if (File.Exists(hiddenFile))
            {
                File.Move(hiddenFile, hiddenFile + ".saved");
            }
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = proxy;
            File.Delete(hiddenFile);
            if (File.Exists(hiddenFile + ".saved"))
            {
                File.Move(hiddenFile + ".saved", hiddenFile);
            }
        }

        [Fact]
        public void FreshInstallStartsTheTrial()
        {
            Assert.False(reg.isExpired());
            Assert.False(reg.isRegistered());
            // With no hidden file, these calls must leave a hidden date within a minute of now.
            Assert.True(DateTime.Now - new HiddenData(new VLog()).getHiddenDate() < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void TrialOlderThanExpiryDaysIsExpired()
        {
            // The date is one day past EXPIRY_DAYS, so the trial must count as expired.
            new HiddenData(new VLog()).setHiddenDate(DateTime.Now.AddDays(-DaldebexConstants.EXPIRY_DAYS - 1));
            Assert.True(reg.isExpired());
        }

        [Fact]
        public void ForgedLicenceIsRefused()
        {
            byte[] signature = new byte[128];
            new Random().NextBytes(signature);
            string data = "27|1|A Name|a@b.example|AU";
            // Built in base64-signature:base64-data form, with a random signature that should not
            // verify against the data.
            string forged = Convert.ToBase64String(signature) + ":" + Convert.ToBase64String(Encoding.ASCII.GetBytes(data));
            Assert.False(reg.activateProduct(forged));
            // On refusal, the error message is the very text passed to activateProduct.
            Assert.Equal(forged, reg.getErrorMessage());

            // Written straight into REGO, in the stored form, it still does not count.
            new HiddenData(new VLog()).setHiddenString(HIDDEN_VALUE.REGO, new string(Array.ConvertAll(signature, b => (char)b)) + data);
            // Each signature byte becomes one char (0 to 255) ahead of the raw data; isRegistered
            // must still refuse it.
            Assert.False(reg.isRegistered());
        }

        [Fact]
        public void CryptRefusesABadSignature()
        {
            Assert.False(new Crypt().verify(new byte[128], Encoding.ASCII.GetBytes("27|1|A Name|a@b.example|AU")));
        }

        [Fact]
        public void HiddenDataKeepsAValue()
        {
            // Holds a NUL and char 255, so every 8-bit char must survive a write and a read
            // through a new HiddenData.
            string value = "\0\u00ff27|1|A Name";
            new HiddenData(new VLog()).setHiddenString(HIDDEN_VALUE.REGO, value);
            Assert.Equal(value, new HiddenData(new VLog()).getHiddenString(HIDDEN_VALUE.REGO));
        }

        [Fact]
        public void VersionStringsKeepTheComponentOrder()
        {
            Version v = BuildInfo.getVersionInfo();
            Assert.Equal(v.ToString(), BuildInfo.getShortVersionString());
            Assert.Equal(v.Major + "." + v.Minor + "." + v.Revision + " (Build " + v.Build + ")", BuildInfo.getFullVersionString());
        }

        [Fact]
        public void LicenceServerRefusalDoesNotActivate()
        {
            LicenceServer server = new LicenceServer();
            server.Start();
            try
            {
                // The local server acts as the proxy, so the activation request reaches it instead
                // of the real service.
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", server.Port);
                WebServiceUtil ws = new WebServiceUtil();
                string answer = ws.activate(reg.activationProductId(), "KEY-1234", reg.activationDetails());
                Assert.Equal(LicenceServer.REFUSAL, answer);
                // A refusal counts as an answer, not as a failure to contact the server.
                Assert.False(ws.getErrorContactingServer());
                Assert.False(reg.activateProduct(answer));
                Assert.Equal(answer, reg.getErrorMessage());
                // Deactivation goes through the same server and gets the same refusal.
                Assert.Equal(LicenceServer.REFUSAL, ws.deactivate(reg.activationProductId(), "a@b.example", reg.activationDetails()));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void UnreachableServiceGivesTheResourceText()
        {
            // A proxy on a closed port makes the request fail. activate must then set the error
            // flag and return the localised resource text.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", LocalResponder.ClosedPort());
            WebServiceUtil ws = new WebServiceUtil();
            string answer = ws.activate(reg.activationProductId(), "KEY-1234", reg.activationDetails());
            Assert.True(ws.getErrorContactingServer());
            ResourceManager rm = new ResourceManager("SmartConverterPro.Resources.Language", typeof(WebServiceUtil).Assembly);
            Assert.Equal(rm.GetString("unableToContactActivationServer.Text"), answer);
        }
    }
}
