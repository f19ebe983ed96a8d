/*
 * Packs five scanned middle boxes into one master box and prints its label. Each scan is checked
 * against the Packing3 table. The first accepted scan fixes the SKU, a date-based lot and a serial
 * taken from Packing4. When five boxes are listed, or on Print Manually, MakePrintMasterBoxLabel
 * fills the label template, copies it to LPT1, asks for a check, saves to Packing4 and Packing3,
 * then resets the scan lists. Window_Loaded must run first, since it reads the min/max serials and
 * the year codes. Every DB helper opens and closes its own connection from dbConf.
 */
using BkLogger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Xml;

namespace STMasterBoxLabelPrint
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Both paths come from the process's current directory, so the program expects to start
        /// with its own folder as the working directory. IDInfoFile holds the user table read by
        /// GetUserLevel, and ConfigFile holds the IndexMin/IndexMax values read by ReadOption.
        /// </summary>
        public readonly string IDInfoFile = Environment.CurrentDirectory + "\\Config\\STracker_Id.xml";
        public readonly string ConfigFile = Environment.CurrentDirectory + "\\Config\\Config.xml";
        /// <summary>
        /// Shared by every DB helper here. ReadDBInfo fills IP, UserID and Pwd from db.xml, and
        /// each query builds its connection string from these fields at call time.
        /// </summary>
        public DBConf dbConf = new DBConf();
        /// <summary>
        /// Maps a four-digit year string to its code. GetYearCode fills it in Window_Loaded and
        /// MakeMasterQuavilorLOT reads it; a year with no entry makes that lookup throw
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> YearOfMade;

        /// <summary>
        /// Indexed by the month number 1 to 12, so index 0 is never picked. October gives index 10
        /// and the code "A", and December gives "C".
        /// </summary>
        private string[] MonthOfMade = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C" };
        /// <summary>
        /// Raw text of the middle-box labels scanned for the current master box, at most five. The
        /// fifth entry triggers printing, and a successful save clears the list.
        /// </summary>
        private List<string> MiddleboxScanList;
        /// <summary>
        /// Unit box serials taken from every scanned label's fields after the third. Its count is
        /// the label quantity and the quantity saved to Packing4.
        /// </summary>
        private List<string> UnitboxSNList = new List<string>();

        /// <summary>
        /// QuavilorLot is the date lot built by MakeMasterQuavilorLOT. QuavilorLOTNo appends the
        /// four-digit PackingCount to it and is the number written to both tables.
        /// </summary>
        private string QuavilorLot = "";
        private string QuavilorLOTNo = "";
        public string ID;
        /// <summary>
        /// Text encoded in the master label's QR code. MakeQRCode builds it, the check dialog
        /// receives it and Packing4_QRcode stores it.
        /// </summary>
        private string MasterQRCode;
        private string SKU;
        private string Model;

        /// <summary>
        /// Serial of the master box being filled, kept within MasterboxSNMin and MasterboxSNMax. It
        /// goes up by one only after a label is printed and its record is saved.
        /// </summary>
        private int PackingCount;
        private int MasterboxSNMin;
        private int MasterboxSNMax;

        /// <summary>
        /// bIs1st stays true until a scan has fixed the SKU and lot. When bActivate is false,
        /// txtLabelScan_KeyUp discards scans.
        /// </summary>
        private bool bIs1st = true;
        private bool bActivate = true;

        public MainWindow()
        {
            InitializeComponent();

            // 초기화 다이어로그 보여준다.
            if (File.Exists(Environment.CurrentDirectory + "\\installed.set"))
            {
                // The installed.set marker makes the init dialog run once. The marker is deleted
                // only when the dialog returns true; cancelling closes the window before the login
                // step.
                InitForm init = new InitForm(this);
                if (init.ShowDialog() == true)
                {
                    File.Delete(Environment.CurrentDirectory + "\\installed.set");
                }
                else
                {
                    this.Close();
                    return;
                }
            }

            Logger.Instance.Info("-------- 프로그램을 시작합니다 --------");

            // 사용자 로그인
            LoginForm login = new LoginForm(this);
            // ShowDialog blocks the constructor, so the login dialog has finished before
            // Window_Loaded compares ID in GetUserLevel.
            login.ShowDialog();
        }

        #region 제어 함수
        /// <summary>
        /// Reads the options, enables the Option button for "su" users, loads the year codes and
        /// maps LPT1. An options failure deactivates scanning and shows the reason in txtNotify.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MiddleboxScanList = new List<string>();

            //=============================
            // @@@@@@ 옵션 정보 읽기 @@@@@
            if (ReadOption() == false)
            {
                SetActivate(false);
                BKMessageBox.ShowDialog("Failed to read option!");
                txtNotify.Text = "Failed to read option!\r\nPlease check configuration!";
                return;
            }

            // A zero value in Config.xml passes ReadOption and is refused here. So is the
            // unchanged zero left when the Root node is missing.
            if (MasterboxSNMin == 0 || MasterboxSNMax == 0)
            {
                SetActivate(false);
                BKMessageBox.ShowDialog("The minimum or maximum value must be greater than 0! \r\nPlease check min/max values in configuration!");
                txtNotify.Text = "The minimum or maximum value must be greater than 0! \r\nPlease check min/max values in configuration!";
                return;
            }

            // 현재 사용자 설정 권한 알아내기
            if (GetUserLevel())
            {
                Option.IsEnabled = true;
            }

            // 년도 이니셜 정보 읽기
            GetYearCode();

            // SN Min 값 읽기
            PackingCount = MasterboxSNMin;

            // Maps LPT1 to the ZD share on this machine, so PrintPrn's plain copy to LPT1 reaches
            // that shared printer. /yes answers any prompt from net use.
            string cmd = string.Format(@"net use LPT1 \\{0}\ZD /yes", Environment.MachineName);
            RunCmd(cmd);
        }

        /// <summary>
        /// Turning activation off also disables Print Manually. Turning it on only sets the flag,
        /// and the button waits for the next accepted scan.
        /// </summary>
        private void SetActivate(bool bAct)
        {
            if (bAct)
            {
                bActivate = true;
            }
            else
            {
                bActivate = false;
                PrintManually.IsEnabled = false;
            }
        }

        private void txtLabelScan_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            // Only Return with non-empty text counts as a scan. The box is cleared in both
            // branches so the next scan starts empty.
            if (e.Key == Key.Return && textBox.Text != String.Empty)
            {
                if (bActivate == true)
                {
                    MiddleboxQRInput(txtLabelScan.Text);
                }
                else
                {
                    txtLabelScan.Text = "";
                }

                textBox.Text = String.Empty;
            }
        }

        private void MiddleboxQRInput(string labelinput)
        {
            // The 44-character minimum is checked before any DB call, so short or partial scans
            // never reach Packing3.
            if (labelinput.Length < 44)
            {
                BKMessageBox.ShowDialog("The scanned label must be at least 44 digits!");
                return;
            }

            //empty string return false
            if (labelinput.Any(char.IsLower))
            {
                Logger.Instance.Warn("Only uppercase letters are valid!");
                BKMessageBox.ShowDialog("Only uppercase letters are valid!");
                txtLabelScan.Text = "";
                return;
            }

            string SKU = "";
            string errMsg = "";
            string masterQuavilorLotNo = "";
            // Looks the label up in Packing3 by its full text. A missing row or a DB error puts
            // the message from GetPacking3Data in txtNotify and drops the scan.
            if (GetPacking3Data(txtLabelScan.Text, ref SKU, ref masterQuavilorLotNo, ref errMsg) == false)
            {
                txtNotify.Text = errMsg;
                return;
            }

            if (SKU == "")
            {
                txtNotify.Text = "SKU is empty!";
                return;
            }

            // A non-empty Packing3_spare2 holds the lot number written by InsertLabelToDB, which
            // marks this box as part of a master box.
            if (masterQuavilorLotNo != "")
            {
                BKMessageBox.ShowDialog("This middle box is already packed!");
                return;
            }

            // 1번째 스캔일 경우 처리
            int cntQuavilorLot;
            // bIs1st is cleared once the count and duplicate checks pass, and is never set back to
            // true. The SKU, model and lot therefore stay fixed from the first accepted scan onward.
            if (bIs1st == true)
            {
                txtNotify.Text = "";
                this.SKU = SKU;
                // Model is the first eight characters of the SKU and fills [MODEL_NAME]. An SKU
                // shorter than eight characters makes Substring throw.
                Model = SKU.Substring(0, 8);
                txtSKU.Text = this.SKU;

                MakeMasterQuavilorLOT(ref QuavilorLot);
                // If Packing4 holds a maximum count of "0007" for today's lot, PackingCount
                // becomes 8 and shows "0008". No row gives MasterboxSNMin instead.
                cntQuavilorLot = GetCountPacking4_QuavilorLot(QuavilorLot);
                if (cntQuavilorLot == 0)
                {
                    PackingCount = MasterboxSNMin;
                    txtPackingCount.Text = PackingCount.ToString("D4");
                }
                else if (cntQuavilorLot > 0)
                {
                    PackingCount = cntQuavilorLot + 1;
                    txtPackingCount.Text = PackingCount.ToString("D4");
                    Logger.Instance.Info(QuavilorLot + " packing count = " + PackingCount);
                }
                else // -1 이면 DB 오류
                {
                    txtNotify.Text = "Failed to read Quavilor_LOT_Count from DB.\r\nPlease check DB status.";
                    return;
                }

                // On failure bIs1st stays true, so the next scan repeats the lot and count lookup
                // from Packing4.
                if (CheckDuplicateQuavilorLotNo() == false)
                {
                    ResetControls();
                    return;
                }
                bIs1st = false;
            }
        
            // SKU 제품이 다른 경우
            if (bIs1st == false && SKU != this.SKU)
            {
                Logger.Instance.Warn("The scanned label doesn't match SKU!");
                BKMessageBox.ShowDialog("The scanned label doesn't match SKU!");
                return;
            }

            // 마스터 박스 시리얼 넘버가 최대값을 넘은 경우
            if (PackingCount > MasterboxSNMax)
            {
                Logger.Instance.Info("The master box serial number has reached its maximum.");
                BKMessageBox.ShowDialog("The master box serial number has reached its maximum.");
                txtNotify.Text = "The master box serial number has reached its maximum.";
                bActivate = false;
                ResetControls();
                txtPackingCount.Text = PackingCount.ToString();
                return;
            }

            // 중복된 라벨이 스캔된 경우
            if (MiddleboxScanList.Find(x => x == labelinput) != null)
            {
                Logger.Instance.Info("This unit box label is already scanned!");
                BKMessageBox.ShowDialog("This unit box label is already scanned!");
                return;
            }

            // After a failed save the five boxes stay listed for Print Manually; a sixth is refused.
            if (MiddleboxScanList.Count == 5)
            {
                BKMessageBox.ShowDialog("Five middle boxes are already scanned! \r\nPlease use Print Manually.");
                return;
            }

            MiddleboxScanList.Add(labelinput);
            // Enabled once one box is listed, so a partial master box can be printed with fewer
            // than five.
            PrintManually.IsEnabled = true;

            // For lot "AMXA05" and PackingCount 3 the lot number is "AMXA050003".
            QuavilorLOTNo = string.Format("{0}{1}", QuavilorLot, PackingCount.ToString("D4"));
            txtQuavilorLOT.Text = QuavilorLOTNo;

            // Fields from index 3 onward are taken as unit box serials. "a,b,c,S1,S2" adds S1 and
            // S2, and a label with three or fewer fields adds none.
            string[] labelItems = labelinput.Split(new char[] { ',' });
            if (labelItems.Length > 3)
            {
                for (int i = 3; i < labelItems.Length; i++)
                {
                    this.UnitboxSNList.Add(labelItems[i]);
                }
            }

            // Count - 1 is the button index of the box just added, so the first scan marks
            // Button1.
            SetButtonChecked(MiddleboxScanList.Count - 1, true);

            if (MiddleboxScanList.Count == 5)
            {
                // Printing starts on its own at the fifth box. Fewer boxes need Print Manually.
                MakePrintMasterBoxLabel();
            }

            txtLabelScan.Text = "";
        }

        /// <summary>
        /// Returns 0 when no row exists, the stored maximum count when found, and -1 when the
        /// connection or the query fails. The caller treats -1 as a DB failure.
        /// </summary>
        private int GetCountPacking4_QuavilorLot(string quavilorLotInput)
        {
            int result = 0;
            string connStr = string.Format("server = {0},1433; uid = {1}; pwd = {2}; database = {3}",
                                                        dbConf.IP, dbConf.UserID, dbConf.Pwd, "DB_S-Tracker");
            SqlConnection conn = new SqlConnection();
            conn.ConnectionString = connStr;
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                // When Open throws, State stays closed, so the query is skipped and -1 is
                // returned.
                result = -1;
            }

            if (conn.State == ConnectionState.Open)
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                // Packing4_Packing_Count is written as a four-digit padded string, so MAX in text
                // order matches numeric order. GetString and int.Parse then read it back as a
                // number.
                cmd.CommandText = "select max(Packing4_Packing_Count) from Packing4 where Packing4_QUAVILOR_LOT = @quavilorLot";
                // Binds the QuavilorLot field, which MiddleboxQRInput sets through
                // MakeMasterQuavilorLOT just before calling.
                cmd.Parameters.AddWithValue("@quavilorLot", QuavilorLot ?? "");
                try
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        // MAX over no matching rows returns one NULL row; IsDBNull catches it, so
                        // the result stays 0.
                        if (reader.Read() && !reader.IsDBNull(0))
                        {
                            string value = reader.GetString(0);
                            if (value != null)
                            {
                                result = int.Parse(value);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error("DB execute error : " + ex.Message);
                    result = -1;
                }
                finally
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Builds and prints the label, then confirms and saves it. PackingCount advances only when
        /// both steps succeed, so a retry after a failed save reprints with the same serial.
        /// </summary>
        private void MakePrintMasterBoxLabel()
        {
            if (MakeMasterBoxLabel())
            {
                if (ConfirmPrintedLabel() == true)
                {
                    // ConfirmPrintedLabel also returns true after saving a FAIL result, so a label
                    // that failed its check still uses up its serial.
                    PackingCount++;
                    txtPackingCount.Text = PackingCount.ToString("D4");
                }
            }
        }

        /// <summary>
        /// 인쇄된 라벨을 확인하고 DB에 저장한다.<br/>
        /// 상황에 따라서는 QR코드의 체크 할 수 없을 수도 있다.<br/>
        /// 이 경우 스캔하는 대신 수동으로 체크하게 된다.
        /// </summary>
        /// <returns></returns>
        private bool ConfirmPrintedLabel()
        {
            bool result = false;

            // The dialog gets MasterQRCode, which MakeMasterBoxLabel set through MakeQRCode, so
            // this step must come after it.
            CheckPrintedLabelForm check = new CheckPrintedLabelForm(this, MasterQRCode);
            if (check.ShowDialog() == true)
            {
                result = true;
            }

            // A dialog result of true stores PASS; false or a closed dialog stores FAIL.
            if (InsertLabelToDB(result))
            {
                txtNotify.Text = "Save to DB complete. \r\nPlease scan the next label.";
                // Clears the scans and buttons but keeps bIs1st, SKU and lot, so the next master
                // box continues the same lot.
                ResetControls();
            }
            else
            {
                txtNotify.Text = "Failed to save to DB!";
                // The scanned boxes stay listed, so Print Manually can reprint and retry the save.
                txtLabelScan.Focus();
                return false;
            }

            return true;
        }

        /// <summary>
        /// 스캔 결과에 따라 DB 저장 항목대로 db 테이블의 항목들을 업데이트한다.
        /// </summary>
        /// <param name="bScanResult">
        /// 스캔 결과<br/>
        /// QR코드를 체크할 수 없는 상황에서는 수동으로 체크하게 되는데<br/>
        /// 이 때 체크한 내용이 스캔 결과대로 저장된다.
        /// </param>
        /// <returns></returns>
        private bool InsertLabelToDB(bool bScanResult)
        {
            bool result = false;

            string connStr = string.Format("server = {0},1433; uid = {1}; pwd = {2}; database = {3}",
                                                        dbConf.IP, dbConf.UserID, dbConf.Pwd, "DB_S-Tracker");
            SqlConnection conn = new SqlConnection(connStr);
            try
            {
                // A failed Open is only logged here. The insert below then throws on the closed
                // connection, and the method returns false.
                conn.Open();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("DB connecting error : " + dbConf.IP);
            }

            // The same PASS or FAIL value goes into both Packing4_Scan and Packing4_Result.
            string scanResult = "PASS";
            if (bScanResult == false)
            {
                scanResult = "FAIL";
            }

            try
            {
                SqlCommand cmd1 = new SqlCommand();
                cmd1.Connection = conn;
                // The insert and the Packing3 updates run as separate commands with no
                // transaction. If an update fails, the Packing4 row stays while the method returns
                // false.
                cmd1.CommandText = @"insert into Packing4(Packing4_Maker,Packing4_Operator,Packing4_Production_Date,Packing4_Master_Quantity,Packing4_SKU,Packing4_QUAVILOR_LOT, Packing4_Packing_Count,Packing4_QUAVILOR_LOT_Count, Packing4_QRcode, Packing4_Scan, Packing4_Result) values (@maker, @operator, @productionDate, @quantity, @sku, @quavilorLot, @packingCount, @quavilorLotCount, @qrCode, @scan, @result)";
                cmd1.Parameters.AddWithValue("@maker", "NORBEREX");
                cmd1.Parameters.AddWithValue("@operator", ID ?? "");
                // The en-US culture fixes the AM/PM marker text, and the pattern puts it before a
                // 12-hour time, as in "PM 03:12:45".
                cmd1.Parameters.AddWithValue("@productionDate", DateTime.Now.ToString("yyyy-MM-dd tt hh:mm:ss", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")));
                // Quantity counts unit box serials, not middle boxes.
                cmd1.Parameters.AddWithValue("@quantity", UnitboxSNList.Count.ToString());
                cmd1.Parameters.AddWithValue("@sku", SKU ?? "");
                cmd1.Parameters.AddWithValue("@quavilorLot", QuavilorLot ?? "");
                cmd1.Parameters.AddWithValue("@packingCount", PackingCount.ToString("D4"));
                // The Packing4_QUAVILOR_LOT_Count column receives the full lot number.
                // CheckDuplicateQuavilorLotNo searches this same column.
                cmd1.Parameters.AddWithValue("@quavilorLotCount", QuavilorLOTNo ?? "");
                cmd1.Parameters.AddWithValue("@qrCode", MasterQRCode ?? "");
                cmd1.Parameters.AddWithValue("@scan", scanResult);
                cmd1.Parameters.AddWithValue("@result", scanResult);
                Logger.Instance.Debug(cmd1.CommandText);

                cmd1.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.Instance.Error("DB execute error : " + e.Message);
                conn.Close();
                return false;
            }

            try
            {
                // Writing QuavilorLOTNo into Packing3_spare2 is what later makes MiddleboxQRInput
                // reject these boxes as already packed.
                foreach (string s in MiddleboxScanList)
                {
                    SqlCommand cmd2 = new SqlCommand();
                    cmd2.Connection = conn;
                    cmd2.CommandText = @"update Packing3 set Packing3_spare2 = @quavilorLotNo where Packing3_QRCode = @qrCode";
                    cmd2.Parameters.AddWithValue("@quavilorLotNo", QuavilorLOTNo ?? "");
                    cmd2.Parameters.AddWithValue("@qrCode", s ?? "");
                    Logger.Instance.Debug(cmd2.CommandText);

                    cmd2.ExecuteNonQuery();
                }

                result = true;
            }
            catch (Exception e)
            {
                Logger.Instance.Error("DB execute error : " + e.Message);
            }
            finally
            {
                conn.Close();
            }
            return result;
        }

        /// <summary>
        /// 마스터박스 라벨을 만든다.
        /// </summary>
        /// <returns></returns>
        private bool MakeMasterBoxLabel()
        {
            bool result = false;

            // toPrint is overwritten on each print. The template under Config holds the bracketed
            // placeholders replaced below.
            string toPrint = Environment.CurrentDirectory + "\\toPrint.prn";
            string middleFile = Environment.CurrentDirectory + "\\Config\\Master Box Label.prn";

            // SKU "ABCDEFGH01", lot number "AMXA050003" and 20 serials give "ABCDEFGH01AMXA050003
            // 020AM"; BARCODE_2 would be "ABCDEFGH01020".
            string BARCODE_1 = string.Format("{0}{1} {2}AM", SKU, QuavilorLOTNo, UnitboxSNList.Count.ToString("D3"));
            string BARCODE_2 = string.Format("{0}{1}", SKU, UnitboxSNList.Count.ToString("D3"));
            // MakeQRCode runs before the nation lookup, so MasterQRCode is updated even when the
            // lookup fails and nothing prints.
            MakeQRCode();
            string nation = "";
            string nationCodeType = "";
            if (ReadNationCode(SKU, ref nation, ref nationCodeType) == false)
            {
                txtNotify.Text = "Failed to get Nation Code!";
                return false;
            }

            using (StreamReader sr = new StreamReader(middleFile))
            {
                var content = sr.ReadToEnd();
                content = content.Replace("[BARCODE_1]", BARCODE_1);
                content = content.Replace("[MODEL_NAME]", Model);
                content = content.Replace("[SKU]", SKU);
                content = content.Replace("[QUAVILOR_LOT_COUNT]", QuavilorLOTNo);
                content = content.Replace("[QUANTITY]", UnitboxSNList.Count.ToString());
                content = content.Replace("[BARCODE_2]", BARCODE_2);
                content = content.Replace("[N_CODE_TYPE]", nationCodeType);
                content = content.Replace("[NATION_CODE]", nation);
                // Replace swaps every occurrence of a placeholder. A placeholder the template
                // lacks simply has no effect.
                content = content.Replace("[QR_CODE]", MasterQRCode);

                using (StreamWriter sw = new StreamWriter(toPrint, false))
                {
                    sw.Write(content);
                    sw.Close();

                    // sw.Close flushes the file before PrintPrn copies it. result becomes true
                    // once the copy command has run; its output is only logged.
                    PrintPrn(toPrint);
                    result = true;
                }
                Logger.Instance.Info(string.Format("[BARCODE_1] : {0}", BARCODE_1));
                Logger.Instance.Info(string.Format("[MODEL_NAME] : {0}", Model));
                Logger.Instance.Info(string.Format("[SKU] : {0}", SKU));
                Logger.Instance.Info(string.Format("[QUAVILOR_LOT_COUNT] : {0}", QuavilorLOTNo));
                Logger.Instance.Info(string.Format("[QUANTITY] : {0}", UnitboxSNList.Count.ToString()));
                Logger.Instance.Info(string.Format("[BARCODE_2] : {0}", BARCODE_2));
                Logger.Instance.Info(string.Format("[N_CODE_TYPE] : {0}", nationCodeType));
                Logger.Instance.Info(string.Format("[NATION_CODE] : {0}", nation));
                Logger.Instance.Info(string.Format("[QR_CODE] : {0}", MasterQRCode));
            }

            return result;
        }

        /// <summary>
        /// SKU "ABCDEFGH01", lot number "AMXA050003" and serials S1, S2 give
        /// "ABCDEFGH01,AMXA050003,002,S1,S2". With no serials the text ends with a comma after
        /// "000".
        /// </summary>
        private void MakeQRCode()
        {
            string unitboxSNs = "";
            foreach (string s in UnitboxSNList)
            {
                unitboxSNs += s + ",";
            }

            unitboxSNs = unitboxSNs.TrimEnd(new char[] { ',' });
            MasterQRCode = string.Format("{0},{1},{2},{3}", SKU, QuavilorLOTNo, UnitboxSNList.Count.ToString("D3"), unitboxSNs);
        }

        /// <summary>
        /// Joins "AM", the year code, the month character and the two-digit day. Year code X with
        /// month 10, day 5 gives "AMXA05".
        /// </summary>
        private void MakeMasterQuavilorLOT(ref string sLOT)
        {
            string yearOfMade = YearOfMade[DateTime.Now.ToString("yyyy")];
            string monthOfMade = MonthOfMade[int.Parse(DateTime.Now.ToString("MM"))];

            sLOT = string.Format("AM{0}{1}{2}", yearOfMade, monthOfMade, DateTime.Now.ToString("dd"));
        }

        /// <summary>
        /// Buttons 0 to 9 are passed, but SetButtonChecked maps only 0 to 4, so the rest fall to
        /// its default branch. PackingCount, bIs1st and the fixed SKU are left as they are.
        /// </summary>
        private void ResetControls()
        {
            txtLabelScan.Text = "";
            txtQuavilorLOT.Text = "";
            txtPackingCount.Text = "";
            MiddleboxScanList.Clear();
            UnitboxSNList.Clear();
            for (int i = 0; i < 10; i++)
            {
                SetButtonChecked(i, false);
            }

            PrintManually.IsEnabled = false;
        }

        /// <summary>
        /// Starting from the current serial, this advances PackingCount past lot numbers already in
        /// Packing4, checking at most two in a row. Returns false if any step moved the serial, if
        /// the serial passed the maximum, or if the second check hit a DB error.
        /// </summary>
        private bool CheckDuplicateQuavilorLotNo()
        {
            // i starts at 1 and grows with each serial move, so any move makes the final i >= 2
            // check fail.
            int i = 1;

            for (int n = 0; n < 2; n++)
            {
                var query = @"select * from Packing4 where Packing4_QUAVILOR_LOT_Count = @value";

                // Lot "AMXA05" with PackingCount 3 looks up "AMXA050003" in the column that
                // InsertLabelToDB fills with the full lot number.
                int found = CheckExistInDB(query, QuavilorLot + PackingCount.ToString("D4"));
                // A CheckExistInDB result of -1 (DB error) on the first step retries the same serial;
                // on the second step it fails the check.
                if (found == 0)
                {
                    break;
                }
                else if (found == 1)
                {
                    PackingCount++;
                    if (PackingCount > MasterboxSNMax)
                    {
                        Logger.Instance.Info("The master box serial number has reached its maximum.");
                        BKMessageBox.ShowDialog("The master box serial number has reached its maximum.");
                        return false;
                    }
                    Logger.Instance.Info("Quavilor_LOT_Count가 중복되어 Master box serial number 를 증가시킵니다.");
                    i++;
                    continue;
                }
                else if (n == 1)
                {
                    txtNotify.Text = "Failed to check the master box serial number in DB.\r\nPlease check DB status.";
                    return false;
                }
            }

            // The caller then resets the controls and leaves bIs1st true, so the next scan
            // recomputes PackingCount from Packing4 before checking again.
            if (i >= 2)
            {
                txtNotify.Text = "The master box serial number exists in DB, \r\nplease use a different serial number.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// DB에 존재하는지 검사하고, DB 접근에 문제가 있으면 예외 처리<br/>
        /// -1 Error<br/>
        /// 0  None<br/>
        /// 1  Exist
        /// </summary>
        /// <param name="query"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private int CheckExistInDB(string query, string value)
        {
            int errCode = 0;

            string connStr = string.Format("server = {0},1433; uid = {1}; pwd = {2}; database = {3}",
                                                                         dbConf.IP, dbConf.UserID, dbConf.Pwd, "DB_S-Tracker");
            SqlConnection conn = new SqlConnection();
            conn.ConnectionString = connStr;
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            cmd.CommandText = query;
            cmd.Parameters.AddWithValue("@value", value ?? "");

            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("DB connecting error : " + dbConf.IP);
                // The -1 from a failed Open survives, because the query block runs only on an open
                // connection.
                errCode = -1;
            }

            if (conn.State == ConnectionState.Open)
            {
                try
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        // Any returned row counts as existing; its columns are not read.
                        if (reader.Read())
                        {
                            errCode = 1;
                        }
                        else
                        {
                            errCode = 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error("DB execute error : " + cmd.CommandText);
                    errCode = -1;
                }
                finally
                {
                    conn.Close();
                }
            }

            return errCode;
        }

        /// <summary>
        /// Returns true only when a Packing3 row matches the full label text. SKU and
        /// masterQuavilorLotNo are set only then, and errorMsg only on failure.
        /// </summary>
        private bool GetPacking3Data(string DataMatrix, ref string SKU, ref string masterQuavilorLotNo, ref string errorMsg)
        {
            bool result = false;

            string connStr = string.Format("server = {0},1433; uid = {1}; pwd = {2}; database = {3}",
                             dbConf.IP, dbConf.UserID, dbConf.Pwd, "DB_S-Tracker");
            SqlConnection conn = new SqlConnection();
            conn.ConnectionString = connStr;
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                errorMsg = "Failed to open DB!";
                Logger.Instance.Error("DB connecting error : " + dbConf.IP);
            }

            if (conn.State == ConnectionState.Open)
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = "select * from Packing3 WHERE Packing3_QRCode = @qrCode";
                cmd.Parameters.AddWithValue("@qrCode", DataMatrix ?? "");
                try
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            SKU = reader["Packing3_SKU"].ToString().Trim();

                            // The indexer gives DBNull rather than null for a NULL column, and its
                            // ToString is "", so an unpacked box yields an empty lot number.
                            if (reader["Packing3_spare2"] != null)
                            {
                                masterQuavilorLotNo = reader["Packing3_spare2"].ToString().Trim();
                            }

                            result = true;
                        }
                        else
                        {
                            errorMsg = "No value matches Quavilor SN! ";
                        }
                    }
                }
                catch (Exception ex)
                {
                    errorMsg = "DB Execute error! \r\nPlease check DB Table or fields!";
                    Logger.Instance.Error("DB execute error : " + ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Index 0 to 4 selects Img1/Button1 through Img5/Button5; any other index changes nothing.
        /// The check and none images load by relative URI.
        /// </summary>
        private void SetButtonChecked(int n, bool bChecked)
        {
            var bitmap = new BitmapImage();
            string bgColor = "";
            bitmap.BeginInit();
            if (bChecked == true)
            {
                bitmap.UriSource = new Uri("check.png", UriKind.Relative);
                bgColor = "#FFFFFFE1";
            }
            else
            {
                bitmap.UriSource = new Uri("none.png", UriKind.Relative);
                bgColor = "#FFDDDDDD";
            }
            bitmap.EndInit();

            switch (n)
            {
                case 0:
                    Img1.Source = bitmap;
                    Button1.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(bgColor);
                    break;
                case 1:
                    Img2.Source = bitmap;
                    Button2.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(bgColor);
                    break;
                case 2:
                    Img3.Source = bitmap;
                    Button3.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(bgColor);
                    break;
                case 3:
                    Img4.Source = bitmap;
                    Button4.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(bgColor);
                    break;
                case 4:
                    Img5.Source = bitmap;
                    Button5.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(bgColor);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Reads the first table of the ID file and stops at the first row whose Id equals ID.
        /// Returns true only when that row's Level is "su"; a null or unmatched ID gives false.
        /// </summary>
        private bool GetUserLevel()
        {
            bool result = false;

            DataSet ds = new DataSet();
            ds.ReadXml(IDInfoFile);
            DataTable dt = ds.Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["Id"].ToString() == ID)
                {
                    if (dt.Rows[i]["Level"].ToString() == "su")
                    {
                        result = true;
                    }

                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the element named after the SKU under Root in nation_code.xml. Returns false when
        /// the file, the element or CODE/TYPE is missing, or CODE is empty. A TYPE other than EAN
        /// or UPC leaves nCodeType as passed in.
        /// </summary>
        private bool ReadNationCode(string sku, ref string NCODE, ref string nCodeType)
        {
            string file = Environment.CurrentDirectory + "\\Config\\nation_code.xml";
            if (File.Exists(file))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);

                // The SKU becomes an XPath step, so an SKU that is not a valid element name makes
                // SelectSingleNode throw.
                XmlNode node = doc.SelectSingleNode("/Root/" + sku);
                if (node != null)
                {
                    if (node["CODE"] == null)
                    {
                        Logger.Instance.Error("CODE 읽기 실패!");
                        return false;
                    }
                    NCODE = node["CODE"].InnerText;
                    if (NCODE == "")
                    {
                        Logger.Instance.Error("CODE 값이 없습니다!");
                        return false;
                    }

                    if (node["TYPE"] == null)
                    {
                        Logger.Instance.Error("TYPE 읽기 실패!");
                        return false;
                    }
                    string sType = node["TYPE"].InnerText;
                    switch (sType)
                    {
                        case "EAN":
                            nCodeType = "BEB";
                            break;
                        case "UPC":
                            nCodeType = "BUB";
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    Logger.Instance.Error(sku + " 항목이 없습니다!");
                    return false;
                }
            }
            else
            {
                Logger.Instance.Error(file + " 파일이 없습니다!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 파일이 있으면 읽고, 없으면 기본값을 설정한다.
        /// </summary>
        private void GetYearCode()
        {
            // Each line of YoM.def is "year,code". A line with no comma throws
            // IndexOutOfRangeException, and a repeated year makes Add throw ArgumentException.
            // When the file exists, no defaults are added.
            YearOfMade = new Dictionary<string, string>();
            string file = Environment.CurrentDirectory + "\\Config\\YoM.def";

            if (File.Exists(file))
            {
                string sRead = "";
                using (StreamReader sr = new StreamReader(file))
                {
                    while ((sRead = sr.ReadLine()) != null)
                    {
                        string[] items = sRead.Split(new char[] { ',' });
                        YearOfMade.Add(items[0], items[1]);
                    }
                }
            }
            else
            {
                YearOfMade.Add("2021", "R");
                YearOfMade.Add("2022", "T");
                YearOfMade.Add("2023", "W");
                YearOfMade.Add("2024", "X");
                YearOfMade.Add("2025", "Y");
                YearOfMade.Add("2026", "L");
                YearOfMade.Add("2027", "P");
                YearOfMade.Add("2028", "Q");
                YearOfMade.Add("2029", "S");
                YearOfMade.Add("2030", "Z");
            }
        }

        /// <summary>
        /// Reads only the first line, expected as "MasterBoxSN=n". Returns -1 when the file is
        /// missing or the key differs; an empty file makes ReadLine return null and Split throw.
        /// </summary>
        private int ReadSerialNumber(string file)
        {
            int packingCount = -1;

            if (File.Exists(file))
            {

                using (StreamReader sr = new StreamReader(file))
                {
                    string line = sr.ReadLine();
                    string[] items = line.Split(new char[] { '=' });
                    if (items[0] == "MasterBoxSN")
                    {
                        packingCount = int.Parse(items[1]);

                        Logger.Instance.Info("master box serial number : " + line);
                    }
                    else
                    {
                        Logger.Instance.Error("Failed to read master box serial number!");
                    }
                }
            }

            return packingCount;
        }

        /// <summary>
        /// Replaces the file contents with the single line that ReadSerialNumber expects.
        /// </summary>
        public void SaveSerialNumber(string file, int sn)
        {
            using (StreamWriter sw = new StreamWriter(file, false))
            {
                sw.WriteLine(string.Format("MasterBoxSN={0}", sn.ToString()));
            }
        }

        /// <summary>
        /// A missing Config.xml or a missing element gives false, and non-numeric text makes
        /// int.Parse throw. A missing Root node leaves result true with both values unchanged.
        /// </summary>
        private bool ReadOption()
        {
            bool result = true;
            if (File.Exists(ConfigFile))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(ConfigFile);

                XmlNode node = doc.SelectSingleNode("/Root");
                if (node != null)
                {
                    if (node["IndexMin"] == null)
                    {
                        result = false;
                        Logger.Instance.Warn("IndexMin 읽기 실패!");
                    }
                    else
                    {
                        MasterboxSNMin = int.Parse(node["IndexMin"].InnerText);
                    }

                    if (node["IndexMax"] == null)
                    {
                        result = false;
                        Logger.Instance.Warn("IndexMax 읽기 실패!");
                    }
                    else
                    {
                        MasterboxSNMax = int.Parse(node["IndexMax"].InnerText);
                    }
                }
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Fills dbConf only when Addr, User and Pwd all exist. Otherwise it returns false and
        /// leaves dbConf as it was.
        /// </summary>
        public bool ReadDBInfo()
        {
            string file = Environment.CurrentDirectory + "\\Config\\db.xml";
            if (File.Exists(file))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);

                XmlNode node = doc.SelectSingleNode("/DBInfo");
                if (node != null)
                {
                    if (node["Addr"] == null || node["User"] == null
                        || node["Pwd"] == null)
                    {
                        return false;
                    }
                    dbConf.IP = node["Addr"].InnerText;
                    dbConf.UserID = node["User"].InnerText;
                    dbConf.Pwd = node["Pwd"].InnerText;

                    return true;
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Copying a .prn file to LPT1 sends its bytes unchanged. It depends on the net use mapping
        /// made in Window_Loaded.
        /// </summary>
        public void PrintPrn(string targetFile)
        {
            RunCmd("copy \"" + targetFile + "\" LPT1");
        }

        /// <summary>
        /// Runs one command by writing it to the standard input of a hidden cmd.exe, then logs the
        /// command and its output.
        /// </summary>
        private void RunCmd(string cmd)
        {
            ProcessStartInfo psi = new ProcessStartInfo();
            Process process = new Process();

            //cmd 창이 생겼다 사라지는 모습을 보여주지 않으려면 true
            //cmd 창을 보여주고 싶으면 false
            //프로세스 창 숨기기 여부
            psi.FileName = "cmd.exe";
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;

            process.StartInfo = psi;
            process.Start();

            process.StandardInput.WriteLine(cmd);
            // Closing standard input lets cmd.exe exit after the command, so ReadToEnd and
            // WaitForExit can return.
            process.StandardInput.Close();

            // Output is read to the end before WaitForExit, so a full output buffer cannot stall
            // the child while this waits.
            string sRead = process.StandardOutput.ReadToEnd();

            process.WaitForExit();
            process.Close();

            Logger.Instance.Info(cmd);
            Logger.Instance.Info(sRead);
        }


        #region 이벤트 핸들러
        private void PrintManually_Click(object sender, RoutedEventArgs e)
        {
            // Prints whatever boxes are listed: a partial master box, or a retry after a failed
            // save.
            MakePrintMasterBoxLabel();
        }

        // 창모드 / 전체화면 모드에 따른 창 윤곽선 패딩 크기 조절
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                MainWindowBorder.BorderThickness = new Thickness(8);
            }
            else
            {
                MainWindowBorder.BorderThickness = new Thickness(0);
            }
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always true, so the caption commands bound below stay enabled.
            e.CanExecute = true;
        }

        private void CommandBinding_Minimize(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void CommandBinding_Maximize(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void CommandBinding_Restore(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        private void CommandBinding_Close(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void Option_Click(object sender, RoutedEventArgs e)
        {
            OptionForm option = new OptionForm(this);
            option.ShowDialog();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Lists the Packing3 rows whose Packing3_spare2 is still empty, that is the middle boxes
        /// not packed into a master box yet.
        /// </summary>
        private void ViewUnpacked_Click(object sender, RoutedEventArgs e)
        {
            string connStr = string.Format("server = {0},1433; uid = {1}; pwd = {2}; database = {3}",
                             dbConf.IP, dbConf.UserID, dbConf.Pwd, "DB_S-Tracker");
            SqlConnection conn = new SqlConnection(connStr);
            try
            {
                conn.Open();
            }
            catch (Exception)
            {
                txtNotify.Text = "Failed to open DB!";
                Logger.Instance.Error("DB connecting error : " + dbConf.IP);
                return;
            }

            DataTable unpacked = new DataTable();
            try
            {
                // NULL and empty string both count as unpacked, the same way GetPacking3Data reads
                // a NULL spare2 as empty.
                SqlCommand cmd = new SqlCommand("select Packing3_QRCode, Packing3_SKU from Packing3 where Packing3_spare2 is null or Packing3_spare2 = ''", conn);
                new SqlDataAdapter(cmd).Fill(unpacked);
            }
            catch (Exception ex)
            {
                txtNotify.Text = "DB Execute error! \r\nPlease check DB Table or fields!";
                Logger.Instance.Error("DB execute error : " + ex.Message);
                return;
            }
            finally
            {
                conn.Close();
            }

            // The grid shows the rows as read at this moment. Show is modeless, so scanning can go
            // on while the list is open.
            Window list = new Window();
            list.Title = "Unpacked Middle Boxes";
            list.Owner = this;
            list.Width = 700;
            list.Height = 400;
            list.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            list.Content = new DataGrid { ItemsSource = unpacked.DefaultView, IsReadOnly = true };
            list.Show();
        }

        #endregion
    }
}
