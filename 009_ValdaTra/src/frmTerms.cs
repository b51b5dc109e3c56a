/*
 * Shows the forms program's licence from LD.txt in the given folder. The file's first two lines
 * are stored through RegistrySettings.SetZALDERENFormsLicenseAgree when the user agrees, and the
 * remaining lines are the text shown. "I Agree" is disabled unless the file has at least two
 * lines, so a missing or short file can only be cancelled. IsLicenceFileMissing checks the disk
 * again on every read.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ValdaTra
{
    /// <summary>
    /// The forms program's licence agreement from LD.txt in its folder: the date and version lines,
    /// then the text. Agreeing records the date and version; Cancel leaves them.
    /// </summary>
    public class frmTerms : Form
    {
        private readonly string m_LicenceFile;

        public frmTerms(string formsFolder, string formsVersion)
        {
            m_LicenceFile = formsFolder + "\\LD.txt";
            // A missing file reads as no lines instead of throwing.
            string[] lines = File.Exists(m_LicenceFile) ? File.ReadAllLines(m_LicenceFile) : new string[0];

            Text = "ZALDERENForms " + formsVersion + " Licence Agreement";
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(520, 420);

            // Skip(2) leaves out the two recorded lines; a file with fewer than three lines shows
            // an empty box.
            TextBox terms = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Text = string.Join(Environment.NewLine, lines.Skip(2)) };
            Button agree = new Button { Text = "I Agree", DialogResult = DialogResult.OK, Enabled = lines.Length >= 2 };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // The Enabled test above makes sure that lines[0] and lines[1] exist whenever this can
            // run.
            agree.Click += (s, e) => RegistrySettings.SetZALDERENFormsLicenseAgree(lines[0], lines[1]);
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40 };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(agree);
            Controls.Add(terms);
            Controls.Add(buttons);
            AcceptButton = agree;
            CancelButton = cancel;
        }

        public bool IsLicenceFileMissing
        {
            get { return !File.Exists(m_LicenceFile); }
        }
    }
}
