using Boost.Engine.Loading;

namespace Boost.Engine.Loading
{
    /// <summary>
    /// Loads content from disk. Used by <see cref="GameResource"/>'s <see cref="LookupContent"/>
    /// and <see cref="ThreadedLookupContent"/> methods.
    /// </summary>
    public delegate void LoadContent();

    /// <summary>
    /// Loads content from disk. Used by <see cref="GameResource"/>'s <see cref="LookupContent"/>
    /// and <see cref="ThreadedLookupContent"/> methods.
    /// </summary>
    /// <param name="content">The <see cref="ContentBatch"/> to load resources with.</param>
    public delegate void LoadContentCallback(ContentBatch content);
}
