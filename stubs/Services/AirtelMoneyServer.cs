// Stand-in for the Airtel Money servers (billing): a small HTTP server on 127.0.0.1 serving the
// four addresses that IxtaRo's AirtelMoney calls, in their reply formats. It answers unpaid: the
// status poll says "60019" (not enough funds) and cash-in refuses, unless a test sets Pays.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Stubs
{
    public class AirtelMoneyServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly Random _random = new Random();

        /// <summary>Only a test's own call sets it: the poll then confirms (200) and cash-in accepts.</summary>
        public bool Pays { get; set; }

        /// <summary>"http://127.0.0.1:port/", the value of the AIRTEL_MONEY_SERVER setting.</summary>
        public string BaseAddress { get; }

        /// <summary>Each request as "path?form".</summary>
        public List<string> Requests { get; } = new List<string>();

        public AirtelMoneyServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseAddress = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(BaseAddress);
            _listener.Start();
            Task.Run(Serve);
        }

        /// <summary>Starts a server and points AirtelMoney at it.</summary>
        public static AirtelMoneyServer StartAndUse()
        {
            var server = new AirtelMoneyServer();
            Environment.SetEnvironmentVariable("AIRTEL_MONEY_SERVER", server.BaseAddress);
            return server;
        }

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                string form;
                using (var reader = new StreamReader(context.Request.InputStream))
                    form = reader.ReadToEnd();
                var path = context.Request.Url.AbsolutePath;
                lock (Requests) Requests.Add(path + "?" + (form.Length > 0 ? form : context.Request.Url.Query.TrimStart('?')));
                var reply = Answer(path, Parse(form.Length > 0 ? form : context.Request.Url.Query.TrimStart('?')));
                context.Response.StatusCode = reply == null ? 404 : 200;
                var bytes = Encoding.UTF8.GetBytes(reply ?? "");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        static Dictionary<string, string> Parse(string form)
        {
            var values = new Dictionary<string, string>();
            foreach (var pair in form.Split('&'))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                if (parts.Length == 2)
                    values[WebUtility.UrlDecode(parts[0])] = WebUtility.UrlDecode(parts[1]);
            }
            return values;
        }

        string Answer(string path, Dictionary<string, string> form)
        {
            form.TryGetValue("transID", out var transID);
            switch (path)
            {
                case "/postswitch/epay000.php":
                    // Cash-out start: status digit at index 5, then the USSD code from index 7.
                    return "EPAY00:*128*128*" + _random.Next(100000000, 999999999) + "#";
                case "/airtel_status.php":
                    return "[{\"status\":\"" + (Pays ? "200" : "60019") + "\"}]";
                case "/postswitch/tst-switch-cashin000.php":
                    return "<COMMAND><TRXID>" + transID + "</TRXID><TXNSTATUS>" + (Pays ? "200" : "60019")
                        + "</TXNSTATUS><TXNMESSAGE>" + (Pays ? "Transaction effectuée" : "Transaction refusée")
                        + "</TXNMESSAGE><TXNEXTTRID>" + _random.Next() + "</TXNEXTTRID></COMMAND>";
                case "/switch/tst-paye-ci-status.php":
                    form.TryGetValue("externalID", out var externalID);
                    return "<COMMAND><TRXID>" + externalID + "</TRXID><TXNSTATUS>" + (Pays ? "200" : "60019") + "</TXNSTATUS></COMMAND>";
            }
            return null;
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
