/*
 * Keeps a single static TCP connection to the event server, sends serialized event XML over it and
 * turns incoming XML frames back into event objects. Send opens the connection when needed. A
 * successful connect starts a background thread that polls the socket, decodes UTF-8 into the
 * shared _Xml buffer, cuts out each complete XML document and passes it to DeserializeEvent.
 * DeserializeEvent picks the event class by the root element name and calls its Process, which
 * raises that class's static event. InitialiseLibrary has to run first, because IsConnected throws
 * while the host or port is unset.
 */
using SyroLio.Mobile.Core.Events;
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace SyroLio.Mobile.Core
{
    static public class EventHandlerClient
    {
        static string _url;
        static int _IPPort;

        /// <summary>
        /// The socket is used both by the thread that calls Send and by the receive thread;
        /// Disconnect sets it back to null.
        /// </summary>
        static private Socket _ClientSocket;
        /// <summary>
        /// Loop flag of the receive thread; Disconnect clears it so the thread leaves its loop
        /// after the current pass.
        /// </summary>
        static private bool _bRun = false;

        /// <summary>
        /// Received text that has not yet been taken out as a complete frame; frames are cut from
        /// its front.
        /// </summary>
        static private string _Xml = "";

        /// <summary>
        /// Keeps the bytes of a character split between two reads until the rest arrives.
        /// </summary>
        static private readonly Decoder _Utf8 = Encoding.UTF8.GetDecoder();

        static public bool Connected
        {
            get { return IsConnected(); }
            // Setting true connects only when no connection is open; setting false always
            // disconnects.
            set { if (value == true) Connect(); else Disconnect(); }
        }
        static public void InitialiseLibrary(string url, int port)
        {
            _url = url;
            _IPPort = port;
            // Any existing connection is closed, so the next send reconnects to the new address.
            Disconnect();
        }

        static public void Send(string sXml)
        {
            try
            {
                Connect();
                var sendBuffer = Encoding.UTF8.GetBytes(sXml);
                var size = _ClientSocket.Send(sendBuffer);
                // A partial send is treated as a broken link: the socket is closed and the message
                // is not sent again.
                if (size != sendBuffer.Length)
                    Disconnect();
            }
            catch (Exception)
            {
                // Failures end here, including the ApplicationException from Connect, so a caller
                // of Send sees no error.
                Disconnect();
            }
        }
        static private Thread readThread;
        /// <summary>
        /// Throws until InitialiseLibrary has set a non-zero port and a non-empty host, so even
        /// reading Connected needs that set-up first.
        /// </summary>
        static bool IsConnected()
        {
            if (_IPPort == 0)
                throw new ApplicationException("Error, remote IP port must be defined.");
            if (String.IsNullOrEmpty(_url))
                throw new ApplicationException("Error, remote IP address must be defined.");

            if (_ClientSocket == null)
                return false;
            else
                return _ClientSocket.Connected;
        }
        static void Connect()
        {
            System.Console.WriteLine("Connect");
            if (Connected)
                return;

            try
            {
                // Only the first address that DNS returns is tried.
                IPAddress serverAddress = Dns.GetHostAddresses(_url)[0];
                IPEndPoint localEndPoint = new IPEndPoint(serverAddress, _IPPort);
                _ClientSocket = new Socket(serverAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                _ClientSocket.Connect(localEndPoint);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Unable to connect to the EventHandler - " + ex.Message);
            }
            // The reader thread starts only after a successful connect, and each reconnect starts
            // a new one.
            if (_ClientSocket.Connected)
            {
                _bRun = true;
                readThread = new Thread(new ThreadStart(ReceiveData));
                readThread.Name = "EV Receive Data";
                readThread.IsBackground = true;
                readThread.Start();
            }
        }
        static void Disconnect()
        {
            System.Console.WriteLine("Disconnect");
            try
            {
                _bRun = false;
                // Half-received text belongs to the stream being closed, so it is dropped.
                _Xml = "";

                if (_ClientSocket != null)
                {
                    // A socket whose connect failed cannot be shut down, but is still closed.
                    if (_ClientSocket.Connected)
                        _ClientSocket.Shutdown(SocketShutdown.Both);
                    _ClientSocket.Close();
                    _ClientSocket = null;
                }
                Thread.Sleep(100);
            }
            catch (Exception )
            { }
        }

        /// <summary>
        /// Finds the first complete XML document in the text: an XML declaration followed by either
        /// an element with its matching close tag (backreference \4) or a self-closing element.
        /// Both outputs stay 0 when nothing complete has arrived. Example: for junk&lt;?xml
        /// version="1.0"?&gt;&lt;evA&gt;1&lt;/evA&gt; the match starts at 4 and is 33 characters
        /// long.
        /// </summary>
        static void FullXmLframeLen(string Xml, out int iPos, out int iNbCar)
        {
            iPos = 0;
            iNbCar = 0;
            // Ignore les fins de balises réelles par l'utilisation d'une expression régulière de balise
            string regexFindTag = "<\\?xml(.*?)\\?>((<([A-Za-z][A-Za-z0-9_]*)[^>]*>(.*?)</\\4>)|(<([A-Za-z][A-Za-z0-9_]*)[^>]*//*>))";

            Match match = Regex.Match(Xml, regexFindTag);
            if (match.Success)
            {
                iPos = match.Groups[0].Index;
                iNbCar = match.Length;
            }
        }

        // Reads the response data from the server
        static void ReceiveData()
        {
            System.Console.WriteLine("ReceiveData");
            while (_bRun)
            {
                try
                {
                    Thread.Sleep(100);
                    // Poll reporting readable while no bytes are available means the peer has
                    // closed the connection.
                    if ((_ClientSocket.Poll(10, SelectMode.SelectRead) == true) &&
                        (_ClientSocket.Available == 0))
                    {
                        Disconnect();
                    }
                    else
                    {
                        while (_ClientSocket.Available > 0)
                        {
                            // The buffer is sized to what is available right now; bytes that
                            // arrive later are read on the next pass of this loop.
                            byte[] receiveBytes = new byte[_ClientSocket.Available];
                            int nbByte = _ClientSocket.Receive(receiveBytes, receiveBytes.Length, 0);
                            char[] receiveChars = new char[_Utf8.GetCharCount(receiveBytes, 0, nbByte)];
                            // Decoded text is appended, so a frame can be built up over several
                            // reads.
                            _Xml += new string(receiveChars, 0, _Utf8.GetChars(receiveBytes, 0, nbByte, receiveChars, 0));

                            int iPos;
                            int iNbByte;
                            // Every complete frame already in the buffer is handled before more
                            // bytes are read; the loop stops at the first failed match.
                            do
                            {
                                FullXmLframeLen(_Xml, out iPos, out iNbByte);
                                if (iNbByte > 0)
                                {
                                    DeserializeEvent(_Xml.Substring(iPos, iNbByte));
                                    // Removing iPos + iNbByte characters also drops any text in
                                    // front of the frame. In the example above, 37 characters go.
                                    _Xml = _Xml.Remove(0, iNbByte + iPos);
                                }
                            }
                            while (iNbByte > 0);
                        }
                    }
                }
                catch (Exception)
                {
                    // On any error one character is dropped from the front of the buffer, so
                    // repeated failures wear the buffer down instead of hitting the same text
                    // without end.
                    if (_Xml.Length > 0)
                        _Xml = _Xml.Substring(1);
                }
            }
        }
        /// <summary>
        /// The root element name picks the type in SyroLio.Mobile.Core.Events, so
        /// &lt;evBusPos_v1&gt; maps to evBusPos_v1. Unknown names and parse errors are only written
        /// to the console, and Process is always called with a null client id.
        /// </summary>
        static void DeserializeEvent(string msgString)
        {
            try
            {
                System.Console.WriteLine("DeserializeEvent " + msgString);
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while parsing.
                doc.XmlResolver = null;
                doc.LoadXml(msgString);

                Assembly assembly = Assembly.GetExecutingAssembly();
                string ceType = "SyroLio.Mobile.Core.Events." + doc.DocumentElement.Name;

                cEHEvent evArg = cEH.Deserialize(assembly.GetType(ceType), msgString) as cEHEvent;
                if (evArg != null)
                    evArg.Process(null);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
    }
}
