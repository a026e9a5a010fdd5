/*
 * Conversion and form helpers shared by pages. DBConver and the string extensions turn loose
 * values into numbers, dates, money text and single-line messages, and give zero where a number
 * fails to parse. DataFunc moves search conditions between a panel's editable text controls and a
 * dictionary keyed by control ID. That dictionary is the shape basePage.SearchValue keeps in
 * session and ExchInputDAO.get_List turns into SQL conditions. The remaining extensions read
 * dictionary values and set control text or tooltips.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace shareFunction01
{
    public static class DBConver
    {
        /// <summary>轉成 short，無法轉換時為 0</summary>
        public static short ToShort(object value)
        {
            short result;
            // Convert.ToString turns null into an empty string. A failed or out-of-range parse
            // leaves result at 0, so "40000" gives 0.
            short.TryParse(Convert.ToString(value), out result);
            return result;
        }

        /// <summary>資料庫錯誤訊息整理成一行，供訊息視窗顯示</summary>
        public static string ToErrorMsg(string msg)
        {
            // Carriage returns are dropped and line feeds become spaces, so "a\r\nb" becomes "a
            // b". A null msg throws.
            return msg.Replace("\r", "").Replace("\n", " ");
        }
    }

    public static class DataFunc
    {
        /// <summary>
        /// 查詢區塊中有值的欄位（控制項 ID → 值），加上年度 tsbYear
        /// </summary>
        public static Dictionary<string, string> GetSearchData(Panel panel, string year)
        {
            // tsbYear is added first, so a control with that ID would overwrite the year.
            var values = new Dictionary<string, string> { { "tsbYear", year } };
            // Only direct children of the panel are read; controls inside nested containers are
            // not reached.
            foreach (Control c in panel.Controls)
            {
                var field = c as IEditableTextControl;
                // For a list control, Text is the selected value, so a drop-down set to an empty
                // value is left out just like a blank text box.
                if (field != null && field.Text != "")
                    values[c.ID] = field.Text;
            }
            return values;
        }

        /// <summary>把保存的查詢條件填回欄位</summary>
        public static void SetSearchValue(Dictionary<string, string> values, ControlCollection controls)
        {
            // Only the given collection is searched, not nested children. Saved values whose ID
            // has no matching control are ignored.
            foreach (Control c in controls)
                if (c is IEditableTextControl && values.ContainsKey(c.ID))
                    ((ITextControl)c).Text = values[c.ID];
        }

        /// <summary>清空查詢欄位（下拉選單回到值為空白的「全部」）</summary>
        public static void ClearCtrlsData(ControlCollection controls)
        {
            // Like SetSearchValue, this touches only direct children of the given collection. The
            // session copy of the search is not changed here.
            foreach (Control c in controls)
                if (c is IEditableTextControl)
                    ((ITextControl)c).Text = "";
        }
    }

    public static class ExtFunc
    {
        /// <summary>
        /// Gives the same result as ToInt.
        /// </summary>
        public static int GetInt(this string value)
        {
            return value.ToInt();
        }

        /// <summary>轉成 int，無法轉換時為 0</summary>
        public static int ToInt(this string value)
        {
            int result;
            // Null, blank, non-numeric and out-of-range text all give 0, so a real 0 cannot be
            // told apart from a failed parse.
            int.TryParse(value, out result);
            return result;
        }

        public static short ToShort(this string value)
        {
            return DBConver.ToShort(value);
        }

        /// <summary>空白為 null</summary>
        public static DateTime? ToDate(this string value)
        {
            // Non-blank text is parsed with the invariant culture. Unparseable text throws
            // FormatException rather than giving null.
            return string.IsNullOrWhiteSpace(value) ? (DateTime?)null : DateTime.Parse(value, CultureInfo.InvariantCulture);
        }

        public static string ToMoney(this decimal value)
        {
            // N0 rounds to a whole number and groups thousands with commas, so 21000.4m gives
            // "21,000".
            return value.ToString("N0", CultureInfo.InvariantCulture);
        }

        /// <summary>取值；沒有此鍵時，defaultIfMissing 為 true 傳回預設值，否則丟出例外</summary>
        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> values, TKey key, bool defaultIfMissing)
        {
            TValue value;
            // When the key is missing and defaultIfMissing is true, TryGetValue has left value at
            // default(TValue): null for strings, 0 for numbers.
            if (values.TryGetValue(key, out value) || defaultIfMissing)
                return value;
            throw new KeyNotFoundException(key.ToString());
        }

        /// <summary>設定子控制項的文字</summary>
        public static void SetControlValue(this Control parent, string id, string value)
        {
            Control c = parent.FindControl(id);
            // HyperLink is tested before ITextControl. A missing control, or one of neither kind,
            // is left unchanged without error.
            if (c is HyperLink)
                ((HyperLink)c).Text = value;
            else if (c is ITextControl)
                ((ITextControl)c).Text = value;
        }

        public static void SetControlToolTip(this WebControl control, string toolTip)
        {
            control.ToolTip = toolTip;
        }
    }
}
