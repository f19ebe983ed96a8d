/*
 * Confirms a printed label by comparing a scanned QR code with the text it should hold, with PASS
 * and FAIL buttons for labels that can't be scanned. The outcome goes back to the caller as the
 * dialog result.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace STMasterBoxLabelPrint
{
    /// <summary>
    /// 인쇄된 라벨의 QR코드를 스캔해서 확인한다.<br/>
    /// 스캔할 수 없으면 PASS / FAIL 버튼으로 수동 확인한다.
    /// </summary>
    public partial class CheckPrintedLabelForm : Window
    {
        private string qrCode;

        public CheckPrintedLabelForm(MainWindow main, string qrCode)
        {
            InitializeComponent();
            Owner = main;
            this.qrCode = qrCode;
        }

        private void txtQRScan_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Return with some text decides, so an empty Enter is ignored rather than failing
            // the label.
            if (e.Key == Key.Return && txtQRScan.Text != String.Empty)
            {
                // The match is exact and case-sensitive: any difference, even a trailing space,
                // gives false.
                DialogResult = txtQRScan.Text == qrCode;
            }
        }

        private void Pass_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Fail_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
