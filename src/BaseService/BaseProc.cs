/*
 * Reads a counter's configuration and a store's parameters through DbHelper and maps the first
 * matching row into an SKT or ConfigData. A missing row is reported as an E2001 MsgInfo through
 * the out/return path rather than as an exception. SKTProc leaves skt null on a miss, whereas
 * ConfigProc still returns a usable ConfigData.
 */
using System.Data;
using System.Text;
using CommonService.PubData;
using CommonService.Utils.Db;

namespace BaseService.Common
{
    public class SKTProc
    {
        /// <summary>
        /// 获取款台配置，storeId为空时不按门店过滤
        /// </summary>
        public static void GetSKTInfo(string sktno, string storeId, out SKT skt, out MsgInfo msg)
        {
            skt = null;
            msg = null;
            StringBuilder sbSql = new StringBuilder("select SKTNO,FDBH,XMDM,NOVIP_SPTYPE from SKT where SKTNO=:SKTNO");
            // The store filter is appended only when storeId is given. FDBH stays in the parameter
            // object either way, so when the clause is absent DbHelper binds a parameter that the
            // SQL never references.
            if (!string.IsNullOrEmpty(storeId))
            {
                sbSql.Append(" and FDBH=:FDBH");
            }
            DataTable table = DbHelper.SelectAll(sbSql.ToString(), new { SKTNO = sktno, FDBH = storeId });
            if (table.Rows.Count == 0)
            {
                msg = ErrorMsg.E2001("没有查到款台配置");
                return;
            }
            // When several rows match, only the first is used.
            DataRow row = table.Rows[0];
            skt = new SKT
            {
                sktno = row["SKTNO"].ToString(),
                storeId = row["FDBH"].ToString(),
                projectCode = row["XMDM"].ToString(),
                novip_sptype = row["NOVIP_SPTYPE"].ToString()
            };
        }
    }

    public class ConfigProc
    {
        /// <summary>
        /// 获取门店参数，门店未设置时取默认值
        /// </summary>
        public static ConfigData GetConfigData(string storeId, out MsgInfo msg)
        {
            msg = null;
            ConfigData config = new ConfigData();
            DataTable table = DbHelper.SelectAll("select ZTCXJG from MDCS where FDBH=:FDBH", new { FDBH = storeId });
            // On a miss the caller gets both the message and a ConfigData whose ZTCXJG keeps its
            // "" default, so the result is never null.
            if (table.Rows.Count == 0)
            {
                msg = ErrorMsg.E2001("没有查到门店参数");
                return config;
            }
            config.ZTCXJG = table.Rows[0]["ZTCXJG"].ToString();
            return config;
        }
    }
}
