/*
 * Lets modifier delegates run compute passes over one GpuGeometryDataStore. ApplyAll calls each
 * delegate in list order with the same context. Every dispatch method follows one sequence: upload
 * the current settings into a dynamic constant buffer, reset and fill the store's bindings, attach
 * them to the graphics context, dispatch, then detach. Settings assigned between dispatches take
 * effect only at the next dispatch.
 */
using SharpDX;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public static class GeometryModifierContextExtensionMethods
    {
        /// <summary>
        /// Invokes all geometry modifiers against the input context.
        /// </summary>
        /// <param name="geometryModifiers">Modifier list (ignored if null)</param>
        /// <param name="modifierContext">Input context</param>
        public static void ApplyAll(this Spread<GeometryModifierDelegate> geometryModifiers, GeometryModifierContext modifierContext)
        {
            if (geometryModifiers == null)
            {
                return;
            }

            for (int i = 0; i < geometryModifiers.Count; i++)
            {
                // Null entries are skipped, so a gap in the list is not an error.
                if (geometryModifiers[i] != null)
                {
                    geometryModifiers[i].Invoke(modifierContext);
                }
            }
        }
    }

    /// <summary>
    /// Context class that is passed on to user-land when invoking geometry modifier code.
    /// </summary>
    public sealed class GeometryModifierContext : System.IDisposable
    {
        public GpuGeometryDataStore geometryData;
        public Direct3D11GraphicsContext GraphicsContext => graphicsContext;
        private Direct3D11GraphicsContext graphicsContext;
        private DynamicConstantBuffer settingsBuffer;
        /// <summary>
        /// Holds a zero-initialized struct until Settings is assigned, so FixedDisplacementStrength
        /// starts at (0,0,0), not the Vector3.One of ModifierSettings.Default.
        /// </summary>
        private ModifierSettings settings;

        public GeometryModifierContext(Direct3D11GraphicsDevice graphicsDevice, GpuGeometryDataStore geometryData, Direct3D11GraphicsContext graphicsContext)
        {
            this.geometryData = geometryData;
            this.graphicsContext = graphicsContext;
            settingsBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<ModifierSettings>();
        }

        /// <summary>
        /// Write-only; the copy stored here reaches the GPU only when a dispatch method writes it.
        /// </summary>
        public ModifierSettings Settings
        {
            set
            {
                this.settings = value;
            }
        }

        /// <summary>
        /// weightChannelIndex matters only on the read-only branch; the read-write branch takes no
        /// weight channel.
        /// </summary>
        public void DispatchPerVertex(bool vertexReadonly, int? weightChannelIndex)
        {
            // initialize the shader constants and bindings
            graphicsContext.WriteConstantBuffer(settingsBuffer, ref settings);
            geometryData.ResetBindingTable();
            geometryData.AttachCommonData();
            geometryData.AttachConstantBuffer(settingsBuffer);

            // attach vertex data and execute
            if (vertexReadonly)
            {
                geometryData.AttachVertexReadOnly(weightChannelIndex);
            }
            else
            {
                geometryData.AttachVertexReadWrite();
            }
            geometryData.AttachTable(graphicsContext);
            geometryData.DispatchPerVertex(graphicsContext);
            geometryData.DetachTable(graphicsContext);
        }

        /// <summary>
        /// The attribute masks pick which vertex buffers are read and which are written.
        /// lastPassOnly switches to the store's last-pass dispatch.
        /// </summary>
        public void DispatchPerVertex(GeometryVertexAttributes readAttributes, GeometryVertexAttributes writeAttributes, int? weightChannelIndex, bool lastPassOnly = false)
        {
            // initialize the shader constants and bindings
            graphicsContext.WriteConstantBuffer(settingsBuffer, ref settings);
            geometryData.ResetBindingTable();
            geometryData.AttachCommonData();
            geometryData.AttachConstantBuffer(settingsBuffer);

            // attach vertex data and execute
            geometryData.AttachVertexData(readAttributes, writeAttributes, weightChannelIndex);
            geometryData.AttachTable(graphicsContext);

            if (lastPassOnly)
            {
                geometryData.DispatchPerVertexLastPass(graphicsContext);
            }
            else
            {
                geometryData.DispatchPerVertex(graphicsContext);
            }

            geometryData.DetachTable(graphicsContext);
        }

        public void DispatchPerFace(bool clearAccumulator, bool vertexReadonly)
        {
            // initialize the shader constants and bindings
            graphicsContext.WriteConstantBuffer(settingsBuffer, ref settings);
            // Unlike in the per-vertex methods, common data is attached before the reset here, so
            // this order relies on the reset leaving the common bindings in place.
            geometryData.AttachCommonData();
            geometryData.ResetBindingTable();
            geometryData.AttachConstantBuffer(settingsBuffer);
            // Null here and below means that face passes bind no index weight channel and no
            // vertex weight channel.
            geometryData.AttachIndexData(null);

            // attach vertex data and execute
            if (vertexReadonly)
            {
                geometryData.AttachVertexReadOnly(null);
            }
            else
            {
                geometryData.AttachVertexReadWrite();
            }
            geometryData.AttachTable(graphicsContext);
            geometryData.DispatchPerFace(graphicsContext, clearAccumulator);
            geometryData.DetachTable(graphicsContext);
        }

        /// <summary>
        /// Disposes only the constant buffer made in the constructor; the store and the graphics
        /// context are not disposed here.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref settingsBuffer);
        }

        /// <summary>
        /// Sequential layout keeps the declared field order as the byte order that
        /// WriteConstantBuffer uploads. The 12-byte Vector3 and FixedGeneration fill the first 16
        /// bytes, and five ints follow.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ModifierSettings
        {
            public Vector3 FixedDisplacementStrength;
            public int FixedGeneration;

            public int FailOnZeroAmount;
            public int FixedGenerationPass;
            public int FixedGenerationFail;
            public int GenerationOffsetPass;
            public int GenerationOffsetFail;

            /// <summary>
            /// Differs from default(ModifierSettings): it sets the strength to one and both pass
            /// values to 1, while every fail value stays 0.
            /// </summary>
            public static ModifierSettings Default => new ModifierSettings()
            {
                FixedGeneration = 0,
                FailOnZeroAmount = 0,
                FixedDisplacementStrength = Vector3.One,
                FixedGenerationFail = 0,
                FixedGenerationPass = 1,
                GenerationOffsetFail = 0,
                GenerationOffsetPass = 1,
            };
        }
    }
}
