namespace UriosCommon.BusinessLayer
{
    /// <summary>
    /// Outcome of the licence check at start-up.
    /// </summary>
    public enum LicenseStatus
    {
        Valid = 0,
        InvalidLicense = 1,
        ExpiredProgramVersion = 2,
        EndDatePassed = 3,
    }
}
