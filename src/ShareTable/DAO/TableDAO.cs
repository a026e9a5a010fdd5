/*
 * Reads one row of a voucher table by its primary key and writes the row's columns back on the
 * same connection. The table name is the class name of T, and the key columns come from each
 * subclass's constructor, so a subclass only lists its keys in order. getData must run before
 * Save, which rewrites every public property of T on the row it found. Dispose closes the
 * connection that getData opened.
 */
using DBModel;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ShareTable.DAO
{
    /// <summary>
    /// 依主鍵讀出 T 的一筆（表名即類別名），Save 將 T 的各屬性寫回同名欄位，Dispose 關閉連線
    /// </summary>
    public abstract class TableDAO<T> : IDisposable where T : class, new()
    {
        readonly string[] _keys;
        /// <summary>
        /// Filled by getData with "@"-prefixed key names, then reused by Save so the UPDATE targets
        /// the same row that was read.
        /// </summary>
        readonly Dictionary<string, object> _keyValues = new Dictionary<string, object>();
        MySqlConnection _conn;
        T _model;

        protected TableDAO(params string[] keys)
        {
            _keys = keys;
        }

        string Where
        {
            // With keys ("tsbYear", "ViewNo") this gives " WHERE tsbYear=@tsbYear AND
            // ViewNo=@ViewNo".
            get { return " WHERE " + string.Join(" AND ", _keys.Select(k => k + "=@" + k)); }
        }

        /// <summary>鍵值依建構時的欄位順序傳入；查無資料時為 null</summary>
        public T getData(params object[] keyValues)
        {
            // keyValues must hold at least as many items as there are keys, in the constructor's
            // order. Fewer throws IndexOutOfRangeException, and extra items are ignored.
            for (int i = 0; i < _keys.Length; i++)
                _keyValues["@" + _keys[i]] = keyValues[i];
            // The connection is kept in _conn for Save and is closed only by Dispose.
            _conn = DB.Open();
            _model = DB.Query<T>(_conn, "SELECT * FROM " + typeof(T).Name + Where, _keyValues).FirstOrDefault();
            return _model;
        }

        public void Save()
        {
            // Save does nothing when getData was never called or found no row.
            if (_model == null)
                return;
            var props = typeof(T).GetProperties();
            // Keys are added after the properties, so key parameters that are not properties of T
            // are still bound for the WHERE clause. Where a key is also a property, the key value
            // read by getData wins.
            var values = props.ToDictionary(p => "@" + p.Name, p => p.GetValue(_model));
            foreach (var k in _keyValues)
                values[k.Key] = k.Value;
            // Only T's properties appear in SET, so for tsbPrePayDtl the update touches just
            // tsbExchNo, tsbExchMakeDate and tsbExchPassDate.
            string sql = "UPDATE " + typeof(T).Name + " SET "
                + string.Join(",", props.Select(p => p.Name + "=@" + p.Name)) + Where;
            DB.Command(_conn, sql, values).ExecuteNonQuery();
        }

        public void Dispose()
        {
            // Does nothing when getData never opened a connection.
            if (_conn != null)
                _conn.Dispose();
        }
    }

    public class tsbPrePayDtlDAO : TableDAO<tsbPrePayDtl>
    {
        public tsbPrePayDtlDAO()
            : base("tsbYear", "tsbApplyNO", "tsbApplySeq", "tsbDecideNo", "tsbDecideSeq", "ViewYear", "ViewNo") { }
    }

    public class tsbPayDtlDAO : TableDAO<tsbPayDtl>
    {
        public tsbPayDtlDAO()
            : base("tsbYear", "tsbApplyNO", "tsbApplySeq", "tsbDecideNo", "tsbDecideSeq", "ViewYear", "ViewNo") { }
    }

    public class tsbEstimateDAO : TableDAO<tsbEstimate>
    {
        public tsbEstimateDAO()
            : base("tsbYear", "tsbApplyNO", "tsbApplySeq", "tsbDecideNo", "tsbDecideSeq", "ViewNo") { }
    }

    public class tsbEstimateOverAgainstDAO : TableDAO<tsbEstimateOverAgainst>
    {
        public tsbEstimateOverAgainstDAO()
            : base("tsbYear", "tsbApplyNO", "tsbApplySeq", "tsbDecideNo", "tsbDecideSeq", "ViewNo") { }
    }

    /// <summary>
    /// All ten columns, including both view pairs and tsbReceiveSeq, must be passed to getData in
    /// this order to find a row.
    /// </summary>
    public class tsbReceiptDAO : TableDAO<tsbReceipt>
    {
        public tsbReceiptDAO()
            : base("tsbYear", "tsbApplyNO", "tsbApplySeq", "tsbDecideNo", "tsbDecideSeq",
                  "PreViewYear", "PreViewNo", "PayViewYear", "PayViewNo", "tsbReceiveSeq") { }
    }
}
