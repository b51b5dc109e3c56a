/*
 * Shows a not-found message, followed by the registration's text if there is one, and offers three
 * numbered options or Cancel. Each option button closes the dialog with OK and stores its number
 * in SelectedOption. Cancel or Escape closes it with Cancel and leaves SelectedOption at 0, so
 * read the number only after an OK result.
 */
using System.Drawing;
using System.Windows.Forms;
using ZenriTo;

namespace ValdaTra
{
    /// <summary>
    /// Shown when the registration is not valid: edit it (1), add one (2) or continue (3); Cancel ends.
    /// </summary>
    public class frmRegPrompt : Form
    {
        public frmRegPrompt(LicenseDetails rego)
        {
            Text = "MiraTix Registration";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Size = new Size(460, 200);

            // A null registration shows only the message; otherwise its ToString text follows
            // after a blank line.
            Label message = new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(10),
                Text = "No valid MiraTix registration was found.\n\n" + (rego == null ? string.Empty : rego.ToString())
            };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40 };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            buttons.Controls.Add(cancel);
            // A right-to-left flow puts the first control added at the right, so in this order the
            // buttons read Edit, Add, Continue, Cancel from left to right.
            buttons.Controls.Add(OptionButton("Continue", 3));
            buttons.Controls.Add(OptionButton("Add Registration", 2));
            buttons.Controls.Add(OptionButton("Edit Registration", 1));
            Controls.Add(message);
            Controls.Add(buttons);
            CancelButton = cancel;
        }

        public int SelectedOption { get; private set; }

        private Button OptionButton(string text, int option)
        {
            Button button = new Button { Text = text, AutoSize = true, DialogResult = DialogResult.OK };
            button.Click += (s, e) => SelectedOption = option;
            return button;
        }
    }
}
