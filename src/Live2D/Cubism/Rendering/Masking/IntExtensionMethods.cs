using System.Runtime.CompilerServices;
using UnityEngine;

namespace Live2D.Cubism.Rendering.Masking
{
    /// <summary>
    /// <see cref="int"/> extension methods.
    /// </summary>
    internal static class IntExtensionMethods
    {
        /// <summary>
        /// Returns <c>true</c> if this instance has a power of two representation, <c>false</c> if not.
        /// </summary>
        /// <param name="self">This instance.</param>
        /// <returns><c>true</c> if this instance has a power of two representation, <c>false</c> if not.</returns>
        public static bool IsPowerOfTwo(this int self)
        {
            // ClosestPowerOfTwo rounds to the nearest power of two, so the result equals self only
            // when self already is one. For example, 64 gives true, while 100 maps to 128 and
            // gives false.
            return Mathf.ClosestPowerOfTwo(self) == self;
        }
    }
}
