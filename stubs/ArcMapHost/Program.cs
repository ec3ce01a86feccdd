// The ArcMap host: stands in for ArcMap (ArcGIS Desktop 10.x) starting one add-in, and does ArcMap's part and no more.
// It reads the add-in's Config.esriAddinX, loads the add-in assembly, calls the [StartupObject]'s Initialize with the
// stand-in application (and, for the add-in's Editor part, the Editor) as hook, registers the declared menus and toolbar,
// creates the declared buttons, dockable windows and Editor extension, then runs the commands of its command line.
//   ArcMapHost.exe [add-in folder] command...   (folder default: WeltaTo.ImageConnect/bin/Debug/net48)
// Commands: list | <button id or class name> | extent:xmin,ymin,xmax,ymax (Web Mercator) | new-document | open-document |
//   close-document | start-editing:<layer> | create-feature:<layer>:<shape> | change-feature:<layer>:<oid>:<shape or field=value> |
//   delete-feature:<layer>:<oid> | stop-editing:save|discard | select-layer:<layer> | wait:<seconds> | set:<Setting>=<value>
//   <shape>: xmin,ymin,xmax,ymax or x y,x y,x y,... (a ring), in the layer's coordinates.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using WinForms = System.Windows.Forms;

static class Program
{
    static readonly XNamespace Ns = "http://schemas.esri.com/Desktop/AddIns";
    static MxApplicationClass app;
    static Assembly addIn;
    static Type[] types;
    static readonly List<Tuple<string, string, object>> declared = new List<Tuple<string, string, object>>(); // id, class, instance or failure
    static string lastState = "";

    static int Main(string[] args)
    {
        string folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../WeltaTo.ImageConnect/bin/Debug/net48"));
        if (args.Length > 0 && Directory.Exists(args[0])) { folder = Path.GetFullPath(args[0]); args = args.Skip(1).ToArray(); }

        // ArcMap's main thread is a UI thread: async continuations and their exceptions come back to it.
        WinForms.Application.SetUnhandledExceptionMode(WinForms.UnhandledExceptionMode.CatchException);
        WinForms.Application.ThreadException += (s, e) => Console.WriteLine("  exception: " + Describe(e.Exception));
        AppDomain.CurrentDomain.UnhandledException += (s, e) => Console.WriteLine("  unhandled exception: " + Describe((Exception)e.ExceptionObject));
        SynchronizationContext.SetSynchronizationContext(new UiThread());
        // The user's part for message boxes and modal windows: report and close them.
        var closer = new WinForms.Timer { Interval = 1000 };
        // Each tick reports and closes every open form, so a message box or modal window never
        // waits for input here as it would in ArcMap.
        closer.Tick += (s, e) => { foreach (var form in WinForms.Application.OpenForms.Cast<WinForms.Form>().ToList()) { Console.WriteLine("  shown: window \"" + form.Text + "\"" + MessageOf(form) + " (closed)"); form.Close(); } };
        try { WinForms.WindowsFormsSynchronizationContext.AutoInstall = false; closer.Start(); } catch (Exception e) { UiThread.WinForms = false; Console.WriteLine("no display (run under xvfb-run): " + e.Message); }

        Load(folder);
        lastState = State();
        foreach (string command in args)
        {
            Console.WriteLine("> " + command);
            try { Run(command); }
            catch (Exception e) { Console.WriteLine("  exception: " + Describe(e)); }
            // Posted work runs only here and in wait, so an async continuation that ArcMap would
            // run once its message loop is free runs here only after the whole command has
            // returned.
            UiThread.Pump();
            string state = State();
            if (state != lastState) Console.WriteLine(Changes(lastState, state));
            lastState = state;
        }
        return 0;
    }

