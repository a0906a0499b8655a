/*
 * Database-backed tests for member-card discounts and platform discounts. Till and Platform insert
 * the shared setup, then a processor runs over a small ticket. The tests check vipbill,
 * MemberDiscount and the platform discount bills. Two member processors are covered:
 * ProcessVipProc fills only vipbill, while ProcessVipProc_SZSL also sets the line total in
 * MemberDiscount.
 */
using System.Collections.Generic;
using System.Linq;
using CommonService.CrmData;
using CommonService.PubData;
using PromotionService.Proc;
using PromotionService.Proc.VipDiscount.Proc;
using Xunit;

namespace PromotionService.Tests
{
    public class VipAndPlatformTests : TestDb
    {
        private static VipCard Vip(int discType, string zkType = "0") => new VipCard { cardId = 7, cardTypeId = 2, discType = discType, zkType = zkType };

        /// <summary>
        /// Inserts till S1 with the given third value, plus two CRM_HYZKD rows. One row is keyed by
        /// 'A1', the Code G gives goods 1, and the other by '10', the DeptId G gives every line.
        /// </summary>
        private void Till(string projectCode) => Exec($"insert into SKT values ('S1','1','{projectCode}','1')",
            "insert into CRM_HYZKD values (81,2,'A1','',0.9,0.8,0)", "insert into CRM_HYZKD values (82,2,'','10',0.7,0.7,0)");

        [Theory]
        [InlineData("0", 100)]  // zkType 0 取折扣率
        [InlineData("1", 200)]  // zkType 1 取多重折扣率
        public void VipDiscountFromCrm(string zkType, int discountOne)
        {
            Till("0");
            var ticket = new List<Goods> { G(1, 1000, 1), G(2, 1000, 1) };
            ProcessVipProc.ProcessVip(1, "S1", Vip(1, zkType), ticket);
            // With Till("0") only goods 1 matches, through its code. Its 1000 price takes 100 off
            // at 0.9 or 200 off at 0.8, depending on zkType. Goods 2 has code A2 and gets nothing.
            Assert.Equal(discountOne, ticket[0].vipbill.DiscountOne);
            Assert.Equal(81, ticket[0].vipbill.BillId);
            Assert.Equal(0, ticket[1].vipbill.DiscountOne);
        }

        [Fact]
        public void VipDiscountRules()
        {
            // MUSE按部门id查；商品类型1不参加；未知款台不处理
            Till("1");
            var ticket = new List<Goods> { G(2, 1000, 1), G(1, 1000, 1) };
            ticket[1].GoodsType = 1;
            ProcessVipProc.ProcessVip(1, "S1", Vip(1), ticket);
            // With Till("1") the '10' row applies at 0.7, giving 300 off. The line marked
            // GoodsType 1 is skipped even though it shares the department.
            Assert.Equal(300, ticket[0].vipbill.DiscountOne);
            Assert.Equal(0, ticket[1].vipbill.DiscountOne);

            var vipPrice = new List<Goods> { G(1, 1000, 1), G(2, 1000, 1) };
            vipPrice.ForEach(g => g.VipPrice = 900);
            vipPrice[1].GoodsType = 1;
            ProcessVipProc.ProcessVip(1, "S1", Vip(2), vipPrice);
            // With discType 2 the discount is price minus VipPrice, 1000 − 900 = 100. The
            // GoodsType 1 line still gets 0.
            Assert.Equal(new[] { 100, 0 }, vipPrice.Select(g => g.vipbill.DiscountOne));

            var unknownTill = new List<Goods> { G(2, 1000, 1) };
            // Till S9 has no SKT row, so the call leaves the line at 0 rather than throwing.
            ProcessVipProc.ProcessVip(1, "S9", Vip(1), unknownTill);
            Assert.Equal(0, unknownTill[0].vipbill.DiscountOne);
        }

        [Fact]
        public void VipDiscountSZSLSetsMemberDiscount()
        {
            Till("0");
            var ticket = new List<Goods> { G(1, 1000, 2) };
            ProcessVipProc_SZSL.ProcessVip(1, "S1", Vip(1), ticket);
            // The line has 2 pieces, and each takes 100 off at 0.9. vipbill keeps the per-piece
            // 100, while MemberDiscount holds the line total of 200.
            Assert.Equal(200, ticket[0].MemberDiscount);
            Assert.Equal(100, ticket[0].vipbill.DiscountOne);

            var vipPrice = new List<Goods> { G(1, 1000, 2) };
            vipPrice[0].VipPrice = 900;
            ProcessVipProc_SZSL.ProcessVip(1, "S1", Vip(2), vipPrice);
            // (1000 − 900) × 2 pieces gives 200.
            Assert.Equal(200, vipPrice[0].MemberDiscount);
        }

        private static List<Goods> Platform(out string tips)
        {
            var ticket = new List<Goods> { G(1, 1000, 2), G(2, 1000, 1), G(3, 1000, 1) };
            // Every line starts with MemberDiscount 50 so the tests can see whether the platform
            // pass clears it.
            ticket.ForEach(g => { g.MemberDiscount = 50; g.PromotionGoodsbj = "0"; });
            PlatformDiscountProc.ProcessDiscount(1, "T1", "0", ticket, null, Vip(1), "", out _, out _, out var canSales, out _, out _, out tips);
            return ticket;
        }

        [Fact]
        public void PlatformDiscountApplied()
        {
            // 商品1九折成本5元；商品2七折成本9.5元出现负毛利；商品3无促销
            Exec("insert into MDCS values ('1','1')", "insert into POS_JKCS values ('1','1','ERP1')",
                 "insert into PT_CXSP values ('1','P1',7,0.9,5)", "insert into PT_CXSP values ('2','P2',7,0.7,9.5)");
            var ticket = Platform(out var tips);
            // Goods 1 at 0.9 sells for 900 against a cost of 500, so 100 × 2 pieces = 200 off.
            // Goods 2 at 0.7 would sell for 700, below its 950 cost, so the tip is set and no bill
            // is added.
            Assert.Equal(200, ticket[0].DiscountBillList.Single().DiscountMoney);
            Assert.Equal("P1", ticket[0].DiscountBillList[0].Cxdbh);
            Assert.Empty(ticket[1].DiscountBillList);
            Assert.Empty(ticket[2].DiscountBillList);
            Assert.Equal("折扣出现负毛利，故不执行！", tips);
            Assert.All(ticket, g => Assert.Equal(0, g.MemberDiscount));
        }

        [Fact]
        public void PlatformDiscountNeedsInterfaceParam()
        {
            Exec("insert into PT_CXSP values ('1','P1',7,0.9,5)");
            var ticket = Platform(out var tips);
            Assert.All(ticket, g => Assert.Empty(g.DiscountBillList));
            // Without the MDCS and POS_JKCS rows nothing is applied, and MemberDiscount keeps its
            // starting 50.
            Assert.All(ticket, g => Assert.Equal(50, g.MemberDiscount));
        }
    }
}
