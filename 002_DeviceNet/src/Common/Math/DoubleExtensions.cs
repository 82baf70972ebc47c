using System.Globalization;
using System.Linq;

namespace CommonNet.Math
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// Invariant text that parses back to the same double. A whole number keeps ".0" so that a
        /// JSON reader sees a float.
        /// </summary>
        public static string ToRoundTripString(this double value)
        {
            string text = value.ToString("R", CultureInfo.InvariantCulture);
            if (text.All(c => char.IsDigit(c) || c == '-'))
                text += ".0";

            return text;
        }
    }
}
