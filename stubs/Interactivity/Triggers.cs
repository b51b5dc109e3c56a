// Stand-in for Blend's System.Windows.Interactivity and Microsoft.Expression.Interactivity.Core:
// only the data trigger the desktop app derives from, the element's trigger list (Interaction.Triggers)
// and the action that moves it to a visual state. A trigger is attached to an element and runs its
// actions; a data trigger runs them when its Binding equals its Value.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    public abstract class TriggerAction
    {
        /// <summary>The element that the action's trigger is attached to.</summary>
        public DependencyObject AssociatedObject { get; internal set; }

        public abstract void Invoke(object parameter);
    }

    /// <summary>The triggers of an element, attached to it as they are added.</summary>
    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction));

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(obj);
                // As the element's value the collection and its triggers bind in the element's data context.
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }

    public class TriggerCollection : FreezableCollection<TriggerBase>
    {
        internal TriggerCollection(DependencyObject owner)
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (s, e) =>
            {
                if (e.NewItems == null || owner == null) return;
                foreach (TriggerBase trigger in e.NewItems) trigger.Attach(owner);
            };
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection(null);
        }
    }

    [ContentProperty("Actions")]
    public abstract class TriggerBase : Freezable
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
            foreach (TriggerAction action in Actions)
            {
                action.AssociatedObject = AssociatedObject;
                action.Invoke(parameter);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)System.Activator.CreateInstance(GetType());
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

    /// <summary>Moves the trigger's element to the visual state named StateName, of the groups that it holds.</summary>
    public class GoToStateAction : TriggerAction
    {
        public string StateName { get; set; }

        public override void Invoke(object parameter)
        {
            if (AssociatedObject is FrameworkElement element) VisualStateManager.GoToElementState(element, StateName, true);
        }
    }
}
