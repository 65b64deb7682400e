/*
 * Makes deep copies of object graphs by walking their fields through reflection. Clone starts a
 * map from originals to copies, keyed by reference identity. Copy checks that map first, so each
 * object is copied once, shared references stay shared and cycles end. Immutable-like values and
 * delegates are returned as they are. Arrays are cloned and then their elements are copied through
 * CopyElements. Any other object is created without running a constructor, and then each field
 * declared along its base chain is filled in.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace CECommon
{
    /// <summary>
    /// Deep copies of settings objects, field by field, as a binary serializer copied them:
    /// shared references stay shared in the copy, events and delegates are not copied
    /// </summary>
    public static class ObjectCopier
    {
        public static T Clone<T>(T source)
        {
            // Keying by identity means two distinct objects that compare equal still get separate
            // copies.
            return (T)Copy(source, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }

        static object Copy(object source, Dictionary<object, object> copies)
        {
            if (source == null)
                return null;
            Type type = source.GetType();
            // Values of these types are returned as the same instance and are never duplicated.
            if (type.IsPrimitive || type.IsEnum || source is string || source is decimal || source is DateTime || source is Guid
                || source is Type || source is MemberInfo || source is Delegate)
                return source;
            if (copies.TryGetValue(source, out object existing))
                return existing;

            if (source is Array array)
            {
                // Array.Clone gives a shallow copy with the same shape and bounds. The copy is
                // registered before its elements are copied, so an element that refers back to the
                // array gets the copy.
                Array arrayCopy = (Array)array.Clone();
                copies[source] = arrayCopy;
                // Array.Clone has already copied primitive elements. Strings, structs and objects
                // go through Copy one at a time.
                if (!type.GetElementType().IsPrimitive)
                {
                    int[] index = new int[array.Rank];
                    CopyElements(array, arrayCopy, 0, index, copies);
                }
                return arrayCopy;
            }

            // No constructor runs, so the copy holds only the field values set below.
            object copy = RuntimeHelpers.GetUninitializedObject(type);
            // Only reference types are registered, so a boxed value gets a fresh copy each time it
            // is met.
            if (!type.IsValueType)
                copies[source] = copy;
            // Using DeclaredOnly on each type up the BaseType chain reaches the private fields of
            // base classes, which GetFields on the derived type alone would miss.
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Fields of delegate type, including event backing fields, stay null in the
                    // copy.
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                        continue;
                    field.SetValue(copy, Copy(field.GetValue(source), copies));
                }
            }
            return copy;
        }

        static void CopyElements(Array source, Array target, int dimension, int[] index, Dictionary<object, object> copies)
        {
            // Each dimension runs from its lower to its upper bound, recursing until index holds a
            // full position. For a 2x3 array that gives [0,0], [0,1], [0,2], [1,0] and so on.
            for (int i = source.GetLowerBound(dimension); i <= source.GetUpperBound(dimension); i++)
            {
                index[dimension] = i;
                if (dimension < source.Rank - 1)
                    CopyElements(source, target, dimension + 1, index, copies);
                else
                    target.SetValue(Copy(source.GetValue(index), copies), index);
            }
        }
    }
}
