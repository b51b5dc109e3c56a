using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ValdaTra
{
    /// <summary>
    /// The launcher's window when no keyword is given: it offers what the keywords do, starting
    /// this program again with "MiraTix" or "AutoUpdate".
    /// </summary>
    public class frmMain : Form
    {
        public frmMain()
        {
            Text = "MiraTix Launcher";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Size = new Size(300, 130);

            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(10) };
            buttons.Controls.Add(KeywordButton("Start MiraTix", "MiraTix"));
            buttons.Controls.Add(KeywordButton("Check for Updates", "AutoUpdate"));
            Controls.Add(buttons);
        }

        private Button KeywordButton(string text, string keyword)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) =>
            {
                Process.Start(Application.ExecutablePath, keyword);
                Close();
            };
            return button;
        }
    }
}
