/*
 * Provides static clamping helpers. One is generic and works for any IComparable<T>. The other two
 * narrow an int into Int16 or UInt16 by stopping at the target type's bounds, so Convert never
 * receives an out-of-range value and never throws OverflowException.
 */
using System;
using EMLoggerOp;
using System.Resources;
using System.Windows.Forms;
namespace EMUtils
{
    public class UtilFunctions
    {
        /// <summary>
        /// Min is tested before max; for example, LimitToRange(15, 0, 10) fails the min test,
        /// passes the max test and returns 10.
        /// </summary>
        public static T LimitToRange<T>(T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
                return min;
            else if (value.CompareTo(max) > 0)
                return max;
            else
                return value;
        }
        public static short LimitToInt16(int tempSet)
        {
            Int16 rtn = 0;
            if (tempSet > Int16.MaxValue)
            {
                rtn = Int16.MaxValue;
            }
            else if (tempSet < Int16.MinValue)
            {
                rtn = Int16.MinValue;
            }
            else
            {
                rtn = Convert.ToInt16(tempSet);
            }
            return rtn;
        }
        public static UInt16 LimitToUInt16(int tempSet)
        {
            UInt16 rtn = 0;
            // Negative input becomes 0 and large input stops at the maximum: -5 gives 0, 70000
            // gives 65535.
            if (tempSet > UInt16.MaxValue)
            {
                rtn = UInt16.MaxValue;
            }
            else if (tempSet < 0)
            {
                rtn = 0;
            }
            else
            {
                rtn = Convert.ToUInt16(tempSet);
            }
            return rtn;
        }
    }
}
