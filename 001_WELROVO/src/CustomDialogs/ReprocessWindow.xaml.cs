/*
 * Hosts the reprocess view in a DevExpress window owned by the main window. The constructor binds
 * the control to the capture view model first and only then starts importing the initial cycle
 * from the master file, the targets and the reference points.
 */
using System.Collections.Generic;
using System.Windows;
using DevExpress.Xpf.Core;
using WELROVO.Data;
using WELROVO.ViewModels;
using CalvoMex.WELROVO.Interop;

namespace WELROVO.CustomDialogs
{
    public partial class ReprocessWindow : DXWindow
    {
        public int ImportStatus;
        public ReprocessWindow(MainViewModel mainVM, string masterFile, List<TargetListItem> confirmationImageTargets, List<TargetInfo> referencePoints)
        {
            this.InitializeComponent();
            // The cast requires the application's main window to be a MainWindow; any other type
            // throws here.
            Owner = (MainWindow)Application.Current.MainWindow;

            ReprocessUserControl.DataContext = mainVM.CaptureVM;
            ReprocessUserControl.ImportInitialCycle(mainVM, masterFile, confirmationImageTargets, referencePoints);
        }
    }
}
