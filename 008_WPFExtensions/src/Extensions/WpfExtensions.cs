/*
 * Extension that joins the plain text of a sequence of text elements, such as a paragraph's
 * inlines or a table cell's blocks, into one string with no separator; an empty sequence gives an
 * empty string.
 */
using System.Collections.Generic;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using Norlania.BusinessLogic;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace WPFExtensions.Extensions;

public static class WpfExtensions
{
    public static string GetTextElementContents(this IEnumerable<TextElement> source)
    {
        // Each element's text is read through a TextRange over its full content, so all formatting
        // is dropped.
        return source.Select(x => new TextRange(x.ContentStart, x.ContentEnd).Text).Aggregate(string.Empty, (cur, next) => cur + next);
    }
}
