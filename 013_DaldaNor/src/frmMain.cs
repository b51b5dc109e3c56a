using System;
using System.Drawing;
using System.Windows.Forms;
using DalriRen;

namespace DaldaNor
{
    /// <summary>
    /// Runs the update in view: its stage, progress and errors. At the end it hands over to the
    /// file copier or clears the running flag, as the silent run does.
    /// </summary>
    public class frmMain : Form
    {
        private readonly Label m_Stage = new Label { Dock = DockStyle.Top, Height = 24 };
        private readonly ProgressBar m_Progress = new ProgressBar { Dock = DockStyle.Top, Minimum = 0, Maximum = 100 };
        private readonly ListBox m_Messages = new ListBox { Dock = DockStyle.Fill };
        private readonly UpdateManager m_Manager;
        private bool m_HadErrors;

        public frmMain(string restartExeName, string outstandingListPath, string separator, bool resetDownload)
        {
            Text = "MiraTix Auto-Update";
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(460, 300);
            Controls.Add(m_Messages);
            Controls.Add(m_Progress);
            Controls.Add(m_Stage);
            if (!string.IsNullOrEmpty(restartExeName))
            {
                m_Messages.Items.Add("MiraTix restarts when the update is finished.");
            }

            m_Manager = new UpdateManager(HandleProgress, outstandingListPath, separator, resetDownload, Application.StartupPath);
            m_Manager.ErrorThrown += (s, e) => ShowMessage(e.ErrorMessage);
            Shown += (s, e) => m_Manager.Start();
        }

        private void HandleProgress(AutoUpdate.MessageType pMessageType, AutoUpdate.UpdateProcessStage pProcessStage, string pMessage, int pPercentageComplete)
        {
            BeginInvoke(new Action(() =>
            {
                if (pMessageType == AutoUpdate.MessageType.Error)
                {
                    m_HadErrors = true;
                    m_Messages.Items.Add("Error: " + pMessage);
                    return;
                }
                m_Stage.Text = pMessage;
                m_Progress.Value = Math.Max(0, Math.Min(100, pPercentageComplete));
                if (pProcessStage == AutoUpdate.UpdateProcessStage.Finished)
                {
                    // After an error the hand-over waits until the user has read the run and closed the window.
                    if (m_HadErrors)
                        FormClosed += (s, e) => Program.HandleUpdateProgressMessage(pMessageType, pProcessStage, pMessage, pPercentageComplete);
                    else
                        Program.HandleUpdateProgressMessage(pMessageType, pProcessStage, pMessage, pPercentageComplete);
                }
            }));
        }

        private void ShowMessage(string message)
        {
            BeginInvoke(new Action(() =>
            {
                m_HadErrors = true;
                // A list line shows one line of text: the error's own message follows on it.
                m_Messages.Items.Add(message.Replace("\n", " "));
            }));
        }
    }
}
