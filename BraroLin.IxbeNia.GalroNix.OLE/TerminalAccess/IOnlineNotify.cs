/*
 * Exposes one event whose handlers receive an IEventData payload.
 */
namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess
{
    internal interface IOnlineNotify
    {
        event EventNotifyDelegate EventNotify;
    }

    public delegate void EventNotifyDelegate(IEventData data);

}
