using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace EvmeRix.Tests
{
    /// <summary>
    /// Run by the tests as `mono EvmeRix.Tests.exe [NAME=TEXT ...] CLICK NAME` in a copy of the
    /// output folder that run/EvmeRix-setup.py has filled, so that Application.StartupPath, where
    /// EvmeRix keeps its databases, BWDB and Logs, is that folder. It opens EvmeRix's window Home
    /// as Program.Main does, finds its controls and menu items by name, types the texts, clicks
    /// CLICK as a user does (PerformClick) and writes the Text of the last NAME to result.txt.
    /// </summary>
    public static class Driver
    {
        public static void Main(string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.Combine(dir, "Desktop"));
            Environment.SetEnvironmentVariable("PUBLIC", Path.Combine(dir, "Public"));
            var home = new EvmeRix.form.Home();
            home.Show();
            Application.DoEvents();
            foreach (string set in args.Where(a => a.Contains("=")))
                ((Control)Find(home, set.Substring(0, set.IndexOf('=')))).Text = set.Substring(set.IndexOf('=') + 1);
            object click = Find(home, args[args.Length - 2]);
            if (click is ToolStripItem) ((ToolStripItem)click).PerformClick();
            else ((Button)click).PerformClick();
            object shown = Find(home, args.Last());
            File.WriteAllText(Path.Combine(dir, "result.txt"), shown is Control ? ((Control)shown).Text : ((ToolStripItem)shown).Text);
        }

        /// <summary>The control, or the item of a menu, status bar or context menu, of that name.</summary>
        static object Find(Control home, string name)
        {
            List<Control> controls = All(home).ToList();
            return controls.FirstOrDefault(c => c.Name == name) ?? (object)controls.OfType<ToolStrip>()
                .Concat(controls.Select(c => c.ContextMenuStrip).Where(m => m != null))
                .SelectMany(s => s.Items.Find(name, true)).First();
        }

        static IEnumerable<Control> All(Control control)
        {
            return new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(All));
        }
    }
}
