/*
 * Selects unlit, simple, or PBR specular or metallic shading.
 */
using SeldaVik.Core.Attributes;

namespace SeldaVik.Core.Graphics.Lights
{
    public enum ShadingModel
    {
        Unlit,
        Simple,
        PbrSpecular,
        PbrMetallic
    }
}
