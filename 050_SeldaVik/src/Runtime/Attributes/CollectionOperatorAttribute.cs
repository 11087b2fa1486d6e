/*
 * Marks a method, at most once, with a list of context names and an alwaysRun flag. The
 * params-only constructor forwards with alwaysRun false, and with no names given ContextNames is
 * an empty array.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public  class CollectionOperatorAttribute : Attribute
    {
        public readonly String[] ContextNames;
        public readonly bool alwaysRun;

        public CollectionOperatorAttribute(params String[] contextNames):this(false, contextNames)
        {
        }

        public CollectionOperatorAttribute(bool alwaysRun, params String[] contextNames)
        {
            this.alwaysRun = alwaysRun;
            this.ContextNames = contextNames;
        }
    }
}
