// Stand-in for FeralTic, the DX11 resource, geometry and effect layer the code reaches through
// FeralTic namespaces (not served here; see README.md), written from its callers on the SharpDX
// stand-in. Types come in as the parts that call them do.
namespace FeralTic
{
}
