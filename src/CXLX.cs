/*
 * Promotion type codes, stored as ints in Goods.DiscountType; values 11 and 12 are not assigned.
 */
namespace PromotionService.Proc
{
    public enum CXLX
    {
        会员价 = 1,
        会员折扣 = 2,
        非会员折扣 = 3,
        DM = 4,
        印花 = 5,
        打包 = 6,
        按金额促销 = 7,
        量贩 = 8,
        买赠 = 9,
        换购 = 10,
        群组 = 13,
        积分 = 14,
        用券 = 15,
        返券 = 16,
        X件X折 = 17,
        奇偶 = 18
    }
}
