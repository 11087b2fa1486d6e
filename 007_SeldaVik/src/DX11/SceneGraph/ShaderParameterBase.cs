/*
 * Generic base for shader parameters that pair a typed node parameter with a typed effect
 * variable. Subclasses cast the raw effect variable in SetVariable and push the value in Apply.
 * RawParameter exposes the same parameter without its generic type.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.DX11.SceneGraph
{
    public abstract class ShaderParameterBase<T,E> : IShaderParameter where T : INodeParameter where E:EffectVariable
    {
        private EffectInstance instance;
        private T parameter;
        private E variable;

        /// <summary>
        /// Only the interface-binding subclass reads this among the shown types, in its Apply()
        /// with no argument.
        /// </summary>
        public EffectInstance Instance
        {
            get { return instance; }
            set { instance = value; }
        }


        public abstract void SetVariable(EffectVariable variable);

        public abstract void Apply();
        public abstract void Apply(EffectInstance instance);

        public INodeParameter RawParameter
        {
            get { return Parameter; }
        }

        public T Parameter
        {
            get { return parameter; }
            set { parameter = value; }
        }
        
        /// <summary>
        /// The setter is protected, so only a subclass's SetVariable assigns it; it stays null
        /// until that runs.
        /// </summary>
        public E EffectVariable
        {
            get { return variable; }
            protected set { variable = value; }
        }
    }
}
