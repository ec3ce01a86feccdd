// Stand-in for ESRI ArcObjects (ESRI.ArcGIS.Framework classes: the status bar, command bars and menus, dockable windows
// and the progress dialog of the ArcMap host), written for this project from its callers; not the vendor's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Framework
{
    /// <summary>The application's status bar: the last message set in each pane.</summary>
    public class StatusBarClass : IStatusBar
    {
        private readonly Dictionary<int, string> messages = new Dictionary<int, string>();

        public void set_Message(int index, string value) { messages[index] = value; }

        public string GetMessage(int pane)
        {
            string text;
            return messages.TryGetValue(pane, out text) ? text : null;
        }
    }

    /// <summary>A button (or other command) placed on a command bar or menu.</summary>
    public class CommandItemClass : ICommandItem
    {
        public CommandItemClass(string id) { ID = id; }

        public string ID { get; private set; }
        public CommandBarClass Parent { get; internal set; }

        public int Index { get { return Parent == null ? -1 : Parent.Items.IndexOf(this); } }

        public void Delete()
        {
            if (Parent != null) Parent.Items.Remove(this);
            Parent = null;
        }

        internal static string IdOf(object identifier)
        {
            var uid = identifier as IUID;
            return Convert.ToString(uid != null ? uid.Value : identifier);
        }
    }

    /// <summary>A toolbar, menu or context menu: an item list; a menu is also an item of the bar that holds it.</summary>
    public class CommandBarClass : CommandItemClass, ICommandBar
    {
        private readonly CommandBarsClass bars;

        internal CommandBarClass(CommandBarsClass bars, string id) : base(id) { this.bars = bars; }

        public List<CommandItemClass> Items = new List<CommandItemClass>();

        public ICommandItem Find(object identifier, bool noRecurse)
        {
            string id = IdOf(identifier);
            foreach (var item in Items)
            {
                if (string.Equals(item.ID, id, StringComparison.OrdinalIgnoreCase)) return item;
                var menu = item as CommandBarClass;
                ICommandItem found;
                if (!noRecurse && menu != null && (found = menu.Find(id, false)) != null) return found;
            }
            return null;
        }

        /// <summary>Adds the command (or, when the id names a registered menu, that menu) at index, or at the end.</summary>
        public ICommandItem Add(object identifier, ref object index)
        {
            string id = IdOf(identifier);
            CommandItemClass item = bars.Get(id);
            if (item == null) item = new CommandItemClass(id);
            else if (item.Parent != null) item.Parent.Items.Remove(item);
            int position = index == null || index == Type.Missing ? Items.Count : Math.Min(Convert.ToInt32(index), Items.Count);
            Items.Insert(position, item);
            item.Parent = this;
            return item;
        }
    }

    /// <summary>The command bars and menus of the document, found by their ids.</summary>
    public class CommandBarsClass : ICommandBars
    {
        private readonly Dictionary<string, CommandBarClass> bars = new Dictionary<string, CommandBarClass>(StringComparer.OrdinalIgnoreCase);

        internal CommandBarClass Get(string id)
        {
            CommandBarClass bar;
            return bars.TryGetValue(id, out bar) ? bar : null;
        }

        /// <summary>For the host: registers a command bar or menu holding the given items (ids of commands or of menus registered before).</summary>
        public CommandBarClass Register(string id, params string[] itemIds)
        {
            var bar = new CommandBarClass(this, id);
            bars[id] = bar;
            foreach (string itemId in itemIds)
            {
                object missing = Type.Missing;
                bar.Add(itemId, ref missing);
            }
            return bar;
        }

        public IEnumerable<CommandBarClass> Bars { get { return bars.Values; } }

        public ICommandItem Find(object identifier, bool noRecurse, bool noCreate)
        {
            string id = CommandItemClass.IdOf(identifier);
            ICommandItem found = Get(id);
            if (found == null && !noRecurse)
                found = bars.Values.Select(b => b.Find(id, false)).FirstOrDefault(i => i != null);
            return found;
        }
    }

    /// <summary>A dockable window registered under its id; Show records its visibility. The add-in's window content is
    /// created (DockableWindow.OnCreateChild) the first time the window is asked for, as ArcMap does.</summary>
    public class DockableWindowClass : IDockableWindow
    {
        private bool created;

        public DockableWindowClass(string id, ESRI.ArcGIS.Desktop.AddIns.DockableWindow addIn) { ID = id; AddIn = addIn; }

        public string ID { get; private set; }
        public ESRI.ArcGIS.Desktop.AddIns.DockableWindow AddIn { get; private set; }
        public bool Visible { get; private set; }
        public IntPtr Child { get; private set; }

        public void Show(bool show) { Visible = show; }

        internal void EnsureCreated()
        {
            if (created || AddIn == null) return;
            created = true;
            Child = AddIn.CreateChild();
        }
    }

    [Guid("2ED3EAD1-8AB4-43D1-98EB-5EFF992EB9DB")]
    public class ProgressDialogFactoryClass : IProgressDialogFactory
    {
        /// <summary>The dialog created last, for the host to report.</summary>
        public static ProgressDialogClass Last { get; private set; }

        public IStepProgressor Create(ITrackCancel trackCancel, int parentHWnd)
        {
            Last = new ProgressDialogClass(trackCancel);
            return Last;
        }
    }

    /// <summary>A progress dialog: it records what it was told to show and whether it is still shown.</summary>
    public class ProgressDialogClass : IProgressDialog2, IStepProgressor
    {
        internal ProgressDialogClass(ITrackCancel trackCancel) { TrackCancel = trackCancel; Visible = true; ProgressBarVisible = true; }

        public ITrackCancel TrackCancel { get; private set; }
        public string Description { get; set; }
        public string Title { get; set; }
        public bool CancelEnabled { get; set; }
        public esriProgressAnimationTypes Animation { get; set; }
        public bool Visible { get; private set; }
        public bool ProgressBarVisible { get; private set; }

        public void HideDialog() { Visible = false; }
        public void Hide() { ProgressBarVisible = false; }
    }
}
