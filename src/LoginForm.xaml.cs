/*
 * Looks up the typed ID and password among the rows of the first table in the main window's ID
 * file. On a match it records the ID on the main window, has it load the DB settings, and ends the
 * dialog with true.
 */
using System;
using System.Data;
using System.Windows;

namespace STMasterBoxLabelPrint
{
    /// <summary>
    /// Checks the ID and password against STracker_Id.xml. Closing it without a valid login
    /// closes the main window too, so the program ends.
    /// </summary>
    public partial class LoginForm : Window
    {
        private MainWindow main;

        public LoginForm(MainWindow main)
        {
            InitializeComponent();
            this.main = main;
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            if (txtID.Text == "")
            {
                BKMessageBox.ShowDialog("Please enter the ID!");
                return;
            }

            // The file is read again on each click, so edits to it apply without a restart. A
            // missing file, or one with no table, throws here.
            DataSet ds = new DataSet();
            ds.ReadXml(main.IDInfoFile);
            DataTable dt = ds.Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Both columns are compared as exact, case-sensitive strings, and the first
                // matching row wins.
                if (dt.Rows[i]["Id"].ToString() == txtID.Text && dt.Rows[i]["Pwd"].ToString() == txtPwd.Password)
                {
                    main.ID = txtID.Text;
                    // A failed DB read is only reported, and the login still succeeds.
                    if (main.ReadDBInfo() == false)
                    {
                        BKMessageBox.ShowDialog("Failed to read DB info!\r\nPlease check Config\\db.xml!");
                    }

                    DialogResult = true;
                    return;
                }
            }

            BKMessageBox.ShowDialog("The ID or password is wrong!");
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // DialogResult is null when the window's close box is used, so that also counts as no
            // login.
            if (DialogResult != true)
            {
                main.Close();
            }
        }
    }
}
