using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// Base class of the persistent readers and writers: their options, the main object's assembly
	/// and namespace, and the creation of the objects being read.
	/// </summary>
	public class SerializerBase
	{
		private PersistableStyle style;
		private SerializationType serializationType;
		private Assembly mainAssembly;
		private string mainAssemblyName = string.Empty;
		private string mainNamespace = string.Empty;

		/// <summary>
		/// Raised for an object of a type outside the main assembly, so a caller can create it; the
		/// handler sets <see cref="CreateSerializedObjectEventArgs.Object"/>.
		/// </summary>
		public event EventHandler<CreateSerializedObjectEventArgs> CreateSerializedObject;

		/// <summary>The options of the reader or writer.</summary>
		public PersistableStyle Style
		{
			get { return this.style; }
			set { this.style = value; }
		}

		/// <summary>Which properties are saved or read.</summary>
		public SerializationType SerializationType
		{
			get { return this.serializationType; }
			set { this.serializationType = value; }
		}

		/// <summary>The assembly of the main object; <c>null</c> when there is none.</summary>
		public Assembly MainAssembly
		{
			get { return this.mainAssembly; }
		}

		/// <summary>The simple name of the main assembly.</summary>
		public string MainAssemblyName
		{
			get { return this.mainAssemblyName; }
			protected set { this.mainAssemblyName = value; }
		}

		/// <summary>The namespace of the main object's type; never <c>null</c>.</summary>
		public string MainNamespace
		{
			get { return this.mainNamespace; }
		}

		/// <summary>The name of the font used when a stream names none.</summary>
		public string DefaultFontName
		{
			get { return SystemFonts.DefaultFont.Name; }
		}

		/// <summary>
		/// Takes the assembly and namespace of the main object; a <c>null</c> object gives none.
		/// </summary>
		public void Start(object mainObject)
		{
			Type type = mainObject == null ? null : mainObject.GetType();
			this.mainAssembly = type == null ? null : type.Assembly;
			this.mainAssemblyName = type == null ? string.Empty : this.mainAssembly.GetName().Name;
			this.mainNamespace = type == null || type.Namespace == null ? string.Empty : type.Namespace;
		}

		/// <summary>
		/// Passes a request to create an object on to <see cref="CreateSerializedObject"/>.
		/// </summary>
		public void CreateObjectDelegate(object sender, EventArgs e)
		{
			EventHandler<CreateSerializedObjectEventArgs> handler = this.CreateSerializedObject;
			if (handler != null)
			{
				handler(this, (CreateSerializedObjectEventArgs)e);
			}
		}

		/// <summary>
		/// Creates an object of the type being read: the handler may create it; otherwise the
		/// parameterless constructor, public or not, runs. An array type gives an empty array.
		/// </summary>
		public static object GetUninitializedObject(Type type, EventHandler handler, Assembly mainAssembly)
		{
			if (handler != null)
			{
				CreateSerializedObjectEventArgs e = new CreateSerializedObjectEventArgs(type, mainAssembly);
				handler(null, e);
				if (e.Object != null)
				{
					return e.Object;
				}
			}
			if (type.IsArray)
			{
				return Array.CreateInstance(type.GetElementType(), 0);
			}
			return Activator.CreateInstance(type, true);
		}

		/// <summary>
		/// Finds an assembly by its simple or full name among the loaded ones, else loads it by name
		/// or from the folder of this library.
		/// </summary>
		public Assembly ResolveAssembly(string name, bool throwOnError)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.GetName().Name == name || assembly.FullName == name)
				{
					return assembly;
				}
			}
			try
			{
				return Assembly.Load(name);
			}
			catch (IOException)
			{
				string path = Path.Combine(Path.GetDirectoryName(typeof(SerializerBase).Assembly.Location), name + ".dll");
				if (File.Exists(path) || throwOnError)
				{
					return Assembly.LoadFrom(path);
				}
				return null;
			}
		}

		/// <summary>
		/// Gives the namespace under which a stored namespace of another assembly is found now.
		/// </summary>
		public static string ResolveNamespace(string storedNamespace)
		{
			return storedNamespace ?? string.Empty;
		}

		/// <summary>
		/// Finds a type by its full name in the assembly, else among the loaded assemblies; a
		/// <c>null</c> name gives <c>null</c>.
		/// </summary>
		public Type GetTypeFromAssembly(Assembly assembly, string typeName)
		{
			if (typeName == null)
			{
				return null;
			}
			Type type = assembly == null ? null : assembly.GetType(typeName);
			if (type == null)
			{
				foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
				{
					type = loaded.GetType(typeName);
					if (type != null)
					{
						break;
					}
				}
			}
			return type;
		}

		/// <summary>
		/// Tells whether values of the type are stored as text that its type converter reads.
		/// </summary>
		public bool IsBuiltInType(Type type)
		{
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
		}

		/// <summary>
		/// Reads a colour written as a name, #RRGGBB or "R, G, B".
		/// </summary>
		public Color StringToColor(string text)
		{
			return (Color)TypeDescriptor.GetConverter(typeof(Color)).ConvertFromInvariantString(text);
		}
	}
}
