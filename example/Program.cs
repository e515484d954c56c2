// The example host: the shortest host that loads the litcef plug-in, doing the RPA host's part
// (its main window with tabs, the API delegates, a flow's variables and run) and no more.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp;
using litsdk;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace example
{
    /// <summary>
    /// The host's main window: each control that the plug-in adds goes on a tab of its own.
    /// </summary>
    public class HostForm : Form
    {
        readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };

        public HostForm()
        {
            Text = "litcef example host";
            Size = new System.Drawing.Size(1024, 768);
            Controls.Add(tabs);
            API.GetMainForm = () => this;
            API.WriteLog = Console.WriteLine;
            API.SetXPath = (name, xpaths) => Console.WriteLine("XPath: " + string.Join(", ", xpaths));
            API.AddTabPage = control => Invoke(new Action(() =>
            {
                var tab = new TabPage(control.AccessibleName) { Tag = control };
                control.Dock = DockStyle.Fill;
                tab.Controls.Add(control);
                tabs.TabPages.Add(tab);
                tabs.SelectedTab = tab;
            }));
            API.GetTabPages = () => (List<UserControl>)Invoke(new Func<List<UserControl>>(() =>
                tabs.TabPages.Cast<TabPage>().Select(tab => (UserControl)tab.Tag).ToList()));
            API.CloseTabPage = control => Invoke(new Action(() =>
            {
                var tab = tabs.TabPages.Cast<TabPage>().First(t => t.Tag == control);
                tabs.TabPages.Remove(tab);
                tab.Dispose();
            }));
        }
    }

    public static class Program
    {
        /// <summary>
        /// A flow file: its variables (FlowDir, the file's folder as a URL, beside them) and its
        /// activities, each named by its $type.
        /// </summary>
        public static (ActivityContext Context, List<ProcessActivity> Activities) ReadFlow(string path)
        {
            var flow = JObject.Parse(File.ReadAllText(path));
            var context = new ActivityContext();
            context.Variables["FlowDir"] = new Uri(Path.GetDirectoryName(Path.GetFullPath(path)) + "/").AbsoluteUri;
            foreach (var variable in (JObject)flow["variables"])
                context.Variables[variable.Key] = variable.Value.Type == JTokenType.Integer ? (int)variable.Value
                    : variable.Value.Type == JTokenType.Array ? variable.Value.ToObject<List<string>>() : (object)(string)variable.Value;
            var activities = flow["activities"].ToObject<List<ProcessActivity>>(
                JsonSerializer.Create(new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto }));
            return (context, activities);
        }

        /// <summary>
        /// Validates, then executes each activity in order on a background STA thread; gives the
        /// exception that ended the run, if any.
        /// </summary>
        public static Exception Run(ActivityContext context, IEnumerable<ProcessActivity> activities)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    foreach (var activity in activities)
                    {
                        activity.Validate(context);
                        activity.Execute(context);
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return error;
        }

        /// <summary>
        /// example.exe flow.json [--design]
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            var design = args.Contains("--design");
            var (context, activities) = ReadFlow(args.First(a => a != "--design"));
            var cancel = new CancellationTokenSource();
            context.Token = cancel.Token;
            if (design) API.GetDesignActivityContext = () => context;
            var exitCode = 0;
            var form = new HostForm();
            form.FormClosing += (s, e) => cancel.Cancel();
            form.Shown += (s, e) =>
            {
                if (design) activities.ForEach(a => a.ShowConfig());
                Task.Run(() =>
                {
                    var error = Run(context, activities);
                    if (error != null)
                    {
                        Console.WriteLine("Error: " + error.GetBaseException().Message);
                        exitCode = 1;
                    }
                    foreach (var variable in context.Variables)
                        Console.WriteLine(variable.Key + " = " + JsonConvert.SerializeObject(variable.Value));
                    if (!design) form.Invoke(new Action(form.Close));
                });
            };
            Application.Run(form);
            Cef.Shutdown();
            return exitCode;
        }
    }
}
