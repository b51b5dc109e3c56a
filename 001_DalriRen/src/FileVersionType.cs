/*
 * Defines five named categories for kinds of file version entries.
 */
namespace DalriRen
{
    public enum FileVersionType
    {
        File,
        Data,
        Exe,
        Link,
        Outstanding
    }
}
