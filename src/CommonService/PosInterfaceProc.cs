/*
 * Looks up one POS interface parameter row by store and interface code. A missing row gives null
 * plus a message in msg.
 */
using System.Data;
using CommonService.Utils.Db;

namespace CommonService.Pos_Interface
{
    /// <summary>
    /// 门店POS接口参数
    /// </summary>
    public class PosInterfaceParam
    {
        public string InterfaceCode { get; set; }
        public string Val1 { get; set; }
    }

    public class PosInterfaceProc
    {
        public static PosInterfaceParam GetInterfaceParamBase(string storeId, string interfaceCode, ref string msg)
        {
            DataTable table = DbHelper.SelectAll("select JKDM,VAL1 from POS_JKCS where FDBH=:FDBH and JKDM=:JKDM", new { FDBH = storeId, JKDM = interfaceCode });
            if (table.Rows.Count == 0)
            {
                // msg is written only on failure; on success it keeps whatever the caller passed
                // in.
                msg = "门店没有设置接口参数：" + interfaceCode;
                return null;
            }
            return new PosInterfaceParam { InterfaceCode = table.Rows[0]["JKDM"].ToString(), Val1 = table.Rows[0]["VAL1"].ToString() };
        }
    }
}
