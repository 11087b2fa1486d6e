/*
 * Compares the eight features of a vertex source's options with a pixel material's, one Match call
 * per feature. Each call writes that feature's on/off flag into the result and can clear the
 * shared found flag.
 */
namespace SeldaVik.Core.Graphics.RenderPipeline
{
    public static class RenderPipelineUtilities
    {
        /// <summary>
        /// Matches what a vertex source gives against what a pixel material asks for. Fails when
        /// one side requires a feature that the other disables; a feature is on when neither side
        /// disables it.
        /// </summary>
        public static bool TryMatchPipeline(ref this VertexSourceOptions vertexSourceOptions,
            ref PixelMaterialOptions pixelMaterialOptions, out VertexSourceResult result)
        {
            // found starts true and only Match can clear it, so one conflict fails the whole
            // match, yet every later feature is still filled in.
            bool found = true;
            result = new VertexSourceResult();
            result.ObjectPosition = Match(vertexSourceOptions.ObjectPosition, pixelMaterialOptions.ObjectPosition, ref found);
            result.WorldPosition = Match(vertexSourceOptions.WorldPosition, pixelMaterialOptions.WorldPosition, ref found);
            result.NormalVector = Match(vertexSourceOptions.NormalVector, pixelMaterialOptions.NormalVector, ref found);
            result.TextureCoordinates = Match(vertexSourceOptions.TextureCoordinates, pixelMaterialOptions.TextureCoordinates, ref found);
            result.TangentSpace = Match(vertexSourceOptions.TangentSpace, pixelMaterialOptions.TangentSpace, ref found);
            result.VertexColor = Match(vertexSourceOptions.VertexColor, pixelMaterialOptions.VertexColor, ref found);
            result.ObjectId = Match(vertexSourceOptions.ObjectId, pixelMaterialOptions.ObjectId, ref found);
            result.MaterialId = Match(vertexSourceOptions.MaterialId, pixelMaterialOptions.MaterialId, ref found);
            return found;
        }

        private static bool Match(FeatureRequirement source, FeatureRequirement material, ref bool found)
        {
            // Only a Required side meeting a Disabled side counts as a conflict; for example,
            // source Required with material Disabled clears found.
            if ((source == FeatureRequirement.Required && material == FeatureRequirement.Disabled)
                || (material == FeatureRequirement.Required && source == FeatureRequirement.Disabled))
            {
                found = false;
            }
            // The feature is on only when neither side disables it, so a feature in conflict comes
            // back off.
            return source != FeatureRequirement.Disabled && material != FeatureRequirement.Disabled;
        }
    }
}
