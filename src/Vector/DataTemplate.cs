/*
 * Holds a list of shapes and a resource dictionary that are filled by parsing XML markup.
 * Assigning Template disposes the current content and then hands this object to XamlParser.Parse;
 * SetValue stores the Resources property and AddChild appends shapes. Paint, GetBorderShape and
 * FindChild then walk the shapes in the order they were added. DisposeCore releases the shapes and
 * any nested DataTemplate resources, and clears both collections only on a deep dispose.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SysaVo.WinForms.Internal.Vector
{
    /// <summary>
    /// Defines a data template.
    /// </summary>
    public class DataTemplate : XamlObject, IDrawableContainer, IDisposable
    {
        private System.Collections.Generic.List<Shape> m_shapes;
        private BindingCollection m_bindings;
        private string m_template;
        private ResourceDictionary m_resources;
        private bool m_cacheResources;
        private ResourceDictionary.ResourceKeyParser m_keyParser;

        public DataTemplate()
        {
            m_shapes = new System.Collections.Generic.List<Shape>();
            // Starts false so that a shallow DisposeCore still releases content unless caching is
            // turned on.
            m_cacheResources = false;
        }

        public DataTemplate(string template, ResourceDictionary.ResourceKeyParser keyParser)
            : this()
        {
			if (keyParser != null)
				this.m_keyParser = keyParser;
            // Must come after m_keyParser is set, because the Template setter parses at once and
            // passes m_keyParser to the parser; a null keyParser leaves the field null.
            Template = template;
        }

        public override bool SetValue(string name, object value)
        {
            // Only "Resources" is handled; any other name returns false so the caller knows it was
            // not consumed. A value that is not a ResourceDictionary throws InvalidCastException.
            switch (name)
            {

                case "Resources":
                    m_resources = (ResourceDictionary)value;
                    break;

                default:
                    return false;
            }
            return true;

        }

        public override bool AddChild(object child)
        {
            // Throws InvalidCastException for a non-Shape child. Duplicates are appended again,
            // and insertion order becomes paint and search order.
            m_shapes.Add((Shape)child);
            return true;
        }

        public string Template
        {
            get
            {
                return m_template;
            }
            set
            {
                m_template = value;
				// Parsing happens on every assignment, so reassigning replaces the earlier shapes.
				// A null value makes the StringReader constructor throw ArgumentNullException.
				this.LoadFromReader(new StringReader(m_template));
			}
		}

		/// <summary>
		/// Cache resources.
		/// </summary>
		internal bool CacheResources
		{
			get { return m_cacheResources; }
			set { m_cacheResources = value; }
		}

		/// <summary>
		/// Resources.
		/// </summary>
		public ResourceDictionary Resources
		{
			get { return m_resources; }
        }

        /// <summary>
        /// Shapes.
        /// </summary>
        internal System.Collections.Generic.List<Shape> Shapes
        {
            get { return m_shapes; }
        }

		/// <summary>
		/// Bindings.
		/// </summary>
		public BindingCollection Bindings
		{
			get
			{
                // Created lazily on first access, so this getter never returns null.
                if (m_bindings == null)
                {
                    m_bindings = new BindingCollection();

                }
                return m_bindings;
			}
        }


        /// <summary>
        /// Gets default value.
        /// </summary>
        public object GetDefaultValue(object key)
        {
            // Returns null when there is no dictionary, when the key is absent, or when the stored
            // value is null. Callers cannot tell these cases apart.
            if (this.m_resources == null)
                return null;

            if (this.m_resources.ContainsKey(key))
                return this.m_resources[key];

            return null;
        }


        public System.Collections.IEnumerator GetDefaultValueKeys()
        {
            // Returns null rather than an empty enumerator when no resources were parsed.
            if (this.m_resources == null)
                return null;

            return this.m_resources.Keys.GetEnumerator();
        }

		/// <summary>
		/// Releases the current content and loads the template definition from a reader.
		/// </summary>
		/// <param name="reader">Reader holding the template definition.</param>
		private void LoadFromReader(TextReader reader)
		{

			// A deep dispose runs first, so shapes from an earlier template are disposed and
			// cleared instead of piling up with the new ones.
			Dispose();

			// Setup reader.
			System.Xml.XmlTextReader xr = new System.Xml.XmlTextReader(reader);
			xr.XmlResolver = new EmptyXmlResolver();

			// Skip any whitespace or comments.
			xr.MoveToContent();

			// Parse XML.
			XamlParser.Parse(xr, this, this, this, m_keyParser, null);

			// Close xml.
			xr.Close();


		}

		private void LoadFromFile(string filePath)
		{

			System.IO.FileStream fs = null;
			System.IO.TextReader reader = null;
			try
			{

				// FileShare.ReadWrite lets other processes keep the file open for writing. The
				// finally block closes the reader, then the stream, even when parsing throws.
				fs = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
				reader = new System.IO.StreamReader(fs);

				LoadFromReader(reader);

			}
			finally
			{
				if (reader != null)
                {
                    reader.Close();
                }

				if (fs != null)
                {
                    fs.Close();
                }

            }

        }

		/// <summary>
		/// Dispose.
		/// </summary>
		public void Dispose()
		{

			DisposeCore(true);

		}

        /// <summary>
        /// Paints the page template.
        /// </summary>
        public void Paint(IGraphicsEx gx, RectangleF rect, float opacity, DataTemplatePaintFlags flags)
        {

            if (m_shapes == null)
            {
                return;
			}

            ShapePaintInfo pi = new ShapePaintInfo();
            pi.PaintFlags = flags;

            foreach (Shape sh in this.m_shapes)
            {

                // A resolved width or height of zero keeps the page dimension. For example, rect
                // 200x100 and a resolved size of 50x0 give shRect 50x100 at rect's origin.
                SizeF shSize = sh.m_size.ResolveSize(rect);

                RectangleF shRect = rect;

                if (shSize.Width != 0)
                {
                    shRect.Width = shSize.Width;
                }

                if (shSize.Height != 0)
                {
                    shRect.Height = shSize.Height;
                }

                // rect is passed by ref, so any change Draw makes to it carries over to the shapes
                // that follow.
                sh.Draw(gx, ref rect, ref shRect, opacity, pi);

            }


        }

        /// <summary>
        /// Finds a child object in the visual template.
        /// </summary>
        /// <param name="name">Child name.</param>
        /// <returns>Found child.</returns>
        public object FindChild(string name)
        {

            // The first non-null match wins, searched shape by shape in list order.
            foreach (Shape shape in m_shapes)
            {

                object obj = shape.FindChild(name);
                if (obj != null)
                {
                    return obj;
                }

            }

            return null;

        }

        /// <summary>
        /// Gets shape aligned to page for this template.
        /// </summary>
        public System.Drawing.Drawing2D.GraphicsPath GetBorderShape(IGraphicsEx gx, RectangleF rect)
        {

            if (m_shapes == null)
                return null;

            foreach (Shape sh in m_shapes)
            {

                // Fresh copies are made for each shape, so a GetPath call that alters them does
                // not affect the next shape. The first non-null path is returned.
                RectangleF pageRect = rect;
                RectangleF shapeRect = rect;

                System.Drawing.Drawing2D.GraphicsPath shapePath = sh.GetPath(gx, ref pageRect, ref shapeRect);

                if (shapePath != null)
                {
                    return shapePath;
                }

            }

            return null;

        }

        /// <summary>
        /// Dispose.
        /// </summary>
        internal void DisposeCore(bool deep)
        {

			// With CacheResources set, a shallow dispose does nothing and keeps the shapes and
			// resources for reuse.
			if (!deep && m_cacheResources)
			{
				return;
			}

			if (m_shapes != null)
			{
				foreach (Shape shape in m_shapes)
				{
					shape.Dispose(deep);
				}
				// Shapes are disposed at the same depth, but the list is emptied only on a deep
				// dispose.
				if (deep)
				{
					m_shapes.Clear();
				}
			}

			if (m_resources != null)
			{
				foreach (object dr in m_resources.Values)
				{
                    // Only resource values that are DataTemplates are disposed, recursively and
                    // with the same depth; other values are left as they are.
                    DataTemplate drTemplate = dr as DataTemplate;
                    if (drTemplate != null)
                    {
                        drTemplate.DisposeCore(deep);
                    }
				}
				if (deep)
				{
					m_resources.Clear();
				}
			}

        }

        #region IDrawableContainer Members

        ResourceDictionary IDrawableContainer.Resources
        {
            get { return m_resources; }
        }

        #endregion
    }
}
