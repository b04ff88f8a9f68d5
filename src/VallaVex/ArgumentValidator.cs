/*
 * Throws ArgumentNullException naming the parameter when the value is null; otherwise does
 * nothing.
 */
using System;

namespace VallaVex
{
    public static class ArgumentValidator
    {
        public static void AssertNotNull(object value, string parameterName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }
        }
    }
}
