/*
 * Static helpers for rounding fen amounts and for numbering weekdays Monday-first.
 */
using System;

namespace CommonService.Utils.Common
{
    public class CommonUtils
    {
        /// <summary>
        /// 金额取整到分
        /// </summary>
        public static int RoundMoney(double money)
        {
            // Midpoints round away from zero: 2.5 gives 3 and -2.5 gives -3, where the default
            // banker's rounding would give 2 for 2.5.
            return (int)Math.Round(money, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 星期：1为星期一，7为星期日
        /// </summary>
        public static int DayOfWeek(DateTime dt)
        {
            // .NET numbers Sunday as 0 and Monday to Saturday as 1-6, so only Sunday is remapped,
            // to 7.
            return dt.DayOfWeek == System.DayOfWeek.Sunday ? 7 : (int)dt.DayOfWeek;
        }
    }
}
