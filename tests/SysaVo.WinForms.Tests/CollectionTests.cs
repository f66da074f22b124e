/*
 * Checks the library's collection types by how they behave. It covers a locked dictionary that
 * reads missing keys as the default value, and a change-raising list that flags replacements and
 * records inserts and removals so they can be undone. It also covers a keyed ordered dictionary,
 * read-only indexable views over arrays and lists, and the property-grid rows a collection
 * converter builds. Each test makes its own instances, so the tests share no state.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SysaVo.WinForms.Internal;
using Xunit;

namespace SysaVo.WinForms.Tests
{
	public sealed class Named
	{
		public string Id; public int V;
		public Named(string id, int v) { Id = id; V = v; }
	}

	/// <summary>
	/// Takes each value's key from its Id, so Add needs only the value.
	/// </summary>
	public sealed class NamedDictionary : OrderedDictionary<string, Named>
	{
		protected override string GetKeyFromValue(Named item) { return item.Id; }
	}

	public class CollectionTests
	{
		// Job 7
		[Fact]
		public void ThreadSafeDictionaryOperations()
		{
			var d = new ThreadSafeDictionary<string, int>();
			d["a"] = 1;
			d["b"] = 2;
			d["a"] = 3;
			Assert.Equal(3, d["a"]);
			// A missing key reads as default(int) and does not throw.
			Assert.Equal(0, d["none"]);
			int v;
			Assert.True(d.TryGetValue("b", out v));
			Assert.Equal(2, v);
			Assert.False(d.TryGetValue("none", out v));
			Assert.True(d.ContainsKey("b"));
			Assert.Equal(2, d.Count);
			// The pairs are sorted before comparing, so the dictionary's enumeration order doesn't
			// matter.
			Assert.Equal(new[] { "a:3", "b:2" }, d.Select(p => p.Key + ":" + p.Value).OrderBy(s => s));
			Assert.True(d.Remove("a"));
			Assert.False(d.Remove("a"));
			Assert.False(d.ContainsKey("a"));
			// The enumeration released its reader lock, so a writer gets in.
			foreach (var p in d) { }
			d.Clear();
			Assert.Equal(0, d.Count);
		}

		// Job 8
		[Fact]
		public void MonitoredCollectionOrderedDictionaryAndIndexableViews()
		{
			var c = new MonitoredCollection<string>();
			var seen = new List<string>();
			// Logs change type and index, with an "r" when IsReplacing is true during the event,
			// so the log shows which events belong to a replacement.
			c.CollectionChanged += (s, e) => seen.Add(e.ListChangedType + "@" + e.NewIndex + (c.IsReplacing ? "r" : ""));
			c.Add("a");
			c.AddRange(new[] { "b", "c" });
			c.RemoveAt(0);
			c[1] = "z";
			c.Clear();
			// Trace: Add and AddRange raise adds at 0, 1 and 2. RemoveAt(0) raises a delete at 0.
			// Setting index 1 raises a delete and then an add at 1, both while replacing. Clear
			// raises a single Reset with index -1.
			Assert.Equal(new[] { "ItemAdded@0", "ItemAdded@1", "ItemAdded@2", "ItemDeleted@0", "ItemDeleted@1r", "ItemAdded@1r", "Reset@-1" }, seen);
			Assert.False(c.IsReplacing);

			var d = new NamedDictionary();
			var x = new Named("x", 1);
			d.Add(x);
			d.Add(new Named("y", 2));
			Assert.Same(x, d["x"]);
			Assert.True(d.Contains(x));
			// A different instance with the same Id and V is not counted as contained.
			Assert.False(d.Contains(new Named("x", 1)));
			d.Remove(x);
			// Reading a missing key gives null; it does not throw.
			Assert.Null(d["x"]);
			Assert.Equal(2, d["y"].V);
			// An integer index replaces by position. After x was removed, y sits at 0, so y's key
			// is gone and w's key appears.
			d[0] = new Named("w", 3);
			Assert.Null(d["y"]);
			Assert.Equal(3, d["w"].V);
			d.Clear();
			Assert.Null(d["w"]);

			var array = new[] { 1, 2, 3 };
			IIndexableEnumerable<int> a = IndexableEnumerable<int>.FromArray(array);
			// The view reads through to the array, so a write made after FromArray shows at index
			// 2.
			array[2] = 9;
			Assert.Equal(3, a.Count);
			Assert.Equal(9, a[2]);
			Assert.Equal(new[] { 1, 2, 9 }, a);
			var list = new System.Collections.ArrayList { "p", "q" };
			IIndexableEnumerable<string> l = IndexableEnumerable<string>.FromList(list);
			Assert.Equal("q", l[1]);
			// The non-generic interface's indexer gives the same elements.
			Assert.Equal("p", ((IIndexableEnumerable)l)[0]);
			Assert.Equal(new[] { "p", "q" }, l);
			IIndexableEnumerable<int> g = IndexableEnumerable<int>.FromList((IList<int>)new List<int> { 4 });
			Assert.Equal(4, g[0]);
			Assert.Equal("z", ((IIndexableEnumerable)new MonitoredCollection<string> { "z" })[0]);
		}

		// The property grid's rows of a collection: null and empty elements show, and a new value replaces
		// the element, is raised and is marked for saving.
		[Fact]
		public void ListItemDescriptorsShowNullAndReplaceElements()
		{
			var list = new MonitoredCollection<string> { "a", null, "" };
			// Builds one row per element, including the null and empty ones.
			PropertyDescriptorCollection rows = new CollectionTypeConverter().GetProperties(null, list, null);
			Assert.Equal("[1]", rows[1].DisplayName);
			Assert.NotNull(rows[1].Converter);
			Assert.Equal("[2]", rows[2].DisplayName);

			int raised = 0;
			rows[0].AddValueChanged(list, (s, e) => raised++);
			rows[0].SetValue(list, "c");
			// SetValue replaces the element in place and leaves the other elements as they were.
			Assert.Equal(new[] { "c", null, "" }, list);
			Assert.Equal(1, raised);
			Assert.True(rows[0].ShouldSerializeValue(list));
		}

		// A reader keeping old values undoes the inserts and removals made since the last load, so
		// stored items meet the indexes they were saved at.
		[Fact]
		public void TraceableCollectionUndoesRecordedOperations()
		{
			var c = new MonitoredCollection<string> { "a", "b" };
			// Sets the baseline, so only operations made after this call are undone.
			c.ClearOperations();
			c.Insert(0, "new");
			c.RemoveAt(2);
			// Trace: [a,b] becomes [new,a,b] after the insert and [new,a] after RemoveAt(2).
			// Undoing in reverse puts b back at 2 and takes new out of 0.
			c.AdjustToOperations();
			Assert.Equal(new[] { "a", "b" }, c);
			c.Clear();
			// A Clear is recorded as well, and undoing it restores both items.
			c.AdjustToOperations();
			Assert.Equal(new[] { "a", "b" }, c);
		}
	}
}
