/*
 * Works out per-unit member discounts and stores them on each line's vipbill; line totals are
 * computed later from vipbill.DiscountOne by DiscountProc.ProcessDiscountByDiscount. ProcessVip
 * checks the card and the till, then acts on the card's discType. For discType 2 it uses the
 * line's VipPrice directly; for discType 1 it fetches rate bills from CRM and hands them to
 * ProcVipDiscount; discType 0 gives nothing. When the till's novip_sptype is "1", lines of
 * GoodsType 1 get no member discount.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CommonService;
using CommonService.PubData;
using CommonService.CrmData;
using BaseService.Common;
using CommonService.Utils.Common;
using PromotionService.Proc.VipDiscount.DB;

namespace PromotionService.Proc.VipDiscount.Proc
{
    public class ProcessVipProc
    {
        /// <summary>
        /// 处理会员折扣
        /// </summary>
        public static void ProcessVip(int storeId, string sktno, VipCard vipInfo, List<Goods> GoodsList)
        {
            if (vipInfo == null || vipInfo.cardId <= 0)
                return;
            string msg = "";
            MsgInfo msgInfo = null;
            CommonService.PubData.SKT skt;
            BaseService.Common.SKTProc.GetSKTInfo(sktno, storeId.ToString(), out skt, out msgInfo);
            if (skt == null)
            {
                return;
            }
            if (vipInfo.discType == 0)
            {
                return;
            }
            else if (vipInfo.discType == 2)     //会员优惠
            {
                foreach (var item in GoodsList)
                {
                    if ((skt.novip_sptype=="1")&&(item.GoodsType == 1))
                        continue;
                    // Only a VipPrice that is set and below the price counts; the difference is
                    // written into the vipbill already on the line, which must exist.
                    if (item.VipPrice != 0)
                    {
                        if (item.Price > item.VipPrice)
                        {
                            item.vipbill.DiscountMoneyOne = item.Price - item.VipPrice;
                            item.vipbill.DiscountOne = item.Price - item.VipPrice;
                        }
                    }
                }
            }
            else if (vipInfo.discType == 1)
            {
                List<VipDiscountBill> billList = VipDiscountBill_DBProc.GetVipDiscountBill(storeId, sktno, GoodsList, vipInfo, out msg);
                if (!string.IsNullOrEmpty(msg))
                    LogHelper.Info("ProcessVip", "获取会员折扣单据出错！" + msg);
                // billList may be null here, in which case ProcVipDiscount logs the call and
                // returns.
                ProcVipDiscount(storeId, GoodsList, billList, vipInfo,skt.novip_sptype);
            }
        }
        /// <summary>
        /// 应用会员打折优惠
        /// </summary>
        public static void ProcVipDiscount(int storeId, List<Goods> goodsList, List<VipDiscountBill> billList, VipCard vip,string novip_sptype)
        {
            if (goodsList.Count <= 0 || billList == null || vip == null || vip.discType == 0)
            {
                LogHelper.Info("", "计算会员折扣！商品数量："+ goodsList.Count + " 会员优惠方式："+vip?.discType); 
                return;
            }
            foreach (var goods in goodsList)
            {
                if ((novip_sptype=="1")&&(goods.GoodsType == 1))
                    continue;
                foreach (var item in billList)
                {
                    if (goods.CrmInx == item.GoodsInx)
                    {
                        if (vip.discType == 1)
                        {
                            // Rates outside (0, 1] are logged and that bill is skipped. Example:
                            // Price 1000 with DiscountRate 0.75 gives 250 off per unit.
                            if (item.DiscountRate <= 0 || item.DiscountRate > 1)
                            {
                                LogHelper.Info("", @"计算会员折扣！单据折扣率异常：" + item.DiscountRate);
                                continue;
                            }
                            item.DiscountMoneyOne = CommonUtils.RoundMoney(goods.Price * (1 - item.DiscountRate));
                            item.DiscountOne = CommonUtils.RoundMoney(goods.Price * (1 - item.DiscountRate));
                        }
                        else if (vip.discType == 2)
                        {
                            // For discType 2, the per-unit amount is price minus VipPrice and the
                            // rate is set to 1; a price below VipPrice skips the bill.
                            if (goods.Price < goods.VipPrice)
                            {
                                LogHelper.Info("", "计算会员折扣！商品价格小于会员价");
                                continue;
                            }
                            item.DiscountMoneyOne = CommonUtils.RoundMoney(goods.Price - goods.VipPrice);
                            item.DiscountOne = CommonUtils.RoundMoney(goods.Price - goods.VipPrice);
                            item.DiscountRate = 1;
                        }
                        else
                        {
                            continue;
                        }    
                        // The line keeps a reference to the matched bill, so when several valid
                        // bills share its index the last one wins.
                        goods.vipbill = item;   
                    }
                }                 
            }
        }
    }
}
