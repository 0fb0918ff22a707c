using System;
using System.Xml.Linq;

namespace BrideVan.CommonComponents.Configuration
{
    /// <summary>
    /// The merge settings of one element pair, read from the QGCFG-prefixed attributes: the first
    /// element's attribute wins, then the second's, else the setting's first enum member applies.
    /// </summary>
    class ConfigAttributes
    {
        private XMLValueUpdate valueUpdate;
        private XMLAttributeUpdate attributeUpdate;
        private XMLElementUpdate elementUpdate;

        /// <summary>
        /// SecondElement may be null when the first element has no counterpart.
        /// </summary>
        internal ConfigAttributes(XElement FirstElement, XElement SecondElement)
        {
            this.valueUpdate = ReadSetting<XMLValueUpdate>("QGCFGValueUpdate", FirstElement, SecondElement);
            this.attributeUpdate = ReadSetting<XMLAttributeUpdate>("QGCFGAttributeUpdate", FirstElement, SecondElement);
            this.elementUpdate = ReadSetting<XMLElementUpdate>("QGCFGElementUpdate", FirstElement, SecondElement);
        }

        private static T ReadSetting<T>(string AttributeName, XElement FirstElement, XElement SecondElement)
        {
            XAttribute setting = FirstElement.Attribute(AttributeName);
            if ((setting == null) && (SecondElement != null))
            {
                setting = SecondElement.Attribute(AttributeName);
            }
            return (setting == null ? default(T) : (T)Enum.Parse(typeof(T), setting.Value));
        }

        internal XMLValueUpdate ValueUpdate
        {
            get
            {
                return this.valueUpdate;
            }
        }

        internal XMLAttributeUpdate AttributeUpdate
        {
            get
            {
                return this.attributeUpdate;
            }
        }

        internal XMLElementUpdate ElementUpdate
        {
            get
            {
                return this.elementUpdate;
            }
        }
    }
}
