/*
 * Calls XMLParser.MergeConfigurationInfoTarget directly with task and target XML strings and
 * checks the merged result element by element. The first test shows how each element's QGCFG
 * attributes decide whether values and attributes come from the task or the target and whether new
 * elements are added. It also shows that these control attributes are left out of the output. The
 * second test shows that repeated same-named siblings pair up by position.
 */
using System.Xml.Linq;
using Xunit;

namespace BrideVan.CommonComponents.Configuration.Tests
{
    public class XMLParserTests
    {
        [Fact]
        public void MergeFollowsTheQGCFGSettingsOfEachElement()
        {
            string taskContent =
                "<cfg>" +
                "<merged a=\"task\">task</merged>" +
                "<kept QGCFGValueUpdate=\"TargetWins\" QGCFGAttributeUpdate=\"TargetWins\" a=\"task\">task</kept>" +
                "<replaced QGCFGAttributeUpdate=\"SourceWins\" a=\"task\" />" +
                "<group><existingOnly QGCFGElementUpdate=\"UpdateOnlyExistingElement\">x</existingOnly><added><child>new</child></added></group>" +
                "</cfg>";
            string targetContent =
                "<cfg><merged a=\"target\" b=\"target\">target</merged><kept a=\"target\">target</kept><replaced b=\"target\" /><group /></cfg>";

            XElement result = XElement.Parse(XMLParser.MergeConfigurationInfoTarget(taskContent, targetContent));

            // By default the task's value and attribute a win, while b, which exists only in the
            // target, is kept.
            Assert.Equal("<merged a=\"task\" b=\"target\">task</merged>", result.Element("merged").ToString());
            Assert.Equal("<kept a=\"target\">target</kept>", result.Element("kept").ToString());
            Assert.Equal("task", result.Element("replaced").Attribute("a").Value);
            // With SourceWins the target's attribute set is replaced, so b disappears.
            Assert.Null(result.Element("replaced").Attribute("b"));
            Assert.Null(result.Element("replaced").Attribute("QGCFGAttributeUpdate"));
            // existingOnly is absent from the target and is not added, while added is copied in
            // with its child.
            Assert.Equal("<group><added><child>new</child></added></group>", result.Element("group").ToString(SaveOptions.DisableFormatting));
        }

        [Fact]
        public void SameNamedSiblingsMergeInTurn()
        {
            string result = XMLParser.MergeConfigurationInfoTarget("<cfg><add>1</add><add>2</add></cfg>", "<cfg><add>a</add><add>b</add><add>c</add></cfg>");

            // The two task adds replace the first two target values in order, and the third target
            // add, c, is kept.
            Assert.Equal("<cfg><add>1</add><add>2</add><add>c</add></cfg>", XElement.Parse(result).ToString(SaveOptions.DisableFormatting));
        }
    }
}
