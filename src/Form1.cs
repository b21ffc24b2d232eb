/*
 * Runs the main window: the chosen Language table translates every caption, Discover Device
 * gathers printers over UDP and the configured USB ports, and the resulting list drives the other
 * buttons. The work of discover and send is handed to AsyncTemplate.DoWorkAsync with a result
 * callback and an error callback. Each callback returns to the UI thread through BeginInvoke
 * before touching controls. show_printers fills all_printers and discover_data under the same key,
 * row_data[1], and ProfileForm receives both. Each list row carries its Discovery_Data in Tag,
 * which send reads to reach the selected printer with a dialog's result turned into a request by
 * Parser.WriteRequest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace NewDiagTool
{
    /// <summary>
    /// The main window: the interface language, the printers found, and the buttons that open
    /// Printer Configuration and the Calibrate, Dump Text and Select Font dialogs.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// One printer found by Discover Device.
        /// </summary>
        public class Discovery_Data
        {
            /// <summary>
            /// [0] printer name, [1] MAC (a USB printer: its port name), [2] IP, [3] model, [4] version.
            /// </summary>
            public string[] row_data;
            /// <summary>
            /// Parser.SendRequest chooses its path from this value: if it equals
            /// Globol.interface_usb, it uses the serial port named by row_data[1]; anything else
            /// goes over TCP to row_data[2].
            /// </summary>
            public string _interface;
            /// <summary>
            /// A copy of row_data[4], taken when the printer answered discovery.
            /// </summary>
            public string version;
        }

        /// <summary>
        /// Supplies InterfaceStr to discover and the Lang_ tables that
        /// ComboLanguage_SelectedIndexChanged reads by reflection.
        /// </summary>
        internal Language lang = new Language();
        /// <summary>
        /// Column 0 of the chosen language table → column 1.
        /// </summary>
        internal SortedList language_data = new SortedList();
        /// <summary>
        /// Printer key (row_data[1]) → its display text, and the same key → its Discovery_Data.
        /// </summary>
        internal SortedList all_printers = new SortedList();
        /// <summary>
        /// Filled together with all_printers by show_printers, so the two lists hold the same keys
        /// in the same sorted order.
        /// </summary>
        internal SortedList discover_data = new SortedList();
        /// <summary>
        /// One object kept across clicks; DumpTextSetup receives it by ref, and
        /// ButtonDumpText_Click reads DataEnable from it afterwards.
        /// </summary>
        internal Parser._DumpTextArray dump_text = new Parser._DumpTextArray();

        internal ComboBox ComboLanguage;
        internal Label LabelLanguage, LabelStatus;
        internal Button ButtonDiscover, ButtonConfig, ButtonCalibrate, ButtonDumpText, ButtonSelectFont;
        internal ListView ListPrinters;

        public Form1()
        {
            Text = "NewDiagTool";
            ClientSize = new Size(780, 360);
            LabelLanguage = new Label { Location = new Point(8, 11), AutoSize = true };
            ComboLanguage = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 8), Width = 150 };
            foreach (FieldInfo table in typeof(Language).GetFields())
            {
                if (table.Name.StartsWith("Lang_"))
                {
                    // Substring(5) drops the five characters of Lang_, and
                    // ComboLanguage_SelectedIndexChanged adds them back to find the field.
                    ComboLanguage.Items.Add(table.Name.Substring(5));
                }
            }
            ComboLanguage.SelectedIndexChanged += ComboLanguage_SelectedIndexChanged;
            ButtonDiscover = button(0, ButtonDiscover_Click);
            ButtonConfig = button(1, ButtonConfig_Click);
            ButtonCalibrate = button(2, ButtonCalibrate_Click);
            ButtonDumpText = button(3, ButtonDumpText_Click);
            ButtonSelectFont = button(4, ButtonSelectFont_Click);
            ListPrinters = new ListView { View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false,
                Location = new Point(8, 72), Size = new Size(764, 256) };
            // Six columns hold the five row_data parts (name, MAC, IP, model, version) and the
            // interface that show_printers adds.
            for (int i = 0; i < 6; i++)
            {
                ListPrinters.Columns.Add("", 126);
            }
            LabelStatus = new Label { Location = new Point(8, 336), AutoSize = true };
            Controls.AddRange(new Control[] { LabelLanguage, ComboLanguage, ListPrinters, LabelStatus });
            // Shows the wait cursor while AsyncTemplate work runs; the ending hook goes through
            // BeginInvoke so the cursor is changed on the UI thread.
            AsyncTemplate.OnInvokeStarting = () => UseWaitCursor = true;
            AsyncTemplate.OnInvokeEnding = () => BeginInvoke((MethodInvoker)(() => UseWaitCursor = false));
            // This is set last because it fires ComboLanguage_SelectedIndexChanged, which writes
            // the buttons' and columns' texts, so all of them must exist first.
            ComboLanguage.SelectedIndex = 0;
        }

        private Button button(int i, EventHandler click)
        {
            // Buttons sit in one row, 154 pixels apart: i = 4 gives x = 8 + 616 = 624, so its
            // right edge, 624 + 148 = 772, stays inside the 780-wide window.
            Button button = new Button { Location = new Point(8 + i * 154, 38), Size = new Size(148, 26) };
            button.Click += click;
            Controls.Add(button);
            return button;
        }

        private void ComboLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The choice is the field name without Lang_, and its value is a two-column string
            // table. It is read into a new language_data so that no keys of the previous language
            // remain.
            string[,] table = (string[,])typeof(Language).GetField("Lang_" + ComboLanguage.SelectedItem).GetValue(lang);
            language_data = new SortedList();
            for (int i = 0; i < table.GetLength(0); i++)
            {
                // A key repeated in the table keeps the text of its last row.
                language_data[table[i, 0]] = table[i, 1];
            }
            // A key the table lacks gives null, which leaves that caption empty.
            LabelLanguage.Text = (string)language_data["Language"];
            ButtonDiscover.Text = (string)language_data["Discover Device"];
            ButtonConfig.Text = (string)language_data["Printer Configuration"];
            ButtonCalibrate.Text = (string)language_data["Calibrate"];
            ButtonDumpText.Text = (string)language_data["Dump Text"];
            ButtonSelectFont.Text = (string)language_data["Select Font"];
            // These English column names serve as language keys, in the order of row_data followed
            // by the interface.
            string[] columns = { "Printer Name", "MAC Address", "IP Address", "Model Name", "Version", "Interface" };
            for (int i = 0; i < columns.Length; i++)
            {
                ListPrinters.Columns[i].Text = (string)language_data[columns[i]];
            }
        }

        private void ButtonDiscover_Click(object sender, EventArgs e)
        {
            // discover's list goes to show_printers on the UI thread; a failure goes to
            // show_error, which puts its message in the status label.
            AsyncTemplate.DoWorkAsync(discover, found => BeginInvoke((MethodInvoker)(() => show_printers(found))), show_error);
        }

        /// <summary>
        /// Sends DISCOVER to the configured address and collects the answers that come within a
        /// second, then asks each configured USB port; a port with no printer is passed over.
        /// </summary>
        private List<Discovery_Data> discover()
        {
            List<Discovery_Data> found = new List<Discovery_Data>();
            using (UdpClient udp = new UdpClient(0))
            {
                // Each Receive waits up to a second, and a wait that runs out throws
                // SocketException, which ends the loop below. Collecting therefore stops one
                // second after the last answer, not one second after the request.
                udp.Client.ReceiveTimeout = 1000;
                byte[] request = Encoding.ASCII.GetBytes("DISCOVER");
                // The address and port come from appSettings; a port that is not a number makes
                // int.Parse throw before anything is sent.
                udp.Send(request, request.Length, Parser.Setting("DiscoveryAddress"), int.Parse(Parser.Setting("DiscoveryPort")));
                IPEndPoint from = null;
                try
                {
                    while (true)
                    {
                        string[] row = Parser.ParseDiscovery(Encoding.GetEncoding("BIG5").GetString(udp.Receive(ref from)));
                        // Answers are decoded as BIG5 and split on Globol.data_separ. A network
                        // printer's _interface is InterfaceStr[3], so SendRequest picks TCP for it
                        // unless that text equals Globol.interface_usb.
                        found.Add(new Discovery_Data { row_data = row, _interface = lang.InterfaceStr[3], version = row[4] });
                    }
                }
                catch (SocketException)
                {
                }
            }
            // UsbPorts is a comma-separated list; each port is asked in turn over the serial line.
            foreach (string port in Parser.Setting("UsbPorts").Split(','))
            {
                // row_data starts as {port, port} because SendRequest opens the port named by
                // row_data[1].
                Discovery_Data dd = new Discovery_Data { row_data = new string[] { port, port }, _interface = Globol.interface_usb };
                try
                {
                    // If a port cannot be opened, written or read, SendRequest throws IOException,
                    // and the catch below passes over that port. Other exception types leave
                    // discover.
                    dd.row_data = Parser.ParseDiscovery(Parser.SendRequest(dd, Parser.WriteRequest("DISCOVER", null, null)));
                    // The answer's MAC is replaced by the port name, which becomes the printer's
                    // key and is what SendRequest opens later.
                    dd.row_data[1] = port;
                    dd.version = dd.row_data[4];
                    found.Add(dd);
                }
                catch (IOException)
                {
                }
            }
            return found;
        }

        private void show_printers(List<Discovery_Data> found)
        {
            // Each discovery replaces the earlier lists entirely.
            all_printers.Clear();
            discover_data.Clear();
            ListPrinters.Items.Clear();
            foreach (Discovery_Data dd in found)
            {
                all_printers[dd.row_data[1]] = dd.row_data[0] + " (" + (dd._interface.Equals(Globol.interface_usb) ? dd.row_data[1] : dd.row_data[2]) + ")";
                discover_data[dd.row_data[1]] = dd;
                // The subitems are the row_data values, and the interface follows as the sixth
                // column.
                ListViewItem item = new ListViewItem(dd.row_data);
                item.SubItems.Add(dd._interface);
                // send reads the Discovery_Data back from Tag.
                item.Tag = dd;
                ListPrinters.Items.Add(item);
            }
            LabelStatus.Text = "";
        }

        private void show_error(Exception e)
        {
            // Goes through BeginInvoke so the label is changed on the UI thread.
            BeginInvoke((MethodInvoker)(() => LabelStatus.Text = e.Message));
        }

        private void ButtonConfig_Click(object sender, EventArgs e)
        {
            // ProfileForm lists the all_printers entries after Globol.str_all; with no printers it
            // would offer only that entry.
            if (all_printers.Count == 0)
            {
                MessageBox.Show("No printer is listed: Discover Device first.", (string)language_data["Printer Configuration"]);
                return;
            }
            new ProfileForm(language_data, all_printers, discover_data).ShowDialog(this);
        }

        private void ButtonCalibrate_Click(object sender, EventArgs e)
        {
            SensorCalibrate dialog = new SensorCalibrate(language_data);
            dialog.ShowDialog(this);
            if (dialog.SensorCalib.Enable)
            {
                // WriteRequest sends the result's numeric fields and skips Enable; e.g. PaperSize
                // 12.5 goes out as "PaperSize=12.5" in invariant culture.
                send("CALIBRATE", dialog.SensorCalib);
            }
        }

        private void ButtonDumpText_Click(object sender, EventArgs e)
        {
            new DumpTextSetup(language_data, ref dump_text).ShowDialog(this);
            if (dump_text.DataEnable)
            {
                // WriteRequest skips DataEnable, and skips FileName too while it is null.
                send("DUMPTEXT", dump_text);
            }
        }

        private void ButtonSelectFont_Click(object sender, EventArgs e)
        {
            SelectFont dialog = new SelectFont(language_data);
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                // Only shows the chosen fileName in the status line; nothing is sent to a printer.
                LabelStatus.Text = dialog.fileName;
            }
        }

        /// <summary>
        /// Sends a dialog's result to the printer selected in the list.
        /// </summary>
        private void send(string command, object data)
        {
            // send needs a row chosen in the list; MultiSelect is off, so there is at most one.
            if (ListPrinters.SelectedItems.Count == 0)
            {
                LabelStatus.Text = "No printer is selected.";
                return;
            }
            // Read on the UI thread before the work starts, so changing the selection meanwhile
            // does not change the target.
            Discovery_Data dd = (Discovery_Data)ListPrinters.SelectedItems[0].Tag;
            // The request is built and sent by the background work. On success only the command
            // and the printer's name are shown; the answer text is not used.
            AsyncTemplate.DoWorkAsync(() => Parser.SendRequest(dd, Parser.WriteRequest(command, data, null)),
                answer => BeginInvoke((MethodInvoker)(() => LabelStatus.Text = command + ": " + dd.row_data[0])), show_error);
        }
    }
}
