/*
 * Names three item kinds: Description, Attribute and Condtion.
 */
namespace MiraTix.CALTETIA.Common 
{
    public enum enumItemType
    {
        Description,
        Attribute,
        Condtion
    }

}
