/*
 * Lists the four ease directions: In, Out, InOut and OutIn.
 */
namespace SeldaVik.Runtime.Timeliner
{
    public enum KeyFrameEaseMode
    {
        In, Out, InOut, OutIn
    }
}
