using System;

namespace FenveVo
{
    /// <summary>
    /// This class provides methods to log messages.
    /// </summary>
    public class SSMgrLogs
    {
        /// <summary>
        /// Every LogMessage overload has an empty body, so this path is never opened or written and
        /// logging calls have no effect.
        /// </summary>
        private static string _logFilePath = "d:\\PnServiceLog.txt";

        /// <summary>
        /// This method is used to log exception message.
        /// </summary>
        /// <param name="objException">Exception to be logged.</param>
        public static void LogMessage(Exception objException)
        {
        }

        /// <summary>
        /// This method is used to log exception message. Includes the function and class names.
        /// </summary>
        /// <param name="objException">Exception to be logged.</param>
        /// <param name="strFunction">Source function name.</param>
        /// <param name="strClass">Source class name.</param>
        public static void LogMessage(Exception objException, string strFunction, string strClass)
        {
        }

        /// <summary>
        /// This method is used to log a message.
        /// </summary>
        /// <param name="message">Message to be logged.</param>
        public static void LogMessage(string message)
        {
        }

        /// <summary>
        /// This method is used to log a message. Includes the function and class names.
        /// </summary>
        /// <param name="Message">Message to be logged.</param>
        /// <param name="strFunction">Source function name.</param>
        /// <param name="strClass">Source class name.</param>
        public static void LogMessage(string Message, string strFunction, string strClass)
        {
            // Returns with nothing written; callers can invoke any overload with null arguments
            // without side effects.
            return;
        }
    }
}
