/*
 * Plain row classes for the subsidy voucher tables, with no logic. Four kinds inherit the same
 * voucher number, make date and pass date properties, so the data-access layer reads and writes
 * those three columns under the same names for each. The pay detail adds a second set of columns
 * suffixed with "1". The estimate write-off row uses its own mark and pass columns instead.
 */
using System;

namespace DBModel
{
    /// <summary>
    /// 傳票號碼、製票日、過帳日（各表同名欄位）
    /// </summary>
    public class ExchVoucher
    {
        public string tsbExchNo { get; set; }
        public DateTime? tsbExchMakeDate { get; set; }
        public DateTime? tsbExchPassDate { get; set; }
    }

    /// <summary>預撥明細</summary>
    public class tsbPrePayDtl : ExchVoucher { }

    /// <summary>估列</summary>
    public class tsbEstimate : ExchVoucher { }

    /// <summary>繳回（預撥繳回、核銷繳回）</summary>
    public class tsbReceipt : ExchVoucher { }

    /// <summary>核銷明細：實支用一般欄位，轉正用 "1" 欄位</summary>
    public class tsbPayDtl : ExchVoucher
    {
        /// <summary>
        /// TableDAO writes every public property back, so saving a tsbPayDtl row updates both
        /// voucher sets together.
        /// </summary>
        public string tsbExchNo1 { get; set; }
        public DateTime? tsbExchMakeDate1 { get; set; }
        public DateTime? tsbExchPassDate1 { get; set; }
    }

    /// <summary>估列繳回（沖銷）</summary>
    public class tsbEstimateOverAgainst
    {
        /// <summary>
        /// Where the other kinds have one number, this row has a mark code and a pass code.
        /// ExchInputDAO lists and fills tran_F_MarkCode as its voucher number.
        /// </summary>
        public string tran_F_MarkCode { get; set; }
        public string tran_F_PassCode { get; set; }
        public DateTime? tran_F_MarkDate { get; set; }
        public DateTime? tran_F_PassDate { get; set; }
    }
}
