namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>Kinds of extra field (ExtraFieldsType); the numbers are those of the input box types they are entered with.</summary>
    public static class ExtraFieldType
    {
        public const int Text = 0;
        public const int CheckBox = 1;
        public const int Integer = 2;
        public const int TwoDecimals = 3;
        public const int HourDecimals = 4;
        public const int Percentage = 5;
        public const int SelectionList = 6;
        public const int Memo = 7;
        public const int DateTime = 8;
    }
}
