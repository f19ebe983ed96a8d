/*
 * Collects the DB server address, user and password, saves them to Config\db.xml under the current
 * directory, and closes with DialogResult true; an empty address shows a message and keeps the
 * form open.
 */
using System;
using System.Windows;
using System.Xml;

namespace STMasterBoxLabelPrint
{
    /// <summary>
    /// 설치 후 첫 실행 때 DB 접속 정보를 받아 Config\db.xml 에 저장한다.
    /// </summary>
    public partial class InitForm : Window
    {
        public InitForm(MainWindow main)
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (txtAddr.Text == "")
            {
                BKMessageBox.ShowDialog("Please enter the DB server address!");
                return;
            }

            // MainWindow.ReadDBInfo reads this form back.
            XmlDocument doc = new XmlDocument();
            // The template provides the three elements that the next lines fill by name; the
            // element indexer would return null for any element missing here.
            doc.LoadXml("<DBInfo><Addr/><User/><Pwd/></DBInfo>");
            doc.DocumentElement["Addr"].InnerText = txtAddr.Text;
            doc.DocumentElement["User"].InnerText = txtUser.Text;
            doc.DocumentElement["Pwd"].InnerText = txtPwd.Password;
            doc.Save(Environment.CurrentDirectory + "\\Config\\db.xml");

            // Setting DialogResult closes a window opened with ShowDialog, which then returns
            // true.
            DialogResult = true;
        }
    }
}
