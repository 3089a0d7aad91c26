// Stand-in for the installer statistics server. It listens on a loopback address, keeps the
// body of every request it receives and answers each with 200 OK.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace InstallerUI.Stubs
{
    public class StatisticsServer : IDisposable
    {
        public const string Address = "http://127.0.0.1:8765/statistics/";

        private readonly HttpListener _listener = new();
        private readonly List<string> _bodies = new();

        public StatisticsServer()
        {
            _listener.Prefixes.Add(Address);
            _listener.Start();
            Task.Run(Listen);
        }

        public string[] Bodies
        {
            get
            {
                lock (_bodies)
                {
                    return _bodies.ToArray();
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                using (StreamReader reader = new(context.Request.InputStream))
                {
                    string body = await reader.ReadToEndAsync();
                    lock (_bodies)
                    {
                        _bodies.Add(body);
                    }
                }

                context.Response.Close();
            }
        }
    }
}
