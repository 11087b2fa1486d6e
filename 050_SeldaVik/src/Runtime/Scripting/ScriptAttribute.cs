/*
 * An attribute whose language, template path and file extension are set once in the constructor
 * and stored as readonly fields without checks.
 */
using System;

namespace SeldaVik.Runtime.Scripting
{
    public class ScriptAttribute : Attribute
    {
        public readonly string Language;
        public readonly string TemplatePath;
        public readonly string Extension;

        public ScriptAttribute(string language, string templatePath, string extension)
        {
            this.Language = language;
            this.TemplatePath = templatePath;
            this.Extension = extension;
        }
    }
}
