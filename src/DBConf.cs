namespace STMasterBoxLabelPrint
{
    /// <summary>
    /// DB server address and login, filled by MainWindow.ReadDBInfo from Config\db.xml.
    /// </summary>
    public class DBConf
    {
        public string IP;
        public string UserID;
        public string Pwd;
    }
}
