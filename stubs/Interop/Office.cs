// Stand-in for office.dll (Microsoft.Office.Core), the command bars of an Office host. A bar is a
// real WinForms ToolStrip (a toolbar or a menu bar) that the host window shows; its controls are
// the strip's buttons and menu items.
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Office.Core
{
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }

    public enum MsoButtonStyle { msoButtonCaption = 2, msoButtonIconAndCaption = 3 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBars
    {
        private readonly Dictionary<string, CommandBar> bars = new Dictionary<string, CommandBar>();

        public CommandBars(CommandBar activeMenuBar, params CommandBar[] toolbars)
        {
            ActiveMenuBar = activeMenuBar;
            foreach (CommandBar bar in toolbars)
                bars[bar.Strip.Name] = bar;
        }

        public CommandBar ActiveMenuBar { get; private set; }

        public CommandBar this[object Index]
        {
            // Only a bar name is taken: the index must be a string, so a number throws here,
            // whereas Office also accepts a 1-based position.
            get { return bars[(string)Index]; }
        }
    }

    public class CommandBar
    {
        public readonly ToolStrip Strip;

        public CommandBar(ToolStrip strip)
        {
            Strip = strip;
            Controls = new CommandBarControls(strip.Items, strip is MenuStrip);
        }

        public CommandBarControls Controls { get; private set; }
    }

    public class CommandBarControls
    {
        private readonly ToolStripItemCollection items;
        private readonly bool menu;

        public CommandBarControls(ToolStripItemCollection items, bool menu)
        {
            this.items = items;
            this.menu = menu;
        }

        /// <summary>Adds a button or a popup at the end; Id, Parameter, Before and Temporary are not used.</summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            if ((MsoControlType)Type == MsoControlType.msoControlPopup)
                return new CommandBarPopup(items, new ToolStripMenuItem());
            return new CommandBarButton(items, menu ? new ToolStripMenuItem() : (ToolStripItem)new ToolStripButton());
        }

        /// <summary>The control with the given caption.</summary>
        public CommandBarControl this[object Index]
        {
            get
            {
                foreach (ToolStripItem item in items)
                    if (item.Text == (string)Index)
                        return (CommandBarControl)item.Tag;
                // A caption that matches no item gives null in this stub, whereas Office raises an
                // error.
                return null;
            }
        }
    }

    public class CommandBarControl
    {
        public readonly ToolStripItem Item;
        private readonly ToolStripItemCollection parent;

        public CommandBarControl(ToolStripItemCollection parent, ToolStripItem item)
        {
            this.parent = parent;
            Item = item;
            item.Tag = this;
            parent.Add(item);
        }

        public string Caption
        {
            get { return Item.Text; }
            set { Item.Text = value; }
        }

        public string Tag { get; set; }

        public void Delete(object Temporary)
        {
            parent.Remove(Item);
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        public CommandBarButton(ToolStripItemCollection parent, ToolStripItem item) : base(parent, item)
        {
            item.Click += delegate
            {
                bool cancelDefault = false;
                if (Click != null)
                    Click(this, ref cancelDefault);
            };
        }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public MsoButtonStyle Style
        {
            set { Item.DisplayStyle = value == MsoButtonStyle.msoButtonCaption ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.ImageAndText; }
        }

        /// <summary>Kept only: turning the COM picture back into an image needs the Windows OLE runtime.</summary>
        public stdole.IPictureDisp Picture { get; set; }
    }

    public class CommandBarPopup : CommandBarControl
    {
        public CommandBarPopup(ToolStripItemCollection parent, ToolStripMenuItem item) : base(parent, item)
        {
            Controls = new CommandBarControls(item.DropDownItems, true);
        }

        public CommandBarControls Controls { get; private set; }
    }
}
