/*
 * Names one render action and marks whether it is a group. The Group and Command factories set
 * IsGroup to true or false, which RenderAll uses to run an action at once inside a group or queue
 * it as a command.
 */
namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    public struct RenderLayerItem
    {
        public string Name;
        public bool IsGroup;
        public System.Action<RenderLayerContext> RenderAction;

        public static RenderLayerItem Group(string name, System.Action<RenderLayerContext> renderAction)
        {
            return new RenderLayerItem() { Name = name, IsGroup = true, RenderAction = renderAction };
        }

        public static RenderLayerItem Command(string name, System.Action<RenderLayerContext> renderAction)
        {
            return new RenderLayerItem() { Name = name, IsGroup = false, RenderAction = renderAction };
        }
    }
}
