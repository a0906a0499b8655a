/*
 * Prices a goods line from its attached DM bill when that bill's price is nonzero.
 */
namespace PromotionService.Proc.DMDiscount.Proc
{
    using CommonService.PubData;

    public class DMProc
    {
        public static void ProcessDM(Goods goods)
        {
            if (goods.dmbill != null)
            {
                if (goods.dmbill.Price != 0)
                {
                    goods.IRefNo_ZK = goods.dmbill.Refno;
                    goods.DiscountCount = goods.SaleCount;
                    // This is a per-unit discount that applies to the whole SaleCount. For
                    // example, line price 1000 and bill price 800 give 200.
                    goods.dmbill.DiscountOne = goods.Price - goods.dmbill.Price;
                }
            }
        }
    }
}
