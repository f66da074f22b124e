/*
 * Lays out child shapes on a grid whose row and column tracks are sized in pixels, by star weight,
 * or from the measured size of their children. SetValue collects the track definitions, and
 * HandleChildValue stores each child's row, column and spans on the child as a GridPlacement.
 * ArrangeChildren and BuildPath both run MeasureTracks for rows and then columns, which writes
 * each track's size into Offset and its start into Spread. GetSpanExtent then reads those values
 * to turn a placement into a cell rectangle. ArrangeChildren draws every child in its cell, while
 * BuildPath only builds paths for RoundedRectangleShape children.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Drawing2D;

namespace SysaVo.WinForms.Internal.Vector
{
	/// <summary>
	/// Arranges child shapes in the cells of a grid of rows and columns.
	/// </summary>
	class GridLayout : ContainerShape
	{
		/// <summary>
		/// Grid position kept in a child's m_parentData; a child without one is treated as row 0,
		/// column 0, spanning one cell.
		/// </summary>
		class GridPlacement
		{
			public int Row, Column, RowSpan, ColumnSpan;

			public GridPlacement() 
			{
				RowSpan = 1;
				ColumnSpan = 1;
			}
		}

		/// <summary>
		/// Stays null until the first definition arrives; with no definition or only one, each
		/// child gets the whole bounds on that axis.
		/// </summary>
		List<SizedXamlObject> rowDefinitions = null;
		List<SizedXamlObject> columnDefinitions = null;

		public GridLayout() : base()
		{
		}

		public override bool SetValue( string name, object value )
		{
			switch (name)
			{
				case "RowDefinitions":
				case "RD":
					// A value that is not a HeightElement is dropped, but the property is still
					// reported as handled.
					HeightElement row = value as HeightElement;
					if (row != null)
					{
						if (rowDefinitions == null) rowDefinitions = new List<SizedXamlObject>();
						rowDefinitions.Add( row );
					}
					break;
				case "ColumnDefinitions":
				case "CD":
					WidthElement column = value as WidthElement;
					if (column != null)
					{
						if (columnDefinitions == null) columnDefinitions = new List<SizedXamlObject>();
						columnDefinitions.Add( column );
					}
					break;
				default: return base.SetValue( name, value );
			}

			return true;
		}

		public override bool HandleChildValue( object child, string property, object value )
		{
			Shape shape; GridPlacement placement; int prefixLength;
			// Both the short g. and the long Grid. prefix are accepted; any other property goes to
			// the base container.
			if (property.StartsWith( "g." ))
			{
				prefixLength = 2;
			}
			else if (property.StartsWith( "Grid." ))
			{
				prefixLength = 5;
			}
			else
				return base.HandleChildValue( child, property, value );

			property = property.Substring( prefixLength );
			shape = (child as Shape);

			if (shape == null)
				return false;

			// The placement is created on first use and replaces any m_parentData that is not a
			// GridPlacement, so later properties for the same child accumulate on one object.
			placement = (shape.m_parentData as GridPlacement);
			if (placement == null)
			{
				placement = new GridPlacement(); shape.m_parentData = placement;
			}

			// Any other name after the prefix is ignored but still returns true.
			switch (property)
			{
				case "Row":
				case "R":
					placement.Row = System.Convert.ToInt32( value );
					break;
				case "RowSpan":
					placement.RowSpan = System.Convert.ToInt32( value );
					break;
				case "Column":
				case "C":
					placement.Column = System.Convert.ToInt32( value );
					break;
				case "ColumnSpan":
					placement.ColumnSpan = System.Convert.ToInt32( value );
					break;
			}

			return true;
		}

		/// <summary>
		/// Sizes each track along one axis, leaving its size in Offset and its start, relative to
		/// the grid, in Spread.
		/// </summary>
		private void MeasureTracks( IGraphicsEx graphics, List<SizedXamlObject> tracks, SizeF available, bool columns )
		{
			float total, starTotal, used, extent, remaining, position;
			int index;
			UnitType unitType;
			GridPlacement placement;
			SizeF size;

			total = columns ? available.Width : available.Height;

			if (tracks == null || tracks.Count == 0)
				return;

			starTotal = 0;
			used = 0;
			index = 0;

			// First pass: fixed and auto tracks consume space, and star weights are summed for the
			// second pass.
			foreach (SizedXamlObject track in tracks)
			{
				extent = track.Extent.Value;
				unitType = track.Extent.UnitType;
				switch (unitType)
				{
					case UnitType.Star: starTotal += extent; break;
					case UnitType.Pixel: used += extent; track.Offset = extent; break;
					case UnitType.Auto:
						// An auto track takes the largest measured size of the children that start
						// in it, but never less than MinExtent.
						extent = 0;
						foreach (Shape child in children)
						{
							placement = (child.m_parentData as GridPlacement);
							if (placement == null) placement = new GridPlacement();
							// Only the track a child starts in counts, so a spanning child's whole
							// size lands on its first track.
							if ((columns ? placement.Column : placement.Row) != index) continue;
							size = child.Measure( graphics, available );
							extent = System.Math.Max( extent, columns ? size.Width : size.Height );
						}
						extent = System.Math.Max( track.MinExtent, extent );

						used += extent;
						track.Offset = extent;
						break;
				}

				index++;
			}

			// Example: width 300 with tracks Pixel 50, Star 1, Star 2 gives remaining 250, so
			// Offsets of 50, 83.3 and 166.7, and Spreads of 0, 50 and 133.3.
			remaining = total - used;
			position = 0;

			foreach (SizedXamlObject track in tracks)
			{
				if (track.Extent.UnitType == UnitType.Star)
					track.Offset = remaining * (track.Extent.Value / starTotal);

				track.Spread = position;
				position += track.Offset;
			}
		}

		/// <summary>
		/// Moves origin to the start of track start and returns the summed sizes of span tracks;
		/// start + span must not exceed the track count. With the tracks above, start 1 and span 2
		/// add 50 to origin and return 250.
		/// </summary>
		private float GetSpanExtent( List<SizedXamlObject> tracks, int start, int span, ref float origin )
		{
			float result = 0;
			origin += tracks[start].Spread;

			for (int i = 0; i < span; i++)
			{
				SizedXamlObject track = tracks[start + i];
				result += track.Offset;
			}

			return result;
		}

		public override void ArrangeChildren( IGraphicsEx graphics, RectangleF bounds, float scale, bool resetOrigin, ShapePaintInfo paintInfo )
		{
			float y, x;
			RectangleF origin;
			GridPlacement defaultPlacement, placement;
			SizeF size;
			RectangleF bx, bb;

			PointF location;

			// Zeroes the position so that cells are laid out from the top-left corner instead of
			// the given offset.
			if (resetOrigin)
			{
				bounds.Y = 0;
				bounds.X = 0;
			}

			size = bounds.Size;

			// Tracks are measured against the full size before any child is placed, because every
			// cell depends on them.
			MeasureTracks( graphics, rowDefinitions, size, false );
			MeasureTracks( graphics, columnDefinitions, size, true );

			origin = bounds;

			defaultPlacement = new GridPlacement();

			foreach (Shape child in children)
			{
				placement = (child.m_parentData as GridPlacement);
				if (placement == null) placement = defaultPlacement;

				if (rowDefinitions != null && rowDefinitions.Count > 1)
				{
					y = origin.Y;
					bounds.Height = GetSpanExtent( rowDefinitions, placement.Row, placement.RowSpan, ref y );
					bounds.Y = y;
				}

				if (columnDefinitions != null && columnDefinitions.Count > 1)
				{
					x = origin.X;
					bounds.Width = GetSpanExtent( columnDefinitions, placement.Column, placement.ColumnSpan, ref x );
					bounds.X = x;
				}

				// bb keeps the child's bounds before the location and margins are applied, and
				// Draw receives both rectangles.
				bx = child.Bounds( ref bounds );
				bb = bx;
				location = child.m_location.ResolveInSize( bounds.Size );
				bx.Offset( location );
				bx = VectorUtils.ApplyMargin( bx, child.m_margins );
				child.Draw( graphics, ref bb, ref bx, scale, paintInfo );
			}
		}

		public override GraphicsPath BuildPath( IGraphicsEx graphics, RectangleF bounds, bool resetOrigin )
		{
			float y, x;
			RectangleF origin;
			GridPlacement defaultPlacement, placement;
			SizeF size;
			RectangleF bx, bb;

			GraphicsPath p = null;
			PointF location;

			if (resetOrigin)
			{
				bounds.Y = 0;
				bounds.X = 0;
			}

			size = bounds.Size;

			MeasureTracks( graphics, rowDefinitions, size, false );
			MeasureTracks( graphics, columnDefinitions, size, true );

			origin = bounds;

			defaultPlacement = new GridPlacement();

			foreach (Shape child in children)
			{
				// Only rounded-rectangle children contribute; all other children are skipped.
				if (!(child is RoundedRectangleShape)) continue;

				placement = (child.m_parentData as GridPlacement);
				if (placement == null) placement = defaultPlacement;

				if (rowDefinitions != null && rowDefinitions.Count > 1)
				{
					y = origin.Y;
					bounds.Height = GetSpanExtent( rowDefinitions, placement.Row, placement.RowSpan, ref y );
					bounds.Y = y;
				}

				if (columnDefinitions != null && columnDefinitions.Count > 1)
				{
					x = origin.X;
					bounds.Width = GetSpanExtent( columnDefinitions, placement.Column, placement.ColumnSpan, ref x );
					bounds.X = x;
				}

				bx = child.Bounds( ref bounds );
				bb = bx;
				location = child.m_location.ResolveInSize( bounds.Size );
				bx.Offset( location );
				bx = VectorUtils.ApplyMargin( bx, child.m_margins );
				p = child.GetPath( graphics, ref bb, ref bx );
			}

			// p is the path of the last rounded-rectangle child, or null when there is none.
			return p;
		}
	}
}
