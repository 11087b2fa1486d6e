/*
 * Lists shadow filters: none, box and gather PCF at four kernel sizes each, disc PCF, and contact
 * hardening.
 */
namespace SeldaVik.Core.Graphics.Lights
{
    public enum ShadowFilter
    {
        None,

        PcfBox3x3,
        PcfBox5x5,
        PcfBox7x7,
        PcfBox9x9,

        PcfGather3x3,
        PcfGather5x5,
        PcfGather7x7,
        PcfGather9x9,

        PcfDisc,

        ContactHardening
    }
}
