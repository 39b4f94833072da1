namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A postal address: the relation's own address or one of its extra addresses.</summary>
    public interface IAddress
    {
        string StreetName { get; }
        string HouseNumber { get; }
        string PostalCode { get; }
        string City { get; }
        string State { get; }
        string Country { get; }
    }
}
