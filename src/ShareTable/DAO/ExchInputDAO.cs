/*
 * Lists and back-fills voucher numbers for seven kinds of subsidy vouchers stored across five
 * tables. The Kinds table records where each kind keeps its view year, view number, voucher
 * columns, amount and row filter. Union turns that table into one UNION ALL query joined to
 * tsbApply, and get_List wraps it in a filtered, counted and paged SELECT. UpdateExchNo uses the
 * same table to build one UPDATE per kind that copies numbers from an accounting database, so a
 * new Kinds row reaches both methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ShareTable.DAO
{
    /// <summary>
    /// 七種補助款傳票的清單與會計系統傳票號碼的回填
    /// </summary>
    public class ExchInputDAO
    {
        /// <summary>
        /// Property names match the column aliases produced by Union, which is what lets DB.Query
        /// fill them. ExchStatus has no property here and is dropped.
        /// </summary>
        [Serializable]
        public class ExchInputView
        {
            public string ExchType { get; set; }
            public short tsbYear { get; set; }
            public int tsbApplyNO { get; set; }
            public int tsbApplySeq { get; set; }
            public int tsbDecideNo { get; set; }
            public int tsbDecideSeq { get; set; }
            public int ViewYear { get; set; }
            public int ViewNo { get; set; }
            public int tsbReceiveSeq { get; set; }
            public string tsbEstiTranBatchNo { get; set; }
            public string ViewCode { get; set; }
            public string tsbApplyWordNum { get; set; }
            public string tsbPayeeName { get; set; }
            public decimal tsbMoney { get; set; }
            public string tsbExchNo { get; set; }
            public DateTime? tsbExchMakeDate { get; set; }
            public DateTime? tsbExchPassDate { get; set; }
        }

        /// <summary>
        /// 種類、資料表、傳票年、傳票號、號碼欄、製票日欄、過帳日欄、金額欄、條件（與頁面儲存時的 switch 相同）
        /// </summary>
        static readonly string[][] Kinds =
        {
            new[] { "預撥", "tsbPrePayDtl", "ViewYear", "ViewNo", "tsbExchNo", "tsbExchMakeDate", "tsbExchPassDate", "tsbMoney", "1=1" },
            new[] { "估列", "tsbEstimate", "tsbYear", "ViewNo", "tsbExchNo", "tsbExchMakeDate", "tsbExchPassDate", "tsbMoney", "1=1" },
            new[] { "核銷(實支)", "tsbPayDtl", "ViewYear", "ViewNo", "tsbExchNo", "tsbExchMakeDate", "tsbExchPassDate", "tsbMoney", "t.tsbMoney<>0" },
            new[] { "核銷(轉正)", "tsbPayDtl", "ViewYear", "ViewNo", "tsbExchNo1", "tsbExchMakeDate1", "tsbExchPassDate1", "tsbMoney1", "t.tsbMoney1<>0" },
            new[] { "預撥繳回", "tsbReceipt", "PreViewYear", "PreViewNo", "tsbExchNo", "tsbExchMakeDate", "tsbExchPassDate", "tsbMoney", "t.PreViewNo<>0" },
            new[] { "估列繳回", "tsbEstimateOverAgainst", "tsbYear", "ViewNo", "tran_F_MarkCode", "tran_F_MarkDate", "tran_F_PassDate", "tsbMoney", "1=1" },
            new[] { "核銷繳回", "tsbReceipt", "PayViewYear", "PayViewNo", "tsbExchNo", "tsbExchMakeDate", "tsbExchPassDate", "tsbMoney", "t.PayViewNo<>0" },
        };

        /// <summary>
        /// Each Kinds row fills placeholders {0} to {8}, and two computed entries become {9} and
        /// {10}. tsbReceiveSeq is read only from tsbReceipt and is 0 elsewhere; the batch number
        /// comes only from tables whose name starts with tsbEstimate and is NULL elsewhere. For
        /// 核銷(轉正), t.tsbExchNo1 is selected as tsbExchNo and t.tsbMoney1 as tsbMoney, so one
        /// tsbPayDtl row can appear once per nonzero amount. ExchStatus is 'Y' when the voucher
        /// number is non-empty and 'N' otherwise.
        /// </summary>
        static string Union
        {
            get
            {
                return string.Join(" UNION ALL ", Kinds.Select(k => string.Format(
                    "SELECT '{0}' ExchType, t.tsbYear, t.tsbApplyNO, t.tsbApplySeq, t.tsbDecideNo, t.tsbDecideSeq, " +
                    "t.{2} ViewYear, t.{3} ViewNo, {9} tsbReceiveSeq, {10} tsbEstiTranBatchNo, CONCAT(t.{2},'-',t.{3}) ViewCode, " +
                    "t.{7} tsbMoney, t.{4} tsbExchNo, t.{5} tsbExchMakeDate, t.{6} tsbExchPassDate, a.tsbApplyWordNum, a.tsbPayeeName, " +
                    "IF(IFNULL(t.{4},'')='','N','Y') ExchStatus FROM {1} t " +
                    "JOIN tsbApply a ON a.tsbYear=t.tsbYear AND a.tsbApplyNO=t.tsbApplyNO WHERE {8}",
                    k.Concat(new[] {
                        k[1] == "tsbReceipt" ? "t.tsbReceiveSeq" : "0",
                        k[1].StartsWith("tsbEstimate") ? "t.tsbEstiTranBatchNo" : "NULL" }).ToArray())));
            }
        }

        /// <summary>
        /// 一頁的清單；條件的鍵為查詢欄位的控制項 ID（txt 開頭為包含，其餘為相等）或 tsbYear，itemsCount 為總筆數
        /// </summary>
        public IEnumerable<ExchInputView> get_List(Dictionary<string, string> search, int pageIndex, int pageSize, ref int itemsCount)
        {
            var parameters = new Dictionary<string, object>();
            // The "1=1" lets every condition below start with AND, even when search is empty.
            string from = " FROM (" + Union + ") v WHERE 1=1";
            foreach (var s in search)
            {
                // Only a leading "txt" or "ddl" is removed. "txttsbPayeeName" becomes column
                // tsbPayeeName matched with LIKE '%value%', while "ddlExchType" and "tsbYear"
                // become equality tests.
                string col = Regex.Replace(s.Key, "^(txt|ddl)", "");
                from += " AND v." + col + (s.Key.StartsWith("txt") ? " LIKE CONCAT('%',@" + col + ",'%')" : "=@" + col);
                // The key text goes straight into the SQL as a column name, so every key must name
                // a column of the union view. Only the value travels as a parameter, and % or _ in
                // it act as LIKE wildcards.
                parameters["@" + col] = s.Value;
            }
            using (var conn = DB.Open())
            {
                // The count runs with the same conditions but before @skip and @take are added, so
                // itemsCount is the total of all matching rows, not one page.
                itemsCount = Convert.ToInt32(DB.Command(conn, "SELECT COUNT(*)" + from, parameters).ExecuteScalar());
                // A zero-based pageIndex of 2 with pageSize 20 gives LIMIT 40, 20, which returns
                // the 41st through 60th rows.
                parameters["@skip"] = pageIndex * pageSize;
                parameters["@take"] = pageSize;
                // DB.Query returns a filled List, so every row is read before the connection
                // closes. Rows are ordered by the apply keys, then kind and view number, before
                // LIMIT picks the page.
                return DB.Query<ExchInputView>(conn, "SELECT *" + from + " ORDER BY tsbYear, tsbApplyNO, tsbApplySeq, " +
                    "tsbDecideNo, tsbDecideSeq, ExchType, ViewYear, ViewNo, tsbReceiveSeq LIMIT @skip, @take", parameters);
            }
        }

        /// <summary>
        /// 由會計資料庫（accDBName.vouchers，依種類與傳票編號）回填該年度尚無號碼的傳票號碼與日期
        /// </summary>
        public void UpdateExchNo(string year, string accDBName)
        {
            // Runs one UPDATE per Kinds row on a single connection, matching vouchers by kind name
            // and a view code built like Union's; year 114 with view number 1 gives "114-1". Only
            // rows of the given year whose number column is NULL or empty are filled, so existing
            // numbers are kept. accDBName is appended as placeholder {9} and placed in the SQL
            // inside backticks, not as a parameter. For 估列繳回 the number lands in tran_F_MarkCode.
            using (var conn = DB.Open())
                foreach (string[] k in Kinds)
                    DB.Command(conn, string.Format(
                        "UPDATE {1} t JOIN `{9}`.vouchers x ON x.ExchType='{0}' AND x.ViewCode=CONCAT(t.{2},'-',t.{3}) " +
                        "SET t.{4}=x.ExchNo, t.{5}=x.MakeDate, t.{6}=x.PassDate WHERE t.tsbYear=@year AND IFNULL(t.{4},'')='' AND {8}",
                        k.Concat(new[] { accDBName }).ToArray()),
                        new Dictionary<string, object> { { "@year", year } }).ExecuteNonQuery();
        }
    }
}
