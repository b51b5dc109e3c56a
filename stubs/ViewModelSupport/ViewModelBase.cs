// Stand-in for the outside ViewModelSupport library: only what the desktop app calls.
// A view model keeps its property values by name and raises PropertyChanged when one is set. Each
// method Execute_X (with or without a parameter), with CanExecute_X when there is one, is bound as
// the command X. A method marked [DependsUpon("P")] runs when P changes; on CanExecute_X it makes
// the command X ask again.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;

namespace ViewModelSupport
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
    public class DependsUponAttribute : Attribute
    {
        public DependsUponAttribute(string propertyName)
        {
            DependencyName = propertyName;
        }

        public string DependencyName { get; private set; }
    }

    public interface IViewModelResolver
    {
        object Resolve(string viewModelName);
    }

    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public DelegateCommand(Action execute) : this(o => execute(), null)
        {
        }

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DelegateCommand<T> : DelegateCommand
    {
        public DelegateCommand(Action<T> execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Predicate<T> canExecute)
            : base(o => execute((T)o), canExecute == null ? (Predicate<object>)null : o => canExecute((T)o))
        {
        }
    }

    public abstract class ViewModelBase : DynamicObject, INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, DelegateCommand> _commands = new Dictionary<string, DelegateCommand>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T Get<T>(Expression<Func<T>> property, T @default = default(T))
        {
            return Get(NameOf(property), @default);
        }

        protected T Get<T>(string name, T @default = default(T))
        {
            lock (_values)
            {
                object value;
                return _values.TryGetValue(name, out value) ? (T)value : @default;
            }
        }

        protected void Set<T>(Expression<Func<T>> property, T value)
        {
            Set(NameOf(property), value);
        }

        protected void Set<T>(string name, T value)
        {
            lock (_values)
            {
                object old;
                if (_values.TryGetValue(name, out old) && Equals(old, value)) return;
                _values[name] = value;
            }
            RaisePropertyChanged(name);
        }

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            foreach (MethodInfo method in Dependents(GetType())[name])
            {
                if (method.Name.StartsWith("CanExecute_"))
                    Command(method.Name.Substring("CanExecute_".Length))?.RaiseCanExecuteChanged();
                else if (method.GetParameters().Length == 0)
                    method.Invoke(this, null);
            }
        }

        private static readonly Dictionary<Type, ILookup<string, MethodInfo>> _dependents = new Dictionary<Type, ILookup<string, MethodInfo>>();

        /// <summary>The type's [DependsUpon] methods by the property they depend on, read once per type.</summary>
        private static ILookup<string, MethodInfo> Dependents(Type type)
        {
            lock (_dependents)
            {
                ILookup<string, MethodInfo> dependents;
                if (!_dependents.TryGetValue(type, out dependents))
                {
                    dependents = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .SelectMany(m => m.GetCustomAttributes<DependsUponAttribute>(true).Select(a => new { a.DependencyName, Method = m }))
                        .Distinct().ToLookup(d => d.DependencyName, d => d.Method);
                    _dependents[type] = dependents;
                }
                return dependents;
            }
        }

        /// <summary>The command X of the method Execute_X; null when there is none.</summary>
        private DelegateCommand Command(string name)
        {
            lock (_commands)
            {
                DelegateCommand command;
                if (_commands.TryGetValue(name, out command)) return command;
                MethodInfo execute = GetType().GetMethod("Execute_" + name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (execute == null) return null;
                MethodInfo canExecute = GetType().GetMethod("CanExecute_" + name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                command = new DelegateCommand(
                    p => execute.Invoke(this, execute.GetParameters().Length == 0 ? null : new[] { p }),
                    canExecute == null ? (Predicate<object>)null : p => (bool)canExecute.Invoke(this, canExecute.GetParameters().Length == 0 ? null : new[] { p }));
                _commands[name] = command;
                return command;
            }
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = Command(binder.Name);
            if (result != null) return true;
            lock (_values) return _values.TryGetValue(binder.Name, out result);
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.Name.StartsWith("Execute_")).Select(m => m.Name.Substring("Execute_".Length));
        }

        private static string NameOf<T>(Expression<Func<T>> property)
        {
            return ((MemberExpression)property.Body).Member.Name;
        }
    }
}
