/*
 * Two upcast nodes built on BaseUpcastNode forward to the handler's interface: each returns that
 * interface's Resource, or null when no interface is present, and passes Update calls through to
 * it. Their Bind overrides register the extra interface each node offers, and the indexable node
 * also registers its Index property with the container.
 */
using System;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using FeralTic.DX11.Resources;


namespace SeldaVik.Nodes.DX11.SceneGraph.Resources.Upcasts
{
    [SceneGraphNode(Name="Indexable",Category="Resources",SubCategory="Upcast",SystemName="flt.dx11.sg.res.indexabmeresource")]
    public class IndexableUpcastNode : BaseUpcastNode, IIndexableTextureObject, IResourceObject
    {
        #region IIndexableTextureObject Members

        /// <summary>
        /// Registered with the container in Bind; no other shown code reads it.
        /// </summary>
        public int Index { get; set; }

        #endregion

        #region IResourceObject Members

        public FeralTic.DX11.IDxShaderResource Resource
        {
            get
            {
                // Null when no interface is assigned, so callers must handle a missing resource.
                return  this.handler.Interface != null ? this.handler.Interface.Resource : null;

            }
        }

        #endregion

        #region ISceneGraphNodeInstance Members

        public void Update(SeldaVik.DX11.Interfaces.IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            // While no interface is assigned, Update is skipped rather than failing.
            if (handler.Interface != null)
            {
                handler.Interface.Update(parent, settings);
            }
        }

        protected override void Bind(ISceneGraphNodeContainer container)
        {
            container.RegisterProperty<int>(this, () => Index);
            container.BindInterface<IIndexableTextureObject>(this);
        }
        #endregion
    }

    [SceneGraphNode(Name="IrradianceMap",Category="Resources",SubCategory="Upcast",SystemName="flt.dx11.sg.res.upcastirradiance")]
    public class IrradianceMapNode : BaseUpcastNode, IIrradianceMapObject, IResourceObject
    {
        #region IResourceObject Members

        public FeralTic.DX11.IDxShaderResource Resource
        {
            get 
            {
                return this.handler.Interface != null ? this.handler.Interface.Resource : null;
            }
        }

        #endregion

        #region ISceneGraphNodeInstance Members

        public void Update(SeldaVik.DX11.Interfaces.IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            if (handler.Interface != null)
            {
                handler.Interface.Update(parent, settings);
            }
        }

        protected override void Bind(ISceneGraphNodeContainer container)
        {
            // Unlike the indexable node, this node registers no property here.
            container.BindInterface<IIrradianceMapObject>(this);
        }
        #endregion
    }
}
