/*
 * Runs a ticket through the platform promotion service and writes the outcome back onto the goods
 * lines. It reads store configuration and the platform interface parameters, then builds a
 * CXQueryRequest from the goods lines, payments and member card. It calls
 * PlatformProc.PlatformProcDiscount and replaces the promotion bills of each goods line the
 * response names, matched by CrmInx. Pre-sale, extension, buy and gift results are handed back
 * through out parameters, while canSales and tips report whether the sale may go on. An exception
 * while building the request or reading the response is logged and turns canSales to false.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using BaseService.Common;
using CommonService;
using CommonService.CrmData;
using CommonService.PubData;
using CommonService.Utils.Common;
using PlatformService.Data.PlatformDiscountData;
using PlatformService.Proc;

namespace PromotionService.Proc
{
    /// <summary>
    /// 平台计算促销接口
    /// </summary>
    public class PlatformDiscountProc
    {
        /// <summary>
        /// 处理服务器折扣
        /// </summary>
        public static void ProcessDiscount(int storeId, string orderNo, string ysbj, List<Goods> goodsList,
            List<TicketPayItem> payList, VipCard vip, string allResult,
            out List<CXYSD_JZRQItem> CXYSD_JZRQInfoList, out List<CXYSDExtInfo> CXYSDExtInfoList, out bool canSales,
            out List<GoodBuyInfo> goodBuyInfoList,
            out List<CxReqGoodGift> cxReqGoodGiftsList, out string tips,
            string mangerCard_CXDDH = "",
            int cxspxzbj = 0,
            string ysdbh = "",
            bool orderDisc = true
            )
        {
            // Outputs start as null lists, empty tips and canSales true; the early returns below
            // leave them that way.
            tips = "";
            CXYSD_JZRQInfoList = null;
            CXYSDExtInfoList = null;
            goodBuyInfoList = null;
            cxReqGoodGiftsList = null;
            canSales = true;

            #region prepare params
            var tmpConfigData = BaseService.Common.ConfigProc.GetConfigData(storeId.ToString(), out MsgInfo tmpMsg);
            // The caller's allResult is overwritten by the store's ZTCXJG setting, so the request
            // always carries the configured value.
            allResult = tmpConfigData.ZTCXJG;//获取中台计算促销结果参数

            string msg = null;
            var interfaceParam = CommonService.Pos_Interface.PosInterfaceProc.GetInterfaceParamBase(storeId.ToString(), ((int)CommonService.PubData.EnumPosInterface.PlatformDiscount).ToString(),ref msg);
            // Without platform interface parameters for the store, nothing is sent and no
            // promotion is written back.
            if (interfaceParam == null) return;

            var selfVip = ConfigurationManager.AppSettings["SelfVIPZKandCXZT"];
            // When the SelfVIPZKandCXZT setting is absent or N in any letter case, member
            // discounts are zeroed on every line first, so the request reports 0 as
            // GoodLpsVIPdiscount.
            if (string.IsNullOrEmpty(selfVip) || selfVip.ToUpper() == "N")
            {
                foreach (var item in goodsList)
                {
                    item.MemberDiscount = 0;
                }
            }
            #endregion
            var cxqueryInput = new CXQueryRequest();

            try
            {
                // Any value other than "1" is sent as "0".
                if (string.IsNullOrEmpty(ysbj) || ysbj != "1")
                {
                    ysbj = "0";
                }
                cxqueryInput.ysbj = ysbj; //预售标记
                cxqueryInput.allResult = allResult;
                cxqueryInput.ddbh = "";
                // The order number goes into the request only when orderDisc is true.
                if (orderDisc)
                {
                    cxqueryInput.ddbh = orderNo;
                }
                cxqueryInput.cxdbh = mangerCard_CXDDH; //卡券绑定促销代码 
                cxqueryInput.pYSDBH = ysdbh; //压岁钱绑定促销单代码

                // Every line gets a CrmInx equal to its position in goodsList, including lines
                // that are not sent, so response inx values map straight back to lines. Example:
                // with three lines where the second has PromotionGoodsbj "3", the request carries
                // inx 0 and 2.
                int i = -1; //商品行序号

                //组装商品信息
                foreach (var goods in goodsList)
                {
                    i++;
                    goods.CrmInx = i;

                    #region prepare TmpGoods
                    // amount and price are sent without the processing fee, which travels
                    // separately as jgf.
                    var tmpGoods = new CXGoods
                    {
                        amount = goods.SaleMoney - goods.ProcessingFee,
                        frontdiscount = goods.FrontDiscount,
                        frontdiscount_ts = goods.FrontDiscount_TS,
                        GoodLpsVIPdiscount = goods.MemberDiscount,
                        deptId = goods.DeptId.ToString(),
                        shopId = goods.ShopId.ToString(),
                        fdbh = storeId.ToString(),
                        goodId = goods.Id.ToString(),
                        inx = goods.CrmInx, //CrmInx为商品序号
                        num = goods.SaleCount,
                        price = goods.Price - goods.ProcessingFee,
                        stampBj = goods.Stamp,
                        erpId = interfaceParam.Val1,
                        channel = "1",
                        cxdbh = goods.Cxdbh, //卡券绑定促销代码 
                        cxfaxh = goods.Cxfaxh,
                        cxfaid = goods.Cxfaid,
                        jgf = goods.ProcessingFee,
                        discountcoupons = goods.DiscountCouponDiscount,
                        XJ_BARCODE = goods.Xj_Barcode, //如果对应的促销商品是新机零售促销商品，则inx必须与数据库中NEW_PRICE_DISCOUNT.XJ_BARCODE对应
                    };

                    // Lines flagged "3" are left out of the request and so receive no result
                    // below.
                    if (goods.PromotionGoodsbj == "3")
                        continue;
                    #endregion
                    cxqueryInput.goodList.Add(tmpGoods);
                }

                //组装支付方式
                if(payList!=null)
                foreach (var pay in payList)
                {
                    var payItem =
                        new CXPayMent
                        {
                            paymentFee = pay.PayAmount.ToString(),
                            payCode = pay.PayCode.ToString(),
                            payName = pay.PayName,
                            payType = pay.PayType.ToString(),
                            overflowAmount = pay.OverflowAmount.ToString()
                        };
                    cxqueryInput.paymentInfoList.Add(payItem);
                }

                //组装会员信息
                if (vip != null && vip.cardId > 0)
                {
                    var vipItem = new CXVip
                    {
                        vipCardNo = vip.cardCode,
                        vipId = vip.cardId.ToString(),
                        vipName = vip.vipName,
                        vipTye = vip.cardTypeId.ToString()
                    };
                    if (vip.vipCardGroupList != null)
                    {
                        vipItem.vipGroupInfoList = new List<CXVipGroup>();
                        foreach (var group in vip.vipCardGroupList)
                        {
                            var tmpVipGroup = new CXVipGroup()
                            {
                                vipGroupId = group.id,
                                vipGroupName = group.name
                            };
                            vipItem.vipGroupInfoList.Add(tmpVipGroup);
                        }
                    }
                    cxqueryInput.vipInfo = vipItem;
                }
                else
                {
                    cxqueryInput.vipInfo = null;
                }
                CXQueryResponse cxqueryResult = PlatformService.Proc.PlatformProc.PlatformProcDiscount(
                    storeId.ToString(), orderNo, cxqueryInput, out msg);

                // A null response returns with no promotion written back and canSales still true.
                if (cxqueryResult == null)
                {
                    return;
                }

                #region process cxqueryResult
                //商品列表
                if (cxqueryResult.goodDiscountDetailInfoList != null &&
                    cxqueryResult.goodDiscountDetailInfoList.Count > 0)
                {
                    foreach (var discountItem in cxqueryResult.goodDiscountDetailInfoList)
                    {
                        foreach (var goods in goodsList)
                        {
                            // A matched line is first stripped of its earlier discounts and bills,
                            // so the response replaces them rather than adding to them. canSales
                            // becomes false if any matched result says its line cannot be sold.
                            if (goods.CrmInx == discountItem.inx)
                            {
                                goods.ClearDiscount(true);
                                goods.DiscountBillList.Clear();
                                goods.DecreasePreferential = 0;
                                canSales = canSales && discountItem.canSales;

                                // A negative margin on an ordinary line ("0") leaves that line
                                // with its discounts cleared and no bills, sets tips and moves on;
                                // the coupon clearing below is skipped for it.
                                if (discountItem.ML < 0 && goods.PromotionGoodsbj == "0")
                                {
                                    tips = "折扣出现负毛利，故不执行！";
                                    LogHelper.Info("ProcessDiscount", "中台接口计算促销返回负毛利！" + orderNo);
                                    continue;
                                }

                                var discountFlag = false;
                                foreach (var billItem in discountItem.discountDetailInfoList)
                                {
                                    // num, discountFee and cxfs are parsed from strings. A value
                                    // that does not parse throws and ends in the catch below, and
                                    // lines handled before it stay changed.
                                    var discountBill = new GoodsDiscountBill
                                    {
                                        Cxdbh = billItem.cxdbh,
                                        CxdInx = billItem.cxdInx,
                                        Inx = billItem.CXD_INDEXID,
                                        Cxfaid = billItem.cxfaid,
                                        Cxhdbh = billItem.cxhdbh,
                                        DiscountCount = double.Parse(billItem.num),
                                        DiscountMoney = int.Parse(billItem.discountFee),
                                        DiscountType = int.Parse(billItem.cxfs),
                                        Ftbl = billItem.ftbl,
                                        Ssftfs = billItem.ssftfs,
                                        Jkd = billItem.jkd,
                                        Cxjj_hs = billItem.cxjj_hs,
                                        VipDiscountType = int.Parse(billItem.cxfs)
                                    };

                                    // A bill with cxfs 24 keeps the line's coupon discount;
                                    // without one, the coupon amount and coupon bills are dropped
                                    // once all bills of the line are read.
                                    if (int.Parse(billItem.cxfs) == 24)
                                    {
                                        discountFlag = true;
                                    }
                                    // With cxspxzbj set to 1, bills of cxfs 9 or 10 take their
                                    // promotion identifiers from the result line. They fall back
                                    // to the goods' own Cxdbh, Cxfaxh and Cxfaid when the result
                                    // has no cxdbh, and an empty or literal "null" index or plan
                                    // id becomes "0".
                                    if (cxspxzbj == 1 && (int.Parse(billItem.cxfs) == 10 || int.Parse(billItem.cxfs) == 9))
                                    {
                                        discountBill.Cxdbh = discountItem.cxdbh;
                                        discountBill.CxdInx = discountItem.cxfaxh;
                                        discountBill.Cxfaid = discountItem.cxfaid;
                                        if (string.IsNullOrEmpty(discountBill.Cxdbh))
                                        {
                                            discountBill.Cxdbh = goods.Cxdbh;
                                            discountBill.CxdInx = goods.Cxfaxh;
                                            discountBill.Cxfaid = goods.Cxfaid;
                                        }
                                        if (string.IsNullOrEmpty(discountBill.CxdInx)||discountBill.CxdInx=="null")
                                        {
                                            discountBill.CxdInx = "0";
                                        }
                                        if (string.IsNullOrEmpty(discountBill.Cxfaid)||discountBill.Cxfaid=="null")
                                        {
                                            discountBill.Cxfaid = "0";
                                        }
                                    }
                                    discountBill.DiscountContent = billItem.cxcontent;
                                    goods.DiscountBillList.Add(discountBill);
                                }

                                if (!discountFlag)
                                {
                                    goods.DiscountCouponDiscount = 0;
                                    goods.DiscountCouponBillList.Clear();
                                }
                            }
                        }
                    }
                }

                //预售单
                if (cxqueryResult.CXYSD_JZRQInfo != null &&
                    cxqueryResult.CXYSD_JZRQInfo.CXYSD_JZRQInfoList != null)
                {
                    // The pre-sale list is passed out whenever it is present, even when empty.
                    CXYSD_JZRQInfoList = cxqueryResult.CXYSD_JZRQInfo.CXYSD_JZRQInfoList;
                }

                //压岁钱
                if (cxqueryResult.CXYSDExtInfoList != null &&
                    cxqueryResult.CXYSDExtInfoList.Count > 0)
                {
                    // Extension, buy and gift lists are passed out only when they hold entries;
                    // otherwise the out value stays null.
                    CXYSDExtInfoList = cxqueryResult.CXYSDExtInfoList;
                }

                //GoodBuy
                if (cxqueryResult.goodBuyInfoList != null && cxqueryResult.goodBuyInfoList.Count > 0)
                {
                    goodBuyInfoList = cxqueryResult.goodBuyInfoList;
                }

                //赠品
                if (cxqueryResult.cxReqGoodGiftsList != null && cxqueryResult.cxReqGoodGiftsList.Count > 0)
                {
                    cxReqGoodGiftsList = cxqueryResult.cxReqGoodGiftsList;
                }
                if (cxqueryResult.cxReqGoodGiftsList_YHC != null && cxqueryResult.cxReqGoodGiftsList_YHC.Count > 0)
                {
                    // YHC gift groups are flattened into one CxReqGoodGift per detail entry, each
                    // carrying the group's cxdbh and ZPSL, and appended after any ordinary gifts.
                    cxReqGoodGiftsList = cxReqGoodGiftsList ?? new List<CxReqGoodGift>();
                    foreach (var item in cxqueryResult.cxReqGoodGiftsList_YHC)
                    {
                        foreach (var item_mx in item.GoodGiftsInfo_MX)
                        {
                            var cxReqGoodGift = new CxReqGoodGift()
                            {
                                cxdbh = item.cxdbh,
                                ZPSL = item.ZPSL,
                                goodId = item_mx.goodId,
                                DEPTID = item_mx.DEPTID,
                                SHOPID = item_mx.SHOPID,
                                CompensationAmount = item_mx.CompensationAmount
                            };
                            cxReqGoodGiftsList.Add(cxReqGoodGift);
                        }
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any exception is logged with the order number and blocks the sale; earlier
                // changes to goods lines stay in place.
                LogHelper.Info("ProcessDiscount", "中台接口计算促销异常！" + orderNo, ex.Message, "");
                canSales = false;
                tips = "中台接口计算促销异常！";
            }
        }
    }
}
