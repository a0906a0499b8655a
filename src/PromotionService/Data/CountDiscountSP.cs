/*
 * Per-goods accumulator for CountDiscountProc: the goods id, the activity mode from its first bulk
 * tier (0 total, 1 sequential, 2 odd/even) and the sale quantity summed across its lines.
 */
namespace PromotionService.Data
{
    public class CountDiscountSP
    {
        private int spid;

        public int SPID
        {
            get { return spid; }
            set { spid = value; }
        }

        /// <summary>
        /// 促销活动类型
        /// </summary>
        private int cxhdlx;

        public int CXHDLX
        {
            get { return cxhdlx; }
            set { cxhdlx = value; }
        }

        /// <summary>
        /// 销售数量
        /// </summary>
        private double xssl;

        public double XSSL
        {
            get { return xssl; }
            set { xssl = value; }
        }
    }
}
