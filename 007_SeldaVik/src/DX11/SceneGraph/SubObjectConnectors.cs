/*
 * Two plain holders that pair shadow-casting lights with view and projection matrices, one class
 * for directional lights and one for spot lights.
 */
namespace SeldaVik.DX11.SceneGraph
{
    /// <summary>
    /// Lights, Views and Projections are separate arrays, and nothing here checks that their
    /// lengths match.
    /// </summary>
    public class ShadowDirectionalLights
    {
        SeldaVik.Core.Graphics.Lights.DirectionalLight[] lights;
        SharpDX.Matrix[] views;
        SharpDX.Matrix[] projections;

        public SeldaVik.Core.Graphics.Lights.DirectionalLight[] Lights
        {
            get
            {
                return lights;
            }
            set
            {
                // Setters store the caller's array reference without copying, so later edits to
                // that array show through the getter.
                lights = value;
            }
        }


        public SharpDX.Matrix[] Views
        {
            get
            {
                return views;
            }
            set
            {
                views = value;
            }
        }


        public SharpDX.Matrix[] Projections
        {
            get
            {
                return projections;
            }
            set
            {
                projections = value;
            }
        }


    }



    /// <summary>
    /// Same layout as ShadowDirectionalLights, holding SpotLight entries instead.
    /// </summary>
    public class ShadowSpotLights
    {
        SeldaVik.Core.Graphics.Lights.SpotLight[] lights;
        SharpDX.Matrix[] views;
        SharpDX.Matrix[] projections;

        public SeldaVik.Core.Graphics.Lights.SpotLight[] Lights
        {
            get
            {
                return lights;
            }
            set
            {
                lights = value;
            }
        }


        public SharpDX.Matrix[] Views
        {
            get
            {
                return views;
            }
            set
            {
                views = value;
            }
        }


        public SharpDX.Matrix[] Projections
        {
            get
            {
                return projections;
            }
            set
            {
                projections = value;
            }
        }


    }

}
