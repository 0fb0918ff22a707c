/*
 * Merges XML configuration text by pairing elements across two documents on their slash-joined
 * element-name paths, looked up with XPath. MergeXMLContentIntoConfiguration walks the current
 * document and pulls values and attributes from a merge source, while MergeConfigurationInfoTarget
 * walks a task document and pushes into a target, also inserting elements the target lacks below a
 * matched parent. Each matched element in the looked-up document is renamed with a suffix from
 * Constants, and child paths carry that suffix. As a result, repeated same-named siblings pair up
 * in document order and children resolve under the right parent. ConfigAttributes supplies the
 * per-element rules for attributes, values and missing elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using System.Xml.XPath;

namespace BrideVan.CommonComponents.Configuration {
    static class XMLParser {
        /// <summary>
        /// Returns the current document with merged values and attributes; the merge source is only
        /// renamed and then discarded, so its suffixes never need stripping. Empty or malformed
        /// input is not guarded here and makes XDocument.Parse throw.
        /// </summary>
        internal static string MergeXMLContentIntoConfiguration(string XMLCurrentTaskContent, string XMLContentToBeMerged) {
            XDocument currentXDocument = XDocument.Parse(XMLCurrentTaskContent);
            XDocument xdocMergeSource = XDocument.Parse(XMLContentToBeMerged);
            // A document has one root element, so this loop runs once; the root itself is never
            // compared, only its descendants.
            foreach (XElement rootElement in currentXDocument.Elements()) {
                string rootPath = "/" + rootElement.Name.ToString();
                CompareChildElements(rootElement, rootPath, xdocMergeSource);
            }
            return currentXDocument.ToString();
        }
        /// <summary>
        /// Returns how many direct child elements ParentElement has, matched or not; the caller
        /// treats zero as a leaf whose text may come from the source.
        /// </summary>
        private static int CompareChildElements(XElement ParentElement, string ParentPath, XDocument MergeSource) {
            int counter = 0;
            foreach (XElement currentElement in ParentElement.Elements()) {
                counter++;
                string elementPath = string.Format("{0}/{1}", ParentPath, currentElement.Name.ToString());
                // XPathSelectElement returns the first match in document order, and matched source
                // elements are renamed. So for current a with two b children and source a with b
                // x=1 then b x=2, the first lookup of /a/b gets x=1 and the second gets x=2.
                var sourceElement = MergeSource.XPathSelectElement(elementPath);
                if (sourceElement != null) {
                    // Renaming must happen before the recursion below, which looks up children
                    // under the suffixed path; it also hides this source element from later
                    // lookups of the same path.
                    sourceElement.Name = string.Format("{0}{1}", sourceElement.Name, Constants.XMLCONFIGTAG_Read);
                    ConfigAttributes configAttributes = new ConfigAttributes(sourceElement, currentElement);
                    // Empty elements skip the value handling; their attributes are still updated.
                    if (!currentElement.IsEmpty) {
                        string elementPathWithTag = string.Format("{0}{1}", elementPath, Constants.XMLCONFIGTAG_Read);
                        // The recursion runs first and always, being the left operand. The value
                        // is replaced only when the element has no child elements and the value
                        // rule is SourceWins.
                        if ((CompareChildElements(currentElement, elementPathWithTag, MergeSource) == 0) && (configAttributes.ValueUpdate == XMLValueUpdate.SourceWins)) {
                            // A source whose first node is CDATA is written back as one CDATA
                            // section holding all its text; otherwise SetValue replaces the
                            // content with plain, escaped text.
                            if (sourceElement.FirstNode != null && sourceElement.FirstNode.NodeType == XmlNodeType.CDATA) {
                                currentElement.ReplaceNodes(new XCData(sourceElement.Value));
                            }
                            else {
                                currentElement.SetValue(sourceElement.Value);
                            }
                        }
                    }
                    // TargetWins leaves the current attributes untouched; continue here moves on
                    // to the next sibling element.
                    switch (configAttributes.AttributeUpdate) {
                        case XMLAttributeUpdate.TargetWins:
                            continue;
                        case XMLAttributeUpdate.Merge:
                            // The source's QGCFG attributes are left out, while the current
                            // element's own ones survive unless the source has an attribute of the
                            // same name.
                            currentElement.ReplaceAttributes(MergeAttributes(sourceElement, currentElement, false));
                            continue;
                        case XMLAttributeUpdate.SourceWins:
                            // The stored QGCFG settings are kept unless the file holds the same
                            // one, whose value then stands, as it does in ConfigAttributes.
                            currentElement.ReplaceAttributes(sourceElement.Attributes().Concat(currentElement.Attributes().Where(x => IsConfigAttribute(x) && (sourceElement.Attribute(x.Name) == null))));
                            continue;
                    }
                }
            }
            return counter;
        }

        /// <summary>
        /// Null or empty text on either side becomes an empty document: an empty task changes
        /// nothing, and an empty target has no root, so nothing can be added to it.
        /// </summary>
        internal static string MergeConfigurationInfoTarget(string XMLTaskConfiguration, string XMLTargetConfiguration) {
            XDocument TaskConfiguration;
            if (!string.IsNullOrEmpty(XMLTaskConfiguration)) {
                TaskConfiguration = XDocument.Parse(XMLTaskConfiguration);
            }
            else {
                TaskConfiguration = new XDocument();
            }
            XDocument TargetConfiguration;
            if (!string.IsNullOrEmpty(XMLTargetConfiguration)) {
                TargetConfiguration = XDocument.Parse(XMLTargetConfiguration);
            }
            else {
                TargetConfiguration = new XDocument();
            }

            foreach (XElement rootElement in TaskConfiguration.Elements()) {
                string rootPath = "/" + rootElement.Name.ToString();
                CompareTargetElements(rootElement, rootPath, TargetConfiguration, null);
            }
            // The Updated and Added suffixes only steer the XPath lookups during the walk, so they
            // are stripped from every element name in the target before serializing.
            if (TargetConfiguration.Root != null) {
                RemoveXMLElementTreeTagging(TargetConfiguration.Root, Constants.XMLCONFIGTAG_Updated);
                RemoveXMLElementTreeTagging(TargetConfiguration.Root, Constants.XMLCONFIGTAG_Added);
            }

            return TargetConfiguration.ToString();
        }

        /// <summary>
        /// Walks the task in the opposite direction to CompareChildElements, with the task element
        /// supplying values and the matched target element receiving them.
        /// RelatedTargetParentElement is the matched target parent and is null at the root level.
        /// Returns the count of direct child elements of TaskSourceElement.
        /// </summary>
        private static int CompareTargetElements(XElement TaskSourceElement, string TaskPath, XDocument TargetConfiguration, XElement RelatedTargetParentElement) {
            int counter = 0;
            foreach (XElement sourceElement in TaskSourceElement.Elements()) {
                counter++;

                string sourceElementFullPath = string.Format("{0}/{1}", TaskPath, sourceElement.Name.ToString());
                var targetElement = TargetConfiguration.XPathSelectElement(sourceElementFullPath);
                if (targetElement != null) {
                    ConfigAttributes configAttributes = new ConfigAttributes(sourceElement, targetElement);
                    // Uses the task element's name, which equals the target's because the path
                    // matched it. The suffix makes the child lookups below use the tagged path and
                    // hides this element from later same-named siblings.
                    targetElement.Name = string.Format("{0}{1}", sourceElement.Name, Constants.XMLCONFIGTAG_Updated);
                    switch (configAttributes.AttributeUpdate) {
                        case XMLAttributeUpdate.Merge:
                            targetElement.ReplaceAttributes(MergeAttributes(sourceElement, targetElement, false));
                            break;
                        case XMLAttributeUpdate.SourceWins:
                            // SourceWins keeps only the task's non-QGCFG attributes; attributes
                            // present only on the target are dropped.
                            targetElement.ReplaceAttributes(sourceElement.Attributes().Where(x => !IsConfigAttribute(x)));
                            break;
                        case XMLAttributeUpdate.TargetWins:
                            break;
                    }
                    string sourceElementFullPathTagged = string.Format("{0}{1}", sourceElementFullPath, Constants.XMLCONFIGTAG_Updated);
                    // Only a task leaf, one with zero child elements, writes its text into the
                    // target; the recursion itself always runs first.
                    if (CompareTargetElements(sourceElement, sourceElementFullPathTagged, TargetConfiguration, targetElement) == 0) {
                        bool UpdateValue = true;
                        if (configAttributes.ValueUpdate == XMLValueUpdate.TargetWins) {
                            UpdateValue = false;
                        }
                        if (UpdateValue) {
                            if (sourceElement.FirstNode != null && sourceElement.FirstNode.NodeType == XmlNodeType.CDATA) {
                                targetElement.ReplaceNodes(new XCData(sourceElement.Value));
                            }
                            else {
                                targetElement.SetValue(sourceElement.Value);
                            }
                        }
                    }
                }
                else {
                    // An unmatched element is added only below a matched parent, so missing
                    // elements directly under the root are never added.
                    if (RelatedTargetParentElement != null) {
                        ConfigAttributes configAttributes = new ConfigAttributes(sourceElement, null);
                        if ((configAttributes.ElementUpdate == XMLElementUpdate.AddMissingElement)) {
                            // The Added suffix keeps later lookups of the same path from matching
                            // the inserted element, so a second same-named task sibling is
                            // inserted too rather than updating the first. The suffix is stripped
                            // at the end.
                            AddXMLElementTreeTagging(sourceElement, Constants.XMLCONFIGTAG_Added);
                            // LINQ to XML copies an element that already has a parent, so the
                            // target receives a tagged copy of the task subtree, QGCFG attributes
                            // included.
                            RelatedTargetParentElement.Add(sourceElement);
                        }
                    }
                }
            }
            return counter;
        }

        /// <summary>
        /// Source attributes come first without QGCFG ones, then receiving attributes whose name
        /// the source lacks. Example: source a=1 and QGCFGx=y, receiving a=2 and b=3, give a=1 and
        /// b=3.
        /// </summary>
        private static XAttribute[] MergeAttributes(
            XElement SourceElement,
            XElement ReceivingElement,
            bool RemoveConfigAttributes) {
            List<XAttribute> xaNewAttributes = SourceElement.Attributes().ToList();
            // The QGCFG control attributes are dropped from the source list, so they do not reach
            // the result through it.
            xaNewAttributes.RemoveAll(IsConfigAttribute);

            // A receiving attribute is kept only when the source has no attribute of that name at
            // all, QGCFG or not.
            foreach (XAttribute xaItem in ReceivingElement.Attributes()) {
                if (SourceElement.Attribute(xaItem.Name) == null) {
                    xaNewAttributes.Add(xaItem);
                }
            }
            return xaNewAttributes.ToArray();
        }
        /// <summary>
        /// True for the QGCFG-prefixed attributes that steer the merge rather than configure.
        /// </summary>
        private static bool IsConfigAttribute(XAttribute Attribute) {
            // The prefix test ignores case, so names starting with qgcfg in any casing also count.
            return Attribute.Name.LocalName.StartsWith("QGCFG", StringComparison.InvariantCultureIgnoreCase);
        }
        /// <summary>
        /// Suffixes ParentElement and its whole subtree. Each child is renamed in the loop and
        /// again by its own recursive call, so it can carry the tag more than once.
        /// </summary>
        private static void AddXMLElementTreeTagging(XElement ParentElement, string TagToAdd) {
            ParentElement.Name = string.Format("{0}{1}", ParentElement.Name.ToString(), TagToAdd);
            foreach (XElement xeChild in ParentElement.Elements()) {
                if (!xeChild.Name.ToString().Contains(TagToAdd)) {
                    xeChild.Name = string.Format("{0}{1}", xeChild.Name.ToString(), TagToAdd);
                }
                AddXMLElementTreeTagging(xeChild, TagToAdd);
            }
        }
        /// <summary>
        /// string.Replace removes every occurrence of the tag anywhere in a name, so repeated
        /// suffixes go too, as would the same text inside an element's own name.
        /// </summary>
        private static void RemoveXMLElementTreeTagging(XElement ParentElement, string TagToRemove) {
            ParentElement.Name = ParentElement.Name.ToString().Replace(TagToRemove, string.Empty);
            foreach (XElement xeChild in ParentElement.Elements()) {
                if (xeChild.Name.ToString().Contains(TagToRemove)) {
                    xeChild.Name = xeChild.Name.ToString().Replace(TagToRemove, string.Empty);
                }
                RemoveXMLElementTreeTagging(xeChild, TagToRemove);
            }
        }
    }
}
