/*
 * Database-backed tests for count (量贩), packet and spend-and-save promotions. Each test inserts
 * promotion rows, builds ticket lines with G and runs one processor over the list. It then checks
 * how the lines were split, reordered or given discounts. Discount values are per piece for count
 * promotions and per line for packet and spend-and-save promotions.
 */
using System.Collections.Generic;
using System.Linq;
using CommonService.PubData;
using PromotionService.Proc;
using PromotionService.Proc.CountDiscount.DB;
using PromotionService.Proc.CountDiscount.Proc;
using PromotionService.Proc.MBDiscount.Proc;
using PromotionService.Proc.PacketDiscount.Proc;
using Xunit;

namespace PromotionService.Tests
{
    public class TicketTests : TestDb
    {
        /// <summary>
        /// Loads the count-discount bills for the goods through the int overload. The returned
        /// message becomes the assertion text if loading fails. The bills are attached to the line
        /// because the processor reads them from there.
        /// </summary>
        private static Goods CountGoods(double count, int id = 5)
        {
            var goods = G(id, 1000, count, (int)CXLX.量贩);
            Assert.True(GetCountDiscountBillListDBProc.GetCountDiscountBillList(id, 1, out var bills, out var msg), msg);
            goods.countdiscountbillList = bills;
            return goods;
        }

        [Fact]
        public void CountDiscountBillsReadValidNowInOrder()
        {
            Exec($"insert into GTSP_LF values (41,2,5,1,3,99,0,1,0,8.5,0,0,{Valid})",
                 $"insert into GTSP_LF values (41,1,5,1,1,2,0,0,0.9,0,0,0,{Valid})",
                 "insert into GTSP_LF values (42,1,5,1,1,99,0,0,0.5,0,0,0,'2000-01-01','2001-01-01',1,7,0,1440)",
                 $"insert into GTSP_LF values (43,1,5,2,1,99,0,0,0.5,0,0,0,{Valid})");
            // The string overload returns the list directly. Only the two rows of 41 are expected,
            // sorted by MinCount 1 then 3 even though they were inserted in reverse. Row 42's
            // dates end in 2001, and row 43 differs only in its fourth value. The row holding 8.5
            // comes back as DiscountPrice 850 with DiscountType 1.
            var bills = GetCountDiscountBillListDBProc.GetCountDiscountBillList(5, "1", out var msg);
            Assert.Equal(new[] { 1.0, 3.0 }, bills.Select(b => b.MinCount));
            Assert.Equal(850, bills[1].DiscountPrice);
            Assert.Equal(1, bills[1].DiscountType);
        }

        [Fact]
        public void CountDiscountByTotalCount()
        {
            Exec($"insert into GTSP_LF values (41,1,5,1,1,2,0,0,0.9,0,0,0,{Valid})",
                 $"insert into GTSP_LF values (41,2,5,1,3,99,0,1,0,8.5,0,0,{Valid})");
            var ticket = new List<Goods> { CountGoods(1), CountGoods(2) };
            // The lines hold 1 and 2 pieces, 3 in total, which reaches the MinCount 3 tier. Each
            // piece drops from 1000 to 850, so both lines get 150 off per piece.
            CountDiscountProc.ProcessCountDiscount(ticket, 1);
            Assert.All(ticket, g => Assert.Equal(150, g.countdiscountbill.DiscountOne));
            Assert.Equal(2, ticket[1].DiscountCount);
        }

        [Fact]
        public void CountDiscountByNthPieceSplitsLines()
        {
            // 第1件9折，第2件起8折；商品6从第5件起才打折，买2件不变
            Exec($"insert into GTSP_LF values (41,1,5,1,1,1,1,0,0.9,0,0,0,{Valid})",
                 $"insert into GTSP_LF values (41,2,5,1,2,99,1,0,0.8,0,0,0,{Valid})",
                 $"insert into GTSP_LF values (42,1,6,1,5,99,1,0,0.5,0,0,0,{Valid})");
            var ticket = new List<Goods> { CountGoods(3), CountGoods(2, 6) };
            // Goods 5 is split into a 1-piece line at 9折 (100 off) and a 2-piece line at 8折 (200
            // off). The split lines are placed after goods 6. Goods 6 never reaches its fifth
            // piece, so it keeps no bill.
            CountDiscountProc.ProcessCountDiscount(ticket, 1);
            Assert.Equal(new[] { 6, 5, 5 }, ticket.Select(g => g.Id));
            Assert.Equal(new[] { 2.0, 1.0, 2.0 }, ticket.Select(g => g.SaleCount));
            Assert.Null(ticket[0].countdiscountbill);
            Assert.Equal(new[] { 100, 200 }, ticket.Skip(1).Select(g => g.countdiscountbill.DiscountOne));
        }

