/*
 * A base page for the unit's screens that shares a permission string, the current Republic of
 * China year, paging state and search conditions. Search conditions are stored in session state
 * under a key built from the request path, so each page keeps its own set across postbacks, paging
 * and returns. The query-string reader parses the raw URL itself after decoding it twice, so row
 * links whose separators were HTML-escaped still yield their parameters.
 */
using Core.Model;
using System;
using System.Collections.Generic;
using System.Web.UI;

namespace Core.BaseForm
{
    /// <summary>
    /// 單元頁面的共用基底：權限、年度、分頁與查詢條件
    /// </summary>
    public class basePage : Page
    {
        /// <summary>使用者在此選單的權限（user_power），空白表示沒有權限</summary>
        public string Mod { get; set; }

        /// <summary>今年的民國年</summary>
        public int DefYear
        {
            // Subtracts 1911 from the Gregorian year, so a year of 2000 gives 89. The value is
            // recomputed on every read.
            get { return DateTime.Today.Year - 1911; }
        }

        public PageBar PageBar { get; set; }

        /// <summary>此頁的查詢條件，存在 Session 裡，換頁、返回時仍在</summary>
        public Dictionary<string, string> SearchValue
        {
            // When no entry exists, the getter returns a fresh empty dictionary without storing
            // it. Changes to that object are lost unless it is assigned back through the setter.
            get { return Session["SearchValue" + Request.Path] as Dictionary<string, string> ?? new Dictionary<string, string>(); }
            set { Session["SearchValue" + Request.Path] = value; }
        }

        /// <summary>解碼後的查詢字串，列連結以 &amp;amp; 分隔時也找得到</summary>
        public Dictionary<string, string> QueryString
        {
            get
            {
                // URL-decoding runs first and HTML-decoding second, so a link written as
                // "?a=1&amp;b=2" becomes "?a=1&b=2" and yields both a and b.
                string url = Server.HtmlDecode(Server.UrlDecode(Request.RawUrl));
                var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // With no '?' in the URL, IndexOf returns -1 and the whole URL is parsed. Keys
                // ignore case, and a repeated key keeps its last value.
                foreach (string pair in url.Substring(url.IndexOf('?') + 1).Split('&'))
                {
                    // The split limit of 2 keeps any further '=' inside the value. A pair with no
                    // '=' is skipped.
                    string[] kv = pair.Split(new[] { '=' }, 2);
                    if (kv.Length == 2)
                        values[kv[0]] = kv[1];
                }
                return values;
            }
        }
    }
}
