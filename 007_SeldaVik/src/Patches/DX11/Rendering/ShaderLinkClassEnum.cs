/*
 * Builds an enum's choices from the comma-separated "linkclass" annotation on an effect interface
 * variable.
 */
using SeldaVik.Core;
using SharpDX.Direct3D11;
using System;
using System.Text;
using System.Collections.Generic;

namespace SeldaVik.Patches.DX11.Rendering
{
    public class ShaderLinkClassEnum : IEnum
    {
        private String[] elements;

        public String[] Elements
        {
            get { return elements; }
            private set { elements = value; }
        }
        IReadOnlyList<string> IEnum.Elements { get { return elements; } }

        public void Initialize(EffectInterfaceVariable variable)
        {
            // Resetting first makes a missing or non-string annotation give an empty list rather
            // than null or stale entries.
            this.Elements = new String[]{};
            if (variable.GetAnnotationByName("linkclass") != null)
            {
                if (variable.GetAnnotationByName("linkclass").AsString() != null)
                {
                    // The split does not trim, so "A, B" gives "A" and " B", and a trailing comma
                    // leaves an empty entry.
                    this.Elements = variable.GetAnnotationByName("linkclass").AsString().GetString().Split(",".ToCharArray());
                }
            }
        }

        public string Name
        {
            get { return "Shader Class"; }
        }
    }
}
