/*
 * Implements a borderless drop-down window with a column of menu items on the left and, beside it,
 * a panel hosting the control that belongs to the selected item. ArrangeItems does the layout: it
 * hides items whose control declines to show, positions the rest, and can cap the rows at
 * FixedSize with up and down scroll strips. Control types are resolved by name from an
 * already-loaded assembly in the IMenuControl assembly's directory. Each type is created once,
 * cached, and placed into a fresh Panel whenever its item is shown. Callers fill MenuItems and set
 * Command, MenuContext, Title and FixedSize, then call PrepareLayout, which reads these through
 * the layout and load steps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.ComponentModel;

namespace SysaVo.WinForms.Internal
{
    public class ContextMenu : DropDownForm
    {
        /// <summary>
        /// Width in pixels of the gradient strip at the left edge; separator lines start at this x.
        /// </summary>
        public const int SideGradientSize = 25;
        /// <summary>
        /// Gap between the bottom edge and the down scroll strip. LoadControl also subtracts it
        /// from the panel's minimum height.
        /// </summary>
        public const int BottomSeparation = 4;
        public const int TopSeparation = 2;
        public const int RightSeparation = 1;
        public const int TextSeparation = 57;
        /// <summary>
        /// Extra height reserved for the scroll strips when they are shown. It is also used as the
        /// margin in ShouldDrawScrollButtons.
        /// </summary>
        public const int ScrollButtonSpace = 10;
        /// <summary>
        /// Height of each scroll strip rectangle used for hit tests and painting.
        /// ComputedFixedHeight counts it twice, once per strip.
        /// </summary>
        public const int ScrollButtonHeight = 8;
        /// <summary>
        /// Height added to the layout when Title is non-empty. OnPaint draws the band itself 19
        /// pixels high.
        /// </summary>
        private const int TitleHeight = 20;
        /// <summary>
        /// Pixels added at the top of the item list, and once more before the first separated
        /// group.
        /// </summary>
        private const int Separation = 3;

        /// <summary>
        /// The Panel that currently hosts the shown IMenuControl as its first child. Several
        /// members cast Controls[0] back to IMenuControl, so the panel must hold exactly that
        /// control first.
        /// </summary>
        private Control customControl;

        /// <summary>
        /// Item whose control is shown; it carries the Selected flag and anchors the connector line
        /// in OnPaint.
        /// </summary>
        private IContextMenuItem lastLabelSelected;
        /// <summary>
        /// Item under the mouse; it carries the Highlighted state bit.
        /// </summary>
        private IContextMenuItem lastItemSelected;

        private List<IContextMenuItem> items;
        /// <summary>
        /// Maps item IDs other than -1 to items and is rebuilt on every layout pass. Dictionary.Add
        /// throws if two items share an ID.
        /// </summary>
        private Dictionary<int, IContextMenuItem> itemTable;

        /// <summary>
        /// X coordinate where the item column ends and the panel begins: the widest item width plus
        /// 2 for the border.
        /// </summary>
        private int altDisplayStart;
        /// <summary>
        /// Index of the topmost item drawn while scrolling. Layout forces it to 0 when no scroll
        /// strips are shown.
        /// </summary>
        private int firstVisibleItem;
        /// <summary>
        /// Row height taken from the first item. ComputedFixedHeight multiplies it by the visible
        /// row count.
        /// </summary>
        private int itemHeight;

        /// <summary>
        /// Cache for DesiredHeight, where -1 means recompute. It starts at 0 and stays there until
        /// PrepareLayout or RecalcItemLocation resets it.
        /// </summary>
        private int desiredHeight;

        /// <summary>
        /// Visual state of one scroll strip. OnPaint sets Disabled at either end of the scroll
        /// range.
        /// </summary>
        private enum ScrollState
        {
            Normal,
            Hovered,
            Pressed,
            Disabled
        };

        ScrollState upState;
        ScrollState downState;

        /// <summary>
        /// Width of the widest control that PrepareItem found visible. It becomes the panel's width
        /// and is only ever raised, never lowered.
        /// </summary>
        private int customControlWidth;

        /// <summary>
        /// The single menu shared by all callers of GetMenu.
        /// </summary>
        private static ContextMenu MyInstanceOfTheContextMenu;
        /// <summary>
        /// With createNew false, returns the existing menu if there is one. Otherwise it closes the
        /// previous menu (unless already disposed) and builds a new one for owner, so at most one
        /// menu stays open through this path.
        /// </summary>
        public static ContextMenu GetMenu(object owner, bool createNew)
        {
            if (MyInstanceOfTheContextMenu != null)
            {
                if (!createNew)
                    return MyInstanceOfTheContextMenu;

                if (!MyInstanceOfTheContextMenu.IsDisposed)
                    MyInstanceOfTheContextMenu.Close();

                MyInstanceOfTheContextMenu = null;
            }

            MyInstanceOfTheContextMenu = new ContextMenu(owner);
            return MyInstanceOfTheContextMenu;
        }

        /// <summary>
        /// Always replaces any existing menu with a new one.
        /// </summary>
        public static ContextMenu GetMenu(object owner)
        {
            return GetMenu(owner, true);
        }

        /// <summary>
        /// The owner passed to the constructor. It is cast to Control throughout, so it must be a
        /// Control.
        /// </summary>
        private object tag;

        private ICommand cmd;

        /// <summary>
        /// Loaded menu controls keyed by type-name string. Each type is created once and reused for
        /// the menu's lifetime.
        /// </summary>
        Dictionary<string, IMenuControl> controls;

        /// <summary>
        /// Assemblies found by simple name. The cache is static, so all menus and threads share its
        /// lookups.
        /// </summary>
        private static ThreadSafeDictionary<string, Assembly> assemblies = new ThreadSafeDictionary<string, Assembly>();

        private string title;

        /// <summary>
        /// Context object handed to each control's ShouldShow and LoadContext.
        /// </summary>
        private object menuTag;

        /// <summary>
        /// Row cap, where -1 means no cap. Any value of 0 or less disables scrolling.
        /// </summary>
        private int fixedSize = -1;

        /// <summary>
        /// Starts at zero size and scales by DPI from a 96-dpi baseline. It subscribes to the
        /// owner's VisibleChanged so that hiding the owner closes the menu. The cast throws
        /// InvalidCastException when sender is not a Control.
        /// </summary>
        private ContextMenu(object sender)
        {
            tag = sender;

            Size = new Size(0, 0);

            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScaleDimensions = new SizeF(96, 96);

            DoubleBuffered = true;

            controls = new Dictionary<string, IMenuControl>();

            FormBorderStyle = FormBorderStyle.None;

            AutoClose = false;

            AutoSize = true;

            ((Control)tag).VisibleChanged += new EventHandler(OnOwnerVisibleChanged);
        }

        /// <summary>
        /// Detaches itself first so the owner keeps no reference to this menu after it closes.
        /// </summary>
        private void OnOwnerVisibleChanged(object sender, EventArgs e)
        {
            ((Control)tag).VisibleChanged -= new EventHandler(OnOwnerVisibleChanged);

            Close();
        }

        /// <summary>
        /// True only when rows are capped and both the capped layout height and the current Height,
        /// each plus ScrollButtonSpace, fall short of DesiredHeight. Example: itemHeight 22,
        /// FixedSize 5 and 10 items without a title give ComputedFixedHeight 110+16+2+3=131.
        /// Against a DesiredHeight of 228, 141 is smaller, so the result depends on Height+10.
        /// </summary>
        bool ShouldDrawScrollButtons
        {
            get
            {
                if (FixedSize <= 0)
                    return false;

                if (ComputedFixedHeight + ScrollButtonSpace >= DesiredHeight)
                    return false;

                return this.Height + ScrollButtonSpace < DesiredHeight;
            }
        }

        /// <summary>
        /// Returns the uncapped height the menu would need. With FixedSize negative this is simply
        /// the current Height. Otherwise it is computed once and cached until desiredHeight is
        /// reset to -1.
        /// </summary>
        int DesiredHeight
        {
            get
            {
                if (FixedSize < 0)
                    return this.Height;

                if (desiredHeight >= 0)
                    return this.desiredHeight;

                int height = Separation;

                bool separatorAdded = false;

                foreach (IContextMenuItem item in this.MenuItems)
                {
                    height += item.Height;

                    // The extra Separation is added once, at the first item whose ControlTypeName
                    // is empty.
                    if (string.IsNullOrEmpty(item.ControlTypeName) && !separatorAdded)
                    {
                        separatorAdded = true;
                        height += Separation;
                    }
                }

                // Adds the 2-pixel border and the title band. Example: 10 rows of 22 with no title
                // give 3+220+3+2=228.
                desiredHeight = height + 2 + (HasTitle ? TitleHeight : 0);

                return this.desiredHeight;
            }
        }

        /// <summary>
        /// Height of a FixedSize-item window: the rows, the two scroll strips, a 2-pixel border and
        /// the top separation, plus the title band if any. Items must be non-null, because
        /// items.Count is read directly here.
        /// </summary>
        int ComputedFixedHeight
        {
            get
            {
                return itemHeight * Math.Min(FixedSize, items.Count) + ScrollButtonHeight * 2 + 2 + Separation + (HasTitle ? TitleHeight : 0);
            }
        }

        public bool HasControls
        {
            get
            {
                return this.controls.Count > 0;
            }
        }

        public List<IContextMenuItem> MenuItems
        {
            get
            {
                if (items == null)
                    items = new List<IContextMenuItem>();

                return items;
            }
        }

        /// <summary>
        /// Detaches the outside-click and move handlers from the owner's form (or its parent when
        /// it has no form) and from the owner itself, plus the VisibleChanged handler. Without
        /// this, a closed menu would stay referenced by the owner.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            Control parent = ((Control)tag).FindForm();

            if (parent == null)
                parent = ((Control)tag).Parent;

            if (parent != null)
            {
                parent.MouseClick -= new MouseEventHandler(OnOutsideClick);

                parent.Move -= new EventHandler(OnOwnerMoved);

                ((Control)tag).MouseClick -= new MouseEventHandler(OnOutsideClick);
            }

            ((Control)tag).VisibleChanged -= new EventHandler(OnOwnerVisibleChanged);
        }

        /// <summary>
        /// Any move of the owner's window closes a visible menu, because the menu is not
        /// repositioned with it.
        /// </summary>
        internal void OnOwnerMoved(object sender, EventArgs e)
        {
            if (this.Visible)
                Close();
        }

        /// <summary>
        /// Converts the screen cursor position to client coordinates and closes only when the click
        /// landed outside the menu.
        /// </summary>
        internal void OnOutsideClick(object sender, EventArgs e)
        {
            if (!ClientRectangle.Contains(PointToClient(Control.MousePosition)) && this.Visible)
                Close();
        }

        /// <summary>
        /// Items without a control type are always kept. For the others, the control is created and
        /// cached if needed, then asked through ShouldShow whether it applies to MenuContext.
        /// Visible controls widen customControlWidth.
        /// </summary>
        private bool PrepareItem(IContextMenuItem item)
        {
            string typeName = item.ControlTypeName;

            if (string.IsNullOrEmpty(typeName))
                return true;

            this.LoadControl(typeName, item);

            IMenuControl c = controls[typeName];

            bool vis = c.ShouldShow(this.MenuContext);

            if (vis)
                customControlWidth = Math.Max(customControlWidth, ((Control)c).Width);

            return vis;
        }

        /// <summary>
        /// Lighter relayout used by ScrollMenu. It rebuilds itemTable and the selection but does
        /// not call PrepareItem, remove items or resize the window, then positions rows and
        /// re-shows the selected control.
        /// </summary>
        private void RefreshItemLayout()
        {
            IContextMenuItem selected = lastLabelSelected;

            bool needsControl = false;

            bool sepVisible = false;

            if (this.MenuItems.Count > 0)
                itemHeight = this.MenuItems[0].Height;

            itemTable = new Dictionary<int, IContextMenuItem>();

            foreach (IContextMenuItem item in this.MenuItems)
            {
                if (item.ID != -1)
                    itemTable.Add(item.ID, item);

                item.Menu = this;
                item.Visible = false;

                // sepVisible turns true at the first normal item and stays true. needsControl
                // therefore ends true if any after-separator item follows a normal item.
                sepVisible |= !item.AfterSeparator;

                if (item.AfterSeparator)
                    needsControl = sepVisible;

                // IDs below -1 are still positioned but never become selection candidates.
                if (item.ID < -1)
                    continue;

                // The first candidate fills an empty selection, and any later item whose ID equals
                // Command.SelectedItemIndex replaces it. Command is read once a candidate exists.
                if (selected == null || this.Command.SelectedItemIndex == item.ID)
                    selected = item;
            }

            needsControl &= (controls.Count > 0);

            // hasBadBoys true tells ArrangeItems(ref) the separator gap is not wanted. The gap is
            // requested only when a separated group exists and controls are cached.
            bool hasBadBoys = !needsControl;

            ArrangeItems(ref hasBadBoys);

            if (selected != null)
                ShowItemControl(selected);
        }

        /// <summary>
        /// Full layout. It filters items through PrepareItem, removes the rejected ones, positions
        /// the rest, sizes every cached control and the window, then shows the selected item's
        /// control.
        /// </summary>
        private void ArrangeItems()
        {
            // Starting from 1 keeps the previous layout's height out of altDisplaySize and
            // ShouldDrawScrollButtons. LoadControl, called through PrepareItem, can raise it again
            // to fit a control.
            Height = 1;

            IContextMenuItem selected = lastLabelSelected;

            bool needsControl = false;

            bool sepVisible = false;

            if (this.MenuItems.Count > 0)
                itemHeight = this.MenuItems[0].Height;

            itemTable = new Dictionary<int, IContextMenuItem>();

            List<IContextMenuItem> hiddenItems = new List<IContextMenuItem>();

            foreach (IContextMenuItem item in this.MenuItems)
            {
                if (item.ID != -1)
                    itemTable.Add(item.ID, item);

                item.Menu = this;
                item.Visible = false;

                if (!this.PrepareItem(item))
                {
                    hiddenItems.Add(item);
                    continue;
                }

                sepVisible |= !item.AfterSeparator;

                if (item.AfterSeparator)
                    needsControl = sepVisible;

                if (item.ID < -1)
                    continue;

                // A candidate is replaced while it has no control type. Once one with a control is
                // held, only a non-separated item whose ID matches Command.SelectedItemIndex
                // replaces it. Example: A (no control), B (control, ID 1), C (control, ID 2) with
                // index 2 gives C; with index 7 it gives B.
                if (selected == null || string.IsNullOrEmpty(selected.ControlTypeName))
                    selected = item;
                else if (this.Command.SelectedItemIndex == item.ID && !item.AfterSeparator)
                    selected = item;
            }

            // Removed after the loop because the list cannot change while it is being enumerated.
            foreach (IContextMenuItem item in hiddenItems)
                this.MenuItems.Remove(item);

            needsControl &= (controls.Count > 0);

            bool hasBadBoys = !needsControl;

            int height = ArrangeItems(ref hasBadBoys);

            // Adds room for the separator when it was wanted but not placed and scroll strips are
            // shown.
            if (!hasBadBoys && needsControl && ShouldDrawScrollButtons)
                height += Separation;

            // Every cached control is made at least as tall as the item column and exactly as wide
            // as the widest visible control.
            foreach (Control c in controls.Values)
            {
                c.Height = Math.Max(height, c.Height);
                c.Width = customControlWidth;
            }

            height += 2;

            if (ShouldDrawScrollButtons)
                height += ScrollButtonSpace;

            // The width here covers only the item column. When the selected item has a control,
            // ShowItemControl goes through LoadControl, which widens the window for the panel.
            this.Size = new Size(altDisplayStart, height);
            this.MinimumSize = new Size(altDisplayStart, height);

            if (selected != null)
                ShowItemControl(selected);
        }

        /// <summary>
        /// Positions visible rows downward from firstVisibleItem, starting below the top
        /// separation, scroll strip space and title. All items get the widest row width. Returns
        /// the taller of the used height and altDisplaySize. hasBadBoys is in/out: pass false to
        /// allow the single separator gap, and read back whether it was placed.
        /// </summary>
        private int ArrangeItems(ref bool hasBadBoys)
        {
            int width = 0;
            int height = Separation;

            if (ShouldDrawScrollButtons)
                height += ScrollButtonSpace;

            if (HasTitle)
                height += TitleHeight;

            int bottomMargin = 12;

            // altDisplaySize is the height available for rows. Example: ComputedFixedHeight 131
            // and Height 300 give max(131, 288)=288.
            int altDisplaySize = Math.Max(ComputedFixedHeight, this.Height - bottomMargin);

            foreach (Control c in controls.Values)
                altDisplaySize = Math.Max(altDisplaySize, c.Height - bottomMargin);

            bool sepVisible = false;

            foreach (IContextMenuItem item in this.MenuItems)
            {
                sepVisible |= !item.AfterSeparator;
                item.Visible = false;
            }

            // Clamps the start index so the last page stays full. Example: 10 items with FixedSize
            // 5 allow starts 0 through 5.
            firstVisibleItem = ShouldDrawScrollButtons ?
                    Math.Min(firstVisibleItem, this.MenuItems.Count - this.FixedSize)
                : 0;

            for (int i = 0; i < MenuItems.Count; i++)
            {
                int index = i + firstVisibleItem;

                if (index >= MenuItems.Count)
                    break;

                IContextMenuItem item = this.MenuItems[index];

                // The row limit is enforced in pixels against altDisplaySize, not by counting
                // FixedSize rows.
                if (ShouldDrawScrollButtons && (itemHeight + height > altDisplaySize))
                    break;

                item.Visible = true;

                // The first visible separated item gets one Separation gap. Setting hasBadBoys
                // stops any further gaps.
                if (sepVisible && !hasBadBoys && item.AfterSeparator)
                {
                    height += Separation;
                    hasBadBoys = true;
                }

                width = Math.Max(width, item.Width);

                // X of 1 keeps rows inside the left border line.
                item.Location = new Point(1, height);
                height += item.Height;
            }

            // Hidden items get the same width, so they line up when scrolled into view.
            foreach (IContextMenuItem item in this.MenuItems)
                item.Width = width;

            altDisplayStart = width + 2;

            height = Math.Max(height, altDisplaySize);

            // In sub-control-only mode, or with no panel yet, the window width and panel position
            // are left alone.
            if (DisplaySubControlOnly || customControl == null)
                return height;

            this.Width = altDisplayStart + customControlWidth + 1;

            customControl.Location = new Point(altDisplayStart,
                    this.HasTitle ? TitleHeight : 1);

            return height;
        }

        /// <summary>
        /// Shows the cached control for typeString: it initializes it, assigns Owner, MenuItem and
        /// MenuContext, and puts it into a new auto-sizing Panel that replaces the previous one.
        /// The control must already be in controls, or the indexer throws KeyNotFoundException.
        /// Command must be set, since its SelectedItemIndex is written.
        /// </summary>
        private void LoadControl(string typeString, int miId, IContextMenuItem mi)
        {
            IMenuControl control = controls[typeString];

            control.InitializeSubControls();
            control.Owner = tag;
            control.Reset();
            control.MenuItem = mi;
            control.LoadContext(this.MenuContext);

            this.SuspendLayout();

            // The old container is disposed without the panels, which stay cached in controls.
            if (customControl != null)
            {
                Controls.Remove(customControl);
                customControl.Controls.Clear();
                customControl.Dispose();
            }

            Panel container = new Panel();
            container.AutoSize = true;
            container.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            container.Controls.Add((Control)control);

            Controls.Add(container);

            ((UserControl)control).AutoScaleDimensions = new SizeF(96F, 96F);
            ((UserControl)control).AutoScaleMode = AutoScaleMode.Dpi;

            // Example: window height 200, control height 150 and a title give a minimum panel
            // height of 200-4-20=176.
            int height = Math.Max(this.Height, ((Control)control).Height);

            container.MinimumSize = new Size(customControlWidth,
                height - BottomSeparation - (this.HasTitle ? TitleHeight : 0));

            customControl = container;

            // In sub-control-only mode the panel keeps the default Panel location, the window's
            // top-left corner.
            if (!DisplaySubControlOnly)
            {
                int x = altDisplayStart;

                this.Width = altDisplayStart + customControlWidth + 1;

                customControl.Location = new Point(x, this.HasTitle ? TitleHeight : 1);
            }

            // Records which item's control is showing. UnloadCustomControl resets this to -1.
            this.Command.SelectedItemIndex = miId;

            this.ResumeLayout(true);
            this.Invalidate();
        }

        /// <summary>
        /// Returns false when the hovered item is unchanged. Toggling with ^= removes the
        /// Highlighted bit that this method set on the previous item.
        /// </summary>
        internal bool SetHoveredItem(IContextMenuItem mi)
        {
            if (mi == lastItemSelected)
                return false;

            if (lastItemSelected != null)
                lastItemSelected.State ^= DrawItemCmdState.Highlighted;

            if (mi != null)
                mi.State |= DrawItemCmdState.Highlighted;

            lastItemSelected = mi;

            return true;
        }

        /// <summary>
        /// Handles a click on a row. It runs the item's OnClick and closes when CloseOnClick is
        /// set. Otherwise it re-positions rows, refreshes hover, and updates the selection or the
        /// panel.
        /// </summary>
        private void SelectLabel(IContextMenuItem mi, MouseEventArgs e)
        {
            mi.OnClick(e);

            if (mi.CloseOnClick)
            {
                Close();
                return;
            }

            // False allows the separator gap to be placed again during this re-positioning.
            bool hasBadBoys = false;

            ArrangeItems(ref hasBadBoys);

            SelectLabelFromPoint(e.Location);

            bool hasControl = !string.IsNullOrEmpty(mi.ControlTypeName);

            bool isCurrent = lastLabelSelected == mi;

            if (mi.AfterSeparator)
            {
                // Clicking a separated item that is already current, or while another separated
                // item is current, moves the selection back to the first item.
                if (isCurrent || (lastLabelSelected != null && lastLabelSelected.AfterSeparator))
                    Select(MenuItems[0]);
            }
            else if (hasControl)
            {
                // A new item with a control gets its control shown. Clicking the current one again
                // reloads MenuContext into the panel already shown instead of rebuilding it.
                if (!isCurrent && MenuItems.Contains(mi))
                    ShowItemControl(mi);
                else
                    ((IMenuControl)customControl.Controls[0]).LoadContext(this.MenuContext);
            }

            this.Invalidate();
        }

        /// <summary>
        /// Moves the Selected flag from the previous label to mi; does nothing if mi is already
        /// current.
        /// </summary>
        private void PrepareLabel(IContextMenuItem mi)
        {
            if (lastLabelSelected == mi)
                return;

            if (lastLabelSelected != null)
                lastLabelSelected.Selected = false;

            lastLabelSelected = mi;

            if (mi != null)
                mi.Selected = true;
        }

        /// <summary>
        /// Null clears the selection. Items without a control type leave the selection unchanged.
        /// Otherwise the item is marked and its cached control is shown with the item's ID.
        /// </summary>
        private void ShowItemControl(IContextMenuItem mi)
        {
            if (mi == null)
            {
                PrepareLabel(null);
                return;
            }

            if (string.IsNullOrEmpty(mi.ControlTypeName))
                return;

            PrepareLabel(mi);

            LoadControl(mi.ControlTypeName, mi.ID, mi);
        }

        /// <summary>
        /// Forwards the close to the hosted control so it can finish its own work.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            if (customControl != null)
                ((IMenuControl)customControl.Controls[0]).OnClosed(e);
        }

        /// <summary>
        /// Keeps the hosted control informed of the menu's new location.
        /// </summary>
        protected override void SetLocation(Point newLocation)
        {
            base.SetLocation(newLocation);

            if (customControl != null)
                ((IMenuControl)customControl.Controls[0]).SetLocation(newLocation);
        }

        /// <summary>
        /// Creates and caches the control for a type name, once per name. The name goes through
        /// AssemblyAuthorizer.ResolveControlType, the type comes from the matching assembly, and
        /// the window grows to fit the control.
        /// </summary>
        private void LoadControl(string typeString, IContextMenuItem mi)
        {
            if (string.IsNullOrEmpty(typeString))
                return;

            if (controls.ContainsKey(typeString))
                return;

            string path = AssemblyAuthorizer.ResolveControlType(typeString);

            // Splits the resolved "Type, Assembly" string: the first part is the full type name
            // and the second the assembly's simple name. Example: "My.Ns.Picker, My.Controls"
            // gives "My.Ns.Picker" and "My.Controls". The string needs at least one comma.
            string[] typeAsm = path.Split(',');
            typeAsm[1] = typeAsm[1].Trim();

            Assembly asm = null;

            if (assemblies.ContainsKey(typeAsm[1]))
            {
                asm = assemblies[typeAsm[1]];
            }
            else
            {
                // Only assemblies already loaded into the AppDomain and located in the same
                // directory as the IMenuControl assembly can match. Nothing is loaded from disk
                // here.
                Assembly[] currentAssemblies = AppDomain.CurrentDomain.GetAssemblies();

                string thisPath = Path.GetDirectoryName(typeof(IMenuControl).Assembly.Location);

                foreach (Assembly candidate in currentAssemblies)
                    if (candidate.GetName().Name == typeAsm[1] && Path.GetDirectoryName(candidate.Location) == thisPath)
                    {
                        asm = candidate;
                        assemblies[typeAsm[1]] = asm;
                        break;
                    }
            }

            Type controlType = asm.GetType(typeAsm[0]);

            // Uses the type's parameterless constructor. The cast throws if the type does not
            // implement IMenuControl.
            IMenuControl control = (IMenuControl)Activator.CreateInstance(controlType);

            if (control == null)
                return;

            control.ContextMenu = this;

            ((Control)control).Size = control.RequiredSize;

            control.Owner = tag;

            // CommandId is set only when an item is supplied; ArrangeCustomMenu passes null.
            if (mi != null)
                control.CommandId = mi.ID;

            // The window grows to at least the control's size, which later layout steps read
            // through Height.
            this.Height = Math.Max(((Control)control).Height, this.Height);
            this.Width = Math.Max(((Control)control).Width, this.Width);

            controls.Add(typeString, control);
        }

        public object MenuContext
        {
            get
            {
                return menuTag;
            }
            set
            {
                menuTag = value;
            }
        }

        /// <summary>
        /// Setting the command repaints the menu.
        /// </summary>
        public ICommand Command
        {
            get { return cmd; }
            set
            {
                this.cmd = value;

                this.Invalidate(this.Bounds);
            }
        }

        /// <summary>
        /// Maximum number of rows shown before scrolling. A value of 0 or less disables scroll
        /// strips, and a negative value also makes DesiredHeight the current Height.
        /// </summary>
        public int FixedSize
        {
            get { return fixedSize; }
            set { fixedSize = value; }
        }

        /// <summary>
        /// A hosted control that reports dependent windows makes this true; otherwise the base
        /// class decides.
        /// </summary>
        protected override bool HasDependantWindows
        {
            get
            {
                if (customControl == null)
                    return false;

                if (((IMenuControl)customControl.Controls[0]).HasDependantWindows)
                    return true;

                return base.HasDependantWindows;
            }
        }

        /// <summary>
        /// Updates each strip's hover state unless it is pressed, then hover-tracks rows and
        /// repaints. The strips sit at y=3 and at Height-BottomSeparation-ScrollButtonHeight; for
        /// Height 200 that is y=188.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (DisplaySubControlOnly)
                return;

            Rectangle s = new Rectangle(3, 3, this.Width - 6, ScrollButtonHeight);

            if (upState != ScrollState.Pressed)
                upState = s.Contains(e.Location) ? ScrollState.Hovered : ScrollState.Normal;

            s.Y = this.Height - BottomSeparation - s.Height;

            if (downState != ScrollState.Pressed)
                downState = s.Contains(e.Location) ? ScrollState.Hovered : ScrollState.Normal;

            SelectLabelFromPoint(e.Location);

            this.Invalidate();
        }

        /// <summary>
        /// A pointer over the panel clears row hover. Otherwise the first visible row containing
        /// the point becomes hovered, or none.
        /// </summary>
        private void SelectLabelFromPoint(Point point)
        {
            IContextMenuItem mi = null;

            if (customControl != null)
            {
                Rectangle r1 = customControl.Bounds;

                if (r1.Contains(point))
                {
                    SetHoveredItem(mi);
                    return;
                }
            }

            foreach (IContextMenuItem c in this.MenuItems)
            {
                if (!c.Visible)
                    continue;

                Rectangle r = new Rectangle(c.Location, new Size(c.Width, c.Height));

                if (r.Contains(point))
                {
                    mi = c;
                    break;
                }
            }

            SetHoveredItem(mi);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            SetHoveredItem(null);

            Invalidate();
        }

        /// <summary>
        /// Releasing the mouse returns both strips to Hovered. A click on the top strip scrolls up
        /// and one on the bottom strip scrolls down, but only while strips are drawn. Otherwise the
        /// first visible row hit is selected.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (DisplaySubControlOnly)
                return;

            downState = ScrollState.Hovered;
            upState = ScrollState.Hovered;

            Rectangle s = new Rectangle(3, 3, this.Width - 6, ScrollButtonHeight);

            if (ShouldDrawScrollButtons && s.Contains(e.Location))
            {
                this.ScrollMenu(false);
                return;
            }

            s.Y = this.Height - BottomSeparation - s.Height;

            if (ShouldDrawScrollButtons && s.Contains(e.Location))
            {
                this.ScrollMenu(true);
                return;
            }

            foreach (IContextMenuItem c in this.MenuItems)
            {
                if (!c.Visible)
                    continue;

                Rectangle r = new Rectangle(c.Location, new Size(c.Width, c.Height));

                if (r.Contains(e.Location))
                {
                    SelectLabel(c, e);
                    this.Invalidate();
                    return;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Presses on either strip area mark it pressed and return without calling the base
        /// handler. These hit tests do not check whether strips are shown.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            Rectangle s = new Rectangle(3, 3, this.Width - 6, ScrollButtonHeight);

            if (s.Contains(e.Location))
            {
                upState = ScrollState.Pressed;

                this.Invalidate();
                return;
            }

            s.Y = this.Height - BottomSeparation - s.Height;

            if (s.Contains(e.Location))
            {
                downState = ScrollState.Pressed;

                this.Invalidate();
                return;
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Moves the view by one row, bounded by 0 and Count-FixedSize (0 through 5 for 10 items
        /// and FixedSize 5), then re-positions the rows.
        /// </summary>
        private void ScrollMenu(bool down)
        {
            if (down && firstVisibleItem == this.MenuItems.Count - this.FixedSize)
                return;
            if (!down && firstVisibleItem == 0)
                return;

            this.firstVisibleItem += down ? 1 : -1;

            this.RefreshItemLayout();

            this.Invalidate();
        }

        /// <summary>
        /// Removes the panel from the window without disposing it and clears the command's selected
        /// index.
        /// </summary>
        private void UnloadCustomControl()
        {
            if (customControl != null)
            {
                Controls.Remove(customControl);
                customControl = null;

                this.Command.SelectedItemIndex = -1;
            }
        }

        /// <summary>
        /// Paints in layers: the background, the title band, the scroll strips, the connector line
        /// beside the selected label, the items with their separator, and finally the outline.
        /// Nothing is drawn in sub-control-only mode.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (DisplaySubControlOnly)
                return;

            PaintBackground(e, true);

            Point p = new Point(0, 0);

            if (HasTitle)
            {
                Graphics graph = e.Graphics;

                // The title band spans the panel area from the column edge and is 19 pixels high.
                // The text is bold and centred in the band around y=10.
                Rectangle r = new Rectangle(altDisplayStart - 1, 0, this.Width - altDisplayStart, 19);

                using (Pen border = new Pen(MenuColors.MenuBorderSelected))
                {
                    using (Brush back = new SolidBrush(SystemColors.Control))
                    {
                        graph.FillRectangle(back, r);
                        graph.DrawRectangle(border, r);

                        graph.DrawLine(SystemPens.Control, new Point(altDisplayStart, 19), new Point(this.Width - 1, 19));
                    }
                }

                using (Brush fore = new SolidBrush(SystemColors.ControlText))
                {
                    using (Font f = new Font(this.Font, FontStyle.Bold))
                    {
                        SizeF s = graph.MeasureString(Title, f);

                        graph.DrawString(Title, f, fore, new PointF(
                            altDisplayStart + r.Width / 2 - s.Width / 2, 10f - s.Height / 2)
                            );
                    }
                }

                p.Y += 19;
            }

            // The strips become Disabled here, at paint time: the up strip at the first row and
            // the down strip at the last start index.
            if (ShouldDrawScrollButtons)
            {
                this.upState = this.firstVisibleItem == 0 ? ScrollState.Disabled : upState;
                this.downState =
                    this.firstVisibleItem == this.MenuItems.Count - this.FixedSize ? ScrollState.Disabled : downState;

                DrawScrollButtons(e);
            }

            // Draws a border line at the column edge from the top (below the title) down to the
            // selected label. Alongside the label it draws in the selected back colour so the
            // label appears open into the panel, then continues the border to the bottom. When the
            // label is scrolled out of view, a single line runs the full height.
            if (this.lastLabelSelected != null)
            {
                Rectangle sender = e.ClipRectangle;
                Graphics graph = e.Graphics;

                int x = altDisplayStart - 1;

                int lastItemY = this.lastLabelSelected.Location.Y;

                p.X = x;

                Point pt = new Point(x, lastItemY);

                using (Pen pen1 = new Pen(MenuColors.MenuBorderSelected))
                {
                    Point p1 = new Point(x, lastItemY + this.lastLabelSelected.Height - 2);
                    Point p2 = new Point(x, sender.Height);

                    if (this.lastLabelSelected.Visible)
                    {
                        graph.DrawLine(pen1, p, pt);

                        pt.Y += 1;

                        using (Pen pen2 = new Pen(MenuColors.MenuBackSelected))
                        {
                            graph.DrawLine(pen2, pt, p1);
                        }

                        p2.Y += 1;

                        graph.DrawLine(pen1, p1, p2);
                    }
                    else
                    {
                        graph.DrawLine(pen1, p, p2);
                    }
                }
            }

            bool hasBadBoys = false;
            // With no cached controls sepVisible starts true, so no separator is drawn. Otherwise
            // one is drawn before the first visible separated item that follows a normal item.
            bool sepVisible = this.controls.Count == 0;

            foreach (IContextMenuItem item in this.MenuItems)
            {
                if (!item.Visible)
                    continue;

                hasBadBoys |= !item.AfterSeparator;

                if (hasBadBoys && !sepVisible && item.AfterSeparator)
                    sepVisible = this.DrawSeparator(e, sepVisible, item);

                int ctrLabelStart = 2;

                Point itemLocation = item.Location;

                // Painting starts at x=2, one pixel right of the layout location, which keeps
                // clear of the border.
                Rectangle itemBounds = new Rectangle(ctrLabelStart, itemLocation.Y, item.Width, item.Height);

                Rectangle clipRectangle = e.ClipRectangle;

                if (!itemBounds.IntersectsWith(clipRectangle))
                    continue;

                // Each item paints clipped to its own bounds, and the graphics state is restored
                // so clipping does not leak into the next item.
                GraphicsState oldState = e.Graphics.Save();
                e.Graphics.SetClip(itemBounds);
                item.OnPaint(new PaintEventArgs(e.Graphics, itemBounds));
                e.Graphics.Restore(oldState);
            }

            // Outlines the clip rectangle, which is the whole window on a full repaint.
            using (Pen border = new Pen(MenuColors.MenuBorderSelected))
            {
                Rectangle rec = e.ClipRectangle;

                rec.Width--;
                rec.Height--;

                e.Graphics.DrawRectangle(border, rec);
            }
        }

        private bool DrawSeparator(PaintEventArgs sender, bool sepVisible, IContextMenuItem item)
        {
            using (Pen p1 = new Pen(MenuColors.MenuBorderSeparatorLight, 1F))
            {
                p1.DashStyle = DashStyle.Dash;

                sender.Graphics.DrawLine(p1,
                    new Point(SideGradientSize, sender.ClipRectangle.Y + item.Location.Y - 2),
                    new Point(altDisplayStart - 2, sender.ClipRectangle.Y + item.Location.Y - 2));
            }

            using (Pen p2 = new Pen(MenuColors.MenuBorderSeparatorDark, 1F))
            {
                p2.DashStyle = DashStyle.Dash;

                sender.Graphics.DrawLine(p2,
                    new Point(SideGradientSize, sender.ClipRectangle.Y + item.Location.Y - 1),
                    new Point(altDisplayStart - 2, sender.ClipRectangle.Y + item.Location.Y - 1));
            }

            sepVisible = true;

            return sepVisible;
        }

        /// <summary>
        /// Both strips cover only the item column, with width altDisplayStart-7. A Normal strip has
        /// no border, and a Pressed strip is filled with the highlight colour. Each arrow is a
        /// filled triangle: the up arrow points up from pos.Y+2, and the down arrow points down to
        /// pos.Y+6.
        /// </summary>
        private void DrawScrollButtons(PaintEventArgs e)
        {
            Color upColor = ToColor(this.upState), downColor = ToColor(this.downState);

            int width = altDisplayStart - 1;
            Rectangle pos = new Rectangle(3, 3, width - 6, ScrollButtonHeight);

            if (this.upState != ScrollState.Disabled)
            {
                if (this.upState == ScrollState.Pressed)
                {
                    using (Brush back = new SolidBrush(MenuColors.MenuBackHighlighted))
                    {
                        e.Graphics.FillRectangle(back, pos);
                    }
                }

                using (Pen border = new Pen(upColor))
                {
                    if (this.upState != ScrollState.Normal)
                        e.Graphics.DrawRectangle(border, pos);

                    Point active = new Point(pos.X + altDisplayStart / 2, pos.Y + 2);
                    Point form = new Point(pos.X + altDisplayStart / 2 - 4, pos.Y + 7);
                    Point app = new Point(pos.X + altDisplayStart / 2 + 4, pos.Y + 7);

                    using (Brush fore = new SolidBrush(upColor))
                    {
                        using (GraphicsPath buffer = new GraphicsPath())
                        {
                            buffer.AddLines(new Point[] { form, active, app });

                            e.Graphics.FillPath(fore, buffer);
                        }
                    }
                }
            }

            if (this.downState == ScrollState.Disabled)
                return;

            pos.Y = this.Height - BottomSeparation - pos.Height;

            using (Pen border = new Pen(downColor))
            {
                if (this.downState == ScrollState.Pressed)
                {
                    using (Brush back = new SolidBrush(MenuColors.MenuBackHighlighted))
                    {
                        e.Graphics.FillRectangle(back, pos);
                    }
                }

                if (this.downState != ScrollState.Normal)
                    e.Graphics.DrawRectangle(border, pos);

                Point active = new Point(pos.X + pos.Width / 2, pos.Y + 6);
                Point form = new Point(pos.X + pos.Width / 2 - 4, pos.Y + 2);
                Point app = new Point(pos.X + pos.Width / 2 + 4, pos.Y + 2);

                using (Brush fore = new SolidBrush(downColor))
                {
                    using (GraphicsPath buffer = new GraphicsPath())
                    {
                        buffer.AddLines(new Point[] { form, active, app });

                        e.Graphics.FillPath(fore, buffer);
                    }
                }
            }
        }

        /// <summary>
        /// Pressed uses the highlighted border colour and Disabled the light separator colour.
        /// Normal and Hovered both use ControlDark.
        /// </summary>
        private Color ToColor(ScrollState state)
        {
            Color result;
            switch (state)
            {
                case ScrollState.Pressed:
                    result = MenuColors.MenuBorderHighlighted;
                    break;
                case ScrollState.Disabled:
                    result = MenuColors.MenuBorderSeparatorLight;
                    break;
                default:
                    result = SystemColors.ControlDark;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Clears to the selected back colour, then with hasBadBoys fills the gradient over the
        /// clip and the unselected back colour from SideGradientSize rightward. OnPaint always
        /// passes true.
        /// </summary>
        private void PaintBackground(PaintEventArgs e, bool hasBadBoys)
        {
            Rectangle rect = e.ClipRectangle;
            Graphics graph = e.Graphics;

            LinearGradientBrush sideBrush = new LinearGradientBrush(new Point(0, 0),
                new Point(SideGradientSize, 0), MenuColors.MenuGradientStart, MenuColors.MenuGradientEnd);

            Brush backNotSel = new SolidBrush(MenuColors.MenuBackNotSelected);
            graph.Clear(MenuColors.MenuBackSelected);

            if (hasBadBoys)
            {
                graph.FillRectangle(sideBrush, rect);

                rect.X = SideGradientSize;

                graph.FillRectangle(backNotSel, rect);
            }
            else if (rect.X < SideGradientSize)
            {
                graph.FillRectangle(sideBrush, rect);
            }
            else
            {
                graph.FillRectangle(backNotSel, rect);
            }

            backNotSel.Dispose();
            sideBrush.Dispose();
        }

        /// <summary>
        /// Entry point before showing. It drops the cached DesiredHeight, shrinks the window to
        /// zero, and then either loads just the command's control or runs the full item layout.
        /// </summary>
        public void PrepareLayout()
        {
            desiredHeight = -1;

            this.Size = new Size(0, 0);

            if (this.DisplaySubControlOnly)
                this.ArrangeCustomMenu();
            else
            {
                ArrangeItems();
            }
        }

        /// <summary>
        /// Relayout without the size reset, followed by a repaint.
        /// </summary>
        public void RecalcItemLocation()
        {
            desiredHeight = -1;

            ArrangeItems();
            this.Invalidate();
        }

        public void Select(IContextMenuItem item)
        {
            this.ShowItemControl(item);
        }

        /// <summary>
        /// Returns null for unknown IDs. It needs a layout pass first, because that pass builds
        /// itemTable.
        /// </summary>
        public IContextMenuItem GetItem(int id)
        {
            IContextMenuItem itemWithId;

            itemTable.TryGetValue(id, out itemWithId);

            return itemWithId;
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        private bool HasTitle
        {
            get
            {
                return !string.IsNullOrEmpty(Title);
            }
        }

        /// <summary>
        /// True when Command names a control type and has no sub-items. The window then shows only
        /// that control, and painting and the mouse handlers for rows and strips are skipped.
        /// </summary>
        public bool DisplaySubControlOnly
        {
            get
            {
                if (this.Command == null)
                    return false;

                if (string.IsNullOrEmpty(this.Command.ControlTypeName))
                    return false;

                return !this.Command.HasMenuSubItems;
            }
        }

        /// <summary>
        /// The order matters: the first call creates and caches the control, and the second, which
        /// reads only from the cache, shows it with Command.ID as the selected index.
        /// </summary>
        private void ArrangeCustomMenu()
        {
            LoadControl(this.Command.ControlTypeName, (IContextMenuItem)null);

            this.LoadControl(this.Command.ControlTypeName, this.Command.ID, null);
        }
    }
}
