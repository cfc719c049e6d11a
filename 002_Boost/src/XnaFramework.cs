using Microsoft.Xna.Framework;

namespace Boost
{
    // Some Xna components don't behave as they should without these checks
    internal static class XnaFramework
    {
        public static void Initialize()
        {
            // Exceptions are ignored so that a failure here does not stop start-up.
            try { FrameworkDispatcher.Update(); }
            catch { }
        }

        public static void Update()
        {
            // Called every frame. Exceptions are ignored so that a failed pump does not halt the
            // update.
            try { FrameworkDispatcher.Update(); }
            catch { }
        }
    }
}
