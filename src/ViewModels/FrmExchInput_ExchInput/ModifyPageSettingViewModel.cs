/*
 * Serializable settings type with no properties; its constructor sets nothing.
 */
using System;
using System.Web;
using System.Xml.Serialization;

namespace ExchInput.Web.ViewModels.FrmExchInput_ExchInput
{
    [Serializable()]
    public class ModifyPageSettingViewModel
    {
        public ModifyPageSettingViewModel()
        {

        }
    }
}
