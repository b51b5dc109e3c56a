/*
 * TemplateManager uses Default as no suffix, and the other names as suffixes.
 */
namespace MiraTix.Manager
{
    public enum MobilePropertyType
    {
        Default = 0,
        Start = 1,
        End = 2,
    }
}
