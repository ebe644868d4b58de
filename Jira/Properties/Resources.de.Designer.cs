namespace Jira.Properties {
    internal partial class Resources {
        
        /// <summary>
        ///   Looks up a localized string similar to 1. Gehen Sie auf Ihre Mailbox-Ordner, wählen Sie im Menüband &quot;Ansicht&quot; und wählen Sie &quot;Andere Einstellungen&quot; &gt; &quot;Spalten hinzufügen oder entfernen&quot;. Des Weiteren wählen Sie unter &quot;Verfügbare Spalten&quot; das Menü &quot;Office Outlook-Integration&quot; und machen Sie &quot;JIRA-ID&quot; sichtbar.
        ///
        ///2. Klicken Sie auf &quot;JIRA-ID&quot;, um alle E-Mails zu finden, die für das Problem mit der ID &lt;{0}&gt; zuständig sind. Sie können die E-Mails auch mit dem Filtersymbol im Menü Outlook Home suchen.
        /// </summary>
        internal static string GE_msgResolvedTransition {
            get {
                return ResourceManager.GetString("GE_msgResolvedTransition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 
        ///&lt;hr /&gt;
        ///Outlook Posten ignorieren, welches älter als {0} ist: &lt;a href=&quot;mailto:[reglabase64encoded]&quot;&gt;Was bedeute?  &lt;/a&gt;
        /// [string too long for text display]
        /// </summary>
        internal static string GE_msgTemplateSignature {
            get {
                return ResourceManager.GetString("GE_msgTemplateSignature", resourceCulture);
            }
        }
    }
}
