/*
 * Shows and hides a busy overlay: the constructor starts it collapsed, BusyOn makes it visible,
 * and BusyOff or the cancel button's click collapses it again. SetMessage sets the label text, and
 * CancelButtonVisible shows or hides the cancel button while resizing the backing panel to match.
 */
namespace zzShared.BusyIndicator
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for BusyIndicatorView.xaml
    /// </summary>
    public partial class BusyIndicatorView : UserControl
    {
        bool _cancelled;

        public BusyIndicatorView()
        {
            InitializeComponent();
            // Starting collapsed means the overlay appears only after a BusyOn call.
            MainBusyComponent.Visibility = Visibility.Collapsed;
        }

        public void BusyOn()
        {
            _cancelled = false;
            MainBusyComponent.Visibility = Visibility.Visible;
        }

        private void dispatcherTimer_Tick(object sender, System.EventArgs e)
        {
            MainBusyComponent.Visibility = Visibility.Collapsed;
        }

        public void BusyOff()
        {
            MainBusyComponent.Visibility = Visibility.Collapsed;
        }

        void Cancel_Click(object sender, RoutedEventArgs e)
        {
            _cancelled = false;
            MainBusyComponent.Visibility = Visibility.Collapsed;
        }

        /// <param name="sMsg"></param>
        public void SetMessage(string sMsg)
        {
            MsgLabel.Content = sMsg;
        }

        /// <param name="bVisible"></param>
        public void CancelButtonVisible(bool bVisible)
        {
            if (bVisible)
            {
                CancelBtn.Visibility = Visibility.Visible;

                // The backing panel spans six grid rows while the button shows and four when it is
                // collapsed, so the layout follows the button.
                Grid.SetRowSpan(backPanel, 6);
            }
            else
            {
                CancelBtn.Visibility = Visibility.Collapsed;
                Grid.SetRowSpan(backPanel, 4);
            }
        }

    }//BusyIndicatorView

}//namespace
