// 替代件：中台促销服务器是另一系统的促销引擎，不在此重建。
// 这是一个简单的替代实现（stubs/PlatformService）：按 PT_CXSP 表中商品的促销（单号、促销方式、折扣率、成本价）逐行计算。
using System;
using System.Collections.Generic;
using System.Data;
using CommonService.Utils.Common;
using CommonService.Utils.Db;
using PlatformService.Data.PlatformDiscountData;

namespace PlatformService.Data.PlatformDiscountData
{
    public class CXQueryRequest
    {
        public string ysbj { get; set; }
        public string allResult { get; set; }
        public string ddbh { get; set; }
        public string cxdbh { get; set; }
        public string pYSDBH { get; set; }
        public List<CXGoods> goodList { get; set; } = new List<CXGoods>();
        public List<CXPayMent> paymentInfoList { get; set; } = new List<CXPayMent>();
        public CXVip vipInfo { get; set; }
    }

    public class CXGoods
    {
        public int amount { get; set; }
        public int frontdiscount { get; set; }
        public int frontdiscount_ts { get; set; }
        public int GoodLpsVIPdiscount { get; set; }
        public string deptId { get; set; }
        public string shopId { get; set; }
        public string fdbh { get; set; }
        public string goodId { get; set; }
        public int inx { get; set; }
        public double num { get; set; }
        public int price { get; set; }
        public int stampBj { get; set; }
        public string erpId { get; set; }
        public string channel { get; set; }
        public string cxdbh { get; set; }
        public string cxfaxh { get; set; }
        public string cxfaid { get; set; }
        public int jgf { get; set; }
        public int discountcoupons { get; set; }
        public string XJ_BARCODE { get; set; }
    }

    public class CXPayMent
    {
        public string paymentFee { get; set; }
        public string payCode { get; set; }
        public string payName { get; set; }
        public string payType { get; set; }
        public string overflowAmount { get; set; }
    }

    public class CXVip
    {
        public string vipCardNo { get; set; }
        public string vipId { get; set; }
        public string vipName { get; set; }
        public string vipTye { get; set; }
        public List<CXVipGroup> vipGroupInfoList { get; set; }
    }

    public class CXVipGroup
    {
        public string vipGroupId { get; set; }
        public string vipGroupName { get; set; }
    }

    public class CXQueryResponse
    {
        public List<CXGoodDiscountDetail> goodDiscountDetailInfoList { get; set; } = new List<CXGoodDiscountDetail>();
        public CXYSD_JZRQInfo CXYSD_JZRQInfo { get; set; }
        public List<CXYSDExtInfo> CXYSDExtInfoList { get; set; }
        public List<GoodBuyInfo> goodBuyInfoList { get; set; }
        public List<CxReqGoodGift> cxReqGoodGiftsList { get; set; }
        public List<CxReqGoodGiftYHC> cxReqGoodGiftsList_YHC { get; set; }
    }

    public class CXGoodDiscountDetail
    {
        public int inx { get; set; }
        public bool canSales { get; set; }
        public double ML { get; set; }
        public string cxdbh { get; set; }
        public string cxfaxh { get; set; }
        public string cxfaid { get; set; }
        public List<CXDiscountDetail> discountDetailInfoList { get; set; } = new List<CXDiscountDetail>();
    }

    public class CXDiscountDetail
    {
        public string cxdbh { get; set; }
        public string cxdInx { get; set; }
        public string CXD_INDEXID { get; set; }
        public string cxfaid { get; set; }
        public string cxhdbh { get; set; }
        public string num { get; set; }
        public string discountFee { get; set; }
        public string cxfs { get; set; }
        public string ftbl { get; set; }
        public string ssftfs { get; set; }
        public string jkd { get; set; }
        public string cxjj_hs { get; set; }
        public string cxcontent { get; set; }
    }

    public class CXYSD_JZRQInfo
    {
        public List<CXYSD_JZRQItem> CXYSD_JZRQInfoList { get; set; }
    }

    public class CXYSD_JZRQItem
    {
    }

    public class CXYSDExtInfo
    {
    }

    public class GoodBuyInfo
    {
    }

    public class CxReqGoodGift
    {
        public string cxdbh { get; set; }
        public string ZPSL { get; set; }
        public string goodId { get; set; }
        public string DEPTID { get; set; }
        public string SHOPID { get; set; }
        public string CompensationAmount { get; set; }
    }

    public class CxReqGoodGiftYHC
    {
        public string cxdbh { get; set; }
        public string ZPSL { get; set; }
        public List<CxReqGoodGiftMX> GoodGiftsInfo_MX { get; set; } = new List<CxReqGoodGiftMX>();
    }

    public class CxReqGoodGiftMX
    {
        public string goodId { get; set; }
        public string DEPTID { get; set; }
        public string SHOPID { get; set; }
        public string CompensationAmount { get; set; }
    }
}

namespace PlatformService.Proc
{
    public class PlatformProc
    {
        /// <summary>
        /// 逐行计算促销：折扣额 = 金额 × (1 - 折扣率)，毛利 = 金额 - 折扣额 - 成本价 × 数量
        /// </summary>
        public static CXQueryResponse PlatformProcDiscount(string storeId, string orderNo, CXQueryRequest request, out string msg)
        {
            msg = "";
            var response = new CXQueryResponse();
            foreach (var good in request.goodList)
            {
                var detail = new CXGoodDiscountDetail { inx = good.inx, canSales = true };
                DataTable table = DbHelper.SelectAll("select CXDBH,CXFS,ZKL,CBJ from PT_CXSP where SP_ID=:SPID", new { SPID = good.goodId });
                int cost = 0;
                int discountFee = 0;
                if (table.Rows.Count > 0)
                {
                    DataRow row = table.Rows[0];
                    cost = CommonUtils.RoundMoney(DbUtils.GetMoney(row["CBJ"]) * good.num);
                    discountFee = CommonUtils.RoundMoney(good.amount * (1 - DbUtils.GetDouble(row["ZKL"])));
                    detail.cxdbh = row["CXDBH"].ToString();
                    detail.discountDetailInfoList.Add(new CXDiscountDetail
                    {
                        cxdbh = detail.cxdbh,
                        cxdInx = "0",
                        cxfs = DbUtils.GetInt(row["CXFS"]).ToString(),
                        num = good.num.ToString(),
                        discountFee = discountFee.ToString()
                    });
                }
                detail.ML = good.amount - discountFee - cost;
                response.goodDiscountDetailInfoList.Add(detail);
            }
            return response;
        }
    }
}
