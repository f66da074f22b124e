/*
 * Provides a fixed-height button that opens a DropDownForm below itself when clicked. Subclasses
 * fill the new panel through FillPanel and draw the button face through DrawInnerImage, while this
 * class paints a small arrow and manages the hover border. A click disposes any previous panel,
 * builds a new one and shows it. Closing that panel runs OnFormClosedMethod, which restores the
 * normal style. While the panel is open, a sticky flag keeps the hover look even after the mouse
 * leaves.
 */
namespace SysaVo.WinForms.Internal.UI
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public abstract class DropdownButton : Button
    {
        private bool intMouseOver;
        /// <summary>
        /// Set on click and cleared when the panel closes, so leaving the button while its panel is
        /// open keeps intMouseOver true.
        /// </summary>
        private bool intStickyMouseOver;
        private Color intArrowColor;
        private DropDownForm intPanel;
        private FormClosedEventHandler intOnFormClosed;
        private bool intAlwaysPaintBorderAndArrow;
        private bool intPaintArrow;

        protected abstract void FillPanel();

        protected abstract void DrawInnerImage(Graphics g, Rectangle drawingRect, Rectangle clipRectangle);

        protected DropDownForm Panel
        {
            get
            {
                return this.intPanel;
            }
        }

        protected bool PaintArrow
        {
            get
            {
                return this.intPaintArrow;
            }
            set
            {
                this.intPaintArrow = value;
            }
        }

        private FormClosedEventHandler OnFormClosed
        {
            get
            {
                // One cached delegate instance is used for both += and -= on each panel.
                if (this.intOnFormClosed == null)
                    this.intOnFormClosed = new FormClosedEventHandler(OnFormClosedMethod);
                return this.intOnFormClosed;
            }
        }

        public DropdownButton()
        {
            this.Text = string.Empty;
            ControlStyleUtils.ApplyButtonStyles(this, ButtonStyles.Standard);
            this.Width = 44;
            this.PaintArrow = true;
            // True by default, so the border and arrow show without hover.
            this.AlwaysPaintBorderAndArrow = true;
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);
            Graphics graphics = pevent.Graphics;
            if (this.PaintArrow)
            {
                if (this.intMouseOver || this.AlwaysPaintBorderAndArrow)
                {
                    // With the default width of 44 the arrow points are (33,10), (39,10) and
                    // (35,13), measured from the right edge so they follow any width.
                    Point[] points = new Point[3]
                    {
                        new Point(this.Width - 11, 10),
                        new Point(this.Width - 5, 10),
                        new Point(this.Width - 9, 13)
                    };
                    if (this.Enabled)
                        graphics.FillPolygon(SystemBrushes.ControlText, points);
                    else
                        graphics.FillPolygon(SystemBrushes.GrayText, points);

                    if (this.intMouseOver)
                    {
                        Pen pen = new Pen(this.intArrowColor);
                        try
                        {
                            // Frames the arrow with a box covering x 31 to 40 and y 4 to 18 at
                            // width 44, drawn only while hovered or the panel is open.
                            graphics.DrawRectangle(pen, new Rectangle(this.Width - 13, 4, 9, 14));
                        }
                        finally
                        {
                            if (pen != null)
                                pen.Dispose();
                        }
                    }
                }
            }

            // The inner area stops 23 pixels short of the right edge to leave room for the arrow;
            // at width 44 it is 21 wide.
            this.DrawInnerImage(graphics, new Rectangle(5, 4, this.Width - 23, 15), pevent.ClipRectangle);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            this.intMouseOver = true;
            this.intArrowColor = ControlStyleUtils.BorderHoverColor;
            this.FlatAppearance.BorderSize = 1;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // The flag falls back to the sticky value, so hover stays on while the panel is open.
            this.intMouseOver = this.intStickyMouseOver;
            if (!this.AlwaysPaintBorderAndArrow)
                this.FlatAppearance.BorderSize = 0;
            base.OnMouseLeave(e);
        }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            // Height is always forced to 23, whatever the caller asks for; the other bounds pass
            // through.
            base.SetBoundsCore(x, y, width, 23, specified);
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            // The highlight colour and Checked style mark the button as open until
            // OnFormClosedMethod resets them.
            this.intMouseOver = true;
            this.intStickyMouseOver = true;
            this.intArrowColor = ControlStyleUtils.BorderHighlightColor;
            ControlStyleUtils.ApplyButtonStyles(this, ButtonStyles.Checked);
            DropDownForm form1 = this.FindForm() as DropDownForm;
            if (this.intPanel != null)
            {
                // The handler is unhooked before disposal, so the old panel can no longer reset
                // the state that now belongs to the new panel.
                this.intPanel.FormClosed -= this.OnFormClosed;
                this.intPanel.Dispose();
                this.intPanel = null;
            }
            this.intPanel = new DropDownForm();
            // FillPanel runs after the new panel is stored, so subclasses reach it through Panel
            // before it becomes visible.
            this.FillPanel();
            if (form1 != null)
                form1.InnerForm = this.intPanel;
            // Position is set before showing so the panel appears directly below the button, in
            // screen coordinates.
            this.intPanel.Location = this.PointToScreen(new Point(0, this.Height));
            this.intPanel.FormClosed += this.OnFormClosed;
            this.intPanel.Visible = true;
            this.intPanel.Focus();
        }

        public bool AlwaysPaintBorderAndArrow
        {
            get
            {
                return this.intAlwaysPaintBorderAndArrow;
            }
            set
            {
                this.intAlwaysPaintBorderAndArrow = value;
                FlatButtonAppearance flatAppearance = this.FlatAppearance;
                // The border shows (size 1) when the mouse is over or the flag is true, otherwise
                // it is 0.
                int num = !this.intMouseOver ? (value ? 1 : 0) : 1;
                flatAppearance.BorderSize = num;
            }
        }

        private void OnFormClosedMethod(object sender, FormClosedEventArgs e)
        {
            // Clears both the hover and sticky flags and restores hover colour and Standard style.
            // The border is hidden only when border and arrow are not always painted.
            this.intMouseOver = false;
            this.intStickyMouseOver = false;
            this.intArrowColor = ControlStyleUtils.BorderHoverColor;
            ControlStyleUtils.ApplyButtonStyles(this, ButtonStyles.Standard);
            if (!this.AlwaysPaintBorderAndArrow)
                this.FlatAppearance.BorderSize = 0;
        }
    }
}
