/*
 * Holds a ShadowMapSettings object and registers its filter, filter width, bias and shadow map
 * width as properties on the container. The same instance is returned through
 * IShadowSettingsObject, so consumers see whatever values those registered properties currently
 * hold.
 */
using EvveTo.PostProcessing.Lights;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Runtime;

namespace SeldaVik.DX11.SceneGraph.Nodes {
    [SceneGraphNode(Name = "ShadowSettings", Category = "Resources", SystemName = "flt.dx11.scene.resources.shadowsettings")]
    public class ShadowSettingsNode : ISceneGraphNodeInstance, IShadowSettingsObject {
        ShadowMapSettings settings;

        protected ISceneGraphNodeContainer Container { get; private set; }
        public void AssignContainer(ISceneGraphNodeContainer container) {
            // A new settings object is made on each AssignContainer call, and the registrations
            // below point at it.
            settings = new ShadowMapSettings();
            Container = container;
            Container.BindInterface<IShadowSettingsObject>(this);
            // Only these four members are registered; any other member of ShadowMapSettings keeps
            // its default value here.
            Container.RegisterProperty<ShadowFilter>(settings, () => settings.Filter);
            Container.RegisterProperty<float>(settings, () => settings.FilterWidth);
            Container.RegisterProperty<float>(settings, () => settings.Bias);
            Container.RegisterProperty<int>(settings, () => settings.ShadowMapWidth);
        }


        public void Dispose() {
        }

        #region IShadowSettingsObject Members

        public ShadowMapSettings ShadowsSettings {
            get { return settings; }
        }

        #endregion
    }
}
