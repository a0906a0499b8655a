/*
 * Works out how many units of a goods line may take the limit-sale price and stores that count in
 * DiscountCount with the sign of SaleCount. fDiscounted is subtracted from each remaining
 * allowance before capping. For CustomerType 0 the bill's own sold counts are used. For
 * CustomerType 1 a member card is required and per-member counts are fetched from the database.
 * Any other type applies no cap, so the whole quantity qualifies.
 */
namespace PromotionService.Proc.LimitSaleDiscount.Proc
{
    using CommonService.CrmData;
    using CommonService.PubData;
    using PromotionService.Proc.LimitSaleDiscount.DB;
    using System;

    public class LimitSaleProc
    {
        public static void ProcessLimitSale(int storeId, VipCard vip, Goods goods, double fDiscounted)
        {
            if (goods.limitsalebill.BillId > 0)
            {
                // A type-1 bill with no member leaves the line untouched.
                if ((goods.limitsalebill.CustomerType != 1) || (vip != null))
                {
                    // The caps work on magnitudes, so negative quantities are limited the same way
                    // as sales. The sign is restored at the end.
                    double saleCount = Math.Abs(goods.SaleCount);
                    fDiscounted = Math.Abs(fDiscounted);
                    goods.limitsalebill.DiscountOne = goods.Price - goods.limitsalebill.Price;
                    if (goods.limitsalebill.CustomerType == 0)
                    {
                        // Example: sale 5, LimitCount 10, LimitCount_Day 8 with 6 sold today,
                        // LimitCount_Activity 100 with 50 sold, and fDiscounted 1. This gives
                        // min(5, 9, 1, 49) = 1.
                        saleCount = Math.Min(saleCount, goods.limitsalebill.LimitCount - fDiscounted);
                        saleCount = Math.Min(saleCount, (goods.limitsalebill.LimitCount_Day - goods.limitsalebill.SelledCount_Day) - fDiscounted);
                        saleCount = Math.Min(saleCount, (goods.limitsalebill.LimitCount_Activity - goods.limitsalebill.SelledCount_Activity) - fDiscounted);
                    }
                    else if (goods.limitsalebill.CustomerType == 1)
                    {
                        double vipSaleCount_Day;
                        double vipSaleCount_Activity;
                        string msg;
                        // The member's cardId is passed as the vipId.
                        if (GetVipLimistSaleDBProc.GetVipLimistSale(goods.Id, vip.cardId, storeId, goods.limitsalebill.BillId, out vipSaleCount_Day, out vipSaleCount_Activity, out msg))
                        {
                            saleCount = Math.Min(saleCount, goods.limitsalebill.LimitCount - fDiscounted);
                            saleCount = Math.Min(saleCount, (goods.limitsalebill.LimitCount_Day - vipSaleCount_Day) - fDiscounted);
                            saleCount = Math.Min(saleCount, (goods.limitsalebill.LimitCount_Activity - vipSaleCount_Activity) - fDiscounted);
                        }
                        else
                        {
                            // A failed lookup forces the count to zero through the clamp below.
                            saleCount = -1.0;
                        }
                    }
                    // Allowances that are already used up give negative results, and these are
                    // clamped to zero.
                    if (saleCount < 0.0)
                    {
                        saleCount = 0.0;
                    }
                    if (goods.SaleCount < 0.0)
                    {
                        goods.DiscountCount = -saleCount;
                    }
                    else
                    {
                        goods.DiscountCount = saleCount;
                    }
                }
            }
        }
    }
}
