/*
 * Byte-backed choice between assigning all categories (0) or only selected ones (1).
 */
namespace ZenvaVex.Forms.ExtraFieldGui
{
    public enum CategoriesAssignType : byte
    {
        All = 0,
        Selected = 1
    }
}
