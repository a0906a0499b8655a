/*
 * Reads how much one member has bought of a product under a limit-sale bill, both today and in
 * total. Both queries read HYXGJL_GMSL filtered by bill, product and HYID. When the EightPointFive
 * app setting is "Y", they are also filtered by storeId. The method returns true with both counts,
 * or false with msg set when an exception is caught.
 */
namespace PromotionService.Proc.LimitSaleDiscount.DB
{
    using CommonService.Utils.Db;
    using System;
    using System.Configuration;
    using System.Data;
    using System.Text;

    public class GetVipLimistSaleDBProc
    {
        public static bool GetVipLimistSale(int spid, int vipId, int storeId, int billId, out double saleCount_Day, out double saleCount_Activity, out string msg)
        {
            msg = "";
            saleCount_Day = 0.0;
            saleCount_Activity = 0.0;
            try
            {
                StringBuilder builder = new StringBuilder();
                // The ids are concatenated into the SQL text, so the query runs with an empty
                // parameter object.
                builder.AppendLine(string.Concat(new object[] { "select GMSL from HYXGJL_GMSL where XGDBH =", billId, " and SP_ID=", spid, " and HYID = ", vipId, " " }));
                if (ConfigurationManager.AppSettings["EightPointFive"] == "Y")
                {
                    builder.AppendLine(" and storeId=" + storeId);
                }
                if (DbUtils.GetCurrentDbType() == CommonService.Utils.Db.DbType.MySql)
                {
                    builder.AppendLine(" and JYRQ =  DATE_FORMAT(NOW(),'YYYY-MM-DD') ");
                }
                else
                {
                    builder.AppendLine(" and JYRQ = to_date(TO_CHAR(SYSDATE,'YYYY-MM-DD'),'YYYY-MM-DD') ");
                }
                DataTable table = DbHelper.SelectAll(builder.ToString(), new { });
                // No row for today counts as nothing bought today.
                saleCount_Day = table.Rows.Count > 0 ? DbUtils.GetDouble(table.Rows[0][0]) : 0.0;
                builder.Length = 0;
                // The total query carries no date filter, so it spans the whole bill.
                builder.Append(string.Concat(new object[] { "select ", DbUtils.GetNvl("nvl(SUM(GMSL),0)"), " from HYXGJL_GMSL where XGDBH =", billId, " and SP_ID=", spid, " and HYID = ", vipId, " " }));
                if (ConfigurationManager.AppSettings["EightPointFive"] == "Y")
                {
                    builder.AppendLine(" and storeId=" + storeId);
                }
                table = DbHelper.SelectAll(builder.ToString(), new { });
                // The aggregate returns a single row, and its first column is the member's total.
                saleCount_Activity = DbUtils.GetDouble(table.Rows[0][0]);
            }
            catch (Exception exception)
            {
                msg = "网络连接中断！" + exception.Message;
                return false;
            }
            return true;
        }
    }
}
