/*
 * Looks up localized strings by ID, first from a culture-named .resources file in a Resources
 * folder relative to the working directory, then from the embedded Properties.Resources.
 * SetCurrentCultureInfo stores the culture name and CultureInfo in static fields that every lookup
 * reads, so it should run before lookups.
 */
using System;
using System.Resources;
using System.Globalization;
using System.Windows.Forms;

namespace CalriBex
{
    class UStnResourceMgr
    {
        private static CultureInfo ci;
        private static ResourceManager resourceMgr;
        private static string currentCultureInfo;
        
        /// <summary>
        /// Private constructor, so all use goes through the static members.
        /// </summary>
        private UStnResourceMgr()
        {
        }
        public static void SetCurrentCultureInfo()
        {
            try
            {
                currentCultureInfo = CultureInfo.CurrentCulture.Name;
                ci = new CultureInfo(currentCultureInfo); 
                UStnLogs.LogMessage("Current culture is " + currentCultureInfo);
            }
            catch (Exception e)
            {
                // On failure the static fields keep their earlier values.
                UStnLogs.LogMessage(e,"SetCurrentCultureInfo" , "UStnResourceMgr");
            }
        }

        public static string GetResouceString(string ID)
        {
            string resStr="";
            try
            {
                string _BaseName = "Resources." + currentCultureInfo;
                string _ExeDir = ".\\Resources";
                // A new manager is created on every call and replaces the static field.
                resourceMgr = ResourceManager.CreateFileBasedResourceManager(_BaseName,
                    _ExeDir, null);
                resStr = resourceMgr.GetString(ID, ci);
                // A null result means the ID was not found, so control falls through.
                if (resStr != null) return resStr;
            }
            catch (Exception e)
            {
                UStnLogs.LogMessage("Exception: " + e.Message);
            }
             // Reached when the file-based manager throws or lacks the ID: the built-in text is
             // used then.
             return Properties.Resources.ResourceManager.GetString(ID,
               Properties.Resources.Culture);
        }

    }
} 
