/*
 * Renders a nullable boolean, held in DataItem's shared InnerData slot, as one of three
 * configurable strings.
 */
namespace CaldeMex.Docx.Data
{
    class BooleanDataItem : DataItem
    {
        public string TrueValue { get; set; }
        public string FalseValue { get; set; }
        public string NullValue { get; set; }

        public bool? Value
        {
            get { return (bool?)InnerData; }
            set { InnerData = value; }
        }
        public override string ToString()
        {
            if (!this.Value.HasValue)
                return this.NullValue;

            // A missing TrueValue or FalseValue becomes an empty string, but a missing NullValue
            // comes back as null.
            return this.Value.Value ? (this.TrueValue ?? "") : (this.FalseValue ?? "");
        }
    }
}
