/*
 * Finds the DM bill in force for a product at a store and maps its first row to a DmBill. A row
 * qualifies when the current time lies between CXRQ1 and CXRQ2 and BJ_CJ is 1. The method returns
 * null when nothing matches or the query fails.
 */
namespace PromotionService.Proc.DMDiscount.DB
{
    using CommonService;
    using CommonService.PubData;
    using CommonService.Utils.Db;
    using System;
    using System.Data;
    using System.Text;

    public class GetDmBillDBProc
    {
        public static DmBill GetDmBill(int spid, int storeId)
        {
            DmBill bill = null;
            try
            {
                DateTime dt = DateTime.Now;
                StringBuilder builder = new StringBuilder();
                builder.Append(" select JLBH,INX,LSDJ,VIPZKGZ from GTSP_DM where SP_ID =:SPID and FDBH=:FDBH");
                builder.Append(" and CXRQ1<=:CXRQ and CXRQ2>=:CXRQ");
                builder.Append(" and BJ_CJ = 1 ");
                builder.Append(" order by INX");
                object param = new { SPID = spid, FDBH = storeId, CXRQ = dt };
                DataTable table = DbHelper.SelectAll(builder.ToString(), param);
                // Rows are ordered by INX, so when several bills overlap only the one with the
                // lowest INX is used. An empty result leaves bill null.
                if ((table != null) && (table.Rows.Count > 0))
                {
                    bill = new DmBill();
                    bill.BillId = DbUtils.GetInt(table.Rows[0]["JLBH"]);
                    bill.Inx = DbUtils.GetInt(table.Rows[0]["INX"]);
                    bill.Price = DbUtils.GetMoney(table.Rows[0]["LSDJ"]);
                    bill.VipDiscountType = DbUtils.GetInt(table.Rows[0]["VIPZKGZ"]);
                }
            }
            catch (Exception exception)
            {
                // The error is logged and swallowed, so callers get null here, just as when no
                // bill exists.
                LogHelper.Error("获取DM单据出错 ", exception);
                bill = null;
                return bill;
            }
            return bill;
        }
    }
}
