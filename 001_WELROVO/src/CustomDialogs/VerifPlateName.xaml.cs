/*
 * Asks for a plate identifier: OKButtonClick stores the PlateId text in dialogresult and closes,
 * so any other way of closing leaves it empty.
 */
using System.Windows;
using DevExpress.Xpf.Core;
using WELROVO.Data;

namespace WELROVO.CustomDialogs
{
    public partial class VerifPlateName : DXWindow
    {
        public string dialogresult = "";
        public VerifPlateName()
        {
            InitializeComponent();            
        }

        private void OKButtonClick(object sender, RoutedEventArgs e)
        {
            dialogresult = this.PlateId.Text;
            this.Close();
        }
    }
}
