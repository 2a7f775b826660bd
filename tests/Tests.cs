/*
 * Runs the header generator and viewer end to end. A mapping text and a 256×256 bitmap are turned
 * into C arrays, and the tests pull those arrays back out of the text and have the viewer re-read
 * the same header. Generation runs under a chosen thread culture to check that number formatting
 * ignores the culture. The failure cases check which inputs are refused and which missing array
 * the viewer names.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace HeaderRender {
	public class Tests {
		/// <summary>
		/// Glyph boxes as {x, y, width, height} followed by a character code; the third line is
		/// malformed and must be skipped without failing.
		/// </summary>
		const string MappingText = "{0, 0, 16, 30} 65\n{16, 0, 16, 30} 66\nnot an entry\n{64, 128, 20, 30} 97\n";

		static StreamReader Reader(string text) {
			return new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text)));
		}

		// The font image: white opaque at x=3, y=1, black opaque at x=200, y=100, the rest transparent.
		static string Header() {
			var bitmap = new Bitmap(256, 256);
			bitmap.SetPixel(3, 1, Color.White);
			bitmap.SetPixel(200, 100, Color.Black);
			// The mapping arrays and the pixel array are joined, so one string holds every
			// declaration the viewer reads.
			return RenderToH.RenderToArrays(new RenderToH.Mapping(Reader(MappingText))) + RenderToH.RenderToArrays(bitmap);
		}

		// The 256 values between the braces of one declaration.
		static string[] Values(string header, string name) {
			var body = header.Substring(header.IndexOf(name));
			body = body.Substring(body.IndexOf('{') + 1);
			// Reads from the name's first occurrence to the first closing brace and splits on CR,
			// LF, comma and space, so the pixel array yields 65536 entries.
			return body.Substring(0, body.IndexOf('}')).Split("\r\n, ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		}

		static void InCulture(string culture, Action action) {
			var before = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
			// Restored in finally so a failing assertion does not leave the culture changed for
			// later tests on this thread.
			try { action(); } finally { Thread.CurrentThread.CurrentCulture = before; }
		}

		[Theory]
		[InlineData("")]
		[InlineData("de-DE")]
		public void GeneratorWritesCoordinatesAsCFloatsAndPixelRows(string culture) {
			InCulture(culture, () => {
				var header = Header();
				var u = Values(header, "PVRTPrint3DU_Bold[]");
				var v = Values(header, "PVRTPrint3DV_Bold[]");
				var size = Values(header, "PVRTPrint3DSize_Bold[]");
				Assert.Equal(256, u.Length);
				Assert.Equal(new[] {"0.000f", "0.000f", "0.0625f"}, new[] {u[65], v[65], u[66]});
				// Coordinates are divided by 256: 64/256 = 0.25, 128/256 = 0.5, and width 20/256 =
				// 0.078125.
				Assert.Equal(new[] {"0.250f", "0.500f", "0.078125f"}, new[] {u[97], v[97], size[97]});
				Assert.Equal("0.0625f", size[65]);
				// Code 98 has no mapping entry, so it stays zero.
				Assert.Equal("0.000f", u[98]);
				var pixels = Values(header, "PVRTPrint3DABC_Pixels[]");
				Assert.Equal(256 * 256, pixels.Length);
				Assert.Equal("255", pixels[1 * 256 + 3]);
				// Index is y*256 + x, and the swapped position catches transposed output; opaque
				// black gives 0, the same as a transparent pixel.
				Assert.Equal("0", pixels[3 * 256 + 1]);
				Assert.Equal("0", pixels[100 * 256 + 200]);
			});
		}

		[Fact]
		public void ViewerReadsGeneratedHeaderBack() {
			InCulture("de-DE", () => {
				var map = new RenderH(Reader(Header()));
				Assert.Equal(256, map.points.Count);
				Assert.Equal(256, map.points[0].Count);
				Assert.Equal(255, map.points[1][3]);
				Assert.Equal(0, map.points[3][1]);
				// The boxes the form draws: (U, V) and the size as bytes.
				var characters = (Dictionary<char, RenderH.Pixel>)typeof(RenderH).GetProperty("Characters", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(map);
				var glyph = characters['a'];
				// The floats 0.25, 0.5 and 0.078125 come back as the original bytes.
				Assert.Equal(new byte[] {64, 128, 20}, new[] {glyph.TextureX, glyph.TextureY, glyph.Width});
				Assert.Equal(16, characters['B'].TextureX);
			});
		}

		[Fact]
		public void RejectsMissingInput() {
			Assert.Throws<NotSupportedException>(() => new RenderToH.Mapping(null));
			// A width of 16 instead of 256 is refused.
			Assert.Throws<NotSupportedException>(() => RenderToH.RenderToArrays(new Bitmap(16, 256)));
			var header = Header();
			// Cutting before the pixel array's declaration leaves only the float arrays, so the
			// error must name the pixel array.
			var floats = header.Substring(0, header.IndexOf("const unsigned char"));
			Assert.Contains("PVRTPrint3DABC_Pixels", Assert.ThrowsAny<Exception>(() => new RenderH(Reader(floats))).Message);
			var noV = header.Replace("PVRTPrint3DV_Bold", "Other");
			Assert.Contains("PVRTPrint3DV_Bold", Assert.ThrowsAny<Exception>(() => new RenderH(Reader(noV))).Message);
		}
	}
}
