using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using SysaVo.WinForms.Internal;
using Xunit;

namespace SysaVo.WinForms.Tests
{
	public sealed class OneOnly : Singleton<OneOnly> { public OneOnly() { } }

	public sealed class PerKey : Multiton<PerKey> { public PerKey() { } }

	public sealed class Shown : List<string> { public override string ToString() { return "List"; } }

	public class Plain { public Plain() { } public Plain(int x) { } }

	public class UtilityTests
	{
		// Job 9
		[Fact]
		public void SingletonMultitonAndTrace()
		{
			Assert.Same(OneOnly.Instance, OneOnly.Instance);
			var k1 = PerKey.GetInstance("k1");
			Assert.Same(k1, PerKey.GetInstance("k1"));
			Assert.NotSame(k1, PerKey.GetInstance("k2"));
			Assert.Equal("k1", k1.MultitonKey);

			var text = new StringWriter();
			var listener = new TextWriterTraceListener(text);
			Assert.Equal("SysaVo", TraceManager.Source.Name);
			TraceManager.Source.Listeners.Add(listener);
			try
			{
				TraceManager.TraceEvent(TraceEventType.Warning, 12, "disk {0} full", "C");
				TraceManager.TraceEvent(TraceEventType.Information, "filtered");
				listener.Flush();
			}
			finally
			{
				TraceManager.Source.Listeners.Remove(listener);
			}
			Assert.Contains("disk C full", text.ToString());
			Assert.Contains("12", text.ToString());
			Assert.DoesNotContain("filtered", text.ToString());
		}

		// The exception text is written as given, braces and all, after the formatted title.
		[Fact]
		public void TraceEventWritesExceptionTextWithBraces()
		{
			var text = new StringWriter();
			var listener = new TextWriterTraceListener(text);
			TraceManager.Source.Listeners.Add(listener);
			try
			{
				TraceManager.TraceEvent(TraceEventType.Error, 1, new InvalidOperationException("expected {name}"), "{0} failed", "Load");
				listener.Flush();
			}
			finally
			{
				TraceManager.Source.Listeners.Remove(listener);
			}
			Assert.Contains("Load failed\n", text.ToString());
			Assert.Contains("expected {name}", text.ToString());
		}

		// Job 10
		[Fact]
		public void ConvertersShowCollectionsAndDescribeConstruction()
		{
			var converter = new CollectionTypeConverter();
			var list = new Shown { "a", "b" };
			Assert.Equal("List (2 Items)", converter.ConvertTo(null, null, list, typeof(string)));
			Assert.Equal("List (1 Item)", converter.ConvertTo(null, null, new Shown { "a" }, typeof(string)));
			Assert.Equal("List (Empty)", converter.ConvertTo(null, null, new Shown(), typeof(string)));
			Assert.Equal("[NULL]", converter.ConvertTo(null, null, null, typeof(string)));
			var rows = converter.GetProperties(null, list, null);
			Assert.Equal(2, rows.Count);
			Assert.Equal("[0]", rows[0].DisplayName);
			Assert.Equal("[1]", rows[1].DisplayName);
			Assert.Equal("b", rows[1].GetValue(list));
			Assert.IsType<ListItemPropertyDescriptor>(rows[0]);
			Assert.True(rows[0].Attributes.Contains(new NotifyParentPropertyAttribute(true)));

			var idc = new InstanceDescriptorConverter();
			Assert.True(idc.CanConvertTo(null, typeof(InstanceDescriptor)));
			var descriptor = (InstanceDescriptor)idc.ConvertTo(null, null, new Plain(), typeof(InstanceDescriptor));
			Assert.Same(typeof(Plain).GetConstructor(Type.EmptyTypes), descriptor.MemberInfo);
			Assert.False(descriptor.IsComplete);
			Assert.IsType<Plain>(descriptor.Invoke());
		}

		// Job 11: the check stays as written; only assemblies that are not authorized are tried.
		[Fact]
		public void AssemblyAuthorizerRefusesOtherTokens()
		{
			Assert.False(AssemblyAuthorizer.IsAuthorized(typeof(UtilityTests).Assembly.GetName()));
			Assert.False(AssemblyAuthorizer.IsAuthorized(new AssemblyName("Unsigned")));
			var other = new AssemblyName("Other");
			other.SetPublicKeyToken(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
			Assert.False(AssemblyAuthorizer.IsAuthorized(other));
			Assert.False(AssemblyAuthorizer.IsAuthorized(typeof(object).Assembly.GetName()));
			Assert.Equal("SysaVo.WinForms.Button, SysaVo.WinForms", AssemblyAuthorizer.ResolveControlType("SysaVo.{0}.Button, SysaVo.{0}"));
		}
	}
}
