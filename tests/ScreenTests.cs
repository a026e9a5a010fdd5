/*
 * End-to-end tests that drive the voucher-number screen over HTTP against a locally running site
 * and check results both in the returned HTML and directly in MySQL. xUnit builds a new instance
 * for each test, so the constructor empties the tables and grants user 1 the RW right on menu T1
 * before every test. Pages are scraped with regular expressions, and Form rebuilds the posted
 * fields from inputs and selects so that a postback carries the page's hidden state. The shared
 * cookie container keeps one session per test, so saved search conditions survive between
 * requests.
 */
using MySqlConnector;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace ExchInput.Tests;

/// <summary>
/// The screen's jobs over HTTP against the site that start.sh runs, on rows each test makes.
/// </summary>
public class ScreenTests
{
    const string Site = "http://127.0.0.1:8080";
    const string Page = Site + "/src/FrmExchInput_ExchInput/Default.aspx?MenuID=T1";
    const string Db = "Server=/run/mysqld/mysqld.sock;Protocol=Unix;Database=ExchInput;User ID=exch;Password=exch";
    static readonly int Year = DateTime.Today.Year - 1911;
    /// <summary>
    /// The cookie container holds the session cookie, which is what carries the search kept in
    /// SearchValue over to later GETs.
    /// </summary>
    readonly HttpClient http = new(new HttpClientHandler { CookieContainer = new CookieContainer() });

    public ScreenTests()
    {
        // The AccDB vouchers table is cleared too, so the back-fill in one test never sees another
        // test's vouchers.
        Sql("DELETE FROM tsbApply; DELETE FROM tsbPrePayDtl; DELETE FROM tsbEstimate; DELETE FROM tsbPayDtl; DELETE FROM tsbReceipt;" +
            "DELETE FROM tsbEstimateOverAgainst; DELETE FROM AccDB.vouchers; DELETE FROM user_power;" +
            "INSERT INTO user_power VALUES (1, 'T1', 'RW')");
    }

    static object Sql(string sql, params object[] values)
    {
        using var conn = new MySqlConnection(Db);
        conn.Open();
        var cmd = new MySqlCommand(sql, conn);
        // Parameters are named by position: values[0] binds @p0, values[1] binds @p1, and so on.
        for (int i = 0; i < values.Length; i++)
            cmd.Parameters.AddWithValue("@p" + i, values[i]);
        return cmd.ExecuteScalar();
    }

    /// <summary>An apply and its 預撥 row; the view number is the apply number.</summary>
    static void PrePay(int no, string word, string payee, int money, int? year = null) =>
        Sql("INSERT INTO tsbApply VALUES (@p0, @p1, @p2, @p3); INSERT INTO tsbPrePayDtl VALUES (@p0, @p1, 1, 1, 1, @p0, @p1, @p4, NULL, NULL, NULL)",
            year ?? Year, no, word, payee, money);

    static void PrePays(int count)
    {
        // Apply numbers run from 1 to count, with word "A-n" and money n*100, so number 25 carries
        // 2500.
        for (int no = 1; no <= count; no++)
            PrePay(no, "A-" + no, "王" + no, no * 100);
    }

    string Get(string url) => http.GetStringAsync(url).Result;

    /// <summary>Signs in through the stand-in, which goes on to the screen.</summary>
    string Open(int user = 1) => Get(Site + "/stubs/Login.aspx?MenuID=T1&UserSysNo=" + user);

