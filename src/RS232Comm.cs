using System;
using System.Collections.Specialized;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices; 
namespace NewDiagTool
{
    class RS232Comm
    {
        public bool OpenRS232Port(ref IntPtr RsHandle,
         	Parser._RS232S psRS232Set)
        {
            // FILE_FLAG_OVERLAPPED is required because ReadFile and WriteFile below pass a
            // NativeOverlapped and wait on its event.
            iHandle = Parser.CreateFile(psRS232Set.PortName,
                    Parser.DesiredAccess.GENERIC_WRITE |
                    Parser.DesiredAccess.GENERIC_READ,
                    Parser.ShareMode.FILE_SHARE_READ |
                    Parser.ShareMode.FILE_SHARE_WRITE
                    , IntPtr.Zero, 		            // no security attrs
                    Parser.CreationDisposition.OPEN_EXISTING,
                     Parser.FileAttributes.FILE_FLAG_OVERLAPPED |
                     Parser.FileAttributes.FILE_ATTRIBUTE_NORMAL,
                    IntPtr.Zero);
            // -1 is INVALID_HANDLE_VALUE, returned when the port is missing or already held open.
            if (iHandle == ((IntPtr)(-1)))
            {
                return false;
            }
            // The driver queues are set to RS_INPUT_FILE_LEN (32768) bytes for both input and
            // output.
            if (!Parser.SetupComm(iHandle, RS_INPUT_FILE_LEN, RS_INPUT_FILE_LEN))
            {
                Parser.CloseHandle(iHandle);
                return false;
            }
            // Any bytes pending from before the port was opened are discarded so the first read
            // starts clean.
            Parser.PurgeComm(iHandle, PURGE_TXABORT
                    | PURGE_TXCLEAR | PURGE_RXABORT
                    | PURGE_RXCLEAR);
            RsHandle = iHandle;

            return true;
        }
        
        /// <summary>
        /// Maps the small index codes in psRS232Set to DCB values; an out-of-range code falls back
        /// to 9600 baud, 8 data bits, no parity and one stop bit.
        /// </summary>
        void _SetCommState(IntPtr hComm, Parser._RS232S psRS232Set)
        {
            Parser.Dcb dcb = new Parser.Dcb();
            // The current state is read first so that DCB fields not set below keep their driver
            // values.
            Parser.GetCommState(hComm, ref dcb);
            switch (psRS232Set.bBaudRate)
            {
                case 0:
                    dcb.BaudRate = 2400; break;
                case 1:
                    dcb.BaudRate = 4800; break;
                case 2:
                    dcb.BaudRate = 9600; break;
                case 3:
                    dcb.BaudRate = 19200; break;
                case 4:
                    dcb.BaudRate = 38400; break;
                case 5:
                    dcb.BaudRate = 57600; break;
                case 6:
                    dcb.BaudRate = 115200; break;
                default:
                    dcb.BaudRate = 9600; break;
            }

            switch (psRS232Set.bByteSize)
            {
                case 0:
                    dcb.ByteSize = 7; break;
                case 1:
                    dcb.ByteSize = 8; break;
                default:
                    dcb.ByteSize = 8; break;
            }

            switch (psRS232Set.bParity)
            {
                case 0:
                    dcb.fParity = 0;
                    dcb.Parity = Parser.Parity.None;
                    break;
                case 1:
                    // Odd and even parity set fParity, so that parity errors are checked.
                    dcb.fParity = 1;
                    dcb.Parity = Parser.Parity.Odd;
                    break;
                case 2:
                    dcb.fParity = 1;
                    dcb.Parity = Parser.Parity.Even; break;
                default:
                    dcb.fParity = 0;
                    dcb.Parity = Parser.Parity.None;
                    break;
            }
            switch (psRS232Set.bStopBits)
            {
                case 0:
                    dcb.StopBits = Parser.StopBits.One; break;
                case 1:
                    dcb.StopBits = Parser.StopBits.One5; break;
                case 2:
                    dcb.StopBits = Parser.StopBits.Two; break;
                default:
                    dcb.StopBits = Parser.StopBits.One; break;
            }
            switch (psRS232Set.bHardwareHs)
            {
                case 0:
                    // The empty section and sections 1 and 2 give the RTS and DTR control modes for
                    // codes 0, 1 and 2 (CreateSection takes no maximum below 1); unknown codes are
                    // handled like code 2.
                    dcb.fRtsControl = new BitVector32.Section();
                    dcb.fDtrControl = new BitVector32.Section();
                    dcb.fOutxCtsFlow = 0;
                    dcb.fOutxDsrFlow = 0;
                    break;
                case 1:
                    dcb.fRtsControl = BitVector32.CreateSection(1);
                    dcb.fDtrControl = BitVector32.CreateSection(1);
                    dcb.fOutxCtsFlow = 1;
                    dcb.fOutxDsrFlow = 1;
                    break;
                case 2:
                    dcb.fRtsControl = BitVector32.CreateSection(2);
                    dcb.fDtrControl = BitVector32.CreateSection(2);
                    dcb.fOutxCtsFlow = 1;
                    dcb.fOutxDsrFlow = 1;
                    break;
                default:
                    dcb.fRtsControl = BitVector32.CreateSection(2);
                    dcb.fDtrControl = BitVector32.CreateSection(2);
                    dcb.fOutxCtsFlow = 1;
                    dcb.fOutxDsrFlow = 1;
                    break;
            }

            switch (psRS232Set.bSoftwareHs)
            {
                case 0:
                    dcb.fOutX = 0;
                    dcb.fInX = 0;
                    break;
                case 1:
                    dcb.fOutX = 1;
                    dcb.fInX = 1;
                    break;

                default:
                    dcb.fOutX = 0;
                    dcb.fInX = 0;
                    break;
            }

            Parser.SetCommState(hComm, ref dcb);
        }
        /// <summary>
        /// Resets the ring buffer indexes together with the driver queues so that stale chars are
        /// not returned after the purge.
        /// </summary>
        public void ClearRS232Buffer(IntPtr hComm)
        {
            RS232InPtr = RS232OutPtr = RS232Length = 0;
            RS232WaitTime = 3000;
            Parser.PurgeComm(hComm, PURGE_TXABORT | PURGE_TXCLEAR |
                            PURGE_RXABORT | PURGE_RXCLEAR);
        }
        /// <summary>
        /// Refills the buffer from the port only when it is empty. A BIG5 lead byte alone gives no
        /// char yet, so it reads on until a char comes or a read gets no byte.
        /// </summary>
        bool GetRS232Byte(IntPtr iHandle, ref char Data)
        {
            while (RS232Length == 0 && RS232ReadDataToBuffer(iHandle))
                ;
            if (RS232Length != 0)
            {
                Data = RS232Buffer[RS232OutPtr];
                RS232OutPtr++;
                if (RS232OutPtr >= RS232_BUFFER_SIZE)
                    RS232OutPtr = 0;
                RS232Length--;
                return (true);
            }
            else
            {
                return (false);
            }

        }
        /// <summary>
        /// Stops at the first failed read, so the return value can be less than Length; pData must
        /// hold at least Length chars.
        /// </summary>
        public uint RS232ReadData(IntPtr iHandle, char[] pData,uint Length)
        {
            uint i = 0;
            char Data = (char)0;

            for (; Length > 0; Length--)
            {
                if (!GetRS232Byte(iHandle, ref Data))
                    break;
                pData[i] = Data;
                i++;
            }
            return (i);
        }

