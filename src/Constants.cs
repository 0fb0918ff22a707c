namespace BrideVan.CommonComponents.Configuration
{
    /// <summary>
    /// Suffixes that XMLParser appends to element names to mark them as handled while it walks a
    /// document; each is valid in an XML name and an XPath step, and none contains another.
    /// </summary>
    static class Constants
    {
        internal const string XMLCONFIGTAG_Read = "_QGCFGTAGREAD";
        internal const string XMLCONFIGTAG_Updated = "_QGCFGTAGUPDATED";
        internal const string XMLCONFIGTAG_Added = "_QGCFGTAGADDED";
    }
}
