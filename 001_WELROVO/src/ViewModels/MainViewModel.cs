/*
 * Builds the main view model, which owns the session, gallery and capture child view models and
 * hands each this instance. It then runs the supplied product checker's start-up key check, starts
 * its continuous check and sets License from its enabled features.
 */
using CalvoMex.MVVM;
using System.Windows;
using System;
using System.Linq;
using CalvoMex.DRM;

namespace WELROVO.ViewModels
{
    public class MainViewModel : BindableBase
    {
        #region Fields

        ProductChecker _productChecker = null;

        #endregion

        #region Properties

        public SessionViewModel SessionVM { get; }
        public GalleryViewModel GalleryVM { get; }
        public CaptureViewModel CaptureVM { get; }
        public bool License { get; set; }
        public ProductChecker ProductChecker
        { get => _productChecker; set => SetValue(ref _productChecker, value, processEvenIfSameValue: false); }

        #endregion

        #region Constructor

        public MainViewModel(ProductChecker checker)
        {
            // The children are built before ProductChecker is assigned, so they must not read it
            // in their constructors.
            SessionVM = new SessionViewModel(this);
            GalleryVM = new GalleryViewModel(this);
            CaptureVM = new CaptureViewModel(this);
            ProductChecker = checker;
            ProductChecker.CheckKeyAtStart();
            ProductChecker.StartContinuousCheck();
            // License is read once, after the start-up check. As an auto-property it raises no
            // change notification.
            if (ProductChecker.EnabledFeatures.Contains(1)) License = true;
            else License = false;
        }
        #endregion

    }
}
