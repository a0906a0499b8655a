using System.Collections.Generic;

namespace PromotionService.Data
{
    /// <summary>
    /// 打包单据
    /// </summary>
    public class PacketBill
    {
        public int BillId { get; set; }

        /// <summary>
        /// 打包价（分）
        /// </summary>
        public int Price { get; set; }

        /// <summary>
        /// 商品id及其数量
        /// </summary>
        public Dictionary<int, double> GoodsCount { get; } = new Dictionary<int, double>();
    }
}
