namespace SeldaVik.Graphics.Direct3D11 {

	/// <summary>
	/// A collection of values that describes whether the Raw Buffer can be read with ByteAddressRead
	/// or IndirectArguments.
	/// </summary>
	public struct RawBufferBinding {

		/// <summary>
		/// Pairs how a raw buffer may be written with how it may be read; both are fixed at
		/// construction.
		/// </summary>
		public readonly RawBufferWriteMode WriteMode;
		public readonly RawBufferReadFlags ReadFlags;

		/// <summary>
		/// Constructs a value that indicates if the resource can be used
		/// as ByteAddressBuffer (RawReadFlags.Raw) or indirect args
		/// </summary>
		/// <param name="readFlags">The value that determines if a resource can be used as a ByteAddressBuffer</param>
		/// <param name="writeMode">The value that determines whether a resource can be Write or UnorderedAccessView enabled</param>
		public RawBufferBinding(RawBufferReadFlags readFlags, RawBufferWriteMode writeMode) {
			ReadFlags = readFlags;
			WriteMode = writeMode;
		}
	}
}
