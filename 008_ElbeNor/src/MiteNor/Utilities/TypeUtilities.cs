using System;
using System.Collections.Generic;
using System.Linq; //  can't use any of the .ToArray()/.Cast()/etc extensions, which are all we need for this, without this
using System.Reflection;
using System.Collections;// This is required for the IEnumerator

namespace MiteNor.Utilities
{
    public class TypeUtilities
    {
        /// <summary>
        /// Create a strongly-typed IEnumerable whose value is at least enumerated in the smallest risonable type (or object) possible
        /// </summary>
        public static IEnumerable CreateDynamicallyTypedList(IEnumerable source)
        {
            //  Find the type of IEnumerable
            Type commonType = GetCommonBaseClass(source);

            //  Get the List Definition
            Type genericListType = typeof(List<>).MakeGenericType(new Type[] { commonType });
            //  Create the list
            MethodInfo addMethod = genericListType.GetMethod("Add");
            // The element type is known only at run time, so the list is built and filled through
            // reflection.
            object newList = genericListType.GetConstructor(Type.EmptyTypes).Invoke(null);
            foreach (object o in source)
            {
                addMethod.Invoke(newList, new object[] { o });
            }
            // Typed as IEnumerable, but at run time it is a List of the common type.
            return (IEnumerable)newList;
        }

        /// <summary>
        /// Uses runtime element types only; an empty sequence gives object.
        /// </summary>
        public static Type GetCommonBaseClass(IEnumerable e)
        {
            return GetCommonBaseClass(e.Cast<object>().Select(o => (o.GetType())).ToArray());
        }

        public static Type GetCommonBaseClass(Type[] types)
        {
            if (types.Length == 0)
                return typeof(object);

            Type ret = types[0];

            // Only base classes are walked, never interfaces: [Button, CheckBox] gives ButtonBase,
            // [int, long] gives ValueType.
            for (int i = 1; i < types.Length; ++i)
            {
                // A base of the current result replaces it, e.g. [Button, Control] gives Control.
                if (types[i].IsAssignableFrom(ret))
                    ret = types[i];
                else
                {
                    // This will always terminate when ret == typeof(object)
                    while (!ret.IsAssignableFrom(types[i]))
                        ret = ret.BaseType;
                }
            }

            return ret;
        }
    }
}
