/*
 * Builds and applies threshold discounts across a ticket. SetMbjzDefData looks up the scheme in
 * force for each goods line and loads each scheme's tiers once into a TMbJzD entry in FMBJZFAList.
 * It also records each line's index in that entry. ProcessERP_MJ then, for each entry, computes
 * the total discount from the lines' net amounts in ComputeZK and splits it across those lines as
 * DecreaseDiscount in FPZK. The caller's list carries state between the two calls. Both calls must
 * use the same goods list, because the entries hold indexes into it.
 */
namespace PromotionService.Proc.MBDiscount.Proc
{
    using CommonService;
    using CommonService.PubData;
    using CommonService.Utils.Common;
    using System;
    using System.Collections.Generic;

    public class ProcessMBJZ
    {
        public static void SetMbjzDefData(List<Goods> goodsList, int storeId, List<TMbJzD> FMBJZFAList)
        {
            int iRefNo_MJ;
            int iMBJZID;
            string message;
            Goods goods;
            List<Mbjz_RuleInfo> mbjzRuleList = new List<Mbjz_RuleInfo>();
            try
            {
                for (int i = 0; i <= (goodsList.Count - 1); i++)
                {
                    goods = goodsList[i];
                    int amount = 0;
                    foreach (Goods item in goodsList)
                    {
                        if (goods.Id == item.Id)
                        {
                            amount += item.SaleMoney;
                        }
                    }
                    iMBJZID = -1;
                    int iJLBH;
                    int discountType;
                    // Each line triggers its own database lookup, including lines that repeat a
                    // product.
                    if (DB.GetMBJZ.GetGTSP_MJ(goods.Id, storeId, out iRefNo_MJ, out iMBJZID, out iJLBH, out discountType, out message))
                    {
                        // iMBJZID stays -1 when no scheme is in force, and such lines join no
                        // entry.
                        if (iMBJZID != -1)
                        {
                            goods.DiscountBillId = iJLBH;
                            // Tiers are fetched only the first time a scheme ID appears. Later
                            // lines with the same ID only add their index.
                            if (!ExistsMBJZFA(iMBJZID, FMBJZFAList))
                            {
                                mbjzRuleList.Clear();
                                if (DB.GetMBJZ.GetCXMBJZFA(iMBJZID, out mbjzRuleList, out message))
                                {
                                    for (int j = 0; j <= (mbjzRuleList.Count - 1); j++)
                                    {
                                        // AddMbJzZKD creates the entry on the first tier and adds
                                        // or merges later tiers. Threshold cap and start amount
                                        // are set from every row, so the last row's values stand.
                                        AddMbJzZKD(iMBJZID, mbjzRuleList[j].MXSJE, mbjzRuleList[j].MZKJE, goodsList.Count, FMBJZFAList);
                                        SetMbJzDXE(iMBJZID, mbjzRuleList[j].MMBJZXE, FMBJZFAList);
                                        SetMbJzDQD(iMBJZID, mbjzRuleList[j].MMBJZQD, FMBJZFAList);
                                    }
                                }
                            }
                            // i is the line's position in goodsList, which ComputeZK and FPZK use
                            // to reach the line.
                            AddMbJzItem(iMBJZID, i, FMBJZFAList);
                        }
                    }
                }
            }
            finally
            {
                mbjzRuleList.Clear();
            }
        }

        /// <summary>
        /// Stores the position in the first entry with this ID; when no entry matches, nothing is
        /// recorded. SpIDArray was sized to the goods count when the entry was created, which
        /// leaves room for every line once.
        /// </summary>
        private static void AddMbJzItem(int ZKDBH, int SpPosition, List<TMbJzD> FMBJZFAList)
        {
            for (int i = 0; i <= (FMBJZFAList.Count - 1); i++)
            {
                TMbJzD MbJzD = FMBJZFAList[i];
                if (MbJzD.IZKDBH == ZKDBH)
                {
                    MbJzD.SpIDArray[MbJzD.ISPCount] = SpPosition;
                    MbJzD.ISPCount++;
                    return;
                }
            }
        }

