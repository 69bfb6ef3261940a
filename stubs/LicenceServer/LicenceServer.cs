// Stands in for the vendor's activation/deactivation web service, which cannot be had. It
// refuses every request. It listens on 127.0.0.1 only and is reached as an HTTP proxy (the
// request line carries the service's absolute URL); each answer is a SOAP 1.1 envelope whose
// <operation>Response, named after the operation in the request body, holds the refusal.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace LicenceServerStandIn
{
    public class LicenceServer
    {
        public const string REFUSAL = "This licence server refuses every request.";

        private TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        try
                        {
                            answer(client.GetStream());
                        }
                        catch (Exception)
                        {
                            // A broken request gets no answer; wait for the next one.
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Stop() ends the accept.
            }
        }

        private void answer(NetworkStream stream)
        {
            string head = "";
            while (!head.EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new IOException("Connection closed");
                }
                head += (char)b;
            }
            if (head.IndexOf("100-continue", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
            }
            int length = int.Parse(Regex.Match(head, @"Content-Length:\s*(\d+)", RegexOptions.IgnoreCase).Groups[1].Value);
            byte[] body = new BinaryReader(stream).ReadBytes(length);
            string operation = Regex.Match(Encoding.UTF8.GetString(body), @"Body[^>]*>\s*<(?:\w+:)?(\w+)").Groups[1].Value;
            string envelope = "<S:Envelope xmlns:S=\"http://schemas.xmlsoap.org/soap/envelope/\"><S:Body><ns2:" + operation
                + "Response xmlns:ns2=\"http://webservice.ear.store.systemic/\"><return>" + REFUSAL + "</return></ns2:"
                + operation + "Response></S:Body></S:Envelope>";
            write(stream, "HTTP/1.1 200 OK\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: "
                + Encoding.UTF8.GetByteCount(envelope) + "\r\nConnection: close\r\n\r\n" + envelope);
        }

        private void write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
