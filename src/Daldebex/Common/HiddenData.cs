/*
 * Keeps short strings in a fixed-size file under local application data, each at a fixed offset
 * and encoded as three bytes per character mixed with random bytes. setHiddenString loads the
 * whole buffer, or random bytes when no file exists, stamps the running version, writes one slot
 * and rewrites the file. getHiddenString loads and decodes a single slot. Dates are stored as tick
 * strings, and isOlderVersion compares the stamped version with the running build's.
 */
using System;
using System.Text;
using System.IO;

namespace Daldebex.Common
{
    class HiddenData
    {
        /// <summary>
        /// Every read and write covers exactly this many bytes.
        /// </summary>
        private const int HIDDEN_SIZE = 3256;

        private VLog logger;

        private string VOLTAIC_DLL_NAME = "vhdvideo";

        public HiddenData(VLog logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Reads fall back to the .dll name only when no .lib exists but the .dll does; writes
        /// always target .lib, so after one write the .lib is what gets read.
        /// </summary>
        private string getHFile(bool bRead)
        {
            string strDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\DaldeBex\SmartConverterPro";
            string voltaicFile = strDataDir + "\\" + VOLTAIC_DLL_NAME;

            if (bRead && !File.Exists(voltaicFile + ".lib") && File.Exists(voltaicFile + ".dll"))
            {
                voltaicFile += ".dll";
            }
            else
            {
                voltaicFile += ".lib";
            }
            return voltaicFile;
        }

        public void setHiddenString(HIDDEN_VALUE type, string value)
        {
            // Called outside the try, so an unknown type throws before the file is touched and
            // without the message box.
            int start = getStart(type);

            try
            {
                // The existing buffer is loaded first so the other slots survive the rewrite.
                byte[] bytes = readBytes();

                // The version stamp is refreshed on every write of any slot.
                writeHidden(getStart(HIDDEN_VALUE.VERSION), bytes, getCurrentVersion());

                writeHidden(start, bytes, value);

                writeBytes(bytes);
            }
            catch(Exception e)
            {
                log("Shared Area Access Failed Code(" + start + ")");
                System.Windows.Forms.MessageBox.Show("Unable to access shared area, please make sure you are logged in as an administrator");
                throw e;
            }
        }

        Random random = new Random();

        /// <summary>
        /// Each char becomes a nonzero marker (1 to 199), a random part a below the char code, and
        /// the code minus a. For 'A' (65) with a = 20, the bytes are marker, 20 and 45. A final 0
        /// marker ends the string.
        /// </summary>
        private void writeHidden(int start, byte[] bytes, string value)
        {
            int cur = start;

            for (int i = 0; i < value.Length; i++)
            {
                byte next = (byte)value[i];
                byte start2 = (byte)random.Next(next);

                bytes[cur++] = (byte)random.Next(1, 200);
                bytes[cur++] = start2;
                bytes[cur++] = (byte)(next - start2);
            }

            bytes[cur++] = 0;
        }

        /// <summary>
        /// Offsets are VERSION 22, REGO 1089 and DATE 1789; any other type throws.
        /// </summary>
        private int getStart(HIDDEN_VALUE type)
        {
            int start;
            if (type == HIDDEN_VALUE.REGO)
            {
                start = 1089;
            }
            else if (type == HIDDEN_VALUE.DATE)
            {
                start = 1789;
            }
            else if (type == HIDDEN_VALUE.VERSION)
            {
                start = 22;
            }
            else
            {
                throw new Exception("Unknown Start Value");
            }
            return start;
        }

        public string getHiddenString(HIDDEN_VALUE type)
        {
            int start = getStart(type);

            try
            {
                byte[] bytes = readBytes();

                return readHidden(start, bytes);
            }
            catch (Exception )
            {
                // Any read or decode failure yields null rather than an exception.
                return null;
            }
        }

        private void writeBytes(byte[] bytes)
        {
            string voltaicFile = getHFile(false);
            // FileMode.Create replaces any existing file with the new buffer.
            FileStream fs = File.Open(voltaicFile, FileMode.Create, FileAccess.Write);
            fs.Write(bytes, 0, HIDDEN_SIZE);
            fs.Close();
        }

        private byte[] readBytes()
        {
            string voltaicFile = getHFile(true);

            byte[] bytes = new byte[HIDDEN_SIZE];
            if (File.Exists(voltaicFile))
            {
                FileStream fs = File.Open(voltaicFile, FileMode.Open, FileAccess.Read);
                fs.Read(bytes, 0, HIDDEN_SIZE);
                fs.Close();
            }
            else
            {
                // With no file, unset slots hold random bytes and decode to arbitrary characters,
                // which callers reject: the version check needs a "VER" prefix, and a date parse
                // fails to MinValue.
                random.NextBytes(bytes);
            }
            return bytes;
        }

        private string readHidden(int start, byte[] bytes)
        {
            bool finished = false;

            int cur = start;
            StringBuilder sb = new StringBuilder();
            // Stops at a zero marker, or when fewer than four bytes remain in the buffer.
            while (!finished && (cur + 3) < HIDDEN_SIZE)
            {
                byte ignore = bytes[cur++];

                if (ignore == 0)
                {
                    finished = true;
                }
                else
                {
                    // Adds the two stored parts back together; with 20 and 45 this gives 65, 'A'.
                    char c = (char)(bytes[cur++] + bytes[cur++]);
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        public DateTime getHiddenDate()
        {
            // Null, non-numeric or out-of-range tick strings all fall through to
            // DateTime.MinValue.
            try
            {
                string dateString = getHiddenString(HIDDEN_VALUE.DATE);
                DateTime dt = new DateTime(Int64.Parse(dateString));

                return dt;
            }
            catch (Exception )
            {
                return DateTime.MinValue;
            }
        }

        public void setHiddenDate(DateTime dt)
        {
            // Write failures are swallowed here after setHiddenString has logged them and shown
            // its message.
            try
            {
                setHiddenString(HIDDEN_VALUE.DATE, Convert.ToString(dt.Ticks));
            }
            catch (Exception )
            {

            }
        }

        private void log(string msg)
        {
            logger.log(msg);
        }

        private void log(string msg, Exception e)
        {
            logger.log(msg, e);
        }

        public bool isOlderVersion()
        {
            string oldVersion = getHiddenVersion();
            string newVersion = getCurrentVersion();

            log("OldVersion = " + oldVersion);
            log("NewVersion = " + newVersion);

            // Substring(3) drops "VER" and leaves six digits: VER002005 gives 2005, and the
            // default VER000000 gives 0, so a missing stamp counts as older than any version above
            // 0.0.
            int oldv = Convert.ToInt32(oldVersion.Substring(3));
            int newv = Convert.ToInt32(newVersion.Substring(3));

            return oldv < newv;
        }

        private string getHiddenVersion()
        {
            string version = getHiddenString(HIDDEN_VALUE.VERSION);

            if (version == null || !version.StartsWith("VER"))
            {
                // 000 is there for future expansion if we exceed 999!
                return "VER000000";
            }
            return version;
        }

        /// <summary>
        /// Uses only major and minor, each zero-padded to three digits, so 2.5.x.y becomes
        /// VER002005.
        /// </summary>
        private string getCurrentVersion()
        {
            Version v = BuildInfo.getVersionInfo();

            string major = pad(v.Major, 3);
            string minor = pad(v.Minor, 3);

            return "VER" + major + minor;
        }

        /// <summary>
        /// Left-pads with zeros to the given width; longer values are kept whole, not truncated.
        /// </summary>
        private string pad(int v, int size)
        {
            string tmp = "" + v;
            while (tmp.Length < size)
                tmp = "0" + tmp;
            return tmp;
        }
    }
}
