using System;

namespace Boost.Engine.Lifetime
{
    /// <summary>
    /// An implementation of IReferenceCount can share a single instance between many objects.
    /// </summary>
    /// <remarks>
    /// Classes that implement IReferenceCount should forward the first AddRef call to the next level of reference counting
    /// (loading content batch, rendering buffer) to prevent a loaded state of zero if called before construction.
    /// Only the last Release call that drops the reference count to zero has to unload the content (as well as call Dispose).
    /// </remarks>
    public interface IReferenceCount
    {
        /// <summary>
        /// Increments the object's reference count by one.
        /// </summary>
        void AddRef();

        /// <summary>
        /// Decrements the object's reference count by one.
        /// </summary>
        /// <returns>
        /// Returns true if the reference count is zero before decrement.
        /// </returns>
        Boolean Release();
    }
}
