/*
 * Lists the extra fields defined for either clients or cases, with each field's name, template
 * code, default value, input type and the categories it applies to. The target chosen in the
 * constructor is kept in _extraFieldFor, and every Requery triggered by an extra-field change
 * reuses it. Requery refreshes the matching category list before reading the filtered fields into
 * rows and an id-keyed dictionary, because the categories column is rendered from that list while
 * rows are created. GetExtraFieldObject serves callers by row id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Norlania.BusinessLogic;
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using Norlania.Library.DataTypes;

using Newtonsoft.Json;

using ZenvaVex.Forms.ExtraFieldGui;

using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;




namespace ZenvaVex.GridControls
{
  internal class ExtraFieldGrid : UriosGrid
  {
    #region constructors

    /// <summary>
    /// Initializes a new instance of <see cref="ExtraFieldGrid"/>.
    /// </summary>
    public ExtraFieldGrid(ExtraFieldFor extraFieldFor)
    {
      _extraFieldFor = extraFieldFor;

      base.HeaderBackColor = Global.NeutralColor;

      _columnName = base.AddColumn("Naam", base.DpiAwareX(200));
      _columnCode = base.AddColumn("Sjablooncode", base.DpiAwareX(150));
      _columnDefaultValue = base.AddColumn("Standaardwaarde", base.DpiAwareX(150));
      _columnType = base.AddColumn("Soort", base.DpiAwareX(200));
      _columnAvailableForCategories = base.AddColumn("Beschikbaar voor categorie", base.DpiAwareX(150));

      _columns[_columnName].WidthType = NorlaniaGridColumn.ColumnWidthType.Fill;
      _columns[_columnCode].WidthType = NorlaniaGridColumn.ColumnWidthType.Program;
      _columns[_columnDefaultValue].WidthType = NorlaniaGridColumn.ColumnWidthType.Program;
      _columns[_columnType].WidthType = NorlaniaGridColumn.ColumnWidthType.Border;
      _columns[_columnAvailableForCategories].WidthType = NorlaniaGridColumn.ColumnWidthType.Border;

      // The handler stays registered until this grid is disposed.
      DataChangedEventListener.Instance.ExtraFieldChanged += OnExtraFieldChanged;
      Disposed += (sender, e) => DataChangedEventListener.Instance.ExtraFieldChanged -= OnExtraFieldChanged;

      Requery(_extraFieldFor);
    }

    private void OnExtraFieldChanged(object sender, DataChangedEventArgs e)
    {
      Requery(_extraFieldFor);
    }

    #endregion

    #region public methods


    public void Requery(ExtraFieldFor extraFieldFor)
    {
      MainForm.Instance.SetHourglass();
      try
      {
        base.Clear();
        var filter = new ExtraFieldFilter();
        // Each branch invalidates the cached logic first so the category list read next reflects
        // current data, and narrows the filter to fields available for that table.
        switch (extraFieldFor)
        {
          case ExtraFieldFor.Client:
            {
              ClientLogic.Invalidate();
              filter.AvailableFor = Client.TableName;
              _clientCategoryList = ClientLogic.ClientCategories;
              break;
            }
          case ExtraFieldFor.Case:
            {
              CaseLogic.Invalidate();
              filter.AvailableFor = Case.TableName;
              _caseCategoryList = CaseLogic.CaseCategories;
              break;
            }
        }

        var list = new ExtraFieldList();
        list.ReadList(filter);
        if (_dictionary == null)
          _dictionary = new Dictionary<string, ExtraField>(list.Count);
        _dictionary.Clear();
        foreach (var extraField in list)
        {
          base.AddRow(CreateRow(extraField));
          // Keys are the id's string form, so GetExtraFieldObject converts its Guid the same way;
          // Dictionary.Add throws on a repeated id, which stops Requery partway, with the
          // hourglass still released by finally.
          _dictionary.Add(extraField.Id.ToString(), extraField);
        }

      }
      finally
      {
        MainForm.Instance.ReleaseHourglass();
      }
    }
    #endregion

    #region private methods

    private NorlaniaGridRow CreateRow(ExtraField field)
    {
      var row = base.NewRow();
      row.Id = field.Id;
      row.SetValue(_columnCode, field.Code.ToString());
      row.SetValue(_columnName, field.Name);
      row.SetValue(_columnDefaultValue, field.DefaultStringValue);
      // The stored numeric type is cast to FlatTextBoxType so FlatTextBox.TypeToString can turn it
      // into display text.
      row.SetValue(_columnType, FlatTextBox.TypeToString((FlatTextBoxType)field.Type));
      row.SetValue(_columnAvailableForCategories, GetAvailableForCategoriesValue(field.Categories));

      return row;
    }

    public ExtraField GetExtraFieldObject(Guid id)
    {
      // Returns null before the first Requery or when the id is not in the current list.
      if (_dictionary == null)
        return null;
      if (_dictionary.TryGetValue(id.ToString(), out ExtraField value))
        return value;
      return null;
    }

    /// <summary>
    /// Categories are stored as a JSON array of category ids; a null or empty value means the field
    /// applies to all categories and shows "alle".
    /// </summary>
    private string GetAvailableForCategoriesValue(string categoriesField)
    {
      if (string.IsNullOrEmpty(categoriesField))
        return "alle";

      try
      {
        var categoriesList = JsonConvert.DeserializeObject<List<Guid>>(categoriesField);
        var categoriesArray = new string[categoriesList.Count];

        switch (_extraFieldFor)
        {
          case ExtraFieldFor.Client:
            {
              // A single id is shown with the category object's ToString, while several ids are
              // shown as their codes in category-list order, e.g. ids for categories coded A and B
              // give "A, B".
              if (categoriesList.Count == 1)
                return _clientCategoryList.FirstOrDefault(x => x.Id == categoriesList[0]).ToString();

              categoriesArray = _clientCategoryList.Where(x => categoriesList.Contains(x.Id))
                                                   .Select(cat => cat.Code)
                                                   .ToArray();
              break;
            }
          case ExtraFieldFor.Case:
            {
              if (categoriesList.Count == 1)
                return _caseCategoryList.FirstOrDefault(x => x.Id == categoriesList[0]).ToString();

              categoriesArray = _caseCategoryList.Where(x => categoriesList.Contains(x.Id))
                                                 .Select(cat => cat.Code)
                                                 .ToArray();
              break;
            }
        }

        return StringTools.JoinSkipEmpty(", ", categoriesArray);
      }
      catch
      {
        // Any exception, such as text that does not parse as a list of Guids, falls back to
        // "alle".
        return "alle";
      }
    }

    protected override string GenerateHeadLine(ExportEventArgs e)
    {
      return null;
    }

    protected override NorlaniaGridRow GenerateTotalRow(ExportEventArgs e)
    {
      return null;
    }
    #endregion


    #region private fields

    private readonly int _columnName;
    private readonly int _columnCode;
    private readonly int _columnDefaultValue;
    private readonly int _columnType;
    private readonly int _columnAvailableForCategories;

    private ExtraFieldFor _extraFieldFor;
    private Dictionary<string, ExtraField> _dictionary;

    private ClientCategoryList _clientCategoryList;
    private CaseCategoryList _caseCategoryList;
    #endregion
  }
}
