/*
 * Content stored and restored as a readable, writable text string.
 */
namespace SeldaVik.Core
{
    public interface ITextSerializableContent
    {
        string TextContent { get; set; }
    }
}