        /// <summary>
        /// For an existing entry, a tier with the same threshold GZXS keeps the larger discount;
        /// for example, 200→20 and then 200→30 leave 200→30. A new threshold is appended unless 100
        /// tiers are already held. If no entry exists, a new one is created with this single tier
        /// and every line slot set to -1. Its MMBJZXE starts at int.MaxValue until SetMbJzDXE
        /// replaces it.
        /// </summary>
        private static void AddMbJzZKD(int ZKDBH, int GZXS, int GZZK, int count, List<TMbJzD> FMBJZFAList)
        {
            int index = 0;
            int j;
            TMbJzD tmbJzd;
            for (index = 0; index <= (FMBJZFAList.Count - 1); index++)
            {
                tmbJzd = FMBJZFAList[index];
                if (tmbJzd.IZKDBH == ZKDBH)
                {
                    for (j = 0; j <= (tmbJzd.IGZCount - 1); j++)
                    {
                        if (tmbJzd.mGZ_XS_Array[j] == GZXS)
                        {
                            if (tmbJzd.mGZ_ZK_Array[j] < GZZK)
                            {
                                tmbJzd.mGZ_ZK_Array[j] = GZZK;
                            }
                            return;
                        }
                    }
                    if (tmbJzd.IGZCount < 100)
                    {
                        tmbJzd.mGZ_XS_Array.Add(GZXS);
                        tmbJzd.mGZ_ZK_Array.Add(GZZK);
                        tmbJzd.IGZCount = tmbJzd.IGZCount + 1;
                    }
                    return;
                }
            }
            try
            {
                tmbJzd = new TMbJzD();
                // The tier lists need one element before index 0 can be assigned below.
                tmbJzd.mGZ_ZK_Array.Add(0);
                tmbJzd.mGZ_XS_Array.Add(0);
                tmbJzd.SpIDArray = new int[count];
                tmbJzd.ISPCount = 0;
                tmbJzd.IGZCount = 0;
                tmbJzd.MMBJZXE = int.MaxValue;
                tmbJzd.IZKDBH = ZKDBH;
                tmbJzd.mGZ_ZK_Array[0] = GZZK;
                tmbJzd.mGZ_XS_Array[0] = GZXS;
                tmbJzd.IGZCount = 1;
                for (index = 0; index <= (count - 1); index++)
                {
                    tmbJzd.SpIDArray[index] = -1;
                }
                FMBJZFAList.Add(tmbJzd);
            }
            catch (Exception)
            {
            }
        }

        private static bool ExistsMBJZFA(int iMBJZID, List<TMbJzD> FMBJZFAList)
        {
            bool bExists = false;
            for (int i = 0; i <= (FMBJZFAList.Count - 1); i++)
            {
                if (FMBJZFAList[i].IZKDBH == iMBJZID)
                {
                    bExists = true;
                    break;
                }
            }
            return bExists;
        }

        public static void ProcessERP_MJ(List<Goods> Ticket, List<TMbJzD> FMBJZFAList)
        {
            if (FMBJZFAList.Count >= 0)
            {
                for (int i = 0; i <= (FMBJZFAList.Count - 1); i++)
                {
                    // ComputeZK must run before FPZK, because FPZK reads the MTotalMbZK and
                    // MTotalBase that ComputeZK sets.
                    ComputeZK(Ticket, FMBJZFAList[i]);
                    FPZK(Ticket, FMBJZFAList[i]);
                }
            }
        }

