/*
 * Looks up the counter discount bill for one goods line and, when a bill with a positive id is
 * found, works out how many units it covers and the discount per unit, writing the results onto
 * the goods. ProcessOneGoodsBackDiscount_GZ has to run first, because ProcessBackDiscount reads
 * goods.backdiscountbill without checking it for null.
 */
using CommonService.PubData;
using CommonService.Utils.Common;
using PromotionService.Proc.BackDiscount.DB;
using System;
using System.Linq;

namespace PromotionService.Proc.BackDiscount
{
    public class BackDiscountProc
    {
        /// <summary>
        /// 柜台专柜折扣处理
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="goods"></param>
        /// <param name="fDiscounted"></param>
        public static void ProcessOneGoodsBackDiscount_GZ(int storeId, Goods goods, double fDiscounted)
        {
            // The bill is stored on the goods even when it is null, so an earlier bill on this
            // goods is always replaced.
            goods.backdiscountbill = GetBackDiscountBilDBProc.GetBackDiscountBill(storeId, goods.Id, goods.DeptId);

            // A null bill means no row, a row with a non-positive BJ_CJ, or a query error; in
            // these cases the goods keeps its earlier discount fields.
            if (goods.backdiscountbill != null && goods.backdiscountbill.BillId > 0)
            {
                ProcessBackDiscount(storeId, goods, fDiscounted);
            }
        }

        /// <summary>
        /// 专柜折扣计算
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="goods"></param>
        /// <param name="fDiscounted"></param>
        public static void ProcessBackDiscount(int storeId, Goods goods, double fDiscounted)
        {
            double dblDiscount_Quantity = 0;//折扣数量
            int iPrice = 0;//折扣价

            //获取商品数量，和专柜单折扣的数量做比较
            if (goods.backdiscountbill.LimitCount != 0)
            {
                // The quantity still allowed is LimitCount minus DiscountedCount, fDiscounted and
                // the goods' current DiscountCount, capped by SaleCount; e.g. limit 10,
                // fDiscounted 3, DiscountCount 2 and SaleCount 8 give min(8, 5) = 5. DiscountCount
                // is read here before it is overwritten below.
                dblDiscount_Quantity = Math.Min(goods.SaleCount, (goods.backdiscountbill.LimitCount - goods.backdiscountbill.DiscountedCount - fDiscounted) - goods.DiscountCount);
            }
            else
            {
                dblDiscount_Quantity = goods.SaleCount;
            }
            // A used-up or overdrawn limit gives a negative result, which becomes zero, so the
            // total discount below is zero.
            if (dblDiscount_Quantity <= 0)
            {
                dblDiscount_Quantity = 0;
            }

            // DiscountRate is applied as Price × (1 − rate): price 1000 at rate 0.8 gives 200 off
            // per unit, and the loader's fallback rate of 1 gives 0.
            if (goods.backdiscountbill.DiscountRate > 0)
            {
                iPrice = Convert.ToInt32(goods.Price * (1 - goods.backdiscountbill.DiscountRate));
            }
            else
            {
                // With no rate, the bill's fixed discount amount is used as the per-unit discount.
                iPrice = goods.backdiscountbill.DiscountMoney;
            }

            goods.backdiscountbill.DiscountOne = iPrice; //折扣单的单品折扣额信息

            goods.DiscountCount = dblDiscount_Quantity;	// 专柜单的折扣数量
            // The total is the per-unit discount times the allowed quantity, e.g. 200 × 5 = 1000,
            // then rounded by RoundMoney.
            goods.BackDiscount = CommonUtils.RoundMoney(Math.Round(iPrice * goods.DiscountCount));		// 专柜单的折扣总额
            goods.IRefNo_ZK = goods.backdiscountbill.Refno;
            goods.DiscountType = (int)CXLX.非会员折扣;
        }
    }
}
