/*
 * Turns a compiled effect's texture variables into graph input pins and pushes their values into
 * the effect. RootTexturePin pairs one sink pin with one shader-resource variable.
 * RootTextureShaderCache rebuilds its fixed parameters and pins in BeforeUpdate. It then gathers
 * one RootTexturePin per Texture2D or Texture2DArray variable in ProcessVariable, and keeps the
 * semantic-tagged Texture2D variables in ProcessSemantic. OnApply copies every pin's texture into
 * its variable, while BindTextureSemantic lets the caller bind a texture to a named semantic such
 * as INITIAL or PREVIOUS.
 */
using SeldaVik.Core;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.Runtime.Graph;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System.Collections.Generic;

namespace SeldaVik.Core.Nodes
{
    public class RootTexturePin
    {
        private IDataSink<IDxTexture2D> pin;
        public IDataSink<IDxTexture2D> Pin
        {
            get { return pin; }
            set { pin = value; }
        }
        private EffectShaderResourceVariable variable;
        public EffectShaderResourceVariable Variable
        {
            get { return variable; }
            set { variable = value; }
        }

        /// <summary>
        /// Copies the pin's current texture view into the variable; a null pin value sets the
        /// variable to null, so a texture from an earlier evaluation does not stay bound.
        /// </summary>
        public void Apply()
        {
            if (Pin.Value != null)
            {
                Variable.SetResource(((IDxTexture2D)Pin.Value).ShaderView);
            }
            else
            {
                Variable.SetResource(null);
            }

        }
    }

    public class RootTextureShaderCache : ShaderParameterCache
    {
        /// <summary>
        /// One entry per texture variable found by ProcessVariable, applied in list order by
        /// OnApply.
        /// </summary>
        private List<RootTexturePin> textures = new List<RootTexturePin>();
        /// <summary>
        /// Texture2D variables that carry a semantic; BindTextureSemantic matches the requested
        /// semantic against these.
        /// </summary>
        private List<EffectShaderResourceVariable> texturesemantic = new List<EffectShaderResourceVariable>();

        private IDataSource<IDxTexture2D> outputtexture;
        public IDataSource<IDxTexture2D> OutputTexture
        {
            get { return outputtexture; }
            protected set { outputtexture = value; }
        }
        private IDataSink<IDxTexture2D> inputtexture;
        public IDataSink<IDxTexture2D> InputTexture
        {
            get { return inputtexture; }
            protected set { inputtexture = value; }
        }
        private INodeParameter<bool> enabled;
        public INodeParameter<bool> Enabled
        {
            get { return enabled; }
            protected set { enabled = value; }
        }
        private INodeParameter<int> defaultx;
        public INodeParameter<int> DefaultX
        {
            get { return defaultx; }
            protected set { defaultx = value; }
        }
        private INodeParameter<int> defaulty;
        public INodeParameter<int> DefaultY
        {
            get { return defaulty; }
            protected set { defaulty = value; }
        }
        private INodeParameter<bool> forcesres;
        public INodeParameter<bool> ForcesRes
        {
            get { return forcesres; }
            protected set { forcesres = value; }
        }


        private IRootPatchPinFactory pinfactory;
        public IRootPatchPinFactory PinFactory
        {
            get { return pinfactory; }
            set { pinfactory = value; }
        }

        protected override void BeforeUpdate(EffectInstance instance)
        {
            // Both lists are emptied first so that a recompile does not keep the previous effect's
            // variables alongside the new ones.
            textures.Clear();
            texturesemantic.Clear();

            // This resolution is used when there is no input texture or Force Res is on; it is
            // clamped to 1..10000 and starts at 256.
            DefaultX = container.CreateParameter<int>("Default X", 256).SetLimit<int>(1,10000);
            DefaultY = container.CreateParameter<int>("Default Y", 256).SetLimit<int>(1, 10000);
            ForcesRes = container.CreateParameter<bool>("Force Res", false);
          

            Enabled = ParameterPresetExtensionMethods.PresetEnabledToggle(container, true);
            InputTexture = PinFactory.CreateDataSink<IDxTexture2D>(new PropertyMetadata("Input"));
            OutputTexture = PinFactory.CreateDataSource<IDxTexture2D>(new PropertyMetadata("Output"));

            
        }

        protected override void ProcessSemantic(EffectVariable variable)
        {
            if (variable.TypeInfo.Description.TypeName == "Texture2D")
            {
                texturesemantic.Add(variable.AsShaderResource());
            }
        }

        protected override void ProcessVariable(EffectVariable variable, string type)
        {
            // Texture2DArray variables also get a pin, named after the variable, though the pin
            // type is IDxTexture2D.
            if (type == "Texture2D" || type == "Texture2DArray")
            {
                RootTexturePin cache = new RootTexturePin();
                cache.Variable = variable.AsShaderResource();
                cache.Pin = PinFactory.CreateDataSink<IDxTexture2D>(new PropertyMetadata(variable.Description.Name));
                textures.Add(cache);
            }
        }

        public void BindTextureSemantic(EffectInstance instance,string semantic ,IDxTexture2D resource)
        {
            // Every collected variable whose semantic matches triggers SetBySemantic, so with two
            // matching variables the same binding is set twice; no match leaves the effect
            // untouched.
            foreach (EffectShaderResourceVariable v in texturesemantic)
            {
                if (v.Description.Semantic == semantic)
                {
                    instance.SetBySemantic(semantic, ((IDxShaderResource)resource).ShaderView);
                }
            }
        }      

        protected override void OnApply()
        {
            foreach (var v in textures)
            {
                v.Apply();
            }
        }
    }
}
