/*
 * Static logging entry points in four overloads, taking an exception or a message, with or without
 * function and class names.
 */
using System;

namespace PnSecMgrUtil 
{
	public class SSMgrLogs
	{
	
		public static void LogMessage(Exception objException)
		{
			
		}

        public static void LogMessage(Exception objException, string strFunction, string strClass)
        {
			
        }

		public static void LogMessage(string message)
		{
			
		}
		
		public static void LogMessage(string Message, string strFunction, string strClass)
		{
			
		}
	}
}
