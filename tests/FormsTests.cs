/*
 * Checks forms and helpers of the program that need no printer: Form1's language switch,
 * AsyncTemplate's begin, end and error steps, the input rules and results of the SensorCalibrate
 * and DumpTextSetup dialogs, how ProfileForm's put_param_into_textbox and show_button set its
 * controls, and the two image helpers. Each test builds and disposes its own forms. Several tests
 * create a Form1 only for its language_data, which every dialog and ProfileForm take in their
 * constructors.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace NewDiagTool.Tests
{
    public class FormsTests
    {
        [Fact]
        public void Form1_takes_the_texts_of_the_chosen_language()
        {
            using (Form1 form = new Form1())
            {
                form.Show();
                Assert.Equal("Discover Device", form.ButtonDiscover.Text);
                // Lang_Germany is read as rows of English text in column 0 and German text in
                // column 1, so the loop finds the German text of "Discover Device". The check
                // inside it runs only if such a row exists, so the NotEqual below catches a button
                // whose text did not change at all.
                form.ComboLanguage.SelectedItem = "Germany";
                string[,] german = form.lang.Lang_Germany;
                for (int i = 0; i < german.GetLength(0); i++)
                {
                    if (german[i, 0] == "Discover Device")
                    {
                        Assert.Equal(german[i, 1], form.ButtonDiscover.Text);
                    }
                }
                Assert.NotEqual("Discover Device", form.ButtonDiscover.Text);
                // language_data is expected to follow the chosen language too, so the Calibrate
                // button and the table agree after the switch.
                Assert.Equal(form.language_data["Calibrate"], form.ButtonCalibrate.Text);
            }
        }

        [Fact]
        public void AsyncTemplate_runs_begin_then_end_and_hands_errors_on()
        {
            int endings = 0;
            // The hooks are static and shared by every AsyncTemplate call, so they are set here
            // and the end hook is cleared at the end of the test to keep the count from reaching
            // other tests.
            AsyncTemplate.OnInvokeStarting = null;
            AsyncTemplate.OnInvokeEnding = () => Interlocked.Increment(ref endings);
            string result = null;
            bool began = false;
            Exception error = null;
            // The end step reads began, so a result of "ended" shows that begin ran before end.
            // The counts 1, 2 and 3 below tie each check to the call just made, as the end hook
            // fires once per call.
            AsyncTemplate.DoWorkAsync(() => began = true, () => result = began ? "ended" : "no begin", e => error = e);
            Ui.Until(() => endings == 1);
            Assert.Equal("ended", result);

            // The generic overload hands begin's result to end: 41 comes back as 41 + 1 = 42.
            AsyncTemplate.DoWorkAsync(() => 41, n => result = (n + 1).ToString(), e => error = e);
            Ui.Until(() => endings == 2);
            Assert.Equal("42", result);

            // When begin throws, the error step gets the exception and end is expected not to run,
            // so result keeps "42" from the call before. The end hook still fires, which makes
            // endings 3.
            AsyncTemplate.DoWorkAsync<int>(() => { throw new InvalidOperationException("no printer"); }, n => result = "end ran", e => error = e);
            Ui.Until(() => endings == 3);
            Assert.Equal("no printer", error.Message);
            Assert.Equal("42", result);
            AsyncTemplate.OnInvokeEnding = null;
        }

        [Fact]
        public void SensorCalibrate_needs_a_media_type_and_numeric_sizes()
        {
            using (Form1 main = new Form1())
            using (SensorCalibrate dialog = new SensorCalibrate(main.language_data))
            {
                dialog.Show();
                // The Calibrate button is expected to stay off until a media type is chosen and
                // both height and gap are numbers: height alone, height plus a type, and a gap of
                // "x3" all leave it off, and only a gap of "3" turns it on.
                Button calibrate = Ui.Find<Button>(dialog, "ButtonCalib");
                Ui.Find<TextBox>(dialog, "EditHeight").Text = "30";
                Assert.False(calibrate.Enabled);
                Ui.Find<RadioButton>(dialog, "RadioGroupMediaType2").PerformClick();
                Assert.False(calibrate.Enabled);
                Ui.Find<TextBox>(dialog, "EditGap").Text = "x3";
                Assert.False(calibrate.Enabled);
                Ui.Find<TextBox>(dialog, "EditGap").Text = "3";
                Assert.True(calibrate.Enabled);
                calibrate.PerformClick();
                // The second media type radio gives MediaType 1, so the types count from zero.
                // PaperSize takes the height, 30, and GapBmSize takes the gap, 3.
                Assert.True(dialog.SensorCalib.Enable);
                Assert.Equal(1, dialog.SensorCalib.MediaType);
                Assert.Equal(30, dialog.SensorCalib.PaperSize);
                Assert.Equal(3, dialog.SensorCalib.GapBmSize);
            }
        }

        [Fact]
        public void DumpTextSetup_gives_the_choice_on_OK_only()
        {
            using (Form1 main = new Form1())
            {
                // The same data goes through both dialogs. OK is expected to write the choice into
                // it: the second mode radio gives Mode 1, and the file name box gives FileName.
                // Cancel on the second dialog is expected to clear DataEnable.
                Parser._DumpTextArray data = new Parser._DumpTextArray();
                using (DumpTextSetup dialog = new DumpTextSetup(main.language_data, ref data))
                {
                    dialog.Show();
                    Ui.Find<RadioButton>(dialog, "RadioGroupDumpMode2").Checked = true;
                    Ui.Find<TextBox>(dialog, "EditFileName").Text = "labels.txt";
                    Ui.Find<Button>(dialog, "ButtonOK").PerformClick();
                }
                Assert.True(data.DataEnable);
                Assert.Equal(1, data.Mode);
                Assert.Equal("labels.txt", data.FileName);
                using (DumpTextSetup dialog = new DumpTextSetup(main.language_data, ref data))
                {
                    dialog.Show();
                    Ui.Find<Button>(dialog, "ButtonCancel").PerformClick();
                }
                Assert.False(data.DataEnable);
            }
        }

        [Fact]
        public void Settings_go_into_the_tabs_by_the_rules_of_put_param_into_textbox()
        {
            using (Form1 main = new Form1())
            using (ProfileForm form = new ProfileForm(main.language_data, new SortedList(), new SortedList()))
            {
                form.Show();
                // PrintOut 5 is expected at list index 4 and d_CutterEquipped 2 at index 1, one
                // less than the value. DensityBase is left at 0 here, and its box is expected
                // hidden even with DensityBaseFlag set. IsWiFi 3 is expected to disable the SSID
                // box and the EAP type list.
                Parser._PrinterConfig config = new Parser._PrinterConfig
                {
                    PrintOut = 5, PrintOutFlag = 1, DensityBaseFlag = 1, PaperWidth = 812, PaperWidthFlag = 1,
                    IsWiFi = 3, Edition = 108, d_CutterEquipped = 2, d_CutterEquippedFlag = 1
                };
                Ui.Call(form, "put_param_into_textbox", config, "00:1B:82:00:00:09");
                Assert.Equal(4, Ui.Find<ComboBox>(form, "ComboBoxPrintOut").SelectedIndex);
                Assert.Equal(1, Ui.Find<ComboBox>(form, "ComboBoxCutterEquippedD").SelectedIndex);
                Assert.Equal("812", Ui.Find<TextBox>(form, "EditWidth").Text);
                Assert.False(Ui.Find<TextBox>(form, "EditDensityBase").Visible);
                Assert.False(Ui.Find<TextBox>(form, "EditWiFiSSID").Enabled);
                Assert.False(Ui.Find<ComboBox>(form, "cbxWiFiEapType").Enabled);

                // DensityBase 2 is expected to show its box. With IsWiFi 1 and Edition 108,
                // WiFiEncryption 6 lands at index 5, and EAP type 0x20 at index 1. The user name
                // box is on and the key box is off.
                config = new Parser._PrinterConfig
                {
                    DensityBase = 2, DensityBaseFlag = 1, IsWiFi = 1, Edition = 108, WiFiEncryption = 6, WiFiEncryptionFlag = 1,
                    WiFiEapType = 0x20, WiFiUsername = "warehouse", WiFiSSID = "Plant"
                };
                Ui.Call(form, "put_param_into_textbox", config, "00:1B:82:00:00:09");
                Assert.True(Ui.Find<TextBox>(form, "EditDensityBase").Visible);
                Assert.Equal(5, Ui.Find<ComboBox>(form, "ComboBoxWiFiEncryption").SelectedIndex);
                Assert.Equal(1, Ui.Find<ComboBox>(form, "cbxWiFiEapType").SelectedIndex);
                Assert.Equal("warehouse", Ui.Find<TextBox>(form, "edtWiFiUsername").Text);
                Assert.True(Ui.Find<TextBox>(form, "edtWiFiUsername").Enabled);
                Assert.False(Ui.Find<TextBox>(form, "EditWiFiKey").Enabled);

                // With Edition 100 the encryption list is expected to hold only 5 entries, so the
                // value 6, which needs index 5, selects nothing (-1).
                config.Edition = 100;
                Ui.Call(form, "put_param_into_textbox", config, "00:1B:82:00:00:09");
                Assert.Equal(5, Ui.Find<ComboBox>(form, "ComboBoxWiFiEncryption").Items.Count);
                Assert.Equal(-1, Ui.Find<ComboBox>(form, "ComboBoxWiFiEncryption").SelectedIndex);
            }
        }

        [Fact]
        public void Buttons_follow_the_shown_tab()
        {
            using (Form1 main = new Form1())
            using (ProfileForm form = new ProfileForm(main.language_data, new SortedList(), new SortedList()))
            {
                form.Show();
                TabControl tabs = Ui.Find<TabControl>(form, "tabControl1");
                Button set = Ui.Find<Button>(form, "ButtonConfigSet");
                // The Set button is expected to follow the selected tab. It is off on Information,
                // where Set IP is on, and on for Basic. On Wi-Fi it is off while the SSID box is
                // disabled.
                tabs.SelectedTab = tabs.TabPages["Information"];
                Ui.Call(form, "show_button", false);
                Assert.False(set.Enabled);
                Assert.True(Ui.Find<Button>(form, "ButtonSetIP").Enabled);

                tabs.SelectedTab = tabs.TabPages["Basic"];
                Ui.Call(form, "show_button", false);
                Assert.True(set.Enabled);

                tabs.SelectedTab = tabs.TabPages["Wi-Fi"];
                Ui.Find<TextBox>(form, "EditWiFiSSID").Enabled = false;
                Ui.Call(form, "show_button", false);
                Assert.False(set.Enabled);
            }
        }

        [Fact]
        public void ResizeImage_and_CropImage_give_the_size_and_pixels_asked_for()
        {
            // The source is red in columns 0 to 3 and blue in columns 4 to 7. The points checked
            // lie away from that seam, so blending across it does not change them.
            using (Bitmap source = new Bitmap(8, 8))
            {
                using (Graphics g = Graphics.FromImage(source))
                {
                    g.Clear(Color.Red);
                    g.FillRectangle(Brushes.Blue, 4, 0, 4, 8);
                }
                source.SetResolution(96, 96);
                // Resizing to 16 by 4 doubles x and halves y. Pixel (3,2) comes from about source
                // x 1.5, which is red, and pixel (12,2) from about x 6, which is blue.
                using (Bitmap resized = ProfileForm.ResizeImage(source, 16, 4))
                {
                    Assert.Equal(new Size(16, 4), resized.Size);
                    Assert.Equal(Color.Red.ToArgb(), resized.GetPixel(3, 2).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), resized.GetPixel(12, 2).ToArgb());
                }
                // The crop rectangle starts at x 3 and is 2 wide, so it covers source columns 3
                // (red) and 4 (blue). These become columns 0 and 1 of the result.
                using (Bitmap cropped = ProfileForm.CropImage(source, new Rectangle(3, 2, 2, 2)))
                {
                    Assert.Equal(new Size(2, 2), cropped.Size);
                    Assert.Equal(Color.Red.ToArgb(), cropped.GetPixel(0, 1).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), cropped.GetPixel(1, 1).ToArgb());
                }
            }
        }
    }
}
