using System;

namespace Autodesk.ADT.AecDtlDbLib.Utility
{
    /// <summary>
    /// Argument guards shared by the library's classes.
    /// </summary>
    public sealed class UtilityClass
    {
        private UtilityClass() { }

        /// <summary>
        /// Takes pairs of argument name and value and throws for the first null value.
        /// </summary>
        public static void GuardAgainstNullArguments(params object[] namesAndValues)
        {
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
            {
                if (namesAndValues[i + 1] == null)
                {
                    throw new ArgumentNullException((string)namesAndValues[i]);
                }
            }
        }

        /// <summary>
        /// Null throws ArgumentNullException and an empty string ArgumentException; white space
        /// passes.
        /// </summary>
        public static void GuardAgainstNullOrEmptyString(string name, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
            if (value.Length == 0)
            {
                throw new ArgumentException("Empty string", name);
            }
        }

        /// <summary>
        /// Record IDs start at 1.
        /// </summary>
        public static void GuardAgainstOutOfRangeRecordID(string name, int id)
        {
            if (id <= 0)
            {
                throw new ArgumentOutOfRangeException(name);
            }
        }
    }
}
