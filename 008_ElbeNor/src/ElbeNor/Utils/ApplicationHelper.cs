/*
 * Holds a single process-wide NavigationService in a static field, so any code can set or read it.
 */
using System.Windows.Navigation;

namespace ElbeNor.Utils
{
    public static class ApplicationHelper
    {
        static NavigationService _navigationService;
        public static NavigationService NavigationService
        {
            get { return _navigationService; }
            set { _navigationService = value; }
        }
    }
}
