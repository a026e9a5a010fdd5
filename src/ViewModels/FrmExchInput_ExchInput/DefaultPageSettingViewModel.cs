/*
 * Serializable page settings for Default, loaded in Page_Load by GetPageSettingsByModel; PageSize
 * defaults to 20.
 */
using System;
using System.Web;
using System.Xml.Serialization;

namespace ExchInput.Web.ViewModels.FrmExchInput_ExchInput
{
    [Serializable()]
    public class DefaultPageSettingViewModel
    {
        public DefaultPageSettingViewModel()
        {
            this.PageSize = 20;
        }


        public int PageSize { get; set; }
    }
}
