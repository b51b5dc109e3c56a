/*
 * A DelegateCommand typed on IExplorerObjectInfo that adds no behaviour; both constructors pass
 * execute and an optional canExecute straight to the base.
 */
using System;
using ViewModelSupport;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer
{
    public class ExplorviewOpenCommand : DelegateCommand<IExplorerObjectInfo>
    {
        public ExplorviewOpenCommand(Action<IExplorerObjectInfo> execute)
            : base(execute) { }

        public ExplorviewOpenCommand(Action<IExplorerObjectInfo> execute, Predicate<IExplorerObjectInfo> canExecute = null)
            : base(execute, canExecute) { }
    }
}
