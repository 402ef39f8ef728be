using System;
using System.Windows.Forms;

namespace CalriBex
{
    /// <summary>
    /// This class is the entry point for log messages; it currently writes nothing.
    /// </summary>
    class UStnLogs
    {
        /// <summary>
        /// A private constructor blocks instances, so the class is used only through its static
        /// methods.
        /// </summary>
        private UStnLogs()
        {
        }
        /// <summary>
        /// Accepts a System Exception for logging
        /// </summary>
        /// <param name="objException"></param>
        public static void LogMessage(System.Exception objException)
        {
        }
        /// <summary>
        /// Accepts a System Exception for logging
        /// </summary>
        /// <param name="objException"></param>
        /// <param name="strFunction"></param>
        /// <param name="strClass"></param>
        public static void LogMessage(System.Exception objException, string strFunction, string strClass)
        {
        }

        /// <summary>
        /// Accepts a message for logging
        /// </summary>
        /// <param name="message"></param>
        public static void LogMessage(string message)
        {
        }
        /// <summary>
        /// Accepts a message for logging
        /// </summary>
        /// <param name="message"></param>
        /// <param name="strFunction"></param>
        /// <param name="strClass"></param>
        public static void LogMessage(string message, string strFunction, string strClass)
        {
        }
    }
}
