/*
 * Shows a file path shortened to fit the width of its parent. The full path is set through the
 * TrimmedText dependency property. Its change callback, plus the Loaded handler and the
 * width-changing SizeChanged handler, all run ApplyTrimmedText. That method compares summed glyph
 * advance widths with the parent's width minus a 15-unit margin. When the text is too long, it
 * asks shlwapi's PathCompactPathEx for a compacted path and shows the result as the block's only
 * inline.
 */
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using slf4net;

namespace Atlassian.Wpf.Control.PathTrimmingTextBlock
{
    public class PathTrimmingTextBlock : TextBlock, System.ComponentModel.INotifyPropertyChanged
    {
        public const int ParentMargin = 15;
        /// <summary>
        /// A null or empty value returns early in the callback, so whatever text is already shown
        /// stays in place.
        /// </summary>
        public static readonly DependencyProperty TrimmedTextProperty = DependencyProperty.Register("TrimmedText",
        typeof(string), typeof(PathTrimmingTextBlock), new FrameworkPropertyMetadata(string.Empty,
        FrameworkPropertyMetadataOptions.AffectsMeasure |
        FrameworkPropertyMetadataOptions.AffectsArrange |
        FrameworkPropertyMetadataOptions.AffectsParentMeasure |
        FrameworkPropertyMetadataOptions.AffectsParentArrange |
        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault |
        FrameworkPropertyMetadataOptions.AffectsRender,
        TextPropertyChanged, null, true,
        System.Windows.Data.UpdateSourceTrigger.PropertyChanged));

        #region [ Win 32 API ]

        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        private static extern bool PathCompactPathEx([Out] StringBuilder pszOut, string szPath, int cchMax,
            int dwFlags);

        #endregion

        public PathTrimmingTextBlock()
        {
            // The handlers are registered through WeakEventManager rather than with +=, so the
            // event sources hold no strong reference to these delegates.
            WeakEventManager<PathTrimmingTextBlock, SizeChangedEventArgs>.AddHandler(this, nameof(SizeChanged), OnSizeChanged);
            WeakEventManager<PathTrimmingTextBlock, RoutedEventArgs>.AddHandler(this, nameof(Loaded), OnLoaded);
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // This reuses the change callback with the current value as the new value, so the path
            // is fitted again once the parent exists and has a width.
            TextPropertyChanged(this,
                new DependencyPropertyChangedEventArgs(TrimmedTextProperty, string.Empty,
                    GetTrimmedText(this)));
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            // Only width matters for trimming, so height-only changes are ignored.
            if (sizeChangedEventArgs.WidthChanged)
            {
                TextPropertyChanged(this,
                   new DependencyPropertyChangedEventArgs(TrimmedTextProperty, string.Empty,
                       GetTrimmedText(this)));
            }
        }

        #region [ Properties ] 

        public static void SetTrimmedText(DependencyObject textBlock, string value)
        {
            textBlock.SetValue(TrimmedTextProperty, value);
        }

        public static string GetTrimmedText(DependencyObject textBlock)
        {
            return (string)textBlock.GetValue(TrimmedTextProperty);
        }
        #endregion

        private static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBlock textBlock = d as TextBlock;

            if (textBlock == null)
            {
                return;
            }

            string propertyValue = (string)e.NewValue;

            if (string.IsNullOrEmpty(propertyValue))
            {
                return;
            }

            ApplyTrimmedText(textBlock, propertyValue);
        }

        public static void ApplyTrimmedText(TextBlock textBlock, string text)
        {
            // Width comes from the parent (the visual one for a template root), not the block
            // itself. Without a FrameworkElement parent yet, OnLoaded fits the text later.
            FrameworkElement parent = (textBlock.Parent ?? VisualTreeHelper.GetParent(textBlock)) as FrameworkElement;
            if (parent == null)
            {
                return;
            }
            double parentWidth = parent.ActualWidth;
            // Measuring uses the first typeface of the family and ignores the block's weight and
            // style.
            Typeface typeface = textBlock.FontFamily.GetTypefaces().First();
            double fontSize = textBlock.FontSize;
            // The block is cleared so the new run replaces the previous text instead of being
            // added after it.
            if (textBlock.Inlines.Count > 0)
            {
                textBlock.Inlines.Clear();
            }
            textBlock.Inlines.Add(TrimText(text, typeface, fontSize, parentWidth));
        }

        public static string TrimText(string text, Typeface typeFace, double fontSize, double parentalWidth)
        {
            GlyphTypeface glyphTypeface;
            if (!typeFace.TryGetGlyphTypeface(out glyphTypeface))
            {
                // If no glyph metrics are available, the text cannot be measured and is returned
                // untrimmed.
                return text;
            }
            int availableDisplayWidth = GetAvailableDisplayWidth(parentalWidth);
            int countCharacter = 0;
            double textWidth = 0;
            // Characters missing from the glyph map add no width and are not counted. Advance
            // widths are in em units, so multiplying by the font size gives device-independent
            // units. For example, with a parent width of 215, the available width is 200. At size
            // 12, a glyph with an advance of 0.5 is 6 wide, so the 34th glyph reaches 204 and the
            // loop stops with a count of 34.
            for (int i = 0; i < text.Length; i++)
            {
                ushort glyphIndex;
                if (glyphTypeface.CharacterToGlyphMap.TryGetValue(text[i], out glyphIndex))
                {
                    countCharacter++;
                    textWidth += glyphTypeface.AdvanceWidths[glyphIndex] * fontSize;
                }
                if (textWidth > availableDisplayWidth)
                {
                    break;
                }
            }
            // A width exactly equal to the available width is not less than it, so that text still
            // goes on to be shortened.
            if (textWidth < availableDisplayWidth)
            {
                return text;
            }
            // This happens when the available width is 0, because even a total width of 0 is not
            // below it.
            if (countCharacter == 0)
            {
                return string.Empty;
            }
            // cchMax includes the terminating null, which takes the overflowing glyph's place. For
            // example, 20 counted glyphs give 20, so the result is at most the 19 that fit.
            return PathShortener(text, countCharacter);
        }

        private static int GetAvailableDisplayWidth(double parentalWidth)
        {
            // The cast drops the fraction first. A parent width of 215.7 gives 200, and a width of
            // 10 gives -5, which is clamped to 0.
            int width = (int)parentalWidth - ParentMargin;
            if (width >= 0)
            {
                return width;
            }
            return 0;
        }

        private static string PathShortener(string path, int length)
        {
            // The buffer capacity equals cchMax, and passing 0 for dwFlags uses no options.
            StringBuilder shortPath = new StringBuilder(length);
            PathCompactPathEx(shortPath, path, length, 0);
            return shortPath.ToString();
        }
        #region [ UIBinding ]

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
        #endregion
        private static readonly ILogger _logger = LoggerFactory.GetLogger(typeof(PathTrimmingTextBlock));
    }
}
