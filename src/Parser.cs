/*
 * Carries a printer request from text to the wire and back. WriteRequest turns a command and an
 * object's public fields into Field=Value lines. SendRequest writes the BIG5 bytes over a serial
 * port through RS232Comm or over TCP, and ReadAnswer collects characters until an END line.
 * ParseDiscovery splits a discovery answer, and ParsePrinterConfig fills a _PrinterConfig field by
 * field, raising each field's Flag; taken then sends back only flagged settings, so a config read
 * from a printer limits what SETCONFIG writes. Setting reads the program's appSettings, and the
 * kernel32 declarations give RS232Comm its serial calls.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace NewDiagTool
{
    /// <summary>
    /// The kernel32 serial calls and types RS232Comm uses, the data the dialogs hand back, and the
    /// printer protocol: a command line (DISCOVER, GETCONFIG, SETCONFIG, CALIBRATE, DUMPTEXT),
    /// then Field=Value lines, then END; the printer answers Field=Value lines, then END.
    /// </summary>
    public static class Parser
    {
        #region kernel32
        /// <summary>
        /// Access bits are combined with | for CreateFile; read and write together open a port in
        /// both directions.
        /// </summary>
        [Flags]
        public enum DesiredAccess : uint
        {
            GENERIC_READ = 0x80000000,
            GENERIC_WRITE = 0x40000000
        }

        [Flags]
        public enum ShareMode : uint
        {
            FILE_SHARE_READ = 0x1,
            FILE_SHARE_WRITE = 0x2
        }

        /// <summary>
        /// Only OPEN_EXISTING is declared, for opening a device that already exists, such as a COM
        /// port.
        /// </summary>
        public enum CreationDisposition : uint
        {
            OPEN_EXISTING = 3
        }

        /// <summary>
        /// FILE_FLAG_OVERLAPPED opens the handle for the overlapped ReadFile and WriteFile calls
        /// declared below, which take a NativeOverlapped.
        /// </summary>
        [Flags]
        public enum FileAttributes : uint
        {
            FILE_ATTRIBUTE_NORMAL = 0x80,
            FILE_FLAG_OVERLAPPED = 0x40000000
        }

        /// <summary>
        /// Byte-sized so that they fit the byte fields at the end of Dcb.
        /// </summary>
        public enum Parity : byte
        {
            None = 0,
            Odd = 1,
            Even = 2
        }

        public enum StopBits : byte
        {
            One = 0,
            One5 = 1,
            Two = 2
        }

        /// <summary>
        /// Sequential layout keeps the fields in declaration order when the struct is passed by ref
        /// to GetCommState and SetCommState.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Dcb
        {
            public uint BaudRate;
            public uint fParity;
            public uint fOutxCtsFlow;
            public uint fOutxDsrFlow;
            public BitVector32.Section fDtrControl;
            public BitVector32.Section fRtsControl;
            public uint fOutX;
            public uint fInX;
            public byte ByteSize;
            public Parity Parity;
            public StopBits StopBits;
        }

        /// <summary>
        /// Return values of WaitForSingleObject and WaitForMultipleObjects: the first handle was
        /// signalled, or the wait timed out.
        /// </summary>
        public const uint WAIT_OBJECT_0 = 0x0;
        public const uint WAIT_TIMEOUT = 0x102;

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr CreateFile(string lpFileName, DesiredAccess dwDesiredAccess, ShareMode dwShareMode,
            IntPtr lpSecurityAttributes, CreationDisposition dwCreationDisposition, FileAttributes dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetupComm(IntPtr hFile, uint dwInQueue, uint dwOutQueue);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool PurgeComm(IntPtr hFile, uint dwFlags);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetCommState(IntPtr hFile, ref Dcb lpDCB);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetCommState(IntPtr hFile, ref Dcb lpDCB);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        /// <summary>
        /// With an overlapped handle these may return before the transfer ends; GetOverlappedResult
        /// then gives the byte count.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool ReadFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToRead,
            out uint lpNumberOfBytesRead, ref NativeOverlapped lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WriteFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite,
            ref uint lpNumberOfBytesWritten, ref NativeOverlapped lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint WaitForMultipleObjects(uint nCount, IntPtr[] lpHandles, bool bWaitAll, uint dwMilliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetOverlappedResult(IntPtr hFile, ref NativeOverlapped lpOverlapped,
            out uint lpNumberOfBytesTransferred, bool bWait);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern void SetLastError(uint dwErrCode);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CancelIoEx(IntPtr hFile, ref NativeOverlapped lpOverlapped);
        #endregion

        /// <summary>
        /// Serial port settings; each b* member is the index RS232Comm._SetCommState maps.
        /// </summary>
        public class _RS232S
        {
            /// <summary>
            /// The port to open; SendRequest passes a printer's row_data[1] here.
            /// </summary>
            public string PortName;
            public int bBaudRate;
            public int bByteSize;
            public int bParity;
            public int bStopBits;
            public int bHardwareHs;
            public int bSoftwareHs;
        }

        /// <summary>
        /// SensorCalibrate's result: Enable is true only when Calibrate was pressed.
        /// </summary>
        public class _SensorCalib
        {
            public bool Enable;
            /// <summary>
            /// These fields go out as CALIBRATE lines under their exact names, through
            /// WriteRequest's reflection, so renaming one changes what the printer receives.
            /// </summary>
            public int MediaType;
            public int CalibType;
            public int Reference;
            public int Intension;
            public double PaperSize;
            public double GapBmSize;
        }

        /// <summary>
        /// DumpTextSetup's result: DataEnable is true only when OK was pressed.
        /// </summary>
        public class _DumpTextArray
        {
            public bool DataEnable;
            public int Mode;
            /// <summary>
            /// Null when no file is set; WriteRequest then leaves FileName out.
            /// </summary>
            public string FileName;
        }

        /// <summary>
        /// A printer's settings. Each XFlag is 1 when the printer reported X.
        /// </summary>
        public class _PrinterConfig
        {
            /// <summary>
            /// Field names are the protocol's Field names: ParsePrinterConfig finds them by
            /// reflection, case-sensitively, and pairs each X with XFlag by name. A rename
            /// therefore breaks both reading and SETCONFIG.
            /// </summary>
            public int Speed, SpeedFlag, Density, DensityFlag, DensityBase, DensityBaseFlag;
            public int PaperWidth, PaperWidthFlag, PaperHeight, PaperHeightFlag, SensorMode, SensorModeFlag;
            public int GapSize, GapSizeFlag, GapOffset, GapOffsetFlag, PrintOut, PrintOutFlag, CutterPiece, CutterPieceFlag;
            public int CodePage, CodePageFlag, MaximumLength, MaximumLengthFlag;
            public int ReferenceX, ReferenceXFlag, ReferenceY, ReferenceYFlag, Direction, DirectionFlag, Mirror, MirrorFlag;
            public int Offset, OffsetFlag, OffsetBase, OffsetBaseFlag;
            public int ShiftX, ShiftXFlag, ShiftXBase, ShiftXBaseFlag, ShiftY, ShiftYFlag, ShiftYBase, ShiftYBaseFlag;

            public int GapInten, GapIntenFlag, BlineInten, BlineIntenFlag, ConInten, ConIntenFlag;
            public int AutoThreshold, AutoThresholdFlag, Country, CountryFlag, Head, HeadFlag, Reprint, ReprintFlag;
            public int Ribbon, RibbonFlag, RibbonSensor, RibbonSensorFlag, RibbonEncoder, RibbonEncoderFlag;
            /// <summary>
            /// The one string among the general settings; Convert.ChangeType keeps the text as the
            /// printer sent it.
            /// </summary>
            public string PrintQuality;
            public int PrintQualityFlag, StandByTime, StandByTimeFlag, SleepTime, SleepTimeFlag;

            public int z_Darkness, z_DarknessFlag, z_PrintSpeed, z_PrintSpeedFlag, z_TearOff, z_TearOffFlag;
            public int z_PrintMode, z_PrintModeFlag, z_PrintWidth, z_PrintWidthFlag;
            public int z_ControlPrefix, z_ControlPrefixFlag, z_FormatPrefix, z_FormatPrefixFlag, z_DelimiterChar, z_DelimiterCharFlag;
            public int z_MediaPowerUp, z_MediaPowerUpFlag, z_HeadClose, z_HeadCloseFlag;
            public int z_LabelTop, z_LabelTopFlag, z_LeftPosition, z_LeftPositionFlag;

            public int d_Heat, d_HeatFlag;
            /// <summary>
            /// A double, parsed and written in invariant culture, e.g. d_PrintSpeed=2.5.
            /// </summary>
            public double d_PrintSpeed;
            public int d_PrintSpeedFlag, d_LabelWidth, d_LabelWidthFlag, d_PresentSensor, d_PresentSensorFlag, d_CutterEquipped, d_CutterEquippedFlag;
            public int d_ControlCodes, d_ControlCodesFlag, d_ColumnOffset, d_ColumnOffsetFlag, d_RowOffset, d_RowOffsetFlag;

            /// <summary>
            /// Serial settings, sent in the general group like the Basic ones.
            /// </summary>
            public int BaudRate, BaudRateFlag, DataBit, DataBitFlag, Parity, ParityFlag, StopBit, StopBitFlag;

            /// <summary>
            /// Edition and IsWiFi have no flags and are in read_only, so they are read but never
            /// sent.
            /// </summary>
            public int Edition, IsWiFi;
            /// <summary>
            /// These strings have no flags, so taken sends each one in the W group whenever it is
            /// not null; WiFiMacAddr and WiFiVer are excluded as read_only.
            /// </summary>
            public string WiFiSSID, WiFiRawPort, WiFiTrig, WiFiDelta, WiFiUsername, WiFiPasswd, WiFiMacAddr, WiFiVer;
            public int WiFiFreqSel, WiFiFreqSelFlag, WiFiReJoin, WiFiReJoinFlag, WiFiCmdPort, WiFiCmdPortFlag;
            /// <summary>
            /// WiFiEapType has no flag, so taken sends it in the W group only when it is not 0.
            /// </summary>
            public int WiFiEncryption, WiFiEncryptionFlag, WiFiEapType;
            public string WiFiKey, WiFiPrinterName, WiFiIP, WiFiMask, WiFiGateway;
            public int WiFiKeyFlag, WiFiPrinterNameFlag, WiFiIPFlag, WiFiMaskFlag, WiFiGatewayFlag;
            /// <summary>
            /// WiFiCIP, WiFiCMask and WiFiCGateway are read_only; WiFiDNS0 and WiFiDNS1 have no
            /// flag and go out in the W group whenever they are set.
            /// </summary>
            public string WiFiCIP, WiFiCMask, WiFiCGateway, WiFiDNS0, WiFiDNS1;
        }

        /// <summary>
        /// What the printer reports but does not take back in SETCONFIG.
        /// </summary>
        static readonly string[] read_only = { "Edition", "IsWiFi", "WiFiMacAddr", "WiFiVer", "WiFiCIP", "WiFiCMask", "WiFiCGateway" };

        /// <summary>
        /// Same test as SensorCalibrate's Convert.ToSingle: a number in the current culture.
        /// </summary>
        public static bool IsNumeric(string text)
        {
            // NumberStyles.Float accepts a sign, a decimal point and an exponent but no group
            // separators. In a culture with "." as decimal point, "12.5" and "-1e3" pass, while
            // "1,000", "" and "abc" fail.
            float value;
            return float.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }

        public static string Setting(string name)
        {
            // The exe's config file is opened on every call. A name missing from appSettings makes
            // Settings[name] null, and reading Value then throws NullReferenceException.
            return ConfigurationManager.OpenExeConfiguration(typeof(Parser).Assembly.Location).AppSettings.Settings[name].Value;
        }

        /// <summary>
        /// A discovery answer: name, MAC, IP, model and version.
        /// </summary>
        public static string[] ParseDiscovery(string answer)
        {
            // Trim also removes tabs at the ends, so an empty first or last field disappears:
            // "A\tB\tC\tD\t" gives four parts, not five.
            return answer.Trim().Split(Globol.data_separ);
        }

        /// <summary>
        /// Sets each reported field and its flag; a line that names no field is ignored.
        /// </summary>
        public static _PrinterConfig ParsePrinterConfig(string answer)
        {
            _PrinterConfig config = new _PrinterConfig();
            // The answer has no END line, because ReadAnswer stops before it.
            foreach (string line in answer.Split('\n'))
            {
                int at = line.IndexOf('=');
                // at > 0 skips lines without "=" and lines that start with it; the name before "="
                // must match a public field exactly.
                FieldInfo field = at > 0 ? typeof(_PrinterConfig).GetField(line.Substring(0, at)) : null;
                if (field == null)
                {
                    continue;
                }
                // Values are converted in invariant culture to the field's type: "Speed=4" sets
                // Speed to 4, and then SpeedFlag to 1 below. A value that does not convert, such
                // as "Speed=fast", throws, and the whole parse fails.
                field.SetValue(config, Convert.ChangeType(line.Substring(at + 1), field.FieldType, CultureInfo.InvariantCulture));
                // Fields without a partner flag, such as Edition, are set alone.
                FieldInfo flag = typeof(_PrinterConfig).GetField(field.Name + "Flag");
                if (flag != null)
                {
                    flag.SetValue(config, 1);
                }
            }
            return config;
        }

        /// <summary>
        /// The request line, then data's fields as Field=Value, then END. Flags and the dialogs'
        /// bool results are not sent, and of a _PrinterConfig only what taken allows.
        /// </summary>
        public static string WriteRequest(string command, object data, string tab)
        {
            // With no data the request is just the command and END: WriteRequest("GETCONFIG",
            // null, null) gives "GETCONFIG\nEND\n".
            StringBuilder request = new StringBuilder(command + "\n");
            foreach (FieldInfo field in data == null ? new FieldInfo[0] : data.GetType().GetFields())
            {
                object value = field.GetValue(data);
                // Skipped are null strings, every bool (Enable, DataEnable) and every XFlag; a
                // _PrinterConfig field must also pass taken. The tab matters only for a
                // _PrinterConfig.
                if (value == null || value is bool || field.Name.EndsWith("Flag") || (data is _PrinterConfig && !taken((_PrinterConfig)data, field, value, tab)))
                {
                    continue;
                }
                // Invariant culture keeps "." as the decimal point whatever the PC's culture,
                // matching how ParsePrinterConfig reads values.
                request.Append(field.Name + "=" + Convert.ToString(value, CultureInfo.InvariantCulture) + "\n");
            }
            return request.Append("END\n").ToString();
        }

        /// <summary>
        /// A setting goes when the printer reported it (its flag is 1; without a flag, it is not
        /// 0), takes it back, and belongs to the tab's group: the wireless (WiFi*) fields for "W",
        /// the others for any other tab.
        /// </summary>
        static bool taken(_PrinterConfig config, FieldInfo field, object value, string tab)
        {
            FieldInfo flag = typeof(_PrinterConfig).GetField(field.Name + "Flag");
            // With tab "G": Speed with SpeedFlag 1 goes; Speed with SpeedFlag 0 stays even if
            // nonzero; WiFiSSID stays because it starts with WiFi. With tab "W", WiFiSSID goes if
            // not null, and WiFiEapType only if not 0. A null tab counts as not "W".
            return (flag != null ? (int)flag.GetValue(config) == 1 : !value.Equals(0)) && Array.IndexOf(read_only, field.Name) < 0 &&
                field.Name.StartsWith("WiFi") == (tab == "W");
        }

        /// <summary>
        /// Sends a request to the printer by its interface (its USB port through RS232Comm, else
        /// TCP to its IP at the PrinterPort setting) and returns the answer's lines before END.
        /// Both are text in BIG5, as RS232Comm reads it.
        /// </summary>
        public static string SendRequest(Form1.Discovery_Data dd, string request)
        {
            // The whole request is encoded once and sent as bytes on either path.
            byte[] bytes = Encoding.GetEncoding("BIG5").GetBytes(request);
            // The interface text chooses the path; the port name is row_data[1] and the IP is
            // row_data[2].
            if (dd._interface.Equals(Globol.interface_usb))
            {
                RS232Comm comm = new RS232Comm();
                IntPtr handle = IntPtr.Zero;
                // Only PortName is set; every b* index is left at 0.
                if (!comm.OpenRS232Port(ref handle, new _RS232S { PortName = dd.row_data[1] }))
                {
                    throw new IOException("Port Open Error: " + dd.row_data[1]);
                }
                try
                {
                    comm.ClearRS232Buffer(handle);
                    // A short write counts as failure; the IOException it raises is what
                    // Form1.discover catches to pass over a port.
                    if (comm.RS232SendData(handle, bytes, (uint)bytes.Length) != bytes.Length)
                    {
                        throw new IOException("Data Transmission Error: " + dd.row_data[1]);
                    }
                    char[] one = new char[1];
                    // Reads one character at a time; any result other than exactly one character
                    // read makes ReadAnswer throw IOException.
                    return ReadAnswer(() => comm.RS232ReadData(handle, one, 1) == 1 ? one[0] : -1);
                }
                finally
                {
                    // Runs after the answer or after any exception, so the port is closed on every
                    // path past a successful open.
                    CloseHandle(handle);
                }
            }
            using (TcpClient client = new TcpClient())
            {
                // A read that waits more than five seconds throws IOException from the stream.
                client.ReceiveTimeout = 5000;
                client.Connect(dd.row_data[2], int.Parse(Setting("PrinterPort")));
                NetworkStream stream = client.GetStream();
                stream.Write(bytes, 0, bytes.Length);
                // StreamReader.Read returns -1 when the printer closes the connection, and
                // ReadAnswer turns that into an error.
                return ReadAnswer(new StreamReader(stream, Encoding.GetEncoding("BIG5")).Read);
            }
        }

        static string ReadAnswer(Func<int> read_char)
        {
            // Seeded with "\n" so that an END on the very first line also matches "\nEND\n".
            StringBuilder answer = new StringBuilder("\n");
            // END must be a whole line ending in "\n": "SEND\n" does not match, and with "\r\n"
            // line endings the loop reads on until read_char fails.
            while (!answer.ToString().EndsWith("\nEND\n"))
            {
                int c = read_char();
                if (c < 0)
                {
                    throw new IOException("Data Receiving Error");
                }
                answer.Append((char)c);
            }
            // Drops the seed "\n" and the "END\n": "\nSpeed=4\nEND\n" (13 chars) gives ToString(1,
            // 8) = "Speed=4\n", and a bare "END\n" gives "".
            return answer.ToString(1, answer.Length - 5);
        }
    }
}
