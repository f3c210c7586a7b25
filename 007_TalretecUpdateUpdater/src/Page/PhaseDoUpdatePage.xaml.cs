/*
 * Shows the three update stages (download, apply and finalize), each with its own percentage, and
 * tracks which stage is current. PhaseDoUpdate calls SetProgress for the current stage, NextStep
 * when the engine moves on, and CompleteStep at the end. The current stage only moves forward.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Talretec.Update.Updater.Page
{
    /*************************************************************************
     * PhaseDoUpdatePage
     * UI Page
     ************************************************************************/
    public partial class PhaseDoUpdatePage : UserControl
    {
        enum _Step
        {
            Download,
            Apply,
            Finalize
        }

        /// <summary>
        /// Current stage. It starts at Download and only NextStep changes it.
        /// </summary>
        _Step m_stemp;

        public PhaseDoUpdatePage()
        {
            InitializeComponent();

            m_stemp = _Step.Download;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Highlights the Download stage as current once the template has been applied.
            StepDownload.IsCurrentStep = true;
        }

        public void SetProgress(double value)
        {
            UpdateProgressItem item = null;
            switch (m_stemp)
            {
                case _Step.Download:
                    item = StepDownload;
                    break;

                case _Step.Apply:
                    item = StepApply;
                    break;

                case _Step.Finalize:
                    item = StepFinalize;
                    break;
            }

            // The value is cut to a whole number, written with en-US formatting so the text does
            // not depend on the user's culture, and parsed as an int. For example, 57.9 becomes
            // "57" and then 57. Any period still in the text is removed before parsing.
            if (item != null)
            {
                string val;
                System.Globalization.CultureInfo eng = new System.Globalization.CultureInfo("en-US");
                val = Math.Truncate(value).ToString(eng);

                int pos = val.IndexOf(".");
                if (pos > 0 && pos < val.Length)
                    val = val.Remove(pos);

                item.ProgressPercent = System.Int32.Parse(val);
            }
        }

        public void NextStep()
        {
            // Moving on fills the finished stage to 100 and makes the next one current. At
            // Finalize it only fills Finalize, since there is no later stage.
            switch (m_stemp)
            {
                case _Step.Download:
                    StepDownload.ProgressPercent = 100;
                    StepApply.IsCurrentStep = true;
                    m_stemp = _Step.Apply;
                    break;


                case _Step.Apply:
                    StepApply.ProgressPercent = 100;
                    StepFinalize.IsCurrentStep = true;
                    m_stemp = _Step.Finalize;
                    break;

                case _Step.Finalize:
                    StepFinalize.ProgressPercent = 100;
                    break;
            }
        }

        public void CompleteStep()
        {
            StepDownload.ProgressPercent = 100;
            StepApply.ProgressPercent = 100;
            StepFinalize.ProgressPercent = 100;
            SetProgress(100);
        }
    }
}
