using System;

namespace SeldaVik.Core.Network
{
	/// <summary>
	/// Data received event arguments
	/// </summary>
	public class DataReceivedEventArgs : EventArgs
	{
		/// <summary>
		/// Data Buffer to read from
		/// </summary>
		private readonly byte[] dataBuffer;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataReceivedEventArgs"/> class
		/// </summary>
		/// <param name="dataBuffer">Data Buffer</param>
		public DataReceivedEventArgs(byte[] dataBuffer)
		{
			// A null buffer is rejected here, so handlers can read DataBuffer without a null
			// check.
			if (dataBuffer == null)
				throw new ArgumentNullException("dataBuffer");
			this.dataBuffer = dataBuffer;
		}

		/// <summary>
		/// Gets Data Buffer
		/// </summary>
		public byte[] DataBuffer
		{
			// Returns the stored array itself, so a handler that changes its bytes changes what
			// later handlers see.
			get { return this.dataBuffer; }
		}
	}
}
