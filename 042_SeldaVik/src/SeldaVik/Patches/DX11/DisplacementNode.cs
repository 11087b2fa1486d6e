/*
 * Displacement-map sub-shader node that takes a 2D texture from a connected resource object.
 * Connection events keep the resource field in step with the link, and the UpdateProperties
 * delegate reads it whenever the sub-shader refreshes its values.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using EvveTo.Modules.SubShaders;
using SeldaVik.DX11;
using SeldaVik;
using EvveTo;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Core.DX11;
using FeralTic.DX11;

namespace SeldaVik.Patches.DX11 {
    [SceneGraphNode(Name = "DisplacementMap", Category = "SubShaders", SubCategory = "Displacers", SystemName = "flt.dx11.sg.subshader.dmap")]
    public class DisplacementNode : AbstractSubShaderObject<DisplacementMap> {
        /// <summary>
        /// Null while no resource object is connected.
        /// </summary>
        IResourceObject resource;

        protected override void Initialize() {
            subShader = new DisplacementMap();
            container.AddHandler<IResourceObject>(false);

            container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);

            // Passes null as the property filter, where the other nodes pass EvveToAllowProperty.
            container.RegisterProperties<DisplacementMap.PropertyBag>(subShader.Properties, null, pi => pi.EvveToName());
            subShader.UpdateProperties = () => {
                var properties = subShader.Properties;

                if (resource != null) {
                    // The resource is updated with a null parent and null settings before its
                    // texture is read; a resource that is not a 2D texture yields null.
                    resource.Update(null, null);
                    properties.Texture = resource.Resource as IDxTexture2D;
                } else {
                    properties.Texture = null;
                }
            };
        }

        void Sink_SubObjectConnected(object instance) {
            if (instance is IResourceObject)
            {
                resource = instance as IResourceObject;
            }
        }

        void Sink_SubObjectDisconnected(object instance) {
            if (instance is IResourceObject)
            {
                resource = null;
            }
        }
    }
}
