using System.Windows;

namespace STMasterBoxLabelPrint
{
    public static class BKMessageBox
    {
        /// <summary>
        /// Shows the text in a modal message box.
        /// </summary>
        public static void ShowDialog(string text)
        {
            MessageBox.Show(text, "Master Box Label Maker");
        }
    }
}
