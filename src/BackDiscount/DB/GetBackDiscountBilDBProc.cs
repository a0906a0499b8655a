/*
 * Reads counter discount rows from GTSP_ZK for one goods and department, keeping only rows whose
 * date range, weekday range and minute-of-day window all contain the current moment. Rows come
 * back ordered by INX, and only the first row is used: it becomes a BackDiscountBill only when its
 * BJ_CJ value is positive. The result is null when no row matches, when that flag is not positive,
 * or when the query throws, in which case the error is logged.
 */
using CommonService;
using PromotionService.Data;
using System;
using System.Linq;
using System.Text;
using CommonService.Utils.Db;
using System.Data;
using CommonService.Utils.Common;
using CommonService.PubData;

namespace PromotionService.Proc.BackDiscount.DB
{
    public class GetBackDiscountBilDBProc
    {
        /// <summary>
        /// 获取商品专柜折扣
        /// </summary>
        /// <param name="storeId">店铺id</param>
        /// <param name="spid">商品id</param>
        /// <param name="deptId">部门id</param>
        /// <returns>返回柜台折扣单</returns>
        public static BackDiscountBill GetBackDiscountBill(int storeId, int spid, int deptId)
        {
            BackDiscountBill backDiscountBill = null;

            try
            {
                // One DateTime.Now value feeds the date, weekday and minute parameters so they all
                // describe the same instant; 14:35 becomes 14 × 60 + 35 = 875 minutes.
                DateTime dt = DateTime.Now;
                //时间转换为分钟
                int iDtValue = dt.Hour * 60 + dt.Minute;
                int nWeekDay = (int)CommonUtils.DayOfWeek(dt);

                StringBuilder sbSql = new StringBuilder();

                sbSql.Append(" select JLBH,INX,ZKJD,ZKL,ZKJE,ZKXL,YZKSL,VIPZKGZ,REFNO,BJ_CJ from GTSP_ZK");
                sbSql.Append(" where SP_ID =:SPID and DEPTID=:DEPTID");
                // The same CXRQ value is bound to both bounds, so the start and end dates are both
                // inclusive; the weekday and minute windows below work the same way.
                sbSql.Append(" and CXRQ1<=:CXRQ and CXRQ2>=:CXRQ");
                sbSql.AppendLine(" and DAY_WEEK1<=:WEEK and DAY_WEEK2>= :WEEK");
                sbSql.AppendLine(" and SJ1<=:MINUTES and SJ2>=:MINUTES");
                // Ordering by INX makes the row with the smallest INX the one that decides the
                // result.
                sbSql.Append(" order by INX");
                object objArray = new { SPID = spid, DEPTID = deptId, CXRQ = dt, WEEK = nWeekDay, MINUTES = iDtValue };

                DataTable dtResult = DbHelper.SelectAll(sbSql.ToString(), objArray);

                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    // If the first row's BJ_CJ is zero or negative, null is returned even when
                    // later rows also matched.
                    int iPreferType = DbUtils.GetInt(dtResult.Rows[0]["BJ_CJ"]);

                    if (iPreferType > 0)
                    {
                        backDiscountBill = new BackDiscountBill();
                        backDiscountBill.BillId = DbUtils.GetInt(dtResult.Rows[0]["JLBH"]);
                        backDiscountBill.Inx = DbUtils.GetInt(dtResult.Rows[0]["INX"]);
                        backDiscountBill.Refno = DbUtils.GetInt(dtResult.Rows[0]["REFNO"]);
                        backDiscountBill.DicountPrecision = DbUtils.GetInt(dtResult.Rows[0]["ZKJD"]);
                        backDiscountBill.DiscountMoney = DbUtils.GetMoney(dtResult.Rows[0]["ZKJE"]);
                        backDiscountBill.LimitCount = DbUtils.GetDouble(dtResult.Rows[0]["ZKXL"]);
                        backDiscountBill.DiscountRate = DbUtils.GetDouble(dtResult.Rows[0]["ZKL"]);
                        // The used count starts at zero on every lookup, so ProcessBackDiscount
                        // only subtracts what its caller passes in fDiscounted.
                        backDiscountBill.DiscountedCount = 0;
                        backDiscountBill.VipDiscountType = DbUtils.GetInt(dtResult.Rows[0]["VIPZKGZ"]);

                        // When neither a rate nor an amount is set, a rate of 1 makes
                        // ProcessBackDiscount compute Price × (1 − 1) = 0, so the bill grants no
                        // discount.
                        if (backDiscountBill.DiscountRate == 0 && backDiscountBill.DiscountMoney == 0)
                        {
                            backDiscountBill.DiscountRate = 1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Error("获取柜台商品折扣出错 ", e);
                backDiscountBill = null;
                return backDiscountBill;
            }

            return backDiscountBill;
            
        }
    }
}