        [Fact]
        public void CountDiscountOddAndEvenPieces()
        {
            Exec($"insert into GTSP_LF values (41,1,5,1,1,99,2,0,0,0,0.9,0.5,{Valid})");
            var ticket = new List<Goods> { CountGoods(2), CountGoods(3) };
            // The 2 + 3 = 5 pieces are regrouped by piece position. The three odd pieces get 0.9
            // (100 off), and the two even pieces get 0.5 (500 off), giving lines of 3 and 2.
            CountDiscountProc.ProcessCountDiscount(ticket, 1);
            Assert.Equal(new[] { 3.0, 2.0 }, ticket.Select(g => g.SaleCount));
            Assert.Equal(new[] { 100, 500 }, ticket.Select(g => g.countdiscountbill.DiscountOne));
        }

        [Fact]
        public void PacketSpreadsDifferenceAndNeedsEveryGoods()
        {
            // 商品1×2(10元)+商品2×1(5元)打包价20元，差额5元
            Exec("insert into GTSP_DB values (51,1,20,'2000-01-01','2099-12-31')",
                 "insert into GTSP_DBITEM values (51,1,2)", "insert into GTSP_DBITEM values (51,2,1)");
            var ticket = new List<Goods> { G(1, 1000, 2), G(3, 700, 1), G(2, 500, 1) };
            // The packet goods are worth 2000 + 500 = 2500, and the packet price is 2000. The 500
            // difference is shared in proportion to line value: 500 × 2000/2500 = 400 and 500 ×
            // 500/2500 = 100. Goods 3 is not in the packet and stays untouched.
            ProcessPacketDiscountProc.ProcessPacketDiscount(ticket, 1);
            Assert.Equal(new[] { 400, 0, 100 }, ticket.Select(g => g.BackDiscount));
            Assert.Equal(new[] { true, false, true }, ticket.Select(g => g.Packaged));
            Assert.Equal((int)CXLX.打包, ticket[2].DiscountType);
            Assert.Equal(51, ticket[0].DiscountBillId);

            // Only one piece of goods 1 is present, but the packet needs two, so no line is
            // packaged.
            var shortTicket = new List<Goods> { G(1, 1000, 1), G(2, 500, 1) };
            ProcessPacketDiscountProc.ProcessPacketDiscount(shortTicket, 1);
            Assert.All(shortTicket, g => Assert.False(g.Packaged));
        }

        [Theory]
        [InlineData(100, 3000, 2000, 1000)]  // 满100减10：300元减30，按金额分摊
        [InlineData(25, 2500, 1666, 834)]    // 封顶25元，最后一件取余数
        public void SpendAndSaveSpreadOverGoods(int cap, int total, int first, int last)
        {
            // The update applies the cap to every CXMBJZFA row, and the only row is 61.
            Exec("insert into CXMBJZFA values (61,'满减',0,0)", "update CXMBJZFA set MBJZXE=" + cap,
                 "insert into CXMBJZFAITEM values (61,100,10)",
                 $"insert into GTSP_MJ values (71,1,1,61,1,0,2,{Valid})", $"insert into GTSP_MJ values (71,1,2,61,1,0,2,{Valid})");
            var ticket = new List<Goods> { G(1, 10000, 2), G(3, 5000, 1), G(2, 10000, 1) };
            var fa = new List<TMbJzD>();
            // SetMbjzDefData fills fa from the database, and ProcessERP_MJ then works on that
            // list, so the calls must stay in this order.
            ProcessMBJZ.SetMbjzDefData(ticket, 1, fa);
            ProcessMBJZ.ProcessERP_MJ(ticket, fa);
            // Only goods 1 and 2 have GTSP_MJ rows, worth 20000 + 10000 = 30000, which allows
            // three 10-yuan reductions, 3000. With cap 25 the total is 2500. The first line gets
            // 2500 × 20000/30000 = 1666 after truncation, and the last line takes the remainder,
            // 834.
            Assert.Equal(total, fa[0].MTotalMbZK);
            Assert.Equal(new[] { first, 0, last }, ticket.Select(g => g.DecreaseDiscount));
            Assert.Equal(71, ticket[0].DiscountBillId);
        }
    }
}
