/*
 * Provides helpers for the metadata finder tests. LocalResponder listens on a free loopback port
 * and installs itself as the default web proxy. A background thread answers each connection with
 * one response from the answer function, logging the request path. Dispose restores the earlier
 * proxy and stops the listener, which ends that thread. TestCallback turns the finders' callbacks
 * into a result a test can block on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace SmartConverterPro.Tests
{
    /// <summary>
    /// A small HTTP responder on 127.0.0.1, set as the web proxy, so the finders' requests for the
    /// catalogues arrive here with absolute URIs. answer maps a request path (and query) to a body,
    /// or null for a 500.
    /// </summary>
    public class LocalResponder : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which is read back after Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Func<Uri, string> answer;
        /// <summary>
        /// Captured before the constructor replaces it, so Dispose can restore it.
        /// </summary>
        private readonly IWebProxy proxy = WebRequest.DefaultWebProxy;
        public readonly List<string> Paths = new List<string>();

        public LocalResponder(Func<Uri, string> answer)
        {
            this.answer = answer;
            listener.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            new Thread(serve) { IsBackground = true }.Start();
        }

        private void serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                        Uri uri = new Uri(reader.ReadLine().Split(' ')[1]);
                        // Reads past the headers up to the blank line; no request body is read.
                        while (reader.ReadLine() != "")
                        {
                        }
                        // Locked because tests read Paths from their own thread.
                        lock (Paths)
                        {
                            Paths.Add(uri.AbsolutePath);
                        }
                        string body = answer(uri);
                        byte[] data = Encoding.UTF8.GetBytes(body ?? "error");
                        // A null answer becomes a 500 with body "error". Content-Length and
                        // Connection: close let the client read a complete reply before the using
                        // block closes the socket.
                        byte[] head = Encoding.ASCII.GetBytes((body == null ? "HTTP/1.1 500 Internal Server Error" : "HTTP/1.1 200 OK")
                            + "\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(data, 0, data.Length);
                    }
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        /// <summary>
        /// A local port nothing listens on.
        /// </summary>
        public static int ClosedPort()
        {
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            // The port is bound and released, so a connection made soon after is refused, unless
            // some other socket takes the port first.
            closed.Stop();
            return port;
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = proxy;
            listener.Stop();
        }
    }

    /// <summary>
    /// Collects the finders' callbacks and lets a test wait for each report in turn.
    /// </summary>
    public class TestCallback : MetadataCallback
    {
        /// <summary>
        /// A ManualResetEvent stays set until Wait resets it, so a callback that arrives before
        /// Wait is called is not lost.
        /// </summary>
        private readonly ManualResetEvent done = new ManualResetEvent(false);
        public Dictionary<String, Object> Meta;
        /// <summary>
        /// Set only by the search-results callback and never cleared, so it shows whether the
        /// finder stopped at the search results.
        /// </summary>
        public bool SearchResults;

        public void metadataReceived(Dictionary<String, Object> meta)
        {
            Meta = meta;
            done.Set();
        }

        public void metadataSearchResultsReceived(Dictionary<String, Object> meta)
        {
            Meta = meta;
            SearchResults = true;
            done.Set();
        }

        public void metadataPosterDownloadFinished()
        {
        }

        public Dictionary<String, Object> Wait()
        {
            // The finders call back from their own work, so the wait is bounded. Reset readies the
            // event for a later callback, which would overwrite Meta.
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(10)), "no callback within 10 s");
            done.Reset();
            return Meta;
        }
    }
}
