/*
 * Serializes a property with XmlSerializer and reads it back. It checks that name and value are
 * written as attributes of one self-closing property element and come back unchanged.
 */
using System.IO;
using System.Xml.Serialization;

using Xunit;

namespace Ralvotor.PriceHistoryMgr.Tests {
	public class PropertyTests {
		[Fact]
		public void roundTripsThroughXml() {
			var serializer = new XmlSerializer(typeof(property));
			var text = new StringWriter();
			serializer.Serialize(text, new property { name = "server", value = "demo" });

			Assert.Contains("<property ", text.ToString());
			Assert.Contains(" name=\"server\" value=\"demo\" />", text.ToString());
			var read = (property)serializer.Deserialize(new StringReader(text.ToString()));
			Assert.Equal(new[] { "server", "demo" }, new[] { read.name, read.value });
		}
	}
}
