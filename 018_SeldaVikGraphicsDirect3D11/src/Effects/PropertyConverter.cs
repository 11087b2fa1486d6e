/*
 * Contracts for reflected shader inputs and render hosts: write a value into a constant buffer,
 * attach or detach a resource, or apply to a context.
 */
using System;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.Effects
{
	public interface IRenderHost : IDisposable
	{
		void Apply(Direct3D11GraphicsContext graphicsContext);
	}

	public interface IConstantBufferProperty
	{
		void WritePart();
	}

	public interface IShaderResourceProperty
	{
		void Attach(Direct3D11GraphicsContext context);
		void Detach(Direct3D11GraphicsContext context);
	}
}
