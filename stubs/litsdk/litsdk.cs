// Stand-in for litsdk, the SDK that the RPA host hands to its plug-ins (no registry serves it):
// only the types and members that litcef uses, doing their work in the plainest form.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace litsdk
{
    /// <summary>
    /// The host's side of the plug-in: the host sets each delegate.
    /// </summary>
    public static class API
    {
        public static Action<string> WriteLog;
        public static Func<Form> GetMainForm;
        public static Action<UserControl> AddTabPage;
        public static Action<UserControl> CloseTabPage;
        public static Func<List<UserControl>> GetTabPages;
        public static Action<string, List<string>> SetXPath;

        /// <summary>
        /// Null at run time; the host sets it while a flow is designed.
        /// </summary>
        public static Func<ActivityContext> GetDesignActivityContext;
    }

    /// <summary>
    /// The flow's variables, each a string, an int or a list of strings.
    /// </summary>
    public class ActivityContext
    {
        public readonly Dictionary<string, object> Variables = new Dictionary<string, object>();
        public CancellationToken Token;

        public bool ContainsStr(string name) => Get(name) is string;
        public bool ContainsInt(string name) => Get(name) is int;
        public bool ContainsList(string name) => Get(name) is List<string>;
        public string GetStr(string name) => Get(name) as string;
        public void SetVarStr(string name, string value) => Variables[name] = value;
        public void SetVarInt(string name, int value) => Variables[name] = value;
        public void SetVarList(string name, List<string> value) => Variables[name] = value;
        public void AddVarListList(string name, List<string> items) => ((List<string>)Variables[name]).AddRange(items);

        /// <summary>
        /// Puts the value of each string or int variable written {name} into the text.
        /// </summary>
        public string ReplaceVar(string text) => Regex.Replace(text, @"\{([^{}]+)\}",
            m => Get(m.Groups[1].Value) is object v && !(v is List<string>) ? v.ToString() : m.Value);

        public void ThrowIfCancellationRequested() => Token.ThrowIfCancellationRequested();

        object Get(string name) => Variables.TryGetValue(name ?? "", out var v) ? v : null;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityInfo : Attribute
    {
        public string Name { get; set; }
        public bool IsFront { get; set; }
        public bool IsWinForm { get; set; }
        public string RefFile { get; set; }
        public int Index { get; set; }
    }

    public enum ActivityGroup { WebBrowser, Tab, Cef, hy }

    /// <summary>
    /// An activity of a flow: the host calls ShowConfig while the flow is designed, then Validate
    /// and Execute when it runs.
    /// </summary>
    public abstract class ProcessActivity
    {
        public virtual ActivityGroup Group => ActivityGroup.Cef;

        public abstract void Execute(ActivityContext context);

        public virtual void Validate(ActivityContext context)
        {
        }

        /// <summary>
        /// The host's settings panel in its plainest form: a modal dialog with a PropertyGrid.
        /// </summary>
        public virtual void ShowConfig()
        {
            using (var form = new Form { Text = GetType().Name })
            {
                form.Controls.Add(new PropertyGrid { SelectedObject = this, Dock = DockStyle.Fill });
                form.ShowDialog();
            }
        }
    }
}
