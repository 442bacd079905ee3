using System;
using System.Globalization;
using System.Text;

namespace MassSpectrometerClassLibrary
{
    /// <summary>
    /// Spectrum text helpers.
    /// </summary>
    public static class MZArray
    {
        /// <summary>
        /// Turns "mass,intensity" pairs (separated by spaces, commas, ';' or ':', e.g.
        /// "138,100 110.1,45") into the database spectrum format: invariant numbers, each pair
        /// written "mass:intensity", pairs separated by one space ("138:100 110.1:45").
        /// </summary>
        public static string GetDBFormatSpectrumString(string massIntData)
        {
            string[] values = massIntData.Split(new char[] { ' ', '\t', '\r', '\n', ',', ';', ':' },
                                                StringSplitOptions.RemoveEmptyEntries);
            if (values.Length % 2 != 0)
                throw new FormatException("Spectrum \"" + massIntData + "\" does not hold mass,intensity pairs");

            StringBuilder spectrum = new StringBuilder();
            for (int i = 0; i < values.Length; i += 2)
            {
                if (i > 0) spectrum.Append(' ');
                spectrum.Append(Number(values[i])).Append(':').Append(Number(values[i + 1]));
            }
            return spectrum.ToString();
        }

        private static string Number(string value)
        {
            return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
