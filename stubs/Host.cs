// Stand-in for AutoCAD, the host program: started as `mono acad.exe <plug-in dll> [script file]`,
// it loads the plug-in, calls Initialize on its IExtensionApplication classes, and runs the lines
// typed on its command line (and those of the script) as commands: the plug-in's [CommandMethod]
// methods, and its own NEW, LINETYPE name and LAYER.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices
{
    class HostWindow : Form
    {
        readonly TextBox history = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        readonly TextBox commandLine = new TextBox { Dock = DockStyle.Bottom };
        readonly Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        readonly List<IExtensionApplication> extensions = new List<IExtensionApplication>();
        int drawings = 1;

        [STAThread]
        static void Main(string[] args)
        {
            HostWindow window = new HostWindow();
            Application.MainWindow = window;
            window.LoadPlugIn(Assembly.LoadFrom(args[0]));
            if (args.Length > 1)
                window.Shown += (sender, e) => Array.ForEach(File.ReadAllLines(args[1]), window.Run);
            System.Windows.Forms.Application.Run(window);
        }

        HostWindow()
        {
            Text = "AutoCAD (stand-in)";
            Width = 800;
            Height = 500;
            Controls.Add(history);
            Controls.Add(commandLine);
            commandLine.KeyDown += (sender, e) =>
            {
                if (e.KeyCode != Keys.Enter) return;
                Run(commandLine.Text);
                commandLine.Clear();
                e.SuppressKeyPress = true;
            };
            FormClosed += (sender, e) => extensions.ForEach(extension => extension.Terminate());
        }

        void LoadPlugIn(Assembly plugIn)
        {
            foreach (Type type in plugIn.GetTypes())
            {
                if (typeof(IExtensionApplication).IsAssignableFrom(type))
                {
                    IExtensionApplication extension = (IExtensionApplication)Activator.CreateInstance(type);
                    extensions.Add(extension);
                    extension.Initialize();
                }
                foreach (MethodInfo method in type.GetMethods())
                    foreach (CommandMethodAttribute command in method.GetCustomAttributes(typeof(CommandMethodAttribute), false))
                        commands[command.GlobalName] = method;
            }
        }

        internal void Write(string text) => history.AppendText(text);

        void Run(string line)
        {
            Application.Write("\nCommand: " + line);
            string[] words = line.Trim().Split(new[] { ' ' }, 2);
            Database db = HostApplicationServices.WorkingDatabase;
            try
            {
                // In this stub, every call of an instance command makes a new object of its class,
                // whereas AutoCAD keeps one object of the class per document.
                if (commands.TryGetValue(words[0], out MethodInfo method))
                    method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType), null);
                else if (words[0].Equals("NEW", StringComparison.OrdinalIgnoreCase))
                    Application.Write("\n" + Application.DocumentManager.Add("Drawing" + ++drawings).Name + " is current.");
                else if (words[0].Equals("LINETYPE", StringComparison.OrdinalIgnoreCase))
                    ((LinetypeTable)db.LinetypeTableId.GetObject(OpenMode.ForWrite)).Add(new LinetypeTableRecord { Name = words[1] });
                else if (words[0].Equals("LAYER", StringComparison.OrdinalIgnoreCase))
                    foreach (ObjectId id in (LayerTable)db.LayerTableId.GetObject(OpenMode.ForRead))
                    {
                        // LAYER only lists the layers in this stub; AutoCAD's LAYER opens the
                        // Layer Properties Manager.
                        LayerTableRecord layer = (LayerTableRecord)id.GetObject(OpenMode.ForRead);
                        string linetype = ((LinetypeTableRecord)layer.LinetypeObjectId.GetObject(OpenMode.ForRead)).Name;
                        Application.Write($"\n{layer.Name}  colour {layer.Color}  linetype {linetype}  line weight {layer.LineWeight}");
                    }
                else
                    Application.Write("\nUnknown command");
            }
            catch (System.Exception e)
            {
                Application.Write("\n" + (e.InnerException ?? e).Message);
            }
        }
    }
}
