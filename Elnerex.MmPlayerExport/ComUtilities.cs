using System.Runtime.InteropServices;

namespace Elnerex
{
    /// <summary>
    /// Utility methods for supporting COM applications.
    /// </summary>
    public static class ComUtilities
    {
        /// <summary>
        /// Releases a COM object's RCW if the reference is COM.
        /// </summary>
        /// <param name="reference">A COM object.</param>
        /// <returns>The new reference count for COM objects, otherwise 0.</returns>
        public static int Release(object reference)
        {
            // Null and non-COM references return 0 without throwing, so callers may pass empty
            // fields.
            if (reference != null && reference.GetType().IsCOMObject == true)
            {
                // Decrements the RCW count. At zero, the object can no longer be used from .NET.
                return Marshal.ReleaseComObject(reference);
            }

            return 0;
        }
    }
}
