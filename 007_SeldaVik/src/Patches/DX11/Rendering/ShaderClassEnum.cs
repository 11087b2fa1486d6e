/*
 * Lists the class-instance variables of an effect that declare, through a "bindas" string
 * annotation, that they belong to a named variable. The result feeds a selectable enum, and
 * Elements stays null until Initialize runs.
 */
using SeldaVik.Core;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SeldaVik.Patches.DX11.Rendering
{
    public class ShaderClassEnum : IEnum
    {
        private String[] elements;

        public String[] Elements
        {
            get { return elements; }
            private set { elements = value; }
        }
        IReadOnlyList<string> IEnum.Elements { get { return elements; } }

        /// <summary>
        /// Returns true only when the "bindas" annotation exists, is readable as a string and
        /// equals varname exactly, including case. Every other case returns false.
        /// </summary>
        public static bool CanAssign(EffectVariable var, String varname)
        {
            if (var.GetAnnotationByName("bindas") != null)
            {
                if (var.GetAnnotationByName("bindas").AsString() != null)
                {
                    return (var.GetAnnotationByName("bindas").AsString().GetString() == varname);
                }
            }
            return false;
        }

        /// <summary>
        /// Walks every global variable in index order and keeps the names of those that are class
        /// instances and pass CanAssign, so the element order follows effect declaration order. A
        /// second call replaces the earlier list.
        /// </summary>
        public void Initialize(FeralTic.DX11.EffectInstance instance, String varname)
        {
            List<String> elementlist = new List<string>();
            for (int i = 0; i < instance.Effect.Description.GlobalVariableCount; i++)
            {
                EffectVariable var = instance.Effect.GetVariableByIndex(i);
                EffectClassInstanceVariable ecvar = var.AsClassInstance();
                if (ecvar != null)
                {                    
                    if (CanAssign(var,varname))
                    {                     
                        elementlist.Add(var.Description.Name);
                    }
                }
            }
            this.Elements = elementlist.ToArray();
        }


        public string Name
        {
            get { return "Shader Class"; }
        }
    }
}
