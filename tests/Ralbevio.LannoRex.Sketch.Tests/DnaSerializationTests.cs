/*
 * Round-trips data through the Dna serialization: a page setup through its serialized data and
 * Reconstruct, and a probe item written by DnaXmlSerializer into a string and read back by
 * DnaXmlDeserializer. The probe's Save and Load pin the reader's rules for null and multi-line
 * strings, doubles, absent data, mapped ids and skipped child items.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;
using Xunit;

namespace Ralbevio.LannoRex.Sketch.Tests
{
	/// <summary>
	/// Page setups and documents written through DnaXmlSerializer read back through DnaXmlDeserializer.
	/// </summary>
	public class DnaSerializationTests
	{
		[Fact]
		public void PageSetupReadsBackEqual()
		{
			// Only width, left and bottom margins and orientation are set, so the expected height
			// and top and right margins are the values CreateDefaultPageSetup gives; the bottom
			// margin of 0 checks that a zero survives.
			PageSetupInfo setup = PageSetupInfo.CreateDefaultPageSetup();
			setup.PageWidth = 16838;
			setup.LeftMargin = 1134;
			setup.BottomMargin = 0;
			setup.IsLandscape = true;

			PageSetupInfo copy = PageSetupInfo.Reconstruct(setup.GetSerializedData());

			Assert.Equal(
				new object[] { 16838, 15840, 1134, 720, 720, 0, true },
				new object[] { copy.PageWidth, copy.PageHeight, copy.LeftMargin, copy.TopMargin, copy.RightMargin, copy.BottomMargin, copy.IsLandscape });
		}

		[Fact]
		public void ReaderFollowsTheDocumentRules()
		{
			StringBuilder sb = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(sb))
				new DnaXmlSerializer(writer, Guid.Empty).WriteItem("Probe", new Probe { Text = null, Lines = "a\r\n\tb ", Number = 0.1 + 0.2, Id = 7 });

			Probe probe = new Probe();
			using (XmlReader reader = XmlReader.Create(new StringReader(sb.ToString())))
			{
				DnaXmlDeserializer deserializer = new DnaXmlDeserializer(reader);
				Assert.Equal("Probe", deserializer.RootItemName);
				deserializer.ReadItem(probe);
			}

			// Text starts as "not read", so null here shows the written null came back as null.
			Assert.Null(probe.Text);
			Assert.Equal("a\r\n\tb ", probe.Lines);
			// HadMissing starts true; HasData gives false for a name that was never written.
			Assert.False(probe.HadMissing);
			Assert.Equal(0.1 + 0.2, probe.Number);
			Assert.Equal("Known", probe.ChildRead);
			// The written id 7 comes back as 1007 through the MappingId handler in Probe.Load.
			Assert.Equal(1007, probe.Id);
		}

		/// <summary>
		/// Writes a null string, a multi-line string, a double, an id and two child items; reads them back, reading only
		/// the child named Known and mapping the id through MappingId.
		/// </summary>
		private class Probe : IDnaSerializable
		{
			public string Text = "not read";
			public string Lines;
			public double Number;
			public long Id;
			public bool HadMissing = true;
			public string ChildRead;

			public void Save(IDnaSerializationContext context)
			{
				context.WriteData("Text", Text);
				context.WriteData("Lines", Lines);
				context.WriteData("Number", Number);
				context.WriteData("Id", new IdPair("DGI", Id));
				context.WriteItem("Unknown", new Child { Name = "Unknown" });
				context.WriteItem("Known", new Child { Name = "Known" });
			}

			public void Load(IDnaDeserializationContext context)
			{
				Text = context.ReadString("Text");
				Lines = context.ReadString("Lines");
				Number = context.ReadDouble("Number");
				HadMissing = context.HasData("Missing");
				// The handler is attached before ReadMappedId and sets Handled along with NewId;
				// with an original value of 7 it gives 1007.
				context.MappingId += (s, e) => { e.NewId = e.OriginalIdPair.Value + 1000; e.Handled = true; };
				Id = context.ReadMappedId("Id", null).Value;
				string name;
				// NextItem gives each child item's name in written order until null; Unknown is
				// passed over without ReadItem, and the loop still reaches Known.
				while ((name = context.NextItem()) != null)
				{
					if (name == "Known")
					{
						Child child = new Child();
						context.ReadItem(child);
						ChildRead = child.Name;
					}
				}
			}
		}

		private class Child : IDnaSerializable
		{
			public string Name;

			public void Save(IDnaSerializationContext context)
			{
				context.WriteData("Name", Name);
			}

			public void Load(IDnaDeserializationContext context)
			{
				Name = context.ReadString("Name");
			}
		}
	}
}
