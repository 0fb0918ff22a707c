using System;
using System.Collections.Generic;

namespace BrideVan.CommonComponents.Configuration
{
    /// <summary>
    /// Command line arguments given as name=value; names match whatever their case, and a name
    /// given twice keeps the later value.
    /// </summary>
    class Arguments
    {
        private Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal void Add(string Name, string Value)
        {
            this.values[Name] = Value;
        }

        internal bool Exists(string Name)
        {
            return this.values.ContainsKey(Name);
        }

        internal string this[string Name]
        {
            get
            {
                return this.values[Name];
            }
        }
    }
}
