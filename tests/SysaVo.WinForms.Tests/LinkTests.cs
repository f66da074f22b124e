/*
 * Tests Link, a link whose URL is resolved and macro-expanded through an ILinkHost, and how it
 * saves and loads. The HotSpot and Host stubs give a link an owner; Host counts macro expansions
 * and records the HasUrls flag the link pushes to it. Save and Load round-trip one Link through
 * the binary writer and reader in a chosen SerializationType, and both start with the same "LNK"
 * tag. The tests use these helpers to check which properties travel, how XML loading and
 * PersistInit reset properties, and how SaveContainer keeps dirty flags.
 */
using System.IO;
using System.Text;
using SysaVo.WinForms;
using SysaVo.WinForms.Internal;
using Xunit;

namespace SysaVo.WinForms.Tests
{
	public class LinkTests
	{
		private sealed class HotSpot : IHotSpot
		{
		}

		/// <summary>
		/// Expanded counts ExpandMacros calls, so a test can see whether expansion was skipped;
		/// Urls keeps the last value the link set through HasUrls.
		/// </summary>
		private sealed class Host : ILinkHost
		{
			public int Expanded;
			public bool Urls;

			public string ResolveUrl(string url)
			{
				return url.Replace("~", "http://site");
			}

			public string ExpandMacros(string text, IHotSpot hotSpot)
			{
				this.Expanded++;
				return text.Replace("{Id}", "7");
			}

			public bool HasUrls
			{
				set { this.Urls = value; }
			}
		}

		/// <summary>
		/// ToArray works on a MemoryStream even after it is closed, so the bytes can be taken after
		/// the writer's using block ends.
		/// </summary>
		private static byte[] Save(Link link, SerializationType type)
		{
			MemoryStream stream = new MemoryStream();
			using (PersistBinaryWrite writer = new PersistBinaryWrite(stream))
			{
				writer.SerializationType = type;
				writer.Start(link, "LNK");
				writer.WriteObject("Link", link, typeof(Link));
			}
			return stream.ToArray();
		}

		private static Link Load(byte[] data, SerializationType type)
		{
			PersistBinaryRead reader = new PersistBinaryRead(new MemoryStream(data));
			reader.SerializationType = type;
			// Start must succeed with the same "LNK" tag Save wrote; the Link passed to it is only
			// the main object, and ReadObject builds the result because its existing value is
			// null.
			Assert.True(reader.Start(new Link(), "LNK"));
			bool read;
			return (Link)reader.ReadObject("Link", null, typeof(Link), out read);
		}

		[Fact]
		public void FinalUrlResolvesThenExpandsMacrosOnlyWhenThereAreAny()
		{
			Host host = new Host();
			HotSpot spot = new HotSpot();
			Link link = new Link(spot, host);
			Assert.True(((ILink)link).IsEmpty);
			Assert.False(host.Urls);

			link.Url = "~/p?{Id}";
			Assert.True(host.Urls);
			Assert.False(((ILink)link).IsEmpty);
			Assert.Equal("http://site/p?7", ((ILink)link).FinalUrl);
			Assert.Equal(1, host.Expanded);

			link.Url = "~/plain";
			Assert.Equal("http://site/plain", ((ILink)link).FinalUrl);
			Assert.Equal(1, host.Expanded);

			Link scripted = new Link();
			scripted.OnClick = "go()";
			// A link with only an OnClick script counts as not empty as well.
			Assert.False(((ILink)scripted).IsEmpty);

			Host other = new Host();
			ILink clone = ((ILink)link).Clone(spot, other);
			Assert.Equal("http://site/plain", clone.FinalUrl);
			Assert.Equal("~/plain", ((Link)clone).Url);
		}

