/*
 * Previews an inspection form for a LibraryItem and decides whether the address editing area
 * appears. When Inspection changes, a form type of three or more characters gives its first three
 * characters, trimmed, as the default state of the addresslines AddressBox. A null form type, or
 * the exact text "INVALID REPORT TYPE", hides the address box, Less and the address header and
 * shows warn; any other type does the reverse. ShowFileName defaults to true, and its change
 * callback does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MiraTix.Manager;

namespace ElbeNor.Controls
{
    /// <summary>
    /// Interaction logic for ZALDERENFormPreview.xaml
    /// </summary>
    public partial class ZALDERENFormPreview : UserControl {

        #region Dependency Properties

        #region Inspection DependencyProperty
        public static readonly DependencyProperty InspectionProperty
            = DependencyProperty.Register("Inspection",
            typeof(LibraryItem),
            typeof(ZALDERENFormPreview),
            new PropertyMetadata(null, InspectionChanged));

        static void InspectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ZALDERENFormPreview p = d as ZALDERENFormPreview;
            // p.Inspection already holds the new value here. A null item therefore returns early
            // and leaves every element's visibility as it was.
            if (p == null || p.Inspection == null)
                return;
            LibraryItem li = e.NewValue as LibraryItem;
            if (li == null)
                return;

            // Example: a form type of "VIC Building" gives "VIC". A type such as "QL", shorter
            // than three characters, leaves DefaultState unchanged.
            if (p.Inspection.FormType != null && p.Inspection.FormType.Length >= 3) {
                p.addresslines.DefaultState = li.FormType.Substring(0, 3).Trim();
            }
            // The comparison is exact and case-sensitive, so "invalid report type" counts as a
            // valid type and shows the address area.
            if (p.Inspection.FormType == null ||
                p.Inspection.FormType == "INVALID REPORT TYPE") {
                p.addresslines.Visibility = Visibility.Collapsed;
                p.Less.Visibility = Visibility.Collapsed;
                p.addressHeader.Visibility = Visibility.Collapsed;
                p.warn.Visibility = Visibility.Visible;
            } else {
                p.addresslines.Visibility = Visibility.Visible;
                p.Less.Visibility = Visibility.Visible;
                p.addressHeader.Visibility = Visibility.Visible;
                p.warn.Visibility = Visibility.Collapsed;
            }
        }

        public LibraryItem Inspection {
            get { return (LibraryItem)GetValue(InspectionProperty); }
            set { SetValue(InspectionProperty, value); }
        }
        #endregion

        #region ShowFile DependencyProperty
        static void ShowFileNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        }

        
        public static readonly DependencyProperty ShowFileNameProperty
            = DependencyProperty.Register("ShowFileName", typeof(Boolean), typeof(ZALDERENFormPreview)
            , new PropertyMetadata(true, ShowFileNameChanged));

        public bool ShowFileName {
            get { return (bool)GetValue(ShowFileNameProperty); }
            set { SetValue(ShowFileNameProperty, value); }
        }
        #endregion

        #endregion

        public ZALDERENFormPreview() {
            InitializeComponent();
        }
        

    }
}