        private static void ComputeZK(List<Goods> Ticket, TMbJzD MbJzD)
        {
            if (MbJzD.ISPCount > 0)
            {
                // The base sums each member line's SaleMoney minus Discount minus
                // PreferentialMoney. Each line's DecreaseDiscount is also reset to 0 along the
                // way.
                MbJzD.MTotalBase = 0;
                for (int i = 0; i <= (MbJzD.ISPCount - 1); i++)
                {
                    int index = MbJzD.SpIDArray[i];
                    Goods goods = Ticket[index];
                    goods.DecreaseDiscount = 0;
                    MbJzD.MTotalBase = MbJzD.MTotalBase + ((goods.SaleMoney - goods.Discount) - goods.PreferentialMoney);
                }
                MbJzD.MTotalMbZK = 0;
                int mLeftBase = MbJzD.MTotalBase;
                // Tiers are applied greedily with integer division. Example: base 550, tiers
                // 200→30 then 100→10, and start amount 0. 550/200 = 2 gives 60 with 150 left, then
                // 150/100 = 1 gives 10 more, for a total of 70.
                for (int j = 0; j <= (MbJzD.IGZCount - 1); j++)
                {
                    // The start amount is checked against what remains, so once the remainder
                    // falls below it, later tiers add nothing.
                    if (mLeftBase >= MbJzD.MMBJZQD)
                    {
                        MbJzD.MTotalMbZK += (mLeftBase / MbJzD.mGZ_XS_Array[j]) * MbJzD.mGZ_ZK_Array[j];
                        // The total is capped at MMBJZXE, and the remaining tiers are skipped.
                        if (MbJzD.MTotalMbZK > MbJzD.MMBJZXE)
                        {
                            MbJzD.MTotalMbZK = MbJzD.MMBJZXE;
                            return;
                        }
                        mLeftBase %= MbJzD.mGZ_XS_Array[j];
                    }
                }
            }
        }

        private static void FPZK(List<Goods> Ticket, TMbJzD MbJzD)
        {
            if (MbJzD.ISPCount > 0)
            {
                int mLeftZK = MbJzD.MTotalMbZK;
                for (int i = 0; i <= (MbJzD.ISPCount - 2); i++)
                {
                    int index = MbJzD.SpIDArray[i];
                    Goods goods = Ticket[index];
                    float zkRate = (float)MbJzD.MTotalMbZK / MbJzD.MTotalBase;
                    int decreaseDiscount = (int)(zkRate * ((goods.SaleMoney - goods.Discount) - goods.PreferentialMoney));
                    goods.DecreaseDiscount = decreaseDiscount;
                    LogHelper.Info("SpItem.Code=" + goods.Code + " SpItem.SaleMoney=" + goods.SaleMoney + " SpItem.Discount=" + goods.Discount + " SpItem.DecreaseDiscount=" + goods.DecreaseDiscount, "");
                    Ticket[index].DecreaseDiscount = decreaseDiscount;
                    mLeftZK -= goods.DecreaseDiscount;
                    LogHelper.Info(string.Concat(new object[] { "MbJzD.MTotalMbZK=", MbJzD.MTotalMbZK, " MbJzD.MTotalBase=", MbJzD.MTotalBase, " mLeftZK=", mLeftZK, " Ticket[sp_idx].DecreaseDiscount=", Ticket[index].DecreaseDiscount }), "");
                }
                int lastIndex = MbJzD.SpIDArray[MbJzD.ISPCount - 1];
                // The last line absorbs all truncation losses. With a single line, it takes the
                // whole discount.
                Ticket[lastIndex].DecreaseDiscount = mLeftZK;
            }
        }

        /// <summary>
        /// Every entry with a matching ID gets the start amount.
        /// </summary>
        private static void SetMbJzDQD(int ZKDBH, int QD, List<TMbJzD> FMBJZFAList)
        {
            for (int i = 0; i <= (FMBJZFAList.Count - 1); i++)
            {
                TMbJzD tmbJzd = FMBJZFAList[i];
                if (tmbJzd.IZKDBH == ZKDBH)
                {
                    tmbJzd.MMBJZQD = QD;
                }
            }
        }

        /// <summary>
        /// Every entry with a matching ID gets the discount cap used in ComputeZK.
        /// </summary>
        private static void SetMbJzDXE(int ZKDBH, int XE, List<TMbJzD> FMBJZFAList)
        {
            for (int i = 0; i <= (FMBJZFAList.Count - 1); i++)
            {
                TMbJzD tmbJzd = FMBJZFAList[i];
                if (tmbJzd.IZKDBH == ZKDBH)
                {
                    tmbJzd.MMBJZXE = XE;
                }
            }
        }
    }
}
