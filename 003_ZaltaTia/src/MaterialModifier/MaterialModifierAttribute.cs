/*
 * Tags a modifier class with a menu path and priority. Only one is allowed per class, and leaving
 * out the priority gives int.MaxValue.
 */
using System;

namespace ZaltaTia.MaterialModifier
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class MaterialModifierAttribute : Attribute
    {
        public readonly string menuItemPath;
        public readonly int menuItemPriority;

        public MaterialModifierAttribute(string _menuItemPath, int _menuItemPriority = int.MaxValue)
        {
            menuItemPath = _menuItemPath;
            menuItemPriority = _menuItemPriority;
        }
    }
}
