namespace ElbeNor
{
    /// <summary>
    /// What the app was started with: the user to load (/u, -1 for none) and the inspections to
    /// open (/i, "a|b").
    /// </summary>
    public static class Program
    {
        public static int UserToLoad = -1;
        public static string PendingInspections = string.Empty;
    }
}
