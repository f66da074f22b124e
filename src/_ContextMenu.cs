/*
 * Builds designer descriptions from the assembly's XML documentation file and implements
 * ICommandUI with WinForms menus and forms. The description attribute loads that file once into a
 * static table shared by all instances, then swaps its own text on first read. ShowMenu builds the
 * menu with CreateMenu, places it in screen coordinates, lays it out and shows it, and ties its
 * closing to the disposal of the source control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using System.Security.Cryptography;

using System.Windows.Forms;

using SysaVo.WinForms;

namespace SysaVo.WinForms.Internal {
	[AttributeUsage(AttributeTargets.All)]
	[ComVisible(false)]
	sealed class LocalizedDescriptionAttribute : System.ComponentModel.DescriptionAttribute {
		private bool replaced;
		private static StringDictionary table;

		public LocalizedDescriptionAttribute() {}
		public LocalizedDescriptionAttribute(string description) : base(description) {}
		
		//Read descriptions from DLL's XML documentation file.
		private void ReadDescriptions() {
			string dllPath = Assembly.GetExecutingAssembly().Location;
			string xmlFile = Path.GetFileNameWithoutExtension(dllPath)+".xml";
			string xmlPath = Path.Combine(Path.GetDirectoryName(dllPath), xmlFile);
			if (!File.Exists(xmlPath)) return;
			XmlDocument xml = new XmlDocument();
			// With no resolver, the loader does not fetch external resources that the file refers
			// to.
			xml.XmlResolver = null;
			xml.Load(xmlPath);
			foreach (XmlNode node in xml.DocumentElement.ChildNodes) {
				if (node.Name!="members") continue;
				foreach (XmlNode child in node.ChildNodes) {
					XmlAttribute name = child.Attributes["name"];
					if (name==null) continue;
					string key = name.Value;
					if (key==null) continue;
					if (!child.HasChildNodes) continue;
					// Drops the first two dot-separated segments, so "M:SysaVo.WinForms.Menu.Show"
					// becomes "Menu.Show"; a key with fewer than two dots stays whole, since
					// Substring(0) is taken.
					int i = key.IndexOf('.');
  		      i = key.IndexOf('.', i+1);
				   key = key.Substring(i+1);
					// The first child's text, normally the summary, is stored. A duplicate key
					// throws and is ignored, so the first entry wins.
					try {Table.Add(key, child.ChildNodes[0].InnerText);}
					catch (ArgumentException) {}
				}
			}
		}
		
		string Replace(string str) {
			// The table is assigned before reading, so a missing or malformed file leaves it empty
			// or partly filled, and it is never reloaded.
			if (Table==null) {
				Table = new StringDictionary();
				try {ReadDescriptions();}
				catch (XmlException) {}
			}
			string repl = Table[str];
			// Text with no documented entry is returned unchanged.
			if (repl==null) return str;
			return repl;
		}

		public override string Description {
			get {
				// The per-instance flag limits the lookup to the first read; writing
				// DescriptionValue makes base.Description return the replacement.
				if (!replaced) {
					replaced = true;
					DescriptionValue = Replace(base.Description);
				}
				return base.Description;
			}
		}
		
		static StringDictionary Table {
			get {return table;}
			set {table = value;}
		}
	}
}

namespace SysaVo.WinForms.Internal {
	using SysaVo.WinForms;

	public sealed class CommandUI : ICommandUI {
		private EventHandler disposedHandler;

		// Methods
		void ICommandUI.ShowMenu(object objSource, Point pt, ICommandCollection cmdBar, 
			ICommand cmd, CommandEventHandler handler, CommandMenuFlags flags, 
			CommandEventHandler handlerSetup, ICommandContext context, EventHandler changing, 
			EventHandler changed, string title) 
		{
			// If no context is given, the source is used as the context when it implements one.
			if (context==null) context = objSource as ICommandContext;
 
			ContextMenu menu = CreateMenu(objSource, cmdBar, cmd, handler, flags, handlerSetup, context, title);
			// The point is in the source control's client coordinates, so the source must be a
			// Control.
			menu.Location = ((Control) objSource).PointToScreen(pt);
			menu.PrepareLayout ();
			if (changing!=null) changing.Invoke(menu, EventArgs.Empty);

			Control ctrl = objSource as Control;
			if (ctrl!=null) {
				// Only the handler for the latest menu is kept, so an earlier menu no longer
				// closes when the control is disposed.
				if (disposedHandler!=null) ctrl.Disposed -= disposedHandler;
				disposedHandler = delegate(object sender, EventArgs e) { menu.Close(); };
				ctrl.Disposed += disposedHandler;
			}

			menu.Show(ctrl);
			menu.Closed += changed;
		}

		void ICommandUI.ShowDropDownForm(object objSource, Point pt, Rectangle rc, object objControl) 
		{
			if (objControl==null)
				return;
			Form form = (Form) objControl;
			Point pnt1 = ((Control) objSource).PointToScreen(pt);
			form.Location = pnt1;

			// The dropdown is owned by a new window with no control box, sized to rc; disposing
			// the dropdown disposes that window too.
			Form modalForm = new Form();
			modalForm.ControlBox = false;
			modalForm.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			modalForm.Size = rc.Size;
			form.Disposed += delegate(object sender, EventArgs e) { modalForm.Dispose(); };
			form.Show(modalForm);
		}
		
		Font ICommandUI.MenuFont {get {return SystemInformation.MenuFont;}}
		Size ICommandUI.MenuCheckSize {get {return SystemInformation.MenuCheckSize;}}

		bool ICommandUI.IsClient {get {return true;}}
		// Static methods
		public static ContextMenu CreateMenu(object objSource, ICommandCollection cmdBar, ICommand cmd, 
			CommandEventHandler handler, CommandMenuFlags flags, CommandEventHandler handlerSetup, ICommandContext context,  string title) {
			ContextMenu menu = ContextMenu.GetMenu (objSource);
			menu.FixedSize = cmd.FixedMenuSize;
			menu.Command = cmd;
			menu.Title = title;
			menu.MenuContext = context;
			CommandMenuItem.EnsureCommandsMenuStyle (cmdBar, cmd.Style);
			// The ExternalHandler flag is passed on as a bool.
			cmd.FillMenuSubItems(cmdBar, menu.MenuItems, handler, ((flags & CommandMenuFlags.ExternalHandler)!= CommandMenuFlags.None), handlerSetup, context);
			
			Control form = ((Control)objSource).FindForm();
			// A control that is not on a form uses its parent as the owner instead.
			if (form==null) form = ((Control)objSource).Parent;
			
				// Clicks on the owner or the source, and moves of the owner, are routed to the
				// menu.
				form.MouseClick+= new MouseEventHandler(menu.OnOutsideClick);
				form.Move += new EventHandler(menu.OnOwnerMoved);
			((Control)objSource).MouseClick += new MouseEventHandler(menu.OnOutsideClick);
			
			return menu;
		}
	}
}
