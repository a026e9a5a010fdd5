/*
 * Lists exchange-input rows in a paged grid, filters them from the pnlSearch controls, and saves
 * each row's edited exchange number and two dates to one of several tables chosen by the row's
 * ExchType. Page_Load checks the menu permission and stops the request if there is none. It then
 * builds PageBar from the query string and, on first load, restores or clears the stored search
 * values. After any click handler runs, Page_PreRender calls ReLoad, which fills _tmpView and the
 * total count, and then BindShowData, which binds the grid. GridView1_RowDataBound reads _tmpView
 * and PageBar to build each row's select link.
 */
using Core.Exceptions;
using ShareTable.DAO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using shareFunction01;
using MyLibrary;
using DBModel;
using ExchInput.Web.ViewModels.FrmExchInput_ExchInput;
using System.Text.RegularExpressions;
using ToolsFun;
using Core.Model;

namespace ExchInput.Web.FrmExchInput_ExchInput
{
    public partial class Default : Core.BaseForm.basePage
    {
        /// <summary>
        /// Current page of rows from the last ReLoad. It stays null until ReLoad runs, and
        /// BindShowData and GridView1_RowDataBound read it, so ReLoad must run before binding.
        /// </summary>
        IEnumerable<ExchInputDAO.ExchInputView> _tmpView;

        /// <summary>
        /// Loaded in Page_Load when null. Only its PageSize is read, for the first PageBar, and
        /// ReLoad then replaces that size with 20 or 999.
        /// </summary>
        public DefaultPageSettingViewModel PageSetting { get; set; }

        /// <summary>
        /// Page_PreRender
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Only on the first GET, UpdateExchNo runs for the default year against the database
            // named by the AccDBName app setting, before ReLoad reads the list; postbacks skip it.
            if (Page.IsPostBack == false)
            {
                // The AccDBName key must exist in appSettings, since ToString is called on the
                // looked-up value.
                string _AccDBName = System.Configuration.ConfigurationManager.AppSettings["AccDBName"].ToString();
                    new ExchInputDAO().UpdateExchNo(this.DefYear.ToString(), _AccDBName);
            }

            //一定要放在if (Page.IsPostBack == false)外
            ReLoad();//一定要重新讀取資料庫資料
            // PreRender comes after the click handlers, so ReLoad sees the PageIndex and
            // SelectedIndex reset by btnSearch_Click and the rows written by btnSave_Click.
            // BindShowData must follow ReLoad because it reads _tmpView and ItemsCount.
            BindShowData();
        }

        /// <summary>
        /// Page_Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            //查詢MenuID
            string menuID = Request.QueryString["MenuID"];
            //value為使用者編號(Column?)
            short usersysno = DBConver.ToShort(Session["default_UserSysNo"]);

            // checkMenu gives the permission value for this menu and user; an empty or whitespace
            // result means no access.
            using (var dao = new sysMenuBaseDAO())
                Mod = dao.checkMenu(menuID, usersysno);//查到的權限是多少

            //在user_power看有無此menu權限
            if (string.IsNullOrWhiteSpace(Mod))
            {
                // Response.End stops the request here, so nothing below runs for a user without
                // the menu permission.
                ToolsFun.WebMsgFun.Show("您沒有權限進入此單元。");
                Response.End();
            }

            // Keeps the menu ID in a hidden field so it goes back with each form post.
            hdfMenuID.Value = menuID;

            // At run time the page object is the ASP.NET-generated subclass of this class, so
            // BaseType.Name gives "Default" as the settings key.
            if (this.PageSetting == null)
            {
                //【讀取、建立設定檔】取得PageSetting
                this.PageSetting = MyLibrary.WebPage.GetPageSettingsByModel<DefaultPageSettingViewModel>(
                    this.GetType().BaseType.Name);
            }

