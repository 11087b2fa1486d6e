/*
 * Holds the descriptive data of one node type (display name, category and subcategory, system
 * name, author, tags, header key, help text, list visibility and the always-run flag) together
 * with the patch type and the builder that makes it. Four constructors fill it. The two that take
 * a MetadataAttribute get the system name and always-run flag from arguments, and their tags and
 * generic constraints start empty. The two that take a NodeAttribute read every value from the
 * attribute. All fields are readonly and the constraints setter is private, so an instance never
 * changes after construction.
 */
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using System;
using System.Collections.Generic;

namespace SeldaVik.API.Graph
{
    public class NodeMetadata : INodeMetadata
    {
        private readonly string name;
        private readonly string category;
        private readonly string subCategory;
        private readonly string systemName;
        private readonly string author;
        private readonly string[] tags;
        private readonly Type patchType;
        private readonly INodeBuilder nodeBuilder;
        private readonly bool showInList;
        private readonly string headerKey;
        private readonly string help;
        private readonly bool alwaysRun;

        /// <summary>
        /// Every constructor throws ArgumentNullException when the attribute's SystemName is null
        /// or empty. Here the check is made on the attribute, but the stored system name is the
        /// systemName argument, which is not itself checked. The subcategory comes from the
        /// attribute.
        /// </summary>
        public NodeMetadata(MetadataAttribute attribute, Type patchType, INodeBuilder nodeBuilder,bool alwaysRun,string systemName)
        {
            if (string.IsNullOrEmpty(attribute.SystemName)) throw new ArgumentNullException("attribute", "System name is null or empty");

            this.name = attribute.Name;
            this.category = attribute.Category;
            this.subCategory = attribute.SubCategory;
            this.systemName = systemName;
            this.author = attribute.Author;
            this.showInList = attribute.ShowInList;
            this.patchType = patchType;
            this.nodeBuilder = nodeBuilder;
            GenericTypeConstraints = new IGenericConstraint[0];
            headerKey = attribute.HeaderKey;
            tags = new string[0];
            help = attribute.Help;
            this.alwaysRun = alwaysRun;

        }

        /// <summary>
        /// Same as the constructor above, except that the subcategory comes from the subcategory
        /// argument instead of the attribute. An attribute with an empty SystemName still throws
        /// before any field is set.
        /// </summary>
        public NodeMetadata(MetadataAttribute attribute, Type patchType, INodeBuilder nodeBuilder, bool alwaysRun,string systemName, string subcategory)

        {
            if (string.IsNullOrEmpty(attribute.SystemName)) throw new ArgumentNullException("attribute", "System name is null or empty");

            this.name = attribute.Name;
            this.category = attribute.Category;
            this.subCategory = subcategory;
            this.systemName = systemName;
            this.author = attribute.Author;
            this.showInList = attribute.ShowInList;
            this.patchType = patchType;
            this.nodeBuilder = nodeBuilder;
            GenericTypeConstraints = new IGenericConstraint[0];
            headerKey = attribute.HeaderKey;
            tags = new string[0];
            help = attribute.Help;
            this.alwaysRun = alwaysRun;

        }

        /// <summary>
        /// Takes every value from the NodeAttribute, including tags, Header (stored as HeaderKey)
        /// and AlwaysRun. The typeConstraints sequence is stored as the same reference that was
        /// passed in.
        /// </summary>
        public NodeMetadata(NodeAttribute attribute, Type patchType, INodeBuilder nodeBuilder, IEnumerable<IGenericConstraint> typeConstraints)
        {
            if (string.IsNullOrEmpty(attribute.SystemName)) throw new ArgumentNullException("attribute", "System name is null or empty");

            this.name = attribute.Name;
            this.category = attribute.Category;
            this.subCategory = attribute.SubCategory;
            this.systemName = attribute.SystemName;
            this.author = attribute.Author;
            this.showInList = attribute.ShowInList;
            this.patchType = patchType;
            this.nodeBuilder = nodeBuilder;
            this.GenericTypeConstraints = typeConstraints;
            headerKey = attribute.Header;
            tags = attribute.Tags;
            help = attribute.Help;
            this.alwaysRun = attribute.AlwaysRun;
           
        }

        /// <summary>
        /// Delegates to the constructor above with an empty constraint array, so
        /// GenericTypeConstraints is never null for nodes built this way.
        /// </summary>
        public NodeMetadata(NodeAttribute attribute,Type patchType,INodeBuilder nodeBuilder ): this(attribute,patchType,nodeBuilder,new IGenericConstraint[0])
        {

        }
   
        public string HeaderKey
        {
            get
            {
                return headerKey;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public string Category
        {
            get
            {
                return category;
            }
        }

        public string SubCategory
        {
            get
            {
                return subCategory;
            }
        }

        public string SystemName
        {
            get
            {
                return systemName;
            }
        }

        public string Author
        {
            get
            {
                return author;
            }
        }

        public string[] Tags
        {
            get
            {
                return tags;
            }
        }


        public Type PatchType
        {
            get
            {
                return patchType;
            }
        }

        public INodeBuilder NodeBuilder
        {
            get
            {
                return nodeBuilder;
            }
        }

        public bool ShowInList
        {
            get
            {
                return showInList;
            }
        }

        public string Help => help;

        public bool AlwaysRun => alwaysRun;

        /// <summary>
        /// Assigned only in constructors. The MetadataAttribute constructors and the three-argument
        /// NodeAttribute constructor set it to an empty array.
        /// </summary>
        public IEnumerable<IGenericConstraint> GenericTypeConstraints
        {
            get;
            private set;
        }
    }
}
