/*
 * Base class for database-backed tests: its constructor empties the promotion, till, CRM and
 * platform tables, then each test inserts its own rows through Exec and builds ticket lines with
 * G. Parallel runs are turned off because all tests share one database and wipe it on
 * construction.
 */
using System.Configuration;
using CommonService.PubData;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PromotionService.Tests
{
    /// <summary>
    /// 测试数据：每个测试先清空表，再插入自己的数据
    /// </summary>
    public abstract class TestDb
    {
        /// <summary>有效期列：CXRQ1,CXRQ2,DAY_WEEK1,DAY_WEEK2,SJ1,SJ2</summary>
        protected const string Valid = "'2000-01-01','2099-12-31',1,7,0,1440";

        /// <summary>
        /// xUnit creates a new instance for each test, so this wipe runs before every test and no
        /// rows carry over from an earlier one.
        /// </summary>
        protected TestDb()
        {
            Exec("delete from GTSP_ZK", "delete from GTSP_XG", "delete from HYXGJL_GMSL", "delete from GTSP_DM",
                "delete from CXMBJZFA", "delete from CXMBJZFAITEM", "delete from GTSP_MJ", "delete from GTSP_LF",
                "delete from GTSP_DB", "delete from GTSP_DBITEM", "delete from SKT", "delete from MDCS",
                "delete from POS_JKCS", "delete from CRM_HYZKD", "delete from PT_CXSP");
        }

        protected static void Exec(params string[] sqls)
        {
            // Each call opens its own connection and runs the statements in order with no
            // transaction; the first failing statement throws, and the later ones do not run.
            using var conn = new MySqlConnection(ConfigurationManager.AppSettings["ConnectionString"]);
            conn.Open();
            foreach (var sql in sqls)
            {
                using var cmd = new MySqlCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
        }

        protected static Goods G(int id, int price, double count, int type = 0)
        {
            // SaleMoney truncates price times count, for example 333 × 1.5 = 499.5 gives 499.
            return new Goods { Id = id, Code = "A" + id, DeptId = 10, DeptCode = "D10", Price = price, SaleCount = count, SaleMoney = (int)(price * count), DiscountType = type };
        }
    }
}
