namespace Jira.Properties {
    internal partial class Resources {
        
        /// <summary>
        ///   Looks up a localized string similar to 1. Dans votre boîte mail, accédez au dossier d&apos;éléments supprimés. Repérez le mail supprimé portant l&apos;ID du problème &lt;{0}&gt;. Restaurez ce courriel dans votre boîte de réception.
        ///
        ///2. Ajoutez à nouveau &lt;{0}&gt; via le plug-in Outlook-JIRA.
        /// </summary>
        internal static string FR_msgResolvedTransition {
            get {
                return ResourceManager.GetString("FR_msgResolvedTransition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 
        ///&lt;hr /&gt;
        ///Ignorer les éléments Outlook plus anciens qu&apos;une date donnée: &lt;a href=&quot;mailto:[reglabase64encoded]&quot;&gt;Qu&apos;est-ce que cela signifie ?&lt;/a&gt;
        /// [string too long for text display]
        /// </summary>
        internal static string FR_msgTemplateSignature {
            get {
                return ResourceManager.GetString("FR_msgTemplateSignature", resourceCulture);
            }
        }
    }
}
