/*
 * Keeps the start/end radio buttons in step with the view model's new inspection type. The
 * NewInspectionType property callback relabels the radios and shows or hides their group, while
 * the radio handlers write the chosen type back to the view model. _isUpdating is set during those
 * writes so the callback skips its visual update. The view model is taken lazily from DataContext,
 * so each handler fetches it before use.
 */
using System.Windows;
using System.Windows.Controls;
using ElbeNor.ViewModel;

using BrateNia;

namespace ElbeNor
{
    /// <summary>
    /// Interaction logic for MainUserInput.xaml
    /// </summary>
    public partial class MainUserInput : UserControl
    {
        private static readonly Image downloadIcon = new Image() { Width = 24, Height = 24, Stretch = System.Windows.Media.Stretch.Fill, Source = Utils.Tools.GetImage("/Images/BlueRightArrow.png") };

        #region Settings

        public static readonly DependencyProperty NewInspectionTypeProperty =
            DependencyProperty.Register("NewInspectionType", typeof(int), typeof(MainUserInput), new PropertyMetadata(new PropertyChangedCallback(NewInspectionTypeChanged)));
        /// <summary>
        /// Does nothing when the sender is not this control or a radio handler is mid-update.
        /// </summary>
        private static void NewInspectionTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MainUserInput controller = d as MainUserInput;
            if (controller == null)
            {
                return;
            }
            if (controller._isUpdating)
            {
                return;
            }
            controller.SetStackSaveVisual();
        }
        public int NewInspectionType
        {
            get { return (int)GetValue(NewInspectionTypeProperty); }
            set { SetValue(NewInspectionTypeProperty, value); }
        }
        #endregion

        #region private vars
        private MainViewModel _mainVM;
        /// <summary>
        /// helps avoid endless loop when updating between new inspection type and radio buttons
        /// </summary>
        private bool _isUpdating;
        #endregion

        #region setters
        /// <summary>
        /// Reads the type from the view model, not from the dependency property. For example, Exit
        /// in Create mode labels the radios Entry/Exit, shows the group, then collapses it again.
        /// </summary>
        private void SetStackSaveVisual()
        {
            _isUpdating = true;
            initViewModel();

            if (_mainVM == null)
            {
                // Reset before the early return so later changes are not skipped forever.
                _isUpdating = false;
                return;
            }

            MainViewModel.InspectionType type = (MainViewModel.InspectionType)this._mainVM.NewInspectionType;

            stackSave.IsEnabled = true;
            switch (type)
            {
                case MainViewModel.InspectionType.Start:
                case MainViewModel.InspectionType.End:
                    rdoStart.Content = "Start";
                    rdoEnd.Content = "End";
                    rdoSaveAsGrp.Visibility = Visibility.Visible;
                    break;
                case MainViewModel.InspectionType.Entry:
                case MainViewModel.InspectionType.Exit:
                    rdoStart.Content = "Entry";
                    rdoEnd.Content = "Exit";
                    rdoSaveAsGrp.Visibility = Visibility.Visible;
                    break;
                // Invalid leaves labels and visibility exactly as they were.
                case MainViewModel.InspectionType.Invalid:
                    break;
                case MainViewModel.InspectionType.Default:
                default:
                    rdoSaveAsGrp.Visibility = Visibility.Collapsed;
                    break;
            }
            // In Create mode an Entry/Exit type never shows the radios, whatever the switch above
            // chose.
            if (_mainVM.Mode == (int)MainViewModel.EditMode.Create)
            {
                if (type == MainViewModel.InspectionType.Entry || type == MainViewModel.InspectionType.Exit)
                {
                    //hide start / end radios
                    rdoSaveAsGrp.Visibility = Visibility.Collapsed;
                }
            }
            _isUpdating = false;
        }

        #endregion

        #region constructor

        public MainUserInput()
        {
            InitializeComponent();
            initViewModel();
        }

        /// <summary>
        /// Caches the first non-null view model; after that, a new DataContext does not replace the
        /// cached one.
        /// </summary>
        private void initViewModel()
        {
            if (_mainVM == null)
                _mainVM = this.DataContext as MainViewModel;
        }
        #endregion

        #region events

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            initViewModel();
            // Any checked radio wired here switches the view model into Copy mode.
            _mainVM.Mode = (int)MainViewModel.EditMode.Copy;
        }

        private void rdoStart_Checked(object sender, RoutedEventArgs e)
        {
            initViewModel();
            
            if (_mainVM == null)
            {
                return;
            }
            // Suppresses the change callback while the type is written, so the radios are not
            // relabelled during their own check event.
            _isUpdating = true;
            setNewInspectionType(true);
            _isUpdating = false;
        }
        private void rdoEnd_Checked(object sender, RoutedEventArgs e)
        {
            initViewModel();

            if (_mainVM == null)
            {
                return;
            }
            _isUpdating = true;
            setNewInspectionType(false);
            _isUpdating = false;
        }
        /// <summary>
        /// Stays within the current pair. With Exit current, the start radio gives Entry; with
        /// Default or Start current, the end radio gives End.
        /// </summary>
        private void setNewInspectionType(bool isStart)
        {
            if (_mainVM.NewInspectionType == (int)MainViewModel.InspectionType.Entry || _mainVM.NewInspectionType == (int)MainViewModel.InspectionType.Exit)
            {
                if (isStart)
                    _mainVM.NewInspectionType = (int)MainViewModel.InspectionType.Entry;
                else
                    _mainVM.NewInspectionType = (int)MainViewModel.InspectionType.Exit;
            }
            else
            {
                if (isStart)
                    _mainVM.NewInspectionType = (int)MainViewModel.InspectionType.Start;
                else
                    _mainVM.NewInspectionType = (int)MainViewModel.InspectionType.End; 
            }
        }
        private void setCustomMenu()
        {
            initViewModel();

            // Hands the explorer's folder view menu to the view model's Explorer2 menu, so it
            // depends on the view model being found.
            _mainVM.Explorer2.Menu.SetMenu(this.windowsExplorer.FolderViewMenu);
        }

        private void rdoNew_Checked(object sender, RoutedEventArgs e)
        {
            // Choosing New clears any selected template.
            Templates.SelectedIndex = -1;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Re-runs when DataContext changes, since the view model may only exist from this
            // point on.
            setCustomMenu();
        }
        #endregion
    }

}
