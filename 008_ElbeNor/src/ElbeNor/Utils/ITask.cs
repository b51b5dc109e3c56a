namespace ElbeNor.Utils
{
    /// <summary>A piece of work the background queue runs.</summary>
    public interface ITask
    {
        void RunTask();
    }
}
