namespace ExchInput.Web.FrmExchInput_ExchInput
{
    public partial class Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Panel pnlSearch;

        protected global::System.Web.UI.WebControls.TextBox txttsbApplyWordNum;

        protected global::System.Web.UI.WebControls.DropDownList ddlExchType;

        protected global::System.Web.UI.WebControls.TextBox txttsbExchNo;

        protected global::System.Web.UI.WebControls.DropDownList ddlExchStatus;

        protected global::System.Web.UI.WebControls.TextBox txtViewCode;

        protected global::System.Web.UI.WebControls.TextBox txttsbEstiTranBatchNo;

        protected global::System.Web.UI.WebControls.TextBox txttsbPayeeName;

        protected global::System.Web.UI.WebControls.Button btnSearch;

        protected global::System.Web.UI.WebControls.Button btnSearchClear;

        protected global::System.Web.UI.WebControls.Button btnSave;

        protected global::System.Web.UI.WebControls.Label lblTotal;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hdfMenuID;

        protected global::System.Web.UI.WebControls.GridView GridView1;

        protected global::System.Web.UI.WebControls.Panel divPagination;
    }
}
