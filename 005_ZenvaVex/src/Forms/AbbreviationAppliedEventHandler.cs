/*
 * Delegate for events that report which abbreviation was applied, and by which sender.
 */
namespace ZenvaVex.Forms
{
    using UriosCommon.BusinessLayer.Entities;

    public delegate void AbbreviationAppliedEventHandler(object sender, IAbbreviation abbreviation); 
}
