namespace Jira.Properties {
    internal partial class Resources {
        
        /// <summary>
        ///   Looks up a localized string similar to 1.En mi buzón de correo electrónico, vaya a la carpeta Elementos eliminados. Encuentre el correo electrónico eliminado con el ID de problema, &lt;{0}&gt;. Restore este correo electrónico en su buzón de correo.
        ///2. Vuelva a agregar &lt;{0}&gt; a través del complemento Outlook-JIRA.
        /// </summary>
        internal static string ES_msgResolvedTransition {
            get {
                return ResourceManager.GetString("ES_msgResolvedTransition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 
        ///&lt;hr /&gt;
        ///Ignorar los elementos nuevos de Outlook anteriores a esta fecha: &lt;a href=&quot;mailto:[reglabase64encoded]&quot;&gt;¿Qué es esto?&lt;/a&gt;
        /// [string too long for text display]
        /// </summary>
        internal static string ES_msgTemplateSignature {
            get {
                return ResourceManager.GetString("ES_msgTemplateSignature", resourceCulture);
            }
        }
    }
}
