using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace EvmeRix.Tests
{
    /// <summary>
    /// Run by the tests as `mono EvmeRix.Tests.exe TYPE HANDLER [FIELD=TEXT ...] FIELD` in a copy
    /// of the output folder that run/EvmeRix-setup.py has filled, so that Application.StartupPath,
    /// where EvmeRix keeps its databases, BWDB and Logs, is that folder. It makes EvmeRix's control
    /// or form TYPE, sets the Text of the named fields, calls the event handler as a click does and
    /// writes the Text of the last FIELD to result.txt.
    /// </summary>
    public static class Driver
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public static void Main(string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.Combine(dir, "Desktop"));
            Environment.SetEnvironmentVariable("PUBLIC", Path.Combine(dir, "Public"));
            object o = Activator.CreateInstance(typeof(EvmeRix.form.Home).Assembly.GetType(args[0]));
            foreach (string set in args.Skip(2).Where(a => a.Contains("=")))
                Text(o, set.Substring(0, set.IndexOf('=')), set.Substring(set.IndexOf('=') + 1));
            o.GetType().GetMethod(args[1], Any).Invoke(o, new object[] { null, EventArgs.Empty });
            File.WriteAllText(Path.Combine(dir, "result.txt"), Text(o, args.Last(), null));
        }

        static string Text(object o, string field, string text)
        {
            object control = o.GetType().GetField(field, Any).GetValue(o);
            PropertyInfo p = control.GetType().GetProperty("Text");
            if (text != null) p.SetValue(control, text);
            return (string)p.GetValue(control);
        }
    }
}
