namespace Jira.Properties {
    internal partial class Resources {
        
        /// <summary>
        ///   Looks up a localized string similar to 1. في مربع بريدك، انتقل إلى مجلد العناصر المحذوفة. ابحث عن البريد الإلكتروني المحذوف باستخدام معرف المشكلة، &lt;{0}&gt;. Restore هذا البريد الإلكتروني مرة أخرى إلى صندوق البريد.
        ///
        ///2. إضافة مرة أخرى &lt;{0}&gt; عبر المكون الإضافي Outlook-JIRA.
        /// </summary>
        internal static string AR_msgResolvedTransition {
            get {
                return ResourceManager.GetString("AR_msgResolvedTransition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 
        ///&lt;hr /&gt;
        ///تجاهل عناصر Outlook الأقدم من هذا التاريخ: &lt;a href=&quot;mailto:[reglabase64encoded]&quot;&gt;ما معنى هذا؟&lt;/a&gt;
        /// [string too long for text display]
        /// </summary>
        internal static string AR_msgTemplateSignature {
            get {
                return ResourceManager.GetString("AR_msgTemplateSignature", resourceCulture);
            }
        }
    }
}
