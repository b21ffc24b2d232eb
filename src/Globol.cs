namespace NewDiagTool
{
    /// <summary>
    /// Values shared by the windows and the printer protocol.
    /// </summary>
    public static class Globol
    {
        /// <summary>
        /// Separates the parts of a discovery answer, and a printer's mac from a value handed to
        /// ProfileForm.process_data.
        /// </summary>
        public static char data_separ = '\t';

        /// <summary>
        /// The first entry of ProfileForm's printer list: every listed printer.
        /// </summary>
        public static string str_all = "All printers";

        /// <summary>
        /// Form1.Discovery_Data._interface of a printer reached through its USB (virtual COM) port.
        /// </summary>
        public static string interface_usb = "USB";

        public static bool _support_kcodes_module = false;
        public static bool _support_gainspan_module = false;
    }
}
