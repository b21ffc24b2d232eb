// Stand-in for the label printers (devices that are not on this machine). It plays the printers
// of a data file: answers the DISCOVER datagram for the network printers, serves each network
// printer on its own address (127.0.0.x) at the PrinterPort setting, and the USB printer on a
// pseudo-terminal linked under its port name in the current directory. It keeps each printer's
// settings, changes them on SETCONFIG, and prints each request it receives. Its text is BIG5, as
// the printers'.
// Usage: mono Printers.exe NewDiagTool.exe.config printers.txt
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace PrinterStandIn
{
    class Printer
    {
        /// <summary>Name, MAC, address (IP or USB port name), model, version.</summary>
        public string[] identity;
        public Dictionary<string, string> settings = new Dictionary<string, string>();
    }

    static class Program
    {
        /// <summary>Globol.data_separ of the program.</summary>
        const char data_separ = '\t';

        [DllImport("libc")] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern int open(string path, int flags);
        [DllImport("libc")] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern int symlink(string target, string link);
        const int O_RDWR = 2, O_NOCTTY = 0x100;

        static void Main(string[] args)
        {
            Dictionary<string, string> setting = XDocument.Load(args[0]).Descendants("add")
                .ToDictionary(add => (string)add.Attribute("key"), add => (string)add.Attribute("value"));
            List<Printer> printers = new List<Printer>();
            foreach (string line in File.ReadAllLines(args[1]))
            {
                if (line.StartsWith("["))
                {
                    printers.Add(new Printer { identity = line.Trim('[', ']').Split('|') });
                }
                else if (line.Contains("=") && !line.StartsWith("#"))
                {
                    printers.Last().settings[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                }
            }
            List<Printer> network = printers.Where(p => IPAddress.TryParse(p.identity[2], out _)).ToList();
            foreach (Printer printer in printers)
            {
                if (network.Contains(printer))
                {
                    TcpListener listener = new TcpListener(IPAddress.Parse(printer.identity[2]), int.Parse(setting["PrinterPort"]));
                    listener.Start();
                    new Thread(() => serve(listener, printer)).Start();
                }
                else
                {
                    new Thread(() => serve_usb(printer)).Start();
                }
            }
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Parse(setting["DiscoveryAddress"]), int.Parse(setting["DiscoveryPort"])));
            Console.WriteLine("printers ready");
            while (true)
            {
                IPEndPoint from = null;
                string request = Encoding.ASCII.GetString(udp.Receive(ref from));
                Console.WriteLine("discovery <- " + request);
                foreach (Printer printer in request == "DISCOVER" ? network : new List<Printer>())
                {
                    byte[] answer = Encoding.GetEncoding("BIG5").GetBytes(string.Join(data_separ.ToString(), printer.identity));
                    udp.Send(answer, answer.Length, from);
                }
            }
        }

        /// <summary>
        /// The answer to a request's lines (without END): Field=Value lines, then END.
        /// </summary>
        static byte[] answer(Printer printer, List<string> lines)
        {
            lock (printer)
            {
                Console.WriteLine(printer.identity[0] + " <- " + string.Join(" ", lines));
                StringBuilder answer = new StringBuilder();
                if (lines[0] == "DISCOVER")
                {
                    answer.Append(string.Join(data_separ.ToString(), printer.identity) + "\n");
                }
                else if (lines[0] == "GETCONFIG")
                {
                    foreach (KeyValuePair<string, string> setting in printer.settings)
                    {
                        answer.Append(setting.Key + "=" + setting.Value + "\n");
                    }
                }
                else if (lines[0] == "SETCONFIG")
                {
                    foreach (string line in lines.Skip(1))
                    {
                        printer.settings[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                    }
                }
                return Encoding.GetEncoding("BIG5").GetBytes(answer.Append("END\n").ToString());
            }
        }

        static void serve(TcpListener listener, Printer printer)
        {
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.GetEncoding("BIG5"));
                    List<string> lines = new List<string>();
                    string line;
                    while ((line = reader.ReadLine()) != null && line != "END")
                    {
                        lines.Add(line);
                    }
                    if (line != null)
                    {
                        byte[] bytes = answer(printer, lines);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
        }

        static void serve_usb(Printer printer)
        {
            int master = posix_openpt(O_RDWR | O_NOCTTY);
            grantpt(master);
            unlockpt(master);
            string terminal = Marshal.PtrToStringAnsi(ptsname(master));
            // Held open, so the terminal stays up while the program closes and opens its port.
            open(terminal, O_RDWR | O_NOCTTY);
            File.Delete(printer.identity[2]);
            symlink(terminal, printer.identity[2]);
            Console.WriteLine(printer.identity[0] + " on " + printer.identity[2] + " (" + terminal + ")");
            StringBuilder request = new StringBuilder("\n");
            byte[] one = new byte[1];
            char[] text = new char[1];
            Decoder big5 = Encoding.GetEncoding("BIG5").GetDecoder();
            while ((long)read(master, one, (IntPtr)1) == 1)
            {
                request.Append(text, 0, big5.GetChars(one, 0, 1, text, 0));
                if (request.ToString().EndsWith("\nEND\n"))
                {
                    List<string> lines = request.ToString().Trim('\n').Split('\n').ToList();
                    byte[] bytes = answer(printer, lines.Take(lines.Count - 1).ToList());
                    write(master, bytes, (IntPtr)bytes.Length);
                    request = new StringBuilder("\n");
                }
            }
        }
    }
}
