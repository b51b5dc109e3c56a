/*
 * Freezable holder for one object in its Data dependency property.
 * DirInfoToStringConverter.SetCurrentDir accepts an instance as its converter parameter and reads
 * Data as the ExplorerWindowViewModel.
 */
using System.Windows;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer.Data
{
    public class StaticReferenceObject : Freezable
    {
        #region Data
        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), 
            typeof(StaticReferenceObject), new UIPropertyMetadata(null));
        #endregion

        protected override Freezable CreateInstanceCore()
        {
            return new StaticReferenceObject();
        }
    }
}