		[Fact]
		public void OnlySetPropertiesTravelAndUnsetOnesReset()
		{
			Link link = new Link();
			link.Url = "~/a";
			link.Reload = true;
			byte[] onlySet = Save(link, SerializationType.SerializeSetProperties);
			Assert.True(onlySet.Length < Save(link, SerializationType.CompatibilityMode).Length);

			Link loaded = Load(onlySet, SerializationType.SerializeSetProperties);
			Assert.Equal("~/a", loaded.Url);
			Assert.True(loaded.Reload);
			Assert.Null(loaded.Target);
		}

		[Fact]
		public void HumanReadableLoadSetsPropertiesAndPersistInitResets()
		{
			string xml = "<Link Culture=\"en-US\"><Url>~/p?{Id}</Url><Target>_blank</Target><Reload>true</Reload></Link>";
			Link link = new Link();
			link.OnClick = "old()";
			using (PersistXmlRead reader = new PersistXmlRead(new MemoryStream(Encoding.UTF8.GetBytes(xml)), null))
			{
				Assert.True(reader.Start(link, null));
				((IPersistable)link).Load(reader);
			}
			Assert.Equal("~/p?{Id}", link.Url);
			Assert.Equal("_blank", link.Target);
			Assert.True(link.Reload);
			Assert.Equal("old()", link.OnClick);

			link.ResetTarget();
			Assert.Null(link.Target);
			Assert.Equal("~/p?{Id}", link.Url);

			bool read;
			new PersistInit().ReadObject("Link", link, typeof(Link), out read);
			Assert.Null(link.Url);
			Assert.Null(link.OnClick);
			Assert.False(link.Reload);
		}

		[Fact]
		public void LoadedUrlWithMacroIsExpanded()
		{
			Host host = new Host();
			HotSpot spot = new HotSpot();
			string xml = "<Link><Url>~/p?{Id}</Url><Target>_blank</Target><Reload>true</Reload></Link>";
			Link link = new Link(spot, host);
			using (PersistXmlRead reader = new PersistXmlRead(new MemoryStream(Encoding.UTF8.GetBytes(xml)), null))
			{
				Assert.True(reader.Start(link, null));
				((IPersistable)link).Load(reader);
			}
			Assert.Equal("http://site/p?7", ((ILink)link).FinalUrl);

			Link loaded = Load(Save(link, SerializationType.SerializeSetProperties), SerializationType.SerializeSetProperties);
			loaded.Init(spot, host);
			Assert.Equal("http://site/p?7", ((ILink)loaded).FinalUrl);
			Assert.True(loaded.Reload);
		}

		[Fact]
		public void EmptyUrlLeavesTheLinkEmpty()
		{
			Link link = new Link();
			link.Url = "";
			Assert.True(((ILink)link).IsEmpty);
		}

		[Fact]
		public void SaveContainerKeepsTheFlagsAndTheContainerMembersReachThem()
		{
			Link link = new Link();
			link.Url = "~/a";
			IPropertyManagerContainer container = link;
			container.ResetDirty();
			Assert.Null(container.PropertyManagers);

			MemoryStream stream = new MemoryStream();
			PersistBinaryWrite writer = new PersistBinaryWrite(stream);
			writer.SerializationType = SerializationType.SerializeDirtyProperties;
			writer.Start(link, "LNK");
			MemoryStream state = PropertyManager.SaveContainer(container, writer, false);
			// One link with no nested managers gives a 24-byte state record.
			Assert.Equal(24, state.Length);
			writer.Dispose();
			Assert.Null(Load(stream.ToArray(), SerializationType.SerializeSetProperties).Url);

			container.MakeSetDirty();
			Assert.Equal("~/a", Load(Save(link, SerializationType.SerializeDirtyProperties), SerializationType.SerializeSetProperties).Url);

			link.Target = "t";
			state.Position = 0;
			// The state holds the flags from before Target was assigned, so after restoring them
			// Target is not set and is not saved.
			container.RestorePropertyManagers(new BinaryReader(state), 0, 0, false);
			Link restored = Load(Save(link, SerializationType.SerializeSetProperties), SerializationType.SerializeSetProperties);
			Assert.Equal("~/a", restored.Url);
			Assert.Null(restored.Target);
		}
	}
}
