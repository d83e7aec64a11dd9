/*
 * Unsigned integer helpers. Both division helpers return 0 instead of throwing when the divider is
 * 0. The square root uses Newton steps that stop once a guess repeats or starts rising.
 */
namespace EdidParser
{
    public class Utils
    {
        public static uint SolvitraTools_RoundedDivision(uint uiDividend, uint uiDivider)
        {
            uint uiResult = 0;

            if (uiDivider != 0)
            {
                uint uiRest = 0;

                uiResult = uiDividend / uiDivider;
                uiRest = uiDividend % uiDivider;

                // Halves round up. With divider 2, 7/2 leaves rest 1, which is at least 1, giving
                // 4. An odd divider has no exact half, so the rest must exceed divider/2: 8/3
                // leaves rest 2 > 1, giving 3, while 7/3 leaves rest 1, giving 2.
                if ((uiDivider % 2) == 0)
                {
                    if (uiRest >= (uiDivider / 2))
                    {
                        uiResult += 1;
                    }
                }
                else
                {
                    if (uiRest > (uiDivider / 2))
                    {
                        uiResult += 1;
                    }
                }
            }

            return (uiResult);
        }

        public static uint SolvitraTools_RoundedDownDivision(uint uiDividend, uint uiDivider)
        {
            uint uiResult = 0;

            if (uiDivider != 0)
            {
                uiResult = uiDividend / uiDivider;
            }

            return uiResult;
        }

        /// <summary>
        /// Computes the square root of an integer value.
        /// This implementation is safe from overflow, at the cost of probably being slower.
        /// </summary>
        /// <param name="uiValue">Source value (integer)</param>
        /// <returns>Integral square root of uiValue.</returns>
        public static uint SolvitraTools_SquareRoot(uint uiValue)
        {
            uint uiResult = 0;
            uint uiOldResult = 0;


            // The starting guess is half the value; inputs 0 and 1 give 0 and return it directly.
            uiResult = uiValue / 2;
            if (uiResult > 0)
            {
                while (uiResult != uiOldResult)
                {
                    // Protects the division by uiResult in the next step.
                    if (uiResult == 0)
                    {
                        break;
                    }
                    uiOldResult = uiResult;
                    // Newton step x = (x + v/x) / 2. For v = 10 the guess goes from 5 to 3, then
                    // stays at 3, which ends the loop.
                    uiResult = (uiResult + uiValue / uiResult) / 2;

                    // A rising guess means the steps have begun to oscillate, so the smaller
                    // earlier guess is kept. For v = 8 the guesses go 4, 3, 2, then 3, and the
                    // result is 2.
                    if (uiResult > uiOldResult)
                    {
                        uiResult = uiOldResult;
                        break;
                    }
                }
            }
            return uiResult;
        }
    }
}
