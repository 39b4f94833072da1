/*
 * Sorts invoiced sales amounts into named categories by substring matching, then charts them per
 * year and per quarter: once for all categories together and once for each category. ReadData
 * takes invoiced disbursements from the business layer, followed by the embedded tab-separated
 * lines. It files each amount under a "yyyyMM" month key in the first category whose match strings
 * occur in its description, or in the catch-all category, and pulls _firstMonth back to the
 * earliest month seen. GenerateDocument then reads those monthly sums and the month range to add
 * headings and column charts, so ReadData must have run first. The order of the category list
 * decides which category wins when several match.
 */
using Norlania.BusinessLogic;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Documents;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities.Lists;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
  /// <summary>
  /// Report built on ManagementReportAbstract. Between reading and rendering, it keeps its state in
  /// instance fields: the category buckets with their monthly sums, and the first and last month of
  /// the charted range. Nothing here clears those fields, so sums gathered by ReadData stay in the
  /// instance until the object is discarded.
  /// </summary>
  public class UriosSalesReport : ManagementReportAbstract
  {
    /// <summary>
    /// Six-character month key: four-digit year followed by two-digit month. The width is fixed and
    /// the year comes first, so comparing two keys as strings orders them by time. The first four
    /// characters of a key are always its year, which YearAmount and both graph methods rely on
    /// when they cut or build keys.
    /// </summary>
    private const string _monthFormat = "yyyyMM";

    /// <summary>
    /// One reporting bucket: a display name, the substrings that route a description into it, and
    /// the amount summed for each month key. Every amount read by ReadData ends up in exactly one
    /// of these buckets.
    /// </summary>
    private class SalesCategory
    {
      /// <summary>
      /// Sums one year by key prefix. year.ToString("0000") pads to four digits (year 5 becomes
      /// "0005"), and every month key that starts with those four characters counts. If no key
      /// matches, Sum over the empty sequence returns zero, so years without sales chart as 0
      /// rather than failing. The method scans the whole dictionary on every call, once per
      /// category per year.
      /// </summary>
      public decimal YearAmount(int year) => AmountPerMonth.Where(pair => pair.Key.StartsWith(year.ToString("0000"))).Sum(pair=>pair.Value);      
      /// <summary>
      /// Only used as heading text for this category's charts. Matching goes by the strings in
      /// Contains, so renaming a category without updating its match strings does not change where
      /// amounts land.
      /// </summary>
      public string Name {get;set;}
      /// <summary>
      /// Match strings. A description belongs here if it contains any of them as a substring.
      /// string.Contains compares ordinally, so case and accents must match exactly. The catch-all
      /// category leaves this list empty, so Any never matches it during the search.
      /// </summary>
      public List<string> Contains {get;} = new List<string>();
      /// <summary>
      /// Running totals keyed by "yyyyMM". A month gets a key only when an amount was filed for it,
      /// so the graph code checks ContainsKey before indexing, and YearAmount scans by prefix
      /// instead of looking up each month.
      /// </summary>
      public Dictionary<string, decimal> AmountPerMonth {get;} = new Dictionary<string, decimal>();
    }

    /// <summary>
    /// All buckets in matching order. The catch-all bucket is appended last so the overall totals
    /// include it, while its empty match list keeps FirstOrDefault from ever choosing it.
    /// </summary>
    List<SalesCategory> _salesCategories = new List<SalesCategory>();

    // For disbursements which don't contain any of the specified items, for example 'Urios setting', 'consult', 'datamigratie'
    SalesCategory _otherCategory = new SalesCategory { Name = "Overig" };

    /// <summary>
    /// Earliest month key seen. It starts at the current month, and ReadData only ever moves it
    /// earlier. With no data at all, the charts therefore cover only the current year.
    /// </summary>
    string _firstMonth = DateTime.Today.ToString(_monthFormat);
    /// <summary>
    /// End of the charted range. Nothing after construction assigns it, so the year loops always
    /// stop at the current year, and amounts filed under later years are not drawn.
    /// </summary>
    string _lastMonth = DateTime.Today.ToString(_monthFormat);

    /// <summary>
    /// Sets the title and registers the categories. Registration order matters: ReadData takes the
    /// first category with a matching string. A description that contains the name of one category
    /// and also the name of a later one is counted only under the earlier one. Adding a category
    /// whose name is a substring of another's, before that other, would pull amounts away from it.
    /// </summary>
    public UriosSalesReport()
    {
      // Title text held in the base class field. The document heading in GenerateDocument is a
      // separate literal.
      _title = "Omzet: Urios";

      // Each call creates a category whose only match string is its own name, adds it to the list
      // and returns it. A description must contain that exact name, with the same case, to land
      // here.
      AddSimpleSalesCategory("Urios Plus");
      AddSimpleSalesCategory("Urios Standaard");
      AddSimpleSalesCategory("Module Documentenbeheer");
      AddSimpleSalesCategory("Module Elektronisch factureren");
      // The chained Contains.Add gives this category a second spelling. The category then holds
      // two strings, and Any matches a description containing either one, so both wordings sum
      // into the same bucket.
      AddSimpleSalesCategory("Module Export naar boekhouding").Contains.Add("Module Export boekhouding");
      // The alias here routes a description with a different module wording into this category, so
      // both are charted under one heading.
      AddSimpleSalesCategory("Module Gebruikersrechten").Contains.Add("Module Gegevensafscherming");
      // Alias for a second spelling of the same name, so descriptions written either way count
      // under one category.
      AddSimpleSalesCategory("Module Managementrapporten").Contains.Add("Module Managmentrapporten");
      // Alias that matches the wording with the word spelled out in place of the ampersand.
      AddSimpleSalesCategory("Module Termijnen & Agenda").Contains.Add("Module Termijnen en Agenda");
      AddSimpleSalesCategory("Module Abonnementen");
      AddSimpleSalesCategory("Module Derdengeldadministratie");
      AddSimpleSalesCategory("Urios Cloud Database");
      AddSimpleSalesCategory("Urios Cloud Drive");
      // Matching is case-sensitive, so the lowercase hyphenated wording only matches through its
      // own alias string.
      AddSimpleSalesCategory("Web App").Contains.Add("web-app");
      AddSimpleSalesCategory("Huisstijl");     
      // Alias so descriptions using the second word land in the same category. Because categories
      // are searched in order, these must not also match an earlier category.
      AddSimpleSalesCategory("Datamigratie").Contains.Add("Dataconversie");     
      AddSimpleSalesCategory("Workshop");

      // The catch-all is added last, after all named categories. It must stay in the list for the
      // totals and must keep an empty match list so the search never picks it.
      _salesCategories.Add(_otherCategory);             
    }

    /// <summary>
    /// Visibility depends only on the parsed command-line arguments. The licensedName parameter is
    /// ignored, so the same answer is given for every customer.
    /// </summary>
    public override bool VisibleForThisCustomer(string licensedName) =>GlobalVariables.Instance.CommandLineArguments.Reports.Contains("Urios");    

    /// <summary>
    /// Creates a category matched by its own name and appends it in call order. It returns the
    /// category so the constructor can chain extra match strings onto it.
    /// </summary>
    private SalesCategory AddSimpleSalesCategory(string name)
    {
      var category = new SalesCategory { Name = name };
      category.Contains.Add(name);
      _salesCategories.Add(category);
      return category;
    }

    /// <summary>
    /// Adds the document title, the two overall charts, then a per-year and a per-quarter chart for
    /// each category in list order, ending with the catch-all. With the categories registered in
    /// the constructor, that gives 2 + 2 × the category count charts. The sums it draws come from
    /// ReadData.
    /// </summary>
    protected override void GenerateDocument()
    {      
      _document.Blocks.Add(ReportParagraphs.DocumentTitle("Urios omzet"));
      // A call without a category draws totals over all categories.
      AddPerYearGraph();      
      AddPerQuarterGraph();

      // Iterates in registration order, so the charts appear in the same order as the constructor
      // lists the categories.
      foreach (var category in _salesCategories)
      {
        AddPerYearGraph(category);
        AddPerQuarterGraph(category);
      }
    }

    /// <summary>
    /// A null category means totals across every bucket. It builds a single series with one point
    /// per year, from the year of _firstMonth to the year of _lastMonth inclusive.
    /// </summary>
    private void AddPerYearGraph(SalesCategory category = null)
    {
      // Uses the category name as the heading, or the totals label when no category is given. The
      // per-year suffix is appended next.
      var title = category?.Name ?? "Totaal";
      title += " per jaar";
      _document.Blocks.Add(ReportParagraphs.H1(title));

      // Year and amount pairs that become the single series' items, in ascending year order.
      var pairs = new List<KeyValuePair<int, decimal>>();
      // The first four characters of a month key are its year, so Substring(0, 4) followed by
      // int.Parse gives the year as a number.
      var firstYear = int.Parse(_firstMonth.Substring(0, 4));
      var lastYear = int.Parse(_lastMonth.Substring(0, 4));

      // Inclusive range. When both months fall in the same year there is exactly one point. Years
      // without any amount still get a point of 0, so the column axis has no gaps.
      for (int year = firstYear; year <= lastYear; year++)
      {
        // The total adds YearAmount over all categories, including the catch-all. ReadData files
        // every amount in exactly one category, so the total equals the sum of all amounts read
        // for that year, with nothing counted twice.
        var sum = category == null ? _salesCategories.Sum(c => c.YearAmount(year)) : category.YearAmount(year);
        pairs.Add(new KeyValuePair<int, decimal>(year, sum));
      }

      // The bindings make each KeyValuePair's Key (the year) the independent value and its Value
      // (the amount) the dependent value.
      var series = new[]
      {
        new SeriesDefinition
        {
          // The series title is the same fixed label on every chart this method draws, including
          // the per-category ones. Only the heading above the chart names the category.
          Title = "Totaal",          
          IndependentValueBinding = new System.Windows.Data.Binding("Key"),
          DependentValueBinding = new System.Windows.Data.Binding("Value"),
          ItemsSource = pairs
        }
      };

      // BlockUIContainer lets a WPF control sit among the FlowDocument's blocks.
      // CreateGroupedColumnChart comes from the base class.
      _document.Blocks.Add(new BlockUIContainer(CreateGroupedColumnChart(series)));
    }

    /// <summary>
    /// Builds one series per year, each with four points keyed 1 to 4 for the quarters. A null
    /// category again means totals over every bucket.
    /// </summary>
    private void AddPerQuarterGraph(SalesCategory category = null)
    {
      // Heading for this chart: the category name or the totals label, followed by the per-quarter
      // suffix.
      var title = category?.Name ?? "Totaal";
      title += " per kwartaal";
      _document.Blocks.Add(ReportParagraphs.H1(title));

      // One entry per year is added below. The list becomes the chart's series array.
      var series = new List<SeriesDefinition>();

      // Same year range as the per-year chart, taken from the first four characters of each month
      // key.
      var firstYear = int.Parse(_firstMonth.Substring(0, 4));
      var lastYear = int.Parse(_lastMonth.Substring(0, 4));

      // Each pass adds one series holding that year's four quarter sums.
      for (int year = firstYear; year <= lastYear; year++)
      {
        // The series title is the year itself, so each year is told apart by its title. The items
        // are filled in just below.
        series.Add(new SeriesDefinition
        {
          Title = year,
          IndependentValueBinding = new System.Windows.Data.Binding("Key"),
          DependentValueBinding = new System.Windows.Data.Binding("Value"),
          ItemsSource = new List<KeyValuePair<int, decimal>>()
        });

        // Reads back the list just assigned as ItemsSource. The cast always holds because the
        // series was created with exactly that list type on the line above.
        var pairs = (List<KeyValuePair<int, decimal>>) series.Last().ItemsSource;
        
        // Quarters 1 to 4 are always added, even for quarters after the current month, which then
        // show 0.
        for (int quarter = 1; quarter <= 4; quarter++)
        {          
          // Reset for each quarter, so sums never carry over from one quarter into the next.
          decimal sum = default;
          // First month of the quarter: (quarter - 1) * 3 + 1 gives 1, 4, 7 and 10. For quarter 3,
          // (3 - 1) * 3 + 1 = 7, and the inner loop then covers months 7, 8 and 9.
          int firstMonth = (quarter - 1) * 3 + 1;
          for (int month = firstMonth; month <= firstMonth + 2; month++)
          {
            // Rebuilds a key in the same shape as the month format: year padded to four digits,
            // month padded to two. Month 7 becomes "07", so the key matches what ReadData stored.
            var monthKey = year.ToString("0000") + month.ToString("00");

            // A null category sums over all buckets. Otherwise only the given bucket is read.
            if (category == null)
            {
              // Each category contributes its amount for the month, or zero when it has no key for
              // that month. Because every amount sits in exactly one bucket, the quarter total
              // equals all amounts filed for those three months.
              sum += _salesCategories.Select(c => c.AmountPerMonth.ContainsKey(monthKey) ? c.AmountPerMonth[monthKey] : decimal.Zero).Sum();
            }
            else
            {
              // The ContainsKey guard is needed because the dictionary indexer throws
              // KeyNotFoundException for months with no amounts.
              sum += category.AmountPerMonth.ContainsKey(monthKey) ? category.AmountPerMonth[monthKey] : decimal.Zero;
            }
          }

          // The quarter number is the Key, so the independent axis shows 1 to 4 for every year's
          // series.
          pairs.Add(new KeyValuePair<int, decimal>(quarter, sum));
        }
      }

      // Every year's series is passed to CreateGroupedColumnChart at once as an array.
      _document.Blocks.Add(new BlockUIContainer(CreateGroupedColumnChart(series.ToArray())));
    }

    /// <summary>
    /// Fills the category buckets from two sources in turn, first the invoiced disbursements and
    /// then the embedded lines. Both use the same matching rule, and both move _firstMonth back.
    /// </summary>
    protected override void ReadData()
    {
      var invoicedDisbursements = new InvoicedDisbursementList();
      // ReadAll fills the list before the loop iterates it.
      invoicedDisbursements.ReadAll();

      foreach (var disbursement in invoicedDisbursements)
      {
        // Picks the first category, in list order, that has any match string contained in the
        // description. When none matches, FirstOrDefault returns null, and the catch-all never
        // matches because its match list is empty.
        var category = _salesCategories.FirstOrDefault(c=>c.Contains.Any(s => disbursement.Description.Contains(s)));

        if (category == null)
        {
          // Unmatched descriptions go to the catch-all, so every amount lands in some bucket and
          // counts toward the totals.
          category = _otherCategory;
        }

        // Reduces the disbursement date to its month key. All days of a month share one key, which
        // is the granularity the charts use.
        var monthDate = disbursement.Date.ToString(_monthFormat);              

        // Fixed-width digit keys compare as strings in time order, so a negative result means the
        // month lies before the current start of the range.
        if (monthDate.CompareTo(_firstMonth) < 0)
        {
          // Widens the range backwards. The charts' first year comes from this field.
          _firstMonth = monthDate;
        }

        // Files the invoiced amount under this month's key in the chosen bucket.
        category.AmountPerMonth.AddToSum(monthDate, disbursement.AmountInvoiced);
      }

      // The embedded lines are read after the database rows and go into the same buckets, so a
      // category's monthly sum mixes both sources.
      foreach (var line in HistoryLines())
      {
        // Splits each line on tabs. Field 0 is the month key, field 1 the description and field 2
        // the amount. A line with fewer than three fields throws IndexOutOfRangeException, and any
        // fields past the third are ignored.
        var fields = line.Split('\t');

        // Used as the month key exactly as written, without validation. It must be in "yyyyMM"
        // form for the year prefix and quarter keys to find it.
        var monthString = fields[0];
        // Matched with the same ordinal substring rule as the disbursement descriptions.
        var description = fields[1];
        // The amounts use a comma as decimal separator, for example "96,25". This parse reads the
        // comma as the decimal point regardless of the current culture.
        var amount = decimal.Parse(fields[2], NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, new NumberFormatInfo { NumberDecimalSeparator = "," });

        // Same first-match search in list order as for invoiced disbursements. Aliases added in
        // the constructor apply here too.
        var category = _salesCategories.FirstOrDefault(c => c.Contains.Any(s => description.Contains(s)));

        // No category matched, so the amount falls to the catch-all.
        if (category == null)
        {
          // The catch-all keeps unmatched embedded amounts in the totals.
          category = _otherCategory;
        }

        // The embedded keys can lie well before the first invoiced month, so this check usually
        // moves _firstMonth back to the earliest embedded month.
        if (monthString.CompareTo(_firstMonth) < 0)
        {
          // The new start of the range, which sets the first year of every chart.
          _firstMonth = monthString;
        }

        // Negative amounts lower the month's sum for their category, so a credit filed under the
        // same wording offsets an earlier charge.
        category.AmountPerMonth.AddToSum(monthString, amount);
      }
    }

    /// <summary>
    /// Returns the embedded lines of both blocks as one list. The later year is added before the
    /// earlier one, which does not change any result: the sums are plain additions, and _firstMonth
    /// keeps the minimum whatever order the lines come in.
    /// </summary>
    private IEnumerable<string> HistoryLines()
    {
      // A fresh list on each call, so calling it twice gives two separate copies of the lines.
      var lines = new List<string>();
      // RemoveEmptyEntries drops blank lines, so an empty line never reaches the split, where its
      // missing description and amount fields would throw.
      lines.AddRange(Year2017().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
      // Same split rule for the second block. Its lines are appended after the first block's.
      lines.AddRange(Year2016().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
      // Returned as IEnumerable, so ReadData only iterates it.
      return lines;
    }

    /// <summary>
    /// Embedded lines in the format ReadData parses. Each line holds a six-digit month key, a tab,
    /// a free-text description, a tab, and an amount written with a comma as decimal separator and
    /// an optional leading minus sign. The tabs must stay literal tab characters, and the amount
    /// must not have spaces or thousands separators, because the parse only allows a sign and a
    /// decimal point.
    /// </summary>
    private string Year2017() => @"201701	Urios Standaard à € 21,- p.m.	252
201701	Module Termijnen en Agenda	33
201701	Datamiogratie vanuit Legal Eagle	295
201701	Eenmalige korting	-95
201701	Urios Plus à € 32,- p.m.	1536
201701	Urios Cloud Database	60
201701	Datamigratie vanuit Legal Eagle naar Urios	295
201701	Urios Standaard à € 21,- p.m.	84
201701	Module Elektronisch factureren	11
201701	Module Export boekhouding	11
201701	Module Managementrapporten	55
201701	Module Elektronisch factureren	96,25
201701	Proefconversie uitgevoerd op 18 december 2016 tegen 50%	147,5
201701	Conversie uitgevoerd op 2 januari 2017	295
201701	Urios Standaard à € 21,- p.m.	504
201701	Urios Cloud Database	60
201701	Urios Cloud Database	15
201701	Urios Cloud Drive 10 GB per maand	70,2
201701	Urios Cloud Drive 100 GB per maand	-102
201701	Huisstijlsevice	50
201701	Urios Standaard à € 21,- p.m.	-252
201701	Module Elektronisch factureren	-33
201701	Module Termijnen en Agenda	-33
201701	Urios Cloud Database	-60
201701	Urios Standaard à € 21,- p.m.	252
201701	Module Elektronisch factureren	33
201701	Urios Cloud Database	60
201701	Urios Standaard à € 21,- p.m.	252
201701	Module Documentenbeheer	33
201701	Urios Standaard à € 21,- p.m.	504
201701	Module Elektronisch factureren	66
201701	Urios Standaard à € 21,- p.m.	252
201701	Urios Plus à € 32,- p.m.	384
201701	Urios Standaard à € 21,- p.m.	4788
201701	Module Gegevensafscherming	627
201701	Module Elektronisch factureren	627
201701	Urios Plus à € 32,- p.m.	384
201701	Urios Standaard à € 21,- p.m.	1260
201701	Module Gegevensafscherming	165
201701	Module Managementrapporten	165
201701	Urios Plus à € 32,- p.m.	-1536
201701	Urios Plus à € 32,- p.m.	1152
201701	Urios Standaard à € 21,- p.m.	252
201701	Urios Plus à € 32,- p.m.	768
201701	Urios Standaard à € 21,- p.m.	252
201701	Urios Standaard à € 21,- p.m.	252
201701	Urios Plus à € 32,- p.m.	384
201701	Urios Cloud Database	60
201701	Urios Standaard à € 21,- p.m.	504
201701	Urios Plus à € 32,- p.m.	768
201701	Urios Plus à € 32,- p.m.	-768
201701	Urios Plus à € 32,- p.m.	768
201701	Urios Plus à € 32,- p.m.	288
201701	Urios Cloud Database	45
201701	Urios Standaard à € 21,- p.m.	-3024
201701	Urios Plus à € 32,- p.m.	192
201701	Module Managementrapporten	66
201701	Consult op locatie	295
201701	Urios Cloud Database à € 5,- p.m.	40
201701	Urios Cloud Drive documentenopslag 10 GB à € 5,85 p.m.	46,8
201701	Urios Standaard à € 21,- p.m.	3024
201702	Module Export boekhouding	121
201702	Urios Plus à € 32,- p.m.	384
201702	Datamigratie Fidura naar Urios - 20%	59
201702	Huisstijlservice - 20%	10
201702	Urios Standaard à € 21,- p.m.	252
201702	Datamigratie Fidura naar Urios - 20%	59
201702	Huisstijlservice - 20%	10
201702	Module Documentenbeheer	33
201702	Urios Standaard à € 21,- p.m.	252
201702	Module Documentenbeheer	33
201702	Datamigratie Fidura naar Urios - 20%	59
201702	Huisstijlservice - 20%	10
201702	Urios Standaard à € 21,- p.m.	252
201702	Module Documentenbeheer	33
201702	Module Export boekhouding	33
201702	Datamigratie Fidura naar Urios - 20%	59
201702	Huisstijlservice - 20%	10
201702	Urios Standaard à € 21,- p.m.	252
201702	Module Documentenbeheer	33
201702	Datamigratie Fidura naar Urios - 20%	59
201702	Huisstijlservice - 20%	10
201702	Module Documentenbeheer	-33
201702	Urios Standaard à € 21,- p.m.	-252
201702	Datamigratie Fidura naar Urios	-59
201702	Huisstijlservice	-10
201702	Urios Standaard à € 21,- p.m.	252
201702	Module Documentenbeheer	33
201702	Datamigratie Fidura naar Urios - 20%	59
201702	Huisstijlservice - 20%	10
201702	Urios Plus à € 32,- p.m.	-384
201702	Urios Cloud Database	-60
201702	Urios Standaard à € 21,- p.m.	756
201702	Module Elektronisch factureren	99
201702	Module Export boekhouding	99
201702	Urios Cloud Database	60
201702	Urios Plus à € 32,- p.m.	1152
201702	Urios Plus à € 32,- p.m.	384
201702	Urios Standaard à € 21,- p.m.	504
201702	Module Documentenbeheer	66
201702	Module Managementrapporten	66
201702	Module Export boekhouding	66
201702	Urios Standaard à € 21,- p.m.	420
201702	Module Export boekhouding	55
201702	Module Gegevensafscherming	55
201702	Urios Standaard à € 21,- p.m.	252
201702	Module Documentenbeheer	33
201702	Module Export boekhouding	33
201702	Module Gegevensafscherming	33
201702	Urios Plus à € 32,- p.m.	384
201702	Urios Cloud Database	60
201702	Urios Standaard à € 21,- p.m.	252
201702	Urios Standaard à € 21,- p.m.	504
201702	Urios Plus à € 32,- p.m.	384
201702	Urios Standaard à € 21,- p.m.	756
201702	Module Elektronisch factureren	99
201702	Module Documentenbeheer	99
201702	Urios Plus à € 32,- p.m.	1152
201702	Urios Plus à € 32,- p.m.	384
201702	Urios Standaard à € 21,- p.m.	252
201702	Urios Standaard à € 21,- p.m.	252
201702	Urios Plus à € 32,- p.m.	384
201702	Urios Cloud Database	60
201702	Urios Plus à € 32,- p.m.	384
201702	Urios Cloud Database	60
201702	Urios Standaard à € 21,- p.m.	756
201702	Module Export boekhouding	99
201702	Urios Plus à € 32,- p.m.	384
201702	Urios Standaard à € 21,- p.m.	252
201702	Urios Plus à € 32,- p.m.	768
201702	Urios Standaard à € 21,- p.m.	252
201702	Module Documentenbeheer	33
201702	Module Elektronisch factureren	33
201702	Urios Standaard à € 21,- p.m.	1008
201702	Module Export boekhouding	132
201702	Urios Plus à € 32,- p.m.	1536
201702	Urios Standaard à € 21,- p.m.	-1008
201702	Module Export boekhouding	-132
201702	Urios Standaard à € 21,- p.m.	756
201702	Module Export boekhouding	99
201702	Urios Standaard à € 21,- p.m.	1512
201702	Module Export boekhouding	198
201702	Module Documentenbeheer	198
201702	Samenvoegen databases	195
201702	20170012 Vermeulen	-261,25
201702	20170037 Bakker-Smit	-384
201702	20170040 Mulder-Visser	-285
201702	20170041 Bosman	-318
201702	20170042 Visser-Brouwer	-285
201702	20170045 Hendriks	-285
201702	Urios Plus à € 32,- p.m.	1536
201702	Urios Cloud Database	60
201702	Urios Workshop op locatie	295
201702	Datamigratie	95
201702	Module Managementrapporten	198
201702	Urios Cloud Database	20
201703	Urios Standaard à € 21,- p.m.	147
201703	Module Elektronisch factureren	19,25
201703	Module Documentenbeheer	19,25
201703	Urios Cloud Database	50
201703	Urios Cloud Drive 10GB	64,35
201703	Instelkosten voor Cloud Drive	50
201703	Urios Standaard à € 21,- p.m.	63
201703	Urios Standaard à € 21,- p.m.	-504
201703	Urios Standaard à € 21,- p.m.	189
201703	Urios Cloud Database 	15
201703	Module Export boekhouding	33
201703	Urios Standaard à € 21,- p.m.	252
201703	Module Export boekhouding	33
201703	Urios Cloud Database	60
201703	Urios Standaard à € 21,- p.m.	252
201703	Urios Cloud Database	60
201703	Urios Standaard à € 21,- p.m.	504
201703	Module Elektronisch factureren	66
201703	Module Export boekhouding	66
201703	Urios Standaard à € 21,- p.m.	-252
201703	Module Export boekhouding	-33
201703	Urios Cloud Database	-60
201703	Urios Standaard à € 21,- p.m.	252
201703	Urios Cloud Database	60
201703	Urios Plus à € 32,- p.m.	768
201703	Urios Cloud Database	60
201703	Urios Standaard à € 21,- p.m.	252
201703	Urios Plus à € 32,- p.m.	2304
201703	Urios Plus à € 32,- p.m.	384
201703	Urios Standaard à € 21,- p.m.	252
201703	Urios Cloud Database	60
201703	Urios Standaard à € 21,- p.m.	756
201703	Urios Standaard à € 21,- p.m.	252
201703	Urios Standaard à € 21,- p.m.	1512
201703	Urios Standaard à € 21,- p.m.	252
201703	Urios Cloud Database	60
201703	Urios Standaard à € 21,- p.m.	252
201703	Urios Cloud Database	60
201703	Urios Standaard à € 21,- p.m.	252
201703	Urios Standaard à € 21,- p.m.	1260
201703	Module Export boekhouding	165
201703	Module Managementrapporten	165
201703	Urios Standaard à € 21,- p.m.	693
201703	Module Export boekhouding	90,75
201703	Module Elektronisch factureren	90,75
201703	Urios Standaard à € 21,- p.m.	84
201703	Urios Cloud Database	20
201703	Urios Standaard à € 21,- p.m.	-693
201703	Module Export boekhouding	-90,75
201703	Module Elektronisch factureren	-90,75
201703	Urios Standaard à € 21,- p.m.	462
201703	Module Elektronisch factureren	60,5
201703	Module Export boekhouding	60,5
201703	Urios Standaard à € 22,50 p.m.	270
201703	Urios Cloud Database	60
201703	Urios Plus à € 34,50 p.m.	414
201703	Urios Cloud Database	60
201703	Urios Standaard à € 21,- p.m.	252
201703	Urios Cloud Database	60
201703	Urios Standaard à € 22,50 p.m.	270
201703	Module Export boekhouding	36
201703	Module Documentenbeheer	36
201703	Module Termijnen en Agenda	36
201704	Urios Standaard à € 21,- p.m.	1155
201704	Module Export boekhouding	151,25
201704	Module Gegevensafscherming	151,25
201704	Hosting van diverse domeinnamen	38,87
201704	Urios Standaard à € 21,- p.m.	231
201704	Module Export boekhouding	30,25
201704	Module Elektronisch factureren	30,25
201704	Urios Standaard à € 21,- p.m.	252
201704	Urios Cloud Database	60
201704	Urios Plus à € 32,- p.m.	384
201704	Urios Standaard à € 21,- p.m.	756
201704	Module Managementrapporten	99
201704	Module Documentenbeheer	99
201704	Module Export boekhouding	99
201704	Urios Cloud Database	60
201704	Urios Standaard à € 21,- p.m.	504
201704	Module Documentenbeheer	66
201704	Urios Cloud Database	60
201704	Urios Standaard à € 21,- p.m.	1260
201704	Module Export boekhouding	165
201704	Module Managementrapporten	165
201704	Module Elektronisch factureren	165
201704	Urios Cloud Database	60
201704	Urios Plus à € 32,- p.m.	384
201704	Urios Cloud Database	60
201704	Urios Plus à € 32,- p.m.	384
201704	Urios Plus à € 32,- p.m.	384
201704	Urios Cloud Database	60
201704	Urios Standaard à € 21,- p.m.	252
201704	Urios Cloud Database	60
201704	Urios Standaard à € 21,- p.m.	504
201704	Module Termijnen en Agenda	66
201704	Module Documentenbeheer	66
201704	Urios Cloud Database	60
201704	Urios Standaard à € 21,- p.m.	252
201704	Urios Cloud Drive 10GB	58,5
201704	Instelkosten Cloud Drive voor vier werkplekken	95
201704	Urios Standaard à € 21,- p.m.	-756
201704	Module Managementrapporten	-99
201704	Module Documentenbeheer	-99
201704	Module Export boekhouding	-99
201704	Urios Cloud Database	-60
201704	Urios Standaard à € 21,- p.m.	756
201704	Module Managementrapporten	99
201704	Module Export boekhouding	99
201704	Urios Cloud Database	60
201704	Urios Plus à € 32,- p.m.	320
201704	Dataconversie	590
201704	Urios Cloud Database | Zandberg Juristen	35
201705	Urios Standaard à € 21,- p.m.	-252
201705	Urios Plus à € 32,- p.m.	-384
201705	Urios Standaard à € 21,- p.m.	-252
201705	Urios Cloud Database	-60
201705	Urios Standaard à € 21,- p.m.	504
201705	Urios Standaard à € 21,- p.m.	252
201705	Urios Plus à € 32,- p.m.	768
201705	Urios Standaard à € 21,- p.m.	252
201705	Module Documentenbeheer	33
201705	Module Termijnen en Agenda	33
201705	Urios Standaard à € 21,- p.m.	252
201705	Module Documentenbeheer	33
201705	Urios Plus à € 32,- p.m.	384
201705	Urios Cloud Database	60
201705	Urios Standaard à € 21,- p.m.	1260
201705	Module Documentenbeheer	165
201705	Module Elektronisch factureren	165
201705	Urios Plus à € 32,- p.m.	384
201705	Urios Cloud Database	60
201705	Urios Plus à € 32,- p.m.	384
201705	Urios Plus à € 32,- p.m.	384
201705	Urios Standaard à € 21,- p.m.	1008
201705	Module Elektronisch factureren	132
201705	Urios Standaard à € 21,- p.m.	1512
201705	Module Termijnen en Agenda	198
201705	Module Documentenbeheer	198
201705	Module Managementrapporten	198
201705	Urios Plus à € 32,- p.m.	384
201705	Urios Cloud Database	60
201705	Module Documentenbeheer	19,25
201705	Urios Plus à € 32,- p.m.	864
201705	Urios Plus à € 32,- p.m.	-384
201705	Urios Cloud Database	-60
201706	Urios Plus à € 32,- p.m.	384
201706	Urios Cloud Database à € 5,- p.m.	60
201706	Urios Cloud Drive à € 5,85 p.m.	70,2
201706	Dataconversie vanuit LegalEagle	295
201706	Instellen Urios Cloud Drive	60
201706	Urios Standaard à € 21,- p.m.	126
201706	Urios Cloud Database	30
201706	Urios Plus à € 32,- p.m.	4992
201706	Urios Standaard à € 21,- p.m.	2016
201706	Urios Standaard à € 21,- p.m.	252
201706	Urios Standaard à € 21,- p.m.	252
201706	Module Elektronisch factureren	33
201706	Module Export boekhouding	33
201706	Urios Plus à € 32,- p.m.	1152
201706	Urios Cloud Database	120
201706	Datamigratie	95
201706	Urios Standaard à € 22,50 p.m.	270
201706	Module Documentenbeheer	36
201706	Urios Cloud Database	60
201706	Huisstijlservice	50
201706	Urios Standaard à € 22,50 p.m.	270
201706	Urios Cloud Database	60
201707	Urios Standaard à € 21,- p.m.	147
201707	Module Managementrapporten	19,25
201707	Module Gegevensafscherming	19,25
201707	Urios Cloud Database	40
201707	Urios Standaard à € 21,- p.m.	1260
201707	Module Elektronisch factureren	165
201707	Urios Standaard à € 21,- p.m.	252
201707	Urios Cloud Database	60
201707	Urios Plus à € 32,- p.m.	2304
201707	Urios Standaard à € 21,- p.m.	756
201707	Module Managementrapporten	99
201707	Module Elektronisch factureren	99
201707	Urios Cloud Database	60
201707	Urios Plus à € 32,- p.m.	384
201707	Urios Cloud Database	60
201707	Module Managementrapporten	33
201707	Urios Standaard à € 21,- p.m.	252
201707	Module Elektronisch factureren	33
201707	Urios Cloud Database	60
201707	Urios Cloud Database voor Anna Kuipers voor de maanden juni en juli 2017	10
201707	Urios Standaard à € 21,- p.m.	252
201707	Module Documentenbeheer	33
201707	Urios Cloud Database	60
201707	Urios Standaard à € 21,- p.m.	252
201707	Module Managementrapporten	33
201707	Urios Cloud Database	60
201707	Urios Standaard à € 21,- p.m.	252
201707	Urios Cloud Database	60
201707	Urios Standaard à € 21,- p.m.	252
201707	Module Managementrapporten	33
201707	Module Export boekhouding	33
201707	Urios Cloud Database	60
201707	Urios Standaard à € 21,- p.m.	252
201707	Urios Standaard à € 21,- p.m.	252
201707	Urios Standaard à € 21,- p.m.	252
201707	Urios Plus à € 32,- p.m.	384
201707	Urios Plus à € 32,- p.m.	384
201707	Urios Standaard à € 21,- p.m.	1008
201707	Module Elektronisch factureren	132
201707	Urios Standaard à € 22,50 p.m.	180
201707	Module Export boekhouding	24
201707	Module Documentenbeheer	24
201707	Module Termijnen en Agenda	24
201707	Urios Cloud Database	40
201707	Urios Cloud Drive	46,8
201707	Installatiekosten Urios Cloud Drive	60
201707	Urios Standaard à € 21,- p.m.	-180
201707	Module Export boekhouding	-24
201707	Module Documentenbeheer	-24
201707	Module Termijnen en Agenda	-24
201707	Urios Cloud Database	-40
201707	Urios Cloud Drive	-46,8
201707	Installatiekosten Urios Cloud Drive	-60
201707	Urios Cloud Database	40
201707	Urios Cloud Drive	46,8
201707	Installatiekosten Urios Cloud Drive	60
201708	Urios Standaard à € 21,- p.m.	252
201708	Urios Cloud Database	60
201708	Urios Standaard à € 21,- p.m.	-252
201708	Urios Cloud Database	-60
201708	Urios Standaard à € 21,- p.m.	252
201708	Urios Cloud Database	60
201708	Urios Cloud Drive 10 GB	5,85
201708	Urios Cloud Drive 100 GB	59,5
201708	Configureren en instellen 1ste pc	60
201708	Installatie 2de - 6de pc	100
201708	Urios Standaard à € 21,- p.m.	252
201708	Module Managementrapporten	33
201708	Urios Plus à € 32,- p.m.	384
201708	Urios Cloud Database	60
201708	Urios Standaard à € 21,- p.m.	252
201708	Module Elektronisch factureren	33
201708	Urios Plus à € 32,- p.m.	384
201708	Urios Standaard à € 21,- p.m.	504
201708	Module Elektronisch factureren	66
201708	Urios Standaard à € 21,- p.m.	252
201708	Module Elektronisch factureren	33
201708	Module Documentenbeheer	33
201708	Module Gegevensafscherming	33
201708	Urios Standaard à € 21,- p.m.	252
201708	Urios Cloud Database	60
201708	Urios Plus à € 32,- p.m.	768
201708	Urios Standaard à € 21,- p.m.	252
201708	Module Elektronisch factureren	33
201708	Module Export boekhouding	33
201708	Module Managementrapporten	33
201708	Urios Standaard à € 21,- p.m.	504
201708	Module Elektronisch factureren	66
201708	Module Export boekhouding	66
201708	Module Managementrapporten	66
201708	Urios Plus à € 34,50 p.m.	414
201708	Urios Cloud Database	60
201708	Urios Cloud Drive 	70,2
201708	Urios installatie en instuctie op locatie - heeft plaats gevonden op woensdag 23 augustus 2017	295
201708	Urios Plus à € 32,- p.m.	256
201708	Urios Standaard à € 21,- p.m.	-168
201708	Urios Plus à € 34,50 p.m.	34,5
201709	Urios Standaard à € 22,50 p.m.	270
201709	Urios Cloud Database	60
201709	Module Elektronisch factureren	41,25
201709	Module Export boekhouding	-44
201709	Module Export boekhouding	44
201709	Module Export boekhouding	22
201709	Module Export boekhouding	-22
201709	Module Export boekhouding	-22
201709	Urios Cloud Database	15
201709	Urios Plus à € 32,- p.m.	384
201709	Urios Cloud Database	60
201709	Urios Plus à € 32,- p.m.	384
201709	Urios Standaard à € 21,- p.m.	756
201709	Module Documentenbeheer	99
201709	Urios Plus à € 32,- p.m.	384
201709	Urios Plus à € 32,- p.m.	1920
201709	Urios Cloud Database	60
201709	Urios Cloud Drive	70,2
201709	Urios Standaard à € 21,- p.m.	252
201709	Urios Standaard à € 21,- p.m.	252
201709	Urios Standaard à € 21,- p.m.	252
201709	Module Documentenbeheer	33
201709	Urios Standaard à € 21,- p.m.	1008
201709	Module Elektronisch factureren	132
201709	Urios Plus à € 32,- p.m.	768
201709	Urios Standaard à € 21,- p.m.	504
201709	Module Documentenbeheer	66
201709	Module Elektronisch factureren	66
201709	Module Export boekhouding	66
201709	Urios Cloud Database	60
201709	Urios Standaard à € 21,- p.m.	252
201709	Module Documentenbeheer	33
201709	Urios Cloud Database	60
201709	Urios Standaard à € 21,- p.m.	-1008
201709	Module Elektronisch factureren	-132
201709	Urios Standaard à € 21,- p.m.	756
201709	Module Elektronisch factureren	99
201709	Urios Standaard à € 21,- p.m.	420
201709	Module Gegevensafscherming	55
201709	Module Export boekhouding	55
201709	Urios Standaard à € 22,50 p.m.	270
201709	Voeding: be quiet! 700W	112,9
201709	Harde schijf: HGST 1TB	59,9
201709	Geheugen: 8GB DragonRAM	69,9
201709	Processor: AMD FX-8350 AM3+	139
201709	Microsoft Windows 10 Home	99
201709	Moederbord: Asus M5A97 LE R2.0	89,9
201709	Grafische kaart: Asus GT210 1GB	32,99
201710	Urios Plus à € 32,- p.m.	-384
201710	Urios Cloud Database	-60
201710	Urios Plus à € 32,- p.m.	128
201710	Urios Cloud Database	20
201710	Urios Plus à € 34,50 p.m.	828
201710	Dataconversie	295
201710	Installatie en instructiekosten	295
201710	Huisstijlservice	50
201710	Urios Plus à € 34,50 p.m.	1242
201710	Urios Cloud Database	60
201710	Dataconversie	295
201710	Installatie en instructiekosten	295
201710	Huisstijlservice	50
201710	Urios Standaard à € 21,- p.m.	504
201710	Module Termijnen en Agenda	66
201710	Module Documentenbeheer	66
201710	Urios Cloud Database	60
201710	Urios Standaard à € 21,- p.m.	252
201710	Module Termijnen en Agenda	33
201710	Urios Standaard à € 21,- p.m.	252
201710	Urios Standaard à € 21,- p.m.	504
201710	Urios Standaard à € 21,- p.m.	252
201710	Urios Cloud Database	60
201710	Urios Plus à € 32,- p.m.	1536
201710	Urios Cloud Database	60
201710	Urios Plus à € 32,- p.m.	384
201710	Urios Plus à € 32,- p.m.	384
201710	Urios Cloud Database	60
201710	Urios Standaard à € 21,- p.m.	252
201710	Urios Standaard à € 21,- p.m.	504
201710	Urios Plus à € 32,- p.m.	3840
201710	Urios Cloud Database	60
201710	Urios Standaard à € 21,- p.m.	252
201710	Urios Standaard à € 21,- p.m.	252
201710	Module Elektronisch factureren	33
201710	Urios Standaard à € 21,- p.m.	252
201710	Urios Cloud Database	60
201711	Urios Plus à € 34,50 p.m.	69
201711	Urios Cloud Database	10
201711	Urios Cloud Drive 10 GB	11,7
201711	Instelkosten Cloud Drive eerste PC	60
201711	Instelkosten Cloud Drive tweede en derde PC	80
201711	Urios Plus à € 32,- p.m.	512
201711	Urios Cloud Database	40
201711	Urios Standaard à € 21,- p.m.	126
201711	Urios Standaard à € 21,- p.m.	252
201711	Module Elektronisch factureren	33
201711	Module Export boekhouding	33
201711	Urios Cloud Database	60
201711	Urios Standaard à € 21,- p.m.	105
201711	Module Termijnen en Agenda	13,75
201711	Module Documentenbeheer	13,75
201711	Urios Cloud Database	5
201711	Urios Standaard à € 21,- p.m.	693
201711	Module Termijnen en Agenda	90,75
201711	Module Documentenbeheer	90,75
201711	Urios Cloud Database	55
201711	Urios Plus à € 32,- p.m.	384
201711	Urios Cloud Database	60
201711	Urios Cloud Drive 10 GB	70,2
201711	Urios Standaard à € 21,- p.m.	2268
201711	Module Managementrapporten	297
201711	Module Export boekhouding	297
201711	Urios Cloud Database	60
201711	Urios Standaard à € 21,- p.m.	252
201711	Urios Cloud Database	60
201711	Urios Standaard à € 21,- p.m.	504
201711	Urios Standaard à € 21,- p.m.	-504
201711	Urios Standaard à € 21,- p.m.	84
201711	Urios Plus à € 32,- p.m.	768
201711	Urios Cloud Database	60
201711	Urios Plus à € 32,- p.m.	384
201711	Urios Plus à € 32,- p.m.	384
201711	Urios Cloud Database	60
201711	Urios Plus à € 32,- p.m.	768
201711	Urios Cloud Database	60
201711	Urios Plus à € 32,- p.m.	768
201711	Urios Cloud Database	60
201711	Urios Standaard à € 21,- p.m.	42
201711	Module Documentenbeheer	5,5
201711	Urios Cloud Database	5
201711	Urios Plus à € 32,- p.m.	384
201711	Urios Cloud Database	60
201711	Urios Standaard à € 21,- p.m.	420
201711	Module Gegevensafscherming	55
201711	Module Export boekhouding	55
201711	Bezoek Pieter Jonker	295
201711	Dataconversie uit CC Law	295
201711	Urios Standaard à € 22,50 p.m.	-270
201711	Dataconversie	295
201711	Datamigratie	295
201711	Dataconversie	-295
201711	Urios Plus à € 32,- p.m.	320
201711	Dataconversie	295
201711	Urios Standaard à € 21,- p.m.	-252
201711	Urios Standaard à € 22,50 p.m.	270
201712	Urios Standaard à € 22,50 p.m.	810
201712	Module Export boekhouding	108
201712	Module Documentenbeheer	108
201712	Urios Cloud Database	60
201712	Urios Standaard à € 21,- p.m.	126
201712	Urios Standaard à € 21,- p.m.	231
201712	Module Export boekhouding	30,25
201712	Module Managementrapporten	30,25
201712	Urios Standaard à € 21,- p.m.	252
201712	Module Elektronisch factureren	33
201712	Urios Standaard à € 21,- p.m.	252
201712	Module Managementrapporten	33
201712	Module Elektronisch factureren	33
201712	Urios Standaard à € 21,- p.m.	252
201712	Urios Plus à € 32,- p.m.	1152
201712	Urios Plus à € 34,50 p.m.	414
201712	Urios Cloud Database	60
201712	Urios Standaard à € 21,- p.m.	252
201712	Urios Standaard à € 21,- p.m.	252
201712	Urios Standaard à € 21,- p.m.	252
201712	Urios Standaard à € 21,- p.m.	252
201712	Module Elektronisch factureren	33
201712	Module Export boekhouding	33
201712	Urios Cloud Database	60
201712	Urios Standaard à € 21,- p.m.	-252
201712	Module Export boekhouding	-33
201712	Module Elektronisch factureren	-33
201712	Urios Cloud Database	-60
201712	Urios Standaard à € 21,- p.m.	252
201712	Urios Cloud Database	60
201712	Urios Standaard à € 21,- p.m.	252
201712	Module Elektronisch factureren	33
201712	Module Export boekhouding	33
201712	Module Documentenbeheer	33
201712	Urios Cloud Database	60
201712	Urios Standaard à € 21,- p.m.	1008
201712	Urios Standaard à € 21,- p.m.	756
201712	Urios Standaard à € 21,- p.m.	504
201712	Urios Cloud Database	60
201712	Urios Standaard à € 21,- p.m.	252
201712	Urios Cloud Database	60
201712	Urios Standaard à € 21,- p.m.	756
201712	Module Documentenbeheer	99
201712	Urios Standaard à € 21,- p.m.	1008
201712	Urios Cloud Database	60
201712	Urios Plus à € 32,- p.m.	1152
201712	Urios Standaard à € 22,50 p.m.	270
201712	Module Elektronisch factureren	36
201712	Module Export boekhouding	36
201712	Module Documentenbeheer	36
201712	Huisstijlservice	50
201712	Urios Standaard à € 21,- p.m.	504
201712	Urios Cloud Database	60
201712	Urios Standaard à € 21,- p.m.	252
201712	Urios Standaard à € 21,- p.m.	3024
201712	Urios Standaard à € 21,- p.m.	504
201712	Module Managementrapporten	66
201712	Urios Standaard à € 21,- p.m.	252
201712	Urios Cloud Database	60
201712	Urios Standaard à € 21,- p.m.	756
201712	Urios Plus à € 32,- p.m.	384
201712	Urios Workshop	295
201712	Urios Plus à € 32,- p.m.	-384
201712	Urios workshop	-295
201712	Urios Plus à € 34,50 p.m.	414
201712	Urios Workshop	295
201712	Urios Standaard à € 21,- p.m.	252
201712	Urios Standaard à € 21,- p.m.	252
201712	Urios Standaard à € 21,- p.m.	252
201712	Module Documentenbeheer	33
201712	Module Termijnen en Agenda	33
201712	Korting Module Termijnen en Agenda i.v.m. vertraging van de nieuwe versie	-33
201712	Urios Plus à € 32,- p.m.	768
201712	Urios Cloud Database	60
201712	Urios Standaard à € 21,- p.m.	1008
201712	Module Export boekhouding	132
201712	Urios Standaard à € 21,- p.m.	1260
201712	Module Elektronisch factureren	165
201712	Module Elektronisch factureren	165
201712	Module Documentenbeheer	165
201712	Urios Standaard à € 21,- p.m.	252
201712	Urios Cloud Database	60
201712	Urios Standaard à € 21,- p.m.	252
201712	Module Documentenbeheer	33
201712	Urios Standaard à € 21,- p.m.	252
201712	Urios Standaard à € 21,- p.m.	1260
201712	Module Export boekhouding	165
201712	Module Gegevensafscherming	165
201712	Urios Standaard à € 21,- p.m.	504
201712	Urios Standaard à € 21,- p.m.	252
201712	Urios Standaard à € 22,50 p.m.	270
201712	Module Elektronisch factureren	36
201712	Module Documentenbeheer	36
201712	Urios Standaard à € 21,- p.m.	252
201712	Korting 50%	-126
201712	Urios Standaard à € 21,- p.m.	1512
201712	Urios Plus à € 32,- p.m.	66
201712	Urios Cloud Database	15
201712	Urios Plus à € 32,- p.m.	-66
201712	Urios Cloud Database	-15
201712	Urios Plus à € 32,- p.m.	96
201712	Urios Cloud Database	15
201712	Urios Plus à € 32,- p.m.	384
201712	Urios Cloud Database	60
201712	Urios Standaard à € 21,- p.m.	252
201712	Urios Standaard à € 21,- p.m.	252
201712	Module Documentenbeheer	33
201712	Module Elektronisch factureren	33
201712	Module Managementrapporten	33
201712	Urios Cloud Database	60
201712	Urios Plus à € 32,- p.m.	1152
201712	Urios Cloud Database	60
201712	Urios Standaard à € 21,- p.m.	252
201712	Module Elektronisch factureren	33
201712	Urios Cloud Database	60
201712	Urios Standaard à € 21,- p.m.	252
201712	Urios Plus à € 32,- p.m.	384
201712	Urios Standaard à € 21,- p.m.	252
201712	Urios Cloud Database	60
201712	Urios Plus à € 34,50 p.m.	414
201712	Urios Cloud Database	60
201712	Urios Plus à € 32,- p.m.	1536
201712	Urios Cloud Database	60
201712	Urios Standaard à € 21,- p.m.	252
201712	Module Elektronisch factureren	33
201712	Urios Standaard à € 21,- p.m.	252
201712	Urios Plus à € 32,- p.m.	2304
201712	Urios Plus à € 32,- p.m.	384
201712	Urios Cloud Database	60
201712	Urios Cloud Drive 10 GB	70,2
201712	Urios Plus à € 32,- p.m.	256
201712	Urios Cloud Database	40
201712	Urios Cloud Drive 10 GB	46,8
201712	Uitbreiding naar Urios Plus	12
201712	Urios Standaard à € 21,- p.m.	-3024
201712	Urios Standaard à € 21,- p.m.	3024
201712	Urios Standaard à € 21,- p.m.	252
201712	Module Documentenbeheer	33
201712	Urios Cloud Database	60
201712	Urios Cloud Drive 10 GB	70,2
201712	Instelkosten Cloud Drive voor twee werkplekken	80
201712	Splitsen database Prins & Koster + opzetten nieuwe database Lindeboom Juristen	50
201712	Urios Standaard à € 22,50 p.m.	810
201712	Module Export boekhouding	108
201712	Urios Standaard à € 21,- p.m.	63
201712	Module Elektronisch factureren	8,25
201712	Urios Plus à € 32,- p.m.	64
201712	Correctie Urios Plus maand maart 2018 	-32
201712	Urios Plus à € 32,- p.m.	384
201712	Urios Cloud Database	60
201712	Urios Standaard à € 22,50 p.m.	810
201712	Urios Cloud Database	60
201712	Dataconversie	295";


    /// <summary>
    /// Second block in the same format: month key, description and comma-decimal amount separated
    /// by tabs. These keys come earlier than those of the other block, so reading them moves
    /// _firstMonth to this block's first month and adds one more year to every chart.
    /// </summary>
    private string Year2016() => @"201601	Urios Plus à € 32,- p.m.	224
201601	Urios Plus à € 32,- p.m.	-768
201601	Urios Cloud Database	-60
201601	Urios Plus à € 32,- p.m.	384
201601	Urios Cloud Database	60
201601	Kosten splitsen database Meerhof juristen en verhuizen naar nieuwe database	50
201601	Urios Plus à € 32,- p.m.	384
201601	Urios Cloud Database	60
201601	Kosten splitsen database Meerhof juristen en verhuizen naar nieuwe database	50
201601	Urios Cloud Database	35
201601	Module Managementrapporten	302,5
201601	maand december 2015 voor 2 advocaten	-20
201601	Urios Plus à € 32,- p.m.	-768
201601	Urios Cloud Database	-60
201601	maand december 2015	20
201601	Urios Plus à € 32,- p.m.	64
201601	Urios Cloud Database	5
201601	Urios Cloud Database	30
201601	Urios Plus à € 32,- p.m.	138
201601	Datamigratie	295
201601	Urios Plus à € 32,- p.m.	160
201601	Urios Plus à € 32,- p.m.	128
201601	Urios Standaard à € 21,- p.m.	252
201601	Module Documentenbeheer	33
201601	Urios Standaard à € 21,- p.m.	504
201601	Module Elektronisch factureren	66
201601	Urios Standaard à € 21,- p.m.	252
201601	Urios Standaard à € 21,- p.m.	252
201601	Urios Standaard à € 21,- p.m.	3780
201601	Module Elektronisch factureren	495
201601	Module Gegevensafscherming	495
201601	Urios Plus à € 32,- p.m.	384
201601	Urios Standaard à € 21,- p.m.	1260
201601	Module Managementrapporten	165
201601	Module Gegevensafscherming	165
201601	Urios Standaard à € 21,- p.m.	252
201601	Urios Cloud Database	60
201601	Urios Standaard à € 21,- p.m.	252
201601	Urios Plus à € 32,- p.m.	768
201601	Urios Standaard à € 21,- p.m.	252
201601	Urios Standaard à € 21,- p.m.	252
201601	Urios Plus à € 32,- p.m.	384
201601	Urios Cloud Database	60
201601	Urios Standaard à € 21,- p.m.	504
201601	Urios Plus à € 32,- p.m.	768
201601	Urios Standaard à € 21,- p.m.	147
201601	Module Documentenbeheer	19,25
201601	Urios Standaard à € 21,- p.m.	-1008
201601	Urios Standaard à € 21,- p.m.	756
201601	Urios Standaard à € 21,- p.m.	252
201601	Urios Cloud Database	35
201602	Urios Plus à € 32,- p.m.	352
201602	Urios Standaard à € 21,- p.m.	-252
201602	Urios Cloud Database	-60
201602	Urios Plus à € 32,- p.m.	384
201602	Urios Plus à € 32,- p.m.	1536
201602	Urios Plus à € 32,- p.m.	384
201602	Urios Standaard à € 21,- p.m.	504
201602	Module Documentenbeheer	66
201602	Module Managementrapporten	66
201602	Module Export boekhouding	66
201602	Urios Plus à € 32,- p.m.	384
201602	Urios Standaard à € 21,- p.m.	2268
201602	Module Gegevensafscherming	297
201602	Urios Standaard à € 21,- p.m.	252
201602	Module Gegevensafscherming	33
201602	Module Export boekhouding	33
201602	Module Documentenbeheer	33
201602	Urios Plus à € 32,- p.m.	384
201602	Urios Cloud Database	60
201602	Urios Standaard à € 21,- p.m.	252
201602	Urios Standaard à € 21,- p.m.	756
201602	Module Documentenbeheer	99
201602	Module Elektronisch factureren	99
201602	Urios Standaard à € 21,- p.m.	1008
201602	Module Managementrapporten	132
201602	Module Export boekhouding	132
201602	Urios Plus à € 32,- p.m.	384
201602	Urios Standaard à € 21,- p.m.	252
201602	Urios Standaard à € 21,- p.m.	252
201602	Urios Plus à € 32,- p.m.	384
201602	Urios Cloud Database	60
201602	Urios Cloud Database	5
201602	Urios Plus à € 32,- p.m.	384
201602	Urios Cloud Database	60
201602	Urios Cloud Database	5
201602	Urios Standaard à € 21,- p.m.	756
201602	Module Export boekhouding	99
201602	Urios Plus à € 32,- p.m.	384
201602	Urios Standaard à € 21,- p.m.	252
201602	Urios Plus à € 32,- p.m.	768
201602	Urios Standaard à € 21,- p.m.	252
201602	Module Elektronisch factureren	33
201602	Module Documentenbeheer	33
201602	Urios Standaard à € 21,- p.m.	1008
201602	Module Export boekhouding	132
201602	Urios Plus à € 32,- p.m.	1536
201602	Urios Standaard à € 21,- p.m.	147
201602	Module Documentenbeheer	19,25
201602	Module Elektronisch factureren	-27,5
201602	Urios Standaard à € 21,- p.m.	504
201602	Instructie Urios op locatie	295
201602	Urios Standaard à € 21,- p.m.	504
201602	Module Elektronisch factureren	66
201602	Module Export boekhouding	66
201602	Urios Cloud Database	60
201602	Splitsen van database uitgevoerd op 23 febrauri 2016	50
201602	Urios Standaard à € 21,- p.m.	189
201602	Module Documentenbeheer	27,75
201602	Module Termijnen en Agenda	27,75
201602	Urios Standaard à € 21,- p.m.	-252
201602	Urios Standaard à € 21,- p.m.	252
201602	Urios Plus à € 32,- p.m.	-384
201602	Urios Cloud Database	-60
201602	Urios Cloud Database	-5
201602	Urios Plus à € 32,- p.m.	-384
201602	Urios Cloud Database	-60
201602	Urios Cloud Database	-5
201602	Urios Plus à € 32,- p.m.	384
201602	Urios Cloud Database	60
201602	Urios Cloud Database	5
201602	Urios Plus à € 32,- p.m.	384
201602	Urios Cloud Database	60
201602	Urios Cloud Database	5
201602	Urios Plus à € 32,- p.m.	-1536
201602	Urios Plus à € 32,- p.m.	1152
201602	Urios Standaard à € 21,- p.m.	210
201602	Module Gegevensafscherming	27,5
201602	Module Export boekhouding	27,5
201603	Urios Plus à € 32,- p.m.	320
201603	Urios Plus à € 32,- p.m.	960
201603	Urios Standaard à € 21,- p.m.	-630
201603	Module Managementrapporten	-82,5
201603	Urios Standaard à € 21,- p.m.	252
201603	Urios Cloud Database	60
201603	Urios Standaard à € 21,- p.m.	252
201603	Module Export boekhouding	33
201603	Module Elektronisch factureren	33
201603	Urios Standaard à € 21,- p.m.	252
201603	Module Export boekhouding	33
201603	Module Elektronisch factureren	33
201603	Urios Standaard à € 21,- p.m.	252
201603	Module Documentenbeheer	33
201603	Module Termijnen en Agenda	33
201603	Module Elektronisch factureren	33
201603	Module Managementrapporten	33
201603	Urios Cloud Database	60
201603	Module Managementrapporten	-33
201603	Urios Standaard à € 21,- p.m.	252
201603	Urios Plus à € 32,- p.m.	2304
201603	Urios instructie ter plaatse	590
201603	Urios Plus à € 32,- p.m.	384
201603	Urios Standaard à € 21,- p.m.	252
201603	Urios Cloud Database	60
201603	Urios Standaard à € 21,- p.m.	756
201603	Urios Standaard à € 21,- p.m.	252
201603	Urios Standaard à € 21,- p.m.	1512
201603	Urios Standaard à € 21,- p.m.	252
201603	Urios Cloud Database	60
201603	Urios Standaard à € 21,- p.m.	252
201603	Urios Standaard à € 21,- p.m.	1008
201603	Module Export boekhouding	132
201603	Module Managementrapporten	132
201603	Urios Standaard à € 21,- p.m.	126
201603	Module Termijnen en Agenda	16,5
201603	Module Documentenbeheer	16,5
201603	Urios Cloud Database	15
201603	Urios Standaard à € 21,- p.m.	63
201603	Urios Standaard à € 21,- p.m.	693
201603	Module Export boekhouding	90,75
201603	Module Elektronisch factureren	90,75
201603	Urios Standaard à € 21,- p.m.	147
201603	Module Documentenbeheer	231
201604	Urios Plus à € 32,- p.m.	192
201604	Reeds door u voldaan Urios Standaard a € 21,- p.m.	-126
201604	Urios Plus à € 32,- p.m.	384
201604	Urios Cloud Database	60
201604	Urios Standaard à € 21,- p.m.	84
201604	Urios Huisstijlservice	50
201604	Urios Plus à € 32,- p.m.	288
201604	Reeds door u betaald voor Urios Standaard € 21,- p.m.	-189
201604	Urios Plus à € 32,- p.m.	384
201604	Urios Standaard à € 21,- p.m.	1260
201604	Module Managementrapporten	165
201604	Module Documentenbeheer	165
201604	Module Export boekhouding	165
201604	Urios Cloud Database	60
201604	Urios Standaard à € 21,- p.m.	1008
201604	Module Elektronisch factureren	132
201604	Module Export boekhouding	132
201604	Urios Plus à € 32,- p.m.	384
201604	Urios Cloud Database	60
201604	Urios Plus à € 32,- p.m.	384
201604	Urios Standaard à € 21,- p.m.	504
201604	Module Documentenbeheer	66
201604	Module Termijnen en Agenda	66
201604	Urios Cloud Database	60
201604	Urios Standaard à € 21,- p.m.	252
201604	Huisstijlservice	50
201604	Urios Standaard à € 21,- p.m.	147
201604	Module Documentenbeheer	19,25
201604	Urios Standaard à € 21,- p.m.	-1260
201604	Module Managementrapporten	-165
201604	Module Export boekhouding	-165
201604	Module Documentenbeheer	-165
201604	Urios Cloud Database	-60
201604	Urios Standaard à € 21,- p.m.	756
201604	Module Managementrapporten	99
201604	Module Export boekhouding	99
201604	Module Documentenbeheer	99
201604	Urios Cloud Database	60
201604	Urios Standaard à € 21,- p.m.	252
201605	Urios Standaard à € 21,- p.m.	252
201605	Splitsen database Rietveld Juristen	50
201605	Urios Standaard à € 21,- p.m.	-210
201605	Module Managementrapporten	19,25
201605	Urios Standaard à € 21,- p.m.	189
201605	Splitsen WS database en overzetten naar nieuwe database	50
201605	Samenvoegen databases K. Smeets en L. Veenstra-Groen 	50
201605	Urios Standaard à € 21,- p.m.	504
201605	Urios Standaard à € 21,- p.m.	252
201605	Urios Plus à € 32,- p.m.	768
201605	Urios Standaard à € 21,- p.m.	252
201605	Module Termijnen en Agenda	33
201605	Module Documentenbeheer	33
201605	Urios Standaard à € 21,- p.m.	252
201605	Module Documentenbeheer	33
201605	Urios Plus à € 32,- p.m.	384
201605	Urios Cloud Database	60
201605	Urios Standaard à € 21,- p.m.	1260
201605	Module Documentenbeheer	165
201605	Module Elektronisch factureren	165
201605	Urios Standaard à € 21,- p.m.	252
201605	Urios Plus à € 32,- p.m.	384
201605	Urios Cloud Database	60
201605	Urios Plus à € 32,- p.m.	384
201605	Urios Plus à € 32,- p.m.	384
201605	Urios Standaard à € 21,- p.m.	1008
201605	Module Elektronisch factureren	132
201605	Urios Plus à € 32,- p.m.	384
201605	Urios Cloud Database	60
201605	Urios Standaard à € 21,- p.m.	1512
201605	Module Documentenbeheer	198
201605	Module Termijnen en Agenda	198
201605	Urios Standaard à € 21,- p.m.	210
201605	Module Export boekhouding	27,5
201605	Module Managementrapporten	27,5
201605	Urios Standaard à € 21,- p.m.	147
201605	Module Documentenbeheer	19,25
201606	Urios Standaard à € 20,- p.m.	-160
201606	Module Export naar Boekhouding à € 2,50 p.m.	-20
201606	Urios Standaard à € 20,- p.m.	-240
201606	Module Export naar Boekhouding à € 2,50 p.m.	-30
201606	Module Managementrapporten à    € 2.75 p.m.	-27,5
201606	Urios Standaard: juni 2016 -  januari 2017	168
201606	Urios Standaard: juli 2016 - januari 2017	147
201606	Urios Standaard: augustus 2016 - januari 2017	126
201606	Juni 2016 - januari 2017	44
201606	Juli 2016 - januari 2017	38,5
201606	Augustus 2016 - januari 2017	33
201606	Module Export boekhouding	33
201606	Urios Standaard à € 21,- p.m.	168
201606	Module Elektronisch factureren	22
201606	Module Export boekhouding	22
201606	Urios Plus à € 32,- p.m.	1152
201606	Urios Cloud Database	60
201606	Urios Standaard à € 21,- p.m.	252
201606	Module Export boekhouding	33
201606	Module Elektronisch factureren	33
201606	Urios Standaard à € 21,- p.m.	252
201606	Urios Standaard à € 21,- p.m.	252
201606	Urios Standaard à € 21,- p.m.	2016
201606	Urios Standaard à € 21,- p.m.	504
201606	Urios Standaard à € 21,- p.m.	252
201606	Module Managementrapporten	33
201606	Module Elektronisch factureren	33
201606	Module Documentenbeheer	33
201606	Urios Plus à € 32,- p.m.	4608
201606	Urios Standaard à € 21,- p.m.	693
201606	Module Export boekhouding	90,75
201606	Module Elektronisch factureren	90,75
201606	Urios Standaard à € 21,- p.m.	168
201606	Module Documentenbeheer	22
201606	Module Termijnen en Agenda	22
201606	Urios Cloud Database	20
201606	Urios Standaard à € 21,- p.m.	147
201606	Module Documentenbeheer	19,25
201606	Urios Standaard à € 21,- p.m.	-252
201606	Urios Standaard à € 21,- p.m.	63
201606	Urios Standaard à € 21,- p.m.	-63
201606	Urios Plus à € 32,- p,m,	384
201606	Module Export boekhouding	198
201606	Herstelinstallatie en terugzetten Urios back-up	90
201606	Urios Standaard à € 21,- p,m,	63
201607	Urios Standaard à € 21,- p,m,	126
201607	Urios Standaard à € 21,- p,m,	378
201607	Module Documentenbeheer	49,5
201607	Urios Cloud Database	45
201607	Urios workshop	295
201607	Urios Standaard à € 21,- p,m,	189
201607	Urios Cloud Database	15
201607	Urios Standaard à € 21,- p,m,	1008
201607	Module Managementrapporten	132
201607	Module Elektronisch factureren	132
201607	Urios Plus à € 32,- p,m,	384
201607	Urios Cloud Database	60
201607	Urios Standaard à € 21,- p,m,	252
201607	Module Documentenbeheer	33
201607	Urios Cloud Database	60
201607	Urios Standaard à € 21,- p,m,	252
201607	Module Managementrapporten	33
201607	Urios Cloud Database	60
201607	Urios Standaard à € 21,- p,m,	252
201607	Urios Cloud Database	60
201607	Urios Standaard à € 21,- p,m,	252
201607	Module Export boekhouding	33
201607	Module Managementrapporten	33
201607	Urios Cloud Database	60
201607	Urios Standaard à € 21,- p,m,	252
201607	Urios Standaard à € 21,- p,m,	252
201607	Urios Standaard à € 21,- p,m,	252
201607	Urios Plus à € 32,- p,m,	384
201607	Urios Plus à € 32,- p,m,	384
201607	Urios Standaard à € 21,- p,m,	1260
201607	Module Elektronisch factureren	165
201607	Urios Standaard à € 21,- p,m,	1008
201607	Urios Cloud Database	60
201607	Urios Standaard à € 21,- p,m,	147
201607	Module Documentenbeheer	19,25
201607	Datamigratie naar Urios Database	295
201607	Urios Standaard à € 21,- p,m,	147
201607	Module Gegevensafscherming	19,25
201607	Module Export boekhouding	19,25
201607	Urios Cloud Database	50
201607	Huisstijlservice	50
201607	Urios Standaard à € 21,- p,m,	42
201607	Urios Cloud Database	10
201608	Urios Plus à € 32,- p,m,	2688
201608	Tijdelijke Urios Plus licentie	160
201608	Datamigratie uit CClaw	295
201608	Urios Workshop	295
201608	Urios Standaard à € 21,- p,m,	252
201608	Module Managementrapporten	33
201608	Urios Plus à € 32,- p,m,	384
201608	Urios Standaard à € 21,- p,m,	504
201608	Module Export boekhouding	66
201608	Urios Standaard à € 21,- p,m,	252
201608	Module Export boekhouding	33
201608	Module Documentenbeheer	33
201608	Module Gegevensafscherming	33
201608	Urios Standaard à € 21,- p,m,	252
201608	Urios Cloud Database	60
201608	Urios Plus à € 32,- p,m,	768
201608	Urios Standaard à € 21,- p,m,	504
201608	Module Elektronisch factureren	66
201608	Module Export boekhouding	66
201608	Module Managementrapporten	66
201608	Urios Plus à € 32,- p,m,	384
201608	Urios Cloud Database	60
201608	Urios Plus à € 32,- p,m,	-384
201608	Urios Standaard à € 21,- p,m,	147
201608	Module Documentenbeheer	19,25
201608	Urios Cloud Database	35
201608	Huisstijlservice	50
201608	Urios Standaard à € 21,- p,m,	147
201608	Module Elektronisch factureren	19,25
201608	Module Documentenbeheer	19,25
201608	Module Termijnen en Agenda	19,25
201608	Module Managementrapporten	19,25
201608	Module Managementrapporten	-19,25
201608	Urios Cloud Database a € 5,- p,m,	20
201609	Verhuizen database	60
201609	Urios Standaard à € 21,- p,m,	252
201609	Module Managementrapporten	33
201609	Module Elektronisch factureren	33
201609	Module Export boekhouding	33
201609	Eenmalige korting van 50%	-175,5
201609	Urios Standaard à € 21,- p,m,	84
201609	Module Gegevensafscherming	11
201609	Module Elektronisch factureren	11
201609	Urios Standaard à € 21,- p,m,	504
201609	Module Export boekhouding	66
201609	Module Elektronisch factureren	66
201609	Module Documentenbeheer	66
201609	Urios Cloud Database	60
201609	Installatie pfd-printer en instellen Sharp printer	135
201609	Urios Plus à € 32,- p,m,	384
201609	Urios Cloud Database	60
201609	Urios Plus à € 32,- p,m,	1920
201609	Urios Standaard à € 21,- p,m,	756
201609	Module Documentenbeheer	99
201609	Urios Plus à € 32,- p,m,	384
201609	Urios Plus à € 32,- p,m,	1152
201609	Urios Standaard à € 21,- p,m,	252
201609	Urios Standaard à € 21,- p,m,	252
201609	Urios Standaard à € 21,- p,m,	252
201609	Module Export boekhouding	33
201609	Urios Standaard à € 21,- p,m,	1008
201609	Module Elektronisch factureren	132
201609	Urios Plus à € 32,- p,m,	768
201609	Urios Standaard à € 21,- p,m,	252
201609	Module Documentenbeheer	33
201609	Urios Cloud Database	60
201609	Urios Standaard à € 21,- p,m,	693
201609	Module Export boekhouding	90,75
201609	Module Elektronisch factureren	90,75
201609	Urios Standaard à € 21,- p,m,	147
201609	Module Documentenbeheer	19,25
201609	Urios Standaard à € 21,- p,m,	63
201609	Urios Cloud Database	15
201609	Urios Cloud Database | aanvulling op Urios abonnement	30
201609	Urios Standaard à € 21,- p,m,	-504
201609	Module Elektronisch factureren	-66
201609	Module Export boekhouding	-66
201609	Module Documentenbeheer	-66
201609	Urios Cloud Database	-60
201609	Installatie pdf-printer en instellen Sharp printer	-135
201609	Urios Standaard à € 21,- p,m,	504
201609	Module Elektronisch factureren	66
201609	Module Export boekhouding	66
201609	Module Documentenbeheer	66
201609	Urios Cloud Database	60
201609	Installatie pdf-printer plus instellen Sharp printer	135
201609	Urios Standaard à € 21,- p,m,	63
201609	Module Elektronisch factureren	8,25
201609	Module Managementrapporten	8,25
201609	Module Documentenbeheer	8,25
201609	Urios workshop	295
201609	Urios Standaard à € 21,- p,m,	252
201609	Module Elektronisch factureren	33
201609	Urios Cloud Database	60
201609	Splitsen database Kroon Valk en overzetten naar twee nieuwe, aparte databases	100
201609	Urios Standaard à € 21,- p,m,	210
201609	Verrekening van Urios Cloud Database a € 60,- voor gehele abonnementsjaar	-55
201610	Module Documentenbeheer	33
201610	Urios Standaard à € 21,- p.m.	252
201610	Urios Cloud Database	60
201610	Urios Standaard à € 21,- p.m.	504
201610	Module Documentenbeheer	66
201610	Module Termijnen en Agenda	66
201610	Urios Cloud Database	60
201610	Urios Standaard à € 21,- p.m.	252
201610	Module Termijnen en Agenda	33
201610	Module Elektronisch factureren	33
201610	Urios Standaard à € 21,- p.m.	252
201610	Urios Standaard à € 21,- p.m.	504
201610	Urios Standaard à € 21,- p.m.	252
201610	Urios Plus à € 32,- p.m.	1152
201610	Urios Plus à € 32,- p.m.	384
201610	Urios Plus à € 32,- p.m.	384
201610	Urios Cloud Database	60
201610	Urios Standaard à € 21,- p.m.	252
201610	Urios Standaard à € 21,- p.m.	504
201610	Urios Standaard à € 21,- p.m.	252
201610	Urios Standaard à € 21,- p.m.	252
201610	Urios Standaard à € 21,- p.m.	42
201610	Module Elektronisch factureren	5,5
201610	Module Export boekhouding	5,5
201610	Ondersteuning ter plaatse door Pieter Jonker	157,5
201610	Urios Standaard à € 21,- p.m.	-42
201610	Module Elektronisch factureren	-5,5
201610	Module Export boekhouding	-5,5
201610	Urios Standaard à € 21,- p.m.	252
201610	Urios Cloud Database	60
201610	Urios Standaard à € 21,- p.m.	-252
201610	Module Termijnen en Agenda	-33
201610	Module Elektronisch factureren	-33
201610	Urios Standaard à € 21,- p.m.	252
201610	Module Termijnen en Agenda	33
201610	Urios workshop op locatie	147,5
201610	42636	45
201610	42641	297
201610	42642	378
201610	42647	45
201610	42649	180
201611	Urios Plus à € 32,- p.m.	320
201611	Reeds voldaan door middel van eerdere factuur	-292,5
201611	Urios Plus à € 32,- p.m.	3840
201611	Urios Cloud Database	60
201611	Urios Workshop à 2 uur	147,5
201611	Urios Cloud Database	40
201611	Verhuizing van de database 	60
201611	Urios Standaard à € 21,- p.m.	147
201611	Module Documentenbeheer	19,25
201611	Urios Standaard à € 21,- p.m.	147
201611	Module Documentenbeheer	19,25
201611	Urios Standaard à € 21,- p.m.	504
201611	Module Elektronisch factureren	66
201611	Urios Standaard à € 21,- p.m.	1260
201611	Module Documentenbeheer	165
201611	Module Termijnen en Agenda	165
201611	Urios Standaard à € 21,- p.m.	21
201611	Module Documentenbeheer	2,75
201611	Urios Standaard à € 21,- p.m.	2268
201611	Module Export boekhouding	297
201611	Module Managementrapporten	297
201611	Urios Cloud Database	60
201611	Urios Standaard à € 21,- p.m.	252
201611	Urios Cloud Database	60
201611	Urios Standaard à € 21,- p.m.	504
201611	Urios Plus à € 32,- p.m.	768
201611	Urios Cloud Database	60
201611	Urios Plus à € 32,- p.m.	384
201611	Urios Plus à € 32,- p.m.	384
201611	Urios Plus à € 32,- p.m.	768
201611	Urios Cloud Database	60
201611	Urios Plus à € 32,- p.m.	768
201611	Urios Cloud Database	60
201611	Urios Standaard à € 21,- p.m.	504
201611	Module Documentenbeheer	66
201611	Urios Cloud Database	60
201611	Consult op locatie	295
201611	Datamigratie vanuit Excel naar Urios	295
201611	Handmatig aanmaken lijsten ten behoeve van mailing	225
201611	Urios Standaard à € 21,- p.m.	-252
201612	Urios Plus à € 32,- p.m.	384
201612	Urios Cloud Database	60
201612	Urios Cloud Drive	102
201612	Urios Plus à € 32,- p.m.	288
201612	Urios Standaard met twee modules	-238,5
201612	Urios Standaard à € 21,- p.m.	84
201612	Module Export boekhouding	11
201612	Module Gegevensafscherming	11
201612	Urios Standaard à € 21,- p.m.	252
201612	Module Elektronisch factureren	33
201612	Urios Standaard à € 21,- p.m.	252
201612	Module Managementrapporten	33
201612	Module Elektronisch factureren	33
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Plus à € 32,- p.m.	1536
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Cloud Database	60
201612	Urios Standaard à € 21,- p.m.	252
201612	Module Documentenbeheer	33
201612	Module Export boekhouding	33
201612	Module Elektronisch factureren	33
201612	Urios Cloud Database	60
201612	Urios Standaard à € 21,- p.m.	1008
201612	Urios Plus à € 32,- p.m.	384
201612	Urios Standaard à € 21,- p.m.	756
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Cloud Database	60
201612	Urios Standaard à € 21,- p.m.	756
201612	Module Documentenbeheer	99
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Plus à € 32,- p.m.	1152
201612	Urios Standaard à € 21,- p.m.	504
201612	Urios Cloud Database	60
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Standaard à € 21,- p.m.	3024
201612	Urios Standaard à € 21,- p.m.	504
201612	Module Managementrapporten	66
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Standaard à € 21,- p.m.	756
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Standaard à € 21,- p.m.	504
201612	Module Export boekhouding	66
201612	Urios Cloud Database	60
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Standaard à € 21,- p.m.	1008
201612	Urios Standaard à € 21,- p.m.	1260
201612	Module Documentenbeheer	165
201612	Module Elektronisch factureren	165
201612	Module Managementrapporten	165
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Cloud Database	60
201612	Urios Standaard à € 21,- p.m.	252
201612	Module Documentenbeheer	33
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Standaard à € 21,- p.m.	1260
201612	Module Gegevensafscherming	165
201612	Module Export boekhouding	165
201612	Urios Standaard à € 21,- p.m.	504
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Cloud Database	60
201612	Urios Standaard à € 21,- p.m.	252
201612	Overeengekomen korting 50%	-126
201612	Urios Standaard à € 21,- p.m.	1512
201612	Urios Plus à € 32,- p.m.	384
201612	Urios Cloud Database	60
201612	Urios Plus à € 32,- p.m.	384
201612	Urios Cloud Database	60
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Standaard à € 21,- p.m.	252
201612	Module Documentenbeheer	33
201612	Module Managementrapporten	33
201612	Module Elektronisch factureren	33
201612	Urios Cloud Database	60
201612	Urios Standaard à € 21,- p.m.	756
201612	Urios Cloud Database	60
201612	Urios Standaard à € 21,- p.m.	252
201612	Module Elektronisch factureren	33
201612	Module Termijnen en Agenda	33
201612	Urios Cloud Database	60
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Plus à € 32,- p.m.	768
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Plus à € 32,- p.m.	384
201612	Urios Cloud Database	60
201612	Urios Standaard à € 21,- p.m.	504
201612	Module Managementrapporten	66
201612	Module Export boekhouding	66
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Standaard à € 21,- p.m.	252
201612	Urios Plus à € 32,- p.m.	384
201612	Urios Cloud Database	60
201612	Urios Plus à € 32,- p.m.	384
201612	Urios Cloud Database	60
201612	Urios Standaard à € 21,- p.m.	63
201612	Urios Cloud Database	15
201612	Urios Plus à € 32,- p.m.	2304
201612	Urios Standaard à € 21,- p.m.	693
201612	Module Export boekhouding	90,75
201612	Module Elektronisch factureren	90,75
201612	Urios Standaard à € 21,- p.m.	252
201612	Module Elektronisch factureren	33
201612	Urios Cloud Database	60";
  }
}
