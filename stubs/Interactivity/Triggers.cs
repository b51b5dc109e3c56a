// Stand-in for Blend's System.Windows.Interactivity and Microsoft.Expression.Interactivity.Core:
// only the data trigger the desktop app derives from. A trigger is attached to an object and runs
// its actions; a data trigger runs them when its Binding equals its Value.
using System.Collections.Generic;
using System.Windows;

namespace System.Windows.Interactivity
{
    public abstract class TriggerAction
    {
        public abstract void Invoke(object parameter);
    }

    public abstract class TriggerBase : DependencyObject
    {
        public DependencyObject AssociatedObject { get; private set; }
        public List<TriggerAction> Actions { get; } = new List<TriggerAction>();

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in Actions) action.Invoke(parameter);
        }
    }
}

namespace Microsoft.Expression.Interactivity.Core
{
    using System.Windows.Interactivity;

    public class DataTrigger : TriggerBase
    {
        public static readonly DependencyProperty BindingProperty =
            DependencyProperty.Register("Binding", typeof(object), typeof(DataTrigger), new PropertyMetadata(null, (d, e) => ((DataTrigger)d).EvaluateBindingChange(e)));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(DataTrigger), new PropertyMetadata(null, (d, e) => ((DataTrigger)d).EvaluateBindingChange(e)));

        public object Binding
        {
            get { return GetValue(BindingProperty); }
            set { SetValue(BindingProperty, value); }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected virtual void EvaluateBindingChange(object args)
        {
            if (AssociatedObject != null && Equals(Binding?.ToString(), Value?.ToString()))
            {
                InvokeActions(args);
            }
        }
    }
}
