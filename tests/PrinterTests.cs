/*
 * Runs the program against Printers.exe, started under mono by the StandInPrinters fixture, which
 * records every line the process prints. Through IClassFixture, xUnit builds one fixture for all
 * tests of PrinterTests and disposes it after them, so the printers keep, for the whole class, any
 * settings a SETCONFIG changed. For that reason one test's writes are seen by the tests after it.
 * Tests discover the printers through Form1 and then drive ProfileForm, the calibration and
 * dump-text dialogs, RS232Comm and Parser. They check either the program's state or the "<name> <-
 * request" lines the process logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace NewDiagTool.Tests
{
    /// <summary>
    /// The printer stand-in of stubs/printers, run in the test's directory, with what it received.
    /// </summary>
    public sealed class StandInPrinters : IDisposable
    {
        readonly Process process;
        /// <summary>
        /// Output lines arrive on the process's reader thread while Count runs on the test's
        /// thread, so both take the lock on this list.
        /// </summary>
        readonly List<string> received = new List<string>();

        public StandInPrinters()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar;
            process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", "\"" + dir + "Printers.exe\" \"" + dir + "NewDiagTool.exe.config\" \"" + dir + "printers.txt\"")
                {
                    UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Environment.CurrentDirectory
                }
            };
            // An end of output gives null, which is stored as an empty line so Count never meets
            // null.
            process.OutputDataReceived += (sender, e) => { lock (received) received.Add(e.Data ?? ""); };
            process.Start();
            process.BeginOutputReadLine();
            // Both lines are needed. "printers ready" is printed after the network listeners
            // start, but the USB printer's line comes from its own thread and may come later.
            Ui.Until(() => Count("printers ready") == 1 && Count("Label-USB on COM7") == 1);
        }

        public int Count(string text)
        {
            lock (received)
            {
                // Matches substrings, so a test can count a whole request line to check its exact
                // fields, or a single word such as "DUMPTEXT" to count every request of that kind.
                return received.Count(line => line.Contains(text));
            }
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    public class PrinterTests : IClassFixture<StandInPrinters>
    {
        readonly StandInPrinters printers;

        public PrinterTests(StandInPrinters printers)
        {
            this.printers = printers;
        }

        /// <summary>
        /// Three entries means both network printers and the USB printer answered. The caller owns
        /// the returned form and disposes it.
        /// </summary>
        static Form1 Discovered()
        {
            Form1 form = new Form1();
            form.Show();
            form.ButtonDiscover.PerformClick();
            Ui.Until(() => form.ListPrinters.Items.Count == 3);
            return form;
        }

        static Parser._PrinterConfig Config(Form1 form, string key)
        {
            // Reads the printer's current settings with a raw GETCONFIG, bypassing the forms, so a
            // test can see what an apply actually wrote.
            return Parser.ParsePrinterConfig(Parser.SendRequest((Form1.Discovery_Data)form.discover_data[key], "GETCONFIG\nEND\n"));
        }

        [Fact]
        public void Discovery_lists_the_network_and_USB_printers()
        {
            using (Form1 form = Discovered())
            {
                // discover_data is keyed by MAC for network printers and by port name (COM7) for
                // the USB one. row_data holds the fields in the order Printers.exe sends them:
                // name, MAC, address, model and version. The non-ASCII name is expected to come
                // through whole from BIG5.
                Form1.Discovery_Data dd = (Form1.Discovery_Data)form.discover_data["00:1B:82:00:00:02"];
                Assert.Equal(new[] { "廠房 Label-2", "00:1B:82:00:00:02", "127.0.0.2", "TX300", "V1.10" }, dd.row_data);
                Assert.Equal("V1.10", dd.version);
                Form1.Discovery_Data usb = (Form1.Discovery_Data)form.discover_data["COM7"];
                Assert.Equal("倉庫 Label-USB", usb.row_data[0]);
                Assert.Equal(Globol.interface_usb, usb._interface);
                Assert.Equal("Label-1 (127.0.0.1)", form.all_printers["00:1B:82:00:00:01"]);
            }
        }

        [Fact]
        public void Read_fills_the_tabs_and_apply_copies_general_then_wireless_settings_to_all()
        {
            using (Form1 main = Discovered())
            {
                ProfileForm form = new ProfileForm(main.language_data, main.all_printers, main.discover_data);
                form.Show();
                ComboBox printer = Ui.Find<ComboBox>(form, "ComboPrinter");
                Button read = Ui.Find<Button>(form, "ButtonRead");
                // The printer box lists the "name (address)" texts of all_printers, as checked in
                // the discovery test.
                printer.SelectedItem = "Label-1 (127.0.0.1)";
                read.PerformClick();
                Ui.Until(() => read.Enabled && Ui.Find<Button>(form, "ButtonUI_Printer_G").Tag != null);
                Assert.Equal("4", Ui.Find<TextBox>(form, "EditSpeed").Text);
                Assert.Equal(4, Ui.Find<ComboBox>(form, "ComboBoxPrintOut").SelectedIndex);
                Assert.Equal(1, Ui.Find<ComboBox>(form, "ComboPrintQuality").SelectedIndex);
                Assert.Equal("~", Ui.Find<TextBox>(form, "EditControlPrefixZ").Text);
                Assert.Equal("3.00", Ui.Find<TextBox>(form, "EditPrintSpeedD").Text);
                Assert.Equal(3, Ui.Find<ComboBox>(form, "ComboBoxBaudrate").SelectedIndex);
                Assert.Equal("Office", Ui.Find<TextBox>(form, "EditWiFiSSID").Text);
                Assert.Equal(4, Ui.Find<ComboBox>(form, "ComboBoxWiFiEncryption").SelectedIndex);

                // Choosing Globol.str_all applies to every printer, the USB one included. Each
                // registered handler closes the message box that the apply shows.
                printer.SelectedItem = Globol.str_all;
                Ui.WhenShown(f => f.GetType().Name.Contains("MessageBox"), f => f.Close());
                Ui.Find<Button>(form, "ButtonUI_Printer_G").PerformClick();
                // The general apply is expected to copy Speed and PrintQuality but leave the
                // second printer's own non-ASCII SSID alone.
                Parser._PrinterConfig second = Config(main, "00:1B:82:00:00:02");
                Assert.Equal(4, second.Speed);
                Assert.Equal("STANDARD", second.PrintQuality);
                Assert.Equal("廠房", second.WiFiSSID);
                // Writing the second printer's W fields back to it, then reading them again,
                // checks that the non-ASCII SSID survives WriteRequest and BIG5 unchanged.
                Parser.SendRequest((Form1.Discovery_Data)main.discover_data["00:1B:82:00:00:02"], Parser.WriteRequest("SETCONFIG", second, "W"));
                Assert.Equal("廠房", Config(main, "00:1B:82:00:00:02").WiFiSSID);
                // The USB printer on COM7 also got Speed 4, so "all" reaches it as well. Later
                // tests run against these changed settings.
                Assert.Equal(4, Config(main, "COM7").Speed);

                Ui.WhenShown(f => f.GetType().Name.Contains("MessageBox"), f => f.Close());
                // The wireless apply is expected to copy the SSID and encryption and leave the
                // general settings (Speed 4) as they are. The form is expected to close
                // afterwards.
                Ui.Find<Button>(form, "ButtonUI_Printer_W").PerformClick();
                second = Config(main, "00:1B:82:00:00:02");
                Assert.Equal("Office", second.WiFiSSID);
                Assert.Equal(5, second.WiFiEncryption);
                Assert.Equal("00:1B:82:00:10:02", second.WiFiMacAddr);
                Assert.Equal(4, second.Speed);
                Assert.False(form.Visible);
            }
        }

        [Fact]
        public void Calibrate_sends_what_the_dialog_returned()
        {
            using (Form1 form = Discovered())
            {
                // Item 1 is Label-2, as the logged request shows. The first media type radio gives
                // MediaType=0, height 50 goes to PaperSize and gap 2 to GapBmSize, and the other
                // fields stay 0.
                form.ListPrinters.Items[1].Selected = true;
                Ui.WhenShown(f => f is SensorCalibrate, dialog =>
                {
                    Ui.Find<RadioButton>(dialog, "RadioGroupMediaType1").PerformClick();
                    Ui.Find<TextBox>(dialog, "EditHeight").Text = "50";
                    Ui.Find<TextBox>(dialog, "EditGap").Text = "2";
                    Ui.Find<Button>(dialog, "ButtonCalib").PerformClick();
                });
                form.ButtonCalibrate.PerformClick();
                Ui.Until(() => printers.Count("Label-2 <- CALIBRATE MediaType=0 CalibType=0 Reference=0 Intension=0 PaperSize=50 GapBmSize=2") == 1);
            }
        }

        [Fact]
        public void Dump_text_sends_an_accepted_choice_and_nothing_when_cancelled()
        {
            using (Form1 form = Discovered())
            {
                // Item 2 is the USB printer. The OK pass changes nothing, so the defaults Mode=0
                // and Dump.txt are sent. A count of one DUMPTEXT request shows that the cancelled
                // dialog sent nothing.
                form.ListPrinters.Items[2].Selected = true;
                Ui.WhenShown(f => f is DumpTextSetup, dialog => Ui.Find<Button>(dialog, "ButtonCancel").PerformClick());
                form.ButtonDumpText.PerformClick();
                Ui.WhenShown(f => f is DumpTextSetup, dialog => Ui.Find<Button>(dialog, "ButtonOK").PerformClick());
                form.ButtonDumpText.PerformClick();
                Ui.Until(() => printers.Count("Label-USB <- DUMPTEXT Mode=0 FileName=Dump.txt") == 1);
                Assert.Equal(1, printers.Count("DUMPTEXT"));
            }
        }

        [Fact]
        public void RS232Comm_gets_the_answer_of_the_USB_printer_and_a_missing_port_is_reported()
        {
            RS232Comm comm = new RS232Comm();
            IntPtr handle = IntPtr.Zero;
            // Opening the port that does not exist (COM9) is expected to return false, not throw.
            Assert.False(comm.OpenRS232Port(ref handle, new Parser._RS232S { PortName = "COM9" }));
            Assert.True(comm.OpenRS232Port(ref handle, new Parser._RS232S { PortName = "COM7" }));
            comm.ClearRS232Buffer(handle);
            byte[] request = System.Text.Encoding.ASCII.GetBytes("DISCOVER\nEND\n");
            Assert.Equal((uint)request.Length, comm.RS232SendData(handle, request, (uint)request.Length));
            char[] answer = new char[64];
            // The answer starts with the name and a tab. Thirteen matches that text in characters:
            // 2 + 1 space + 9 of "Label-USB" + 1 tab = 13.
            uint length = comm.RS232ReadData(handle, answer, 13);
            Parser.CloseHandle(handle);
            Assert.Equal("倉庫 Label-USB\t", new string(answer, 0, (int)length));

            Form1.Discovery_Data missing = new Form1.Discovery_Data { row_data = new[] { "", "COM9" }, _interface = Globol.interface_usb };
            // A request to the missing USB port is expected to throw IOException and not return an
            // empty answer.
            Assert.Throws<IOException>(() => Parser.SendRequest(missing, "GETCONFIG\nEND\n"));
        }

        [Fact]
        public void Settings_answers_and_requests_follow_the_protocol_rules()
        {
            // Only known Field=Value lines are expected to count. Bogus and the line with no '='
            // are dropped without error. Speed sets its flag, Density stays unflagged, and
            // d_PrintSpeed parses as 4.5.
            Parser._PrinterConfig config = Parser.ParsePrinterConfig("Speed=4\nBogus=1\nno field here\nWiFiSSID=Office\nd_PrintSpeed=4.5\nEdition=108");
            Assert.Equal(1, config.SpeedFlag);
            Assert.Equal(0, config.DensityFlag);
            Assert.Equal("Office", config.WiFiSSID);
            Assert.Equal(4.5, config.d_PrintSpeed);

            // "G" is expected to write only the flagged general fields, in field order, and "W"
            // only the wireless ones. Edition appears in neither.
            Assert.Equal("SETCONFIG\nSpeed=4\nd_PrintSpeed=4.5\nEND\n", Parser.WriteRequest("SETCONFIG", config, "G"));
            Assert.Equal("SETCONFIG\nWiFiSSID=Office\nEND\n", Parser.WriteRequest("SETCONFIG", config, "W"));
        }
    }
}
