/*
 * Checks that the chain passes over a post-processing node that is switched off, so the chain's
 * last target stays the input. A stub post processor locks a target of its input's size from the
 * device pool, and a stub renderer instance owns the PostProcessorSettings and binds it to its
 * container. The host and post nodes share one scene manager and are linked from the post's
 * sub-object source to the host's sink before the chain is prepared and applied.
 */
using System.Linq;
using EvveTo.PostProcessing;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Tests.Effects;
using SharpDX.DXGI;
using Xunit;

namespace SeldaVik.Tests.SceneGraph
{
    public class PostProcessorNodeTests
    {
        // A post-processing unit that hands back a target of its input's size.
        public class RecordingPost : PostProcessorBase<RecordingPost.Settings>
        {
            public class Settings { }

            [TextureImport(TextureImportAttribute.Usage.Input)]
            public IDxTexture2D InputTexture { get; set; }

            /// <summary>
            /// Nothing to load, since this stub uses no effect.
            /// </summary>
            protected override void OnLoad() { }

            public override DX11RenderTarget2D Process(RenderContext context)
            {
                // Locks a pooled target with the input's width, height and format; getting it back
                // would show the unit ran.
                return Device.ResourcePool.LockRenderTarget(InputTexture.Width, InputTexture.Height, InputTexture.Format, false, 1).Element;
            }
        }

        public class RecordingPostNode : PostProcessorNode<RecordingPost, RecordingPost.Settings> { }

        // The renderer side: the post-processing chain linked into it.
        public class PostHost : ISceneGraphNodeInstance
        {
            public readonly PostProcessorSettings Post = new PostProcessorSettings();
            /// <summary>
            /// The chain is bound when the container assigns itself, so it exists as soon as the
            /// host is initialized.
            /// </summary>
            public void AssignContainer(ISceneGraphNodeContainer container) { Post.Initialize(container); }
            public void Dispose() { }
        }

        [Fact]
        public void ADisabledPostNodeIsSkipped()
        {
            ProgramDataFolder.Use();
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
            {
                var context = new RenderContext(device);
                // One scene manager, with a basic child processor and a loader that loads
                // resources at once, is shared by both containers.
                var manager = new SceneManagerAggregate(new BasicChildProcessor(), new ImmediateResourceLoader(device, context));
                var settings = new SceneGraphSettings(device) { RenderContext = context };

                var hostNode = new Node(new NodeCreationArgs("Renderer", 0, 0));
                var hostContainer = new SceneGraphNodeContainer(manager, device, context);
                hostContainer.Initialize(hostNode, null, typeof(PostHost));
                var post = ((PostHost)hostContainer.Instance).Post;

                var postNode = new Node(new NodeCreationArgs("Post", 100, 0));
                var postContainer = new SceneGraphNodeContainer(manager, device, context);
                postContainer.Initialize(postNode, null, typeof(RecordingPostNode));

                // Links the post node's source into the host's sink, so the post node is what the
                // host's chain holds.
                new SceneGraphPatch().AddLink(this,
                    postNode.Pins.OfType<DataPin>().Single(p => p.Instance is ISubObjectSourcePin),
                    hostNode.Pins.OfType<DataPin>().Single(p => p.Instance is SubObjectSinkPin));

                // An 8 by 4 target from the same pool serves as the image to process.
                var initial = device.ResourcePool.LockRenderTarget(8, 4, Format.R8G8B8A8_UNorm, false, 1).Element;
                SceneGraphNodes.Set(postContainer, "Enabled", false);
                // Enabled is already false when the chain is prepared; depth is passed as null.
                post.Prepare(settings, initial, null);
                post.Apply();

                // The same instance comes back, so the disabled unit produced no target.
                Assert.Same(initial, post.LastTarget);
            }
        }
    }
}
