/*
 * Lists the kinds of node a scanned template element may become.
 */
namespace CaldeMex.Docx.Data
{
    internal enum DataTreeNodeType
    {
        Table,
        Scalar,
        SplittedScalar,
        Image,
        Repeater
    }
}