            //OnPreRender 時會再設定一次資料庫異動時，為了 Grid資料的 Paging 正常運作所以需要
            //設定此參數
            PageBar objPageBar = new PageBar();
            objPageBar.PageSize = PageSetting.PageSize;
            // pageIndex and selectedIndex travel in the query string, carried by the select links
            // built in GridView1_RowDataBound.
            objPageBar.PageIndex = QueryString.GetValue("pageIndex", true).GetInt();
            // ReLoad replaces this with the total count returned by get_List.
            objPageBar.ItemsCount = 0;// 設為0，每次載入"明細"，才可以以最新的值來序算。
            objPageBar.SelectedIndex = QueryString.GetValue("selectedIndex", true).GetInt();
            base.PageBar = objPageBar;

            //第一次進來由Session取得查詢條件或由Control清空淨條件
            if (!IsPostBack)
            {
                // The non-short-circuit | tests all three. "selectedIndex" and "WIN" are matched
                // case-sensitively, while pageIndex is matched in any case. For example,
                // "?MenuID=5&pageIndex=2" copies the stored SearchValue back into the pnlSearch
                // controls.
                if (
                (Request.Url.Query.IndexOf("selectedIndex") > -1) |
                (Request.Url.Query.IndexOf("WIN") > -1) | // 注意：大小寫影響很大
                (Request.Url.Query.ToLower().IndexOf("pageindex") > -1)
                )
                {
                    //有從 "刪除、編輯、明細" 處理完畢後，回到 此畫面時，則重新啟動Session的搜尋條件
                    DataFunc.SetSearchValue(SearchValue, pnlSearch.Controls);
                }
                else
                {
                    // 不是三種狀況時就需要清
                    if (this.SearchValue != null && this.SearchValue.Count > 0 && base.PageBar.PageIndex == 0)
                        this.SearchValue.Clear();
                    else
                        DataFunc.SetSearchValue(SearchValue, pnlSearch.Controls);
                }
            }
        }

        /// <summary>
        /// 將GridData重新讀取
        /// </summary>
        public void ReLoad(bool isResetIndex = false)
        {
            // Filled by get_List through ref with the total number of matching rows, not just this
            // page's.
            int ItemsCount = 0;

            //基本條件
            SearchValue = DataFunc.GetSearchData(pnlSearch, DefYear.ToString());
            // A value in either the application word number or the view code filter raises the
            // page size to 999; otherwise it is 20. This replaces the PageSize taken from
            // PageSetting.
            if (!string.IsNullOrWhiteSpace(txttsbApplyWordNum.Text) || !string.IsNullOrWhiteSpace(txtViewCode.Text))
                base.PageBar.PageSize = 999;
            else
                base.PageBar.PageSize = 20;

            // get_List returns only the rows for PageIndex at PageSize and reports the total
            // through ItemsCount.
            _tmpView = new ExchInputDAO().get_List(SearchValue,
                PageBar.PageIndex, PageBar.PageSize, ref ItemsCount);

            // Stored so BindShowData can publish it on divPagination.
            PageBar.ItemsCount = ItemsCount;//總筆數
        }

        /// <summary>
        /// Bind Grid
        /// </summary>
        private void BindShowData()
        {
            // DataBind raises GridView1_RowDataBound once for each row.
            GridView1.DataSource = _tmpView;
            GridView1.DataBind();

            //計算GridView欄位加總
            lblTotal.Text = _tmpView.Sum(x => x.tsbMoney).ToMoney();

            // The lblTotal sum above covers only _tmpView, the current page of at most PageSize
            // rows, not all ItemsCount matches. The paging state is then written as attributes on
            // divPagination's rendered element.
            divPagination.Attributes.Add("PageIndex", PageBar.PageIndex.ToString());
            divPagination.Attributes.Add("PageSize", PageBar.PageSize.ToString());
            divPagination.Attributes.Add("ItemsCount", PageBar.ItemsCount.ToString());
            divPagination.Attributes.Add("SelectedIndex", PageBar.SelectedIndex.ToString());
        }

        /// <summary>
        /// For each data row, marks the selected row with "V", points hlkSelect at the current URL
        /// with selectedIndex set to this row's index, and sets a tooltip. RowIndex counts from 0
        /// within the current page, so selectedIndex is relative to the page.
        /// </summary>
        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            GridViewRow gvr = e.Row;

            ExchInputDAO.ExchInputView _rowData = gvr.DataItem as ExchInputDAO.ExchInputView;


            if (_tmpView != null)
            {
                // With an empty _tmpView no row gets a link or tooltip.
                int _count = _tmpView.Count();

                if (_count > 0 && gvr.RowType == DataControlRowType.DataRow)
                {
                    // Covers a row the grid itself marks as selected; the PageBar.SelectedIndex
                    // check further down covers the index passed in the query string.
                    if ((gvr.RowState & DataControlRowState.Selected) == DataControlRowState.Selected)
                    {
                        gvr.SetControlValue("hlkSelect", "V");
                    }//原本點選的Row數加上V

                    // 解碼 防止查詢條件被Encode
                    string _NavigateUrl = Server.HtmlDecode(Server.UrlDecode(Request.RawUrl));
                    // Built from the decoded raw URL so the search parameters already in it are
                    // kept.
                    string _NewRawUrl = "";

                    HyperLink _hlkSelect = gvr.FindControl("hlkSelect") as HyperLink;

                    if (_hlkSelect != null)
                    {
                        // The whole old value, up to the next '&', is replaced.
                        Regex sr = new Regex("selectedIndex=[^&]*");
                        // Example: "/Default.aspx?MenuID=5&selectedIndex=3&WIN=0" for row 1
                        // becomes "/Default.aspx?MenuID=5&selectedIndex=1". "&WIN=0" is dropped in
                        // both branches.
                        if (sr.IsMatch(_NavigateUrl))
                        {
                            _NewRawUrl = sr.Replace(_NavigateUrl.Replace("&WIN=0", ""), "selectedIndex=" + e.Row.RowIndex);
                        }
                        else
                        {
                            string _UrlWithoutWin = _NavigateUrl.Replace("&WIN=0", "");
                            // Example: "/Default.aspx?MenuID=5" for row 2 becomes
                            // "/Default.aspx?MenuID=5&selectedIndex=2", and a URL with no "?" gets
                            // "?selectedIndex=2".
                            string _join = _NavigateUrl.IndexOf("?") > -1 ? "&" : "?";
                            string _selectedIndexParam = string.Format("selectedIndex={0}", gvr.RowIndex);
                            _NewRawUrl = _UrlWithoutWin + _join + _selectedIndexParam;
                        }

                        // Only while on the first page, any pageIndex value already in the URL is
                        // rewritten to pageIndex=0. This regex is case-sensitive, unlike the
                        // pageindex check in Page_Load.
                        if (PageBar.PageIndex == 0)
                        {
                            Regex sr2 = new Regex("pageIndex=[^&]*");
                            if (sr2.IsMatch(_NewRawUrl))
                                _NewRawUrl = sr2.Replace(_NewRawUrl, "pageIndex=0");
                            //處理搜尋後下一筆指到第0筆
                        }
                        //還是要 Encode 防止查詢條件不小心被轉回漢字
                        _hlkSelect.NavigateUrl = Server.HtmlEncode(_NewRawUrl);
                    }

                    // PageBar.SelectedIndex comes from the query string, so the row a link pointed
                    // to is marked "V" after navigation.
                    if (PageBar.SelectedIndex == gvr.RowIndex)
                    {
                        //點選的Row數打V
                        _hlkSelect.Text = "V";
                    }
                    // The tooltip joins the application word number and ExchType with "_"; for
                    // example, number X with type 預撥 gives "X_預撥".
                    string _ttpApplyWord = _rowData.tsbApplyWordNum + "_" + _rowData.ExchType;
                    gvr.SetControlToolTip(_ttpApplyWord);

                   

                }
            }
        }


        /// <summary>
        /// 查詢事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSearch_Click(object sender, EventArgs e)
        {
            try
            {
                // ReLoad in PreRender builds SearchValue again from the same pnlSearch controls.
                SearchValue = DataFunc.GetSearchData(pnlSearch, DefYear.ToString());
                // Resetting both indexes here makes the following ReLoad fetch the first page, and
                // leaves no row of the old page marked as selected.
                PageBar.PageIndex = 0; //搜尋時都從第一筆開始搜尋
                PageBar.SelectedIndex = 0; //每次移動筆數都會保留目前在DataGrid所在的索引


                // Registers $.unblockUI() to run on the client when the response loads, releasing
                // the page block.
                string script = "$.unblockUI();";
                ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "unblockUI", script, true);
            }
            catch (Exception ex)
            {
                // Takes the message from one level of InnerException when there is one, otherwise
                // from the exception itself, then shows it in an alert.
                string _msg = "資料查詢發生錯誤！" + Environment.NewLine;
                //來源發生的Exception(get_List) 
                if (ex.InnerException != null)
                {
                    //尋找GetBaseException 發生的Exception();
                    ex = ex.InnerException;
                    _msg += DBConver.ToErrorMsg(ex.Message);
                }
                else
                    _msg += DBConver.ToErrorMsg(ex.Message);
                MyLibrary.JavaScriptExt.Alert(_msg);
            }
        }

        /// <summary>
        /// 清除事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSearchClear_Click(object sender, EventArgs e)
        {
            // Only the controls are emptied; ReLoad in PreRender then builds SearchValue from
            // these empty controls.
            DataFunc.ClearCtrlsData(pnlSearch.Controls);
        }

        /// <summary>
        /// 儲存所有緩存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            // Every row update is committed together only if Complete is reached. Any exception
            // skips Complete, so disposing the scope rolls back the work enlisted in it.
            using (System.Transactions.TransactionScope ts = new System.Transactions.TransactionScope())
            {
                try
                {
                    // These rows are the ones rendered on the previous request, rebuilt on
                    // postback, because ReLoad and binding run later, in PreRender. The labels
                    // hold each row's key fields and the text boxes hold the user's edits.
                    foreach(GridViewRow row in GridView1.Rows)
                    {
                        Label _lbltsbYear = (Label)row.FindControl("lbltsbYear");
                        Label _lbltsbApplyNO = (Label)row.FindControl("lbltsbApplyNO");
                        Label _lbltsbApplySeq = (Label)row.FindControl("lbltsbApplySeq");
                        Label _lbltsbDecideNo = (Label)row.FindControl("lbltsbDecideNo");
                        Label _lbltsbDecideSeq = (Label)row.FindControl("lbltsbDecideSeq");
                        Label _lblViewYear = (Label)row.FindControl("lblViewYear");
                        Label _lblViewNo = (Label)row.FindControl("lblViewNo");
                        Label _lbltsbReceiveSeq = (Label)row.FindControl("lbltsbReceiveSeq");

                        Label _lblExchType = (Label)row.FindControl("lblExchType");
                        TextBox _txtExchNo = (TextBox)row.FindControl("txttsbExchNo");
                        TextBox _txtMakeDate = (TextBox)row.FindControl("txttsbExchMakeDate");
                        TextBox _txtpassDate = (TextBox)row.FindControl("txttsbExchPassDate");

                        // Picks the table from the ExchType text; a row whose type matches no case
                        // is skipped. Each case looks up the record by its keys, sets the exchange
                        // number (empty text becomes null) and the two dates, then calls Save even
                        // when the lookup returned null.
                        switch (_lblExchType.Text)
                        {
                            // Prepay detail is found by year, apply no/seq, decide no/seq, view
                            // year and view no.
                            case "預撥":
                                //查詢
                                using (var _daoPre = new tsbPrePayDtlDAO())
                                {
                                    tsbPrePayDtl _model = _daoPre.getData(_lbltsbYear.Text.ToShort() , _lbltsbApplyNO.Text.ToInt(), 
                                        _lbltsbApplySeq.Text.ToInt(), _lbltsbDecideNo.Text.ToInt(),
                                    _lbltsbDecideSeq.Text.ToInt(), _lblViewYear.Text.ToInt() , _lblViewNo.Text.ToInt());
                                    if (_model != null)
                                    {
                                        _model.tsbExchNo = _txtExchNo.Text == "" ? null : _txtExchNo.Text;
                                        _model.tsbExchMakeDate = _txtMakeDate.Text.ToDate();
                                        _model.tsbExchPassDate = _txtpassDate.Text.ToDate();
                                    }
                                    _daoPre.Save();
                                }
                                break;
                            // Estimate rows are found without the view year.
                            case "估列":
                                using (var _daoEsti = new tsbEstimateDAO())
                                {
                                    tsbEstimate _model2 = _daoEsti.getData(_lbltsbYear.Text.ToShort() ,_lbltsbApplyNO.Text.ToInt(),
                                        _lbltsbApplySeq.Text.ToInt(), _lbltsbDecideNo.Text.ToInt(),
                                    _lbltsbDecideSeq.Text.ToInt(), _lblViewNo.Text.ToInt());
                                    if (_model2 != null)
                                    {
                                        _model2.tsbExchNo = _txtExchNo.Text == "" ? null : _txtExchNo.Text;
                                        _model2.tsbExchMakeDate = _txtMakeDate.Text.ToDate();
                                        _model2.tsbExchPassDate = _txtpassDate.Text.ToDate();
                                    }
                                    _daoEsti.Save();
                                }
                                break;
                            // Writes the plain tsbExch columns of tsbPayDtl.
                            case "核銷(實支)":
                                using (var _daoPayPos = new tsbPayDtlDAO())
                                {
                                    tsbPayDtl _model3 = _daoPayPos.getData(_lbltsbYear.Text.ToShort(), _lbltsbApplyNO.Text.ToInt(),
                                        _lbltsbApplySeq.Text.ToInt(), _lbltsbDecideNo.Text.ToInt(),
                                    _lbltsbDecideSeq.Text.ToInt(), _lblViewYear.Text.ToInt(), _lblViewNo.Text.ToInt());
                                    if (_model3!= null)
                                    {
                                        _model3.tsbExchNo = _txtExchNo.Text == "" ? null : _txtExchNo.Text;
                                        _model3.tsbExchMakeDate = _txtMakeDate.Text.ToDate();
                                        _model3.tsbExchPassDate = _txtpassDate.Text.ToDate();
                                    }
                                    _daoPayPos.Save();
                                }
                                break;
                            // Uses the same tsbPayDtl lookup but writes the columns ending in 1,
                            // so one pay detail row can hold both kinds of values apart.
                            case "核銷(轉正)":
                                using (var _daoPayNeg = new tsbPayDtlDAO())
                                {
                                    tsbPayDtl _model4 =  _daoPayNeg.getData(_lbltsbYear.Text.ToShort(), _lbltsbApplyNO.Text.ToInt(),
                                        _lbltsbApplySeq.Text.ToInt(), _lbltsbDecideNo.Text.ToInt(),
                                    _lbltsbDecideSeq.Text.ToInt(), _lblViewYear.Text.ToInt(), _lblViewNo.Text.ToInt());
                                    if (_model4 != null)
                                    {
                                        _model4.tsbExchNo1 = _txtExchNo.Text == "" ? null : _txtExchNo.Text;
                                        _model4.tsbExchMakeDate1 = _txtMakeDate.Text.ToDate();
                                        _model4.tsbExchPassDate1 = _txtpassDate.Text.ToDate();
                                    }
                                    _daoPayNeg.Save();
                                }
                                break;
                            // tsbReceipt takes view year and number in the 6th and 7th arguments
                            // and zeros in the 8th and 9th; the receive sequence is last.
                            case "預撥繳回":
                                //查詢
                                using (var _daoPreOver = new tsbReceiptDAO())
                                {
                                    tsbReceipt _model5 = _daoPreOver.getData(_lbltsbYear.Text.ToShort(), _lbltsbApplyNO.Text.ToInt(),
                                        _lbltsbApplySeq.Text.ToInt(), _lbltsbDecideNo.Text.ToInt(), _lbltsbDecideSeq.Text.ToInt(), _lblViewYear.Text.ToShort(), _lblViewNo.Text.ToInt(),
                                        0, 0, _lbltsbReceiveSeq.Text.ToInt());
                                    if (_model5 != null)
                                    {
                                        _model5.tsbExchNo = _txtExchNo.Text == "" ? null : _txtExchNo.Text;
                                        _model5.tsbExchMakeDate =_txtMakeDate.Text.ToDate();
                                        _model5.tsbExchPassDate =_txtpassDate.Text.ToDate();
                                    }
                                    _daoPreOver.Save();
                                }
                                break;
                            // The exchange number goes into both tran_F_MarkCode and
                            // tran_F_PassCode, and the dates into the mark and pass date columns.
                            case "估列繳回":
                                using (var _daoEstiOver = new tsbEstimateOverAgainstDAO())
                                {
                                    tsbEstimateOverAgainst _model6 = _daoEstiOver.getData(_lbltsbYear.Text.ToShort(), _lbltsbApplyNO.Text.ToInt(),
                                        _lbltsbApplySeq.Text.ToInt(), _lbltsbDecideNo.Text.ToInt(),
                                    _lbltsbDecideSeq.Text.ToInt(), _lblViewNo.Text.ToInt());
                                    if (_model6 != null)
                                    {
                                        _model6.tran_F_MarkCode = _txtExchNo.Text == "" ? null : _txtExchNo.Text;
                                        _model6.tran_F_PassCode = _txtExchNo.Text == "" ? null : _txtExchNo.Text;
                                        _model6.tran_F_MarkDate = _txtMakeDate.Text.ToDate();
                                        _model6.tran_F_PassDate = _txtpassDate.Text.ToDate();
                                    }
                                    _daoEstiOver.Save();
                                }
                                break;
                            // The reverse of 預撥繳回: zeros in the 6th and 7th arguments, and view
                            // year and number in the 8th and 9th.
                            case "核銷繳回":
                                using (var _daoPayOver = new tsbReceiptDAO())
                                {
                                    tsbReceipt _model7 = _daoPayOver.getData(_lbltsbYear.Text.ToShort(), _lbltsbApplyNO.Text.ToInt(),
                                        _lbltsbApplySeq.Text.ToInt(), _lbltsbDecideNo.Text.ToInt(),
                                    _lbltsbDecideSeq.Text.ToInt(), 0, 0, _lblViewYear.Text.ToShort(), _lblViewNo.Text.ToInt(), _lbltsbReceiveSeq.Text.ToInt());
                                    if (_model7 != null)
                                    {
                                        _model7.tsbExchNo = _txtExchNo.Text == "" ? null : _txtExchNo.Text;
                                        _model7.tsbExchMakeDate = _txtMakeDate.Text.ToDate();
                                        _model7.tsbExchPassDate = _txtpassDate.Text.ToDate();
                                    }
                                    _daoPayOver.Save();
                                }
                                break;
                        }
                    }
                    // Reached only after every row has been saved without an exception; the
                    // success alert follows the commit.
                    ts.Complete();
                    string script = "$.unblockUI();";
                    ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "unblockUI", script, true);
                    MyLibrary.JavaScriptExt.Alert("資料更新成功！");

                }
                catch (Exception ex)
                {
                    // Complete was not called, so nothing in the scope is committed; the message
                    // uses the same inner-exception rule as the search error.
                    string _msg = "資料儲存發生錯誤！" + Environment.NewLine;
                    //來源發生的Exception("Save") 
                    if (ex.InnerException != null)
                    {
                        //尋找GetBaseException 發生的Exception();
                        ex = ex.InnerException;
                        _msg += DBConver.ToErrorMsg(ex.Message);
                    }
                    else
                        _msg += DBConver.ToErrorMsg(ex.Message);
                    MyLibrary.JavaScriptExt.Alert(_msg);
                }
            }
        }
    }
}
