/*
 * Exposes one WPF dependency property, TurnOffAnimations, which defaults to false; the CLR
 * property only wraps GetValue and SetValue on the registered property.
 */
using System.Windows;

namespace ElbeNor.Model {
	public class GlobalProperties : DependencyObject {
		public static readonly DependencyProperty TurnOffAnimationsProperty =
			DependencyProperty.Register( "TurnOffAnimations", typeof( bool ), typeof( GlobalProperties ), new UIPropertyMetadata( false ) );

		public bool TurnOffAnimations {
			get { return (bool)this.GetValue( GlobalProperties.TurnOffAnimationsProperty ); }
			set { this.SetValue( GlobalProperties.TurnOffAnimationsProperty, value ); }
		}
	}
}
