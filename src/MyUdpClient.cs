using System.Net;
using System.Net.Sockets;

namespace zenvaRex
{
    /// <summary>
    /// A UdpClient bound to the given local end point with broadcast on, for the winch and
    /// sound velocity messages that are sent to IPAddress.Broadcast.
    /// </summary>
    public class MyUdpClient : UdpClient
    {
        public MyUdpClient(IPEndPoint localEndPoint) : base(localEndPoint)
        {
            EnableBroadcast = true;
        }
    }
}
