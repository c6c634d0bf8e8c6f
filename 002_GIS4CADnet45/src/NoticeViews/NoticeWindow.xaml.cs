using System.Windows;

namespace NoticeViews
{
    // The VIP notice: buy VIP membership with CoinPaymentViewModel.
    internal partial class NoticeWindow : Window
    {
        public NoticeWindow()
        {
            InitializeComponent();
            Host.PluginSettings.PreviewWindow = this;
            DataContext = new CoinPayment.CoinPaymentViewModel();
        }
    }
}
