/*
 * Fills the settings form from a parsed printer configuration, sends a configuration to one or all
 * discovered printers, and resizes or crops images. put_param_into_textbox walks the config tab by
 * tab. Before each group it sets tab_sel and records that tab in tab_have_sel, then hands each
 * value whose flag is 1 to process_data under a control name. ButtonUI_Printer_Click reads the
 * config from the button's Tag and starts one t_SavePrinterConfig thread per target printer, each
 * with its own ManualResetEvent. It then blocks until every event is set. ResizeImage and
 * CropImage are static and touch no form state.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading;
using System.Net.Sockets;

namespace NewDiagTool
{
	public partial class ProfileForm : Form
	{
		/// <summary>
		/// Releases the designer's component container only on an explicit dispose (disposing
		/// true). base.Dispose runs in both cases.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Only fields whose flag equals 1 are pushed, so controls for absent fields keep whatever
		/// they held before. Some values are sent as mac, the separator and the number: mac "M"
		/// with width 400 gives "M" + separator + "400". Others are sent bare. Every process_data
		/// call between two tab_sel assignments runs with tab_sel set to that tab.
		/// </summary>
		private void put_param_into_textbox(Parser._PrinterConfig PrintConfig, string mac) {

			tab_sel = str_tab_basic;
			// Guarded with ContainsKey because Add throws on a duplicate key, and this method can
			// record the same tab on every call.
			if (!tab_have_sel.ContainsKey(tab_sel)) {
				tab_have_sel.Add(tab_sel, null);
			}

			if (PrintConfig.SpeedFlag == 1) {
				process_data("EditSpeed", Convert.ToString(PrintConfig.Speed));
			}

			if (PrintConfig.DensityFlag == 1) {
				process_data("ComboBoxDensity", PrintConfig.Density.ToString());
			}

			// A base value of 0 counts as absent: the control is hidden even when the flag is set.
			if (PrintConfig.DensityBaseFlag == 1 && PrintConfig.DensityBase != 0) {
				process_control_visible("EditDensityBase", true);
				process_data("EditDensityBase", Convert.ToString(PrintConfig.DensityBase));
			} else {
				process_control_visible("EditDensityBase", false);
			}

			//WIDTH
			if (PrintConfig.PaperWidthFlag == 1) {
				process_data("EditWidth", mac + Globol.data_separ.ToString() + Convert.ToString(PrintConfig.PaperWidth));
			}

			//HEIGHT
			if (PrintConfig.PaperHeightFlag == 1) {
				process_data("EditHeight", mac + Globol.data_separ.ToString() + Convert.ToString(PrintConfig.PaperHeight));
			}

			//MEDIA_SENSOR
			if (PrintConfig.SensorModeFlag == 1) {
				process_data("ComboBoxMediaSensor", PrintConfig.SensorMode.ToString());
			}

			//GAP_SIZE
			if (PrintConfig.GapSizeFlag == 1) {
				process_data("EditGapSize", mac + Globol.data_separ.ToString() + Convert.ToString(PrintConfig.GapSize));
			}

			//GAP_OFFSET
			if (PrintConfig.GapOffsetFlag == 1) {
				process_data("EditGapOffset", mac + Globol.data_separ.ToString() + Convert.ToString(PrintConfig.GapOffset));
			}

			// Values above 3 are shifted down by one, so 0–3 map to themselves, 4 maps to 3 and 5
			// maps to 4. Both 3 and 4 therefore give combo index 3.
			int idx_print_mode = (PrintConfig.PrintOut > 3) ? PrintConfig.PrintOut - 1 : PrintConfig.PrintOut;
			if (PrintConfig.PrintOutFlag == 1) {
				process_data("ComboBoxPrintOut", idx_print_mode.ToString());
			}

			// The cutter piece count is shown only when the mapped print-out index is 3, that is,
			// when PrintOut is 3 or 4.
			if (PrintConfig.CutterPieceFlag == 1 && idx_print_mode == 3) {
				process_data("EditCutterPiece", Convert.ToString(PrintConfig.CutterPiece));
			}

			//CODE_PAGE
			if (PrintConfig.CodePageFlag == 1) {
				process_data("ComboBoxCodePage", PrintConfig.CodePage.ToString());
			}

			//MAXIMUM_LENGTH
			if (PrintConfig.MaximumLengthFlag == 1) {
				process_data("EditMaximumLength", mac + Globol.data_separ.ToString() + Convert.ToString(PrintConfig.MaximumLength));
			}

			//REFERENCE_X
			if (PrintConfig.ReferenceXFlag == 1) {
				process_data("EditReferenceX", Convert.ToString(PrintConfig.ReferenceX));
			}

			//REFERENCE_Y
			if (PrintConfig.ReferenceYFlag == 1) {
				process_data("EditReferenceY", Convert.ToString(PrintConfig.ReferenceY));
			}

			//DIRECTION
			if (PrintConfig.DirectionFlag == 1) {
				process_data("ComboBoxDirection", PrintConfig.Direction.ToString());
			}

			//MIRROR
			if (PrintConfig.MirrorFlag == 1) {
				process_data("ComboBoxMirror", PrintConfig.Mirror.ToString());
			}

			//OFFSET
			if (PrintConfig.OffsetFlag == 1) {
				process_data("EditOffset", Convert.ToString(PrintConfig.Offset));
			}

			if (PrintConfig.OffsetBaseFlag == 1 && PrintConfig.OffsetBase != 0) {
				process_control_visible("EditOffsetBase", true);
				process_data("EditOffsetBase", Convert.ToString(PrintConfig.OffsetBase));
			} else {
				process_control_visible("EditOffsetBase", false);
			}

			//SHIFT_X and SHIFT_X_BASE
			if (PrintConfig.ShiftXFlag == 1) {
				process_data("EditShiftX", Convert.ToString(PrintConfig.ShiftX));
			}

			// Unlike the offset and density bases, the value is written before the control is made
			// visible. Both orders run on the same 0-means-hidden rule.
			if (PrintConfig.ShiftXBaseFlag == 1 && PrintConfig.ShiftXBase != 0) {
				process_data("EditShiftXBase", Convert.ToString(PrintConfig.ShiftXBase));
				process_control_visible("EditShiftXBase", true);
			} else {
				process_control_visible("EditShiftXBase", false);
			}

			//SHIFT_Y and SHIFT_Y_BASE
			if (PrintConfig.ShiftYFlag == 1) {
				process_data("EditShiftY", Convert.ToString(PrintConfig.ShiftY));
			}

			if (PrintConfig.ShiftYBaseFlag == 1 && PrintConfig.ShiftYBase != 0) {
				process_data("EditShiftYBase", Convert.ToString(PrintConfig.ShiftYBase));
				process_control_visible("EditShiftYBase", true);
			} else {
				process_control_visible("EditShiftYBase", false);
			}

			//*** tab_advanced
			tab_sel = str_tab_advanced;
			if (!tab_have_sel.ContainsKey(tab_sel)) {
				tab_have_sel.Add(tab_sel, null);
			}

			if (PrintConfig.GapIntenFlag == 1) {
				process_data("EditGapInten", Convert.ToString(PrintConfig.GapInten));
			}

			if (PrintConfig.BlineIntenFlag == 1) {
				process_data("EditBlineInten", Convert.ToString(PrintConfig.BlineInten));
			}

			if (PrintConfig.ConIntenFlag == 1) {
				process_data("EditContinuousInten", Convert.ToString(PrintConfig.ConInten));
			}

			if (PrintConfig.AutoThresholdFlag == 1) {
				process_data("ComboBoxThreshold", PrintConfig.AutoThreshold.ToString());
			}

			if (PrintConfig.CountryFlag == 1) {
				process_data("ComboBoxCountryCode", PrintConfig.Country.ToString());
			}

			if (PrintConfig.HeadFlag == 1) {
				process_data("ComboBoxHead", PrintConfig.Head.ToString());
			}

			if (PrintConfig.ReprintFlag == 1) {
				process_data("ComboBoxReprint", PrintConfig.Reprint.ToString());
			}

			if (PrintConfig.RibbonFlag == 1) {
				process_data("ComboBoxRibbon", PrintConfig.Ribbon.ToString());
			}

			if (PrintConfig.RibbonSensorFlag == 1) {
				process_data("ComboBoxRibbonSensor", PrintConfig.RibbonSensor.ToString());
			}

			if (PrintConfig.RibbonEncoderFlag == 1) {
				process_data("ComboBoxRibbonEncoder", PrintConfig.RibbonEncoder.ToString());
			}

			if (PrintConfig.PrintQualityFlag == 1) {
				// The quality is stored as a string and matched against lang.PrintQuality to get a
				// combo index. No match gives FindIndex's -1, which is passed on as "-1".
				int idx = Array.FindIndex(lang.PrintQuality, s => s.Equals(PrintConfig.PrintQuality));
				process_data("ComboPrintQuality", idx.ToString());
			}

			//standby time
			if (PrintConfig.StandByTimeFlag == 1) {
				process_data("EditStandByTime", Convert.ToString(PrintConfig.StandByTime));
			}

			//sleep time
			if (PrintConfig.SleepTimeFlag == 1) {
				process_data("EditSleepTime", Convert.ToString(PrintConfig.SleepTime));
			}

			//*** tab_z
			tab_sel = str_tab_z;
			if (!tab_have_sel.ContainsKey(tab_sel)) {
				tab_have_sel.Add(tab_sel, null);
			}

			if (PrintConfig.z_DarknessFlag == 1) {
				process_data("EditDarknessZ", Convert.ToString(PrintConfig.z_Darkness));
			}

			if (PrintConfig.z_PrintSpeedFlag == 1) {
				process_data("EditPrintSpeedZ", Convert.ToString(PrintConfig.z_PrintSpeed));
			}

			if (PrintConfig.z_TearOffFlag == 1) {
				process_data("EditTearOffZ", Convert.ToString(PrintConfig.z_TearOff));
			}

			if (PrintConfig.z_PrintModeFlag == 1) {
				// Stored values are 1-based, while combo indexes are 0-based: mode 1 gives "0",
				// and a stored 0 gives "-1".
				process_data("ComboBoxPrintModeZ", (PrintConfig.z_PrintMode - 1).ToString());
			}

			//z_print_width
			if (PrintConfig.z_PrintWidthFlag == 1) {
				process_data("EditPrintWidthZ", mac + Globol.data_separ.ToString() + Convert.ToString(PrintConfig.z_PrintWidth));
			}

			//z_control_prefix
			if (PrintConfig.z_ControlPrefixFlag == 1) {
				// The numeric code is cast to a char, so the textbox shows the character itself:
				// 94 gives "^", not "94".
				process_data("EditControlPrefixZ", Convert.ToString((char)PrintConfig.z_ControlPrefix));
			}

			//z_format_prefix
			if (PrintConfig.z_FormatPrefixFlag == 1) {
				process_data("EditFormatPrefixZ", Convert.ToString((char)PrintConfig.z_FormatPrefix));
			}

			//z_delimiter_char
			if (PrintConfig.z_DelimiterCharFlag == 1) {
				process_data("EditDelimiterCharZ", Convert.ToString((char)PrintConfig.z_DelimiterChar));
			}

			//z_media_power_up
			if (PrintConfig.z_MediaPowerUpFlag == 1) {
				process_data("ComboBoxMediaPowerUpZ", (PrintConfig.z_MediaPowerUp - 1).ToString());
			}

			//z_head_close
			if (PrintConfig.z_HeadCloseFlag == 1) {
				process_data("ComboBoxHeadCloseZ", (PrintConfig.z_HeadClose - 1).ToString());
			}

			//z_label_top
			if (PrintConfig.z_LabelTopFlag == 1) {
				process_data("EditLabelTopZ", Convert.ToString(PrintConfig.z_LabelTop));
			}

			//z_left_position
			if (PrintConfig.z_LeftPositionFlag == 1) {
				process_data("EditLeftPositionZ", Convert.ToString(PrintConfig.z_LeftPosition));
			}

			//*** tab_d
			tab_sel = str_tab_d;
			if (!tab_have_sel.ContainsKey(tab_sel)) {
				tab_have_sel.Add(tab_sel, null);
			}

			if (PrintConfig.d_HeatFlag == 1) {
				process_data("EditHeatD", Convert.ToString(PrintConfig.d_Heat));
			}

			//d_print_speed
			if (PrintConfig.d_PrintSpeedFlag == 1) {
				// Always formatted with two decimals, so 3 gives "3.00". The decimal separator
				// follows the current culture.
				process_data("EditPrintSpeedD", PrintConfig.d_PrintSpeed.ToString("0.00"));
			}

			//d_label_width
			if (PrintConfig.d_LabelWidthFlag == 1) {
				process_data("EditLabelWidthD", mac + Globol.data_separ.ToString() + Convert.ToString(PrintConfig.d_LabelWidth));
			}

			//d_present_sensor
			if (PrintConfig.d_PresentSensorFlag == 1) {
				process_data("ComboBoxPresentSensorD", (PrintConfig.d_PresentSensor - 1).ToString());
			}

			//d_cutter_equipped
			if (PrintConfig.d_CutterEquippedFlag == 1) {
				process_data("ComboBoxCutterEquippedD", (PrintConfig.d_CutterEquipped - 1).ToString());
			}

			//d_control_codes
			if (PrintConfig.d_ControlCodesFlag == 1) {
				process_data("ComboBoxControlCodesD", (PrintConfig.d_ControlCodes - 1).ToString());
			}

			//d_column_offset
			if (PrintConfig.d_ColumnOffsetFlag == 1) {
				process_data("EditColumnOffsetD", mac + Globol.data_separ.ToString() + Convert.ToString(PrintConfig.d_ColumnOffset));
			}

			//d_row_offset
			if (PrintConfig.d_RowOffsetFlag == 1) {
				process_data("EditRowOffsetD", mac + Globol.data_separ.ToString() + Convert.ToString(PrintConfig.d_RowOffset));
			}

			//*** tab_rs232
			tab_sel = str_tab_rs232;
			if (!tab_have_sel.ContainsKey(tab_sel)) {
				tab_have_sel.Add(tab_sel, null);
			}

			//BAUD_RATE			
			if (PrintConfig.BaudRateFlag == 1) {
				// Baud rate is 1-based like the other shifted combos: stored 1 gives index "0".
				process_data("ComboBoxBaudrate", (PrintConfig.BaudRate - 1).ToString());
			}

			//DATA_BIT
			if (PrintConfig.DataBitFlag == 1) {
				process_data("ComboBoxDatabit", PrintConfig.DataBit.ToString());
			}

			//PARITY
			if (PrintConfig.ParityFlag == 1) {
				process_data("ComboBoxParity", PrintConfig.Parity.ToString());
			}

			//STOP_BIT
			if (PrintConfig.StopBitFlag == 1) {
				process_data("ComboBoxStopBit", PrintConfig.StopBit.ToString());
			}

            //*** tab_wifi
			tab_sel = str_tab_wifi;
			if (!tab_have_sel.ContainsKey(tab_sel)) {
				tab_have_sel.Add(tab_sel, null);
			}

            // The advanced Wi-Fi button needs all three conditions: edition 108 or later, the
            // advanced permission, and no kcodes module.
            bool enable_adv_btn = PrintConfig.Edition >= 108;
            enable_adv_btn &= _have_wifi_advanced_permission;
            enable_adv_btn &= !Globol._support_kcodes_module;
            process_control_enabled("ButtonWifiAdvanced", enable_adv_btn);

            // Older editions and gainspan modules lose the raw port field. They also lose entry 6
            // of the encryption combo, which is the enterprise value handled below.
            if (PrintConfig.Edition < 108 || Globol._support_gainspan_module)
            {
                process_control_enabled("EditRawWifi", false);
                process_remove_combobox_data("ComboBoxWiFiEncryption", 6);
            }
			// IsWiFi 3 disables every Wi-Fi control and loads no Wi-Fi values. It also disables
			// ButtonWifiAdvanced, overriding the enable state computed just above.
			if (PrintConfig.IsWiFi == 3) {
				process_control_enabled("EditWiFiSSID", false);
				process_control_enabled("ComboBoxWiFiEncryption", false);
				process_control_enabled("EditWiFiKey", false);
				process_control_enabled("ComboBoxWiFiDHCP", false);
				process_control_enabled("EditWiFiIP", false);
				process_control_enabled("EditWiFiMask", false);
				process_control_enabled("EditWiFiGateway", false);
				process_control_enabled("EditWiFiDNS0", false);
				process_control_enabled("EditWiFiDNS1", false);

				process_control_enabled("cbxWiFiEapType", false);
				process_control_enabled("edtWiFiSrvCerPath", false);
				process_control_enabled("ButtonBrowse1", false);
				process_control_enabled("edtWiFiClientCerPath", false);
				process_control_enabled("ButtonBrowse2", false);
				process_control_enabled("edtWiFiPrivKeyPath", false);
				process_control_enabled("ButtonBrowse3", false);
				process_control_enabled("edtWiFiPACPath", false);
				process_control_enabled("ButtonBrowse4", false);
				process_control_enabled("edtWiFiUsername", false);
				process_control_enabled("edtWiFiPasswd", false);
				process_control_enabled("edtWiFiMac", false);
				process_control_enabled("edtWiFiVer", false);
				process_control_enabled("Edit1Printname", false);
				process_control_enabled("EditRawWifi", false);
				process_control_enabled("ButtonScanAPInt", false);
                process_control_enabled("ButtonWifiAdvanced", false);
			} else {

				process_data("EditWiFiSSID", PrintConfig.WiFiSSID);
				// A missing frequency flag sends "-1", while missing rejoin and command port flags
				// send an empty string.
				process_data("EditFreqSel", (PrintConfig.WiFiFreqSelFlag == 1) ? Convert.ToString(PrintConfig.WiFiFreqSel) : "-1");
				process_data("EditReJoin", (PrintConfig.WiFiReJoinFlag == 1) ? Convert.ToString(PrintConfig.WiFiReJoin) : "");
				process_data("EditCmdPort", (PrintConfig.WiFiCmdPortFlag == 1) ? Convert.ToString(PrintConfig.WiFiCmdPort) : "");
                // Raw port, trigger and delta are loaded for edition 108 or later, or for any
                // edition when the kcodes module is present.
                if (PrintConfig.Edition >= 108 || Globol._support_kcodes_module)
                {
                    process_data("EditRawWifi", PrintConfig.WiFiRawPort);
                    process_data("EditWifiTrig", PrintConfig.WiFiTrig);
                    process_data("EditWifiDelta", PrintConfig.WiFiDelta);                	
                }

				if (PrintConfig.WiFiEncryptionFlag == 1) {

                    if (PrintConfig.WiFiEncryption == 6)
                    {
                        if (PrintConfig.Edition < 108)
                        {
                            process_data("ComboBoxWiFiEncryption", "-1");
                        }
                        else
                        {
                            // EAP types above 0x0f keep the type in the high nibble: 0x21 gives 2,
                            // so index "1". Smaller values are used directly: 3 gives "2".
                            if (PrintConfig.WiFiEapType > 0x0f) {
                                process_data("cbxWiFiEapType", ((PrintConfig.WiFiEapType >> 4) - 1).ToString());
                            } else {
                                process_data("cbxWiFiEapType", (PrintConfig.WiFiEapType - 1).ToString());
                            }

                            process_data("edtWiFiUsername", PrintConfig.WiFiUsername);
                            process_data("edtWiFiPasswd", PrintConfig.WiFiPasswd);
                        }
                    }

					// WPA2-Enterprise (6) before edition 108 stays cleared, as set above.
					if (PrintConfig.WiFiEncryption != 6 || PrintConfig.Edition >= 108) {
						// Encryption is 1-based: stored 1 gives combo index "0".
						process_data("ComboBoxWiFiEncryption", (PrintConfig.WiFiEncryption - 1).ToString());
					}
					// The handler is called directly with null sender and args, so it must not
					// dereference them. It runs after the encryption combo has been given its
					// value.
					ComboBoxWiFiEncryption_SelectedIndexChanged(null, null);
				}

				if (PrintConfig.WiFiKeyFlag == 1) {
					process_data("EditWiFiKey", PrintConfig.WiFiKey);
				}
				process_data("edtWiFiMac", PrintConfig.WiFiMacAddr);
				process_data("edtWiFiVer", PrintConfig.WiFiVer);

				if (PrintConfig.WiFiPrinterNameFlag == 1) {
					process_data("Edit1Printname", PrintConfig.WiFiPrinterName);
				}

				if (PrintConfig.WiFiIPFlag == 1) {
					process_data("ComboBoxWiFiDHCP", "1");
					if (!PrintConfig.WiFiIP.Replace("\0", "").Equals("0.0.0.0")) {
						process_data("ComboBoxWiFiDHCP", "0");
						process_data("EditWiFiIP", PrintConfig.WiFiIP);

						if (PrintConfig.WiFiMaskFlag == 1) {
							process_data("EditWiFiMask", PrintConfig.WiFiMask);
						}
						if (PrintConfig.WiFiGatewayFlag == 1) {
							process_data("EditWiFiGateway", PrintConfig.WiFiGateway);
						}
					} else {
						process_data("EditWiFiIP", PrintConfig.WiFiCIP);
						process_data("EditWiFiMask", PrintConfig.WiFiCMask);
						process_data("EditWiFiGateway", PrintConfig.WiFiCGateway);
					}
				} else {
					// Without the IP flag, the DHCP combo is set to "-1" and the address boxes are
					// not written, apart from DNS.
					process_data("ComboBoxWiFiDHCP", "-1");
				}
				process_data("EditWiFiDNS0", PrintConfig.WiFiDNS0);
				process_data("EditWiFiDNS1", PrintConfig.WiFiDNS1);

				// Re-enables the name, DHCP, address and DNS controls, which the IsWiFi 3 branch
				// disables, so loading a config that has Wi-Fi turns them back on.
				process_control_enabled("Edit1Printname", true);
				process_control_enabled("ComboBoxWiFiDHCP", true);
				process_control_enabled("EditWiFiIP", true);
				process_control_enabled("EditWiFiMask", true);
				process_control_enabled("EditWiFiGateway", true);
				process_control_enabled("EditWiFiDNS0", true);
				process_control_enabled("EditWiFiDNS1", true);
			}

		}

		/// <summary>
		/// Does nothing until a config has been stored in ButtonUI_Printer_G.Tag. The same config
		/// object is handed to every worker thread.
		/// </summary>
		private void ButtonUI_Printer_Click(object sender, EventArgs e) {
			if (ButtonUI_Printer_G.Tag == null) {
				return;
			}

			Parser._PrinterConfig printer_config = (Parser._PrinterConfig)ButtonUI_Printer_G.Tag;
			// The last character of the sender's name picks the mode. "…_G" gives "G", and any
			// other final character is treated as the W path.
			string tab_button = ((Control)sender).Name.Substring(((Control)sender).Name.Length - 1, 1);
			string[] interface_printer;
			List<ManualResetEvent> list_of_events = new List<ManualResetEvent>();

			if (ComboPrinter.SelectedItem.ToString().Equals(Globol.str_all)) {
				interface_printer = new string[all_printers.Count];
				for (int i = 0; i < all_printers.Count; i++) {
					interface_printer[i] = (string)all_printers.GetKey(i);
				}
			} else {
				// When the combo's first item is the "all" entry, the selected index is one past
				// the printer's key index. With items ["all", A, B] and B selected, SelectedIndex
				// 2 reads key 1.
				interface_printer = new string[1] {
					(string)all_printers.GetKey(ComboPrinter.SelectedIndex - ((ComboPrinter.Items[0].ToString().Equals(Globol.str_all)) ? 1 : 0))
				};
			}

			for (int i = 0; i < interface_printer.Length; i++) {
				SortedList thread_data = new SortedList();
				// Cast without a null check, so each selected key must be present in
				// discover_data.
				Form1.Discovery_Data dd = (Form1.Discovery_Data)discover_data[interface_printer[i]];

				// Each printer gets a fresh, unsignalled event, collected in list_of_events for
				// the wait below. The mre field is overwritten on every pass.
				mre = new ManualResetEvent(false);
				list_of_events.Add(mre);
				thread_data.Add("event", mre);
				thread_data.Add("mac", dd.row_data[1]);
				thread_data.Add("ip", dd.row_data[2]);

				if (dd._interface.Equals(Globol.interface_usb)) {
					// USB printers get an extra "usb" entry holding the same row_data[1] value as
					// "mac".
					thread_data.Add("usb", dd.row_data[1]);
				}
				thread_data.Add("config", printer_config);

				if (tab_button.Equals("G")) {
					thread_data.Add("tab", str_tab_G);
				} else {
					thread_data.Add("tab", str_tab_W);
				}

				// IsEZP carries the last three characters of the version string. It is empty when
				// the version is null or shorter than three characters.
				string is_ezp = "";
				if (dd.version != null && dd.version.Length >= 3) {
					is_ezp = dd.version.Substring(dd.version.Length - 3);
				}

				thread_data.Add("IsEZP", is_ezp);

				Thread t = new Thread(new ParameterizedThreadStart(t_SavePrinterConfig));
				t.Start(thread_data);
			}

			// The UI thread blocks here until every event is set. This handler never sets them, so
			// it depends on t_SavePrinterConfig setting the event it receives in thread_data. Each
			// event is closed once its wait returns.
			foreach (ManualResetEvent mre in list_of_events) {
				mre.WaitOne();
				mre.Close();
			}

			if (tab_button.Equals("G")) {
				MessageBox.Show("The general settings have been applied.");
			} else {
				// On the W path, the form closes after the message box is dismissed.
				MessageBox.Show("Appling is done, the printers will reboot automatic.");
				this.Close();
			}
		}

		/// <summary>
		/// Stretches the whole source to exactly width × height without keeping the aspect ratio:
		/// 200×100 into 50×50 halves the width and the height. The source's DPI is copied so the
		/// new bitmap matches it. The caller owns the returned bitmap.
		/// </summary>
		public static System.Drawing.Bitmap ResizeImage(System.Drawing.Image image, int width, int height) {
			Rectangle destRect = new Rectangle(0, 0, width, height);
			System.Drawing.Bitmap destImage = new System.Drawing.Bitmap(width, height);

			destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

			using (var graphics = System.Drawing.Graphics.FromImage(destImage)) {
				// SourceCopy writes source pixels, alpha included, instead of blending them over
				// the blank target.
				graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
				graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

				using (var wrapMode = new System.Drawing.Imaging.ImageAttributes()) {
					// TileFlipXY mirrors the image beyond its edges, so bicubic sampling at the
					// border reads real neighbouring pixels rather than the transparent
					// surroundings.
					wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
					graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
				}
			}

			return destImage;
		}

		/// <summary>
		/// Copies the section rectangle of source into a new bitmap of the section's size, placed
		/// at the origin. The Graphics is disposed when the using block exits, after the bitmap has
		/// been returned, and the caller owns the bitmap.
		/// </summary>
		public static System.Drawing.Bitmap CropImage(System.Drawing.Bitmap source, System.Drawing.Rectangle section) {
			var bitmap = new System.Drawing.Bitmap(section.Width, section.Height);
			using (var g = System.Drawing.Graphics.FromImage(bitmap)) {
				g.DrawImage(source, 0, 0, section, System.Drawing.GraphicsUnit.Pixel);
				return bitmap;
			}
		}
	}
}
