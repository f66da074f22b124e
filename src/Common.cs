/*
 * Defines event-argument types for value changes, command notifications, filling menu sub-items,
 * and drawing, measuring and rendering items, plus a struct that groups the drawing resources used
 * to paint commands. Each argument type only carries data: its constructor sets the starting
 * values, and handlers then read them or write the fields and properties that are settable.
 * CommandPaint holds several GDI+ pens and brushes and releases some of them in Dispose.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace SysaVo.WinForms.Internal
{
    /// <summary>
    /// Provides notifications for value changed
    /// </summary>
    /// <typeparam name="T">Value type</typeparam>
    public class ValueChangedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Both values are readonly and set only by the constructor, so a handler sees a fixed
        /// before and after pair.
        /// </summary>
        readonly T oldValue;
        readonly T newValue;

        public ValueChangedEventArgs(T oldValue, T newValue)
        {
            this.oldValue = oldValue;
            this.newValue = newValue;
        }

        public T OldValue => oldValue;
        public T NewValue => newValue;
    }

    /// <summary>
    /// Provides data for Click and SelectionChange events
    /// </summary>
    public sealed class CommandsEventArgs : EventArgs
    {
        /// <summary> An identifier of a command which resulted in CommandEventNotify event. 
        ///(see also public const int ClickCommandId)
        /// </summary>
        public int nID;
        public CommandEventNotify nNotify;
        public int nPos;
        public int nID2;
        public int nPos2;
        public object control;
        public Size size;
        public ICommandContext context;
        public bool bContinue;
        public bool repaintRequired;

        /// <summary> A const used for identification of Click event</summary>
        public const int ClickCommandId = -1;

        /// <summary> A constructor for such notification as Click</summary>
        public CommandsEventArgs(int commandId, int subCommandIdex)
        {
            // Both constructors report Click; any other notification kind has to be assigned to
            // nNotify after construction.
            nNotify = CommandEventNotify.Click;
            nID = commandId;
            nID2 = subCommandIdex;
            // The chained assignment sets both positions to -1 because this constructor has no
            // positions. size, context, bContinue and repaintRequired keep their defaults: an
            // empty size, null and false.
            nPos = nPos2 = -1;
            control = null;
        }

        /// <summary> A constructor for such notification as Click</summary>
        public CommandsEventArgs(object source, int commandPosition, int commandId, int subCommandPosition, int subCommandId)
        {
            // Unlike the other constructor, this one records the positions and the source control.
            // For example, passing (src, 2, 10, 0, 11) gives nPos 2, nID 10, nPos2 0 and nID2 11.
            nNotify = CommandEventNotify.Click;
            nID = commandId;
            nID2 = subCommandId;
            nPos = commandPosition;
            nPos2 = subCommandPosition;
            control = source;
        }

    }

    public sealed class FillCommandMenuSubItemsArgs : EventArgs
    {
        private IList<IContextMenuItem> _menuItems;
        private object _context;

        /// <summary>
        /// The setter is private, so the list reference cannot be replaced after construction.
        /// Handlers add items to the list they are given.
        /// </summary>
        public IList<IContextMenuItem> MenuItems { get { return _menuItems; } private set { _menuItems = value; } }
        public object Context { get { return _context; } private set { _context = value; } }

        public FillCommandMenuSubItemsArgs(IList<IContextMenuItem> menuItems, object context)
        {
            MenuItems = menuItems;
            Context = context;
        }
    }

    /// <summary>
    /// Because this is a struct, Dispose clears the fields only on the instance it runs on. Any
    /// copy made earlier still refers to the disposed pens and brushes.
    /// </summary>
    public struct CommandPaint : IDisposable
    {
        public IPainter painterBack;
        public Brush brushBack;
        public Pen penSeparatorDark;
        public Pen penSeparatorLight;
        public Brush brushText;
        public SolidBrush brushTextDisabled;
        public Font fontText;
        public int xGapText;
        public CommandStyles cmdStyle;
        public int imageGap;

        public void DrawBackground(IGraphicsEx gx, Rectangle r)
        {
            // When no background painter is set, nothing is drawn and no error is raised.
            if (painterBack != null)
            {
                painterBack.Paint(gx, r);
            }
        }
        /// <summary>
        /// Only the two separator pens, brushBack and brushTextDisabled are disposed here.
        /// brushText, fontText and painterBack are left untouched. Each field is set to null after
        /// disposal, so calling Dispose again on the same instance does nothing.
        /// </summary>
        public void Dispose()
        {
            if (penSeparatorDark != null)
            {
                penSeparatorDark.Dispose();
                penSeparatorDark = null;
            }
            if (penSeparatorLight != null)
            {
                penSeparatorLight.Dispose();
                penSeparatorLight = null;
            }
            if (brushBack != null)
            {
                brushBack.Dispose();
                brushBack = null;
            }
            if (brushTextDisabled != null)
            {
                brushTextDisabled.Dispose();
                brushTextDisabled = null;
            }
        }
    }

    /// <summary>
    /// Represents an Draw event arguments.
    /// </summary>
	public class DrawItemCmdEventArgs : EventArgs
    {
        private Graphics _g;
        private int _nIndex;
        private Rectangle _r;
        private DrawItemCmdState _nState;
        private int _nSubIndex;
        private int _nParam;
        private Font _font;

        /// <summary>
        /// Every property has a public setter, so handlers can change the bounds, state or font
        /// before drawing.
        /// </summary>
        public Graphics Graphics { get { return _g; } set { _g = value; } }
        public int Index { get { return _nIndex; } set { _nIndex = value; } }
        public Rectangle Bounds { get { return _r; } set { _r = value; } }
        public DrawItemCmdState State { get { return _nState; } set { _nState = value; } }
        public int SubIndex { get { return _nSubIndex; } set { _nSubIndex = value; } }
        public int Param { get { return _nParam; } set { _nParam = value; } }
        public Font Font { get { return _font; } set { _font = value; } }

        public DrawItemCmdEventArgs(Graphics g, Font font, Rectangle r, int nIndex, DrawItemCmdState nState, int nSubIndex, int nParam)
        {
            this.Graphics = g;
            this.Index = nIndex;
            this.Bounds = r;
            this.State = nState;
            this.SubIndex = nSubIndex;
            this.Param = nParam;
            this.Font = font;
        }
    }


    public sealed class MeasureItemCmdEventArgs : EventArgs
    {
        private Graphics _graphics;
        private int _index;
        private Font _font;
        private int _subIndex;

        #region properties

        public Graphics Graphics { get { return _graphics; } private set { _graphics = value; } }
        public int Index { get { return _index; } private set { _index = value; } }
        /// <summary>
        /// Neither size is set by the constructor, so both stay 0 until a handler assigns them.
        /// </summary>
        public int ItemWidth { get; set; }
        public int ItemHeight { get; set; }
        /// <summary>
        /// Font is the only property whose setter is public besides the two size values. A handler
        /// can therefore replace the font used for measuring.
        /// </summary>
        public Font Font { get { return _font; } set { _font = value; } }

        #endregion

        public int SubIndex { get { return _subIndex; } private set { _subIndex = value; } }

        #region constructor

        public MeasureItemCmdEventArgs(Graphics g, Font font, int nIndex, int nSubIndex)
        {
            this.Graphics = g;
            this.Index = nIndex;
            this.Font = font;
            this.SubIndex = nSubIndex;
        }

        #endregion
    }



    public sealed class RenderItemCmdEventArgs : EventArgs
    {
        private int _index;
        private int _subIndex;

        public int Index { get { return _index; } set { _index = value; } }
        public int SubIndex { get { return _subIndex; } set { _subIndex = value; } }

        /// <summary>
        /// Index and SubIndex start at 0 and are expected to be assigned through their public
        /// setters.
        /// </summary>
        public RenderItemCmdEventArgs()
        {
        }
    }
}
