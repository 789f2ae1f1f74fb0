/*
 * Resizes int, object and string arrays into new arrays of a chosen length, keeping the leading
 * elements. The class cannot be instantiated, and all its members are static.
 */
using System;

namespace Telsano.Utility {
    /// <summary>
    /// Class for array converter
    /// </summary>
    public class AwArrayConvert {
        /// <summary>
        /// Constructor
        /// </summary>
        private AwArrayConvert() {
        }

        /// <summary>
        /// Converting array length
        /// </summary>
        /// <param name="targetArray">Array for conversion</param>
        /// <param name="newLength">New array length</param>
        /// <returns>Converted target</returns>
        public static int[] ConvertArrayLength(int[] targetArray, int newLength) {
            // A negative newLength throws OverflowException here. Slots beyond the copied elements
            // keep the type's default, 0 or null.
            int[] dstArray = new int[newLength];

            // A null source gives an array of newLength default values.
            if (targetArray != null) {
                // Copies the smaller of the old length and newLength. [1, 2, 3] with newLength 5
                // gives [1, 2, 3, 0, 0], and with newLength 2 gives [1, 2].
                if (targetArray.Length <= newLength) {
                    Array.Copy(targetArray, dstArray, targetArray.Length);
                } else {
                    Array.Copy(targetArray, dstArray, newLength);
                }
            }

            return dstArray;
        }

        /// <summary>
        /// Converting array length
        /// </summary>
        /// <param name="targetArray">Array for conversion</param>
        /// <param name="newLength">New array length</param>
        /// <returns>Converted target</returns>
        public static object[] ConvertArrayLength(object[] targetArray, int newLength) {
            object[] dstArray = new object[newLength];

            if (targetArray != null) {
                if (targetArray.Length <= newLength) {
                    // Only references are copied, so the new array shares its elements with the
                    // source.
                    Array.Copy(targetArray, dstArray, targetArray.Length);
                } else {
                    Array.Copy(targetArray, dstArray, newLength);
                }
            }

            return dstArray;
        }

        /// <summary>
        /// Converting array length
        /// </summary>
        /// <param name="targetArray">Array for conversion</param>
        /// <param name="newLength">New array length</param>
        /// <returns>Converted target</returns>
        public static string[] ConvertArrayLength(string[] targetArray, int newLength) {
            string[] dstArray = new string[newLength];

            if (targetArray != null) {
                if (targetArray.Length <= newLength) {
                    Array.Copy(targetArray, dstArray, targetArray.Length);
                } else {
                    Array.Copy(targetArray, dstArray, newLength);
                }
            }

            return dstArray;
        }
    }
}
