/*
 * Prompts for a serial number: OK copies the text box into dialogresult and closes, and closing
 * any other way leaves dialogresult empty.
 */
using System.Windows;
using DevExpress.Xpf.Core;
using WELROVO.Data;

namespace WELROVO.CustomDialogs
{
    public partial class SerialNumberDialog : DXWindow
    {
        public string dialogresult = "";
        public SerialNumberDialog()
        {
            InitializeComponent();            
        }

        private void OKButtonClick(object sender, RoutedEventArgs e)
        {
            dialogresult = this.SerialNo.Text;
            this.Close();
        }
    }
}
