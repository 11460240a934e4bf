/*
 * Sends encoded text or raw bytes to a printer over a serial port. The port comes only from
 * assigning a SerialPort to Model, and Open, Print and Close all act on that shared port. Print
 * reopens a closed port itself, and logs failures and returns false instead of throwing. Close
 * disposes and clears the port, so Model must be set again before the printer can be used.
 */
using LogFileHelper;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using CommonHelper;

namespace RenteRa
{
    public class SerialPortPrinter : IPrinterHelper
    {
        SerialPort _Serial;
        object _Model;
        public bool Open()
        {
            if (this._Serial == null)
            {
                return false;
            }

            if (this._Serial.IsOpen)
            {
                return true;
            }
            else
            {
                this._Serial.Open();
                return this._Serial.IsOpen;
            }
        }

        /// <summary>
        /// The text is first turned into bytes with the given encoding, then sent through the byte
        /// overload.
        /// </summary>
        public bool Print(string data, Encoding _Encode)
        {
            byte[] bytes = PrinterContent.GetByte(data, _Encode);
            return this.Print(bytes);
        }
        public bool Print(byte[] data)
        {
            try
            {
                if (_Serial == null)
                {
                    LoggerManagerHelp.AddFatal(Lan_PublicGlobalParams.Load.str[1444]);
                    return false;
                }
                // A closed port is replaced by a new SerialPort that copies only the port name and
                // baud rate, so other settings on the assigned port fall back to defaults, and
                // Model still holds the old object.
                if (this._Serial.IsOpen == false)
                {
                    string portName = this._Serial.PortName;
                    int baud = this._Serial.BaudRate;
                    this._Serial.Close();
                    _Serial = new SerialPort();
                    _Serial.PortName = portName;
                    _Serial.BaudRate = baud;
                    _Serial.Open();
                }
                _Serial.Write(data, 0, data.Length);
                return true;
            }
            catch (Exception ex)
            {
                LoggerManagerHelp.AddInfo(Lan_PublicGlobalParams.Load.str[1482], ex);
                LoggerManagerHelp.AddInfo(Lan_PublicGlobalParams.Load.str[1512] + data.ByteToString());
            }
            return false;
        }

        public List<string> GetPrinterList()
        {
            List<string> lst = new List<string>();
            // These are the serial port names present on the machine, whether or not a printer is
            // attached.
            string[] names = SerialPort.GetPortNames();
            lst.AddRange(names);
            return lst;
        }

        public bool Close()
        {
            if (this._Serial != null)
            {
                this._Serial.Close();
                this._Serial.Dispose();
                this._Serial = null;
            }
            return true;
        }

        public SerialPortPrinter()
        {
        }

        public object Model
        {
            get
            {
                return _Model;
            }
            set
            {
                // Null fails this check as well, so the port can't be cleared through Model.
                if (!(value is SerialPort))
                {
                    throw new Exception(Lan_PublicGlobalParams.Load.str[1547]);
                }
                _Model = value;
                this._Serial = (SerialPort)value;
            }
        }
    }
}
