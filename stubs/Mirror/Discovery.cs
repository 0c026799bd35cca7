// Stand-in for Mirror.Discovery: a client asks for servers and a server answers, over UDP on
// 127.0.0.1 only (never a broadcast address). Messages carry their public fields as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Mirror.Discovery
{
    public abstract class NetworkDiscoveryBase<Request, Response> : MonoBehaviour
        where Request : NetworkMessage, new() where Response : NetworkMessage, new()
    {
        public int serverBroadcastListenPort = 47777;
        public float ActiveDiscoveryInterval = 3f;
        UdpClient serverUdp, clientUdp;
        float nextRequestAt;

        public virtual void Start() { }

        public static long RandomLong()
        {
            byte[] bytes = new byte[8];
            System.Random.Shared.NextBytes(bytes);
            return BitConverter.ToInt64(bytes, 0);
        }

        /// <summary>Begins answering requests, and stops looking for servers.</summary>
        public void AdvertiseServer()
        {
            clientUdp?.Close();
            clientUdp = null;
            serverUdp?.Close();
            serverUdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, serverBroadcastListenPort));
        }

        /// <summary>Begins asking for servers, again every ActiveDiscoveryInterval seconds, and stops advertising.</summary>
        public void StartDiscovery()
        {
            serverUdp?.Close();
            serverUdp = null;
            clientUdp?.Close();
            clientUdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            nextRequestAt = 0f;
        }

        void OnDestroy()
        {
            serverUdp?.Close();
            clientUdp?.Close();
        }

        void Update()
        {
            if (clientUdp != null && Time.time >= nextRequestAt)
            {
                nextRequestAt = Time.time + ActiveDiscoveryInterval;
                byte[] data = Encode(GetRequest());
                clientUdp.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, serverBroadcastListenPort));
            }
            while (serverUdp != null && serverUdp.Available > 0)
            {
                IPEndPoint from = null;
                byte[] data = serverUdp.Receive(ref from);
                // Mirror's discovery puts a secret handshake number ahead of each message and
                // drops a datagram whose number differs from its own; here no such number is sent
                // or checked, so any datagram on the port is decoded.
                ProcessClientRequest(Decode<Request>(data), from);
            }
            while (clientUdp != null && clientUdp.Available > 0)
            {
                IPEndPoint from = null;
                byte[] data = clientUdp.Receive(ref from);
                ProcessResponse(Decode<Response>(data), from);
            }
        }

        protected virtual void ProcessClientRequest(Request request, IPEndPoint endpoint)
        {
            Response info = ProcessRequest(request, endpoint);
            if (info == null) return;
            byte[] data = Encode(info);
            serverUdp.Send(data, data.Length, endpoint);
        }

        protected abstract Response ProcessRequest(Request request, IPEndPoint endpoint);
        protected abstract Request GetRequest();
        protected abstract void ProcessResponse(Response response, IPEndPoint endpoint);

        static IEnumerable<FieldInfo> Fields(Type t) => t.GetFields(BindingFlags.Instance | BindingFlags.Public);

        // A leading type line keeps a message with no fields from being an empty datagram.
        static byte[] Encode(object message) => Encoding.UTF8.GetBytes(string.Join("\n", new[] { message.GetType().Name }.Concat(
            Fields(message.GetType()).Select(f => f.Name + "=" + Convert.ToString(f.GetValue(message), CultureInfo.InvariantCulture)))));

        static T Decode<T>(byte[] data) where T : new()
        {
            T message = new T();
            foreach (string line in Encoding.UTF8.GetString(data).Split('\n'))
            {
                int i = line.IndexOf('=');
                FieldInfo f = i > 0 ? typeof(T).GetField(line.Substring(0, i)) : null;
                if (f == null || i == line.Length - 1) continue;
                string v = line.Substring(i + 1);
                f.SetValue(message, f.FieldType == typeof(Uri) ? new Uri(v) : Convert.ChangeType(v, f.FieldType, CultureInfo.InvariantCulture));
            }
            return message;
        }
    }
}
