/*
 * Shows a fixed-size dialog with no close box that lists work items from top to bottom. A caller
 * adds each item with AddLoadingItem, which can also add a 0–100 progress bar kept under the
 * item's text, and then moves that bar with UpdateItem. Both calls repaint the window at once with
 * Refresh, so it updates even while the caller keeps the UI thread busy; the caller must also
 * close the dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ValdaTra
{
    /// <summary>
    /// Shown while the launcher works: one line for each item, with its progress.
    /// </summary>
    public class frmBusy : Form
    {
        private readonly FlowLayoutPanel m_Items;
        /// <summary>
        /// A second item with the same text adds another label and bar, but the key then points at
        /// the newer bar, so only that bar moves.
        /// </summary>
        private readonly Dictionary<string, ProgressBar> m_Progress = new Dictionary<string, ProgressBar>();

        public frmBusy()
        {
            Text = "MiraTix";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            Size = new Size(360, 160);
            m_Items = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(10) };
            Controls.Add(m_Items);
        }

        public void AddLoadingItem(string item, bool showProgress)
        {
            m_Items.Controls.Add(new Label { Text = item, AutoSize = true });
            if (showProgress)
            {
                ProgressBar progress = new ProgressBar { Width = 320, Minimum = 0, Maximum = 100 };
                m_Progress[item] = progress;
                m_Items.Controls.Add(progress);
            }
            Refresh();
        }

        public void UpdateItem(string item, int percentageComplete)
        {
            ProgressBar progress;
            // Items added without a bar, and unknown texts, are ignored.
            if (m_Progress.TryGetValue(item, out progress))
            {
                // ProgressBar.Value throws outside Minimum..Maximum, so the value is clamped
                // first: 150 becomes 100 and -5 becomes 0.
                progress.Value = Math.Max(0, Math.Min(100, percentageComplete));
                Refresh();
            }
        }
    }
}
