/*
 * Loads the two index bounds from the config XML into text boxes. It then checks that both are
 * positive whole numbers and writes them back into the same loaded document before saving it to
 * the same path.
 */
using System.Windows;
using System.Xml;

namespace STMasterBoxLabelPrint
{
    /// <summary>
    /// Edits IndexMin and IndexMax in Config.xml. MainWindow.ReadOption reads them at the next start.
    /// </summary>
    public partial class OptionForm : Window
    {
        private string configFile;
        private XmlDocument doc = new XmlDocument();

        public OptionForm(MainWindow main)
        {
            InitializeComponent();
            Owner = main;
            configFile = main.ConfigFile;

            // The document stays loaded, so Save changes only these two nodes and keeps the rest
            // of the file. If either node is missing, reading its InnerText throws.
            doc.Load(configFile);
            txtIndexMin.Text = doc.SelectSingleNode("/Root/IndexMin").InnerText;
            txtIndexMax.Text = doc.SelectSingleNode("/Root/IndexMax").InnerText;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            int min, max;
            // Both values must parse as whole numbers above zero, so "0", "-3" and "5.5" are all
            // rejected.
            if (!int.TryParse(txtIndexMin.Text, out min) || min <= 0
                || !int.TryParse(txtIndexMax.Text, out max) || max <= 0)
            {
                BKMessageBox.ShowDialog("The minimum and maximum values must be whole numbers greater than 0!");
                return;
            }

            // Writing the parsed numbers rather than the raw text turns input such as " 007" into
            // "7".
            doc.SelectSingleNode("/Root/IndexMin").InnerText = min.ToString();
            doc.SelectSingleNode("/Root/IndexMax").InnerText = max.ToString();
            doc.Save(configFile);

            DialogResult = true;
        }
    }
}
