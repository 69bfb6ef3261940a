// Stands in for WinSparkle, the update checker's Windows DLL, which cannot be had: it downloads the
// appcast (an RSS feed) from the kept URL and tells in a message box whether a newer version is out.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Xml.Linq;
using Daldebex.Common;

namespace SmartConverterPro
{
    static class WinSparkle
    {
        private static readonly XNamespace Sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";
        private static string appcastUrl;

        public static void win_sparkle_init()
        {
        }

        public static void win_sparkle_cleanup()
        {
        }

        public static void win_sparkle_set_appcast_url(string url)
        {
            appcastUrl = url;
        }

        public static void win_sparkle_check_update_with_ui()
        {
            string message;
            try
            {
                Version newest;
                using (WebClient client = new WebClient())
                using (Stream appcast = client.OpenRead(appcastUrl))
                {
                    newest = XDocument.Load(appcast).Descendants("item").Select(item => new Version(itemVersion(item))).OrderByDescending(v => v).First();
                }
                Version current = BuildInfo.getVersionInfo();
                message = newest > current
                    ? "A newer version, " + newest + ", is available (you have " + current + ")."
                    : "You have the newest version (" + current + ").";
            }
            catch (Exception ex)
            {
                message = "The update check failed: " + ex.Message;
            }
            MessageBox.Show(message, "Check for Updates");
        }

        /// <summary>
        /// sparkle:version, else sparkle:shortVersionString, on the item or its enclosure.
        /// </summary>
        private static string itemVersion(XElement item)
        {
            XElement enclosure = item.Element("enclosure");
            return (string)item.Element(Sparkle + "version") ?? (string)enclosure?.Attribute(Sparkle + "version")
                ?? (string)item.Element(Sparkle + "shortVersionString") ?? (string)enclosure?.Attribute(Sparkle + "shortVersionString");
        }
    }
}
