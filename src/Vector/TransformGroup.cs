/*
 * Composes transforms by applying each child, in the order added, to the same matrix; AddChild
 * accepts child objects from the object tree as transforms.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SysaVo.WinForms.Internal.Vector
{
	internal class TransformGroup : Transform, IXamlObject
	{
		private List<Transform> transforms;

		public TransformGroup()
		{
			this.transforms = new List<Transform>();
		}

		/// <summary>
		/// Order matters because each Apply builds on what earlier transforms left in the matrix.
		/// </summary>
		public override void Apply(Matrix matrix, RectangleF bounds, PointF center)
		{
			foreach (Transform t in transforms)
				t.Apply(matrix, bounds, center);
		}

		#region IXamlObject Members

		public void AddTransform(Transform transform)
		{
			this.transforms.Add(transform);
		}

		public override bool AddChild(object child)
		{
			this.AddTransform((Transform)child);
			return true;
		}

		#endregion
	}
}
