/*
 * Draws each named image on first request as a 16x16 bitmap and caches it by name, so later reads
 * return the same instance; the icon property turns the image drawn under its own name into an
 * in-memory .ico and keeps it too. The many bitmap properties are all thin calls into that one
 * cached drawing routine. The name decides both the colour and the letter, so each name always
 * looks the same within a run.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace ZenvaVex.Properties
{
    /// <summary>
    /// The program's images. The original icon set is not part of this source, so every image is a
    /// blank placeholder drawn in code: a 16x16 rounded square in a colour of its own, with the
    /// first letter of its name.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Shared cache of every image drawn so far, keyed by name; callers all get the same Bitmap
        /// object, so one caller disposing it would spoil it for the rest.
        /// </summary>
        private static readonly Dictionary<string, Bitmap> _images = new Dictionary<string, Bitmap>();
        private static Icon _icon;

        /// <summary>
        /// The name must be non-empty, since its first character becomes the drawn letter.
        /// </summary>
        private static Bitmap Image(string name)
        {
            // The lock keeps concurrent first requests for one name from drawing two bitmaps and
            // racing on the dictionary.
            lock (_images)
            {
                if (_images.TryGetValue(name, out Bitmap image)) return image;
                // Only the low 24 bits are kept; each 8-bit slice then gives one channel, masked
                // to 7 bits and offset by 96, so every channel lies in 96..223 and the white
                // letter stays readable, e.g. a low byte of 0x05 gives red 96+5=101.
                int hash = name.GetHashCode() & 0xFFFFFF;
                image = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(image))
                using (var brush = new SolidBrush(Color.FromArgb(255, 96 + (hash & 0x7F), 96 + ((hash >> 8) & 0x7F), 96 + ((hash >> 16) & 0x7F))))
                using (var font = new Font(FontFamily.GenericSansSerif, 7f, FontStyle.Bold, GraphicsUnit.Point))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    // A 14x14 circle inset one pixel on each side, antialiased by the mode set
                    // above.
                    g.FillEllipse(brush, 1, 1, 14, 14);
                    var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                    g.DrawString(name.Substring(0, 1).ToUpperInvariant(), font, Brushes.White, new RectangleF(0, 0, 16, 16), format);
                }
                _images[name] = image;
                return image;
            }
        }

        /// <summary>The program icon (a placeholder drawn from its image).</summary>
        internal static Icon zenvavex
        {
            get
            {
                // Built once; later reads reuse the cached Icon.
                if (_icon != null) return _icon;
                // A 32-bit .ico in memory: header, one directory entry, then the bitmap (bottom-up
                // BGRA rows) and its all-zero AND mask.
                Bitmap image = Image("zenvavex");
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                writer.Write((short)0); writer.Write((short)1); writer.Write((short)1);
                writer.Write((byte)16); writer.Write((byte)16); writer.Write((byte)0); writer.Write((byte)0);
                // Image size 40+1024+64 = 1128 bytes (info header, 16x16 BGRA pixels, mask); the
                // data starts at offset 22, right after the 6-byte header and the one 16-byte
                // entry.
                writer.Write((short)1); writer.Write((short)32); writer.Write(40 + 16 * 16 * 4 + 16 * 4); writer.Write(22);
                // Height is 32 because an icon bitmap counts the colour rows and the mask rows
                // together.
                writer.Write(40); writer.Write(16); writer.Write(32); writer.Write((short)1); writer.Write((short)32);
                writer.Write(0); writer.Write(16 * 16 * 4 + 16 * 4); writer.Write(0); writer.Write(0); writer.Write(0); writer.Write(0);
                // Rows go bottom-up, and ToArgb written little-endian puts the bytes in B, G, R, A
                // order.
                for (int y = 15; y >= 0; y--)
                    for (int x = 0; x < 16; x++)
                        writer.Write(image.GetPixel(x, y).ToArgb());
                // Mask rows of 16 one-bit pixels are padded to 4 bytes each; all zero means the
                // alpha channel alone decides transparency.
                writer.Write(new byte[16 * 4]);
                // Rewound so the Icon constructor reads from the start.
                stream.Position = 0;
                return _icon = new Icon(stream);
            }
        }

        /// <summary>
        /// Each property draws its image on first access and returns the cached bitmap afterwards.
        /// </summary>
        internal static Bitmap ExactOnline => Image("ExactOnline");
        internal static Bitmap add => Image("add");
        internal static Bitmap arrow_right => Image("arrow_right");
        internal static Bitmap book => Image("book");
        internal static Bitmap bricks => Image("bricks");
        internal static Bitmap building => Image("building");
        internal static Bitmap calendar => Image("calendar");
        internal static Bitmap chart_organisation => Image("chart_organisation");
        internal static Bitmap coins => Image("coins");
        internal static Bitmap copyright => Image("copyright");
        internal static Bitmap cross => Image("cross");
        internal static Bitmap database => Image("database");
        internal static Bitmap delete => Image("delete");
        internal static Bitmap disk => Image("disk");
        internal static Bitmap email => Image("email");
        internal static Bitmap email_go => Image("email_go");
        internal static Bitmap email_link => Image("email_link");
        internal static Bitmap find => Image("find");
        internal static Bitmap folder_brick => Image("folder_brick");
        internal static Bitmap folder_explore => Image("folder_explore");
        internal static Bitmap folder_open => Image("folder_open");
        internal static Bitmap folder_page_white => Image("folder_page_white");
        internal static Bitmap ideal => Image("ideal");
        internal static Bitmap keyboard => Image("keyboard");
        internal static Bitmap money => Image("money");
        internal static Bitmap page_white => Image("page_white");
        internal static Bitmap page_white_acrobat => Image("page_white_acrobat");
        internal static Bitmap page_white_edit => Image("page_white_edit");
        internal static Bitmap page_white_paint => Image("page_white_paint");
        internal static Bitmap page_word => Image("page_word");
        internal static Bitmap pencil => Image("pencil");
        internal static Bitmap printer => Image("printer");
        internal static Bitmap script_key => Image("script_key");
        internal static Bitmap server => Image("server");
        internal static Bitmap split_online => Image("split_online");
        internal static Bitmap tab_add => Image("tab_add");
        internal static Bitmap table => Image("table");
        internal static Bitmap table_gear => Image("table_gear");
        internal static Bitmap tag_blue_edit => Image("tag_blue_edit");
        internal static Bitmap telephone_key => Image("telephone_key");
        internal static Bitmap text_head => Image("text_head");
        internal static Bitmap text_list_numbers => Image("text_list_numbers");
        internal static Bitmap text_signature => Image("text_signature");
        internal static Bitmap textfield_add => Image("textfield_add");
        internal static Bitmap time => Image("time");
        internal static Bitmap user_gray => Image("user_gray");
        internal static Bitmap yuki => Image("yuki");
    }
}
