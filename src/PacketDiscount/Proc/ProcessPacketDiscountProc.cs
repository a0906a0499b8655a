/*
 * Applies packet prices to a ticket. For each packet bill of the store, the ticket must hold every
 * goods of the bill in at least the required quantity. If it does, the difference between those
 * goods' value and the packet price is spread over the matched lines as BackDiscount. Matched
 * lines are marked Packaged, so later bills cannot reuse them and the single-item settlement skips
 * them.
 */
using System.Collections.Generic;
using System.Linq;

using CommonService.PubData;
using CommonService.Utils.Common;
using PromotionService.Data;
using PromotionService.Proc.PacketDiscount.DB;

namespace PromotionService.Proc.PacketDiscount.Proc
{
    public class ProcessPacketDiscountProc
    {
        /// <summary>
        /// 打包优惠：小票包含打包单的全部商品及数量时，按打包价分摊折扣
        /// </summary>
        public static void ProcessPacketDiscount(List<Goods> ticket, int storeId)
        {
            foreach (PacketBill bill in GetPacketBillDBProc.GetPacketBillList(storeId))
            {
                List<Goods> packetGoods = new List<Goods>();
                foreach (var item in bill.GoodsCount)
                {
                    // Takes the first unpackaged line with this goods id and enough quantity; at
                    // the first goods with no such line the scan stops and the bill is skipped.
                    Goods goods = ticket.FirstOrDefault(g => !g.Packaged && g.Id == item.Key && g.SaleCount >= item.Value);
                    if (goods == null)
                    {
                        break;
                    }
                    packetGoods.Add(goods);
                }
                if (packetGoods.Count < bill.GoodsCount.Count)
                {
                    continue;
                }

                //原价合计与打包价的差额按金额分摊，最后一个商品取余数
                List<int> amounts = packetGoods.Select(g => CommonUtils.RoundMoney(g.Price * bill.GoodsCount[g.Id])).ToList();
                int total = amounts.Sum();
                int discount = total - bill.Price;
                int left = discount;
                for (int i = 0; i < packetGoods.Count; i++)
                {
                    Goods goods = packetGoods[i];
                    goods.Packaged = true;
                    goods.DiscountType = (int)CXLX.打包;
                    goods.DiscountBillId = bill.BillId;
                    if (i < packetGoods.Count - 1)
                    {
                        goods.BackDiscount = CommonUtils.RoundMoney((double)discount * amounts[i] / total);
                        left -= goods.BackDiscount;
                    }
                    else
                    {
                        goods.BackDiscount = left;
                    }
                }
            }
        }
    }
}
