/*
 * Keeps the graphics device and a LinearDepthCOCShaders collection, both set once in the
 * constructor from its arguments.
 */
namespace SeldaVik.Graphics.Direct3D11.SceneRenderer {
public class LinearDepthCocBuilder {
	Direct3D11GraphicsDevice graphicsDevice;
	LinearDepthCOCShaders shaders;

	public LinearDepthCocBuilder (
		Direct3D11GraphicsDevice graphicsDevice,
		ShaderCollectionFactory shaderCollectionFactory)
	{
		this.graphicsDevice = graphicsDevice;

		// The factory receives a delegate rather than a built instance, so the factory decides
		// when LinearDepthCOCShaders is constructed; the lambda captures the device parameter.
		shaders = shaderCollectionFactory.CreateShaderCollection(() => new LinearDepthCOCShaders(graphicsDevice));
	}

	public void Build_SOA (
		Texture2dReadView depthTexture,
		FrameBuffer linearDepthOutput,
		FrameBuffer cocOutput)
	{
	}
}
}
