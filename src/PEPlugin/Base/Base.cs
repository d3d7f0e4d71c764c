// IPmxStreamIO.cs names this namespace in a using directive; no type of the library lives in it,
// so it is declared here empty.
namespace PEPlugin.Base
{
}
