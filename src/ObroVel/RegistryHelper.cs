using Microsoft.Win32;
using System;
using System.Windows.Forms;

namespace ObroVel
{
    public class RegistryHelper
    {
        private static string FormRegKey(string sSect)
        {
            #if DEBUG
            return $"{sSect}_Debug";
            #else
            return $"{sSect}";
            #endif
        }

        public static void SaveSetting(string Section, string Key, string Setting)
        {
            string regKey = FormRegKey(Section);
            RegistryKey key = Application.UserAppDataRegistry.CreateSubKey(regKey);
            if (key == null)
                return;
            try
            {
                key.SetValue(Key, Setting);
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                key.Close();
            }
            
            
        }

        public static string GetSetting(string Section, string Key, string Default)
        {
            if (Default == null)
                Default = "";
            string regKey = FormRegKey(Section);
            RegistryKey key = Application.UserAppDataRegistry.OpenSubKey(regKey);
            if (key != null)
            {
                object res = key.GetValue(Key, Default);
                key.Close();
                if (res != null)
                {
                    if (!(res is string))
                        return null;
                    return (string)res;
                }
                
                return null;
            }
                
            return Default;
        }
    }
}
