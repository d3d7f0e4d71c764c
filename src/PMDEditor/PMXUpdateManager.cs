/*
 * Declares an empty class that has only a parameterless constructor, with no state or other
 * members.
 */
using SlimDX;

namespace PMDEditor
{
    public class PmxUpdateManager
    {
        public PmxUpdateManager()
        {
        }
    }
}
