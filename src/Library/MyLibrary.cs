/*
 * Small web helpers that act on the current request through HttpContext.Current, so they work only
 * while a request is being handled. One loads per-page XML settings from App_Data and creates the
 * file from a default instance the first time. One queues a JavaScript alert on the current page.
 * One writes an HTML-encoded message straight into the response.
 */
using System.IO;
using System.Web;
using System.Web.UI;
using System.Xml.Serialization;

namespace MyLibrary
{
    public static class WebPage
    {
        /// <summary>
        /// 讀取頁面的設定檔（App_Data 下，依頁面路徑與名稱），沒有時以 T 的預設值建立
        /// </summary>
        public static T GetPageSettingsByModel<T>(string name) where T : new()
        {
            HttpContext context = HttpContext.Current;
            // For a request to /src/FrmExchInput_ExchInput/Default.aspx with name "Default",
            // GetDirectory gives "/src/FrmExchInput_ExchInput/". The file is then
            // ~/App_Data/PageSettings/src/FrmExchInput_ExchInput/Default.xml.
            string path = context.Server.MapPath("~/App_Data/PageSettings"
                + VirtualPathUtility.GetDirectory(context.Request.Path) + name + ".xml");
            var serializer = new XmlSerializer(typeof(T));
            // An existing file is read as it is and never rewritten, so edits to it persist. When
            // the file is missing, its folder is created first.
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var stream = File.Create(path))
                    serializer.Serialize(stream, new T());
            }
            using (var stream = File.OpenRead(path))
                return (T)serializer.Deserialize(stream);
        }
    }

    public static class JavaScriptExt
    {
        /// <summary>
        /// 頁面輸出時跳出訊息
        /// </summary>
        public static void Alert(string msg)
        {
            // The current handler must be a Page for this cast to succeed.
            var page = (Page)HttpContext.Current.Handler;
            // The message doubles as the script key, and a repeated type and key is registered
            // only once, so the same text alerted twice in one request shows once.
            // JavaScriptStringEncode with true adds the surrounding quotes.
            page.ClientScript.RegisterStartupScript(typeof(JavaScriptExt), msg,
                "alert(" + HttpUtility.JavaScriptStringEncode(msg, true) + ");", true);
        }
    }
}

namespace ToolsFun
{
    public static class WebMsgFun
    {
        /// <summary>
        /// 直接輸出訊息（呼叫端隨後結束回應）
        /// </summary>
        public static void Show(string msg)
        {
            // The text is HTML-encoded before it is written, so markup in the message is shown
            // literally rather than rendered.
            HttpContext.Current.Response.Write(HttpUtility.HtmlEncode(msg));
        }
    }
}
