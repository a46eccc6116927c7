/*
 * Pairs a UdpClient with the remote IPEndPoint it talks to, nested inside MainWindow.
 */
using System.Net;
using System.Net.Sockets;
using System.Windows;
using Window = System.Windows.Window;

namespace zenvaRex
{
    public partial class MainWindow : Window
    {
        public struct UDPState
        {
            public UdpClient client;
            public IPEndPoint endPoint;
        }
    }
}
