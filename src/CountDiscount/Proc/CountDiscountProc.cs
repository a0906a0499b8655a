/*
 * Applies bulk (量贩) discounts to a sale's goods list, changing the list in place. A first pass
 * adds up the sale quantity for each goods id across lines marked 量贩 that have tiers, taking the
 * activity mode from that goods' first tier. A second pass handles each id by mode. Mode 1 numbers
 * units in line order and groups them into one clone per tier. Mode 0 picks one tier from the
 * total quantity. Mode 2 merges the lines and splits them into odd-position and even-position
 * clones. In modes 1 and 2 the original lines are removed and the clones appended, and
 * ProcessCountDiscountItem then sets each line's per-unit discount and discount count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CommonService.PubData;
using PromotionService.Data;
using CommonService;

namespace PromotionService.Proc.CountDiscount.Proc
{
    public class CountDiscountProc
    {
        public static bool ProcessCountDiscount(List<Goods> goodList, int storeId)
        {
            // A 1-based running unit position for mode 1, reset for each goods id so that
            // numbering continues across that goods' separate lines.
            int iDayCountDiscountNum = 1;

            bool bIN = false;
            bool bContain = false;
            int iPos = 0;

            List<CountDiscountSP> countDiscount = new List<CountDiscountSP>();

            CountDiscountSP countDiscountSP;

            //计算每个商品销售数量
            for (int i = 0; i <= goodList.Count - 1; i++)
            {
                Goods good = goodList[i];
                // Every line must have a non-null countdiscountbillList, because its Count is read
                // here before any other check.
                LogHelper.Info("ProcessCountDiscount", "量贩的单据数量", good.countdiscountbillList.Count.ToString(),"");

                if (good.countdiscountbillList.Count > 0)
                {
                    // Only lines already marked 量贩 take part; lines with tiers but another
                    // DiscountType are left untouched.
                    if (good.DiscountType == (int)CXLX.量贩)
                    {
                        bContain = false;
                        iPos = 0;
                        if (countDiscount.Count <= 0)
                        {
                            bContain = false;
                        }
                        // A linear search for an existing accumulator with the same id; the entry
                        // found is reused and its quantity increased.
                        for (int j = 0; j <= countDiscount.Count - 1; j++)
                        {
                            if (countDiscount[j].SPID == good.Id)
                            {
                                bContain = true;
                                iPos = j;
                            }
                        }
                        if (!bContain)
                        {
                            countDiscountSP = new CountDiscountSP();
                            countDiscountSP.SPID = good.Id;
                            // The activity mode comes only from the first tier, so all tiers of
                            // one goods are treated under that one mode.
                            countDiscountSP.CXHDLX = good.countdiscountbillList[0].DiscountMode;
                            countDiscountSP.XSSL = good.SaleCount;
                            countDiscount.Add(countDiscountSP);
                        }
                        else
                        {
                            countDiscountSP = countDiscount[iPos];
                            countDiscountSP.XSSL = countDiscountSP.XSSL + good.SaleCount;
                        }
                    }
                }
            }

            //量贩处理
            for (int i = 0; i <= countDiscount.Count - 1; i++)
            {
                // Sequential mode: each unit's position in the day's sale chooses its tier, so the
                // same goods can fall into several price bands.
                if (countDiscount[i].CXHDLX == 1)//按当日不同顺序量折扣
                {
                    List<Goods> countDiscountGoodList = new List<Goods>();

                    //定义this天第iDayCountDiscountNum个元素 this处理完赋值为1，重新开始计算
                    iDayCountDiscountNum = 1;

                    // Lines are visited in list order, which decides which units get the low
                    // positions and therefore the early tiers.
                    for (int j = 0; j <= goodList.Count - 1; j++)
                    {
                        Goods goodInfo = goodList[j];
                        if (goodInfo.DiscountType != (int)CXLX.量贩)
                        {
                            continue;
                        }

                        if (countDiscount[i].SPID == goodInfo.Id)
                        {
                            // Runs floor(SaleCount) times, numbering this line's units from the
                            // current position; a fractional part such as the 0.5 in 2.5 is not
                            // numbered. E.g. lines of 3 and 2 units with tiers 1–2 and 3–10: units
                            // 1–2 go to the first tier and units 3–5 to the second.
                            for (int Quantity = iDayCountDiscountNum; Quantity <= Math.Floor(goodInfo.SaleCount) + (iDayCountDiscountNum - 1); Quantity++)
                            {
                                bIN = false;
                                for (int k = 0; k <= goodInfo.countdiscountbillList.Count - 1; k++)
                                {
                                    // The first tier in list order whose inclusive range holds the
                                    // unit is used, and the break below stops the search there.
                                    if (Quantity >= goodInfo.countdiscountbillList[k].MinCount
                                            && Quantity <= goodInfo.countdiscountbillList[k].MaxCount)
                                    {
                                        bIN = true;
                                        bContain = false;
                                        iPos = 0;
                                        if (countDiscountGoodList.Count <= 0)
                                        {
                                            bContain = false;
                                        }
                                        for (int l = 0; l <= countDiscountGoodList.Count - 1; l++)
                                        {
                                            // Clones are matched by Spid, BillId, Inx and MinCount
                                            // together, so each distinct tier gets exactly one
                                            // clone line.
                                            if (countDiscountGoodList[l].countdiscountbill.Spid == goodInfo.countdiscountbillList[k].Spid
                                                && countDiscountGoodList[l].countdiscountbill.BillId == goodInfo.countdiscountbillList[k].BillId
                                                && countDiscountGoodList[l].countdiscountbill.Inx == goodInfo.countdiscountbillList[k].Inx
                                                && countDiscountGoodList[l].countdiscountbill.MinCount == goodInfo.countdiscountbillList[k].MinCount)
                                            {
                                                bContain = true;
                                                iPos = l;

                                            }
                                        }
                                        if (!bContain)
                                        {
                                            //先克隆
                                            Goods newGoodsInfo = (Goods)goodInfo.Clone();
                                            //新建后处理
                                            newGoodsInfo.countdiscountbill = goodInfo.countdiscountbillList[k];
                                            // A new clone starts at one unit; SaleMoney is Price ×
                                            // count cast to int, which drops any fraction.
                                            newGoodsInfo.SaleCount = 1;
                                            newGoodsInfo.SaleMoney = (int)(newGoodsInfo.Price * newGoodsInfo.SaleCount);

                                            countDiscountGoodList.Add(newGoodsInfo);
                                        }
                                        else
                                        {
                                            Goods newInfo = countDiscountGoodList[iPos];
                                            newInfo.SaleCount = newInfo.SaleCount + 1;
                                            newInfo.SaleMoney = (int)(newInfo.Price * newInfo.SaleCount);
                                        }
                                        break;
                                    }
                                }
                                // A unit that no tier covers is only logged and is not placed in
                                // any clone.
                                if (!bIN)
                                {
                                    //表示定义的量贩折扣单数有问题，不够了
                                    LogHelper.Info("ProcessCountDiscount", "定义量贩规则不完整");
                                }
                            }
                            // The position moves on by this line's whole units, so the next line
                            // of the same goods continues the numbering.
                            iDayCountDiscountNum = (int)(iDayCountDiscountNum + Math.Floor(goodInfo.SaleCount));
                        }
                    }

                    // When no unit matched any tier, the original lines stay as they are and no
                    // discount is computed for them.
                    if (countDiscountGoodList.Count > 0)
                    {
                        //循环移除形成折扣的
                        for (int j = goodList.Count - 1; j >= 0; j--)
                        {
                            if(goodList[j].DiscountType != (int)CXLX.量贩)
                            {
                                continue;
                            }
                            // All clones come from the current goods id, so the first clone's Id
                            // identifies which 量贩 lines to remove; walking backwards keeps the
                            // unvisited indices valid while removing.
                            if (goodList[j].Id == countDiscountGoodList[0].Id)
                            {
                                goodList.Remove(goodList[j]);
                            }
                            
                        }
                        //将量贩形成后的插入正常的商品记录后
                        for (int j = 0; j <= countDiscountGoodList.Count - 1; j++)
                        {
                            goodList.Add(countDiscountGoodList[j]);
                        }
                        //重新计算
                        for (int j = 0; j <= goodList.Count - 1; j++)
                        {
                            // Only 量贩 lines of the current id are priced, and after the
                            // replacement these are the clones.
                            if(goodList[j].DiscountType != (int)CXLX.量贩 || goodList[j].Id != countDiscount[i].SPID)
                            {
                                continue;
                            }
                            ProcessCountDiscountItem(goodList[j]);
                        }
                    }

                    countDiscountGoodList.Clear();

                }
                else if (countDiscount[i].CXHDLX == 0)
                {
                    // Total mode: every line of this goods uses the tier that contains the summed
                    // quantity XSSL, not the line's own count, e.g. lines of 2 and 4 under tiers
                    // 1–5 and 6–10 both take the 6–10 tier.
                    for (int j = 0; j <= goodList.Count - 1; j++)
                    {
                        Goods goodInfo = goodList[j];
                        if (goodInfo.DiscountType != (int)CXLX.量贩)
                        {
                            continue;
                        }
                        if (goodInfo.Id == countDiscount[i].SPID)
                        {
                            // A line whose total falls in no tier gets no countdiscountbill and no
                            // discount computed.
                            for(int k = 0; k <= goodInfo.countdiscountbillList.Count - 1; k++)
                            {
                                if (countDiscount[i].XSSL >= goodInfo.countdiscountbillList[k].MinCount
                                    && countDiscount[i].XSSL <= goodInfo.countdiscountbillList[k].MaxCount)
                                {
                                    goodInfo.countdiscountbill = goodInfo.countdiscountbillList[k];
                                    ProcessCountDiscountItem(goodInfo);
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (countDiscount[i].CXHDLX == 2)//奇偶件折扣
                {
                    // Odd/even mode: all lines of this goods are merged into one, which is then
                    // split by unit position.
                    List<Goods> countDiscountGoodList = new List<Goods>();

                    //合并同一商品的销售数量
                    for (int j = 0; j <= goodList.Count - 1; j++)
                    {
                        Goods goodInfo = goodList[j];
                        if (goodInfo.DiscountType != (int)CXLX.量贩)
                        {
                            continue;
                        }
                        if (goodInfo.Id == countDiscount[i].SPID)
                        {
                            if (countDiscountGoodList.Count <= 0)
                            {
                                // The first matching line is cloned together with a clone of its
                                // first tier, so the merged line never shares a bill object with
                                // the original; later lines only add their SaleCount to it.
                                Goods newGoodsInfo = (Goods)goodInfo.Clone();
                                newGoodsInfo.countdiscountbill = (CountDiscountBill)goodInfo.countdiscountbillList[0].Clone();
                                newGoodsInfo.SaleMoney = (int)(newGoodsInfo.Price * newGoodsInfo.SaleCount);
                                countDiscountGoodList.Add(newGoodsInfo);
                            }
                            else
                            {
                                Goods newInfo = countDiscountGoodList[0];
                                newInfo.SaleCount = newInfo.SaleCount + goodInfo.SaleCount;
                                newInfo.SaleMoney = (int)(newInfo.Price * newInfo.SaleCount);
                            }
                        }
                    }

                    //拆分为奇数件和偶数件
                    Goods mergedGood = countDiscountGoodList[0];
                    // Only whole units are split; a merged count of 5.5 is treated as 5.
                    double totalCount = Math.Floor(mergedGood.SaleCount);
                    // For a count other than 1, the odd line gets ceil(n/2) units and the even
                    // line floor(n/2): 5 gives 3 and 2, 4 gives 2 and 2. A count below 1 gives two
                    // zero-count lines with SaleMoney 0, which ProcessCountDiscountItem skips.
                    if (totalCount != 1)
                    {
                        Goods oddGood = (Goods)mergedGood.Clone();
                        oddGood.countdiscountbill = (CountDiscountBill)mergedGood.countdiscountbill.Clone();
                        oddGood.SaleCount = Math.Floor(totalCount / 2);
                        if (totalCount % 2 != 0)
                        {
                            oddGood.SaleCount = oddGood.SaleCount + 1;
                        }
                        oddGood.SaleMoney = (int)(oddGood.Price * oddGood.SaleCount);
                        // OddEven 1 makes ProcessCountDiscountItem use OddDiscountRate, and 2
                        // makes it use EvenDiscountRate.
                        oddGood.OddEven = 1;

                        Goods evenGood = (Goods)mergedGood.Clone();
                        evenGood.countdiscountbill = (CountDiscountBill)mergedGood.countdiscountbill.Clone();
                        evenGood.SaleCount = Math.Floor(totalCount / 2);
                        evenGood.SaleMoney = (int)(evenGood.Price * evenGood.SaleCount);
                        evenGood.OddEven = 2;

                        countDiscountGoodList.Clear();
                        countDiscountGoodList.Add(oddGood);
                        countDiscountGoodList.Add(evenGood);
                    }
                    else
                    {
                        // A single unit is treated as an odd-position unit, so only the odd rate
                        // applies.
                        mergedGood.OddEven = 1;
                    }

                    //循环移除形成折扣的
                    for (int j = goodList.Count - 1; j >= 0; j--)
                    {
                        if (goodList[j].DiscountType != (int)CXLX.量贩)
                        {
                            continue;
                        }
                        // This removes every original 量贩 line of this goods, walking backwards so
                        // that the indices stay valid.
                        if (goodList[j].Id == countDiscountGoodList[0].Id)
                        {
                            goodList.Remove(goodList[j]);
                        }
                    }
                    //将拆分后的插入正常的商品记录后
                    for (int j = 0; j <= countDiscountGoodList.Count - 1; j++)
                    {
                        // Clones of the split lines are appended, so the list holds objects
                        // separate from those kept in countDiscountGoodList.
                        goodList.Add((Goods)countDiscountGoodList[j].Clone());
                    }
                    //重新计算
                    for (int j = 0; j <= goodList.Count - 1; j++)
                    {
                        if (goodList[j].DiscountType != (int)CXLX.量贩 || goodList[j].Id != countDiscount[i].SPID)
                        {
                            continue;
                        }
                        ProcessCountDiscountItem(goodList[j]);
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Sets the per-unit discount on the line's bill from its OddEven mode and sets
        /// DiscountCount to the full SaleCount. OddEven 0 with DiscountType 0 uses a rate, e.g.
        /// Price 1000 at 0.9 gives RoundMoney(100); any other DiscountType uses Price −
        /// DiscountPrice, e.g. 1000 − 850 = 150. It returns false and changes nothing when
        /// SaleMoney is not positive. The line's countdiscountbill must already be set.
        /// </summary>
        public static bool ProcessCountDiscountItem(Goods good)
        {
            bool bProcessed = false;
            if (good.SaleMoney > 0)
            {
                //商品单品计算
                if (good.OddEven == 0)
                {
                    if (good.countdiscountbill.DiscountType == 0)
                    {
                        good.countdiscountbill.DiscountOne = CommonService.Utils.Common.CommonUtils.RoundMoney(good.Price * (1 - good.countdiscountbill.DiscountRate));
                    }
                    else
                    {
                        good.countdiscountbill.DiscountOne = CommonService.Utils.Common.CommonUtils.RoundMoney(good.Price - good.countdiscountbill.DiscountPrice);
                    }
                }
                else if(good.OddEven == 1)
                {
                    good.countdiscountbill.DiscountOne = CommonService.Utils.Common.CommonUtils.RoundMoney(good.Price * (1 - good.countdiscountbill.OddDiscountRate));
                }
                else if(good.OddEven == 2)
                {
                    good.countdiscountbill.DiscountOne = CommonService.Utils.Common.CommonUtils.RoundMoney(good.Price * (1 - good.countdiscountbill.EvenDiscountRate));
                }

                // Every unit of the line counts as discounted; tier limits were already applied
                // when the line was built or its tier was chosen.
                good.DiscountCount = good.SaleCount;

                bProcessed = true;
            }
            return bProcessed;
        }

    }
}
