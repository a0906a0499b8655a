/*
 * Loads the limit-sale bill in force for a product, together with how much of it has been sold
 * today and in total. The first query matches GTSP_XG rows by date range, weekday range and
 * minute-of-day range, and takes the row with the lowest INX. If no row matches, the method
 * returns null and runs no further queries. Two follow-up queries on HYXGJL_GMSL, keyed by the
 * bill's JLBH and the product, fill SelledCount_Day and SelledCount_Activity. Any exception is
 * logged and turns the result into null.
 */
namespace PromotionService.Proc.LimitSaleDiscount.DB
{
    using CommonService;
    using CommonService.PubData;
    using CommonService.Utils.Common;
    using CommonService.Utils.Db;
    using System;
    using System.Data;
    using System.Text;

    public class GetLimitSaleBillDBProc
    {
        public static LimitSaleBill GetLimitSaleBill(int spid, int storeId)
        {
            LimitSaleBill bill = null;
            try
            {
                DateTime now = DateTime.Now;
                // This is the minute of the day compared against SJ1 and SJ2. For example, 14:30
                // gives 14*60+30 = 870.
                int minute = (now.Hour * 60) + now.Minute;
                // The weekday number comes from CommonUtils.DayOfWeek and is checked against
                // DAY_WEEK1 and DAY_WEEK2.
                int week = CommonUtils.DayOfWeek(now);
                StringBuilder builder = new StringBuilder();
                builder.Append("select GKLX,XGLX,XGLSDJ,XGSL,RXGSL,ZXGSL,JLBH from GTSP_XG");
                builder.Append(" where SP_ID =:SPID");
                builder.Append(" and CXRQ1<=:CXRQ and CXRQ2>=:CXRQ");
                builder.AppendLine(" and DAY_WEEK1<=:WEEK and DAY_WEEK2>= :WEEK");
                builder.AppendLine(" and SJ1<=:MINUTES and SJ2>=:MINUTES");
                builder.Append(" order by INX");
                object param = new { SPID = spid, CXRQ = now, WEEK = week, MINUTES = minute };
                DataTable table = DbHelper.SelectAll(builder.ToString(), param);
                if ((table != null) && (table.Rows.Count > 0))
                {
                    bill = new LimitSaleBill();
                    bill.BillId = DbUtils.GetInt(table.Rows[0]["JLBH"]);
                    bill.CustomerType = DbUtils.GetInt(table.Rows[0]["GKLX"]);
                    bill.BillType = DbUtils.GetInt(table.Rows[0]["XGLX"]);
                    bill.Price = DbUtils.GetMoney(table.Rows[0]["XGLSDJ"]);
                    bill.LimitCount = DbUtils.GetDouble(table.Rows[0]["XGSL"]);
                    bill.LimitCount_Day = DbUtils.GetDouble(table.Rows[0]["RXGSL"]);
                    bill.LimitCount_Activity = DbUtils.GetDouble(table.Rows[0]["ZXGSL"]);
                }
                // Without a matching bill the sold-count queries are skipped, so null means no
                // limit-sale bill is in force now.
                if (bill == null)
                {
                    return bill;
                }
                // The count is reset first, so it stays 0 when no row exists for today.
                bill.SelledCount_Day = 0.0;
                // Setting Length to 0 empties the builder so the next query can be written into
                // it.
                builder.Length = 0;
                builder.AppendLine("select GMSL from HYXGJL_GMSL where XGDBH =:XGDBH and SP_ID =:SPID");
                // The filter on today's date is written per database type. MySQL uses DATE_FORMAT
                // on NOW(); other databases use to_date and TO_CHAR on SYSDATE.
                if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.MySql)
                {
                    builder.AppendLine(" and JYRQ =  DATE_FORMAT(NOW(),'YYYY-MM-DD') ");
                }
                else
                {
                    builder.AppendLine(" and JYRQ = to_date(TO_CHAR(SYSDATE,'YYYY-MM-DD'),'YYYY-MM-DD') ");
                }
                param = new { SPID = spid, XGDBH = bill.BillId };
                table = DbHelper.SelectAll(builder.ToString(), param);
                if ((table != null) && (table.Rows.Count > 0))
                {
                    // Only the first row's GMSL is read as today's sold quantity.
                    bill.SelledCount_Day = DbUtils.GetDouble(table.Rows[0]["GMSL"]);
                }
                builder.Length = 0;
                // This total has no date filter, so it covers the bill over all days. The
                // nvl(...,0) wrapper turns an empty sum into 0.
                builder.Append("select " + DbUtils.GetNvl("nvl(SUM(GMSL),0)") + " GMSL from HYXGJL_GMSL where XGDBH =:XGDBH and SP_ID =:SPID");
                param = new { SPID = spid, XGDBH = bill.BillId };
                table = DbHelper.SelectAll(builder.ToString(), param);
                if ((table != null) && (table.Rows.Count > 0))
                {
                    bill.SelledCount_Activity = DbUtils.GetDouble(table.Rows[0]["GMSL"]);
                }
            }
            catch (Exception exception)
            {
                LogHelper.Error("获取DM单据出错 ", exception);
                bill = null;
                return bill;
            }
            return bill;
        }
    }
}
