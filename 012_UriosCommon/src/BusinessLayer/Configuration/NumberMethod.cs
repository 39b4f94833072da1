namespace UriosCommon.BusinessLayer
{
    public partial class Configuration
    {
        /// <summary>
        /// How case, archive, invoice and client numbers are given.
        /// </summary>
        public enum NumberMethod
        {
            None = 0,
            Manual = 1,
            Automatic = 2,
            Semiautomatic = 3,
            MonthlyIncreaseNumbering = 4,

            no = None,
            DontAutoGenerate = None,
            byUser = Manual,
            NR = Manual,
            byCode = Automatic,
        }
    }
}
