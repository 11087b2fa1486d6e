/*
 * Fills node metadata from a MetadataAttribute and the given builder, sets the patch type to
 * AutomatonPatch, and turns AlwaysRun off.
 */
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph.Model;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model;
using SeldaVik.Core;
using SeldaVik.Runtime;

namespace SeldaVik.Runtime.Graph
{
	public class AutomatonNodeMetadata : AbstractNodeMetadata
	{
		public void Initialize(
            INodeBuilder builder,
			MetadataAttribute attribute, 
			string suffix)
		{
			NodeBuilder		= builder;
			Name 			= attribute.Name;
			Category 		= attribute.Category;
			SubCategory 	= attribute.SubCategory;
			// The suffix is appended as is, so SystemName "Add" with suffix "_int" becomes
			// "Add_int"; the other attribute fields are copied unchanged.
			SystemName 		= attribute.SystemName+suffix;
			AlwaysRun 		= false;
			PatchType 		= typeof(AutomatonPatch);
			Help            = attribute.Help;
            Author          = attribute.Author;
		}

    }
}
