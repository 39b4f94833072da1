namespace UriosCommon.DatabaseLayer.DataModels
{
    /// <summary>Table and column names of Lawyers (employees) as the activity readers use them.</summary>
    public static class ClEmployee
    {
        public const string TABLENAME = "Lawyers";
        public const string GUID = "LawyersGUID";
        public const string LAWYERSNAME = "LawyersName";
        public const string LAWYERSCODE = "LawyersCode";
    }
}
