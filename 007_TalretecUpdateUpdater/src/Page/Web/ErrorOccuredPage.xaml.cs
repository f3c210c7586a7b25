using System.Windows;
using System.Windows.Controls;

namespace Talretec.Update.Updater.Page.Web
{
    /// <summary>
    /// ErrorOccuredPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ErrorOccuredPage : UserControl
    {
        public ErrorOccuredPage()
        {
            InitializeComponent();
        }
    }
}
