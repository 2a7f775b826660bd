/*
 * Reads back a header in the test.h layout and shows it in a window. The constructor loads the
 * pixel array into points and turns the three float arrays into byte rectangles in Characters.
 * Main's Paint handler draws every pixel as a 3×3 grey square and outlines each character
 * rectangle on top.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace HeaderRender {
	public class RenderH {

		/// <summary>
		/// The byte fields mean coordinates are kept modulo 256, as parseDeclaration produces them.
		/// </summary>
		public struct Pixel {
			public byte TextureX { get; set;}
			public byte TextureY { get; set; }
			public byte Height { get; set; }
			public byte Width { get; set; }
		}

		/// <summary>
		/// Outer index is the pixel row and inner index the column; the Paint handler reads it as
		/// points[row][column].
		/// </summary>
		public List<List<byte>> points { get; set; }
		Dictionary<char, Pixel> Characters { get; set; }
		public Bitmap Map { get; private set; }

		public RenderH(StreamReader reader) {
			var source = reader.ReadToEnd();
			var header = source.IndexOf("const unsigned char PVRTPrint3DABC_Pixels[] = {");
			if (header == -1) {
				throw new Exception("This header doesn't contain 'const unsigned char PVRTPrint3DABC_Pixels[]' declaration, so I have nothing to render");
			}
			var pixels = source.Substring(header);
			// Cutting at the first '}' keeps only the pixel array's body, even though the float
			// arrays may follow it in the file.
			pixels = pixels.Substring(0, pixels.IndexOf("}"));
			var rows = new List<string>(pixels.Split("\n\r".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
			// Drops the first row, which is the declaration line.
			rows = rows.GetRange(1, rows.Count - 1);
			points = new List<List<byte>>();
			// Values are split on spaces and commas, and byte.Parse throws on anything non-numeric
			// or above 255.
			rows.ForEach(x => points.Add(new List<string>(x.Split(" ,".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)).ConvertAll<byte>(value => byte.Parse(value))));
			Characters = new Dictionary<char, Pixel>();
			var U = parseDeclaration(source, "const float PVRTPrint3DU_Bold[] = {");
			var V = parseDeclaration(source, "const float PVRTPrint3DV_Bold[] = {");
			var W = parseDeclaration(source, "const float PVRTPrint3DSize_Bold[] = {");
			// Fills codes 0 through 254. Each of U, V and W must hold at least 255 entries, or the
			// indexing throws.
			for (byte i = 0; i < 255; i++) {
				// Height is fixed at 30 instead of being read from the header.
				Characters[(char)i] = new Pixel(){TextureX = U[i], TextureY = V[i], Height = 30, Width = W[i]};
			}
		}

		List<byte> parseDeclaration(string heap, string head) {
			var declaration = heap.IndexOf(head);
			if (declaration == -1) {
				throw new Exception("This header doesn't contain '" + head + "' declaration, so I have nothing to render");
			}
			var values = heap.Substring(declaration);
			values = values.Substring(values.IndexOf('{') + 1);
			values = values.Substring(0, values.IndexOf('}'));
			var l = new List<string>(values.Split("\r\n, ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
			// Each float is scaled back to pixels and wrapped. For example, 0.250f gives 64, and
			// 1.000f gives 256 % 256 = 0.
			return l.ConvertAll<byte>(x => (byte)((256f * float.Parse(x.TrimEnd(new []{'f'}), CultureInfo.InvariantCulture)) % 256));
		}

		[STAThread]
		public static void Main(string[] args) {
			var o = new OpenFileDialog(){DefaultExt = ".h", Filter = "cpp header *.h|*.h"};
			if (o.ShowDialog() != DialogResult.OK) {
				return;
			}
			var reader = new StreamReader(o.FileName);
			var map = new RenderH(reader);
			reader.Close();
			var form = new Form();
			// Brush n is the grey level n, so a pixel byte indexes its own brush directly.
			var brush = new Brush[256];
			var solid = new SolidBrush(Color.FromArgb(128, Color.GreenYellow));
			var pen = new Pen(solid, 3);
			for (int i = 0; i < 256; i++) {
				brush[i] = new SolidBrush(Color.FromArgb(i, i, i));
			}
			form.Paint += (sender, e) => {
				try {
					for (int i = 0; i < 255; i++) {
						try {
							for (int j = 0; j < 255; j++) {
								try {
									// Row i lands at y = 768 − 3i, so row 0 is drawn lowest. A
									// failing cell shows a message box and drawing continues.
									e.Graphics.FillRectangle(brush[map.points[i][j]], j * 3, 768 - i * 3, 3, 3);
								} catch {MessageBox.Show("innermost");}
							}
						} catch {MessageBox.Show("inner cycle");}
					}
				} catch {MessageBox.Show("outer cycle");}
				foreach (var data in map.Characters) {
					// TextureY 64 gives y = 3 × 192 = 576, and TextureY 0 gives 768 % 768 = 0. The
					// box is 3 × width + 6 wide and 90 pixels high.
					e.Graphics.DrawRectangle(pen, 3 * data.Value.TextureX, (3 * (256 - data.Value.TextureY))%768, 3 * data.Value.Width + 6, 3 * data.Value.Height);
				}
			};
			form.Resize += (sender, args2) => form.Invalidate();
			// A width of 768 matches 256 columns of 3 pixels each.
			form.Load += (sender, args2) => {form.Width = 768; form.Height = 883;};
			form.ShowDialog();
		}
	}
}
