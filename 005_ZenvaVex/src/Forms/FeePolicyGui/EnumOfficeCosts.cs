/*
 * Office costs option for a fee policy: none, standard or deviating.
 */
namespace ZenvaVex.Forms.FeePolicyGui
{
    internal enum EnumOfficeCosts
    {
        NoOfficeCosts,
        StandardOfficeCosts,
        DeviatingOfficeCosts
    }
}
