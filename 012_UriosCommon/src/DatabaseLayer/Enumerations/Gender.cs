namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// Gender of a person (ClientsSex), with the Dutch words used in letters and lists.
    /// </summary>
    public sealed class Gender
    {
        public static readonly Gender Unknown = new Gender(0, string.Empty, string.Empty);
        public static readonly Gender Male = new Gender(1, "man", "dhr.");
        public static readonly Gender Female = new Gender(2, "vrouw", "mw.");

        private Gender(int dbValue, string manVrouw, string dhrMw)
        {
            DbValue = dbValue;
            ManVrouw = manVrouw;
            DhrMw = dhrMw;
        }

        public int DbValue { get; }
        public string ManVrouw { get; }
        public string DhrMw { get; }

        /// <summary>Any value other than male or female gives <see cref="Unknown"/>.</summary>
        public static Gender GetByDbValue(int value)
        {
            return value == Male.DbValue ? Male : value == Female.DbValue ? Female : Unknown;
        }

        /// <summary>The sex value after ticking this gender on (value true) or off: off only clears it to unknown when it was this gender.</summary>
        internal int Tick(int sex, bool value) => value ? DbValue : sex == DbValue ? Unknown.DbValue : sex;

        public override string ToString() => ManVrouw;
    }
}