    static void Load(string folder)
    {
        var config = XDocument.Load(Path.Combine(folder, "Config.esriAddinX"));
        var addInElement = config.Root.Element(Ns + "AddIn");
        string ns = (string)addInElement.Attribute("namespace");
        addIn = Assembly.LoadFrom(Path.Combine(folder, (string)addInElement.Attribute("library")));
        Console.WriteLine("Add-in " + config.Root.Element(Ns + "Name").Value + " " + config.Root.Element(Ns + "Version").Value + " from " + folder);

        try { types = addIn.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        Type startup = types.First(t => t.GetCustomAttributes(typeof(StartupObjectAttribute), false).Any());
        var entry = (AddInEntryPoint)Activator.CreateInstance(startup);
        app = new MxApplicationClass();
        entry.Load(app);
        if (addInElement.Element(Ns + "Editor") != null) entry.Load(app.Editor);

        var arcMap = addInElement.Element(Ns + "ArcMap");
        // ArcMap's own data view context menu, which add-ins may add items to.
        app.AddCommandBar("{3846A5B5-D3F8-44CB-BFA3-A5C30F4E535F}");
        var bars = arcMap.Descendants().Where(e => e.Name == Ns + "Menu" || e.Name == Ns + "Toolbar").Where(e => e.Attribute("id") != null).ToList();
        var registered = new HashSet<string>();
        Action<XElement> register = null;
        register = bar =>
        {
            if (!registered.Add((string)bar.Attribute("id"))) return;
            var items = bar.Element(Ns + "Items").Elements().Select(i => (string)i.Attribute("refID")).ToArray();
            foreach (var sub in bars.Where(b => items.Contains((string)b.Attribute("id")))) register(sub);
            app.AddCommandBar((string)bar.Attribute("id"), items);
        };
        bars.ForEach(register);

        foreach (var e in addInElement.Descendants().Where(e => e.Attribute("class") != null))
        {
            string id = (string)e.Attribute("id"), cls = (string)e.Attribute("class");
            object instance;
            try
            {
                Type type = addIn.GetType(ns + "." + cls, false) ?? addIn.GetType(cls, true);
                instance = Activator.CreateInstance(type);
            }
            catch (Exception ex) { instance = ex is TargetInvocationException ? ex.InnerException : ex; }
            declared.Add(Tuple.Create(id, cls, instance));
            if (e.Name == Ns + "DockableWindow") app.AddDockableWindow(id, instance as DockableWindow);
            else if (!(instance is Exception)) AddIn.Register(id, instance);
            if (instance is Extension) ((Extension)instance).Startup();
            if (instance is Exception) Console.WriteLine("  cannot create " + cls + ": " + Describe((Exception)instance));
        }
    }

    static void Run(string command)
    {
        string verb = command.Split(':')[0];
        string arg = command.Length > verb.Length ? command.Substring(verb.Length + 1) : "";
        var doc = app.MxDocument;
        switch (verb)
        {
            case "list":
                foreach (var d in declared)
                    Console.WriteLine("  " + d.Item1 + "  " + d.Item2 + (d.Item3 is Exception ? "  (not created)" : ""));
                foreach (var bar in ((CommandBarsClass)doc.CommandBars).Bars)
                    Console.WriteLine("  bar " + bar.ID + ": " + string.Join(", ", bar.Items.Select(i => i.ID)));
                return;
            case "wait":
                var until = DateTime.Now.AddSeconds(double.Parse(arg, CultureInfo.InvariantCulture));
                while (DateTime.Now < until) { UiThread.Pump(); Thread.Sleep(50); }
                return;
            case "set":
                var settingsType = types.First(t => t.FullName.EndsWith(".Properties.Settings"));
                var settings = (ApplicationSettingsBase)settingsType.GetProperty("Default").GetValue(null);
                string name = arg.Substring(0, arg.IndexOf('=')), value = arg.Substring(arg.IndexOf('=') + 1);
                settings[name] = TypeDescriptor.GetConverter(settingsType.GetProperty(name).PropertyType).ConvertFromInvariantString(value);
                Console.WriteLine("  " + name + " = " + settings[name]);
                return;
            case "extent":
                var c = arg.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                IEnvelope env = new EnvelopeClass { XMin = c[0], YMin = c[1], XMax = c[2], YMax = c[3], SpatialReference = doc.FocusMap.SpatialReference };
                doc.ActiveView.Extent = env;
                Console.WriteLine("  scale 1:" + Math.Round(doc.FocusMap.MapScale));
                return;
            case "new-document": doc.NewDocument(); return;
            // Passing null gives a new empty map rather than a map read from a document file,
            // unlike ArcMap's File > Open.
            case "open-document": doc.OpenDocument(null); return;
            case "close-document": doc.CloseDocument(); return;
            case "select-layer": doc.SelectItem(FindLayer(arg)); return;
            case "start-editing": app.Editor.StartEditing(((FeatureClassImpl)FeatureClass(arg)).Workspace); return;
            case "stop-editing": app.Editor.StopEditing(arg == "save"); return;
            case "create-feature":
                var p = arg.Split(new[] { ':' }, 2);
                var created = app.Editor.CreateFeature(FeatureClass(p[0]), Shape(p[1], FeatureClass(p[0])));
                Console.WriteLine("  created feature " + created.OID);
                return;
            case "change-feature":
            case "delete-feature":
                var q = arg.Split(new[] { ':' }, 3);
                var fc = FeatureClass(q[0]);
                IFeature feature = fc.GetFeature(int.Parse(q[1]));
                if (verb == "delete-feature") { app.Editor.DeleteFeature(feature); return; }
                if (q[2].Contains("=")) feature.set_Value(feature.Fields.FindField(q[2].Split('=')[0]), q[2].Substring(q[2].IndexOf('=') + 1));
                else feature.Shape = Shape(q[2], fc);
                app.Editor.ChangeFeature(feature);
                return;
        }

        var button = declared.FirstOrDefault(d => string.Equals(d.Item1, command, StringComparison.OrdinalIgnoreCase)
            || string.Equals(d.Item2.Split('.', '+').Last(), command, StringComparison.OrdinalIgnoreCase));
        if (button == null) throw new ArgumentException("unknown command " + command);
        if (button.Item3 is Exception) throw (Exception)button.Item3;
        var b = button.Item3 as Button;
        if (b == null) throw new ArgumentException(command + " is not a button");
        // Update runs once, just before the click, rather than on ArcMap's periodic update cycle,
        // so the enabled state printed is the one at this moment only.
        b.Update();
        Console.WriteLine("  enabled: " + b.Enabled);
        if (!b.Enabled) return;
        b.Click();
        Console.WriteLine("  checked: " + b.Checked);
    }

    static ILayer FindLayer(string name)
    {
        var found = Layers(app.MxDocument.FocusMap).FirstOrDefault(l => l.Name == name);
        if (found == null) throw new ArgumentException("no layer " + name);
        return found;
    }

    static IFeatureClass FeatureClass(string layerName) { return ((IFeatureLayer)FindLayer(layerName)).FeatureClass; }

    static IEnumerable<ILayer> Layers(IMap map)
    {
        for (int i = 0; i < map.LayerCount; i++)
            foreach (var l in Flatten(map.Layer[i])) yield return l;
    }

    static IEnumerable<ILayer> Flatten(ILayer layer)
    {
        yield return layer;
        var group = layer as ICompositeLayer;
        if (group != null)
            for (int i = 0; i < group.Count; i++)
                foreach (var l in Flatten(group.Layer[i])) yield return l;
    }

    // xmin,ymin,xmax,ymax or "x y,x y,..." (POLYGON((...)) also read), in the feature class's spatial reference.
    static IGeometry Shape(string text, IFeatureClass fc)
    {
        var sr = ((IGeoDataset)fc).SpatialReference;
        var polygon = new PolygonClass { SpatialReference = sr };
        text = Regex.Replace(text, "[A-Za-z()]", "").Trim();
        if (!text.Contains(" "))
        {
            var c = text.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            polygon.SetRectangle(new EnvelopeClass { XMin = c[0], YMin = c[1], XMax = c[2], YMax = c[3], SpatialReference = sr });
            return polygon;
        }
        var points = text.Split(',').Select(pt => pt.Trim().Split(' ').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray())
            .Select(xy => new WKSPoint { X = xy[0], Y = xy[1] }).ToList();
        if (points[0].X != points.Last().X || points[0].Y != points.Last().Y) points.Add(points[0]);
        var ring = new RingClass { SpatialReference = sr };
        var array = points.ToArray();
        new GeometryEnvironmentClass().SetWKSPoints(ring, ref array);
        object missing = Type.Missing;
        polygon.AddGeometry(ring, ref missing, ref missing);
        return polygon;
    }

    // What the user sees: the focus map's layers, the status bar, the shown dockable windows and the menus.
    static string State()
    {
        var lines = new List<string>();
        foreach (var l in Layers(app.MxDocument.FocusMap))
            lines.Add("layer: " + l.Name + (l.Visible ? "" : " (hidden)"));
        lines.Add("status bar: " + ((StatusBarClass)app.StatusBar).GetMessage(0));
        foreach (var w in app.DockableWindows.Where(w => w.Visible)) lines.Add("dockable window shown: " + w.ID);
        foreach (var bar in ((CommandBarsClass)app.MxDocument.CommandBars).Bars)
            lines.Add("bar " + bar.ID + ": " + string.Join(", ", bar.Items.Select(i => i.ID)));
        return string.Join("\n", lines);
    }

    static string Changes(string before, string after)
    {
        var old = new HashSet<string>(before.Split('\n'));
        var now = new HashSet<string>(after.Split('\n'));
        return string.Join("\n", old.Where(l => !now.Contains(l)).Select(l => "  - " + l).Concat(now.Where(l => !old.Contains(l)).Select(l => "  + " + l)));
    }

    // Mono's message box draws its text itself; read it if the field is there.
    static string MessageOf(WinForms.Form form)
    {
        var field = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
        return field == null ? "" : ": " + field.GetValue(form);
    }

    static string Describe(Exception e)
    {
        while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null) e = e.InnerException;
        for (var x = e; x != null; x = x.InnerException)
            if ((x is TypeLoadException || x is FileNotFoundException || x is FileLoadException || x is TypeInitializationException || x is MissingMethodException)
                && Regex.IsMatch(x.Message, "PresentationFramework|PresentationCore|WindowsBase|WindowsFormsIntegration|System\\.Xaml|ReachFramework|UIAutomation"))
                return "needs WPF (not available here): " + x.GetType().Name + ": " + x.Message;
        // Mono names only the field's type when a class has a field of a WPF view type: load that type to see why.
        var invalid = Regex.Match(e.Message, "^Invalid type (\\S+) for");
        if (e is TypeLoadException && invalid.Success && addIn != null)
            try { addIn.GetType(invalid.Groups[1].Value, true); }
            catch (Exception inner) { if (Describe(inner).StartsWith("needs WPF")) return Describe(inner) + " (" + e.Message + ")"; }
        string at = (e.StackTrace ?? "").Split('\n').Select(s => s.Trim()).FirstOrDefault(s => s.Length > 0);
        return e.GetType().FullName + ": " + e.Message + (at == null ? "" : " [" + at + "]");
    }

    // The UI thread's message queue: what other threads post to it runs here, between and during commands.
    class UiThread : SynchronizationContext
    {
        public static bool WinForms = true;
        static readonly ConcurrentQueue<Tuple<SendOrPostCallback, object>> queue = new ConcurrentQueue<Tuple<SendOrPostCallback, object>>();
        static readonly Thread main = Thread.CurrentThread;

        public override void Post(SendOrPostCallback d, object state) { queue.Enqueue(Tuple.Create(d, state)); }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == main) { d(state); return; }
            Exception error = null;
            var done = new ManualResetEventSlim();
            Post(s => { try { d(s); } catch (Exception e) { error = e; } finally { done.Set(); } }, state);
            done.Wait();
            if (error != null) throw new TargetInvocationException(error);
        }

        public override SynchronizationContext CreateCopy() { return this; }

        public static void Pump()
        {
            Tuple<SendOrPostCallback, object> item;
            while (queue.TryDequeue(out item))
                try { item.Item1(item.Item2); }
                catch (Exception e) { Console.WriteLine("  exception: " + Describe(e)); }
            if (WinForms) System.Windows.Forms.Application.DoEvents();
        }
    }
}
