/*
 * Lists the play modes that an evaluator's GetValue receives along with a time.
 */
namespace SeldaVik.Runtime.Timeliner
{
    public enum PlayMode
    {
        Once,

        Loop,

        PingPong,

        Repeat
    }
}
