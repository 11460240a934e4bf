/*
 * Sends raw print bytes to a network printer over one TCP connection that is created when first
 * needed. Model must first be set to an M_NetPrinter, which supplies the address GetSocket
 * connects to. Print turns text into bytes through PrinterContent.GetByte and sends them through
 * PrintNew. If a send fails, it discards the socket, reconnects and tries once more. All methods
 * share the one socket until Close or a failed send clears it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace RenteRa
{
    public class NetPrinterHelper : IPrinterHelper
    {
        private Socket _socket;
        private M_NetPrinter _printer;
        private object _model;

        /// <summary>
        /// Returns false when no model is set. Otherwise it connects on first use, so a refused
        /// connection is raised here as an exception.
        /// </summary>
        public bool Open()
        {
            if (_printer == null)
            {
                return false;
            }
            return GetSocket().Connected;
        }

        /// <summary>
        /// Returns null when no model is set. IPAddress.Parse needs a literal address, so the
        /// default empty IP cannot be parsed.
        /// </summary>
        private Socket GetSocket()
        {
            if (_socket == null)
            {
                if (_printer != null)
                {
                    Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    socket.Connect(IPAddress.Parse(_printer.IP), _printer.RemotePort);
                    _socket = socket;
                }
            }
            return _socket;
        }

        public List<string> GetPrinterList()
        {
            return new List<string>();
        }

        public bool Print(string data, Encoding _Encode)
        {
            byte[] bytes = PrinterContent.GetByte(data, _Encode);
            return Print(bytes);
        }

        public bool Print(byte[] data)
        {
            try
            {
                bool success = PrintNew(data);
                if (!success)
                {
                    if (_socket != null)
                    {
                        _socket.Close();
                        _socket.Dispose();
                    }
                    _socket = null;
                    _socket = GetSocket();
                    success = PrintNew(data);
                }
                return success;
            }
            catch (Exception e)
            {
                LogFileHelper.LoggerManagerHelp.AddFatal("Printer.log", e);
                return false;
            }
        }

        /// <summary>
        /// Sends the whole buffer on the cached socket and creates the socket if needed. Any
        /// exception is logged and turned into false so that Print can retry.
        /// </summary>
        public bool PrintNew(byte[] data)
        {
            bool success = false;
            try
            {
                var sk = _socket;
                if (sk == null)
                {
                    sk = GetSocket();
                }

                if (sk != null)
                {
                    sk.Send(data);
                    success = true;
                }
                else
                {
                    success = false;
                }
            }
            catch (Exception e)
            {
                LogFileHelper.LoggerManagerHelp.AddFatal("Printer.log", e);
                success = false;
            }
            return success;
        }

        public bool Close()
        {
            try
            {
                // The socket is disconnected before it is disposed, and clearing the field makes
                // the next GetSocket open a fresh connection.
                if (_socket != null)
                {
                    _socket.Disconnect(true);
                    _socket.Close();
                    _socket.Dispose();
                    _socket = null;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public object Model
        {
            get
            {
                return _model;
            }
            set
            {
                // Only M_NetPrinter is accepted. Replacing the model does not reset a socket that
                // is already connected.
                if (value is M_NetPrinter)
                {
                    _model = value;
                }
                else
                {
                    throw new Exception("Model类型不正确");
                }

                _printer = (M_NetPrinter)value;
            }
        }
    }
}
