/*
 * Wraps face modifiers so they can be switched on and off, repeated and chained.
 * FaceModifierHostWithParents builds a FaceModifierHost from a shader path and forwards the title
 * and function setters to it. FaceModifierWithParents does the same for a FaceModifier, whose
 * compute shader is passed in on each call. Both Apply methods copy their Settings onto the
 * context, run the host a set number of times on that same context, and then run the parent
 * modifiers.
 */
using SharpDX;
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Collections;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public static class TrianglePredicateFunctionExtensions
	{
		/// <summary>
		/// Null-safe accessor: a null predicate gives null instead of throwing.
		/// </summary>
		public static PredicateFunction GetPredicate(this TrianglePredicateFunction predicate)
		{
			if (predicate == null)
				return null;

			return predicate.PredicateFunction;
		}
	}

	public class FaceModifierHostWithParents : IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		IShaderPartsAssembler partsAssembler;
		FaceModifierHost faceHost;

		/// <summary>
		/// Number of times the host runs per Apply. A value of 0 or less skips the host, but the
		/// parent modifiers still run.
		/// </summary>
		public int IterationCount = 1;
		public bool Enabled = false;

		public string Title { set { faceHost.Title = value; } }

		public PredicateFunction Predicate { set { faceHost.Predicate = value; } }
		public DisplaceFunction DisplaceFunction { set { faceHost.DisplaceFunction = value; } }
		public OperatorFunction OperatorFunction { set { faceHost.OperatorFunction = value; } }

		public PointSelectorFunction PointSelector { set { faceHost.PointSelector = value; } }
		public DirectionFunction Direction { set { faceHost.DirectionFunction = value; } }

		public System.Action<GeometryModifierContext> additionalTask;

		public Spread<GeometryModifierDelegate> parentModifiers;
		public GeometryModifierContext.ModifierSettings Settings;

		public FaceModifierHost Host { get { return faceHost; } }

		/// <summary>
		/// Only graphicsDevice is checked for null. The other arguments go straight to the
		/// FaceModifierHost built here, which uses the "CS" entry point of hostPath.
		/// </summary>
		public FaceModifierHostWithParents(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler,
				IUniqueIdProvider uniqueIdProvider, string hostPath, bool hasUvSupport = false)
		{
			if (graphicsDevice is null)
				throw new ArgumentNullException(nameof(graphicsDevice));

			this.graphicsDevice = graphicsDevice;
			this.partsAssembler = partsAssembler;
			this.faceHost = new FaceModifierHost(this.graphicsDevice, partsAssembler, 
				uniqueIdProvider, new ShaderDescriptor(hostPath, ShaderByteCodeType.ComputeShader, "CS"), hasUvSupport);
		}

        public void Apply(GeometryModifierContext modifierContext)
        {
			if (!Enabled)
				return;

			// Settings replaces whatever the context held, so the extra task, the host and the
			// parents all see this modifier's settings.
			modifierContext.Settings = Settings;

			// The extra task runs after Settings is assigned and before the first host pass.
			if (additionalTask != null)
				additionalTask.Invoke(modifierContext);

			// With IterationCount 3, the host runs three times in a row on the same context.
			for (int i = 0; i < IterationCount; i++)
				faceHost.Apply(modifierContext);

			// Parent modifiers run once, after all the iterations.
			parentModifiers.ApplyAll(modifierContext);
		}

        public void Dispose()
        {
			// Releases only the host built in the constructor.
			SafeDispose(ref faceHost);
        }
    }

	public class FaceModifierWithParents
	{
		Direct3D11GraphicsDevice graphicsDevice;
		FaceModifier faceHost;

		public string Title = "";
		public int ItrationCount = 1;
		public bool Enabled = false;

		public FaceModifier Host { get { return faceHost; } }

		public Spread<GeometryModifierDelegate> parentModifiers;
		public GeometryModifierContext.ModifierSettings Settings;

		public FaceModifierWithParents(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice is null)
				throw new ArgumentNullException(nameof(graphicsDevice));

			this.graphicsDevice = graphicsDevice;
			this.faceHost = new FaceModifier(graphicsDevice);
		}

        public void Apply(GeometryModifierContext modifierContext, ComputeShaderResource computeShader)
        {
			if (!Enabled)
				return;

			
			modifierContext.Settings = Settings;
			
			// The same compute shader is passed unchanged to every pass. ItrationCount 2 gives two
			// passes, and a value of 0 or less gives none.
			for (int i = 0; i < ItrationCount; i++)
				faceHost.Apply(modifierContext, computeShader);	

			parentModifiers.ApplyAll(modifierContext);
		}
    }
}
