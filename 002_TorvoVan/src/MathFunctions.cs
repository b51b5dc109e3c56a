/*
 * Snaps a value to a multiple of a step by dividing by the step, making the quotient whole in the
 * chosen way, multiplying back and passing the result through a format string. NormalRound
 * truncates the quotient toward zero. RoundUp moves positive fractions up and negative ones toward
 * zero. RoundDown drops the fraction toward zero.
 */
using System;
using System.Globalization;

namespace TorvoVan
{
    public class MathFunctions
    {
        public enum RoundType { NormalRound, RoundUp, RoundDown }

        public MathFunctions()
        {
        }

        ~MathFunctions()
        {
        }

        /// <summary>
        /// Rounds to a whole step with NormalRound, keeping the value as it is computed.
        /// </summary>
        public static double DoRound(double pValueToRound, int pRoundTo)
        {
            // The "R" round-trip format leaves the product unchanged when it is parsed back, so
            // DoRound(17, 5) gives 17/5 = 3.4, cast to 3, then 15.
            return DoRound(pValueToRound, pRoundTo, "R", RoundType.NormalRound);
        }

        public static double DoRound(double pValueToRound, double pRoundTo, string pFormatString, RoundType pRoundType)
        {
            string l_StringValue;
            char[] splitter = {'.'};
            double l_Value = pValueToRound / pRoundTo;
            switch (pRoundType)
            {
                case RoundType.NormalRound:
                    // The cast to long drops the fraction, so 3.8 also becomes 3 and -3.8 becomes
                    // -3.
                    l_Value = (long) l_Value;
                    break;
                case RoundType.RoundUp:
                    // The quotient is written as invariant text with up to 14 decimals, so a
                    // fraction that vanishes at that precision counts as whole. For example, "3.4"
                    // splits to "3" and then becomes 4, so 17 with step 5 gives 20.
                    l_StringValue = l_Value.ToString("0.##############", CultureInfo.InvariantCulture);
                    if (l_StringValue.Contains("."))
                    {
                        l_StringValue = l_StringValue.Split(splitter)[0];
                        if (l_StringValue == string.Empty)
                        {
                            l_StringValue = "0";
                        }
                        l_Value = l_Value < 0 ? Convert.ToInt64(l_StringValue) : Convert.ToInt64(l_StringValue) + 1;
                    }
                    else
                    {
                        l_Value = Convert.ToInt64(l_StringValue);
                    }
                    break;
                case RoundType.RoundDown:
                    l_StringValue = l_Value.ToString("0.##############", CultureInfo.InvariantCulture);
                    if (l_StringValue.Contains("."))
                    {
                        l_StringValue = l_StringValue.Split(splitter)[0];
                        if (l_StringValue == string.Empty)
                        {
                            l_StringValue = "0";
                        }
                        l_Value = Convert.ToInt64(l_StringValue);
                    }
                    else
                    {
                        l_Value = Convert.ToInt64(l_StringValue);
                    }
                    break;
            }

            l_Value = l_Value * pRoundTo;
            // Both the formatting and the parsing use the current culture, and the format string
            // sets how many decimals survive.
            return Convert.ToDouble(l_Value.ToString(pFormatString));
        }
    }
}
