/*
 * Declares a struct of three scene rendering flags and a three-member tesselation mode enum.
 */
namespace SeldaVik.Graphics.Direct3D11.SceneRenderer {
public struct SceneRenderOptions {
	public bool EnableDepthPrepass;
	public bool PreferHdr;
	public bool UseLightTiles;
} 

public enum TesselationMode {
	Flat,
	Phong,
	PlaneNormal
}
}
