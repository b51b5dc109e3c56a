/*
 * Keeps a one-line address string and a structured Address object in step inside a user control.
 * Setting Address parses the text into SplitAddress, unless the parts already render to the same
 * text when case is ignored. An edit to any single part raises AddressPartialChanged, which writes
 * the rebuilt line back to Address; losing mouse capture does the same. The constructor creates
 * SplitAddress and hooks its event before InitializeComponent, because the Address and
 * DefaultState callbacks dereference SplitAddress and may run while XAML values are applied.
 * States is then loaded with Model.Address.AU_STATES.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using System.Windows.Controls;
using ElbeNor.Model;

namespace ElbeNor.Controls {
    /// <summary>
    /// Interaction logic for AddressBox.xaml
    /// </summary>
    public partial class AddressBox : UserControl
    {
        #region DependencyProperties

        #region Address
        /// <summary>
        /// This is the Address input.  This will parse it into its Unit, Street, City, and State.
        /// </summary>
        public string Address {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }
        public static readonly DependencyProperty AddressProperty
            = DependencyProperty.Register("Address", typeof(string), typeof(AddressBox)
            , new UIPropertyMetadata(
                (o, e) => {
                    AddressBox ab = o as AddressBox;
                    if (ab == null)
                        return;
                    // A null address clears the parts first. The comparison below still runs
                    // afterwards.
                    if (ab.Address == null) {
                        ab.SplitAddress.Clear();
                    }
                    // This check stops text that SplitAddress itself just produced from being
                    // parsed again, for example after a part edit writes Address back. If the
                    // parts render to "1 Main St" and Address becomes "1 MAIN ST", the texts count
                    // as equal, so no parse happens and the parts keep their own casing.
                    if (!ab.SplitAddress.ToSingleLine().Equals(ab.Address, StringComparison.CurrentCultureIgnoreCase)) {
                        ab.SplitAddress.ParseAddress(ab.Address);
                    }
                }));
        #endregion

        #region SplitAddress
        /// <summary>
        /// Holds the parsed parts that Address is built from and split into. It must be non-null
        /// before Address or DefaultState change.
        /// </summary>
        private Address SplitAddress {
            get { return (Address)GetValue(SplitAddressProperty); }
            set { SetValue(SplitAddressProperty, value); }
        }
        public static readonly DependencyProperty SplitAddressProperty
            = DependencyProperty.Register("SplitAddress", typeof(Address), typeof(AddressBox)
            , new PropertyMetadata(
                (o, e) => {
                    AddressBox ab = o as AddressBox;
                    if(ab != null)
                        ab.SplitAddress= e.NewValue as Address;
                }));
        #endregion

        #region States
        private IEnumerable<String> States {
            get { return (IEnumerable<String>)GetValue(StatesProperty); }
            set { SetValue(StatesProperty, value); }
        }
        public static readonly DependencyProperty StatesProperty
            = DependencyProperty.Register("States", typeof(IEnumerable<String>), typeof(AddressBox)
            , new PropertyMetadata(
                (o, e) => {
                    AddressBox ab = o as AddressBox;
                    if (ab != null) {
                        ab.States = e.NewValue as IEnumerable<String>;
                    }
                }));
        #endregion

        #region DefaultState
        /* DefaultState
         * Can be set and sets the default state.
         */

        public string DefaultState {
            get { return (string)GetValue(DefaultStateProperty); }
            set { SetValue(DefaultStateProperty, value); }
        }
        public static readonly DependencyProperty DefaultStateProperty
            = DependencyProperty.Register("DefaultState", typeof(string), typeof(AddressBox)
            , new UIPropertyMetadata(
                (o, e) => {
                    AddressBox ab = o as AddressBox;
                    if (ab == null)
                        return;
                    // A null new value is ignored, so clearing DefaultState leaves the previous
                    // default in SplitAddress.
                    if (e.NewValue == null)
                        return;
                    ab.SplitAddress.DefaultState = e.NewValue.ToString();
                }));
        #endregion

        #endregion
        

        public AddressBox()
        {
            SplitAddress = new Address();
            // Wired before InitializeComponent so that part edits made while XAML loads also
            // update Address.
            SplitAddress.AddressPartialChanged += new Address.AddressChangedHandler<string>(SplitAddress_AddressPartialChanged);
            InitializeComponent();
            States = Model.Address.AU_STATES;
        }

        /// <summary>
        /// Which part changed and its old and new values are ignored; the whole line is rebuilt
        /// from all parts every time.
        /// </summary>
        void SplitAddress_AddressPartialChanged(string AddressLineName, string oldVal, string NewVal) {
            Address = SplitAddress.ToSingleLine();
        }

        #region Events

        protected override void OnLostMouseCapture(MouseEventArgs e) {
            // Pushes the current parts into Address when capture ends, even if no
            // AddressPartialChanged was raised.
            if (SplitAddress != null) {
                Address = SplitAddress.ToSingleLine();
            }
            base.OnLostMouseCapture(e);
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e) {
        }
        #endregion
    }
}
