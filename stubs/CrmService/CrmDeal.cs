// 替代件：CRM服务器不可用，此处为本地可运行的替代实现（stubs/CrmService），
// 从 CRM_HYZKD 表按卡类型和商品编码/部门编码查会员折扣单。
using System.Collections.Generic;
using System.Data;
using CommonService.Utils.Db;
using CrmService.Data;

namespace CrmService.Data
{
    public class GetVipDiscToCrmReq
    {
        public string Sktno { get; set; }
        public int VipId { get; set; }
        public int VipType { get; set; }
        public List<DeptArticleCode> GoodList { get; set; } = new List<DeptArticleCode>();
    }

    public class DeptArticleCode
    {
        public string ArticleCode { get; set; }
        public string DeptCode { get; set; }
        public int GoodInx { get; set; }
    }

    public class ArticleVipDisc
    {
        public int DiscBillId { get; set; }
        public double DiscRate { get; set; }
        public double MultiDiscRate { get; set; }
        public int PrecisionType { get; set; }
        public int GoodInx { get; set; }
    }
}

namespace CrmService.Deal
{
    public class CrmDeal
    {
        /// <summary>
        /// 查询会员折扣：商品编码优先，其次部门编码
        /// </summary>
        public static bool GetVipDiscToCrm(GetVipDiscToCrmReq req, ref List<ArticleVipDisc> list, ref string msg)
        {
            if (req.VipId <= 0)
            {
                msg = "会员卡不存在";
                return false;
            }
            foreach (var good in req.GoodList)
            {
                DataTable table = DbHelper.SelectAll("select JLBH,ZKL,DZKL,JD from CRM_HYZKD where HYKLX=:HYKLX and (SPDM=:SPDM or BMDM=:BMDM) order by case when SPDM=:SPDM then 0 else 1 end, JLBH",
                    new { HYKLX = req.VipType, SPDM = good.ArticleCode, BMDM = good.DeptCode });
                if (table.Rows.Count == 0)
                {
                    continue;
                }
                list.Add(new ArticleVipDisc
                {
                    DiscBillId = DbUtils.GetInt(table.Rows[0]["JLBH"]),
                    DiscRate = DbUtils.GetDouble(table.Rows[0]["ZKL"]),
                    MultiDiscRate = DbUtils.GetDouble(table.Rows[0]["DZKL"]),
                    PrecisionType = DbUtils.GetInt(table.Rows[0]["JD"]),
                    GoodInx = good.GoodInx
                });
            }
            return true;
        }
    }
}
