/*
 * Derives from NodeAttribute without adding members, so it keeps every setting and default.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core;
using SeldaVik.API;

namespace SeldaVik.Graph.Interface
{
    public class RootPatchNodeAttribute : NodeAttribute
    {
        public RootPatchNodeAttribute() : base()
        {

        }
    }
}
