using System;

namespace Daldebex.Common
{
    /// <summary>
    /// Writes log lines to the console, which MainWindow points at DaldebexLog.txt.
    /// </summary>
    class VLog
    {
        public void log(string msg)
        {
            Console.WriteLine(msg);
        }

        public void log(string msg, Exception e)
        {
            Console.WriteLine(msg + ": " + e);
        }
    }

    /// <summary>
    /// The values HiddenData keeps, each at its own offset.
    /// </summary>
    enum HIDDEN_VALUE
    {
        REGO,
        DATE,
        VERSION
    }
}
