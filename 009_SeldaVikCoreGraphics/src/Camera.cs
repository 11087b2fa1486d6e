namespace SeldaVik.Core.Graphics
{
    public class Camera
    {
    }
}
