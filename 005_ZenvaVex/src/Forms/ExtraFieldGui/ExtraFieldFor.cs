/*
 * Which entity an extra field belongs to: client (0) or case (1).
 */
namespace ZenvaVex.Forms.ExtraFieldGui
{
    public enum ExtraFieldFor
    {
        Client = 0,
        Case = 1
    }
}
