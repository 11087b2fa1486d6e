// Stand-in for FeralTic, the DX11 resource, geometry and effect layer the code reaches through
// FeralTic namespaces (not served here; see README.md), on the SharpDX stand-in: only the types
// its callers use.
namespace FeralTic
{
}
