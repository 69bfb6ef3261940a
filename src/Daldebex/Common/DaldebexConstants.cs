/*
 * Gathers the application's shared settings: fixed defaults for folders, demo limits, column
 * positions, and the codes for output format, resolution, deinterlacing and audio, plus labels for
 * conversion status. A few static fields are left writable so they can be changed at runtime. The
 * URL properties append the affiliate id from the Registration singleton each time they are read.
 * fixServiceUrl swaps a URL's host for a fixed one, and getSystemInfo builds a multi-line
 * diagnostic report from registration, build, OS, processor and culture details.
 */
using System;
using System.Linq;
using System.Text;
using System.Management;
using System.ComponentModel;

namespace Daldebex.Common
{
    public class DaldebexConstants
    {
        #region Public Variables
        public const string DEFAULT_TEMP_DIR = @"c:\windows\temp";
        public const string DEFAULT_OUTPUT_DIR = @"c:\windows\temp";
        public const int EXPIRY_DAYS = 10;
        /// <summary>
        /// 52428800 is 50 * 1024 * 1024, the same limit as DEMO_FILE_SIZE_IN_MB, so the two must be
        /// changed together.
        /// </summary>
        public const int DEMO_FILE_SIZE = 52428800;
        public const int DEMO_FILE_SIZE_IN_MB = 50;
        public const int DEMO_FILE_NUM_CONVERSIONS = 20;
        public const bool ALLOW_MOV_FILES = true;
        public const int COL_CONVERTCHECK = 0;
        public const int COL_FILENAME = 1;
        public const int COL_DURATION = 2;
        public const int COL_TRIMMED = 3;
        public const int COL_PROGRESS = 4;
        
        public const int OUTPUT_FORMAT_WMV = 0;
        public const int OUTPUT_FORMAT_AVI = 1;
        public const int OUTPUT_FORMAT_MOV = 2;
        public const int OUTPUT_FORMAT_YOUTUBE = 3;
        public const int OUTPUT_FORMAT_AVCHD = 4;

        public const int OUTPUT_RESOLUTION_SAME = 0;
        public const int OUTPUT_RESOLUTION_720 = 1;
        public const int OUTPUT_RESOLUTION_540 = 2;
        public const int OUTPUT_RESOLUTION_1080 = 3;

        public const int DEFAULT_AFFILIATE_ID = 1;

        public const int DEINTERLACING_TYPE_NONE = 0;
        public const int DEINTERLACING_TYPE_FAST = 1;
        public const int DEINTERLACING_TYPE_MOTIONDETECTION = 2;

        public const int DEMO_CUTOFF_SIZE_MS = 10000;

        /// <summary>
        /// Unlike the const values above, these are writable static fields, so any code can change
        /// them at runtime and later readers see the new value.
        /// </summary>
        public static bool DEMO_CHECK_FILESIZE = false;
        public static bool DEMO_USE_CUTOFF = false;
        public static bool DEMO_CHECK_EXPIRY = true;

        /// <summary>
        /// Entries are uppercase with a leading dot, and the public array itself can be modified by
        /// any caller.
        /// </summary>
        public static string[] VALID_VIDEO_EXTENSION = { ".MTS", ".M2TS", ".MOV" };
        public static string[] VALID_OTHER_EXTENSION = { ".akey"};

        public const string SEQUENCE = "Sequence";

        public const string NOT_STARTED = "Not Started";
        public const string PREPARING = "Preparing";
        public const string CONVERTING = "Converting";
        public const string COMPLETED = "Completed";
        public const string QUEUED = "Queued";

        public static bool ALLOW_SEQUENCES = false;

        public const string SUPPORT_EMAIL = "support@converter.example";
        public const string OFFLINE_SUPPORT_EMAIL = "offline@converter.example";

        /// <summary>
        /// Computed on every read, so it calls Registration.getInstance() each time and reflects
        /// the current affiliate id.
        /// </summary>
        public static string StoreURL { get { return STORE_URL_BASE + "?affiliate_id=" + Registration.getInstance().affiliateId(); } }

