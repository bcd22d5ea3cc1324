/*
 * Attribute carrying a name string, set by the constructor and replaceable later through Name.
 */
using System;

namespace SideItem
{
    public class ItemNameAttribute : Attribute
    {
        string name;

        public ItemNameAttribute(string name) { this.name = name; }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
