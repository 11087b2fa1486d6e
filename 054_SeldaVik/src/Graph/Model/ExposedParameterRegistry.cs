/*
 * Keeps a list of exposed parameters and forwards each change to the patch. Exposing a parameter
 * that is already listed is ignored. Every forwarded exposure passes CommandSource.FromFile,
 * whatever fromfile says, and unexposing calls the patch for each listed parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.API;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Model
{
    public class ExposedParameterRegistry
    {
		private readonly AutomatonPatch patch;

		private List<INodeParameter> exposedParameters = new List<INodeParameter>();

		public ExposedParameterRegistry(AutomatonPatch patch)
		{
			if (patch == null)
                throw new ArgumentNullException("patch");

            this.patch = patch;
		}

		public void ExposeParameter(INode n, INodeParameter parameter, bool fromfile)
		{
			if (!exposedParameters.Contains(parameter))
			{
				exposedParameters.Add(parameter);
				patch.ExposeParameter(Runtime.CommandSource.FromFile, n, parameter, fromfile);
			}
		}

		public bool IsExposed(INodeParameter parameter)
		{
			// A null parameter counts as not exposed.
			return parameter != null && exposedParameters.Contains(parameter);
		}

		public void UnexposeAll()
		{
			foreach (var prm in exposedParameters)
			{
				patch.UnExposeParameter(prm);
			}

			exposedParameters.Clear();
		}

		public void UnexposeParameter(INodeParameter p)
		{
			if (IsExposed(p))
			{
				exposedParameters.Remove(p);
				patch.UnExposeParameter(p);
			}
		}
	}
}
