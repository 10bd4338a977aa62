/*
 * Reads and writes properties and calls methods by name through reflection on the object's runtime
 * type. The property helpers return null or false when the object is null or has no public
 * property of that name; InvokeMethod has no such checks.
 */
using System;
using System.Reflection;

namespace TIPortal
{
    public class Reflection
    {
        public static object GetPropertyValue(object Obj, string Name)
        {
            return GetPropertyValue(Obj, Name, null);
        }

        public static object GetPropertyValue(object Obj, string Name, object[] index)
        {
            object varRetOfMeth = null;
            if (Obj != null)
            {
                Type type = Obj.GetType();
                // Type.GetProperty(string) matches public properties by exact, case-sensitive name
                // and throws AmbiguousMatchException when more than one matches.
                PropertyInfo property = type.GetProperty(Name);
                if (property != null)
                {
                    // index stays null for ordinary properties and carries the key values for an
                    // indexed one.
                    varRetOfMeth = property.GetValue(Obj, index);
                }
            }
            return varRetOfMeth;
        }

        public static bool SetPropertyValue(Object Obj, String Name, Object Value)
        {
            return SetPropertyValue(Obj, Name, Value, null);
        }

        public static bool SetPropertyValue(Object Obj, String Name, Object Value, Object[] index)
        {
            Boolean blnRetOfMeth = false;
            if (Obj != null)
            {
                Type type = Obj.GetType();
                PropertyInfo property = type.GetProperty(Name);
                if (property != null)
                {
                    // true means only that a property was found and set; an exception from its
                    // setter or from a wrong Value type propagates.
                    property.SetValue(Obj, Value, index);
                    blnRetOfMeth = true;
                }
            }
            return blnRetOfMeth;
        }

        public static object InvokeMethod(object Obj, string MethodName, Object[] Params)
        {
            Type type = Obj.GetType();
            // GetMethod finds a public method by name only, so overloads of that name raise
            // AmbiguousMatchException, and an unknown name leaves method null for the next line.
            MethodInfo method = type.GetMethod(MethodName);
            return method.Invoke(Obj, Params);
        }
    }
}
