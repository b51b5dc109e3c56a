/*
 * Drives a prompt that asks whether an inspection is sent as one of two report kinds. The first
 * two buttons store any typed address on the form and set Result to true or false, and the third
 * marks the prompt cancelled. The prompt text is rebuilt from the two uppercased button labels
 * whenever either label changes. Assigning ZALDERENForm copies its address and, when it has none,
 * swaps the read-only address for an entry box; each of the two visibilities collapses the other
 * when it becomes visible. ReportStatus holds a display string chosen from ReportStatusType.
 */
using System;
using System.Windows;
using MiraTix.Manager;
using ElbeNor.Utils;
using ViewModelSupport;

namespace ElbeNor.ViewModel
{
    public class ReportTypeViewModel : ViewModelBase
    {
        /// <summary>
        /// A format string with two slots, which SetMessage fills with the button labels.
        /// </summary>
        private readonly string MESSAGE;

        public bool? Result
        {
            get { return Get(() => Result); }
            set { Set(() => Result, value); }
        }

        public string Button1Text
        {
            get { return Get(() => Button1Text); }
            set
            {
                // The value must be non-null because it is uppercased before it is stored. Every
                // change re-formats PromptMsg.
                Set(() => Button1Text, value.ToUpper());
                SetMessage();
            }
        }

        public string Button2Text
        {
            get { return Get(() => Button2Text); }
            set
            {
                Set(() => Button2Text, value.ToUpper());
                SetMessage();
            }
        }

        public string Address
        {
            get { return Get(() => Address, @default: string.Empty); }
            set { Set(() => Address, value); }
        }

        public LibraryItem ZALDERENForm
        {
            get { return Get(() => ZALDERENForm); }
            set
            {
                Set(() => ZALDERENForm, value);
                // The form must be non-null. An empty address shows the entry box, which collapses
                // the plain address, while a filled address leaves the visibilities as they were.
                if (string.IsNullOrWhiteSpace(this.ZALDERENForm.Address))
                    this.AddBoxVisibility = Visibility.Visible;
                this.Address = this.ZALDERENForm.Address;
            }
        }

        public Visibility AddressVisibility
        {
            get { return Get(() => AddressVisibility, @default: Visibility.Visible); }
            set
            {
                Set(() => AddressVisibility, value);
                // Only a change to Visible affects the other box, so the two setters never call
                // each other in a loop: showing one collapses the other, and the chain stops
                // there.
                if (this.AddressVisibility == Visibility.Visible)
                    this.AddBoxVisibility = Visibility.Collapsed;
            }
        }

        public Visibility AddBoxVisibility
        {
            get { return Get(() => AddBoxVisibility, @default: Visibility.Collapsed); }
            set
            {
                Set(() => AddBoxVisibility, value);
                if (this.AddBoxVisibility == Visibility.Visible)
                    this.AddressVisibility = Visibility.Collapsed;
            }
        }

        public string PromptMsg
        {
            // Until SetMessage runs, the default is the raw format string with its placeholders.
            get { return Get(() => PromptMsg, @default: MESSAGE); }
            set { Set(() => PromptMsg, value); }
        }

        public String ReportStatus
        {
            get { return Get(() => ReportStatus); }
            set { Set(() => ReportStatus, value); }
        }

        public string ApplyToAllText
        {
            get { return Get(() => ApplyToAllText, @default: string.Empty); }
            set { Set(() => ApplyToAllText, value); }
        }

        public bool IsCheckedApplyAll
        {
            get { return Get(() => IsCheckedApplyAll, @default: false); }
            set { Set(() => IsCheckedApplyAll, value); }
        }

        public bool IsCancelled
        {
            get;
            set;
        }

        public void Execute_Button1Click()
        {
            SaveAddress();
            this.IsCancelled = false;
            // Result stays null until a button is pressed. Button 3 also sets false, so only
            // IsCancelled tells a cancel apart from the second choice.
            this.Result = true;
        }

        public void Execute_Button2Click()
        {
            SaveAddress();
            this.IsCancelled = false;
            this.Result = false;
        }

        public void Execute_Button3Click()
        {
            this.IsCancelled = true;
            this.Result = false;
        }

        public ReportTypeViewModel()
        {
            // MESSAGE must be set before the labels because each label setter formats it. After
            // the first label the second slot is still empty, and the second label completes the
            // text.
            MESSAGE = "Would you like to send the inspection as a {0} or {1} of tenancy condition report?";
            Button1Text = ZALDERENFileManager.START;
            Button2Text = ZALDERENFileManager.END;
        }

        private void SetMessage()
        {
            PromptMsg = string.Format(MESSAGE, Button1Text, Button2Text);
        }

        private void SaveAddress()
        {
            // Only a typed address is written back; a form that already had an address is left
            // untouched.
            if (this.AddBoxVisibility != Visibility.Visible) return;
            this.ZALDERENForm.Address = this.Address;
        }

        //##### REPORT STATUS #####//

        #region REPORT_STATUS

        private const string REPORT_STAT_0 = "Not Commented";
        private const string REPORT_STAT_1 = "Start Commented";
        private const string REPORT_STAT_2 = "End Commented";
        private const string REPORT_STAT_3 = "Start and End Commented";

        public enum ReportStatusType
        {
            NotCommeted,
            StartCommented,
            EndCommented,
            StartAndEndCommented
        }

        public void setReportStatus(ReportStatusType status)
        {
            // Any value other than the three commented states, including NotCommeted, shows 'Not
            // Commented'.
            switch (status)
            {
                case ReportStatusType.StartCommented:
                    this.ReportStatus = REPORT_STAT_1;
                    break;
                
                case ReportStatusType.EndCommented:
                    this.ReportStatus = REPORT_STAT_2;
                    break;

                case ReportStatusType.StartAndEndCommented:
                    this.ReportStatus = REPORT_STAT_3;
                    break;

                case ReportStatusType.NotCommeted:
                default:
                    this.ReportStatus = REPORT_STAT_0;
                    break;
            }
        }

        #endregion REPORT_STATUS

    }
}
