using System;
using System.Text.RegularExpressions;

namespace UtilityClassLibrary
{
    /// <summary>
    /// A CAS registry number such as 58-08-2: 2 to 7 digits, 2 digits and a check digit, which
    /// is the sum of the other digits, weighted 1, 2, 3... from the right, modulo 10.
    /// </summary>
    public class CAS
    {
        private static readonly Regex CAS_FORMAT = new Regex(@"^(\d{2,7})-(\d{2})-(\d)$");

        /// <summary>
        /// Throws InvalidCASException when the text is not a valid CAS number.
        /// </summary>
        public CAS(string cas)
        {
            Match m = CAS_FORMAT.Match(cas ?? "");
            if (!m.Success)
            {
                throw new InvalidCASException(cas);
            }
            string digits = m.Groups[1].Value + m.Groups[2].Value;
            int sum = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                sum += (digits[digits.Length - 1 - i] - '0') * (i + 1);
            }
            if (sum % 10 != m.Groups[3].Value[0] - '0')
            {
                throw new InvalidCASException(cas);
            }
        }
    }

    public class InvalidCASException : Exception
    {
        public InvalidCASException(string cas) : base("Invalid CAS number: " + cas)
        {
        }
    }
}
