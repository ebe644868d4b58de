/*
 * Keeps process-wide references to the add-in instance and the Outlook tools factory in static
 * fields behind plain properties. Other code reaches the add-in through Globals.ThisAddIn, and the
 * private constructor keeps other classes from creating an instance.
 */
namespace Jira
{
    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        private static ThisAddIn _ThisAddIn;

        private static global::Microsoft.Office.Tools.Outlook.Factory _factory;

        internal static ThisAddIn ThisAddIn
        {
            get
            {
                return _ThisAddIn;
            }
            set
            {
                _ThisAddIn = value;
            }
        }

        internal static global::Microsoft.Office.Tools.Outlook.Factory Factory
        {
            get
            {
                return _factory;
            }
            set
            {
                _factory = value;
            }
        }
    }
}
