/*
 * Code-behind for a report-type prompt that passes a library form to its ReportTypeViewModel and
 * shows an apply-to-next check box when more than one inspection is waiting. It also exposes a
 * bindable IsCheckedApplyAll flag that defaults to false.
 */
using System.Windows;
using System.Windows.Input;

using ElbeNor.Utils.Extensions;
using ElbeNor.ViewModel;

namespace ElbeNor.View
{
    /// <summary>
    /// Interaction logic for ReportTypePrompt.xaml
    /// </summary>
    public partial class ReportTypePrompt : Window
    {
        const string APPLY_FORMAT = "Do this for the next {0} inspections";

        public static readonly DependencyProperty IsCheckedApplyAllProperty = DependencyProperty.Register("IsCheckedApplyAll", typeof(bool), typeof(ReportTypePrompt), new UIPropertyMetadata(false));

        public bool IsCheckedApplyAll
        {
            get { return (bool)GetValue(IsCheckedApplyAllProperty); }
            set { SetValue(IsCheckedApplyAllProperty, value); }
        }

        #region construct / destruct

        public ReportTypePrompt()
        {
            this.InitializeComponent();
            this.CloseOnResult();
        }

        public ReportTypePrompt(MiraTix.Manager.LibraryItem zalderenForm, int numOfInspectionsToPrompt)
        {
            this.InitializeComponent();
            this.CloseOnResult();

            // DataContext is read after InitializeComponent, so only a data context that exists by
            // then receives the form.
            if (DataContext != null)
                (DataContext as ReportTypeViewModel).ZALDERENForm = zalderenForm;

            // The check box starts hidden and is shown only for more than one inspection; with 3,
            // its text becomes "Do this for the next 3 inspections".
            chkApply.Visibility = Visibility.Collapsed;
            if (numOfInspectionsToPrompt > 1)
            {
                chkApply.Content = string.Format(APPLY_FORMAT, numOfInspectionsToPrompt);
                chkApply.Visibility = Visibility.Visible;
            }
        }

        #endregion

        void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is Window)
                DragMove();
        }
    }
}
