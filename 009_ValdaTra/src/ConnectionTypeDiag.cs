/*
 * Shows a fixed-size dialog with a drop-down of every DeviceConnectionType value, with ActiveSync
 * preselected. OK or Enter closes it with DialogResult.OK, and Cancel or Escape closes it with
 * Cancel; Result then reads the chosen value.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MiraTix.Common;

namespace ValdaTra
{
    /// <summary>
    /// Asks how the handheld device connects to this computer.
    /// </summary>
    public class ConnectionTypeDiag : Form
    {
        private readonly ComboBox m_Types;

        public ConnectionTypeDiag()
        {
            Text = "Device Connection";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Size = new Size(320, 150);

            // DropDownList stops typed text, so the selection can only be one of the enum values
            // added next.
            m_Types = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
            m_Types.Items.AddRange(Enum.GetValues(typeof(DeviceConnectionType)).Cast<object>().ToArray());
            m_Types.SelectedItem = DeviceConnectionType.ActiveSync;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40 };
            // With RightToLeft flow the first control added sits rightmost, so Cancel ends up to
            // the right of OK.
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(m_Types);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public DeviceConnectionType Result
        {
            // The items are boxed enum values, so this cast unboxes whatever entry is selected.
            get { return (DeviceConnectionType)m_Types.SelectedItem; }
        }
    }
}
