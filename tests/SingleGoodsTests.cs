/*
 * Unit tests for the per-item promotion steps, each seeding the database through Exec and then
 * calling the same procedures Program.cs uses, in the same order. ProcessOneGoodsDiscount_Bar
 * attaches bills and counts, and ProcessDiscountByDiscount then turns them into BackDiscount and
 * MemberDiscount amounts. The tests cover counter discounts, purchase limits, DM prices and the
 * choice between member and promotion discounts.
 */
using System.Collections.Generic;
using CommonService.CrmData;
using CommonService.PubData;
using PromotionService.Proc;
using PromotionService.Proc.BackDiscount;
using Xunit;

namespace PromotionService.Tests
{
    public class SingleGoodsTests : TestDb
    {
        /// <summary>
        /// Its cardId 7 is the member id used in the purchase rows that
        /// LimitSaleForVipCountsOwnPurchases inserts.
        /// </summary>
        private static readonly VipCard Vip = new VipCard { cardId = 7, cardTypeId = 2, discType = 1 };

        [Fact]
        public void BackDiscountAfterGoodsWithoutBill()
        {
            Exec($"insert into GTSP_ZK values (11,1,2,10,0,0.8,0,0,0,1,5,1,{Valid})");
            var ticket = new List<Goods> { G(1, 1000, 1, 3), G(2, 1000, 2, 3) };
            // The first goods finds no bill, yet the second is still processed, so a goods without
            // a bill does not stop the loop.
            DiscountProc.ProcessOneGoodsDiscount_Bar(1, ticket, null);
            Assert.Equal(0, ticket[0].BackDiscount);
            Assert.Equal(400, ticket[1].BackDiscount);
            Assert.Equal((int)CXLX.非会员折扣, ticket[1].DiscountType);
            Assert.Equal(5, ticket[1].IRefNo_ZK);
        }

        [Fact]
        public void BackDiscountRules()
        {
            // 限量1件；ZKL为0按折扣金额；BJ_CJ为0不取单
            Exec($"insert into GTSP_ZK values (11,1,1,10,0,0.8,0,1,0,1,0,1,{Valid})",
                 $"insert into GTSP_ZK values (12,1,2,10,0,0,1.5,0,0,1,0,1,{Valid})",
                 $"insert into GTSP_ZK values (13,1,3,10,0,0.5,0,0,0,1,0,0,{Valid})");
            var limited = G(1, 1000, 3);
            var zeroRate = G(2, 1000, 1);
            var noPrefer = G(3, 1000, 1);
            BackDiscountProc.ProcessOneGoodsBackDiscount_GZ(1, limited, 0);
            BackDiscountProc.ProcessOneGoodsBackDiscount_GZ(1, zeroRate, 0);
            BackDiscountProc.ProcessOneGoodsBackDiscount_GZ(1, noPrefer, 0);
            // Only one unit counts toward the limit, and BackDiscount 200 comes from that single
            // unit.
            Assert.Equal(1, limited.DiscountCount);
            Assert.Equal(200, limited.BackDiscount);
            Assert.Equal(150, zeroRate.BackDiscount);
            Assert.Null(noPrefer.backdiscountbill);
            Assert.Equal(0, noPrefer.DiscountType);
        }

        [Fact]
        public void LimitSaleForEveryone()
        {
            Exec($"insert into GTSP_XG values (21,1,2,0,0,8,2,10,10,{Valid})");
            var ticket = new List<Goods> { G(1, 1000, 1, 11), G(2, 1000, 3, 11) };
            DiscountProc.ProcessOneGoodsDiscount_Bar(1, ticket, null);
            Assert.Null(ticket[0].limitsalebill);
            Assert.Equal(2, ticket[1].DiscountCount);
            // DiscountCount 2 becomes BackDiscount 400, i.e. 200 per counted unit, and the bill id
            // is recorded on the goods.
            DiscountProc.ProcessDiscountByDiscount(1, ticket[1]);
            Assert.Equal(400, ticket[1].BackDiscount);
            Assert.Equal(21, ticket[1].DiscountBillId);
        }

        [Fact]
        public void LimitSaleForVipCountsOwnPurchases()
        {
            // 活动总限3件，本会员已买2件；其他会员、其他门店的购买不计
            Exec($"insert into GTSP_XG values (22,1,2,1,0,8,10,10,3,{Valid})",
                 "insert into HYXGJL_GMSL values (22,2,7,1,'2020-01-01',2)",
                 "insert into HYXGJL_GMSL values (22,2,8,1,'2020-01-01',5)",
                 "insert into HYXGJL_GMSL values (22,2,7,9,'2020-01-01',5)");
            var vipGoods = G(2, 1000, 3, 11);
            var noVipGoods = G(2, 1000, 3, 11);
            DiscountProc.ProcessOneGoodsDiscount_Bar(1, new List<Goods> { vipGoods }, Vip);
            DiscountProc.ProcessOneGoodsDiscount_Bar(1, new List<Goods> { noVipGoods }, null);
            // The limit of 3 minus this member's 2 leaves 1. Without a card, the second goods gets
            // no count at all.
            Assert.Equal(1, vipGoods.DiscountCount);
            Assert.Equal(0, noVipGoods.DiscountCount);
        }

        [Fact]
        public void DmPriceAfterGoodsWithoutBill()
        {
            Exec("insert into GTSP_DM values (31,1,2,1,7,1,1,'2000-01-01','2099-12-31')");
            var ticket = new List<Goods> { G(1, 1000, 1, 4), G(2, 1000, 2, 4) };
            DiscountProc.ProcessOneGoodsDiscount_Bar(1, ticket, null);
            Assert.Null(ticket[0].dmbill);
            Assert.Equal(300, ticket[1].dmbill.DiscountOne);
            // The per-unit 300 gives 600 for the line, twice the unit value.
            DiscountProc.ProcessDiscountByDiscount(1, ticket[1]);
            Assert.Equal(600, ticket[1].BackDiscount);
        }

        [Theory]
        [InlineData(0, 150, 100, 150)]   // 系统优惠：促销件数取促销，其余取会员
        [InlineData(1, 150, 0, 300)]    // 取最优：会员优惠更大，柜台折扣不再保留
        [InlineData(2, 150, 100, 240)]  // 抹零：促销后再打会员折扣
        public void BestOfVipAndPromotion(int vipDiscountType, int vipOne, int back, int member)
        {
            // 柜台折扣每件100，限量1件
            Exec($"insert into GTSP_ZK values (11,1,1,10,0,0.9,0,1,0,{vipDiscountType},0,1,{Valid})");
            var goods = G(1, 1000, 2, 3);
            DiscountProc.ProcessOneGoodsDiscount_Bar(1, new List<Goods> { goods }, null);
            // vipbill is set between the two calls so that ProcessDiscountByDiscount compares it
            // with the counter discount already attached.
            goods.vipbill = new VipDiscountBill { DiscountOne = vipOne, DiscountRate = 0.9 };
            DiscountProc.ProcessDiscountByDiscount(1, goods);
            // With type 1 the member total 300 (150 × 2 units) beats the single 100 counter
            // discount, so BackDiscount drops to 0; with type 0 one unit takes 100 and the other
            // takes 150.
            Assert.Equal(back, goods.BackDiscount);
            Assert.Equal(member, goods.MemberDiscount);
        }
    }
}
