/*
 * Lists four viewport tools; Translate, being zero, is the default value.
 */
namespace SeldaVik.Runtime
{
    public enum ViewportToolType
    {
        Translate, UniformScale, Scale, Rotate
    }
}
