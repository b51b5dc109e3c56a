using System;
using System.Collections.Generic;
using System.Linq; //  This is a requirement to Ienumerable<>
using System.Windows;// Geting The DependencyObject objects here.

namespace MiteNor.Utilities
{
    public static class LogicalTreeExtensions
    {
        /// <summary>
        /// Starts at the parent, so d itself is never returned; the nearest match up the logical
        /// tree wins.
        /// </summary>
        public static T GetLogicalAncestor<T>(this DependencyObject d) where T : class
        {
            for (DependencyObject o = LogicalTreeHelper.GetParent(d); o != null; o = LogicalTreeHelper.GetParent(o))
            {
                //  are you looking for me?
                T t = o as T;
                if (t != null) return t;
            }
            //  nope nothing worked
            return null;
        }

        /// <summary>
        /// Matches the exact runtime type only; subclasses of type are passed over, unlike the
        /// generic overload.
        /// </summary>
        public static DependencyObject GetLogicalAncestor(this DependencyObject d, Type type)
        {
            for (DependencyObject o = LogicalTreeHelper.GetParent(d); o != null; o = LogicalTreeHelper.GetParent(o))
            {
                //  are you looking for me?
                if (o.GetType() == type) return o;
            }
            //  nope nothing worked
            return null;
        }

        /// <summary>
        /// Given a DependencyObject, will go down the tree until it finds one that of type T. If not found, returns null.
        /// </summary>
        public static T GetLogicalDescendent<T>(this DependencyObject d) where T : DependencyObject
        {
            // FirstOrDefault stops the lazy walk at the first match, so the rest of the tree is
            // not visited.
            return d.GetLogicalDescendents<T>().FirstOrDefault(); //  there's already a test in here for inappropriate type
        }

        /// <summary>
        /// Given a DependencyObject, will go down the tree returning all objects; will return IEnumerable of expected type T
        /// but will result in an empty enumeration if no objects of type T are found.
        /// </summary>
        public static IEnumerable<T> GetLogicalDescendents<T>(this DependencyObject d) where T : DependencyObject
        {
            //  if not found yet, try going down the tree
            if (d == null)
                yield return null;
            else
            {
                // Logical children can include plain content such as strings; only
                // DependencyObjects are followed.
                foreach (var child in LogicalTreeHelper.GetChildren(d))
                {
                    if (child is DependencyObject)
                    {
                        DependencyObject dChild = (DependencyObject)child;
                        if (dChild is T)
                            yield return (T)dChild;
                        // Depth-first, so a parent comes before its own descendants.
                        foreach (var subchild in dChild.GetLogicalDescendents<T>()) yield return subchild;
                    }
                }
            }
        }
    }
}