    static Dictionary<string, string> Form(string html)
    {
        var form = new Dictionary<string, string>();
        // Each hidden or text input's value is HTML-decoded, so state such as view state is posted
        // back as the page sent it. A later input with the same name overwrites an earlier one.
        foreach (Match input in Regex.Matches(html, "<input type=\"(?:hidden|text)\"[^>]*>"))
            form[Regex.Match(input.Value, "name=\"([^\"]+)\"").Groups[1].Value] =
                WebUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value);
        // A select with no option marked selected="selected" gets an empty value. The pattern
        // expects selected to come before value in the option tag.
        foreach (Match select in Regex.Matches(html, "<select name=\"([^\"]+)\".*?</select>", RegexOptions.Singleline))
            form[select.Groups[1].Value] = Regex.Match(select.Value, "selected=\"selected\" value=\"([^\"]*)\"").Groups[1].Value;
        return form;
    }

    string Post(string html, params (string Name, string Value)[] fields) => PostTo(Page, html, fields);

    string PostTo(string url, string html, params (string Name, string Value)[] fields)
    {
        var form = Form(html);
        foreach (var (name, value) in fields)
            form[name] = value;
        // Overrides replace scraped values by name, and new names such as a button are added
        // before the form is URL-encoded.
        var response = http.PostAsync(url, new FormUrlEncodedContent(form)).Result;
        return response.Content.ReadAsStringAsync().Result;
    }

    static string Total(string html) => Regex.Match(html, "lblTotal\">([^<]*)").Groups[1].Value;

    /// <summary>
    /// ItemsCount is the total number of matches, which can be larger than the number of rows on
    /// the page.
    /// </summary>
    static string Count(string html) => Regex.Match(html, "ItemsCount=\"(\\d+)\"").Groups[1].Value;

    /// <summary>Each row's select link: its href as a browser follows it, and its text.</summary>
    static List<(string Href, string Text)> Links(string html) =>
        Regex.Matches(html, "hlkSelect_\\d+\" href=\"([^\"]*)\">([^<]*)</a>")
            .Select(m => (WebUtility.HtmlDecode(m.Groups[1].Value), m.Groups[2].Value)).ToList();

    [Fact]
    public void Open_NeedsTheRight_ThenShowsTheYearsRowsTwentyAPageAndTheirTotal()
    {
        // User 2 has no user_power row, so the page answers with only the no-permission message.
        Assert.Equal("您沒有權限進入此單元。", Open(2));
        PrePays(25);
        // This row belongs to the previous year, so the default year filter leaves it out of both
        // the count and the total.
        PrePay(99, "OLD", "舊", 1, Year - 1);
        string html = Open();
        Assert.Equal(20, Links(html).Count);
        Assert.Equal("25", Count(html));
        // The total sums only the 20 rows shown: 100+200+...+2000 = 100*210 = 21,000, not the
        // 32,500 of all 25 rows.
        Assert.Equal("21,000", Total(html));
    }

    [Fact]
    public void FirstVisit_FillsMissingNumbersFromTheAccountingDatabase()
    {
        PrePays(2);
        // Apply 2 already has a number. The tsbPayDtl row has tsbMoney 0 and tsbMoney1 50, so only
        // its 核銷(轉正) kind passes the filters.
        Sql("UPDATE tsbPrePayDtl SET tsbExchNo = 'KEEP' WHERE tsbApplyNO = 2;" +
            "INSERT INTO tsbPayDtl VALUES (@p0, 1, 1, 1, 1, @p0, 1, 0, NULL, NULL, NULL, 50, NULL, NULL, NULL)", Year);
        // The view codes are "year-1" and "year-2", built like the CONCAT in the update. Apply 2's
        // voucher ACC2 must not replace KEEP.
        Sql("INSERT INTO AccDB.vouchers VALUES ('預撥', @p0, 'ACC1', '2026-02-03', '2026-02-04'), ('預撥', @p1, 'ACC2', NULL, NULL)," +
            "('核銷(轉正)', @p0, 'ACC3', NULL, NULL)", Year + "-1", Year + "-2");
        Open();
        Assert.Equal("ACC1|2026-02-03|2026-02-04",
            Sql("SELECT CONCAT_WS('|', tsbExchNo, tsbExchMakeDate, tsbExchPassDate) FROM tsbPrePayDtl WHERE tsbApplyNO = 1"));
        Assert.Equal("KEEP", Sql("SELECT tsbExchNo FROM tsbPrePayDtl WHERE tsbApplyNO = 2"));
        // ACC3 must land in the "1" columns because a tsbMoney of 0 filters out the 核銷(實支) kind.
        // IFNULL reads tsbExchNo first and falls back to tsbExchNo1.
        Assert.Equal("ACC3", Sql("SELECT IFNULL(tsbExchNo, tsbExchNo1) FROM tsbPayDtl"));
    }

    [Theory]
    [InlineData("txttsbApplyWordNum", "A-", 25, 25)]
    [InlineData("txtViewCode", "-", 26, 26)]
    [InlineData("ddlExchType", "估列", 1, 1)]
    [InlineData("txttsbExchNo", "55", 1, 1)]
    [InlineData("ddlExchStatus", "N", 25, 20)]
    [InlineData("txttsbEstiTranBatchNo", "EB", 1, 1)]
    [InlineData("txttsbPayeeName", "李", 1, 1)]
    [InlineData("txttsbPayeeName", "nobody", 0, 0)]
    public void Search_ByEachField(string field, string value, int count, int rowsOnPage)
    {
        PrePays(25);
        // Adds a 26th row of another kind: an 估列 row for apply 30 with batch number EB9 and
        // voucher number E55. Each search case can then single it out or leave it out.
        Sql("INSERT INTO tsbApply VALUES (@p0, 30, 'B-30', '李大華');" +
            "INSERT INTO tsbEstimate VALUES (@p0, 30, 1, 1, 1, 30, 'EB9', 7, 'E55', NULL, NULL)", Year);
        // count is the total number of matches and rowsOnPage the number of select links on the
        // first page. "55" matches E55 through LIKE, and ExchStatus N excludes only the row that
        // already has a number.
        string html = Post(Open(), (field, value), ("btnSearch", "查詢"));
        Assert.Equal(count.ToString(), Count(html));
        Assert.Equal(rowsOnPage, Links(html).Count);
        if (count == 0)
            Assert.Equal("0", Total(html));
    }

    [Fact]
    public void Clear_EmptiesTheSearchFields()
    {
        string html = Post(Open(), ("txttsbPayeeName", "李"), ("ddlExchType", "估列"), ("btnSearch", "查詢"));
        var form = Form(Post(html, ("btnSearchClear", "清除")));
        Assert.Equal("", form["txttsbPayeeName"]);
        Assert.Equal("", form["ddlExchType"]);
    }

    [Fact]
    public void Paging_KeepsTheSearch_AndASelectedRowIsMarked()
    {
        PrePays(25);
        PrePay(30, "B-30", "李", 1);
        // The search is posted once and only plain GETs follow. Page 2's count of 25, its 5
        // remaining rows and the refilled payee box must therefore all come from the session, with
        // apply 30 still excluded.
        Post(Open(), ("txttsbPayeeName", "王"), ("btnSearch", "查詢"));
        string page2 = Get(Page + "&pageIndex=1");
        Assert.Equal("25", Count(page2));
        Assert.Equal(5, Links(page2).Count);
        Assert.Equal("王", Form(page2)["txttsbPayeeName"]);
        // Following the fourth link on page 2 must mark that row with "V" and stay on page 2.
        var selected = Links(Get(Site + Links(page2)[3].Href));
        Assert.Equal("V", selected[3].Text);
        Assert.Equal(5, selected.Count);
    }

    [Fact]
    public void RowLinks_ReplaceTheWholeOldIndex()
    {
        PrePays(20);
        Open();
        // With selectedIndex=12 already in the URL, each row link must replace that value rather
        // than add to it, and row 12 shows the mark.
        var links = Links(Get(Page + "&selectedIndex=12"));
        Assert.EndsWith("selectedIndex=3", links[3].Href);
        Assert.Equal("V", links[12].Text);

        // A search posted from page 10 must point the row links back to page 0.
        string searched = PostTo(Page + "&pageIndex=10", Get(Page + "&pageIndex=10"), ("btnSearch", "查詢"));
        Assert.Contains("pageIndex=0&", Links(searched)[3].Href);
    }

    [Fact]
    public void Save_WritesEachKindsColumns_OrNoRowWhenOneFails()
    {
        // Inserts one row per kind. tsbReceipt gets two rows, one using the pre-pay view pair and
        // one using the pay view pair, so all seven kinds appear on the grid.
        Sql("INSERT INTO tsbApply VALUES (@p0, 1, 'A-1', 'P');" +
            "INSERT INTO tsbPrePayDtl VALUES (@p0, 1, 1, 1, 1, @p0, 1, 10, NULL, NULL, NULL);" +
            "INSERT INTO tsbEstimate VALUES (@p0, 1, 1, 1, 1, 2, 'EB', 10, NULL, NULL, NULL);" +
            "INSERT INTO tsbPayDtl VALUES (@p0, 1, 1, 1, 1, @p0, 3, 10, NULL, NULL, NULL, 20, NULL, NULL, NULL);" +
            "INSERT INTO tsbReceipt VALUES (@p0, 1, 1, 1, 1, @p0, 4, 0, 0, 1, 10, NULL, NULL, NULL), (@p0, 1, 1, 1, 1, 0, 0, @p0, 5, 1, 10, NULL, NULL, NULL);" +
            "INSERT INTO tsbEstimateOverAgainst VALUES (@p0, 1, 1, 1, 1, 6, 'EB', 10, NULL, NULL, NULL, NULL)", Year);
        // 'null' stands in for a NULL pass date because CONCAT_WS skips NULL arguments, and the
        // save posts an empty pass date.
        const string Voucher = "SELECT CONCAT_WS('|', tsbExchNo, tsbExchMakeDate, IFNULL(tsbExchPassDate, 'null')) FROM ";
        // For 核銷(轉正), appending "1" to each No and Date column name reads the second voucher set
        // of the same tsbPayDtl row. The 估列繳回 check also requires tran_F_PassCode to equal
        // tran_F_MarkCode.
        var saved = new Dictionary<string, string>
        {
            ["預撥"] = Voucher + "tsbPrePayDtl",
            ["估列"] = Voucher + "tsbEstimate",
            ["核銷(實支)"] = Voucher + "tsbPayDtl",
            ["核銷(轉正)"] = (Voucher + "tsbPayDtl").Replace("No", "No1").Replace("Date", "Date1"),
            ["預撥繳回"] = Voucher + "tsbReceipt WHERE PreViewNo <> 0",
            ["核銷繳回"] = Voucher + "tsbReceipt WHERE PayViewNo <> 0",
            ["估列繳回"] = "SELECT CONCAT_WS('|', tran_F_MarkCode, tran_F_MarkDate, IFNULL(tran_F_PassDate, 'null')) " +
                "FROM tsbEstimateOverAgainst WHERE tran_F_PassCode = tran_F_MarkCode",
        };
        string html = Open();
        // types holds each row's kind in grid order, and rows holds the name prefix of each row's
        // inputs.
        var types = Regex.Matches(html, "lblExchType_\\d+\">([^<]*)").Select(m => m.Groups[1].Value).ToList();
        var rows = Regex.Matches(html, "name=\"(GridView1\\$ctl\\d+\\$)txttsbExchNo\"").Select(m => m.Groups[1].Value).ToList();
        // Row i is given number "S"+i, so types.IndexOf maps a kind back to the number it should
        // have saved.
        var fields = rows.SelectMany((row, i) => new[] { (row + "txttsbExchNo", "S" + i), (row + "txttsbExchMakeDate", "2026-06-01"), (row + "txttsbExchPassDate", "") });
        Assert.Contains("資料更新成功", Post(html, fields.Append(("btnSave", "儲存")).ToArray()));
        foreach (var kind in saved)
            Assert.Equal("S" + types.IndexOf(kind.Key) + "|2026-06-01|null", Sql(kind.Value));

        // The second save changes row 0 to "T" and gives row 6 a 30-character number. The error
        // message, and the 預撥 row still holding its first-save number, show that no row is written
        // when one fails.
        html = Post(html, ("btnSave", "儲存"), (rows[0] + "txttsbExchNo", "T"), (rows[6] + "txttsbExchNo", new string('9', 30)));
        Assert.Contains("資料儲存發生錯誤", html);
        Assert.Equal("S" + types.IndexOf("預撥") + "|2026-06-01|null", Sql(saved["預撥"]));
    }

    [Fact]
    public void PageSettings_AreCreatedOnFirstOpen_AndReadAfter()
    {
        // The path climbs from the test output folder to the site's App_Data and matches the file
        // GetPageSettingsByModel builds for this page.
        string file = Path.Combine(AppContext.BaseDirectory, "../../../../App_Data/PageSettings/src/FrmExchInput_ExchInput/Default.xml");
        File.Delete(file);
        Open();
        Assert.Contains("<PageSize>20</PageSize>", File.ReadAllText(file));
        // Replacing "20" with "7" edits PageSize. The file still reading 7 after the next open
        // shows that an existing settings file is read and not rewritten.
        File.WriteAllText(file, File.ReadAllText(file).Replace("20", "7"));
        Assert.Contains("lblTotal", Open());
        Assert.Contains("<PageSize>7</PageSize>", File.ReadAllText(file));
    }
}
