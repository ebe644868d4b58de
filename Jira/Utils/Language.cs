/*
 * Loads one language's .resx file from ThisAddIn.langpath and looks up strings in it by name. It
 * gives "" for a missing key or when the file failed to load.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Jira.Utils
{
    public class Language
    {
        private readonly XDocument doc;

        public Language(string name)
        {
            try
            {
                doc = XDocument.Load(ThisAddIn.langpath + name + ".resx");
            }
            catch (Exception ex)
            {
                CLogger.WriteLog(ELogLevel.ERROR, "Language --> " + name + " : error:" + ex.Message);
            }
        }

        public string get(string key)
        {
            XElement data = doc?.Descendants("data").FirstOrDefault(d => (string)d.Attribute("name") == key);
            return (string)data?.Element("value") ?? string.Empty;
        }
    }
}
