/*
 * Holds shared constant strings for author and category names in nested static classes. Callers
 * write a path such as NodeConstants.Categories.Value, so every node uses one spelling of each
 * name.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    public static class NodeConstants
    {
        public static class Authors
        {
            public const string Seldavik = "Seldavik";
        }

        public static class Categories
        {
            public const string Animation = "Animation";
            public const string Value = "Value";
            public const string String = "String";
            public const string Color = "Color";
            public const string Generic = "Generic";
        }
    }
}
