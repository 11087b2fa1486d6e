using SeldaVik.Graphics;
using Xunit;

namespace SeldaVik.Tests.Graphics
{
    /// <summary>
    /// Job 14: the attribute rules a geometry answers HasAttribute from, under the names the
    /// Direct3D 11 geometries give the presets.
    /// </summary>
    public class VertexLayoutPresetTests
    {
        [Fact]
        public void ObjectIdPresetsCarryTheirIdAndOnlyTheNormalOneHasNormals()
        {
            Assert.True(VertexLayoutPreset.PositionObjectId.HasObjectId());
            Assert.False(VertexLayoutPreset.PositionObjectId.HasNormals());
            Assert.True(VertexLayoutPreset.Skinned.HasObjectId());
            Assert.True(VertexLayoutPreset.Skinned.HasNormals());
            Assert.False(VertexLayoutPreset.Skinned.HasTexcoords());
            Assert.False(VertexLayoutPreset.Standard.HasObjectId());
        }

        [Fact]
        public void FullscreenTriangleHasNoPositionAndTexcoordPresetNoNormals()
        {
            Assert.False(VertexLayoutPreset.FullscreenTriangle.HasPosition());
            Assert.True(VertexLayoutPreset.PositionTexcoord.HasTexcoords());
            Assert.False(VertexLayoutPreset.PositionTexcoord.HasNormals());
        }
    }
}
