// 示例：按POS的方式调用促销库
// 参数：门店编号 款台号 [vip=会员id,卡类型,优惠方式,折扣类型] 商品行...
// 商品行：商品id,商品编码,部门id,单价(分),数量,单品优惠方式
using System;
using System.Collections.Generic;
using CommonService.CrmData;
using CommonService.PubData;
using PromotionService.Proc;
using PromotionService.Proc.BackDiscount;
using PromotionService.Proc.CountDiscount.DB;
using PromotionService.Proc.CountDiscount.Proc;
using PromotionService.Proc.MBDiscount.Proc;
using PromotionService.Proc.PacketDiscount.Proc;
using PromotionService.Proc.VipDiscount.Proc;

// At least three arguments are needed (store, counter, one more), and the store number must parse
// as int; otherwise exit code 1.
if (args.Length < 3 || !int.TryParse(args[0], out int storeId))
{
    Console.WriteLine("用法: 门店编号 款台号 [vip=会员id,卡类型,优惠方式,折扣类型] 商品id,编码,部门id,单价(分),数量,优惠方式 ...");
    return 1;
}
string sktno = args[1];
VipCard vip = null;
var ticket = new List<Goods>();
// Each argument from the third on is either a vip= card or a goods line. Malformed ones are
// reported and skipped, and a later vip= replaces an earlier one.
for (int i = 2; i < args.Length; i++)
{
    bool isVip = args[i].StartsWith("vip=");
    string[] f = (isVip ? args[i].Substring(4) : args[i]).Split(',');
    if (isVip && f.Length == 4 && int.TryParse(f[0], out int cardId) && int.TryParse(f[1], out int cardType) && int.TryParse(f[2], out int discType))
    {
        vip = new VipCard { cardId = cardId, cardTypeId = cardType, discType = discType, zkType = f[3] };
    }
    else if (!isVip && f.Length == 6 && int.TryParse(f[0], out int id) && int.TryParse(f[2], out int deptId)
        && int.TryParse(f[3], out int price) && double.TryParse(f[4], out double count) && int.TryParse(f[5], out int type))
    {
        // The amount is truncated, e.g. price 333 × count 0.5 = 166.5 gives 166; DeptCode reuses
        // the department id text.
        var goods = new Goods { Id = id, Code = f[1], DeptId = deptId, DeptCode = f[2], Price = price, SaleCount = count, SaleMoney = (int)(price * count), DiscountType = type, PromotionGoodsbj = "0" };
        // Count-discount bills are loaded per goods before the pipeline; the message is ignored.
        GetCountDiscountBillListDBProc.GetCountDiscountBillList(id, storeId, out var bills, out string msg);
        goods.countdiscountbillList = bills;
        ticket.Add(goods);
    }
    else
    {
        Console.WriteLine("无效的参数行: '" + args[i] + "'");
    }
}

// The steps run in this fixed order on the same list, each working on what the earlier ones left
// on the Goods objects.
ProcessVipProc.ProcessVip(storeId, sktno, vip, ticket);
DiscountProc.ProcessOneGoodsDiscount_Bar(storeId, ticket, vip);
foreach (var goods in ticket.FindAll(g => g.DiscountType == 0)) //未指定单品优惠的柜台商品
{
    BackDiscountProc.ProcessOneGoodsBackDiscount_GZ(storeId, goods, 0);
}
CountDiscountProc.ProcessCountDiscount(ticket, storeId);
foreach (var goods in ticket)
{
    //只对取到单据的商品取优
    bool hasBill = goods.DiscountType switch
    {
        (int)DiscoutMethodType.LimitDiscount => goods.limitsalebill != null,
        (int)DiscoutMethodType.BackDiscount => goods.backdiscountbill != null,
        (int)DiscoutMethodType.MDDiscount => goods.dmbill != null,
        (int)DiscoutMethodType.CountDiscount => goods.countdiscountbill != null,
        _ => true
    };
    if (hasBill)
    {
        DiscountProc.ProcessDiscountByDiscount(storeId, goods);
    }
}
ProcessPacketDiscountProc.ProcessPacketDiscount(ticket, storeId);
// The list is filled by SetMbjzDefData and then read by ProcessERP_MJ, so the two calls must stay
// in this order.
var mbjz = new List<TMbJzD>();
ProcessMBJZ.SetMbjzDefData(ticket, storeId, mbjz);
ProcessMBJZ.ProcessERP_MJ(ticket, mbjz);
// Only the tips output is used; the other results are discarded.
PlatformDiscountProc.ProcessDiscount(storeId, "", "0", ticket, null, vip, "", out _, out _, out _, out _, out _, out string tips);

Console.WriteLine("商品id\t编码\t数量\t金额\t优惠方式\t单据\t折扣数量\t促销折扣\t会员折扣\t满减\t打包\t中台单据");
foreach (var g in ticket)
{
    Console.WriteLine($"{g.Id}\t{g.Code}\t{g.SaleCount}\t{g.SaleMoney}\t{g.DiscountType}\t{g.DiscountBillId}\t{g.DiscountCount}\t{g.BackDiscount}\t{g.MemberDiscount}\t{g.DecreaseDiscount}\t{g.Packaged}\t{g.DiscountBillList.Count}");
}
if (!string.IsNullOrEmpty(tips))
{
    Console.WriteLine(tips);
}
return 0;
