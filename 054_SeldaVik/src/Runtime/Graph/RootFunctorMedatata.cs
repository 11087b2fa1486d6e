/*
 * Node metadata for a root functor node. It adds to NodeMetadata the method to wrap, a Head flag,
 * a state type and a flag for instance calls. Both constructors only forward to the base class, so
 * these public fields must be set after construction.
 */
using System;
using System.Reflection;
using System.Linq.Expressions;

using SharpDX;
using SeldaVik.Core.Reflection;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;
using SeldaVik.API.Graph;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Runtime.Graph
{
    public class RootFunctorMedatata : NodeMetadata
    {
        public RootFunctorMedatata(MetadataAttribute attribute, Type patchType, INodeBuilder nodeBuilder, bool alwaysRun, string systemName) 
            : base(attribute, patchType, nodeBuilder, alwaysRun, systemName)
        {
        }

        public RootFunctorMedatata(MetadataAttribute attribute, Type patchType, INodeBuilder nodeBuilder, bool alwaysRun, string systemName, string subcategory)
            : base(attribute, patchType, nodeBuilder, alwaysRun, systemName, subcategory)
        {
        }

        public MethodInfo MethodInfo;
        public bool Head;
        public Type StateType;
        public bool instanceCall  = false;
    }
}
