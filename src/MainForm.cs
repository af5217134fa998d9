/*
 * Windows Forms tool that reads and writes ECU values through a J2534 pass-through adapter. It
 * lists the installed J2534 APIs in a combo box and shows one list row per entry of TCO_CMDList. A
 * button press runs either a read pass or a write pass on a BackgroundWorker. Both passes first
 * call InitializeAdapter, then walk TCO_CMDList in order, sending the tester byte, the ECU byte
 * and the command's service bytes, and post results to the row with the same index. Reads decode
 * the response bytes with DataPrase according to each command's CalcKind, and writes encode the
 * user-edited Value cell with WriteDataProc. Worker code reaches controls only through the
 * Invoke-marshalling helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows.Forms;
using SAE.J2534;
using System.Threading;
using BrightIdeasSoftware;

namespace Ecu.Tools
{
    public class MainForm : Form
    {
        // Variables
        private IEnumerable<APIInfo> _APIList;
        /// <summary>
        /// Holds the J2534 API and device handles. RunWorker fills fc_API and fc_Device the first
        /// time they are null and keeps them for every later run.
        /// </summary>
        public PassThruDevice device = new PassThruDevice();
        /// <summary>
        /// Every request frame begins with ECU_TESTER followed by ECU_SYRIRO. InitializeAdapter
        /// also sets ECU_TESTER as the adapter node address and starts sending to ECU_SYRIRO.
        /// </summary>
        byte ECU_SYRIRO = 0xEE;
        byte ECU_TESTER = 0xF0;
        /// <summary>
        /// True selects Run (a read pass) and false selects Write. Each button handler sets it just
        /// before starting the worker, and RunWorker reads it after the adapter is initialised.
        /// </summary>
        bool read_write_flag = true;
        /// <summary>
        /// Mirrors checkBox2. When true, Timestamp writes encode the current local time and ignore
        /// the cell text.
        /// </summary>
        bool date_flag = false;
        /// <summary>
        /// Run sets this at the end of a read pass. ControlsEnabled enables btn_readContents, whose
        /// click starts a write, only once this is true, so a write needs a finished read first.
        /// </summary>
        bool is_complete_flag = false;

        /// <summary>
        /// Equals the number of entries in TCO_CMDList (11). It is the progress bar maximum and the
        /// highest value ProgressBarValueCurr will apply.
        /// </summary>
        private const int CMDMaxCount = 11; // Max Count 11 CMD

        /// <summary>
        /// Reset to 1 and incremented before each command, so over 11 commands it runs 2..12. The
        /// final 12 exceeds CMDMaxCount and ProgressBarValueCurr ignores it.
        /// </summary>
        private long progress_curr = 0;

        /// <summary>
        /// Position of the chosen API in APIFactory.GetAPIinfo(). The value -1 means nothing is
        /// chosen, and RunWorker then disables the controls and returns false.
        /// </summary>
        private static int deviceIndex = -1;

        /// <summary>
        /// Becomes true once the combo box has a selection. ControlsEnabled enables btn_Diagnostic
        /// only while it is true.
        /// </summary>
        private static bool updateDevice = false;

        // BackGround Thread
        BackgroundWorker register_func = null;

        // Controls
        private BrightIdeasSoftware.ObjectListView objectListView1;
        private System.Windows.Forms.Button btn_Diagnostic;
        private System.Windows.Forms.Button btn_readContents;
        private System.Windows.Forms.CheckBox checkBox_cover;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label rtb_log;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.CheckBox checkBox2;

        // TCO Command List
        private ServiceCommand[] TCO_CMDList = new ServiceCommand[]
        {
            new ServiceCommand("开始诊断模式(SESSION)","10 03","N/A",CalcKind.AsciiText),
            new ServiceCommand("读ECU 制造日期", "1A 8A", "N/A", CalcKind.AsciiText),
            new ServiceCommand("读ECU 硬件版本", "1A 91", "N/A", CalcKind.DateParts),
            new ServiceCommand("读ECU 软件版本", "1A 80", "N/A", CalcKind.Duration),
            new ServiceCommand("读ECU 世界制造厂", "1A 87", "N/A", CalcKind.Timestamp),
            new ServiceCommand("读ECU 程序标识", "1A 84", "N/A", CalcKind.Percentage),
            new ServiceCommand("读ECU 客户程序标识", "1A 85", "N/A", CalcKind.ShortValue),
            new ServiceCommand("读ECU 供应商标识", "1A 93", "N/A", CalcKind.LongValue),
            new ServiceCommand("读ECU 电子器件号", "1A 94", "N/A", CalcKind.ShortValue),
            new ServiceCommand("写ECU 车辆识别号", "N/A", "2E 00 17", CalcKind.BcdValue),
            new ServiceCommand("写ECU 时间", "N/A", "2E B0 03", CalcKind.ShortValue),
        };

        IContainer components = null;

        /// <summary>
        /// Builds the controls, then wires the worker. The worker has no ProgressChanged handler;
        /// progress is reported through the Invoke helpers instead.
        /// </summary>
        public MainForm()
        {
            // Initial GUI and Thread
            InitializeComponent();
            // DoWork runs on a thread-pool thread, so register_func_DoWork and everything it calls
            // must reach controls only through the Invoke wrappers below. RunWorkerCompleted is
            // raised back on the UI thread that started the worker.
            register_func = new BackgroundWorker();
            register_func.WorkerSupportsCancellation = true;
            register_func.DoWork += new DoWorkEventHandler(register_func_DoWork);
            register_func.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerFinishCallBack);
        }

        /// <summary>
        /// Appends text to the status label and never replaces it, so callers add their own line
        /// breaks. FormLogClear is the only way to reset it.
        /// </summary>
        private void FormLogOutput(string m_txt)
        {
            // Invoke is synchronous, so the worker thread waits until the label has been updated
            // before it continues.
            if (rtb_log.InvokeRequired)
            {
                AppendStatusHandler function = new AppendStatusHandler(FormLogOutput);
                Invoke(function, new object[] { m_txt });
            }
            else
            {
                rtb_log.Text += m_txt;
            }
        }

        /// <summary>
        /// Empties the status label, re-posting itself to the UI thread when called from the
        /// worker.
        /// </summary>
        private void FormLogClear()
        {
            if (rtb_log.InvokeRequired)
            {
                ClearStatusHandler function = new ClearStatusHandler(FormLogClear);
                Invoke(function, new object[0]);
            }
            else
            {
                rtb_log.Text = "";
            }
        }

        /// <summary>
        /// Re-enables the controls after a run or a device selection. The two action buttons are
        /// enabled in stages, but the list view and checkBox_cover are always enabled.
        /// </summary>
        private void ControlsEnabled()
        {
            if (btn_Diagnostic.InvokeRequired || btn_readContents.InvokeRequired || objectListView1.InvokeRequired || checkBox_cover.InvokeRequired)
            {
                EnableControlsHandler function = new EnableControlsHandler(ControlsEnabled);
                Invoke(function, new object[0]);
            }
            else
            {
                // Without a device selection neither action button is enabled. With one, the
                // diagnostic button is enabled, and the second button also needs a completed read
                // pass.
                if (updateDevice)
                {
                    btn_Diagnostic.Enabled = true;
                    if (is_complete_flag)
                        btn_readContents.Enabled = true;
                }

                objectListView1.Enabled = true;
                checkBox_cover.Enabled = true;
            }
        }

        /// <summary>
        /// Disables all four controls. It is called at load, at the start of every worker run, and
        /// when the API or device cannot be obtained.
        /// </summary>
        private void ControlsDisabled()
        {
            if (btn_Diagnostic.InvokeRequired || btn_readContents.InvokeRequired || objectListView1.InvokeRequired || checkBox_cover.InvokeRequired)
            {
                DisableControlsHandler function = new DisableControlsHandler(ControlsDisabled);
                Invoke(function, new object[0]);
            }
            else
            {
                btn_Diagnostic.Enabled = false;                
                btn_readContents.Enabled = false;
                objectListView1.Enabled = false;
                checkBox_cover.Enabled = false;
            }
        }

        /// <summary>
        /// Resets the bar to zero before setting the new maximum. Run and Write call it both before
        /// and after their pass, so the bar ends empty.
        /// </summary>
        private void ProgressBarClear(int m_maximum)
        {
            if (progressBar.InvokeRequired)
            {
                SetProgressMaxHandler function = new SetProgressMaxHandler(ProgressBarClear);
                Invoke(function, new object[] { m_maximum });
            }
            else
            {
                progressBar.Value = 0;
                progressBar.Maximum = m_maximum;
            }
        }

        /// <summary>
        /// Moves the bar to the given value on the UI thread.
        /// </summary>
        private void ProgressBarValueCurr(int m_value)
        {
            if (progressBar.InvokeRequired)
            {
                SetProgressValueHandler function = new SetProgressValueHandler(ProgressBarValueCurr);
                Invoke(function, new object[] { m_value });
            }
            else
            {
                // Values outside 0..CMDMaxCount are ignored instead of being assigned, because the
                // bar's Maximum is CMDMaxCount and a larger Value would be rejected by the
                // control.
                if (m_value >= 0 && m_value <= CMDMaxCount) 
                {
                    progressBar.Value = m_value;
                }
            }
        }

        /// <summary>
        /// Sets the Result (status) text of the row at m_rowIndex and redraws that row.
        /// </summary>
        private void DataGridViewCNColUpdate(int m_rowIndex, string m_txt)
        {
            if (objectListView1.InvokeRequired)
            {
                SetColumnStatusHandler function = new SetColumnStatusHandler(DataGridViewCNColUpdate);
                Invoke(function, new object[] { m_rowIndex, m_txt});
            }
            else
            {
                // The row index is the position in the list view's Objects sequence. That sequence
                // was filled from TCO_CMDList in order, so the index equals the command's index.
                List<ResultRow> rows = objectListView1.Objects.Cast<ResultRow>().ToList();

                ResultRow row = rows[m_rowIndex];
                row.columnstatus = m_txt;
                objectListView1.UpdateObject(row);
            }
        }

        /// <summary>
        /// Sets the Value text of the row at m_rowIndex. Only the read pass calls it; a write
        /// leaves the user's value in place.
        /// </summary>
        private void DataGridViewCPMSUpdate(int m_rowIndex, string m_txt)
        {
            if (objectListView1.InvokeRequired)
            {
                SetColumnDataHandler function = new SetColumnDataHandler(DataGridViewCPMSUpdate);
                Invoke(function, new object[] { m_rowIndex, m_txt});
            }
            else
            {
                List<ResultRow> rows = objectListView1.Objects.Cast<ResultRow>().ToList();

                ResultRow row = rows[m_rowIndex];
                row.columndata = m_txt;
                objectListView1.RefreshObject(row);
            }
        }

        /// <summary>
        /// Sizes columns to their content first and then to their headers, the same two steps
        /// MainForm_Load uses.
        /// </summary>
        private void DataGridViewAutoSize()
        {
            if (objectListView1.InvokeRequired)
            {
                AutoSizeColumnsHandler function = new AutoSizeColumnsHandler(DataGridViewAutoSize);
                Invoke(function, new object[0]);
            }
            else
            {
                objectListView1.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
                objectListView1.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            }
        }

        /// <summary>
        /// Returns the text the user sees in the Value cell of a row. Write passes this text to
        /// WriteDataProc for encoding.
        /// </summary>
        private string DataGridViewCMDFlag(int m_rowIndex)
        {
            if (objectListView1.InvokeRequired)
            {
                GetItemSubTextHandler function = new GetItemSubTextHandler(DataGridViewCMDFlag);
                return (string)Invoke(function, new object[] { m_rowIndex});
            }
            else
            {
                // Sub-item 2 is the third column added in MainForm_Load (Idx, Item, Value,
                // Result), so it is the Value column.
                return objectListView1.Items[m_rowIndex].SubItems[2].Text;
            }
        }

        /// <summary>
        /// Returns whether the row's check box is ticked. Write skips unticked rows.
        /// </summary>
        private bool DataGridViewCNCOVERFlag(int m_rowIndex)
        {
            if (objectListView1.InvokeRequired)
            {
                GetItemCheckedHandler function = new GetItemCheckedHandler(DataGridViewCNCOVERFlag);
                return (bool)this.Invoke(function, new object[] { m_rowIndex });
            }
            else
            {
                return objectListView1.Items[m_rowIndex].Checked;
            }
        }

        /// <summary>
        /// Runs a four-byte value through the same conversions used elsewhere. It assembles the
        /// value little-endian with data[3] most significant, subtracts a fixed offset, and formats
        /// it as a date string. It then parses the string back, adds the offset again and stores
        /// the result most significant byte first into the local array.
        /// </summary>
        private void CheckTimestampConversion()
        {
            int timestamp = 0;
            int length = 4;
            byte[] data = HexToBytes("00 00 00 00");
            DateTime epoch;
            DateTime date;
            string text;

            if (length < 4)
                return;

            // Starting from data[3] and shifting left while OR-ing in data[2], data[1] and data[0]
            // makes data[0] the least significant byte.
            timestamp = data[3];
            for (int i = 2; i >= 0; i--)
            {
                timestamp = timestamp << 8;
                timestamp = timestamp | data[i];
            }
            timestamp = timestamp - 946684843;

            epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            date = epoch.AddSeconds(timestamp);
            text = date.ToString("yyyy-MM-dd HH:mm:ss");
            if (DateTime.TryParse(text, out date))
            {
                DateTime unix = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                TimeSpan diff = date.ToUniversalTime() - unix;
                int result = (int)(diff.TotalSeconds + 946684843);
                data[0] = (byte)(result >> 24);
                data[1] = (byte)(result >> 16);
                data[2] = (byte)(result >> 8);
                data[3] = (byte)result;
            }
        }

        /// <summary>
        /// Runs once when the form loads. It resets the device selection, builds the list view
        /// columns and rows, fills the API combo box, and leaves the controls disabled until a
        /// device is selected.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            CheckTimestampConversion();
            int row_num = 0;
            int device_index = 0;
            // Both statics are reset here, so a device must be picked again after every load
            // before the controls are enabled.
            deviceIndex = -1;
            updateDevice = false;

            #region Item initialize
            this.objectListView1.Clear();
            OLVColumn col_CMDNum = new OLVColumn();
            OLVColumn col_CMDName = new OLVColumn();
            OLVColumn col_CMDValue = new OLVColumn();
            OLVColumn col_CMDResult = new OLVColumn();
            this.objectListView1.AllColumns.Add(col_CMDNum);
            this.objectListView1.AllColumns.Add(col_CMDName);
            this.objectListView1.AllColumns.Add(col_CMDValue);
            this.objectListView1.AllColumns.Add(col_CMDResult);
            // Each AspectGetter tells ObjectListView which ResultRow property a column shows. The
            // column order set here is the one DataGridViewCMDFlag relies on when it reads
            // sub-item 2.
            col_CMDNum.AspectGetter = delegate (Object row)
            {
                return ((ResultRow)row).columnid;
            };
            col_CMDName.AspectGetter = delegate (Object row)
            {
                return ((ResultRow)row).columnparameter;
            };
            col_CMDValue.AspectGetter = delegate (Object row)
            {
                return ((ResultRow)row).columndata;
            };
            col_CMDResult.AspectGetter = delegate (Object row)
            {
                return ((ResultRow)row).columnstatus;
            };
            // The AspectPutters write edited cell text back into the ResultRow. With single-click
            // cell editing, this is how a typed value reaches the row the list holds.
            col_CMDNum.AspectPutter = delegate (Object row, Object newValue)
            {
                ((ResultRow)row).columnid = (System.String)newValue;
            };
            col_CMDName.AspectPutter = delegate (Object row, Object newValue)
            {
                ((ResultRow)row).columnparameter = (System.String)newValue;
            };
            col_CMDValue.AspectPutter = delegate (Object row, Object newValue)
            {
                ((ResultRow)row).columndata = (System.String)newValue;
            };
            col_CMDResult.AspectPutter = delegate (Object row, Object newValue)
            {
                ((ResultRow)row).columnstatus = (System.String)newValue;
            };

            col_CMDNum.Text = "Idx";
            col_CMDName.Text = "Item";
            col_CMDValue.Text = "Value";
            col_CMDResult.Text = "Result";
            // Columns must be in AllColumns and in Columns. AllColumns is what ObjectListView
            // keeps, and Columns is what the underlying list view shows.
            this.objectListView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {col_CMDNum,col_CMDName,col_CMDValue,col_CMDResult});
            foreach (ColumnHeader header in this.objectListView1.Columns)
            {
                header.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
            }
            #endregion

            progressBar.Value = 0;
            progressBar.Maximum = CMDMaxCount;

            #region TCO Command List
            // Builds one row per command, in TCO_CMDList order, numbered from 1. Every later index
            // lookup depends on this order.
            List<ResultRow> rows = new List<ResultRow>();
            row_num = 1;
            foreach (ServiceCommand cmd in TCO_CMDList)
            {
                // Each row starts with an empty value and a not-yet-checked status text that a run
                // later overwrites.
                rows.Add(new ResultRow((row_num++).ToString(), cmd.Name, "", "尚未校对"));
            }
            this.objectListView1.SetObjects(rows);
            #endregion

            #region Automatic sizing of columns to length of data
            this.objectListView1.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
            this.objectListView1.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            #endregion

            is_complete_flag = false;
            // checkBox_cover is hidden by InitializeComponent. Ticking it here only sets its
            // state, and neither pass reads it.
            checkBox_cover.Checked = true;
            // Controls stay disabled until comboBox_SelectedIndexChanged sets updateDevice and
            // calls ControlsEnabled.
            ControlsDisabled();

            comboBox1.Items.Clear();
            try
            {
                // Each installed API becomes a combo item whose Value is its position in the
                // GetAPIinfo sequence. comboBox_SelectedIndexChanged relies on the same position
                // to set deviceIndex.
                using (APIFactory api = new APIFactory())
                {
                    device_index = 0;
                    _APIList = APIFactory.GetAPIinfo();
                    foreach (var info in _APIList)
                    {
                        ApiComboItem item = new ApiComboItem();
                        Console.WriteLine("Name: " + info.Name);
                        Console.WriteLine("File Name: " + info.Filename);
                        item.Text = info.Name;
                        item.Value = device_index++;
                        comboBox1.Items.Add(item);
                        comboBox1.Enabled = true;
                    }
                    if (comboBox1.Items.Count > 0)
                    {
                        // deviceIndex was reset to -1 above, so on load this always falls through
                        // to the first entry's text.
                        if(deviceIndex > -1 && deviceIndex < comboBox1.Items.Count)
                        {
                            comboBox1.SelectedText = comboBox1.GetItemText(comboBox1.Items[deviceIndex]);
                            comboBox1.Text = comboBox1.GetItemText(comboBox1.Items[deviceIndex]);
                        }
                        else
                        {
                            comboBox1.SelectedText = comboBox1.GetItemText(comboBox1.Items[0]);
                            comboBox1.Text = comboBox1.GetItemText(comboBox1.Items[0]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // If no API was found, or enumeration threw (the exception is only written to the
            // console), the combo box is disabled and the message is logged.
            if (comboBox1.Items.Count < 1)
            {
                FormLogOutput("No Device Flitered\r\n");
                comboBox1.Enabled = false;
            }
        }

        /// <summary>
        /// Accepts a buffer only when each of its first length bytes is NUL or lies in 32..127. An
        /// empty buffer returns false. An index past the array end is caught and also returns
        /// false.
        /// </summary>
        private static bool Is_Vehicle_Signal(byte[] arr, int length)
        {
            try
            {
                if (length == 0)
                    return false;

                UInt32 i;
                for (i = 0; i < length; i++)
                {
                    if ((arr[i] < 32 || arr[i] > 127) && arr[i] != 0)
                        return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Converts text such as "1A 8A" to bytes {0x1A, 0x8A}. Spaces are removed first, then each
        /// pair of characters is parsed as base 16.
        /// </summary>
        public static byte[] HexToBytes(string str)
        {
            str = str.Replace(" ", "");
            // Integer division means a trailing unpaired character is ignored. A pair that is not
            // valid hex makes Convert.ToByte throw.
            int len = str.Length / 2;
            byte[] bytes = new byte[len];
            for (int i = 0; i < len; i++)
            {
                bytes[i] = Convert.ToByte(str.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Starts a read pass. A click while the worker is busy is ignored, and the flag set here
        /// is then left for the pass already running.
        /// </summary>
        private void btn_Diagnostic_Click(object sender, EventArgs e)
        {
            read_write_flag = true;
            if (register_func.IsBusy != true)
            {
                register_func.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Wired to btn_readContents. It starts a write pass unless the worker is already busy.
        /// </summary>
        private void btn_write_Click(object sender, EventArgs e)
        {
            read_write_flag = false;
            if (register_func.IsBusy != true)
            {
                register_func.RunWorkerAsync();
            }
        }

        private void objectListView1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the link and starts a diagnostic session with the ECU. It returns false at the
        /// first failed step, and Run or Write is reached only when this returns true.
        /// </summary>
        internal bool InitializeAdapter()
        {
            PassThruMessage response = new PassThruMessage();

            // The connect result is not checked; the following steps report failure instead.
            device.fi_ConnectDevice(Baud.ISO14230);

            Thread.Sleep(100);

            // Sets the adapter's node address parameter to the tester byte before any frame is
            // sent.
            if (!device.fi_SendMessage(ECU_TESTER, Parameter.NODE_ADDRESS, Baud.ISO14230))
                return false;

            Thread.Sleep(100);

            if (!device.fi_ISO_StartToSend(ECU_SYRIRO, true))
                return false;

            // Entry 0 of TCO_CMDList is the session request, framed the same way as every later
            // request.
            byte[] data = HexToBytes(TCO_CMDList[0].ReadReq);
            byte[] sendbuff = new byte[2 + data.Length];
            sendbuff[0] = ECU_TESTER;
            sendbuff[1] = ECU_SYRIRO;
            Array.Copy(data, 0, sendbuff, 2, data.Length);
            Thread.Sleep(100);
            if (!device.fi_SendDataHEXString(sendbuff, false))
                return false;

            Thread.Sleep(50);

            // Only the presence of a reply is checked; its content is not inspected.
            if (!device.fi_AcquireMessage(ref response))
                return false;

            return true;
        }

        /// <summary>
        /// Decodes response bytes into display text according to m_type. It returns false, leaving
        /// m_calced_data empty, when there are too few bytes or the content is rejected. Multi-byte
        /// numbers are little-endian, with byte 0 least significant.
        /// </summary>
        private bool DataPrase(byte[] m_receivedData, int m_receivedLength, CalcKind m_type, ref string m_calced_data)
        {
            m_calced_data = "";
            int i;
            switch (m_type)
            {
                case CalcKind.AsciiText:
                    // Bytes must all be NUL or printable ASCII. NULs at either end are then
                    // trimmed from the text.
                    if (!Is_Vehicle_Signal(m_receivedData, m_receivedLength))
                        return false;
                    m_calced_data += System.Text.Encoding.ASCII.GetString(m_receivedData, 0, m_receivedLength);
                    m_calced_data = m_calced_data.Trim(new char[] { '\0' });
                    return true;
                case CalcKind.DateParts:
                    // Year, month and day come from bytes 0, 1 and 2. Each loop runs once, so the
                    // multiply by 256 leaves the starting zero unchanged.
                    if (m_receivedLength < 3)
                        return false;
                    uint day = 0, month = 0, year = 0, year_raw = 0;
                    // The nibble arithmetic rebuilds byte 0 unchanged. Its hex digits are then
                    // read as a decimal number, so 0x23 gives "23", which gives year 2023.
                    for (i = 0; i < 1; i++)
                    {
                        year_raw *= 256;
                        year_raw += (uint)(16 * (m_receivedData[i] >> 4));
                        year_raw += (uint)(m_receivedData[i] & 0xF);
                    }
                    // A year byte with a nibble from A to F yields hex text that is not a decimal
                    // number, and the decode fails.
                    if (!uint.TryParse(year_raw.ToString("X"), out year))
                        return false;
                    year += 2000;
                    // Month and day are BCD: 10 times the high nibble plus the low nibble, so 0x12
                    // gives 12.
                    for (i = 1; i < 2; i++)
                    {
                        month *= 256;
                        month += (uint)(10 * (m_receivedData[i] >> 4));
                        month += (uint)(m_receivedData[i] & 0xF);
                    }
                    for (i = 2; i < 3; i++)
                    {
                        day *= 256;
                        day += (uint)(10 * (m_receivedData[i] >> 4));
                        day += (uint)(m_receivedData[i] & 0xF);
                    }
                    m_calced_data = string.Format("{0}年{1}月{2}日", year, month, day);
                    return true;
                // Reads a signed 32-bit count of seconds and shows it as hours:minutes. Example:
                // bytes 10 0E 00 00 give 3600, shown as "01:00". Leftover seconds are dropped.
                case CalcKind.Duration:
                    byte minutes = 0;
                    byte hours = 0;
                    int seconds = 0;
                    if (m_receivedLength < 4)
                        return false;
                    seconds = m_receivedData[3];
                    for (i = 2; i >= 0; i--)
                    {
                        seconds = seconds << 8;
                        seconds = seconds | m_receivedData[i];
                    }
                    double duration = seconds;
                    // A negative count is shown by its magnitude, without a sign.
                    if (duration < 0)
                    {
                        seconds = (int)(0 - duration);
                        // Hours are masked to one byte, so 256 hours or more wrap around.
                        minutes = (byte)(seconds % 3600 / 60 & 0xFF);
                        hours = (byte)(seconds / 3600 & 0xFF);
                        m_calced_data = string.Format("{0}:{1}", hours.ToString("D2"), minutes.ToString("D2"));
                    }
                    else
                    {
                        minutes = (byte)(seconds % 3600 / 60 & 0xFF);
                        hours = (byte)(seconds / 3600 & 0xFF);
                        m_calced_data = string.Format("{0}:{1}", hours.ToString("D2"), minutes.ToString("D2"));
                    }
                    return true;
                // Reads a signed 32-bit count of seconds after 1970-01-01 UTC and formats it.
                // Example: 3600 gives "1970-01-01 01:00:00".
                case CalcKind.Timestamp:
                    int timestamp = 0;
                    if (m_receivedLength < 4)
                        return false;
                    timestamp = m_receivedData[3];
                    for (i = 2; i >= 0; i--)
                    {
                        timestamp = timestamp << 8;
                        timestamp = timestamp | m_receivedData[i];
                    }
                    DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    DateTime time = epoch.AddSeconds(timestamp);
                    m_calced_data = time.ToString("yyyy-MM-dd HH:mm:ss");
                    return true;
                // Reads a 32-bit value, divides it by 200 and rounds to one decimal place with
                // midpoints away from zero. Example: bytes 2C 01 00 00 give 300, shown as "1.5".
                case CalcKind.Percentage:
                    int Total_Km = 0;
                    if (m_receivedLength < 4)
                        return false;
                    Total_Km = m_receivedData[3];
                    for (i = 2; i >= 0; i--)
                    {
                        Total_Km = Total_Km << 8;
                        Total_Km = Total_Km | m_receivedData[i];
                    }
                    double total_km = (double)Total_Km / 200;
                    m_calced_data = string.Format("{0}", Math.Round(total_km, 1, MidpointRounding.AwayFromZero).ToString());
                    return true;
                // Two bytes, low byte first. Example: 34 12 gives 0x1234, shown as "4660".
                case CalcKind.ShortValue:
                    if (m_receivedLength < 2)
                        return false;
                    uint second_dat = m_receivedData[1];
                    second_dat = second_dat << 8;
                    second_dat |= m_receivedData[0];
                    m_calced_data = string.Format("{0}", second_dat.ToString());
                    return true;
                // Four bytes as an unsigned value, low byte first, shown in decimal.
                case CalcKind.LongValue:
                    if (m_receivedLength < 4)
                        return false;
                    uint long_dat = m_receivedData[3];
                    for (i = 2; i >= 0; i--)
                    {
                        long_dat = long_dat << 8;
                        long_dat = long_dat | m_receivedData[i];
                    }
                    m_calced_data = string.Format("{0}", long_dat.ToString());
                    return true;
                // Byte 2 holds the year, byte 0 the month and byte 1 four times the day. Example:
                // {3, 40, 0x25} gives year 25 - 15 + 2000 = 2010 and day 10, shown as "2010-3-10".
                case CalcKind.BcdValue:
                    if (m_receivedLength < 3)
                        return false;
                    int ss = 0;
                    int month_dat = 0;
                    int registerDate = 0;
                    int calDate = m_receivedData[2];
                    // The year byte's hex digits are read as a decimal number, so a byte with a
                    // nibble from A to F fails the decode.
                    if (!int.TryParse(calDate.ToString("X"), out registerDate))
                    {
                        return false;
                    }
                    registerDate = registerDate - 15;
                    registerDate = registerDate + 2000;
                    month_dat = m_receivedData[0];
                    ss = m_receivedData[1] / 4;
                    m_calced_data = string.Format("{0}-{1}-{2}", registerDate, month_dat, ss);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Sets message.Data and returns true for indexes 1 to 11, the range of CMDMaxCount. Any
        /// other index returns false and leaves message untouched.
        /// </summary>
        public bool TryReadFrame(long index, ref PassThruMessage message)
        {
            switch (index)
            {
                case 1:
                    message.Data = HexToBytes("");
                    return true;
                case 2:
                    message.Data = HexToBytes("");
                    return true;
                case 3:
                    message.Data = HexToBytes("");
                    return true;
                case 4:
                    message.Data = HexToBytes("");
                    return true;
                case 5:
                    message.Data = HexToBytes("");
                    return true;
                case 6:
                    message.Data = HexToBytes("");
                    return true;
                case 7:
                    message.Data = HexToBytes("");
                    return true;
                case 8:
                    message.Data = HexToBytes("");
                    return true;
                case 9:
                    message.Data = HexToBytes("");
                    return true;
                case 10:
                    message.Data = HexToBytes("");
                    return true;
                case 11:
                    message.Data = HexToBytes("");
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Read pass: sends each command that has a read request and fills the Value and Result
        /// cells of its row. It returns true even when single commands fail, and it sets
        /// is_complete_flag, which unlocks the write button.
        /// </summary>
        private bool Run()
        {
            PassThruMessage response = new PassThruMessage();
            int m_cmd_index = 0;
            string data_readout = "";

            progress_curr = 1;
            ProgressBarClear(CMDMaxCount);

            #region ECU Reading
            foreach (ServiceCommand cmd in TCO_CMDList)
            {
                progress_curr += 1;
                ProgressBarValueCurr((int)progress_curr);

                // Commands with no read request still advance m_cmd_index, which keeps the row
                // index aligned with the list position.
                if (cmd.ReadReq == "N/A")
                {
                    m_cmd_index++;
                    continue;
                }

                // The frame is the tester byte, the ECU byte and the request bytes. Example: "1A
                // 8A" gives a four-byte frame.
                byte[] data = HexToBytes(cmd.ReadReq);
                byte[] sendbuff = new byte[2 + data.Length];
                sendbuff[0] = ECU_TESTER;
                sendbuff[1] = ECU_SYRIRO;
                Array.Copy(data, 0, sendbuff, 2, data.Length);
                // On every failure path the row gets "NA" and a status, and the index is advanced,
                // so the next command writes to the right row.
                if (!device.fi_SendDataHEXString(sendbuff, false))
                {
                    DataGridViewCPMSUpdate(m_cmd_index, "NA");
                    DataGridViewCNColUpdate(m_cmd_index++, "Fail");
                    continue;
                }

                // A fixed 50 ms pause separates sending from fetching the reply.
                Thread.Sleep(50);
                if (!device.fi_AcquireMessage(ref response))
                {
                    DataGridViewCPMSUpdate(m_cmd_index, "NA");
                    DataGridViewCNColUpdate(m_cmd_index++, "Fail");
                    continue;
                }

                // The first data.Length bytes of the reply are skipped and only the rest is
                // decoded. For request 1A 8A the decoder starts at the third reply byte.
                if (DataPrase(response.Data.Skip(data.Length).ToArray(), response.Data.Length - data.Length, cmd.CaclType, ref data_readout))
                {
                    DataGridViewCPMSUpdate(m_cmd_index, data_readout);
                    DataGridViewCNColUpdate(m_cmd_index++, "Pass");
                }
                else
                {
                    DataGridViewCPMSUpdate(m_cmd_index, "NA");
                    DataGridViewCNColUpdate(m_cmd_index++, "Parse Err!");
                }
            }
            #endregion
            ProgressBarClear(CMDMaxCount);
            is_complete_flag = true;

            return true;
        }

        /// <summary>
        /// Encodes the user's cell text into the payload bytes for a write, the reverse direction
        /// of DataPrase. It returns false when the text is rejected. Only the Percentage branch
        /// fills m_calced_data, and Write then shows that text as the row status.
        /// </summary>
        private bool WriteDataProc(CalcKind m_type, string m_text, ref byte[] CmdBytes, ref string m_calced_data)
        {
            m_calced_data = "";
            string[] str;
            switch (m_type)
            {
                // Each character is narrowed to its low 8 bits, and the bytes must then pass the
                // same printable-or-NUL check used when reading.
                case CalcKind.AsciiText:
                    CmdBytes = new byte[m_text.Length];
                    CmdBytes[0] = (byte)m_text[0];
                    for (int i = 1; i < m_text.Length; i++)
                    {
                        CmdBytes[i] = (byte)m_text[i];
                    }
                    if (Is_Vehicle_Signal(CmdBytes, CmdBytes.Length))
                        return true;
                    return false;
                // Expects "yyyy-MM-dd". Day and month are parsed as hex so that "12" becomes 0x12,
                // the BCD form DataPrase decodes back to 12.
                case CalcKind.DateParts:
                    str = m_text.Split('-');
                    if (str.Length != 3)
                    {
                        return false;
                    }
                    CmdBytes = new byte[3];
                    CmdBytes[2] = byte.Parse(str[2], System.Globalization.NumberStyles.HexNumber);
                    CmdBytes[1] = byte.Parse(str[1], System.Globalization.NumberStyles.HexNumber);
                    int year = int.Parse(str[0]);
                    if (year < 2000)
                    {
                        return false;
                    }
                    // The last two year digits are also parsed as hex. "2023" gives 0x23, which
                    // DataPrase reads back as 2023.
                    CmdBytes[0] = byte.Parse(str[0].Substring(2), System.Globalization.NumberStyles.HexNumber);
                    return true;
                // Expects a one-character marker followed by "hh:mm". A '*' marker means positive
                // and ',' means negative; any other marker is rejected. Example: "*01:30" gives
                // 5400 seconds, encoded as 18 15 00 00.
                case CalcKind.Duration:
                    CmdBytes = new byte[4];
                    string[] time_parts = m_text.Substring(1).Split(':');
                    if (time_parts.Length != 2)
                    {
                        return false;
                    }
                    uint secs = uint.Parse(time_parts[0]) * 3600 + uint.Parse(time_parts[1]) * 60;
                    if (m_text.StartsWith(","))
                    {
                        // Subtracting from zero in unsigned arithmetic gives the two's-complement
                        // bit pattern, which DataPrase reads back as a negative int.
                        secs = 0 - secs;
                    }
                    else if (!m_text.StartsWith("*"))
                    {
                        return false;
                    }
                    CmdBytes[0] = (byte)secs;
                    for (int k = 1; k < 4; k++)
                    {
                        secs = (secs >> 8);
                        CmdBytes[k] = (byte)secs;
                    }
                    return true;
                // Encodes seconds since 1970-01-01 UTC as four bytes, low byte first. The cell
                // text is used unless date_flag is set.
                case CalcKind.Timestamp:
                    DateTime now = DateTime.Now;
                    if (!date_flag)
                    {
                        // The parsed text is converted to UTC before the epoch is subtracted, so
                        // it is treated as a local time.
                        if (DateTime.TryParse(m_text, out now))
                        {
                            DateTime unix = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                            TimeSpan diff = (now.ToUniversalTime() - unix);
                            int timestamp = (int)(diff.TotalSeconds);

                            CmdBytes = new byte[4];
                            CmdBytes[0] = (byte)timestamp;
                            CmdBytes[1] = (byte)(timestamp >> 8);
                            CmdBytes[2] = (byte)(timestamp >> 16);
                            CmdBytes[3] = (byte)(timestamp >> 24);

                            return true;
                        }
                        return false;
                    }
                    else
                    {
                        // With date_flag set, the current clock replaces the cell text, so the
                        // row's value is ignored.
                        now = DateTime.Now;
                        DateTime unix = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                        TimeSpan diff = (now - unix);
                        int timestamp = (int)(diff.TotalSeconds);

                        CmdBytes = new byte[4];
                        CmdBytes[0] = (byte)timestamp;
                        CmdBytes[1] = (byte)(timestamp >> 8);
                        CmdBytes[2] = (byte)(timestamp >> 16);
                        CmdBytes[3] = (byte)(timestamp >> 24);

                        return true;
                    }
                // Reverse of the Percentage decode: the value is multiplied by 200 and truncated
                // to an unsigned integer. Example: "1.5" gives 300, encoded as 2C 01 00 00.
                case CalcKind.Percentage:
                    CmdBytes = new byte[4];
                    double value = 0;
                    // Any '-' is rejected and the message is returned through m_calced_data for
                    // Write to show in the status column.
                    if (m_text.Contains("-"))
                    {
                        m_calced_data = "Invalid Data" + m_text;
                        return false;
                    }
                    if (!double.TryParse(m_text, out value))
                    {
                        return false;
                    }
                    value = value * 200;
                    uint raw = (uint)value;
                    CmdBytes[0] = (byte)raw;
                    for (int j = 1; j < 4; j++)
                    {
                        raw = raw >> 8;
                        CmdBytes[j] = (byte)raw;
                    }
                    return true;
                // Parsed as an unsigned number, and only the low two bytes are kept, low byte
                // first. Example: 70000 is 0x11170 and is sent as 70 11.
                case CalcKind.ShortValue:
                    CmdBytes = new byte[2];
                    uint PulseCoeff = 0;
                    if (!uint.TryParse(m_text, out PulseCoeff))
                    {
                        return false;
                    }
                    CmdBytes[0] = (byte)PulseCoeff;
                    for (int num = 1; num < 2; num++)
                    {
                        PulseCoeff = PulseCoeff >> 8;
                        CmdBytes[num] = (byte)PulseCoeff;
                    }
                    return true;
                // Four bytes, low byte first.
                case CalcKind.LongValue:
                    CmdBytes = new byte[4];
                    uint long_value = uint.Parse(m_text);
                    CmdBytes[0] = (byte)long_value;
                    for (int l = 1; l < 4; l++)
                    {
                        long_value = long_value >> 8;
                        CmdBytes[l] = (byte)long_value;
                    }
                    return true;
                // Expects "yyyy-m-d" in decimal. The month goes to byte 0, four times the day to
                // byte 1, and the last two year digits plus 15 to byte 2. Example: "2010-3-10"
                // gives {3, 40, 25}.
                case CalcKind.BcdValue:
                    str = m_text.Split('-');
                    if (str.Length != 3)
                    {
                        return false;
                    }
                    CmdBytes = new byte[3];
                    int bcd_day = 0, bcd_year = 0;
                    // The year part must have at least two characters before Substring(2) is
                    // taken, and the month must fit in a byte.
                    if (str[0].Length < 2 || !byte.TryParse(str[1], out CmdBytes[0]) || !int.TryParse(str[2], out bcd_day) || !int.TryParse(str[0].Substring(2), out bcd_year))
                    {
                        return false;
                    }
                    CmdBytes[1] = (byte)(bcd_day * 4);
                    CmdBytes[2] = (byte)(bcd_year + 15);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Write pass: sends each ticked row that has a write request, with the row's Value text
        /// encoded as payload. It updates only the Result column and returns true even if single
        /// rows fail.
        /// </summary>
        private bool Write()
        {
            PassThruMessage response = new PassThruMessage();
            int m_cmd_index = 0;

            progress_curr = 1;
            ProgressBarClear(CMDMaxCount);

            #region ECU Write
            foreach (ServiceCommand cmd in TCO_CMDList)
            {
                byte[] write_data = null;
                progress_curr += 1;
                ProgressBarValueCurr((int)progress_curr);

                // Rows that are unticked or have no write request are skipped, but the index still
                // advances to stay aligned with the list rows.
                if (cmd.WriteReq == "N/A" || !DataGridViewCNCOVERFlag(m_cmd_index))
                {
                    m_cmd_index += 1;
                    continue;
                }
                byte[] data = HexToBytes(cmd.WriteReq);

                string m_calced_data = "";
                // The Value text is fetched from the list view on the UI thread and then encoded
                // by the command's CalcKind.
                if (WriteDataProc(cmd.CaclType, DataGridViewCMDFlag(m_cmd_index), ref write_data, ref m_calced_data))
                {
                    // The frame is the tester byte, the ECU byte, the write service bytes and the
                    // payload. Example: "2E 00 17" with a 3-byte payload gives 8 bytes.
                    byte[] WriteData = new byte[2 + data.Length + write_data.Length];
                    WriteData[0] = ECU_TESTER;
                    WriteData[1] = ECU_SYRIRO;
                    Array.Copy(data, 0, WriteData, 2, data.Length);
                    Array.Copy(write_data, 0, WriteData, 2 + data.Length, write_data.Length);
                    if (!device.fi_SendDataHEXString(WriteData, false))
                    {
                        DataGridViewCNColUpdate(m_cmd_index++, "Fail");
                        continue;
                    }

                    Thread.Sleep(50);
                    if (!device.fi_AcquireMessage(ref response))
                    {
                        DataGridViewCNColUpdate(m_cmd_index++, "Fail");
                        continue;
                    }

                    // Only the presence of a reply is checked; its content is not inspected.
                    DataGridViewCNColUpdate(m_cmd_index++, "Pass");
                }
                else
                {
                    // A rejected value shows the encoder's message if it gave one, and "NA"
                    // otherwise.
                    if (m_calced_data != "")
                        DataGridViewCNColUpdate(m_cmd_index++, m_calced_data);
                    else
                        DataGridViewCNColUpdate(m_cmd_index++, "NA");
                }
            }
            ProgressBarClear(CMDMaxCount);
            #endregion

            return true;
        }

        /// <summary>
        /// Worker body. It resolves the API and device for deviceIndex, initialises the adapter,
        /// then runs a read or write pass depending on read_write_flag. It returns false on any
        /// setup failure.
        /// </summary>
        private bool RunWorker(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (deviceIndex > -1)
            {
                try
                {
                    // The API and device are created only when missing, so later runs keep the
                    // first ones even if another combo entry is chosen afterwards.
                    if (device.fc_API == null)
                    {
                        device.fc_API = APIFactory.GetAPI(APIFactory.GetAPIinfo().ElementAt(deviceIndex).Filename);
                    }
                    if (device.fc_Device == null)
                    {
                        device.fc_Device = device.fc_API.GetDevice("0");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    ControlsDisabled();
                    return false;
                }
            }
            else
            {
                ControlsDisabled();
                return false;
            }

            // The log is cleared before each attempt, so it shows only the current run's messages.
            FormLogClear();
            if (!InitializeAdapter())
            {
                FormLogOutput("DIAG出错，请检查线束连接\r\n");
                return false;
            }
            FormLogOutput("DIAG OK\r\n");

            if (read_write_flag)
            {
                FormLogOutput("读取中...\r\n");
                return Run();
            }
            else
            {
                FormLogOutput("写入中...\r\n");
                return Write();
            }
        }

        /// <summary>
        /// Disables the controls, runs the pass, and stores its bool in e.Result. On success the
        /// log is replaced with "Done".
        /// </summary>
        private void register_func_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker backgroundWorker = sender as BackgroundWorker;
            ControlsDisabled();
            e.Result = RunWorker(backgroundWorker, e);
            // On failure the log keeps whatever RunWorker wrote, such as the wiring-check message
            // from a failed initialisation.
            if ((bool)e.Result)
            {
                FormLogClear();
                FormLogOutput("Done\r\n");
            }
        }

        /// <summary>
        /// Runs on the UI thread after the worker ends. It sizes the columns to the new values,
        /// then re-enables the controls according to updateDevice and is_complete_flag.
        /// </summary>
        private void WorkerFinishCallBack(object sender, RunWorkerCompletedEventArgs e)
        {
            DataGridViewAutoSize();
            ControlsEnabled();
        }

        /// <summary>
        /// A negative SelectedIndex (no selection) returns early and leaves deviceIndex and
        /// updateDevice unchanged.
        /// </summary>
        private void comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBox1.SelectedIndex >= 0)
            {
                updateDevice = true;
            }
            else
            {
                return;
            }
            // The combo position equals the position in GetAPIinfo, which RunWorker uses to load
            // the API file.
            deviceIndex = comboBox1.SelectedIndex;
            ControlsEnabled();
        }

        private void objectListView1_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
        }

        /// <summary>
        /// Keeps date_flag in step with the check box. WriteDataProc reads it when encoding a
        /// Timestamp value.
        /// </summary>
        private void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
            date_flag = checkBox2.Checked;
        }

        /// <summary>
        /// Disposes the component container when present, then the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components !=  null)
            this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the controls. The list view shows per-row check boxes and edits cells on a
        /// single click, btn_readContents is wired to btn_write_Click, and checkBox_cover is
        /// hidden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.objectListView1 = new BrightIdeasSoftware.ObjectListView();
            this.btn_Diagnostic = new System.Windows.Forms.Button();
            this.btn_readContents = new System.Windows.Forms.Button();
            this.checkBox_cover = new System.Windows.Forms.CheckBox();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.rtb_log = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label = new System.Windows.Forms.Label();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.objectListView1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // objectListView1
            // 
            this.objectListView1.CellEditActivation = BrightIdeasSoftware.ObjectListView.CellEditActivateMode.SingleClick;
            this.objectListView1.CheckBoxes = true;
            this.objectListView1.Font = new System.Drawing.Font("宋体", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.objectListView1.FullRowSelect = true;
            this.objectListView1.GridLines = true;
            this.objectListView1.HideSelection = false;
            this.objectListView1.Location = new System.Drawing.Point(12, 142);
            this.objectListView1.Name = "objectListView1";
            this.objectListView1.ShowGroups = false;
            this.objectListView1.Size = new System.Drawing.Size(776, 332);
            this.objectListView1.TabIndex = 0;
            this.objectListView1.UseCompatibleStateImageBehavior = false;
            this.objectListView1.View = System.Windows.Forms.View.Details;
            this.objectListView1.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.objectListView1_ItemChecked);
            this.objectListView1.SelectedIndexChanged += new System.EventHandler(this.objectListView1_SelectedIndexChanged);
            // 
            // btn_Diagnostic
            // 
            this.btn_Diagnostic.Font = new System.Drawing.Font("宋体", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_Diagnostic.Location = new System.Drawing.Point(12, 82);
            this.btn_Diagnostic.Name = "btn_Diagnostic";
            this.btn_Diagnostic.Size = new System.Drawing.Size(160, 54);
            this.btn_Diagnostic.TabIndex = 1;
            this.btn_Diagnostic.Text = "一键诊断";
            this.btn_Diagnostic.UseVisualStyleBackColor = true;
            this.btn_Diagnostic.Click += new System.EventHandler(this.btn_Diagnostic_Click);
            // 
            // btn_readContents
            // 
            this.btn_readContents.Font = new System.Drawing.Font("宋体", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_readContents.Location = new System.Drawing.Point(191, 82);
            this.btn_readContents.Name = "btn_readContents";
            this.btn_readContents.Size = new System.Drawing.Size(160, 54);
            this.btn_readContents.TabIndex = 2;
            this.btn_readContents.Text = "一键读取";
            this.btn_readContents.UseVisualStyleBackColor = true;
            this.btn_readContents.Click += new System.EventHandler(this.btn_write_Click);
            // 
            // checkBox_cover
            // 
            this.checkBox_cover.AutoSize = true;
            this.checkBox_cover.Font = new System.Drawing.Font("宋体", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBox_cover.Location = new System.Drawing.Point(600, 82);
            this.checkBox_cover.Name = "checkBox_cover";
            this.checkBox_cover.Size = new System.Drawing.Size(111, 20);
            this.checkBox_cover.TabIndex = 3;
            this.checkBox_cover.Text = "一键覆盖";
            this.checkBox_cover.UseVisualStyleBackColor = true;
            this.checkBox_cover.Visible = false;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 509);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(776, 23);
            this.progressBar.TabIndex = 4;
            // 
            // rtb_log
            // 
            this.rtb_log.Font = new System.Drawing.Font("宋体", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rtb_log.Location = new System.Drawing.Point(12, 479);
            this.rtb_log.Name = "rtb_log";
            this.rtb_log.Size = new System.Drawing.Size(776, 23);
            this.rtb_log.TabIndex = 5;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.comboBox1);
            this.groupBox1.Controls.Add(this.label);
            this.groupBox1.Font = new System.Drawing.Font("宋体", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.Location = new System.Drawing.Point(12, 15);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(776, 62);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "设置";
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(179, 26);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(591, 24);
            this.comboBox1.TabIndex = 1;
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox_SelectedIndexChanged);
            // 
            // label
            // 
            this.label.AutoSize = true;
            this.label.Location = new System.Drawing.Point(7, 29);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(165, 16);
            this.label.TabIndex = 0;
            this.label.Text = "APIs to be Installed：";
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.Font = new System.Drawing.Font("宋体", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBox2.Location = new System.Drawing.Point(600, 113);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(184, 20);
            this.checkBox2.TabIndex = 7;
            this.checkBox2.Text = "从本地获取时间fei";
            this.checkBox2.UseVisualStyleBackColor = true;
            this.checkBox2.CheckedChanged += new System.EventHandler(this.checkBox2_CheckedChanged);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 537);
            this.Controls.Add(this.checkBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.rtb_log);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.checkBox_cover);
            this.Controls.Add(this.btn_readContents);
            this.Controls.Add(this.btn_Diagnostic);
            this.Controls.Add(this.objectListView1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "演示程序";
            this.Text = "TCOProgramTool C# Version 2.0.0 APD_UPDATE_flag";
            this.Load += new System.EventHandler(this.MainForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.objectListView1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// One entry of the command table: a display name, the read and write request bytes as hex
        /// text ("N/A" when absent), and the CalcKind used to decode or encode the value.
        /// </summary>
        public class ServiceCommand
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private string _Name;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private string _ReadReq;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private string _WriteReq;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private CalcKind _CaclType;

            public string Name
            {
                get
                {
                    return _Name;
                }

                set
                {
                    _Name = value;
                }
            }

            public string ReadReq
            {
                get
                {
                    return _ReadReq;
                }

                set
                {
                    _ReadReq = value;
                }
            }
            public string WriteReq
            {
                get
                {
                    return _WriteReq;
                }

                set
                {
                    _WriteReq = value;
                }
            }
            public CalcKind CaclType
            {
                get
                {
                    return _CaclType;
                }

                set
                {
                    _CaclType = value;
                }
            }

            public ServiceCommand(string name, string readreq, string writereq, CalcKind type)
            {
                Name = name;
                ReadReq = readreq;
                WriteReq = writereq;
                CaclType = type;
            }
        }

        /// <summary>
        /// Combo box entry. ToString returns Text so the combo shows the API name, and Value holds
        /// the entry's position in the API list.
        /// </summary>
        public class ApiComboItem
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private string _Text;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private object _Value;

            public string Text
            {
                get
                {
                    return _Text;
                }

                set
                {
                    _Text = value;
                }
            }

            public object Value
            {
                get
                {
                    return _Value;
                }
                set
                {
                    _Value = value;
                }
            }

            public override string ToString()
            {
                return Text;
            }

        }

        /// <summary>
        /// Backing object for one list view row. Its four properties are read and written through
        /// the column getters and putters set up in MainForm_Load.
        /// </summary>
        private class ResultRow
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private string _columnid;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private string _columnparameter;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private string _columndata;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private string _columnstatus;

            public string columnid
            {
                get
                {
                    return _columnid;
                }

                set
                {
                    _columnid = value;
                }
            }

            public string columnparameter
            {
                get
                {
                    return _columnparameter;
                }

                set
                {
                    _columnparameter = value;
                }
            }

            public string columndata
            {
                get
                {
                    return _columndata;
                }

                set
                {
                    _columndata = value;
                }
            }
            public string columnstatus
            {
                get
                {
                    return _columnstatus;
                }

                set
                {
                    _columnstatus = value;
                }
            }

            public ResultRow(string num, string param, string data, string results)
            {
                columnid = num;
                columnparameter = param;
                columndata = data;
                columnstatus = results;
            }

        }

        /// <summary>
        /// Delegate signatures used by the UI helpers to re-invoke themselves on the UI thread.
        /// Each one matches the signature of the helper that creates it.
        /// </summary>
        private delegate void AppendStatusHandler(String m_txt);//Log
        private delegate void ClearStatusHandler();
        private delegate void EnableControlsHandler();
        private delegate void DisableControlsHandler();
        private delegate void SetProgressMaxHandler(int m_maximum);//process
        private delegate void SetProgressValueHandler(int m_value);//process
        private delegate void SetColumnStatusHandler(int m_rowIndex, String m_txt);
        private delegate void SetColumnDataHandler(int m_rowIndex, String m_txt);
        private delegate void AutoSizeColumnsHandler();
        private delegate String GetItemSubTextHandler(int m_rowIndex);
        private delegate bool GetItemCheckedHandler(int m_rowIndex);

        /// <summary>
        /// Chooses how DataPrase decodes a reply and how WriteDataProc encodes a value. The pairing
        /// comes only from the command table, whatever the member names suggest.
        /// </summary>
        public enum CalcKind
        {
            AsciiText = 0,
            DateParts = 1,
            Duration = 2,
            Timestamp = 3,
            Percentage = 4,
            ShortValue = 5,
            LongValue = 6,
            BcdValue = 7
        };
    }
}
