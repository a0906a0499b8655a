/*
 * Types that carry a sale through the promotion steps, with all money in fen. Goods is the ticket
 * line that each step reads and updates: bills are attached to it and discount fields are filled
 * in. The bill classes hold per-promotion data, GoodsDiscountBill holds per-line platform results,
 * and TMbJzD holds full-reduction working data. SKT, ConfigData and MsgInfo are filled by
 * BaseProc, and the enums give the codes compared against Goods.DiscountType.
 */
using System;
using System.Collections.Generic;

namespace CommonService.PubData
{
    /// <summary>
    /// 销售商品行（金额单位：分）
    /// </summary>
    public class Goods : ICloneable
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public int DeptId { get; set; }
        public string DeptCode { get; set; }
        public int ShopId { get; set; }
        public int GoodsType { get; set; }
        /// <summary>
        /// Unit price in fen; Program.cs sets SaleMoney to (int)(Price × SaleCount).
        /// </summary>
        public int Price { get; set; }
        public int VipPrice { get; set; }
        public double SaleCount { get; set; }
        public int SaleMoney { get; set; }
        public int ProcessingFee { get; set; }
        public int Stamp { get; set; }
        /// <summary>
        /// Holds a DiscoutMethodType value, or 0 when no per-item method was given; Program.cs uses
        /// 0 to pick goods for the counter discount pass.
        /// </summary>
        public int DiscountType { get; set; }
        public int DiscountBillId { get; set; }
        public int DiscountBillInx { get; set; }
        public double DiscountCount { get; set; }
        public int FrontDiscount { get; set; }
        public int FrontDiscount_TS { get; set; }
        public int BackDiscount { get; set; }
        public int MemberDiscount { get; set; }
        public int DecreaseDiscount { get; set; }
        public int DecreasePreferential { get; set; }
        public int Discount { get; set; }
        public int PreferentialMoney { get; set; }
        public int DiscountCouponDiscount { get; set; }
        public int IRefNo_ZK { get; set; }
        public int OddEven { get; set; }
        public int CrmInx { get; set; }
        public bool Packaged { get; set; }
        public string PromotionGoodsbj { get; set; }
        public string Cxdbh { get; set; }
        public string Cxfaxh { get; set; }
        public string Cxfaid { get; set; }
        public string Xj_Barcode { get; set; }
        /// <summary>
        /// These four bill references start null and stay null when no bill is found; Program.cs
        /// checks the one matching DiscountType before calling ProcessDiscountByDiscount.
        /// </summary>
        public BackDiscountBill backdiscountbill { get; set; }
        public LimitSaleBill limitsalebill { get; set; }
        public DmBill dmbill { get; set; }
        public CountDiscountBill countdiscountbill { get; set; }
        /// <summary>
        /// Starts as a non-null bill with DiscountRate 1, so it can be read without a null check.
        /// </summary>
        public VipDiscountBill vipbill { get; set; } = new VipDiscountBill();
        /// <summary>
        /// Program.cs fills this list per goods before any processing step runs.
        /// </summary>
        public List<CountDiscountBill> countdiscountbillList { get; set; } = new List<CountDiscountBill>();
        /// <summary>
        /// Starts empty, so the Count printed by Program.cs is 0 unless a step adds entries.
        /// </summary>
        public List<GoodsDiscountBill> DiscountBillList { get; set; } = new List<GoodsDiscountBill>();
        public List<GoodsDiscountBill> DiscountCouponBillList { get; set; } = new List<GoodsDiscountBill>();

