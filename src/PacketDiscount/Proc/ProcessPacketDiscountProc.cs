using System.Collections.Generic;

using CommonService.PubData;
using CommonService.CrmData;

namespace PromotionService.Proc.PacketDiscount.Proc
{
    public class ProcessPacketDiscountProc
    {
        public static void ProcessPacketDiscount(List<Goods> ticket, int storeId)
        {

        }
    }
}
