using SlimDX;
using PEPlugin.SDX;



namespace PEPlugin.Vme {
}
