/*
 * Holds the address and TCP port that NetPrinterHelper connects to when it prints to a network
 * printer.
 */
namespace RenteRa
{
    public class M_NetPrinter
    {
        private string _ip;
        private int _remotePort;

        public int RemotePort
        {
            get { return _remotePort; }
            set { _remotePort = value; }
        }

        public string IP
        {
            get { return _ip; }
            set { _ip = value; }
        }

        /// <summary>
        /// Starts with an empty address and port 9000.
        /// </summary>
        public M_NetPrinter()
        {
            _ip = "";
            _remotePort = 9000;
        }
    }
}
