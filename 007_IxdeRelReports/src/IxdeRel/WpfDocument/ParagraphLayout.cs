/*
 * Describes a paragraph's color, font name, font size and line height, and turns them into WPF
 * brush and font objects. The brush is built lazily from the color string and cached until the
 * color changes. Two static helpers load a layout from configuration, falling back to a given
 * default per field, and store one back under the same keys.
 */
using System.Windows.Media;

namespace IxdeRel.WpfDocument {
    public class ParagraphLayout {
        public string BrushColor {
            get {
                return _brushColor;
            }
            set {
                // Clearing the cached brush makes the next Brush read parse the new color instead
                // of returning the old one.
                _brushColor = value;
                _brush = null;
            }
        }

        public string FontName { get; set; }
        public decimal FontSize { get; set; }
        public decimal LineHeight { get; set; }

        Brush _brush;
        string _brushColor;

        public Brush Brush {
            get {
                // Parsed once and reused, so every paragraph given this layout shares one brush
                // instance.
                if (_brush == null) {
                    try {
                        _brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(BrushColor));
                    } catch {
                        _brush = Brushes.Black;
                    }
                }
                return _brush;
            }
        }

        public System.Windows.Media.FontFamily Font {
            get {
                return new FontFamily(FontName);
            }
        }

        public static ParagraphLayout ReadFromConfiguration(string keyPrefix, ParagraphLayout defaultValue) {
            string brushColor = UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsString(keyPrefix + "Color", defaultValue.BrushColor);
            // The all-zero color string is treated as unset and replaced by the default's color.
            if(brushColor == "#00000000") {
                brushColor = defaultValue.BrushColor;
            }
            // defaultValue must not be null. With prefix "ReportH1", the keys read are
            // "ReportH1Color", "ReportH1Font", "ReportH1FontSize" and "ReportH1LineHeight".
            return new ParagraphLayout {
                BrushColor = brushColor,
                FontName = UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsString(keyPrefix + "Font", defaultValue.FontName),
                FontSize = UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsDecimal(keyPrefix + "FontSize", defaultValue.FontSize),
                LineHeight = UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsDecimal(keyPrefix + "LineHeight", defaultValue.LineHeight),
            };
        }

        public static void WriteToConfiguration(string keyPrefix, ParagraphLayout value) {
            // Uses the same key suffixes as ReadFromConfiguration, so a written layout is read
            // back unchanged.
            UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting(keyPrefix + "Color", value.BrushColor);
            UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting(keyPrefix + "Font", value.FontName);
            UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting(keyPrefix + "FontSize", value.FontSize);
            UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting(keyPrefix + "LineHeight", value.LineHeight);
        }
    }
}
