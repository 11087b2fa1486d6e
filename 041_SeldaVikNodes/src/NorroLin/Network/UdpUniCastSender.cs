using SeldaVik.Core.Network;

namespace NorroLin.Network
{
	/// <summary>
	/// A UDP sender to one address and port: the UdpSender of SeldaVik.Core.Network under the name
	/// the OSC nodes use.
	/// </summary>
	public class UdpUniCastSender : UdpSender
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UdpUniCastSender"/> class.
		/// </summary>
		/// <param name="destination">The destination IP address.</param>
		/// <param name="port">The port.</param>
		public UdpUniCastSender(string destination, int port)
			: base(destination, port)
		{
		}
	}
}
