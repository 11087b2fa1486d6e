/*
 * Lists shadow modes; declaration order sets their integer values, Basic being zero and
 * PcfGather9x9 ten.
 */
namespace EvveTo.PostProcessing.Lights
{
    public enum eShadowMode
    {
        Basic,
        CHSM,
        PcfDisc,
        PcfBox3x3,
        PcfBox5x5,
        PcfBox7x7,
        PcfBox9x9,
        PcfGather3x3,
        PcfGather5x5,
        PcfGather7x7,
        PcfGather9x9
    }
}