        /// <summary>
        /// MemberwiseClone is shallow: the bill objects and lists are shared, so adding to a
        /// clone's DiscountBillList also changes the original's.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// 清除本地计算的折扣（由中台结果替换）
        /// </summary>
        public void ClearDiscount(bool clearMember)
        {
            BackDiscount = 0;
            DecreaseDiscount = 0;
            DiscountCount = 0;
            DiscountBillId = 0;
            DiscountBillInx = 0;
            if (clearMember)
            {
                MemberDiscount = 0;
            }
        }
    }

    public class BackDiscountBill
    {
        public int BillId { get; set; }
        public int Inx { get; set; }
        public int Refno { get; set; }
        public int DicountPrecision { get; set; }
        public int DiscountMoney { get; set; }
        public double LimitCount { get; set; }
        public double DiscountRate { get; set; }
        public double DiscountedCount { get; set; }
        public int VipDiscountType { get; set; }
        public int DiscountOne { get; set; }
    }

    public class LimitSaleBill
    {
        public int BillId { get; set; }
        public int Inx { get; set; }
        public int CustomerType { get; set; }
        public int BillType { get; set; }
        public int Price { get; set; }
        public double LimitCount { get; set; }
        public double LimitCount_Day { get; set; }
        public double LimitCount_Activity { get; set; }
        public double SelledCount_Day { get; set; }
        public double SelledCount_Activity { get; set; }
        public int DiscountOne { get; set; }
    }

    public class DmBill
    {
        public int BillId { get; set; }
        public int Inx { get; set; }
        public int Refno { get; set; }
        public int Price { get; set; }
        public int VipDiscountType { get; set; }
        public int DiscountOne { get; set; }
    }

    public class CountDiscountBill : ICloneable
    {
        public int BillId { get; set; }
        public int Inx { get; set; }
        public int Spid { get; set; }
        public double MinCount { get; set; }
        public double MaxCount { get; set; }
        public int DiscountMode { get; set; }
        public int DiscountType { get; set; }
        public double DiscountRate { get; set; }
        public int DiscountPrice { get; set; }
        public double OddDiscountRate { get; set; }
        public double EvenDiscountRate { get; set; }
        public int DiscountOne { get; set; }

        /// <summary>
        /// Every member is a value type, so the shallow copy is a full copy.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    public class VipDiscountBill
    {
        public int BillId { get; set; }
        /// <summary>
        /// 折扣率，1为不打折
        /// </summary>
        public double DiscountRate { get; set; } = 1;
        public int RoundingType { get; set; }
        public int GoodsInx { get; set; }
        public int DiscountMoneyOne { get; set; }
        public int DiscountOne { get; set; }
    }

    public class GoodsDiscountBill
    {
        public string Cxdbh { get; set; }
        public string CxdInx { get; set; }
        public string Inx { get; set; }
        public string Cxfaid { get; set; }
        public string Cxhdbh { get; set; }
        public double DiscountCount { get; set; }
        public int DiscountMoney { get; set; }
        public int DiscountType { get; set; }
        public string Ftbl { get; set; }
        public string Ssftfs { get; set; }
        public string Jkd { get; set; }
        public string Cxjj_hs { get; set; }
        public int VipDiscountType { get; set; }
        public string DiscountContent { get; set; }
    }

    public class Mbjz_RuleInfo
    {
        public int MMBJZXE { get; set; }
        public int MXSJE { get; set; }
        public int MZKJE { get; set; }
        public int MMBJZQD { get; set; }
    }

    /// <summary>
    /// 满减方案（计算过程数据）
    /// </summary>
    public class TMbJzD
    {
        public int IZKDBH { get; set; }
        public int IGZCount { get; set; }
        public int ISPCount { get; set; }
        /// <summary>
        /// SpIDArray starts null, unlike the two lists below, which start empty.
        /// </summary>
        public int[] SpIDArray { get; set; }
        public List<int> mGZ_XS_Array { get; set; } = new List<int>();
        public List<int> mGZ_ZK_Array { get; set; } = new List<int>();
        public int MMBJZXE { get; set; }
        public int MMBJZQD { get; set; }
        public int MTotalBase { get; set; }
        public int MTotalMbZK { get; set; }
    }

    public class TicketPayItem
    {
        public int PayAmount { get; set; }
        public int PayCode { get; set; }
        public string PayName { get; set; }
        public int PayType { get; set; }
        public int OverflowAmount { get; set; }
    }

    /// <summary>
    /// 款台配置
    /// </summary>
    public class SKT
    {
        public string sktno { get; set; }
        public string storeId { get; set; }
        public string projectCode { get; set; }
        public string novip_sptype { get; set; }
    }

    /// <summary>
    /// 门店参数
    /// </summary>
    public class ConfigData
    {
        /// <summary>
        /// Defaults to "" so the value is never null, even when ConfigProc finds no row.
        /// </summary>
        public string ZTCXJG { get; set; } = "";
    }

    public class MsgInfo
    {
        public string code { get; set; }
        public string msg { get; set; }
    }

    public class ErrorMsg
    {
        /// <summary>
        /// The code BaseProc uses for "no configuration row found".
        /// </summary>
        public static MsgInfo E2001(string msg)
        {
            return new MsgInfo { code = "E2001", msg = msg };
        }
    }

    public enum ProjectCode
    {
        DEFAULT = 0,
        MUSE = 1
    }

    public enum EnumPosInterface
    {
        PlatformDiscount = 1
    }

    /// <summary>
    /// 单品优惠方式，取值与CXLX一致
    /// </summary>
    public enum DiscoutMethodType
    {
        BackDiscount = 3,
        MDDiscount = 4,
        CountDiscount = 8,
        LimitDiscount = 11,
        GroupBuyDiscount = 13
    }
}
