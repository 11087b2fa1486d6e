/*
 * Marks a class or method, at most once, with a title, a parameter name and the file extensions it
 * accepts.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class FileDropHandlerAttribute : Attribute
    {

        public readonly String Title;
        public readonly String ParameterName;
        public readonly IReadOnlyList<string> AllowedExtensions;
        
        

        public FileDropHandlerAttribute(string parameterName, string title, params string[] allowedExtensions)
        {
            ParameterName = parameterName;
            Title = title;


            // The params array is stored as the read-only list itself; with no extensions given
            // the list is empty.
            AllowedExtensions = allowedExtensions;
        }

    }
}
