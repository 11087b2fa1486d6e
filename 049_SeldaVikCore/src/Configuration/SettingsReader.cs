/*
 * Returns the appSettings value for a key, or an empty string when the key is missing. Only for
 * DataPath and AdditionalNodeFolder are the {ExePath} and {UserPath} tokens replaced, with the
 * entry assembly's folder and the user profile folder.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.IO;

namespace SeldaVik.Core.Configuration
{
    public static class SettingsReader
    {
        public static string Read(string key)
        {
            var str = ConfigurationManager.AppSettings[key];
            if (str == null)
                return "";

            if(key == "DataPath" || key == "AdditionalNodeFolder")
            {
                str = str.Replace("{ExePath}", Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));

                str = str.Replace("{UserPath}", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            }

            return str;
        }
    }
}
