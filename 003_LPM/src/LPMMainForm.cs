/*
 * Builds a fixed, centred dialog with no close box, a progress label and a marquee bar, and once
 * the window is first shown starts Program.ProcessArgs on a thread of its own so the window keeps
 * painting while the work runs.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace LPM
{
    // The window mode: a progress window that runs the same work as /silent and ends through Program.FinalizeWork.
    public class LPMMainForm : Form
    {
        public LPMMainForm()
        {
            Text = LPMResources.AppName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(380, 80);
            Controls.Add(new Label { Text = LPMResources.Message_Progress, Location = new Point(12, 12), Size = new Size(356, 20) });
            Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Location = new Point(12, 42), Size = new Size(356, 20) });
            // A background thread, so it does not keep the process alive on its own.
            Shown += (s, e) => new Thread(() => Program.ProcessArgs()) { IsBackground = true }.Start();
        }

        public void SetTopMost()
        {
            TopMost = true;
        }
    }
}
