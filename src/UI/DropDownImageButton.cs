using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace SysaVo.WinForms.Internal.UI
{
	/// <summary>
	/// Drop-down button whose panel shows the options in a grid, ItemsPerRow to a row, and whose
	/// face shows the selected option's image or text.
	/// </summary>
	[ToolboxItem(false)]
	public class DropDownImageButton : DropdownButton
	{
		private const int _ScrollbarWidth = 2;
		private const int _MaxPanelHeight = 200;
		private List<DropDownButtonOption> _Items;
		private DropDownButtonOption _SelectedItem;
		private bool _respectImageSize;
		private int _itemsPerRow;
		private Image _buttonImage;

		public DropDownImageButton()
		{
			// Starts at one column; FillPanel divides by this value, so it must stay above zero.
			this.ItemsPerRow = 1;
		}
		#region Properties

		/// <summary>Gets the currently selected item.</summary>
		protected DropDownButtonOption SelectedItem
		{
			get
			{
				return this._SelectedItem;
			}
		}
		#endregion

		protected virtual void OnSelectedValueChanged(object sender)
		{
			if (this._SelectedItem != null)
			{
				// The button image follows the selection only when an option is chosen; clearing
				// the selection leaves the previous image showing.
				this.ButtonImage = this._SelectedItem.Image;
			}

			if (this.SelectedValueChanged != null)
			{
				this.SelectedValueChanged(this, EventArgs.Empty);
			}

			this.Invalidate();
		}

		/// <summary>Draws the button image, or the text of the selected item when there is no image.</summary>
		protected override void DrawInnerImage(Graphics g, Rectangle drawingRect, Rectangle clipRectangle)
		{
			Rectangle rectangle;

			if (this.DesignMode)
			{
				return;
			}

			// An image on the button takes precedence, so text appears only when ButtonImage is
			// null.
			if (this.ButtonImage != null)
			{
				if (this.RespectImageSize)
				{
					rectangle = new Rectangle(drawingRect.Location, this.ButtonImage.Size);
				}
				else
				{
					rectangle = drawingRect;
				}

				g.DrawImage(this.ButtonImage, rectangle);
				return;
			}

			if (this._SelectedItem != null && !string.IsNullOrEmpty(this._SelectedItem.Text))
			{
				SizeF textSize = g.MeasureString(this._SelectedItem.Text, ControlStyleUtils.UIFont);
				PointF ptDraw = new PointF((float)drawingRect.X, (float)(drawingRect.Y + drawingRect.Height / 2) - textSize.Height / 2);

				textSize.Width = drawingRect.Width;

				g.DrawString(this._SelectedItem.Text, ControlStyleUtils.UIFont, (this.Enabled ? SystemBrushes.ControlText : SystemBrushes.GrayText), new RectangleF(ptDraw, textSize));
			}
		}

		/// <summary>Draws all possible options in the drop-down panel.</summary>
		protected override void FillPanel()
		{
			int heightIncrement = 0,
				widthIncrement = 0,
				itemIndex = 0,
				actualXPos = 0,
				actualYPos = 0;
			DropDownButtonItem currentItem;

			// The panel is rebuilt from Items on every fill, so earlier item controls and their
			// click handlers are dropped.
			this.Panel.Controls.Clear();

			System.Windows.Forms.Panel panelTmp = new System.Windows.Forms.Panel();
			panelTmp.Dock = DockStyle.Fill;
			panelTmp.Padding = new Padding(DropDownImageButton._ScrollbarWidth);
			this.Panel.Controls.Add(panelTmp);

			/// <summary>Place the items in the drop-down panel.</summary>
			foreach (DropDownButtonOption item in this.Items)
			{
				DropDownButtonItem ddItem = new DropDownButtonItem(item);

				// This stacked position is temporary; the grid loop below replaces it.
				ddItem.Location = new Point(0, ddItem.Height * itemIndex++);

				// Each handler captures its own ddItem, so a click selects that item's value and
				// then closes the panel.
				EventHandler action = delegate
				{
					this.SelectedValue = ddItem.Value;
					this.Panel.Close();
				};

				ddItem.Click += action;

				panelTmp.Controls.Add(ddItem);

				widthIncrement = Math.Max(ddItem.Width, widthIncrement);
				heightIncrement = Math.Max(ddItem.Height, heightIncrement);
			}

			this.Panel.BackColor = MenuColors.MenuBackNotSelected;
			this.Panel.Width = Math.Max(this.Width, widthIncrement * this.ItemsPerRow);
			// Rows round up, e.g. 7 items at 3 per row give 3 rows; with item height 20 that is 60
			// plus 6 for padding, giving 66.
			this.Panel.Height = heightIncrement * (int)Math.Ceiling(this.Items.Count/(decimal) this.ItemsPerRow) + DropDownImageButton._ScrollbarWidth * 3;

			// Past 200 pixels the grid moves into a scrolling host and the panel is capped at that
			// height.
			if (this.Panel.Height > DropDownImageButton._MaxPanelHeight)
			{
				/// <summary>The code below forces the set up of the Panel height.</summary>
				this.Panel.Controls.Remove(panelTmp);

				panelTmp.Dock = DockStyle.Top;
				// Docked to the top with the full grid height, the inner panel outgrows the host,
				// which makes AutoScroll show a bar.
				panelTmp.Height = this.Panel.Height;

				System.Windows.Forms.Panel panelScroll = new System.Windows.Forms.Panel();
				panelScroll.Dock = DockStyle.Fill;
				panelScroll.AutoScroll = true;
				panelScroll.VerticalScroll.Enabled = true;
				panelScroll.VerticalScroll.Visible = true;
				panelScroll.HorizontalScroll.Enabled = false;
				panelScroll.HorizontalScroll.Visible = false;

				panelScroll.Controls.Add(panelTmp);

				this.Panel.Controls.Add(panelScroll);

				this.Panel.Height = DropDownImageButton._MaxPanelHeight;
			}

			foreach (Control ctrl in panelTmp.Controls)
			{
				currentItem = ctrl as DropDownButtonItem;

				// Every cell is the size of the widest and tallest item, so the columns line up.
				currentItem.Location = new Point(actualXPos * widthIncrement, actualYPos * heightIncrement);

				// A single column stretches each item to the panel width; several columns keep the
				// widest item's width.
				int actualWidth = (this.ItemsPerRow != 1 ? widthIncrement : this.Panel.Width);

				currentItem.Width = actualWidth;

				actualXPos++;
				// Wraps to column 0 after ItemsPerRow items and moves down a row.
				actualXPos %= this.ItemsPerRow;

				if (actualXPos == 0)
				{
					actualYPos++;
				}
			}
		}
		#region Properties
		/// <summary>Gets or sets a value indicating whether [respect image size].</summary>
		/// <value>
		/// 	<c>true</c> if [respect image size]; otherwise, <c>false</c>.
		/// </value>
		public bool RespectImageSize
		{
			get
			{
				return this._respectImageSize;
			}
			set
			{
				this._respectImageSize = value;
			}
		}

		/// <summary>Gets or sets the items per row.</summary>
		/// <value>The items per row.</value>
		public int ItemsPerRow
		{
			get
			{
				return this._itemsPerRow;
			}
			set
			{
				this._itemsPerRow = value;
			}
		}

		/// <summary>Gets or sets the button image.</summary>
		/// <value>The button image.</value>
		public Image ButtonImage
		{
			get
			{
				return this._buttonImage;
			}
			set
			{
				this._buttonImage = value;
			}
		}

		/// <summary>Occurs when user selects an option in the drop-down panel.</summary>
		public event EventHandler SelectedValueChanged;

		/// <summary>List with all possible options in the drop-down panel.</summary>
		public List<DropDownButtonOption> Items
		{
			get
			{
				if (this._Items == null)
				{
					this._Items = new List<DropDownButtonOption>();
				}

				return this._Items;
			}
		}

		/// <summary>Gets or sets the index of the selected item in the internal list.</summary>
		/// <value>The index of the selected item.</value>
		public int SelectedIndex
		{
			get
			{
				// Returns -1 when nothing is selected.
				return this.Items.IndexOf(this._SelectedItem);
			}
			set
			{
				// An index outside the list clears the selection rather than throwing, and the
				// change is still announced.
				if (value >= 0 && value < this.Items.Count)
				{
					this._SelectedItem = this.Items[value];
				}
				else
				{
					this._SelectedItem = null;
				}

				this.OnSelectedValueChanged(this._SelectedItem);
			}
		}

		/// <summary>Gets or sets the value of the selected item.</summary>
		[Browsable(false)]
		public object SelectedValue
		{
			get
			{
				if (this._SelectedItem == null)
				{
					return null;
				}
				else
				{
					return this._SelectedItem.Value;
				}
			}
			set
			{
				// When no option matches, the selection becomes null and the event still fires.
				this._SelectedItem = null;

				foreach (DropDownButtonOption option in this.Items)
				{
					// A reference match catches two nulls; otherwise Equals is used, and the first
					// match in list order wins.
					if (option.Value == value || (option.Value != null && option.Value.Equals(value)))
					{
						this._SelectedItem = option;
						break;
					}
				}

				this.OnSelectedValueChanged(this._SelectedItem);
			}
		}
		#endregion
	}
}
