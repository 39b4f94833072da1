/*
 * Holds the value of one extra field for one row, linking the field (FieldGUID) to the record it
 * belongs to (EntityGUID), in the soft-deleted table ExtraFieldValues. The value is stored as
 * text, whatever kind of field it is. Validate allows a null value but adds an error for text
 * longer than MaxLength.
 */
using System;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>The value of one extra field for one relation or case (EntityGUID).</summary>
    public class ExtraFieldValue : BusinessObject
    {
        /// <summary>
        /// This is the longest text Validate accepts; longer values get an error.
        /// </summary>
        public const int MaxLength = 4000;

        public ExtraFieldValue() { }

        public ExtraFieldValue(Guid id) : base(id) { }

        public Guid FieldGUID { get; set; }
        public Guid EntityGUID { get; set; }
        public string Value { get; set; } = string.Empty;

        protected override string Table => "ExtraFieldValues";
        protected override bool SoftDelete => true;

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            FieldGUID = cmd.GetGuid("ExtraFieldValuesFieldGUID");
            EntityGUID = cmd.GetGuid("ExtraFieldValuesEntityGUID");
            Value = cmd.GetString("ExtraFieldValuesValue");
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue("ExtraFieldValuesFieldGUID", FieldGUID);
            cmd.AddValue("ExtraFieldValuesEntityGUID", EntityGUID);
            cmd.AddValue("ExtraFieldValuesValue", Value);
        }

        public override DataValidation Validate()
        {
            var validation = base.Validate();
            // The message quotes only the first 20 characters. These always exist here, since the
            // value is longer than MaxLength.
            if (Value != null && Value.Length > MaxLength)
                validation.AddMessage("De waarde '" + Value.Substring(0, 20) + "...' is langer dan " + MaxLength + " tekens.", DataValidationEnumeration.Error);
            return validation;
        }
    }
}