        bool RS232ReadDataToBuffer(IntPtr iHandle)
        {
              uint i;
              uint dwTransfer;
              uint dwRes;
              NativeOverlapped osRead = new NativeOverlapped();
              byte[] btData;
                     
                // Create the overlapped event. Must be closed before exiting
                // to avoid a handle leak.

                osRead.EventHandle = Parser.CreateEvent( IntPtr.Zero, 
                 true, false, null);     

                char[] data = new char[RS232_BLOCK];
                btData = Encoding.Default.GetBytes(data);
                // btData stays pinned until the read is over, since an overlapped read can fill it
                // after ReadFile returns.
                GCHandle pinned = GCHandle.Alloc(btData, GCHandleType.Pinned);
                if (!Parser.ReadFile(iHandle, btData,
					(uint)RS232_BLOCK, out dwTransfer, ref osRead))
                {
                      // The wait uses RS232WaitTime (3000 ms unless changed), so a call with no
                      // incoming data blocks for up to about 3 seconds before returning false.
                      dwRes = Parser.WaitForSingleObject(osRead.EventHandle,
                                  (uint)RS232WaitTime);
                      switch (dwRes)
                      {
                            // Read completed.
                          case Parser.WAIT_OBJECT_0:
                              // Passing true makes GetOverlappedResult wait until the read
                              // finishes; a failure counts as zero bytes read.
                              if (!Parser.GetOverlappedResult(iHandle,
                                       ref osRead, out dwTransfer, true ))
                              {
                                  dwTransfer = 0;
                              }
                          break;

                          // Error in the WaitForSingleObject; abort.
                          case Parser.WAIT_TIMEOUT:
                          // A timeout, a failed wait and any other result are all handled alike:
                          // a read still queued is cancelled and its end awaited, so it cannot
                          // complete into osRead and btData once they are gone, and a byte that
                          // came meanwhile is kept; a read that never started is not awaited.
                          default:
                          case 0xFFFFFFFF:
                              if (!Parser.GetOverlappedResult(iHandle, ref osRead, out dwTransfer,
                                       Parser.CancelIoEx(iHandle, ref osRead)))
                              {
                                  dwTransfer = 0;
                              }
                              break;
                      }
                }
                pinned.Free();
                // With RS232_BLOCK = 1 each read yields at most one byte, so a double-byte BIG5
                // character arrives split across calls: the decoder keeps its lead byte until the
                // trail byte comes, and only whole chars are copied below.
                int count = big5.GetChars(btData, 0, (int)dwTransfer, data, 0);
                for(i=0;i<count;i++)
                {
                    // The ring buffer never checks RS232Length against RS232_BUFFER_SIZE before
                    // writing, so more than 65536 unread chars would overwrite the oldest ones.
                    RS232Buffer[RS232InPtr] = data[i];
                    RS232InPtr++;
                    if (RS232InPtr >= RS232_BUFFER_SIZE)
                        RS232InPtr = 0;
                }
                RS232Length += count;
                
                Parser.CloseHandle(osRead.EventHandle);
                if (dwTransfer == 0)
                    return (false);
                else
                    return (true);
        }
        public uint RS232SendData(IntPtr iHandle, byte[] pData,uint Length)
        {
 	              uint dwTransfer=0;
                  uint dwRes;
                  NativeOverlapped osWrite = new NativeOverlapped();
                  IntPtr[] hHandles = new IntPtr[2];                 
                     
                  // Create the overlapped event. Must be closed before exiting
                  // to avoid a handle leak.
                  osWrite.EventHandle = Parser.CreateEvent( IntPtr.Zero, 
                          true, false, null);       

                 hHandles[0] = osWrite.EventHandle;
                 // pData stays pinned while an overlapped write can still read it; the finally
                 // below frees it and closes the event on every return.
                 GCHandle pinned = GCHandle.Alloc(pData, GCHandleType.Pinned);
                 try
                 {
                 if (!Parser.WriteFile(iHandle, pData,
                     Length, ref dwTransfer, ref osWrite))
                 {
                    // 997 is ERROR_IO_PENDING: the overlapped write was queued, so the event must
                    // be waited on before the result is known.
                    if (Marshal.GetLastWin32Error() == 997)
                    {
                        // Only hHandles[0] is waited on, since the count is 1; the WAIT_OBJECT_0 +
                        // 1 case below can never be reached.
                        dwRes = Parser.WaitForMultipleObjects(1, hHandles, false, 65535);
                        switch (dwRes)
                        {
                                // Write completed.
                            case Parser.WAIT_OBJECT_0:
                                Parser.SetLastError(0);
                                if (!Parser.GetOverlappedResult(iHandle, ref osWrite,
                                        out dwTransfer, false))
                                    if (Marshal.GetLastWin32Error() == 995)
                                    {
                                        return (0);
                                    }
                                // A partial write is reported as 0, so callers see either the full
                                // Length or nothing.
                                if (Length != dwTransfer)
                                    return (0);

                                break;
                            case Parser.WAIT_OBJECT_0 + 1:
                                break;

                            case Parser.WAIT_TIMEOUT:

                            default:
                            case 0xffffffff:
                                // The write is cancelled and its end awaited, so it cannot complete
                                // into osWrite once this returns.
                                Parser.GetOverlappedResult(iHandle, ref osWrite, out dwTransfer,
                                    Parser.CancelIoEx(iHandle, ref osWrite));
                                return (0);
                        }
                    }
                    else
                    {
                        return (0);
                    }
                }
                else
                {
                    if (Length != dwTransfer)
                        return (0);
                }

                return (dwTransfer);
                 }
                 finally
                 {
                     pinned.Free();
                     Parser.CloseHandle(osWrite.EventHandle);
                 }
        }
        private static int RS232_BUFFER_SIZE = 1024 * 64;
        private static int RS232WaitTime = 3000;
        private char[] RS232Buffer = new char[RS232_BUFFER_SIZE];
        int RS232InPtr = 0;
        int RS232OutPtr = 0;
        int RS232Length = 0;
        uint RS_INPUT_FILE_LEN = 32768;

        /// <summary>
        /// One byte per ReadFile call, so each decode gives at most one char.
        /// </summary>
        int RS232_BLOCK = 1;
        Decoder big5 = Encoding.GetEncoding("BIG5").GetDecoder();
        IntPtr iHandle = new IntPtr(); 
        const uint PURGE_TXABORT = 0x1;
        const uint PURGE_RXABORT = 0x2;
        const uint PURGE_TXCLEAR = 0x4;
        const uint PURGE_RXCLEAR = 0x8;
       
    }
}
