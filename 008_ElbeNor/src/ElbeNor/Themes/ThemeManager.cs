/*
 * Loads a colour scheme from a XAML resource dictionary and copies its entries into the
 * application-wide resources. Switching schemes therefore replaces colours in place, and errors
 * while loading are logged instead of thrown.
 */
using System;
using System.Windows;
using ElneVo;

namespace ElbeNor.Themes
{
    public static class ThemeManager
    {
        public const string LIGHT_SCHEME = "Themes/LightColours.xaml";
        public const string DARK_SCHEME = "Themes/DarkColours.xaml";

        public static void LoadColourScheme(Uri colourSchemeXAML)
        {
            try
            {
                ResourceDictionary colourScheme = new ResourceDictionary { Source = colourSchemeXAML };
                if (colourScheme == null) return;

                foreach (var key in colourScheme.Keys)
                {
                    string keyString = key.ToString();
                    // A null lookup means the key is absent, so it is added; otherwise the
                    // existing entry is overwritten with the scheme's value.
                    if (Application.Current.Resources[keyString.ToString()] == null)
                    {
                        Application.Current.Resources.Add(key, colourScheme[keyString]);
                    }
                    else
                    {
                        Application.Current.Resources[keyString.ToString()] = colourScheme[keyString];
                    }
                }
            }
            catch (Exception ex)
            {
                // Entries copied before a failure, such as an unreadable source, stay in the
                // application resources.
                DebugLogger.Logger.Append(ex);
            }
        }
    }
}
