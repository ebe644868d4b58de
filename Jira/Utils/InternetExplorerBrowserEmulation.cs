/*
 * Registers the running executable under the current user's FEATURE_BROWSER_EMULATION key, which
 * sets the Internet Explorer rendering mode the WebBrowser control uses in this process; errors
 * are logged, not thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Jira.Utils
{
    public static class InternetExplorerBrowserEmulation
    {
        public static void SetBrowserEmulationVersion(BrowserEmulationVersion version)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION"))
                {
                    // The value name is the executable's file name only, stored as a DWORD.
                    key.SetValue(Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName), (int)version, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                CLogger.WriteLog(ELogLevel.ERROR, "InternetExplorerBrowserEmulation --> SetBrowserEmulationVersion : error:" + ex.Message);
            }
        }
    }
}
