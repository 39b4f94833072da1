/*
 * Provides shared A4 page helpers and the document-building sequence for reports. A subclass
 * supplies ReadData to load its data and GenerateDocument to fill the _document field, and the
 * Document property calls them in that order.
 */
using System.Windows;
using System.Windows.Documents;
using Norlania.Library.Converters;

namespace IxdeRel.Reports
{
    public abstract class BaseReport
    {
        // in pixels
        protected static readonly double _A4width = UnitConverter.FromCmToPixel( 21 );
        protected static readonly double _A4height = UnitConverter.FromCmToPixel( 29.7 );

        protected FlowDocument _document;
        protected string _title;
        protected bool _dataRead;

        protected abstract void ReadData();

        protected abstract void GenerateDocument();

        public BaseReport()
        {
        }

        public static void SetA4Portrait( FlowDocument doc, double paddingCm = 1 )
        {
            doc.PageWidth = _A4width;
            doc.PageHeight = _A4height;
            doc.PagePadding = new Thickness( UnitConverter.FromCmToPixel( paddingCm ) );
            // The single column spans the page minus left and right padding; with the default 1 cm
            // padding a 21 cm portrait page gets a 19 cm column.
            doc.ColumnWidth = doc.PageWidth - doc.PagePadding.Left - doc.PagePadding.Right;
        }

        public static void SetA4Landscape( FlowDocument doc, double paddingCm = 1 )
        {
            doc.PageWidth = _A4height;
            doc.PageHeight = _A4width;
            doc.PagePadding = new Thickness( UnitConverter.FromCmToPixel( paddingCm ) );
            doc.ColumnWidth = doc.PageWidth - doc.PagePadding.Left - doc.PagePadding.Right;
        }

        public static bool IsA4Portrait( FlowDocument doc )
        {
            // Sizes are compared with a 0.1 pixel tolerance because they are doubles produced by a
            // unit conversion.
            return ( System.Math.Abs( doc.PageWidth - _A4width ) < 0.1 && System.Math.Abs( doc.PageHeight - _A4height ) < 0.1 );
        }

        public static bool IsA4Landscape( FlowDocument doc )
        {
            return ( System.Math.Abs( doc.PageWidth - _A4height ) < 0.1 && System.Math.Abs( doc.PageHeight - _A4width ) < 0.1 );
        }

        public FlowDocument Document
        {
            get
            {
                // Data is read only on the first access, but each access builds a new FlowDocument
                // and reruns GenerateDocument, so generation must work from the stored fields
                // alone.
                if ( !_dataRead )
                {
                    ReadData();
                    _dataRead = true;
                }
                _document = new FlowDocument();
                SetA4Portrait( _document );

                GenerateDocument();

                return _document;
            }
        }

        public string Title { get { return _title; } }
    }
}
