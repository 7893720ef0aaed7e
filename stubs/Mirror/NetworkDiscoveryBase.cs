// Stand-in for Mirror's network discovery: a server that answers each discovery request that
// reaches its UDP port with the response that the derived class makes. Messages travel as JSON.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace Mirror
{
    public interface NetworkMessage { }

    public abstract class NetworkDiscoveryBase<Request, Response> : MonoBehaviour
        where Request : NetworkMessage
        where Response : NetworkMessage
    {
        public int serverBroadcastListenPort = 47777;

        UdpClient server;

        public void AdvertiseServer()
        {
            StopDiscovery();
            server = new UdpClient(serverBroadcastListenPort);
            _ = Answer(server);
        }

        public void StopDiscovery()
        {
            server?.Dispose();
            server = null;
        }

        protected abstract Response ProcessRequest(Request request, IPEndPoint endpoint);

        /// <summary>
        /// Unlike Mirror, which reads a secret handshake number ahead of each request and drops
        /// requests whose number differs, this stub answers every request it can parse, with no
        /// handshake check.
        /// </summary>
        async Task Answer(UdpClient udp)
        {
            while (true)
            {
                UdpReceiveResult received;
                try
                {
                    received = await udp.ReceiveAsync();
                }
                catch (System.ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }

                Request request;
                try
                {
                    request = JsonUtility.FromJson<Request>(Encoding.UTF8.GetString(received.Buffer));
                }
                catch (System.Text.Json.JsonException)
                {
                    continue;
                }
                byte[] response = Encoding.UTF8.GetBytes(JsonUtility.ToJson(ProcessRequest(request, received.RemoteEndPoint)));
                await udp.SendAsync(response, response.Length, received.RemoteEndPoint);
            }
        }

        void OnDestroy() => StopDiscovery();
    }
}
