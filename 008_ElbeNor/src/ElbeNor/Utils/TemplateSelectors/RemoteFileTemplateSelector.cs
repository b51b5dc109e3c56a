/*
 * Chooses a RemoteFile item's data template from its Task value, looking the template up by
 * resource key so that invalid files, files needing an address and all others render differently.
 */
using System.Windows;
using System.Windows.Controls;

using ElbeNor.Model;


namespace ElbeNor.Utils.TemplateSelectors
{
    public class RemoteFileTemplateSelector : DataTemplateSelector
    {

        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            RemoteFile remoteFile = item as RemoteFile;
            ContentPresenter cp = container as ContentPresenter;
            DataTemplate greatDT = new DataTemplate();

            // Null or non-RemoteFile items get an empty template.
            if (remoteFile == null)
                return greatDT;

            if(remoteFile.Task == ElbeNor.Model.RemoteFile.Tasks.InValid)
            {
                // The container must be a ContentPresenter here, because cp is dereferenced;
                // FindResource searches outward from it and throws if the key is not found.
                greatDT = cp.FindResource("InvalidFileTemplate") as DataTemplate;
            }
            else if(remoteFile.Task == ElbeNor.Model.RemoteFile.Tasks.InsertAddress)
            {
                greatDT = cp.FindResource("InsertAddressTemplate") as DataTemplate;
            }
            else
            {
                greatDT = cp.FindResource("DefaultFileTemplate") as DataTemplate;
            }
            
            return greatDT;

        }
        
    }
}
