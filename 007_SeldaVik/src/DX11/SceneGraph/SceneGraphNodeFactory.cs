/*
 * Creates SceneGraphNodeContainers through a supplied delegate that receives the scene manager,
 * then sets each container up in one of two ways. The metadata overload builds a
 * SceneGraphPinFactory for the node and passes it, together with creation arguments, to Construct.
 * The type overload leaves it to Initialize to create the pin factory and to create the node type
 * by reflection. Both overloads set the title last, after setup.
 */
using System;
using SharpDX.Direct3D11;
using FeralTic.DX11.Resources;
using SharpDX.DXGI;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Graph.Interface;
using SeldaVik.API.Graph;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Model;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.DX11.SceneGraph
{
    public class SceneGraphNodeFactory
    {
        private Func<ISceneManager, SceneGraphNodeContainer> containerFactory;
        public Func<ISceneManager, SceneGraphNodeContainer> Factory { get { return containerFactory; } }

        public SceneGraphNodeFactory(Func<ISceneManager, SceneGraphNodeContainer> containerFactory)
        {
            this.containerFactory = containerFactory;
        }
        public SceneGraphNodeContainer CreateContainer(ISceneManager SceneManager, Node node, API.IFlareContext context,
            INodeMetadata metadata, string name)
        {
            SceneGraphNodeContainer container = containerFactory(SceneManager);
            var pinfactory = new SceneGraphPinFactory();
            pinfactory.SetNode(node);
            // Here the pin factory is supplied from outside instead of being made by the
            // container's CreatePinFactory.
            container.Construct(node.Id, pinfactory, context, new NodeInstanceCreationArguments(metadata));
            container.SetTitle(name);
            return container;
        }

        public SceneGraphNodeContainer CreateContainer(ISceneManager SceneManager, Node node, IFlareContext context,
                    Type nodeType, string name)
        {
            SceneGraphNodeContainer container = containerFactory(SceneManager);
            container.Initialize(node, context, nodeType);
            container.SetTitle(name);
            return container;
        }

    }

}
