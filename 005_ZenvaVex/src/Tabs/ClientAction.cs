/*
 * Action toward a client: send an email or make a call.
 */
namespace ZenvaVex.Tabs
{
    enum ClientAction
    {
        Email,
        Call
    }
}
