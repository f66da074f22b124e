/*
 * Exercises the persistence layer: the binary writer and reader over whole object graphs, the two
 * XML readers, the generic and dictionary helpers, PersistInit resets, PropertyManager flags and
 * state records, and the registry-backed product info. The fixture types at the top supply the
 * data: Node covers most value kinds and links to other Nodes, XLink reads in a fixed order, Box
 * pairs a PropertyManager with the container interface, Twin shares one hash code, and Slots keeps
 * strings by index. Written writes under a "SVT1" tag and rewinds the stream; Reader starts a
 * binary reader on it with the same tag. Each test then reads its fields in the order it wrote
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Win32;
using SysaVo.WinForms.Internal;
using Xunit;

namespace SysaVo.WinForms.Tests
{
	/// <summary>
	/// Dark has the value 7, not 1, so getting Dark back shows the number itself was kept.
	/// </summary>
	public enum Shade { Light, Dark = 7 }

	/// <summary>
	/// A byte-based enum, read by its name through a text reader.
	/// </summary>
	public enum Tone : byte { Low, High }

	/// <summary>
	/// Save writes the fields in one fixed order and Load reads them in that same order, as the
	/// binary reader needs. Load counts its calls in Loads and sets N to 5 before reading, so N
	/// ends up 5 whenever no value is found for it, as under PersistInit.
	/// </summary>
	public sealed class Node : IPersistable
	{
		public int N; public string S, E; public Color C; public Font F; public Image I; public DateTime D; public Shade K;
		public int[] A; public List<string> L; public Node Next, Other; public int Loads;

		public void Save(IPersistWriter w)
		{
			w.Write("N", N); w.Write("S", S); w.Write("E", E); w.Write("C", C); w.Write("F", F); w.Write("I", I); w.Write("D", D);
			// The enum travels as a ulong with its type; (ulong)Shade.Dark is 7.
			w.WriteEnum("K", (ulong)K, typeof(Shade));
			w.WriteArray("A", A, typeof(int[]), typeof(int));
			w.WriteCollection("L", L, typeof(List<string>), typeof(string));
			// Next and Other may point at the same Node or back at the root, and the tests rely on
			// that sharing being kept.
			w.WriteObject("Next", Next, null);
			w.WriteObject("Other", Other, null);
		}

		public void Load(IPersistReader r)
		{
			bool b;
			Loads++;
			N = 5;
			r.Read("N", ref N); r.Read("S", ref S); r.Read("E", ref E); r.Read("C", ref C); r.Read("F", ref F); r.Read("I", ref I); r.Read("D", ref D);
			// K changes only when the reader reports through b that it found a value.
			ulong k = r.ReadEnum("K", typeof(Shade), out b);
			if (b) K = (Shade)k;
			// The current array and list are passed in as the existing values to fill or replace.
			A = (int[])r.ReadArray("A", A, typeof(int[]), typeof(int), out b);
			L = (List<string>)r.ReadCollection("L", L, typeof(List<string>), typeof(string), out b);
			Next = (Node)r.ReadObject("Next", Next, null, out b);
			Other = (Node)r.ReadObject("Other", Other, null, out b);
		}
	}

	/// <summary>Reads in the order of the sample XML, with a nested object.</summary>
	public sealed class XLink : IPersistable
	{
		/// <summary>
		/// Url and Target start non-null, so a test can see when a read leaves a value alone.
		/// </summary>
		public string Url = "old", Target = "keep"; public double Size; public bool Reload; public XLink Inner;

		public void Save(IPersistWriter w) { }

		public void Load(IPersistReader r)
		{
			bool b;
			r.Read("Url", ref Url); r.Read("Target", ref Target); r.Read("Size", ref Size);
			// Inner is read only when the caller created it; ReadObject fills that instance.
			if (Inner != null) r.ReadObject("Inner", Inner, typeof(XLink), out b);
			r.Read("Reload", ref Reload);
		}
	}

	public sealed class FoundProduct : ProductInfoBase<FoundProduct>
	{
		public FoundProduct() { Name = "FoundTest"; Version = "1.0"; }
	}

	public sealed class AbsentProduct : ProductInfoBase<AbsentProduct>
	{
		public AbsentProduct() { Name = "NoSuchProduct"; Version = "0.0"; }
	}

	public sealed class Box : IPropertyManagerContainer, IPersistable
	{
		/// <summary>
		/// PropertyManagers returns null, so the box lists no nested containers.
		/// </summary>
		public PropertyManager Pm = new PropertyManager(new[] { "Text", "Size" }, new int[0]);
		public PropertyManager.ContainerCollection PropertyManagers { get { return null; } }
		public void ResolveNestedProperties(BinaryWriter w, int level, int index, bool rev, out bool set, out bool dirty)
		{
			// Writes the manager's flags at the given level and index, then reports through set
			// and dirty whether any property is set or dirty.
			Pm.SaveState(w, level, index);
			set = Pm.IsAnySet; dirty = Pm.IsAnyDirty;
		}
		public void RestorePropertyManagers(BinaryReader r, int level, int index, bool rev) { Pm.RestoreFromState(r, level, index); }
		public void ResetDirty() { Pm.ResetDirty(); }
		public void MakeSetDirty() { Pm.MakeSetDirty(); }
		// Saving marks the box clean, as a saved object is; SaveContainer must bring the flags back.
		public void Save(IPersistWriter w) { Pm.Save(w); Pm.ResetDirty(); }
		public void Load(IPersistReader r) { Pm.Load(r); }
	}

	/// <summary>Every instance has the same hash code; Load resets N and walks Next.</summary>
	public sealed class Twin : IPersistable
	{
		public int N = 1; public Twin Next;
		public override int GetHashCode() { return 1; }
		public void Save(IPersistWriter w) { }
		/// <summary>
		/// Setting N to 0 marks each Twin that Load reached.
		/// </summary>
		public void Load(IPersistReader r) { bool b; N = 0; r.ReadObject("Next", Next, null, out b); }
	}

	/// <summary>Keeps its strings by index; an empty string is not kept, and with Indexed false it
	/// reports no indexes at all.</summary>
	public sealed class Slots : List<string>, IListPersist
	{
		public bool Indexed = true;
		public void EnumeratedItemToIndex(object item, out int[] indexes, out object position)
		{
			position = item;
			// For an empty string, or when Indexed is false, indexes is null; otherwise it holds
			// the item's position, so "b" in {"a", "", "b"} gives 2.
			indexes = !Indexed || "".Equals(item) ? null : new[] { IndexOf((string)item) };
		}
		public object ItemFromIndex(int[] indexes) { return this[indexes[0]]; }
		/// <summary>
		/// Pads with nulls until indexes[0] is in range, so storing at index 2 in an empty list
		/// adds three nulls and then replaces the last.
		/// </summary>
		public void SetItem(int[] indexes, object item) { while (Count <= indexes[0]) Add(null); this[indexes[0]] = (string)item; }
		/// <summary>
		/// One index dimension, named "index".
		/// </summary>
		public int GetIndexes(out string[] names) { names = new[] { "index" }; return 1; }
	}

	public class PersistenceTests
	{
		/// <summary>
		/// Start must succeed for the given main object and tag.
		/// </summary>
		static MemoryStream Written(object main, Action<PersistBinaryWrite> save)
		{
			var ms = new MemoryStream();
			using (var w = new PersistBinaryWrite(ms))
			{
				Assert.True(w.Start(main, "SVT1"));
				save(w);
			}
			// Rewinds so a reader starts at the tag the writer put first.
			ms.Position = 0;
			return ms;
		}

		static PersistBinaryRead Reader(MemoryStream ms, object main)
		{
			// Start returns false when the tag does not match, as the last check of the first test
			// shows.
			var r = new PersistBinaryRead(ms);
			Assert.True(r.Start(main, "SVT1"));
			return r;
		}

		static Stream Text(string s) { return new MemoryStream(Encoding.UTF8.GetBytes(s)); }

		// Job 1
		[Fact]
		public void BinaryGraphRoundTripsValuesSharedObjectsAndCycles()
		{
			// a and b point at each other and both at c, so the graph has a cycle and a shared
			// node. S empty and E null must stay distinct, and so must the null and empty items of
			// L.
			var bmp = new Bitmap(2, 2);
			bmp.SetPixel(1, 0, Color.FromArgb(255, 0, 128, 0));
			var a = new Node
			{
				N = 1, S = "", E = null, C = Color.FromArgb(200, 10, 20, 30), F = new Font(FontFamily.GenericSansSerif, 9.5f, FontStyle.Bold),
				I = bmp, D = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), K = Shade.Dark, A = new[] { 4, 5 }, L = new List<string> { "x", null, "" },
			};
			var b = new Node { N = 2, S = "b", E = "e", C = SystemColors.Control, D = new DateTime(2021, 6, 7, 0, 0, 0, DateTimeKind.Local) };
			var c = new Node { N = 3 };
			a.Next = b; a.Other = c; b.Next = a; b.Other = c;

			var ms = Written(a, w => w.WriteObject("Root", a, null));
			bool read;
			var a2 = (Node)Reader(ms, new Node()).ReadObject("Root", null, null, out read);
			// Position equal to Length shows the reader took every written byte.
			Assert.Equal(ms.Length, ms.Position);

			Assert.Equal(1, a2.N);
			Assert.Equal("", a2.S);
			Assert.Null(a2.E);
			Assert.Equal(a.C.ToArgb(), a2.C.ToArgb());
			Assert.Equal(a.F.Name, a2.F.Name);
			Assert.Equal(9.5f, a2.F.SizeInPoints);
			Assert.Equal(FontStyle.Bold, a2.F.Style);
			Assert.Equal(new Size(2, 2), a2.I.Size);
			Assert.Equal(Color.FromArgb(255, 0, 128, 0).ToArgb(), ((Bitmap)a2.I).GetPixel(1, 0).ToArgb());
			Assert.Equal(a.D, a2.D);
			Assert.Equal(DateTimeKind.Utc, a2.D.Kind);
			Assert.Equal(Shade.Dark, a2.K);
			Assert.Equal(new[] { 4, 5 }, a2.A);
			Assert.Equal(new List<string> { "x", null, "" }, a2.L);

			var b2 = a2.Next;
			Assert.Equal("b", b2.S);
			// Compared with Equal rather than by ARGB, so b2's color must come back as the system
			// color itself.
			Assert.Equal(SystemColors.Control, b2.C);
			Assert.Equal(DateTimeKind.Local, b2.D.Kind);
			Assert.Null(b2.F);
			Assert.Null(b2.I);
			Assert.Null(b2.A);
			Assert.Same(a2, b2.Next);
			Assert.Same(a2.Other, b2.Other);
			Assert.Equal(3, a2.Other.N);
			// c's color was never set, so it comes back as Color.Empty, and Loads 1 shows c was
			// read once although two nodes refer to it.
			Assert.True(a2.Other.C.IsEmpty);
			Assert.Equal(1, a2.Other.Loads);

			ms.Position = 0;
			// The same bytes fail to start under a different tag.
			Assert.False(new PersistBinaryRead(ms).Start(new Node(), "XYZ1"));
		}

		// The type of each item of an untyped array goes into the stream: an int[] inside an object[]
		// must not desync what follows. A culture written is read back with its overrides.
		[Fact]
		public void BinaryUntypedArrayAndCultureRoundTrip()
		{
			var culture = new CultureInfo("en-US");
			culture.NumberFormat.CurrencySymbol = "EUR";
			var mix = new object[] { 7, "s", new int[] { 2, 3 }, Color.FromArgb(255, 1, 2, 3), null, new Node { N = 4 } };
			var ms = Written(new Node(), w =>
			{
				w.WriteArray("Mix", mix, typeof(object[]), null);
				w.Write("Culture", culture);
				// A null culture must read back as null and overwrite the InvariantCulture that n2
				// starts with.
				w.Write("Null", (CultureInfo)null);
				// After, read last, shows the mixed array and the culture left the stream aligned.
				w.Write("After", 42);
			});
			var r = Reader(ms, new Node());
			bool b;
			var back = (object[])r.ReadArray("Mix", null, typeof(object[]), null, out b);
			CultureInfo c2 = null, n2 = CultureInfo.InvariantCulture;
			int after = 0;
			r.Read("Culture", ref c2); r.Read("Null", ref n2); r.Read("After", ref after);

			Assert.Equal(7, back[0]);
			Assert.Equal("s", back[1]);
			Assert.Equal(new[] { 2, 3 }, (int[])back[2]);
			Assert.Equal(Color.FromArgb(255, 1, 2, 3).ToArgb(), ((Color)back[3]).ToArgb());
			Assert.Null(back[4]);
			Assert.Equal(4, ((Node)back[5]).N);
			Assert.Equal("en-US", c2.Name);
			Assert.Equal("EUR", c2.NumberFormat.CurrencySymbol);
			Assert.Null(n2);
			Assert.Equal(42, after);
			Assert.Equal(ms.Length, ms.Position);
		}

		// A type of another assembly than the main object's is resolved by name and created by
		// the CreateSerializedObject handler when it gives one.
		[Fact]
		public void BinaryReaderAsksHandlerForTypesOfOtherAssemblies()
		{
			// The main object is a PersistInit, from another assembly than Node, so Node's type is
			// resolved by name; Node.Load then fills the object the handler returned.
			var ms = Written(new PersistInit(), w => w.WriteObject("Root", new Node { N = 6 }, null));
			var r = Reader(ms, new PersistInit());
			var made = new Node();
			Type asked = null;
			r.CreateSerializedObject += (s, e) => { asked = e.Type; e.Object = made; };
			bool b;
			Assert.Same(made, r.ReadObject("Root", null, null, out b));
			Assert.Equal(typeof(Node), asked);
			Assert.Equal(6, made.N);
		}

		// Job 2
		[Fact]
		public void XmlReadersReadValuesAndNestedObjects()
		{
			// The Culture attribute is de-DE, so "1,5" reads as 1.5 although the reader was given
			// the invariant culture. There is no Target element, so Target keeps "keep".
			const string xml = "<Link Culture=\"de-DE\"><Url>~/p?{Id}</Url><Size>1,5</Size><Inner><Url>in</Url></Inner><Reload>true</Reload></Link>";

			var x = new XLink { Inner = new XLink() };
			var r = new PersistXmlRead(Text(xml), CultureInfo.InvariantCulture);
			Assert.True(r.Start(null, null));
			x.Load(r);
			Assert.Equal("~/p?{Id}", x.Url);
			Assert.Equal("keep", x.Target);
			Assert.Equal(1.5, x.Size);
			Assert.Equal("in", x.Inner.Url);
			Assert.True(x.Reload);

			// The node reader finds elements in any order; it takes the culture it is given.
			var y = new XLink { Inner = new XLink() };
			// The node reader uses the invariant culture it was given, so the size is written
			// "2.5" here even with the de-DE attribute still in the XML.
			var n = new XmlNodeReader(Text(xml.Replace("1,5", "2.5")), CultureInfo.InvariantCulture);
			n.Start(null, null);
			bool b;
			// Asks for the elements in an order that differs from the document's.
			n.Read("Reload", ref y.Reload);
			n.ReadObject("Inner", y.Inner, typeof(XLink), out b);
			n.Read("Size", ref y.Size);
			n.Read("Url", ref y.Url);
			n.Read("Target", ref y.Target);
			Assert.True(y.Reload);
			Assert.Equal("in", y.Inner.Url);
			Assert.Equal(2.5, y.Size);
			Assert.Equal("~/p?{Id}", y.Url);
			Assert.Equal("keep", y.Target);
		}

		// Forward-only: a value asked for out of order is not found and the caller's value stays.
		// The node reader lists an element's children as collection items.
		[Fact]
		public void XmlReadersOrderAndItemChildren()
		{
			var r = new PersistXmlRead(Text("<Link><Url>u</Url><Target>t</Target></Link>"), CultureInfo.InvariantCulture);
			r.Start(null, null);
			string target = "old", url = null;
			Assert.False(r.Read("Target", ref target));
			Assert.Equal("old", target);
			Assert.True(r.Read("Url", ref url));
			Assert.True(r.Read("Target", ref target));
			Assert.Equal("t", target);

			// Only the Item children become items: Other is skipped, and the 1 already in the list
			// does not remain.
			var n = new XmlNodeReader(Text("<R><List><Item>3</Item><Other>9</Other><Item>4</Item></List></R>"), CultureInfo.InvariantCulture);
			n.Start(null, null);
			bool b;
			var list = (List<int>)n.ReadCollection("List", new List<int> { 1 }, typeof(List<int>), typeof(int), out b);
			Assert.Equal(new[] { 3, 4 }, list);
		}

		// Job 3
		[Fact]
		public void ProductInfoReadsInstallKey()
		{
			// Instance gives the product object; its key path is built from the Name and Version
			// set in the constructor.
			var product = FoundProduct.Instance;
			Assert.Equal(@"Software\SysaVo, Inc.\FoundTest\1.0", product.InstallRegistryKey);
			// Creates the install key under LocalMachine with the three values the product info
			// reads.
			using (var key = Registry.LocalMachine.CreateSubKey(product.InstallRegistryKey))
			{
				key.SetValue("PathName", "/opt/found");
				key.SetValue("CompanyName", "Acme");
				key.SetValue("UserName", "Ann");
			}
			try
			{
				Assert.Equal("/opt/found", product.InstallPath);
				string name, company;
				product.ReadUserInfo(out name, out company);
				Assert.Equal("Ann", name);
				Assert.Equal("Acme", company);
				// GetAssemblyPath joins the install path, a "bin" folder and the file name.
				Assert.Equal(Path.Combine("/opt/found", "bin", "x.dll"), product.GetAssemblyPath("x.dll"));
			}
			finally
			{
				// Deletes the product's subtree, then the parent key, but only when no other
				// product is left under it.
				Registry.LocalMachine.DeleteSubKeyTree(@"Software\SysaVo, Inc.\FoundTest");
				using (var maker = Registry.LocalMachine.OpenSubKey(@"Software\SysaVo, Inc."))
					if (maker.SubKeyCount == 0) Registry.LocalMachine.DeleteSubKey(@"Software\SysaVo, Inc.", false);
			}

			var absent = AbsentProduct.Instance;
			// With no key, InstallPath is an empty string while ReadUserInfo gives nulls.
			Assert.Equal(string.Empty, absent.InstallPath);
			string n2, c2;
			absent.ReadUserInfo(out n2, out c2);
			Assert.Null(n2);
			Assert.Null(c2);
		}

		// Job 4
		[Fact]
		public void PersistInitResetsAndVisitsSharedObjectOnce()
		{
			var shared = new Node { N = 8 };
			var root = new Node { N = 9, Next = shared, Other = shared };
			bool read;
			// PersistInit returns the root itself and reports read as false. Node.Load sets N to 5
			// for both nodes, and Loads 1 shows the shared node, reached through Next and Other,
			// was loaded once.
			Assert.Same(root, new PersistInit().ReadObject("Root", root, null, out read));
			Assert.False(read);
			Assert.Equal(5, root.N);
			Assert.Equal(5, shared.N);
			Assert.Equal(1, shared.Loads);
		}

		// Job 5
		[Fact]
		public void ExtendersRoundTripThroughBinary()
		{
			var dict = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } };
			var ms = Written(new Node(), w =>
			{
				w.Write("Size", new Size(3, 4)); w.Write("SizeF", new SizeF(1.5f, 2.5f));
				w.Write("Point", new Point(5, 6)); w.Write("PointF", new PointF(.5f, .25f));
				w.Write("Rect", new Rectangle(1, 2, 3, 4)); w.Write("RectF", new RectangleF(1.5f, 2, 3, 4));
				w.Write("Span", TimeSpan.FromTicks(123456789));
				w.Write("Points", new[] { new Point(1, 2), new Point(3, 4) });
				w.Write("PointsF", new[] { new PointF(1.5f, 2) });
				// With a null type the value's own type is written, so ReadGeneric with a null
				// type returns a Shade rather than an integer.
				w.WriteGeneric("Enum", Shade.Dark, null);
				w.WriteGeneric("Text", "t", typeof(string));
				w.WriteDictionary("Dict", dict, typeof(string), typeof(int));
			});
			// Each value is read in write order; the final Position check shows every extender
			// took exactly its own bytes.
			var r = Reader(ms, new Node());
			Size size = Size.Empty; SizeF sizeF = SizeF.Empty; Point point = Point.Empty; PointF pointF = PointF.Empty;
			Rectangle rect = Rectangle.Empty; RectangleF rectF = RectangleF.Empty; TimeSpan span = TimeSpan.Zero;
			Point[] points = null; PointF[] pointsF = null;
			Assert.True(r.Read("Size", ref size)); r.Read("SizeF", ref sizeF); r.Read("Point", ref point); r.Read("PointF", ref pointF);
			r.Read("Rect", ref rect); r.Read("RectF", ref rectF); r.Read("Span", ref span);
			Assert.True(r.Read("Points", ref points)); r.Read("PointsF", ref pointsF);
			bool b;
			object e = r.ReadGeneric("Enum", null, null, out b);
			object t = r.ReadGeneric("Text", typeof(string), null, out b);
			var d = r.ReadDictionary("Dict", null, typeof(string), typeof(int), out b);

			Assert.Equal(new Size(3, 4), size);
			Assert.Equal(new SizeF(1.5f, 2.5f), sizeF);
			Assert.Equal(new Point(5, 6), point);
			Assert.Equal(new PointF(.5f, .25f), pointF);
			Assert.Equal(new Rectangle(1, 2, 3, 4), rect);
			Assert.Equal(new RectangleF(1.5f, 2, 3, 4), rectF);
			Assert.Equal(TimeSpan.FromTicks(123456789), span);
			Assert.Equal(new[] { new Point(1, 2), new Point(3, 4) }, points);
			Assert.Equal(new[] { new PointF(1.5f, 2) }, pointsF);
			Assert.Equal(Shade.Dark, e);
			Assert.Equal("t", t);
			Assert.Equal(dict, (Dictionary<string, int>)d);
			Assert.Equal(ms.Length, ms.Position);
		}

		// Untyped entries carry their own types; a null dictionary comes back null and a null
		// point array leaves the caller's array.
		[Fact]
		public void ExtendersUntypedAndNullDictionary()
		{
			var mixed = new Hashtable { { 1, "one" }, { "two", Shade.Light } };
			var ms = Written(new Node(), w =>
			{
				w.WriteDictionary("Mixed", mixed, null, null);
				w.WriteDictionary("None", null, typeof(string), typeof(int));
				w.Write("Points", (Point[])null);
			});
			var r = Reader(ms, new Node());
			bool b;
			// The stale entry is gone after the read, leaving Count at 2.
			var back = r.ReadDictionary("Mixed", new Hashtable { { "stale", 0 } }, null, null, out b);
			// A dictionary written as null reads back as null, even though an empty one was passed
			// in.
			var none = r.ReadDictionary("None", new Dictionary<string, int>(), typeof(string), typeof(int), out b);
			var points = new[] { new Point(9, 9) };
			// Read returns false for the null array and leaves points as it was.
			Assert.False(r.Read("Points", ref points));

			Assert.Equal(2, back.Count);
			Assert.Equal("one", back[1]);
			Assert.Equal(Shade.Light, back["two"]);
			Assert.Null(none);
			Assert.Equal(new Point(9, 9), points[0]);
		}

		// Job 6
		[Fact]
		public void PropertyManagerFlagsEventsAndState()
		{
			var names = new[] { "Url", "Target", "Flags" };
			var pm = new PropertyManager(names, new int[0]);
			PropertyManagerChangeEventArgs seen = null;
			pm.PropertyChanging += (s, e) => seen = e;

			// Set returns the value passed, raises PropertyChanging with index, name and value,
			// and marks property 0 set and dirty.
			Assert.Equal("u", pm.Set("u", 0));
			Assert.Equal(0, seen.PropertyIndex);
			Assert.Equal("Url", seen.PropertyName);
			Assert.Equal("u", seen.Value);
			Assert.True(pm.IsSet(0) && pm.IsDirty(0));
			pm.ResetDirty();
			Assert.False(pm.IsDirty(0));
			Assert.False(pm.IsAnyDirty);
			// Reset returns the given 7, clears the set flag, yet marks Target dirty.
			Assert.Equal(7, pm.Reset(1, 7));
			Assert.Equal("Target", seen.PropertyName);
			Assert.False(pm.IsSet(1));
			Assert.True(pm.IsDirty(1));

			var w = new PersistBinaryWrite(Stream.Null);
			w.SerializationType = SerializationType.CompatibilityMode;
			// CompatibilityMode writes even the never-set Flags; the dirty mode writes only
			// Target, the one dirty after ResetDirty; the set mode writes Url but not the reset
			// Target.
			Assert.True(pm.ShouldSerialize(w, 2));
			w.SerializationType = SerializationType.SerializeDirtyProperties;
			Assert.False(pm.ShouldSerialize(w, 0));
			Assert.True(pm.ShouldSerialize(w, 1));
			w.SerializationType = SerializationType.SerializeSetProperties;
			Assert.True(pm.ShouldSerialize(w, 0));
			Assert.False(pm.ShouldSerialize(w, 1));

			// MakeSetDirty makes dirty exactly the set properties: Url becomes dirty again and the
			// reset Target stops being dirty.
			pm.MakeSetDirty();
			Assert.True(pm.IsDirty(0));
			Assert.False(pm.IsDirty(1));

			var other = new PropertyManager(names, new int[0]);
			other.Set(2);
			var ms = new MemoryStream();
			var bw = new BinaryWriter(ms);
			// Two records written in turn at indexes 0 and 1 are restored in the same order by
			// managers asking for the same level and index.
			pm.SaveState(bw, 0, 0);
			other.SaveState(bw, 0, 1);
			ms.Position = 0;
			var br = new BinaryReader(ms);
			var first = new PropertyManager(names, new int[0]);
			var last = new PropertyManager(names, new int[0]);
			first.RestoreFromState(br, 0, 0);
			last.RestoreFromState(br, 0, 1);
			Assert.True(first.IsSet(0) && first.IsDirty(0) && !first.IsDirty(1));
			Assert.True(last.IsSet(2) && last.IsDirty(2) && !last.IsSet(0));
			Assert.Equal(ms.Length, ms.Position);
		}

		// SaveContainer snapshots the flags, writes the container (whose Save marks it clean) and
		// restores them from its record, the only one in the stream. A collection writes a header
		// and its items one level down.
		[Fact]
		public void SaveContainerRestoresFlags()
		{
			var w = new PersistBinaryWrite(new MemoryStream());
			w.Start(new Node(), "SVT1");
			var box = new Box();
			box.Pm.Set(1);
			// Box.Save clears the dirty flags, yet the dirty flag from Set(1) is back after
			// SaveContainer.
			PropertyManager.SaveContainer(box, w, false);
			Assert.True(box.Pm.IsDirty(1));

			var boxes = new List<Box> { new Box(), box };
			var state = PropertyManager.SaveContainer(new PropertyManager.CollectionContainer<Box>(boxes), w, false);
			// Two boxes give 56 bytes: 8 for the collection's header plus 24 for each box.
			Assert.Equal(8 + 2 * 24, state.Length);
			var fresh = new List<Box> { new Box(), new Box() };
			state.Position = 0;
			// Records map to boxes by position, so only the second fresh box gets property 1 set
			// and dirty.
			new PropertyManager.CollectionContainer<Box>(fresh).RestorePropertyManagers(new BinaryReader(state), 0, 0, false);
			Assert.False(fresh[0].Pm.IsAnySet);
			Assert.True(fresh[1].Pm.IsSet(1) && fresh[1].Pm.IsDirty(1));
		}

		// PersistInit tells objects apart by identity, not by their hash codes.
		[Fact]
		public void PersistInitResetsDistinctObjectsWithEqualHashCodes()
		{
			var second = new Twin();
			bool read;
			// The root and second have equal hash codes; second.N being 0 shows second was still
			// loaded.
			new PersistInit().ReadObject("Root", new Twin { Next = second }, null, out read);
			Assert.Equal(0, second.N);
		}

		// The node reader's Start tells whether there is a document; on malformed XML it is false
		// and reads leave the caller's values.
		[Fact]
		public void XmlNodeReaderStartTellsWhetherThereIsData()
		{
			Assert.True(new XmlNodeReader(Text("<Settings><Ratio>1</Ratio></Settings>"), CultureInfo.InvariantCulture).Start(null, null));
			var n = new XmlNodeReader(Text("<Settings><Ratio>1</Settings>"), CultureInfo.InvariantCulture);
			Assert.False(n.Start(null, null));
			double ratio = 2;
			Assert.False(n.Read("Ratio", ref ratio));
			Assert.Equal(2, ratio);
		}

		// The version byte and mask go first in a compact stream; the reader takes the mask as the
		// properties present, except in compatibility mode where all are.
		[Fact]
		public void PropertyManagerSaveLoadMask()
		{
			var names = new[] { "A", "B" };
			var pm = new PropertyManager(names, new int[0]);
			pm.Set(1);
			// The manager is saved twice so it can be loaded once per mode; after the first,
			// mask-based load only property 1 is present.
			var ms = Written(new Node(), w => { w.SerializationType = SerializationType.SerializeSetProperties; pm.Save(w); pm.Save(w); });
			var r = Reader(ms, new Node());
			var loaded = new PropertyManager(names, new int[0]);
			r.SerializationType = SerializationType.SerializeSetProperties;
			loaded.Load(r);
			Assert.False(loaded.ShouldSerialize(r, 0));
			Assert.True(loaded.ShouldSerialize(r, 1));
			// In compatibility mode Load takes every property as present, so property 0 counts
			// too.
			r.SerializationType = SerializationType.CompatibilityMode;
			loaded.Load(r);
			Assert.True(loaded.ShouldSerialize(r, 0));
			Assert.Equal(ms.Length, ms.Position);
		}

		// Issue 12
		public enum Sign { Minus = -1, Plus = 1 }

		// An array referenced twice is read once: the second reference gets the same filled array.
		[Fact]
		public void BinarySharedArrayReadsBackFilled()
		{
			// Both nodes hold the same array, so the reader must give both of them one array,
			// already filled.
			var arr = new[] { 1, 2, 3 };
			var a = new Node { A = arr, Next = new Node { A = arr } };
			var ms = Written(a, w => w.WriteObject("Root", a, null));
			bool b;
			var a2 = (Node)Reader(ms, new Node()).ReadObject("Root", null, null, out b);
			Assert.Equal(arr, a2.A);
			Assert.Same(a2.A, a2.Next.A);
		}

		// An enum, or an enum array, in an untyped container comes back with its type, not as integers.
		[Fact]
		public void BinaryUntypedEnumKeepsItsType()
		{
			var ms = Written(new Node(), w => w.WriteArray("Mix", new object[] { Shade.Dark, new[] { Shade.Dark } }, typeof(object[]), null));
			bool b;
			var mix = (object[])Reader(ms, new Node()).ReadArray("Mix", null, typeof(object[]), null, out b);
			Assert.Equal(Shade.Dark, mix[0]);
			Assert.Equal(Shade.Dark, Assert.IsType<Shade[]>(mix[1])[0]);
			Assert.Equal(ms.Length, ms.Position);
		}

		// A negative enum, an untyped null value and an sbyte round-trip through the generic helpers.
		[Fact]
		public void GenericNegativeEnumNullAndSByteRoundTrip()
		{
			var ms = Written(new Node(), w =>
			{
				// A negative enum key maps to a null value in an untyped table; After, read last,
				// checks that the stream stays aligned.
				w.WriteDictionary("Table", new Hashtable { { Sign.Minus, null } }, null, null);
				w.WriteGeneric("Small", (sbyte)-1, null);
				w.Write("After", 42);
			});
			var r = Reader(ms, new Node());
			bool b;
			var table = r.ReadDictionary("Table", new Hashtable(), null, null, out b);
			object small = r.ReadGeneric("Small", null, null, out b);
			int after = 0;
			r.Read("After", ref after);
			Assert.True(table.Contains(Sign.Minus));
			Assert.Null(table[Sign.Minus]);
			Assert.Equal((sbyte)-1, small);
			Assert.Equal(42, after);
		}

		// Issue 20
		// A text reader reads an enum of any underlying type, leaves a missing type property and the
		// open scopes as they are, and keeps a culture's own number format.
		[Fact]
		public void TextReaderEnumTypeAndCulture()
		{
			var n = new XmlNodeReader(Text("<R><Tone>High</Tone><Culture>de-DE</Culture></R>"), CultureInfo.InvariantCulture);
			n.Start(null, null);
			bool b;
			Assert.Equal((ulong)Tone.High, n.ReadEnum("Tone", typeof(Tone), out b));
			Type type = typeof(int);
			// There is no Kind element, so Read returns false, type stays int, and the next read
			// still finds Culture.
			Assert.False(n.Read("Kind", ref type));
			Assert.Equal(typeof(int), type);
			var german = new CultureInfo("de-DE").NumberFormat;
			CultureInfo culture = null;
			Assert.True(n.Read("Culture", ref culture));
			// The culture read matches a new de-DE culture's number format, not the invariant one
			// the reader was given.
			Assert.Equal(german.NumberGroupSeparator, culture.NumberFormat.NumberGroupSeparator);
			Assert.Equal(german.CurrencySymbol, culture.NumberFormat.CurrencySymbol);
			Assert.Equal(german.CurrencyNegativePattern, culture.NumberFormat.CurrencyNegativePattern);

			var r = new PersistXmlRead(Text("<R><Culture>de-DE</Culture><Url>u</Url></R>"), CultureInfo.InvariantCulture);
			r.Start(null, null);
			string url = null;
			// PersistXmlRead also returns the culture with its own group separator and still finds
			// Url after it.
			Assert.True(r.Read("Culture", ref culture));
			Assert.Equal(german.NumberGroupSeparator, culture.NumberFormat.NumberGroupSeparator);
			Assert.True(r.Read("Url", ref url));
		}
		// An empty element is stepped past; a missing dictionary leaves the caller's and the open
		// scopes; on malformed XML the node reader reads its root as an object and leaves its values.
		[Fact]
		public void XmlReadersEmptyElementMissingDictionaryAndMalformedRoot()
		{
			// An empty Url element returns false and leaves url as "old", yet the reader moves
			// past it and finds Target.
			var r = new PersistXmlRead(Text("<Link><Url></Url><Target>t</Target></Link>"), CultureInfo.InvariantCulture);
			r.Start(null, null);
			string url = "old", target = null;
			Assert.False(r.Read("Url", ref url));
			Assert.True(r.Read("Target", ref target));
			Assert.Equal("old", url);
			Assert.Equal("t", target);

			var n = new XmlNodeReader(Text("<R><Inner><Url>in</Url></Inner></R>"), CultureInfo.InvariantCulture);
			n.Start(null, null);
			var dict = new Dictionary<string, int> { { "a", 1 } };
			bool b;
			// OpenElement steps into Inner; a missing Dict returns the same dictionary with b
			// false, and Url is then still read inside Inner.
			Assert.True(n.OpenElement("Inner"));
			Assert.Same(dict, n.ReadDictionary("Dict", dict, typeof(string), typeof(int), out b));
			Assert.False(b);
			Assert.True(n.Read("Url", ref url));
			Assert.Equal("in", url);
			Assert.Single(dict);

			var m = new XmlNodeReader(Text("<Link><Url>u</Link>"), CultureInfo.InvariantCulture);
			m.Start(null, null);
			var x = new XLink();
			// On malformed XML, ReadObject with a null name returns x itself and its Url stays
			// "old".
			Assert.Same(x, m.ReadObject(null, x, null, out b));
			Assert.Equal("old", x.Url);
		}
		// A keyed collection writes an element without indexes as no item, and reads into a
		// collection that reports no indexes without storing; a string array keeps its nulls.
		[Fact]
		public void BinaryKeyedCollectionAndStringArray()
		{
			var ms = Written(new Node(), w =>
			{
				// The empty string has no index, so Keyed writes two items; read back, "b" lands
				// at index 2 and index 1 is padded with null.
				w.WriteCollection("Keyed", new Slots { "a", "", "b" }, typeof(Slots), typeof(string));
				w.WriteCollection("Again", new Slots { "c" }, typeof(Slots), typeof(string));
				w.WriteArray("Names", new[] { "x", null }, typeof(string[]), typeof(string));
				w.Write("After", 42);
			});
			var r = Reader(ms, new Node());
			bool b;
			var keyed = (Slots)r.ReadCollection("Keyed", new Slots(), typeof(Slots), typeof(string), out b);
			// With Indexed false the collection reports no indexes, so "c" is not stored and the
			// list stays empty.
			var again = (Slots)r.ReadCollection("Again", new Slots { Indexed = false }, typeof(Slots), typeof(string), out b);
			var names = r.ReadArray("Names", null, typeof(string[]), typeof(string), out b);
			int after = 0;
			r.Read("After", ref after);
			Assert.Equal(new[] { "a", null, "b" }, keyed);
			Assert.Empty(again);
			Assert.Equal(new[] { "x", null }, names);
			Assert.Equal(42, after);
		}
		// A main object of no namespace, and a type of no namespace inside it, read back.
		[Fact]
		public void BinaryTypesWithoutNamespace()
		{
			// Unspaced, declared outside any namespace, is both the main object and the root, and
			// holds a Node from the tests namespace.
			var ms = Written(new Unspaced(), w => w.WriteObject("Root", new Unspaced { N = 3, Next = new Node { N = 4 } }, null));
			bool b;
			var u = (Unspaced)Reader(ms, new Unspaced()).ReadObject("Root", null, null, out b);
			Assert.Equal(3, u.N);
			Assert.Equal(4, u.Next.N);
		}
	}
}

/// <summary>A persistable type of no namespace.</summary>
public sealed class Unspaced : IPersistable
{
	/// <summary>
	/// Save and Load keep the same order, N and then Next.
	/// </summary>
	public int N; public SysaVo.WinForms.Tests.Node Next;

	public void Save(IPersistWriter w) { w.Write("N", N); w.WriteObject("Next", Next, null); }

	public void Load(IPersistReader r) { bool b; r.Read("N", ref N); Next = (SysaVo.WinForms.Tests.Node)r.ReadObject("Next", Next, null, out b); }
}
