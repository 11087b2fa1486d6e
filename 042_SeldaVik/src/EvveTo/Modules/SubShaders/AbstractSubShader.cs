/*
 * Loads a subshader's HLSL code by its name and copies its property bag into a compiled effect.
 * Initialize fetches the code from the shader manager under ShaderName, then raises WantRecompile
 * so the host can rebuild with it. Apply reads each public property of the bag by reflection and
 * sets the effect variable named ShaderName_Property from it.
 */
using System;
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D;

namespace EvveTo.Modules.SubShaders
{
    /// <summary>
    /// A subshader read from subshaders\&lt;ShaderName&gt;.fxh: its function has the shader's name,
    /// and each property of the bag is the variable &lt;ShaderName&gt;_&lt;Property&gt;.
    /// </summary>
    public abstract class AbstractSubShader<TProperties> : ISubShader<TProperties>
        where TProperties : new()
    {
        protected AbstractSubShader()
        {
            this.Properties = new TProperties();
            // The setter is private, so Defines stays this empty array for every subclass, never
            // null.
            this.Defines = new ShaderMacro[0];
        }

        public TProperties Properties { get; private set; }

        public abstract eSubShaderObjectType SubShaderType { get; }

        protected abstract string ShaderName { get; }

        public string FunctionName
        {
            get { return this.ShaderName; }
        }

        public string BaseCode { get; private set; }

        public ShaderMacro[] Defines { get; private set; }

        public Action UpdateProperties { get; set; }

        public event EventHandler WantRecompile;

        public void Initialize(RenderDevice device, SeldaVik.DX11.ShaderManager shaderManager)
        {
            this.BaseCode = shaderManager.GetSubShaderCode(this.ShaderName);
            // Only subscribers present at this moment hear it; a host that subscribes after
            // Initialize gets no recompile request from here.
            if (this.WantRecompile != null)
            {
                this.WantRecompile(this, new EventArgs());
            }
        }

        /// <summary>
        /// A texture not set unbinds its variable.
        /// </summary>
        public void Apply(EffectInstance instance)
        {
            foreach (var property in typeof(TProperties).GetProperties())
            {
                // For Attractor this gives Attractor_Position, Attractor_Radius and
                // Attractor_Strength; the effect must declare these exact names.
                string name = this.ShaderName + "_" + property.Name;
                object value = property.GetValue(this.Properties);

                // Resources are matched by declared type, not by value, so a null texture still
                // takes this branch and unbinds the variable with a null view.
                if (typeof(IDxShaderResource).IsAssignableFrom(property.PropertyType))
                {
                    var resource = (IDxShaderResource)value;
                    instance.SetByName(name, resource != null ? resource.ShaderView : null);
                }
                else if (value is float)
                {
                    // The remaining branches test the boxed value, so a property of any type other
                    // than float, int, Vector2 or Vector3 is not set at all.
                    instance.SetByName(name, (float)value);
                }
                else if (value is int)
                {
                    instance.SetByName(name, (int)value);
                }
                else if (value is Vector2)
                {
                    instance.SetByName(name, (Vector2)value);
                }
                else if (value is Vector3)
                {
                    instance.SetByName(name, (Vector3)value);
                }
            }
        }
    }
}
