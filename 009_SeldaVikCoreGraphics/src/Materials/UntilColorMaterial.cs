namespace SeldaVik.Core.Graphics.Materials
{
}
