/*
 * Settles single-item promotions for ticket lines in two passes. ProcessOneGoodsDiscount_Bar looks
 * up, for each line, the promotion bill that matches its DiscountType. It stores that bill on the
 * line and hands the line to that promotion's own processor. ProcessDiscountByDiscount then reads
 * the stored bill together with the line's vipbill and writes the line totals BackDiscount and
 * MemberDiscount. The second pass reads limitsalebill, backdiscountbill, dmbill, countdiscountbill
 * and vipbill without null checks, so the bill for the line's type and its vipbill must be set
 * before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonService.PubData;
using CommonService.CrmData;
using CommonService.Utils.Common;
using PromotionService.Proc.BackDiscount.DB;
using PromotionService.Proc.LimitSaleDiscount.DB;
using PromotionService.Proc.BackDiscount;
using PromotionService.Proc.LimitSaleDiscount.Proc;

namespace PromotionService.Proc
{
    public class DiscountProc
    {
        /// <summary>
        /// 单品组合(条码组合)优惠
        /// 买多少优惠多少
        /// </summary>
        /// <param name="storeId">门店编号</param>
        /// <param name="goodsList">商品清单</param>
        /// <param name="vip">会员信息</param>
        public static void ProcessOneGoodsDiscount_Bar(int storeId, List<Goods> goodsList, VipCard vip)
        {
            double dblDiscounted = 0;
            foreach (var item in goodsList)
            {
                //单品优惠中返利单据

                if (item.DiscountType == (int)DiscoutMethodType.BackDiscount)
                {
                    // A missing bill or a BillId of 0 or less leaves the line untouched and moves
                    // on to the next one; the limit-sale branch below skips only on null.
                    item.backdiscountbill = GetBackDiscountBilDBProc.GetBackDiscountBill(storeId, item.Id, item.DeptId);
                    if (item.backdiscountbill == null || item.backdiscountbill.BillId <= 0)
                    {
                        continue;
                    }
                    BackDiscountProc.ProcessBackDiscount(storeId, item, dblDiscounted);
                }

                //单品优惠中限时单据
                else if (item.DiscountType == (int)DiscoutMethodType.LimitDiscount)
                {
                    item.limitsalebill = GetLimitSaleBillDBProc.GetLimitSaleBill(item.Id, storeId);
                    if (item.limitsalebill == null)
                    {
                        continue;
                    }
                    LimitSaleProc.ProcessLimitSale(storeId, vip, item, dblDiscounted);
                }

                else if (item.DiscountType == (int)DiscoutMethodType.GroupBuyDiscount)
                {
                    // Group-buy lines get no processing in this pass.
                    continue;
                }
                else if (item.DiscountType == (int)DiscoutMethodType.MDDiscount)
                {
                    item.dmbill = DMDiscount.DB.GetDmBillDBProc.GetDmBill(item.Id, storeId);

                    DMDiscount.Proc.DMProc.ProcessDM(item);
                }

            }
        }


        /// <summary>
        /// 单品优惠取优
        /// </summary>
        /// <param name="item"></param>
        public static void ProcessDiscountByDiscount(int storeId, Goods item)
        {
            // Lines already claimed by a packet discount (Packaged) or carrying a front discount
            // keep their current amounts.
            if (item.Packaged) return;
            if (item.FrontDiscount != 0) return;
            int BackDiscount = 0; 
            int MemberDiscount = 0;
            // VipDiscountType starts at 1, so limit-sale lines, count-discount lines and lines of
            // any other type are settled by the best-of rule below; for types not listed here
            // BackDiscount stays 0.
            int VipDiscountType = 1;

            if (item.DiscountType == (int)DiscoutMethodType.LimitDiscount) //限时
            {
                BackDiscount = item.limitsalebill.DiscountOne; 
                VipDiscountType =1; 
                item.DiscountBillId = item.limitsalebill.BillId;
                item.DiscountBillInx = item.limitsalebill.Inx;
            }

            else if (item.DiscountType == (int)DiscoutMethodType.BackDiscount) //返利
            {
                BackDiscount = item.backdiscountbill.DiscountOne;
                VipDiscountType = item.backdiscountbill.VipDiscountType;
                item.DiscountBillId = item.backdiscountbill.BillId;
                item.DiscountBillInx = item.backdiscountbill.Inx;
            }
            else if (item.DiscountType == (int)DiscoutMethodType.MDDiscount) //满减
            {
                BackDiscount = item.dmbill.DiscountOne;
                VipDiscountType = item.dmbill.VipDiscountType;
                item.DiscountBillId = item.dmbill.BillId;
                item.DiscountBillInx = item.dmbill.Inx;
            }
            else if (item.DiscountType == (int)DiscoutMethodType.CountDiscount) //满数量
            {
                BackDiscount = item.countdiscountbill.DiscountOne;
                item.DiscountBillId = item.countdiscountbill.BillId;
                item.DiscountBillInx = item.countdiscountbill.Inx;
            }
            // Mode 0 stacks both discounts: the promotion's per-unit amount covers DiscountCount
            // units and the member per-unit amount covers the remaining units. Example:
            // BackDiscount 200, vip DiscountOne 100, SaleCount 3 and DiscountCount 2 give
            // BackDiscount 400 and MemberDiscount 100.
            if (VipDiscountType == 0) //设置系统VIP优惠  
            {
                item.BackDiscount = BackDiscount;
                item.BackDiscount = CommonUtils.RoundMoney((item.BackDiscount * item.DiscountCount));
                item.MemberDiscount = CommonUtils.RoundMoney((item.vipbill.DiscountOne * ((item.SaleCount - item.DiscountCount))));

            }
            else if (VipDiscountType == 1) //设置VIP优惠 取最优
            {
                // Mode 1 compares the per-unit amounts. If the promotion gives at least as much as
                // the member discount, it is applied as in mode 0; otherwise the promotion is
                // dropped and the member amount covers every unit. Example: a promotion of 150
                // against a member amount of 200 with SaleCount 3 gives BackDiscount 0 and
                // MemberDiscount 600.
                if (BackDiscount >= item.vipbill.DiscountOne)
                {
                    item.BackDiscount = BackDiscount;
                    item.BackDiscount = CommonUtils.RoundMoney((item.BackDiscount * item.DiscountCount));
                    item.MemberDiscount = CommonUtils.RoundMoney((item.vipbill.DiscountOne * ((item.SaleCount - item.DiscountCount))));

                }

                else
                {
                    item.BackDiscount = 0;
                    item.MemberDiscount = CommonUtils.RoundMoney((item.vipbill.DiscountOne * (item.SaleCount )));
                }

            }
            else if (VipDiscountType == 2) //抹零
            {
                item.BackDiscount = BackDiscount;
                // Mode 2 applies the member rate to the price left after the per-unit promotion
                // and caps the result at that remainder. Example: Price 1000, BackDiscount 200 and
                // DiscountRate 0.75 give 200 per unit. With DiscountCount 2, SaleCount 3 and vip
                // DiscountOne 100, the line ends with BackDiscount 400 and MemberDiscount 400 +
                // 100 = 500.
                MemberDiscount = CommonUtils.RoundMoney(((item.Price - item.BackDiscount) * (1 - item.vipbill.DiscountRate)));
                MemberDiscount = Math.Min(MemberDiscount, (item.Price - item.BackDiscount));
                item.BackDiscount = CommonUtils.RoundMoney((item.BackDiscount * item.DiscountCount));
                item.MemberDiscount = CommonUtils.RoundMoney((MemberDiscount * item.DiscountCount));
                item.MemberDiscount += CommonUtils.RoundMoney((item.vipbill.DiscountOne * ((item.SaleCount - item.DiscountCount))));
            }

        }
    }
}
