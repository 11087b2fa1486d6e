/*
 * Keeps an ordered list of vertex attribute properties, filled once from the constructor arguments
 * and exposed read-only.
 */
namespace SeldaVik.Core.Graphics
{
    using System.Collections.Generic;

    public class VertexAttributeProperties
    {
        /// <summary>
        /// Callers get a read-only view of the same list, so they cannot add or remove entries
        /// through it.
        /// </summary>
        public IReadOnlyList<VertexAttributeProperty> Attributes => this.attributes;

        private List<VertexAttributeProperty> attributes = new List<VertexAttributeProperty>();

        public VertexAttributeProperties(params VertexAttributeProperty[] initialAttributes)
        {
            // Adds the arguments in the order given.
            for (int i = 0; i < initialAttributes.Length; i++)
            {
                this.attributes.Add(initialAttributes[i]);
            }
        }
    }
}
