using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using example;
using litsdk;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace litcef.Tests
{
    /// <summary>
    /// The example host's window, on a UI thread of its own, for every test; Chromium ends with it.
    /// </summary>
    public sealed class Host : IDisposable
    {
        public static HostForm Window;

        public Host()
        {
            var shown = new ManualResetEventSlim();
            var ui = new Thread(() =>
            {
                Window = new HostForm();
                Window.Shown += (s, e) => shown.Set();
                Application.Run(Window);
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            shown.Wait();
        }

        public void Dispose()
        {
            Window.Invoke(new Action(Window.Close));
            Cef.Shutdown();
        }

        /// <summary>
        /// Runs the activities as the example host does and gives what they printed; throws what
        /// ended the run.
        /// </summary>
        public static string Run(ActivityContext context, params ProcessActivity[] activities)
        {
            var log = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(log));
            var error = Program.Run(context, activities);
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            if (error != null) throw new Exception(error.GetBaseException().Message);
            return log.ToString();
        }

        /// <summary>
        /// The message of the exception that the activities end in.
        /// </summary>
        public static string Error(params ProcessActivity[] activities) =>
            Assert.ThrowsAny<Exception>(() => Run(new ActivityContext(), activities)).Message;

        public static ActivityContext Context(params (string Name, object Value)[] variables)
        {
            var context = new ActivityContext();
            foreach (var variable in variables) context.Variables[variable.Name] = variable.Value;
            return context;
        }

        static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "litcef-tests")).FullName;

        /// <summary>
        /// Writes a page of the test's own into the tests' folder and gives its file: URL.
        /// </summary>
        public static string Page(string name, string html)
        {
            File.WriteAllText(Path.Combine(Folder, name), html);
            return new Uri(Path.Combine(Folder, name)).AbsoluteUri;
        }

        public static string PathOf(string name) => Path.Combine(Folder, name);

        public static litcef.CefNavigate Open(string url) => new litcef.CefNavigate { Url = url, TimeOutSenconds = 10 };

        public static litcef.CefRunJs Js(string code, string saveVarName) => new litcef.CefRunJs { JsCode = code, SaveVarName = saveVarName };

        /// <summary>
        /// A loopback HTTP server answering each request with the page that respond makes of its
        /// request line, or with nothing when respond gives null.
        /// </summary>
        public static (int Port, List<string> Requests) Serve(Func<string, string> respond)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var requests = new List<string>();
            void Answer(TcpClient client)
            {
                var line = new StreamReader(client.GetStream()).ReadLine();
                lock (requests) requests.Add(line);
                var body = respond(line);
                if (body == null) return;
                var bytes = Encoding.UTF8.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: {Encoding.UTF8.GetByteCount(body)}\r\nConnection: close\r\n\r\n{body}");
                client.GetStream().Write(bytes, 0, bytes.Length);
                client.Close();
            }
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Answer(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return (((IPEndPoint)listener.LocalEndpoint).Port, requests);
        }
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<Host>
    {
    }
}
