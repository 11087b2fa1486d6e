/*
 * Carries one ViewportToolType value chosen at construction. It has no AttributeUsage, so it fits
 * any target.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    public class ViewportToolAttribute : Attribute
    {
        public readonly ViewportToolType Tool;
        public ViewportToolAttribute(ViewportToolType tool)
        {
            this.Tool = tool;
        }
    }
}
