using System;
using System.Collections.Generic;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A field the office adds to relations or cases (AvailableFor holds that table's name). Options
    /// is a JSON array of fixed values, Categories a JSON array of the category ids the field is
    /// shown for (empty: all).
    /// </summary>
    public class ExtraField : BusinessObject
    {
        public ExtraField() { }

        public ExtraField(Guid id) : base(id) { }

        public string Name { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
        /// <summary>One of ExtraFieldType.</summary>
        public int Type { get; set; }
        public string DefaultValue { get; set; }
        public string Options { get; set; } = string.Empty;
        public string AvailableFor { get; set; } = string.Empty;
        public string Categories { get; set; } = string.Empty;

        public string DefaultStringValue => DefaultValue ?? string.Empty;

        protected override string Table => "ExtraFields";
        protected override bool SoftDelete => true;

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            Name = cmd.GetString("ExtraFieldsName");
            Code = cmd.GetString("ExtraFieldsCode");
            Type = cmd.GetInteger("ExtraFieldsType");
            DefaultValue = cmd.IsNull("ExtraFieldsDefaultValue") ? null : cmd.GetString("ExtraFieldsDefaultValue");
            Options = cmd.GetString("ExtraFieldsOptions");
            AvailableFor = cmd.GetString("ExtraFieldsAvailableFor");
            Categories = cmd.GetString("ExtraFieldsCategories");
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue("ExtraFieldsName", Name);
            cmd.AddValue("ExtraFieldsCode", Code);
            cmd.AddValue("ExtraFieldsType", Type);
            cmd.AddValue("ExtraFieldsDefaultValue", DefaultValue);
            cmd.AddValue("ExtraFieldsOptions", Options);
            cmd.AddValue("ExtraFieldsAvailableFor", AvailableFor);
            cmd.AddValue("ExtraFieldsCategories", Categories);
        }

        public override DataValidation Validate()
        {
            var validation = base.Validate();
            if (string.IsNullOrWhiteSpace(Name))
                validation.AddMessage("U heeft geen naam ingegeven.", DataValidationEnumeration.Error);
            if (string.IsNullOrEmpty(AvailableFor))
                validation.AddMessage("Het is niet bekend of dit veld voor relaties of dossiers is.", DataValidationEnumeration.Fatal);
            return validation;
        }

        /// <summary>Deleting a field also hides the values entered in it; asks before doing so.</summary>
        public DataValidation DeleteValidation()
        {
            var validation = new DataValidation();
            int values = NumberedRows.Count("ExtraFieldValues", "ExtraFieldValuesFieldGUID", Id);
            if (values > 0)
                validation.AddMessage("Het veld '" + Name + "' is bij " + values + " gegevens ingevuld. Deze waarden verdwijnen ook.", DataValidationEnumeration.Warning);
            return validation;
        }

        public static void Delete(Guid id)
        {
            new ExtraField(id).Delete();
        }

        /// <summary>Every extra field of one kind of data (e.g. "Cases") with its value for one row of it; null where none is entered.</summary>
        public static IDictionary<ExtraField, string> GetValues(string availableFor, Guid entityId)
        {
            var fields = new ExtraFieldList();
            fields.ReadList(new ExtraFieldFilter { AvailableFor = availableFor });
            var values = new ExtraFieldValueList();
            values.ReadList(new ExtraFieldValueFilter { EntityGUID = entityId });
            var result = new Dictionary<ExtraField, string>();
            foreach (ExtraField field in fields)
                result.Add(field, values.Find(value => value.FieldGUID == field.Id)?.Value);
            return result;
        }

        public override string ToString() => Name;
    }
}
