/*
 * Database reads for threshold discounts. GetGTSP_MJ finds the GTSP_MJ row in force for a product,
 * and GetCXMBJZFA loads the tiers of the scheme that row names. Both methods return false only
 * when an exception is caught and logged. The message out parameter is always left empty.
 */
namespace PromotionService.Proc.MBDiscount.DB
{
    using CommonService;
    using CommonService.PubData;
    using CommonService.Utils.Common;
    using CommonService.Utils.Db;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;

    public class GetMBJZ
    {
        /// <summary>
        /// Joins the scheme tables on MBJZID and returns one Mbjz_RuleInfo per row, sorted by XSJE
        /// descending. ComputeZK applies tiers in the order they are added, so larger thresholds
        /// are used first.
        /// </summary>
        public static bool GetCXMBJZFA(int iMBJZID, out List<Mbjz_RuleInfo> mbjzRuleList, out string message)
        {
            message = "";
            mbjzRuleList = new List<Mbjz_RuleInfo>();
            try
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(" select MBJZMC,MBJZXE,XSJE,ZKJE,JZQDJE FROM CXMBJZFA A,CXMBJZFAITEM B ");
                builder.Append(" WHERE A.MBJZID=B.MBJZID AND A.MBJZID = :MBJZID ");
                builder.Append(" order by XSJE desc ");
                object param = new { MBJZID = iMBJZID };
                DataTable table = DbHelper.SelectAll(builder.ToString(), param);
                // An empty result still returns true, with an empty list.
                if ((table != null) && (table.Rows.Count > 0))
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        Mbjz_RuleInfo item = new Mbjz_RuleInfo();
                        // Every row carries its own MBJZXE and JZQDJE, and each item copies them.
                        item.MMBJZXE = DbUtils.GetMoney(table.Rows[i]["MBJZXE"]);
                        item.MXSJE = DbUtils.GetMoney(table.Rows[i]["XSJE"]);
                        item.MZKJE = DbUtils.GetMoney(table.Rows[i]["ZKJE"]);
                        item.MMBJZQD = DbUtils.GetMoney(table.Rows[i]["JZQDJE"]);
                        mbjzRuleList.Add(item);
                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                LogHelper.Error("获取满减方案出错出错 ", exception);
                return false;
            }
        }

        /// <summary>
        /// The -1 defaults signal that no row matched. discountType is always returned as 0.
        /// </summary>
        public static bool GetGTSP_MJ(int spid, int storeId, out int iRefNo_MJ, out int iMBJZID, out int iJLBH, out int discountType, out string message)
        {
            message = "";
            iRefNo_MJ = -1;
            iMBJZID = -1;
            iJLBH = -1;
            discountType = 0;
            try
            {
                DateTime now = DateTime.Now;
                // This is the minute of the day. For example, 09:05 gives 545.
                int minute = (now.Hour * 60) + now.Minute;
                int week = CommonUtils.DayOfWeek(now);
                StringBuilder builder = new StringBuilder();
                builder.Append(" select MBJZID,BJ_CJ,REFNO,INX,JLBH from GTSP_MJ ");
                builder.Append(" where SP_ID =:SPID ");
                builder.Append(" and CXRQ1<=:CXRQ and CXRQ2>=:CXRQ");
                builder.Append(" and DAY_WEEK1<=:WEEK and DAY_WEEK2>= :WEEK");
                builder.Append(" and SJ1<=:MINUTES and SJ2>=:MINUTES");
                builder.Append(" and STATUS=:STATUS");
                builder.Append(" order by INX");
                // Only rows whose STATUS equals 2 match.
                object param = new { SPID = spid, CXRQ = now, WEEK = week, MINUTES = minute, STATUS = 2 };
                DataTable table = DbHelper.SelectAll(builder.ToString(), param);
                // Only the row with the lowest INX is used, and it supplies REFNO, MBJZID and
                // JLBH.
                if ((table != null) && (table.Rows.Count > 0))
                {
                    iRefNo_MJ = DbUtils.GetInt(table.Rows[0]["REFNO"]);
                    iMBJZID = DbUtils.GetInt(table.Rows[0]["MBJZID"]);
                    iJLBH = DbUtils.GetInt(table.Rows[0]["JLBH"]);
                }
                return true;
            }
            catch (Exception exception)
            {
                LogHelper.Error("获取erp满减活动出错 ", exception);
                return false;
            }
        }
    }
}