        public static string DaldebexSiteName { get { return DaldebexWebsiteName; } }

        public static string ShedoworxSiteURL { get { return "http://www.converter.example/?affiliate_id=" + Registration.getInstance().affiliateId(); } }

        public const int AUDIO_FORMAT_UNKNOWN = 0;
        public const int AUDIO_FORMAT_AC3 = 1;
        public const int AUDIO_FORMAT_WAV = 2;
        public const int AUDIO_FORMAT_LPCM = 3;
        public const int AUDIO_FORMAT_ADPCM = 4;

        public const string APPDATA_FOLDER = @"\DaldeBex\SmartConverterPro";

        public enum OutputDirectoryType
        {
            SAME_AS_SOURCE,
            PROMPT_USER,
            SPECIFIC_DIRECTORY
        };

        const string STORE_URL_BASE = @"http://store.converter.example/store/product.do";
        #endregion

        const string DaldebexWebsiteName = @"www.converter.example";
        const string DaldebexWebsiteURL = @"http://www.converter.example/";

        #region Public Functions
        public static string fixServiceUrl(string url)
        {
            string res = @"http://converter.example";
            int i = url.IndexOf(@"/", 9);
            url = res + url.Substring(i);
            return url;
        }

        /// <summary>
        /// Queries WMI Win32_Processor and adds one "Description (speedMhz:widthbit)," entry per
        /// processor object, so the result ends with a comma. Exceptions are not rethrown. Their
        /// message is appended after any entries already collected.
        /// </summary>
        static string getProcessors()
        {
            ManagementObjectSearcher searcher = null;
            ManagementObjectCollection collection = null;
            string result = "";

            try
            {
                searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
                collection = searcher.Get();
                foreach (ManagementObject obj in collection)
                {
                    result += obj["Description"] + " (" + obj["CurrentClockSpeed"] + "Mhz:" + obj["AddressWidth"] + "bit),";

                }
            }
            catch (Exception ex)
            {
                result += "Exception: " + ex.Message;
            }
            finally
            {
                // The finally block disposes the collection and searcher whether or not the query
                // failed.
                if (collection != null)
                    collection.Dispose();
                if (searcher != null)
                    searcher.Dispose();
            }
            return result;

        }
        /// <summary>
        /// Sections appear in a fixed order: header, registration line, product, version, OS,
        /// processors, then cultures. Lines end with "\n", not Environment.NewLine.
        /// </summary>
        public static string getSystemInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("=========================== System Details ========================\n");

            Registration reg = Registration.getInstance();
            // Registered copies show the customer's name and email, and others show a single
            // unregistered marker line.
            if (reg.isRegistered())
            {
                sb.Append("Registered To: ").Append(reg.Customer.FullName).Append(" (").Append(reg.Customer.EmailAddress).Append(")").Append("\n");
            }
            else
            {
                sb.Append("** Unregistered Version **").Append("\n");
            }

            sb.Append("Product: ").Append(BuildInfo.getProductName()).Append("\n");
            System.Version version = BuildInfo.getVersionInfo();
            // Build is omitted. MajorRevision and MinorRevision are the high and low 16 bits of
            // Revision, so 2.1.0.65539 prints "2.1 (Rev 1.3)".
            sb.Append("Version: ").Append(version.Major).Append(".").Append(version.Minor).
                Append(" (Rev ").Append(version.MajorRevision).Append(".").Append(version.MinorRevision).Append(")").Append("\n");
            sb.Append("OS: ").Append(Environment.OSVersion.ToString()).Append("\n");
            sb.Append("Processors: ").Append(getProcessors()).Append("\n");
            sb.Append("Culture <").Append(System.Threading.Thread.CurrentThread.CurrentCulture).
                Append("> UI Culture <").Append(System.Threading.Thread.CurrentThread.CurrentUICulture).Append(">\n");

            return sb.ToString();
        }
        #endregion

    }

}
