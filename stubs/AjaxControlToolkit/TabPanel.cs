// Stand-in for the AjaxControlToolkit package, which no registry here serves:
// only the TabPanel that PageBase.Translate sets, with its header text.
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    public class TabPanel : WebControl
    {
        private string headerText;

        public string HeaderText
        {
            get { return this.headerText; }
            set { this.headerText = value; }
        }
    }
}
