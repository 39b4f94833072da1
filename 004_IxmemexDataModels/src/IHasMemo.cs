/*
 * Contract for models that carry memo text together with a flag telling whether a memo is present.
 */
namespace Ixmemex.DataModels
{
    public interface IHasMemo
    {
        bool HasMemo { get; set; }

        string Memo { get; set; }
    }
}
