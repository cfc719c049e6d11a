using Boost.Engine.Loading;

namespace Boost.Engine.Loading
{
    /// <summary>
    /// Loads content from disk. Run on the loading thread by <see cref="ContentBatch"/>'s Load
    /// methods.
    /// </summary>
    public delegate void LoadContent();

    /// <summary>
    /// Called on the loading thread by <see cref="ContentBatch"/>'s Load methods once loading has
    /// finished or failed.
    /// </summary>
    /// <param name="content">The <see cref="ContentBatch"/> to load resources with.</param>
    public delegate void LoadContentCallback(ContentBatch content);
}
