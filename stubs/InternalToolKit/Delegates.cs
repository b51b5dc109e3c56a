// Stand-in for the outside InternalToolKit library: only the members the suite calls.
namespace InternalToolKit.Events.Delegates
{
    public delegate void GenericCallBack();
}
