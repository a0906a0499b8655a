/*
 * Fetches member discount rates for the ticket's goods from CRM and turns them into
 * VipDiscountBill objects. It looks up the till configuration, builds a GetVipDiscToCrmReq with
 * one entry per goods line, and calls CrmDeal.GetVipDiscToCrm. Each returned article is mapped to
 * a bill keyed by the line index. The result is null when the till is unknown, when the CRM call
 * reports failure or when no article comes back.
 */
using System;
using System.Collections.Generic;

using CommonService.PubData;
using CommonService.CrmData;

using CrmService.Deal;
using CrmService.Data;

namespace PromotionService.Proc.VipDiscount.DB
{
    public class VipDiscountBill_DBProc
    {
        /// <summary>
        /// 从CRM取VIP折扣单据
        /// </summary>
        public static List<VipDiscountBill> GetVipDiscountBill(int storeId, string sktno, List<Goods> goodList, VipCard vip, out string msg)
        {
            List<VipDiscountBill> billList = null;
            msg = "";
            SKT skt;
            MsgInfo msgInfo;
            BaseService.Common.SKTProc.GetSKTInfo(sktno, "", out skt, out msgInfo);
            if (skt == null)
            {
                // An unknown till returns null with an error text in msg and sends no request.
                msg = ErrorMsg.E2001("没有查到款台配置").msg;
                return billList;
            }
            try
            {
                GetVipDiscToCrmReq getVipDiscReq = new GetVipDiscToCrmReq();
                getVipDiscReq.Sktno = sktno;
                getVipDiscReq.VipId = vip.cardId;
                getVipDiscReq.VipType = vip.cardTypeId;   //VIP类型
                int i = 0;
                foreach (var item in goodList)
                {
                    // CrmInx is set to the line's position here; ProcVipDiscount later pairs each
                    // bill with the goods whose CrmInx equals the bill's GoodsInx.
                    item.CrmInx = i;
                    // For the MUSE project the department is sent as the numeric DeptId, and for
                    // any other project as DeptCode.
                    if (skt.projectCode == ((int)ProjectCode.MUSE).ToString())
                    {
                        DeptArticleCode deptgoodItem = new DeptArticleCode() //优惠商品信息
                        {
                            ArticleCode = item.Code,
                            DeptCode = item.DeptId.ToString(),
                            GoodInx = item.CrmInx
                        };
                        getVipDiscReq.GoodList.Add(deptgoodItem);
                    }
                    else
                    {
                        DeptArticleCode deptgoodItem = new DeptArticleCode() //优惠商品信息
                        {
                            ArticleCode = item.Code,
                            DeptCode = item.DeptCode,
                            GoodInx = item.CrmInx
                        };
                        getVipDiscReq.GoodList.Add(deptgoodItem);
                    }
                    i++;
                }

                List<ArticleVipDisc> articlelist = new List<ArticleVipDisc>();
                bool result = CrmDeal.GetVipDiscToCrm(getVipDiscReq, ref articlelist, ref msg);
                if (!result)
                {
                    return billList;
                }
                if (articlelist.Count > 0)
                {
                    billList = new List<VipDiscountBill>();
                    foreach (var item in articlelist)
                    {
                        // zkType chooses the rate. Empty or "0" takes DiscRate, "1" takes
                        // MultiDiscRate, and "2" or any other value adds no bill, so the list can
                        // come back empty but not null.
                        if (string.IsNullOrEmpty(vip.zkType) || vip.zkType == "0")
                        {
                            VipDiscountBill disbill = new VipDiscountBill
                            {
                                BillId = item.DiscBillId,
                                DiscountRate = item.DiscRate,
                                RoundingType = item.PrecisionType,
                                GoodsInx = item.GoodInx
                            };
                            billList.Add(disbill);
                        }
                        else if (!string.IsNullOrEmpty(vip.zkType) && vip.zkType == "1")
                        {
                            VipDiscountBill disbill = new VipDiscountBill
                            {
                                BillId = item.DiscBillId,
                                DiscountRate = item.MultiDiscRate,
                                RoundingType = item.PrecisionType,
                                GoodsInx = item.GoodInx
                            };
                            billList.Add(disbill);
                        }
                        else if (!string.IsNullOrEmpty(vip.zkType) && vip.zkType == "2")
                        {
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a null vip, returns billList as built so far,
                // with the message set.
                msg = @"查询会员折扣单据出错: " + ex.Message;
                return billList;
            }
            return billList;
        }
    }
}
