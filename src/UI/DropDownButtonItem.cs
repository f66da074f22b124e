/*
 * Implements one clickable entry of a drop-down list, built from a DropDownButtonOption whose
 * value, image and text it copies. Assigning Image or Text resizes the control at once through
 * ResetBounds, which measures the text with the same UI font and the same margins that OnPaint
 * later uses to lay it out. Mouse movement and leaving toggle Hovered, and each change repaints
 * the entry. A caller-supplied OwnerPaint delegate can replace the default image-and-text drawing,
 * but the background and hover border are still drawn first.
 */
namespace SysaVo.WinForms.Internal.UI
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class DropDownButtonItem : Control
    {
        private bool intHovered;
        private Image intImage;
        private object intPayload;
        /// <summary>
        /// When not null, OnPaint calls this after the background and the hover border are drawn
        /// and then returns, so the built-in image, separator and text are skipped.
        /// </summary>
        public CustomDropDownButtonItemPaintDelegate OwnerPaint = null;
        /// <summary>
        /// The Image and Text setters each run ResetBounds, so the size is computed twice here; the
        /// final size, set when Text is assigned, reflects both.
        /// </summary>
        public DropDownButtonItem(DropDownButtonOption value)
        {
            Value = value.Value;
            Image = value.Image;
            Text = value.Text;
        }

        internal bool Hovered
        {
            get
            {
                return this.intHovered;
            }
            set
            {
                this.intHovered = value;
                // Invalidating makes the background and border switch between the highlighted and
                // normal menu colours.
                this.Invalidate();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Only the first move after the item loses hover sets Hovered, so later moves cause no
            // further repaints.
            if (!(!this.Hovered))
            {
                return;
            }
            this.Hovered = true;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (!this.Hovered)
            {
            }
            else
            {
                this.Hovered = false;
            }
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Pen pen = null;
            int x = 0;
            int y = 0;
            Graphics graphics = e.Graphics;
            Color color = this.Hovered ? MenuColors.MenuBackHighlighted : MenuColors.MenuBackNotSelected;
            graphics.Clear(color);

            if (this.Hovered)
            {
                pen = new Pen(MenuColors.MenuBorderHighlighted);
                try
                {
                    // DrawRectangle includes the right and bottom edges, so shrinking by one pixel
                    // keeps the border inside the client area.
                    Rectangle clipRectangle = this.ClientRectangle;
                    --clipRectangle.Height;
                    --clipRectangle.Width;
                    graphics.DrawRectangle(pen, clipRectangle);
                }
                finally
                {
                    if (pen != null)
                        pen.Dispose();
                }
            }

            if (this.OwnerPaint != null)
            {
                this.OwnerPaint(e);
                return;
            }

            // Layout example with a 16-pixel-wide image and text: the image starts at x 4, the
            // separator is at 4 + 16 + 12 = 32, and the text starts at 40.
            x = 4;
            if (this.intImage != null)
            {
                y = 4;
                if (this.Height > this.intImage.Height)
                    y = this.Height / 2 - this.intImage.Height / 2;
                graphics.DrawImage(this.intImage, x, y);
                x += this.intImage.Width;

                if (!string.IsNullOrEmpty(this.Text))
                {
                    x += 12;
                    graphics.DrawLine(SystemPens.ControlText, new Point(x, 4), new Point(x, this.Height - 4));
                    x += 8;
                }
            }

            if (!string.IsNullOrEmpty(this.Text))
            {
                SizeF sizeF = graphics.MeasureString(this.Text, ControlStyleUtils.UIFont);
                // The text is centred vertically, starting at the running x offset.
                graphics.DrawString(this.Text, ControlStyleUtils.UIFont, SystemBrushes.ControlText, new RectangleF(new PointF((float)x, this.Height / 2 - sizeF.Height / 2f), sizeF));
            }
        }

        /// <summary>
        /// Measuring text needs a Graphics, so a 1x1 bitmap supplies one only when there is text; a
        /// null Graphics tells ResetWidth and ResetHeight to leave the text out.
        /// </summary>
        private void ResetBounds()
        {
            Graphics graphics = null;
            Image image = null;
            if (!string.IsNullOrEmpty(this.Text))
            {
                image = new Bitmap(1, 1);
                graphics = Graphics.FromImage(image);
            }
            this.ResetWidth(graphics);
            this.ResetHeight(graphics);
            if (graphics != null)
            {
                graphics.Dispose();
                image.Dispose();
            }
        }

        private void ResetHeight(Graphics graphics)
        {
            int height;
            if (graphics != null)
            {
                SizeF sizeF = graphics.MeasureString(this.Text, ControlStyleUtils.UIFont);
                // For example, text 13 high with a 16-pixel image gives Max(8 + 16, 13 + 8) = 24.
                height = (int)sizeF.Height + 8;
            }
            else
                height = 0;
            int num = this.intImage != null ? 8 + this.intImage.Height : 0;
            this.Height = Math.Max(num, height);
        }

        private void ResetWidth(Graphics graphics)
        {
            // Width follows the OnPaint layout: 4 left, the image, 20 for the separator gap, the
            // text, and 8 right. A 16-wide image and 50-wide text give 4 + 16 + 20 + 50 + 8 = 98.
            this.Width = 4;
            int num1 = this.Width;
            int num2 = this.intImage != null ? this.intImage.Width : 0;
            this.Width = num1 + num2;
            if (graphics != null)
            {
                this.Width = this.Width + 20;
                int width = this.Width;
                SizeF sizeF = graphics.MeasureString(this.Text, ControlStyleUtils.UIFont);
                this.Width = width + (int)sizeF.Width;
            }
            this.Width = this.Width + 8;
        }

        /// <summary>
        /// Opaque payload taken from the option; the control only stores and returns it.
        /// </summary>
        public object Value
        {
            get
            {
                return this.intPayload;
            }
            set
            {
                this.intPayload = value;
            }
        }

        public Image Image
        {
            get
            {
                return this.intImage;
            }
            set
            {
                this.intImage = value;
                this.ResetBounds();
            }
        }

        public string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
                this.ResetBounds();
            }
        }

        public delegate void CustomDropDownButtonItemPaintDelegate(PaintEventArgs e);
    }
}
