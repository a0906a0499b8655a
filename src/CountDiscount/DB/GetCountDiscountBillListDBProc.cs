using System;
using System.Collections.Generic;

using PromotionService.Data;
using CommonService.Utils.Db;
using CommonService.PubData;
using CommonService;

namespace PromotionService.Proc.CountDiscount.DB
{
    public class GetCountDiscountBillListDBProc
    {
        /// <summary>
        /// 获取量贩价格集合框架
        /// </summary>
        /// <param name="spid"></param>
        /// <param name="storeId"></param>
        /// <param name="billList"></param>
        /// <param name="message"></param>
        /// <returns>量贩单据集合</returns>
        public static bool GetCountDiscountBillList(int spid, int storeId, out List<CountDiscountBill> billList, out string message)
        {
            message = "";
            billList = new List<CountDiscountBill>();

            try
            {
            }
            catch(Exception e)
            {
                message = "获取量贩商品折扣出错 " + e.Message.ToString();
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取量贩商品
        /// </summary>
        /// <param name="spid"></param>
        /// <param name="shopId"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static List<CountDiscountBill> GetCountDiscountBillList(int spid, string shopId, out string message)
        {
            message = "";
            List<CountDiscountBill> billList = new List<CountDiscountBill>();

            return billList;
        }


    }
}
