using System;
using System.Collections.Generic;
using System.Linq; //  This is a requirement to Ienumerable<>
using System.Windows;// Geting The DependencyObject objects here.
using System.Windows.Media;

namespace MiteNor.Utilities
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Starts at the parent, so d itself is never returned; the nearest visual ancestor wins,
        /// including template parts.
        /// </summary>
        public static T GetVisualAncestor<T>(this DependencyObject d) where T : class
        {
            for (DependencyObject o = VisualTreeHelper.GetParent(d); o != null; o = VisualTreeHelper.GetParent(o))
            {
                //  are you looking for me?
                T t = o as T;
                if (t != null) return t;
            }
            //  nope nothing worked
            return null;
        }

        /// <summary>
        /// Exact runtime type only; a subclass of type does not match.
        /// </summary>
        public static DependencyObject GetVisualAncestor(this DependencyObject d, Type type)
        {
            for (DependencyObject o = VisualTreeHelper.GetParent(d); o != null; o = VisualTreeHelper.GetParent(o))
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
        public static T GetVisualDescendent<T>(this DependencyObject d) where T : DependencyObject
        {
            // FirstOrDefault ends the lazy walk at the first match in depth-first order.
            return d.GetVisualDescendents<T>().FirstOrDefault(); //  there's already a test in here for inappropriate type
        }

        /// <summary>
        /// Given a DependencyObject, will go down the tree returning all objects; will return IEnumerable of expected type T
        /// but will result in an empty enumeration if no objects of type T are found.
        /// </summary>
        public static IEnumerable<T> GetVisualDescendents<T>(this DependencyObject d) where T : DependencyObject
        {
            /**
             * Imporatant to notice the VisualTreeHelper is used.  This is required for shapes and geometry.
             * 
             */
            //  if not found yet, try going down the tree
            int count = VisualTreeHelper.GetChildrenCount(d);
            // d must be a Visual or Visual3D for VisualTreeHelper; a leaf has count zero and
            // yields nothing.
            for (int i = 0; i < count; ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(d, i); //  example - grid might fall in here
                if (child is T)
                    yield return (T)child;
                // Depth-first, so each child comes before its own descendants and before its next
                // sibling.
                foreach (T subchild in child.GetVisualDescendents<T>()) yield return subchild;
            }
        }
    }
}
