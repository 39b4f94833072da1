/*
 * Mode a form works in: viewing data, adding new data or editing existing data.
 */
namespace ZenvaVex.Forms
{
    internal enum EditMode
    {
        ViewData,
        NewData,
        EditData
    }
}
