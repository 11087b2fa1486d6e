/*
 * Declares a class marker attribute with no data, at most one per class.
 */
using System;

namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ServiceImporterAttribute : Attribute
    {
        public ServiceImporterAttribute()
        {
        }
    }
}
