/*
 * Lists four source kinds for a material channel: vertex, texture, constant and composite.
 */
namespace SeldaVik.Core.Graphics.Materials
{
    public enum ChannelSourceType
    {
        Vertex, Texture, Constant, Composite
    }
}
