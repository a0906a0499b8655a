/*
 * Loads the packet bills of a store that are valid at the current time, from a header/item join.
 * Rows come sorted by JLBH, and a new PacketBill starts each time the id changes. Each bill gets
 * its price converted to fen and a goods-id-to-count map. Errors are logged rather than thrown,
 * and whatever was collected is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using CommonService;
using CommonService.Utils.Db;
using PromotionService.Data;

namespace PromotionService.Proc.PacketDiscount.DB
{
    public class GetPacketBillDBProc
    {
        /// <summary>
        /// 获取门店有效的打包单据
        /// </summary>
        /// <param name="storeId">门店编号</param>
        /// <returns>打包单据集合</returns>
        public static List<PacketBill> GetPacketBillList(int storeId)
        {
            List<PacketBill> billList = new List<PacketBill>();
            try
            {
                StringBuilder sbSql = new StringBuilder();
                sbSql.Append(" select A.JLBH,A.DBJ,B.SP_ID,B.SL from GTSP_DB A,GTSP_DBITEM B");
                sbSql.Append(" where A.JLBH=B.JLBH and A.FDBH=:FDBH");
                sbSql.Append(" and A.CXRQ1<=:CXRQ and A.CXRQ2>=:CXRQ");
                sbSql.Append(" order by A.JLBH,B.SP_ID");
                // A single DateTime.Now is bound to both date bounds, which are inclusive.
                DataTable dtResult = DbHelper.SelectAll(sbSql.ToString(), new { FDBH = storeId, CXRQ = DateTime.Now });

                PacketBill bill = null;
                foreach (DataRow row in dtResult.Rows)
                {
                    // This grouping depends on the order by JLBH; unsorted rows would split one
                    // bill into several PacketBill entries.
                    if (bill == null || bill.BillId != DbUtils.GetInt(row["JLBH"]))
                    {
                        bill = new PacketBill();
                        bill.BillId = DbUtils.GetInt(row["JLBH"]);
                        bill.Price = DbUtils.GetMoney(row["DBJ"]);
                        billList.Add(bill);
                    }
                    // If the same SP_ID appears twice in a bill, the indexer keeps the last row's
                    // count.
                    bill.GoodsCount[DbUtils.GetInt(row["SP_ID"])] = DbUtils.GetDouble(row["SL"]);
                }
            }
            catch (Exception e)
            {
                // On failure the returned list may be empty or hold only the bills read before the
                // error.
                LogHelper.Error("获取打包单据出错 ", e);
            }
            return billList;
        }
    }
}
