/*
 * Builds the Printer Configuration window from the layout table, one tab page per page name, and
 * reads or writes printers' settings on worker threads. ButtonRead_Click starts one
 * t_ReadPrinterConfig thread per printer, each with its own ManualResetEvent, and hands the list
 * of events to t_processButton. Tab switching stays blocked through b_tab_cant_switch meanwhile.
 * The read threads fill controls only inside Invoke, through helpers that find control names on
 * the page tab_sel names, and the last config read is kept on ButtonUI_Printer_G.Tag.
 * t_SavePrinterConfig sends one printer a SETCONFIG for the G or W group and signals its event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace NewDiagTool
{
    /// <summary>
    /// Printer Configuration: the window's fields, its layout (built from one table), reading the
    /// printers and sending their settings.
    /// </summary>
    public partial class ProfileForm : Form
    {
        private delegate void myUICallBack_1(object o);

        private System.ComponentModel.IContainer components = null;
        private Language lang = new Language();
        private SortedList language_data;
        private SortedList all_printers;
        private SortedList discover_data;
        /// <summary>
        /// Holds the event of the last thread started by ButtonRead_Click; each thread gets its own
        /// event through thread_data.
        /// </summary>
        private ManualResetEvent mre;
        private SortedList tab_have_sel = new SortedList();
        /// <summary>
        /// The page that tab_control looks in; the Selected handler keeps it equal to the page on
        /// screen.
        /// </summary>
        private string tab_sel;
        /// <summary>
        /// While this is true, the Selecting handler cancels every tab switch, so tab_sel cannot
        /// change under running reads.
        /// </summary>
        private bool b_tab_cant_switch = false;
        private Color changed_color = Color.Yellow;
        private Color system_font_color = SystemColors.Window;
        private bool _kcodes_mac_has_00 = false;
        private bool b_save_param_mode = false;
        private bool _have_wifi_advanced_permission = false;

        // Tab page names; each page's text is the language text of its name.
        private string str_tab_basic = "Basic", str_tab_advanced = "Advanced", str_tab_z = "Z", str_tab_d = "D",
            str_tab_rs232 = "RS232", str_tab_wifi = "Wi-Fi", str_tab_ethernet = "Ethernet", str_tab_bluetooth = "Bluetooth",
            str_tab_info = "Information", str_tab_battery = "Battery", str_tab_param = "Param", str_tab_baddot = "TPH care warning";
        // The settings groups ButtonUI_Printer_G and ButtonUI_Printer_W apply: general and wireless.
        private string str_tab_G = "G", str_tab_W = "W";

        private TabControl tabControl1;
        private ComboBox ComboPrinter;
        private Button ButtonRead, ButtonConfigSet, ButtonUI_Printer_G, ButtonUI_Printer_W;
        /// <summary>
        /// label32 and the controls after it are looked up by name once the layout is built.
        /// </summary>
        private Label label32;
        private Button ButtonSetIP, ButtonSetRaw, ButtonSetPrinterName, ButtonResetC, ButtonResetM, ScanBT, btnSetToModule;
        private Button ButtonConditionPlusOne, ButtonGetTphBadDotInfo, ButtonSelftestPattern;
        private RadioButton rgBTDevType1, rgBTDevType2;
        private TextBox EditWiFiSSID;
        private ComboBox ComboBoxBadDotScan;

        /// <summary>
        /// tab page | control name (a leading + puts it beside the row above) | language key of its
        /// label or text | kind: a text box (empty), button, radio, label, a..b (a combo box of
        /// plain numbers), =List (of a Language list), or language keys joined by commas.
        /// </summary>
        private static readonly string[] layout =
        {
            "Basic|EditSpeed|Speed|", "Basic|ComboBoxDensity|Density|0..15", "Basic|+EditDensityBase||",
            "Basic|EditWidth|Paper Width|", "Basic|EditHeight|Paper Height|",
            "Basic|ComboBoxMediaSensor|Media Sensor|GAP,Black Mark,Continuous", "Basic|EditGapSize|Gap|",
            "Basic|EditGapOffset|Gap Offset|", "Basic|ComboBoxPrintOut|Post-Print Action|OFF,TEAR,PEEL,CUTTER,REWINDER",
            "Basic|EditCutterPiece|Cut Piece|", "Basic|ComboBoxCodePage|Code Page|=CodePageNameTable",
            "Basic|EditMaximumLength|Maximum Length|", "Basic|EditReferenceX|Reference|", "Basic|+EditReferenceY||",
            "Basic|ComboBoxDirection|Direction|0..1", "Basic|+ComboBoxMirror||0..1", "Basic|EditOffset|Offset|",
            "Basic|+EditOffsetBase||", "Basic|EditShiftX|Shift X|", "Basic|+EditShiftXBase||", "Basic|EditShiftY|Shift Y|",
            "Basic|+EditShiftYBase||",
            "Advanced|EditGapInten|Gap Inten.|", "Advanced|EditBlineInten|Black mark Inten.|",
            "Advanced|EditContinuousInten|Continuous Inten.|", "Advanced|ComboBoxThreshold|Threshold Detection|FIXED,AUTO",
            "Advanced|ComboBoxCountryCode|Country Code|=CountryNameTable", "Advanced|ComboBoxHead|Head-up Sensor|OFF,ON",
            "Advanced|ComboBoxReprint|Reprint After Error|OFF,ON", "Advanced|ComboBoxRibbon|Ribbon|OFF,ON",
            "Advanced|ComboBoxRibbonSensor|Ribbon Sensor|OFF,ON", "Advanced|ComboBoxRibbonEncoder|Ribbon Encoder Err.|OFF,ON",
            "Advanced|ComboPrintQuality|Print Quality|=PrintQuality", "Advanced|EditStandByTime|Standby Time|",
            "Advanced|EditSleepTime|Sleep Time|",
            "Z|EditDarknessZ|Darkness|", "Z|EditPrintSpeedZ|Print Speed|", "Z|EditTearOffZ|Tear Off|",
            "Z|ComboBoxPrintModeZ|Print Mode|1..5", "Z|EditPrintWidthZ|Print Width|", "Z|EditControlPrefixZ|Control Prefix|",
            "Z|EditFormatPrefixZ|Format Prefix|", "Z|EditDelimiterCharZ|Delimiter Char|",
            "Z|ComboBoxMediaPowerUpZ|Media Power Up|Feed,Calibration,Length,No Motion",
            "Z|ComboBoxHeadCloseZ|Head Close|Feed,Calibration,Length,No Motion", "Z|EditLabelTopZ|Label Top|",
            "Z|EditLeftPositionZ|Left Position|",
            "D|EditHeatD|Heat|", "D|EditPrintSpeedD|Print Speed|", "D|EditLabelWidthD|Label Width|",
            "D|ComboBoxPresentSensorD|Present Sensor|1..2", "D|ComboBoxCutterEquippedD|Cutter Equipped|1..2",
            "D|ComboBoxControlCodesD|Control Codes|Standard,Alternate,Alternate-2", "D|EditColumnOffsetD|Column Offset|",
            "D|EditRowOffsetD|Row Offset|",
            "RS232|ComboBoxBaudrate|Baud Rate|=BaudrateStr", "RS232|ComboBoxDatabit|Data Bits|=DataBitsTable",
            "RS232|ComboBoxParity|Parity|=ParityTable", "RS232|ComboBoxStopBit|Stop Bit(s)|=StopBitTable",
            "Wi-Fi|EditWiFiSSID|SSID|", "Wi-Fi|EditFreqSel|Frequency selection|0..2", "Wi-Fi|EditReJoin|Re-Join|",
            "Wi-Fi|EditCmdPort|Command Port|", "Wi-Fi|EditRawWifi|RAW Port|", "Wi-Fi|EditWifiTrig|Trigger/Delta|",
            "Wi-Fi|+EditWifiDelta||", "Wi-Fi|ComboBoxWiFiEncryption|Encryption|=WiFiEncryptionStr", "Wi-Fi|EditWiFiKey|Key|",
            "Wi-Fi|cbxWiFiEapType|EAP Type|1..5", "Wi-Fi|edtWiFiSrvCerPath|CA Certificate|", "Wi-Fi|+ButtonBrowse1|Browse|button",
            "Wi-Fi|edtWiFiClientCerPath|Client Certificate|", "Wi-Fi|+ButtonBrowse2|Browse|button",
            "Wi-Fi|edtWiFiPrivKeyPath|Private Key|", "Wi-Fi|+ButtonBrowse3|Browse|button",
            "Wi-Fi|edtWiFiPACPath|EAP-FAST PAC|", "Wi-Fi|+ButtonBrowse4|Browse|button", "Wi-Fi|edtWiFiUsername|Username|",
            "Wi-Fi|edtWiFiPasswd|Password|", "Wi-Fi|edtWiFiMac|MAC Address|", "Wi-Fi|Edit1Printname|Printer Name|",
            "Wi-Fi|edtWiFiVer|Wi-Fi Version|", "Wi-Fi|ComboBoxWiFiDHCP|DHCP|OFF,ON", "Wi-Fi|EditWiFiIP|IP Address|",
            "Wi-Fi|EditWiFiMask|Subnet Mask|", "Wi-Fi|EditWiFiGateway|Gateway|", "Wi-Fi|EditWiFiDNS0|DNS|",
            "Wi-Fi|+EditWiFiDNS1||", "Wi-Fi|ButtonScanAPInt|Scan AP|button",
            "Wi-Fi|ButtonWifiAdvanced|Wi-Fi advanced modifier|button", "Wi-Fi|label32|MAC Address|label",
            "Ethernet|ButtonSetIP|Set IP|button", "Ethernet|ButtonSetRaw|Set RAW Port|button",
            "Ethernet|ButtonSetPrinterName|Set Printer Name|button",
            "Bluetooth|rgBTDevType1|Built-in module|radio", "Bluetooth|rgBTDevType2|External module|radio",
            "Bluetooth|ScanBT|Scan Bluetooth device|button", "Bluetooth|btnSetToModule|Set the printer to Bluetooth Master|button",
            "Information|ButtonResetC|Cutting Counter|button", "Information|ButtonResetM|Mileage (Km)|button",
            "TPH care warning|ComboBoxBadDotScan|TPH Care Auto Protection:|OFF,ON",
            "TPH care warning|ButtonConditionPlusOne|Condition|button",
            "TPH care warning|ButtonGetTphBadDotInfo|Get TPH care profile|button",
            "TPH care warning|ButtonSelftestPattern|TPH Test Page|button",
        };

        /// <summary>
        /// all_printers maps each printer's key to its display text, discover_data the same key to
        /// its Form1.Discovery_Data.
        /// </summary>
        public ProfileForm(SortedList language_data, SortedList all_printers, SortedList discover_data)
        {
            this.language_data = language_data;
            this.all_printers = all_printers;
            this.discover_data = discover_data;
            // InitializeComponent reads all_printers, so the three lists must be stored before it
            // runs.
            InitializeComponent();
            // Basic is the first page in layout, so this matches the page shown on opening.
            tab_sel = str_tab_basic;
        }

        private string text(string key)
        {
            // Falls back to the key itself, so a missing translation shows the key text.
            return language_data.ContainsKey(key) ? language_data[key].ToString() : key;
        }

        /// <summary>
        /// Each layout line adds one control to its page. A page is created at its first line,
        /// where the row count restarts, so each page's lines must stay together. A text or combo
        /// box gets a label at x 8 and sits at x 158, 120 wide; a button, radio or label spans 300
        /// with its own text. Fifteen rows fill a column, then x moves 360: Basic's EditShiftY is
        /// row 15, so its label lands at (368, 10). A "+" control takes no row: EditDensityBase
        /// goes to x 284, y 34, beside ComboBoxDensity.
        /// </summary>
        private void InitializeComponent()
        {
            Text = text("Printer Configuration");
            ClientSize = new Size(760, 500);
            tabControl1 = new TabControl { Name = "tabControl1", Location = new Point(8, 40), Size = new Size(744, 452) };
            Control last = null;
            int row = 0;
            foreach (string line in layout)
            {
                string[] part = line.Split('|');
                TabPage page = tabControl1.TabPages[part[0]];
                if (page == null)
                {
                    page = new TabPage(text(part[0])) { Name = part[0] };
                    tabControl1.TabPages.Add(page);
                    row = 0;
                }
                Control control = part[3] == "" ? new TextBox() : part[3] == "button" ? new Button() :
                    part[3] == "radio" ? new RadioButton() : part[3] == "label" ? (Control)new Label() : combo(part[3]);
                control.Name = part[1].TrimStart('+');
                if (part[1].StartsWith("+"))
                {
                    control.SetBounds(last.Right + 6, last.Top, 70, 22);
                }
                else if (control is TextBox || control is ComboBox)
                {
                    page.Controls.Add(new Label { Text = text(part[2]), Location = new Point(8 + row / 15 * 360, 10 + row % 15 * 26), AutoSize = true });
                    control.SetBounds(158 + row / 15 * 360, 8 + row % 15 * 26, 120, 22);
                    row++;
                }
                else
                {
                    control.SetBounds(8 + row / 15 * 360, 8 + row % 15 * 26, 300, 22);
                    row++;
                }
                if (!(control is TextBox || control is ComboBox))
                {
                    control.Text = text(part[2]);
                }
                page.Controls.Add(control);
                last = control;
            }
            tabControl1.Selecting += (sender, e) => e.Cancel = b_tab_cant_switch;
            tabControl1.Selected += (sender, e) => tab_sel = e.TabPage.Name;

            ComboPrinter = new ComboBox { Name = "ComboPrinter", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(8, 8), Width = 250 };
            ComboPrinter.Items.Add(Globol.str_all);
            foreach (DictionaryEntry printer in all_printers)
            {
                ComboPrinter.Items.Add(printer.Value);
            }
            ComboPrinter.SelectedIndex = 0;
            ButtonRead = new Button { Name = "ButtonRead", Text = text("Get"), Location = new Point(266, 7), Width = 100 };
            ButtonConfigSet = new Button { Name = "ButtonConfigSet", Text = text("Set"), Location = new Point(372, 7), Width = 100 };
            ButtonUI_Printer_G = new Button { Name = "ButtonUI_Printer_G", Text = text("Set") + " G", Location = new Point(478, 7), Width = 100 };
            ButtonUI_Printer_W = new Button { Name = "ButtonUI_Printer_W", Text = text("Set") + " W", Location = new Point(584, 7), Width = 100 };
            ButtonRead.Click += ButtonRead_Click;
            ButtonUI_Printer_G.Click += ButtonUI_Printer_Click;
            ButtonUI_Printer_W.Click += ButtonUI_Printer_Click;
            Controls.AddRange(new Control[] { tabControl1, ComboPrinter, ButtonRead, ButtonConfigSet, ButtonUI_Printer_G, ButtonUI_Printer_W });

            label32 = (Label)named("label32");
            label32.Visible = false;
            ButtonSetIP = (Button)named("ButtonSetIP");
            ButtonSetRaw = (Button)named("ButtonSetRaw");
            ButtonSetPrinterName = (Button)named("ButtonSetPrinterName");
            ButtonResetC = (Button)named("ButtonResetC");
            ButtonResetM = (Button)named("ButtonResetM");
            ScanBT = (Button)named("ScanBT");
            btnSetToModule = (Button)named("btnSetToModule");
            ButtonConditionPlusOne = (Button)named("ButtonConditionPlusOne");
            ButtonGetTphBadDotInfo = (Button)named("ButtonGetTphBadDotInfo");
            ButtonSelftestPattern = (Button)named("ButtonSelftestPattern");
            rgBTDevType1 = (RadioButton)named("rgBTDevType1");
            rgBTDevType2 = (RadioButton)named("rgBTDevType2");
            EditWiFiSSID = (TextBox)named("EditWiFiSSID");
            ComboBoxBadDotScan = (ComboBox)named("ComboBoxBadDotScan");
            ((ComboBox)named("ComboBoxWiFiEncryption")).SelectedIndexChanged += ComboBoxWiFiEncryption_SelectedIndexChanged;
        }

        /// <summary>
        /// "=Name" loads the string array that Language keeps in the field Name; a kind without
        /// ".." or "=" is a comma list of language keys, shown translated.
        /// </summary>
        private ComboBox combo(string kind)
        {
            ComboBox combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            if (kind.Contains(".."))
            {
                // The first number ends at the first "." and the last begins after the last ".".
                // For "1..5", index 0 shows "1", so the value process_data receives is an index,
                // not the number shown.
                for (int i = int.Parse(kind.Substring(0, kind.IndexOf('.'))); i <= int.Parse(kind.Substring(kind.LastIndexOf('.') + 1)); i++)
                {
                    combo.Items.Add(i.ToString());
                }
            }
            else if (kind.StartsWith("="))
            {
                combo.Items.AddRange((string[])typeof(Language).GetField(kind.Substring(1)).GetValue(lang));
            }
            else
            {
                foreach (string key in kind.Split(','))
                {
                    combo.Items.Add(text(key));
                }
            }
            return combo;
        }

        private Control named(string name)
        {
            // Searches every page; a name absent from layout makes [0] throw
            // IndexOutOfRangeException, so each lookup in InitializeComponent must name a layout
            // control.
            return tabControl1.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// The control of that name on the tab page tab_sel names.
        /// </summary>
        private Control tab_control(string name)
        {
            // Only the page tab_sel names is searched, and the indexer gives null for a name not
            // on it. The process_* helpers then fail on that null, so callers must name controls
            // on that page.
            return tabControl1.TabPages[tab_sel].Controls[name];
        }

        /// <summary>
        /// A combo box takes the value as its SelectedIndex (-1, or an entry it lacks, clears it); a
        /// text box shows the value, or of "mac" + Globol.data_separ + n only n.
        /// </summary>
        private void process_data(string name, string value)
        {
            Control control = tab_control(name);
            if (control is ComboBox)
            {
                // Convert.ToInt32 turns a null value into 0; text that is not an integer throws
                // FormatException.
                int index = Convert.ToInt32(value);
                ((ComboBox)control).SelectedIndex = index < ((ComboBox)control).Items.Count ? index : -1;
            }
            else
            {
                // IndexOf gives -1 when there is no separator, so Substring(0) keeps the whole
                // value: "mac" + tab + "A1" shows "A1", "12" shows "12", and null leaves the box
                // empty.
                control.Text = value?.Substring(value.IndexOf(Globol.data_separ) + 1);
            }
        }

        private void process_control_visible(string name, bool visible)
        {
            tab_control(name).Visible = visible;
        }

        private void process_control_enabled(string name, bool enabled)
        {
            tab_control(name).Enabled = enabled;
        }

        /// <summary>
        /// Removes the combo box entry of that value (values count from 1), if it is still there.
        /// </summary>
        private void process_remove_combobox_data(string name, int value)
        {
            ComboBox combo = (ComboBox)tab_control(name);
            // value is 1-based: value 3 on a five-entry combo removes index 2. A value above the
            // count removes nothing, and value 0 would ask for RemoveAt(-1), which throws.
            if (combo.Items.Count >= value)
            {
                combo.Items.RemoveAt(value - 1);
            }
        }

        /// <summary>
        /// WEP and WPA personal take a key; WPA2-Enterprise takes the EAP fields.
        /// </summary>
        private void ComboBoxWiFiEncryption_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Looks on the Wi-Fi page directly, not through tab_sel, so it works whichever page is
            // shown.
            Control.ControlCollection wifi = tabControl1.TabPages[str_tab_wifi].Controls;
            int encryption = ((ComboBox)wifi["ComboBoxWiFiEncryption"]).SelectedIndex;
            // Index -1 (nothing chosen) disables the key and every EAP control; 0 to 4 enable only
            // the key; 5 enables only the EAP controls; any higher index disables both.
            wifi["EditWiFiKey"].Enabled = encryption >= 0 && encryption < 5;
            foreach (string name in new string[] { "cbxWiFiEapType", "edtWiFiSrvCerPath", "ButtonBrowse1", "edtWiFiClientCerPath",
                "ButtonBrowse2", "edtWiFiPrivKeyPath", "ButtonBrowse3", "edtWiFiPACPath", "ButtonBrowse4", "edtWiFiUsername", "edtWiFiPasswd" })
            {
                wifi[name].Enabled = encryption == 5;
            }
        }

        /// <summary>
        /// Reads the selected printer, or every printer when Globol.str_all is chosen, each on its
        /// own thread; t_processButton gives the buttons back when all are done.
        /// </summary>
        private void ButtonRead_Click(object sender, EventArgs e)
        {
            // Set before the threads start, so no tab switch can change tab_sel while they fill
            // controls.
            b_tab_cant_switch = true;
            ButtonRead.Enabled = ButtonConfigSet.Enabled = ComboPrinter.Enabled = false;
            List<ManualResetEvent> list_of_events = new List<ManualResetEvent>();
            // Entry 0 of ComboPrinter is Globol.str_all, and entry n is the printer at sorted
            // index n - 1, because ComboPrinter and GetKey both follow all_printers' sorted key
            // order.
            IList keys = ComboPrinter.SelectedIndex == 0 ? all_printers.GetKeyList() : new object[] { all_printers.GetKey(ComboPrinter.SelectedIndex - 1) };
            foreach (object key in keys)
            {
                // A fresh unsignalled event for each printer; its thread sets it when done, on
                // success or failure.
                mre = new ManualResetEvent(false);
                list_of_events.Add(mre);
                SortedList thread_data = new SortedList();
                thread_data.Add("event", mre);
                // discover_data uses the same keys as all_printers.
                thread_data.Add("printer", discover_data[key]);
                // One plain thread per printer, so printers are read in parallel and the UI thread
                // stays free.
                new Thread(new ParameterizedThreadStart(t_ReadPrinterConfig)).Start(thread_data);
            }
            SortedList val_list = new SortedList();
            val_list.Add("manualEvents", list_of_events);
            val_list.Add("reset_color", false);
            // Started after all read threads, with the full list of their events.
            new Thread(new ParameterizedThreadStart(t_processButton)).Start(val_list);
        }

        /// <summary>
        /// Puts the printer's settings into the tabs and keeps them on ButtonUI_Printer_G.Tag for
        /// ButtonUI_Printer_Click, then sets the printer's event.
        /// </summary>
        private void t_ReadPrinterConfig(object o)
        {
            SortedList thread_data = (SortedList)o;
            Form1.Discovery_Data dd = (Form1.Discovery_Data)thread_data["printer"];
            string error = null;
            try
            {
                // The network or serial exchange runs on this thread; only the UI updates below go
                // through Invoke.
                Parser._PrinterConfig config = Parser.ParsePrinterConfig(Parser.SendRequest(dd, Parser.WriteRequest("GETCONFIG", null, null)));
                // Invoke blocks until the UI thread has run the block, so the event is set only
                // after the controls are filled.
                Invoke((MethodInvoker)delegate
                {
                    put_param_into_textbox(config, dd.row_data[1]);
                    // Brings tab_sel back to the page on screen after put_param_into_textbox,
                    // since tab_control finds names through it.
                    tab_sel = tabControl1.SelectedTab.Name;
                    // With several printers each read overwrites Tag, so it holds the config of
                    // the last printer to finish.
                    ButtonUI_Printer_G.Tag = config;
                });
            }
            catch (Exception ex)
            {
                // GetBaseException gives the innermost exception's message.
                error = ex.GetBaseException().Message;
            }
            ((ManualResetEvent)thread_data["event"]).Set();
            // The event was set already, so the waiting side goes on while this message box is
            // open.
            if (error != null)
            {
                MessageBox.Show(dd.row_data[0] + ": " + error);
            }
        }

        /// <summary>
        /// Sends the general (str_tab_G) or wireless (str_tab_W) settings of the config to one
        /// printer, then sets its event. It does not touch the UI thread, which waits for it.
        /// </summary>
        private void t_SavePrinterConfig(object o)
        {
            SortedList thread_data = (SortedList)o;
            string error = null;
            try
            {
                // "mac" is the printer's key in discover_data, and "tab" picks the group, so
                // WriteRequest sends only that group's reported settings of "config".
                Parser.SendRequest((Form1.Discovery_Data)discover_data[thread_data["mac"]],
                    Parser.WriteRequest("SETCONFIG", thread_data["config"], (string)thread_data["tab"]));
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            ((ManualResetEvent)thread_data["event"]).Set();
            if (error != null)
            {
                // The message names the printer by its key, whereas the read path uses the printer
                // name.
                MessageBox.Show(thread_data["mac"] + ": " + error);
            }
        }
    }
}
