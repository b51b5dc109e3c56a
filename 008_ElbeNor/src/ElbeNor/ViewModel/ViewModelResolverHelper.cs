namespace ElbeNor.ViewModel
{
    using System;
    using System.Windows;

    public class ViewModelResolverHelper
    {
        /// <summary>
        /// Support for Blend: A workaround to get ViewModelLocator as a static ResourceDictionary within a Control to be recognized by 
        /// Expression Blend and useable for Design.
        /// </summary>
        /// <param name="control">The UI Control to behave as Binding Source for DataContext</param>
        /// <param name="ViewModelLocator">The ViewModelLocator Namespace to useable in Expression Blend for Design Binding</param>
        public static void CreateStaticViewModelLocatorForDesigner(FrameworkElement control, object ViewModelLocator)
        {
            // Only when running inside the Blend 4 designer is the locator added as the
            // "ViewModelLocator" resource. At runtime nothing is added. A second call on the same
            // control throws on the duplicate key.
            if (AppDomain.CurrentDomain.BaseDirectory.Contains("Blend 4"))
                control.Resources.Add("ViewModelLocator", ViewModelLocator);
        }
    }
}
