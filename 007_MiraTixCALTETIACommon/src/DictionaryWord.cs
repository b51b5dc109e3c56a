/*
 * Base for dictionary words: a name with overridable modified and deleted flags.
 */
namespace MiraTix.CALTETIA.Common
{
    public abstract class DictionaryWord
    {
        public virtual string Name { get; set; }

        public virtual bool IsModified { get; set; }

        public virtual bool IsDeleted { get; set; }

    }
}
