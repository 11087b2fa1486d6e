/*
 * Chooses between a specular and a metallic workflow.
 */
namespace SeldaVik.Core.Graphics.Lights
{
    public enum LightWorkflow
    {
        Specular,
        Metallic
    }
}
