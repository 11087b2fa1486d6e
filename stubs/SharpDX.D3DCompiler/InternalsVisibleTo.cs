// Stand-in plumbing (see README.md): the Effects11 stand-in in SharpDX.Direct3D11 reads back the
// source, entry point and profile that a stand-in compile kept, as reflection here does.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SharpDX.Direct3D11")]
