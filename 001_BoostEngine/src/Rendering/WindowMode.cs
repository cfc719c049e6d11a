namespace Boost.Engine.Rendering
{
    /// <summary>
    /// Describes the desired window mode.
    /// </summary>
    public enum WindowMode : int
    {
        /// <summary>
        /// Fullscreen mode, only working on XBox 360.
        /// </summary>
        Fullscreen,
        /// <summary>
        /// Display game in a window without borders.
        /// </summary>
        GameWindow,
        /// <summary>
        /// Display game in a regular application window.
        /// </summary>
        ApplicationWindow
    }
}
