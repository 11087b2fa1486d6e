/*
 * Collects the names of an effect's techniques so they can be offered as a choice labelled "Shader
 * Technique". Elements stays null until Initialize is called.
 */
using SeldaVik.Core;
using FeralTic.DX11;
using System.Collections.Generic;

namespace SeldaVik.Patches.DX11.Rendering
{
    public class ShaderTechniqueEnum : IEnum
    {
        public string[] Elements { get; private set; }
        IReadOnlyList<string> IEnum.Elements { get { return Elements; } }
        public string Name
        {
            get
            {
                return "Shader Technique";
            }
        }

        public void Initialize(EffectInstance instance)
        {
            Elements = new string[instance.Effect.Description.TechniqueCount];

            // Fills by index, so position i in Elements names technique i of the effect.
            for (int i = 0; i < Elements.Length; i++)
            {
                Elements[i] = instance.Effect.GetTechniqueByIndex(i).Description.Name;
            }
        }
    }
}
