/*
 * One row of the progress list: a text label and a progress bar running from 0 to 100. In the
 * markup, each is bound to a dependency property on this control through the ThisLocal element
 * name. Setting ProgressText or ProgressPercent from code therefore updates the row at once
 * through those bindings.
 */
using System.Windows;
using System.Windows.Controls;

namespace Talretec.Update.Updater.Page
{
    // Summary:
    //     This element item of the progress in the progress position
    //     in Do Update page.
    //     
    /// <summary>
    /// Interaction logic for UpdateProgressItem.xaml
    /// </summary>
    public partial class UpdateProgressItem : System.Windows.Controls.UserControl
    {  
        /// <summary>
        /// The three properties are registered without metadata, so they default to null text, 0
        /// percent and false for IsCurrentStep.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ProgressTextProperty
            = System.Windows.DependencyProperty.Register("ProgressText", typeof(string), typeof(UpdateProgressItem));

        public static readonly System.Windows.DependencyProperty ProgressPercentProperty
            = System.Windows.DependencyProperty.Register("ProgressPercent", typeof(int), typeof(UpdateProgressItem));

        public static readonly System.Windows.DependencyProperty IsCurrentStepProperty
            = System.Windows.DependencyProperty.Register("IsCurrentStep", typeof(bool), typeof(UpdateProgressItem));

        public string ProgressText
        {
            get
            {
                return (string)GetValue(ProgressTextProperty);
            }
            set
            {
                this.SetValue(ProgressTextProperty, value);
            }
        }
        
        /// <summary>
        /// The bound ProgressBar has Minimum 0 and Maximum 100, so the bar clamps values outside
        /// that range. For example, 150 draws a full bar while this property still holds 150.
        /// </summary>
        public int ProgressPercent
        {
            get
            {
                return (int)GetValue(ProgressPercentProperty);
            }
            set
            {
                this.SetValue(ProgressPercentProperty, value);
            }
        }

        public bool IsCurrentStep
        {
            get
            {
                return (bool)GetValue(IsCurrentStepProperty);
            }
            set
            {
                this.SetValue(IsCurrentStepProperty, value);
            }
        }


        public UpdateProgressItem()
        {
            InitializeComponent();
        }
    }
}
