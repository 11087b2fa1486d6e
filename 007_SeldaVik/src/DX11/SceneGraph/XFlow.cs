/*
 * Delegates for creating typed shader pins from effect variables and for sub-object connection and
 * request callbacks.
 */
namespace SeldaVik.DX11.SceneGraph
{
    public delegate T ShaderPinCreateDelegate<T>(SharpDX.Direct3D11.EffectVariable variable);
    public delegate void SubObjectConnectionDelegate(object instance);
    public delegate bool SubObjectRequestDelegate(object instance);
}
