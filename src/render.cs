/*
 * Turns a font image and a text file of character rectangles into a C header named test.h. Main
 * asks for the image first and returns quietly if that dialog is cancelled. It then asks for the
 * mapping file, which Mapping parses into one rectangle per character code. The mapping is written
 * as three float arrays, followed by the image as an array of grey byte values. A cancelled
 * mapping dialog passes a null reader, and the Mapping constructor throws.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Globalization;
using System.Windows.Forms;

namespace HeaderRender {
	/// <summary>
	/// Every character of byWhat counts as its own separator, and empty pieces between adjacent
	/// separators are dropped.
	/// </summary>
	class StringSplitHelper {
		public static List<string> Split(string what, string byWhat) {
			return new List<string>(what.Split(byWhat.ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
		}
	}

    public class RenderToH {


		public class Mapping {
			public struct Character {
				public int PositionX { get; set; }
				public int PositionY { get; set; }
				public int Width { get; set; }
				public int Height { get; set; }
				public override string ToString() {
					return string.Format("[Character: X={0}, Y={1}, W={2}, H={3}]", PositionX, PositionY, Width, Height);
				}
			}

			/// <summary>
			/// Keyed by character code; if two mapping lines give the same code, the later line
			/// overwrites the earlier one.
			/// </summary>
			Dictionary<char, Character> chars = new Dictionary<char, Character>();

			public Mapping(StreamReader reader) {
				if (reader == null) {
					throw new NotSupportedException("Sorry, working w/o mapping information is not supported.");
				}
				// Only lines whose first character is '{' are used, and each is cut on slash,
				// braces, comma, parentheses and space. For example, {12,34,8,30}, // 65 becomes
				// the fields 12, 34, 8, 30, 65.
				var lines = StringSplitHelper.Split(reader.ReadToEnd(), "\n").Where(line => line[0] == '{').Select(line => StringSplitHelper.Split(line, "/{},() "));
				foreach (var l in lines) {
					// Fields 0 to 3 are X, Y, width and height, and field 4 is the numeric
					// character code cast to char. A line with fewer than five numeric fields
					// throws.
					chars[(char)int.Parse(l[4])] = new Character(){PositionX = int.Parse(l[0]), PositionY = int.Parse(l[1]), Width = int.Parse(l[2]), Height = int.Parse(l[3])};
				}
			}

			/// <summary>
			/// Returns null for any code the mapping file never listed.
			/// </summary>
			public Character? this[char index] {
				get {
					return chars.ContainsKey(index) ? new Character?(chars[index]) : null;
				}
			}
		}

		/// <summary>
		/// Writes three arrays of 256 floats, 16 per row, indexed by character code c*16+d. Each
		/// value is a pixel count divided by 256, so X = 64 becomes 0.250f.
		/// </summary>
		public static string RenderToArrays(Mapping mapping) {
			var source = new StringBuilder();
			source.AppendLine("const float PVRTPrint3DU_Bold[] = {");
			// The nested 0..15 loops visit codes 0 to 255 in ascending order, so entry n of each
			// array belongs to code n. Height is never written.
			for (char c = (char)0x00; c <= 15; c++) {
				source.Append("    ");
				for (char d = (char)0x00; d <= 15; d++) {
					var ch = mapping[(char)(c * 16 + d)];
					// A missing character is written as 0.000f. Every entry, including the last,
					// is followed by a comma, which C initializer lists accept.
					source.Append((ch == null ? "0.000f" : (((double)ch.Value.PositionX) / 256).ToString("0.000#####", CultureInfo.InvariantCulture) + "f") + ", ");
				}
				source.AppendLine();
			}
			source.AppendLine("};");
			source.AppendLine("const float PVRTPrint3DV_Bold[] = {");
			for (char c = (char)0x00; c <= 15; c++) {
				source.Append("    ");
				for (char d = (char)0x00; d <= 15; d++) {
					var ch = mapping[(char)(c * 16 + d)];
					source.Append((ch == null ? "0.000f" : (((double)ch.Value.PositionY) / 256).ToString("0.000#####", CultureInfo.InvariantCulture) + "f") + ", ");
				}
				source.AppendLine();
			}
			source.AppendLine("};");
			source.AppendLine("const float PVRTPrint3DSize_Bold[] = {");
			for (char c = (char)0x00; c <= 15; c++) {
				source.Append("    ");
				for (char d = (char)0x00; d <= 15; d++) {
					var ch = mapping[(char)(c * 16 + d)];
					source.Append((ch == null ? "0.000f" : (((double)ch.Value.Width) / 256).ToString("0.000#####", CultureInfo.InvariantCulture) + "f") + ", ");
				}
				source.AppendLine();
			}
			source.AppendLine("};");
			return source.ToString();
		}

		/// <summary>
		/// Each line holds one image row (y = i), and every value is the average of the three
		/// colour channels, so white becomes 255.
		/// </summary>
		public static string RenderToArrays(Bitmap map) {
			// The header format assumes exactly 256 rows of 256 values, and any other size throws
			// before output starts.
			if (map.Width != 256 || map.Height != 256) {
				throw new NotSupportedException("Sorry, only 256x256 bitmaps are supported");
			}
			var source = new StringBuilder();
			source.AppendLine("const unsigned char PVRTPrint3DABC_Pixels[] = {");
			for (int i = 0; i < map.Height; i++) {
				source.Append("    ");
				for (int j = 0; j < map.Width; j++) {
					var c = map.GetPixel(j, i);
					// Alpha is ignored, and the integer division truncates, so (10+10+11)/3 gives
					// 10.
					var pixel = c.R + c.G + c.B;
					source.Append((pixel / 3).ToString() + ", ");
				}
				source.AppendLine();
			}
			source.AppendLine("};");
			return source.ToString();
		}

		[STAThread]
		public static void Main(string[] args) {
			var image = new OpenFileDialog(){DefaultExt = "*.png", Title = "Select font image", Filter = "Portable Network Graphics|*.png|Joint Photography Expert Group|*.jpg"};
			var mapping = new OpenFileDialog(){DefaultExt = "*.txt", Title = "Select mapping text file", Filter = "Text file with mapping description|*.txt"};
			// Copying the loaded image into a new Bitmap gives the GetPixel calls a Bitmap to work
			// on.
			var bitmap = image.ShowDialog() != DialogResult.OK ? null : new Bitmap(Image.FromFile(image.FileName));
			if (bitmap == null) {
				return;
			}
			var reader = mapping.ShowDialog() != DialogResult.OK ? null : new StreamReader(mapping.FileName);
			var chart = new Mapping(reader);
			reader.Close();
			// The pixel array is built before the writer is opened, so a wrongly sized image
			// throws before test.h is created or truncated.
			var pixels = RenderToArrays(bitmap);
			// The relative path puts test.h in the current working directory and replaces any
			// existing file there. The mapping arrays are written first and the pixels after them.
			var writer = new StreamWriter("test.h");
			writer.Write(RenderToArrays(chart));
			writer.Write(pixels);
			writer.Close();
		}
	}
}
