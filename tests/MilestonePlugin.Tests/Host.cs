/*
 * Loads the plug-in from the test output folder through a MEF directory catalog. It wraps the
 * plug-in's element tree in containers the way the host would, and places controls in a shown form
 * so they get real window handles. Tests call Load or LoadExport first, then Fill or Show, and use
 * Find and Labels to search a shown control's descendants.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows.Forms;
using TallaRen.Timex.SDK.ExternalSystem;
using TallaRen.Timex.SDK.ExternalSystem.Interfaces;

namespace MilestonePlugin.Tests
{
    /// <summary>Does the host's part: loads the plug-in through MEF, builds its element tree and shows its pages.</summary>
    internal static class Host
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        public static Lazy<IPlugin, IDictionary<string, object>> LoadExport()
        {
            var container = new CompositionContainer(new DirectoryCatalog(Folder, "TallaRen.MilestonePlugin.dll"));
            // Single throws unless the catalog yields exactly one IPlugin export, so a missing
            // export or a second matching export fails the calling test here.
            return container.GetExports<IPlugin, IDictionary<string, object>>().Single();
        }

        public static IPlugin Load() => LoadExport().Value;

        /// <summary>The root container, one child container a camera or server, then FillElements.</summary>
        public static ElementContainer Fill(IPlugin plugin, params (EType Type, string Id, string Name)[] children)
        {
            var root = new ElementContainer(EType.Root, "dvr", "Milestone", "{}");
            foreach (var child in children)
            {
                // The returned object is discarded; passing root as the last argument is what
                // places the child under root, and tests later read it back through root.Children.
                new ElementContainer(child.Type, child.Id, child.Name, null, root);
            }

            plugin.FillElements(null, root);
            return root;
        }

        public static T Show<T>(T control) where T : Control
        {
            var form = new Form();
            form.Controls.Add(control);
            form.Show();
            // Pumps the queued window messages once, so the work that Show starts runs before the
            // caller inspects the control.
            Application.DoEvents();
            return control;
        }

        public static T Find<T>(Control parent, string name) where T : Control =>
            (T)parent.Controls.Find(name, true).Single();

        public static IEnumerable<string> Labels(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(child => (child is Label ? new[] { child.Text } : new string[0]).Concat(Labels(child)));
    }
}
