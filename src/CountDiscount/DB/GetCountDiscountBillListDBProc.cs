/*
 * Loads bulk-discount tiers from GTSP_LF for one goods id and store, keeping rows whose date,
 * weekday and minute-of-day windows contain the current moment. Rows are returned in ascending
 * minimum quantity, and each one becomes a CountDiscountBill holding its quantity range, activity
 * mode, discount kind, rate, price and odd and even rates. The first overload reports success
 * through its bool and message. The second converts a string shop id, ignores the bool and returns
 * only the list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using PromotionService.Data;
using CommonService.Utils.Db;
using CommonService.PubData;
using CommonService;

namespace PromotionService.Proc.CountDiscount.DB
{
    public class GetCountDiscountBillListDBProc
    {
        /// <summary>
        /// 获取量贩价格集合框架
        /// </summary>
        /// <param name="spid"></param>
        /// <param name="storeId"></param>
        /// <param name="billList"></param>
        /// <param name="message"></param>
        /// <returns>量贩单据集合</returns>
        public static bool GetCountDiscountBillList(int spid, int storeId, out List<CountDiscountBill> billList, out string message)
        {
            // The list is created before the query, so callers never receive null; after an
            // exception it may still hold the rows that were added before the failure.
            message = "";
            billList = new List<CountDiscountBill>();

            try
            {
                // A single DateTime.Now supplies the date, weekday and minute filters; 09:05
                // becomes 9 × 60 + 5 = 545 minutes.
                DateTime dt = DateTime.Now;
                //时间转换为分钟
                int iDtValue = dt.Hour * 60 + dt.Minute;
                int nWeekDay = CommonService.Utils.Common.CommonUtils.DayOfWeek(dt);

                StringBuilder sbSql = new StringBuilder();
                sbSql.Append(" select JLBH,INX,SP_ID,ZXSL,ZDSL,CXHDLX,ZKLX,ZKL,ZKJ,JSZKL,OSZKL from GTSP_LF");
                sbSql.Append(" where SP_ID =:SPID and FDBH=:FDBH");
                sbSql.Append(" and CXRQ1<=:CXRQ and CXRQ2>=:CXRQ");
                sbSql.Append(" and DAY_WEEK1<=:WEEK and DAY_WEEK2>= :WEEK");
                sbSql.Append(" and SJ1<=:MINUTES and SJ2>=:MINUTES");
                // Ascending ZXSL puts tiers in minimum-quantity order, and CountDiscountProc takes
                // the first tier whose range contains the quantity.
                sbSql.Append(" order by ZXSL");
                object objArray = new { SPID = spid, FDBH = storeId, CXRQ = dt, WEEK = nWeekDay, MINUTES = iDtValue };

                DataTable dtResult = DbHelper.SelectAll(sbSql.ToString(), objArray);
                foreach (DataRow row in dtResult.Rows)
                {
                    CountDiscountBill bill = new CountDiscountBill();
                    bill.BillId = DbUtils.GetInt(row["JLBH"]);
                    bill.Inx = DbUtils.GetInt(row["INX"]);
                    bill.Spid = DbUtils.GetInt(row["SP_ID"]);
                    bill.MinCount = DbUtils.GetDouble(row["ZXSL"]);
                    bill.MaxCount = DbUtils.GetDouble(row["ZDSL"]);
                    bill.DiscountMode = DbUtils.GetInt(row["CXHDLX"]);
                    bill.DiscountType = DbUtils.GetInt(row["ZKLX"]);
                    bill.DiscountRate = DbUtils.GetDouble(row["ZKL"]);
                    bill.DiscountPrice = DbUtils.GetMoney(row["ZKJ"]);
                    // JSZKL and OSZKL are the rates for odd-position and even-position units, used
                    // when a line is split in odd/even mode.
                    bill.OddDiscountRate = DbUtils.GetDouble(row["JSZKL"]);
                    bill.EvenDiscountRate = DbUtils.GetDouble(row["OSZKL"]);
                    billList.Add(bill);
                }
            }
            catch(Exception e)
            {
                // The error is only returned in message and is not logged here, so the caller has
                // to surface it.
                message = "获取量贩商品折扣出错 " + e.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取量贩商品
        /// </summary>
        /// <param name="spid"></param>
        /// <param name="shopId"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static List<CountDiscountBill> GetCountDiscountBillList(int spid, string shopId, out string message)
        {
            List<CountDiscountBill> billList;
            // The success flag is dropped, so a failed load looks like an empty or short list and
            // only message shows the error.
            GetCountDiscountBillList(spid, DbUtils.GetInt(shopId), out billList, out message);

            return billList;
        }


    }
}
