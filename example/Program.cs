// Does the map editor's part, which can't be had here: loads the plug-in, opens a map, picks a
// tag and shows the plug-in in a window.
using System;
using System.Windows.Forms;

namespace HostExample
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            HEPlugin.HEPlugin plugin = new HEPlugin.HEPlugin();
            plugin.OpenMap(args[0]);
            plugin.LoadTag(args.Length > 1 ? int.Parse(args[1]) : 0);

            Console.WriteLine(plugin.PluginName());
            Console.WriteLine(plugin.PluginAuthor());
            Console.WriteLine(plugin.GetVersion());
            Console.WriteLine(plugin.GetOpened());
            Console.WriteLine(string.Join(" ", plugin.TagType()));

            Form form = new Form();
            form.Text = plugin.PluginName();
            form.ClientSize = plugin.Size;
            form.Controls.Add(plugin);
            form.FormClosed += delegate { plugin.CloseMap(); };
            Application.Run(form);
        }
    }
}
