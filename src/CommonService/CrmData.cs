/*
 * A member card in the shape Program.cs builds from its vip= argument (card id, card type,
 * discount method, zkType), plus code, name and group list, which that path leaves unset (null).
 */
using System.Collections.Generic;

namespace CommonService.CrmData
{
    public class VipCard
    {
        public int cardId { get; set; }
        public int cardTypeId { get; set; }
        public string cardCode { get; set; }
        public string vipName { get; set; }
        /// <summary>
        /// 会员优惠方式 0不优惠 1折扣 2会员价
        /// </summary>
        public int discType { get; set; }
        public string zkType { get; set; }
        public List<VipCardGroup> vipCardGroupList { get; set; }
    }

    public class VipCardGroup
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
