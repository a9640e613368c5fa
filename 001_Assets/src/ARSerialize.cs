using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class ARSerialize
{
    private static void SerializeRecursive(Dictionary<string, object> dict, object o,
                string fieldname, Type otype)
    {
        if (o == null)
        {
            dict.Add(fieldname, null);
            return;
        }

        if (otype.FullName.StartsWith("UnityEngine.") && otype.IsClass == true)
        {
            return;
        }

#if true
        if (o is IDictionary)
        {
            Debug.Log("Underconstruction(only primitives or string) : IDictionary" +
                "(" + otype.FullName + ", " + fieldname + ")");
            Dictionary<object, object> idictobj = new Dictionary<object, object>();
            dict.Add(fieldname, idictobj);


            {
                IDictionary idict = (IDictionary)o;
                foreach (object k in idict.Keys)
                {
                    object v = idict[k];
                    if (k.GetType().IsPrimitive == true || k.GetType() == typeof(string))
                    {
                        if (v != null && (v.GetType().IsPrimitive == true || v.GetType() == typeof(string)))
                        {
                            idictobj.Add(k, v);
                        }
                    }
                }
            }
        }

        else
#endif
        if (o is IList || otype.IsArray == true)
        {
            List<object> list = new List<object>();
            dict.Add(fieldname, list);

            foreach (object item in (IList)o)
            {
                if (item == null)
                {
                    list.Add(null);
                }
                else if (item.GetType().IsEnum == true)
                {
                    list.Add(item.ToString());
                }
                else if (item.GetType().IsPrimitive == true || item.GetType() == typeof(string))
                {
                    list.Add(item);
                }
                else if (item.GetType().IsClass == true ||
                    (item.GetType().IsPrimitive == false && item.GetType().IsValueType == true))
                {
                    Dictionary<string, object> dicttemp = new Dictionary<string, object>();
                    list.Add(dicttemp);

                    FieldInfo[] fields = item.GetType().GetFields(
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance
                        | BindingFlags.GetField | BindingFlags.GetProperty);

                    for (int i = 0; i < fields.Length; ++i)
                    {
                        SerializeRecursive(dicttemp, fields[i].GetValue(item),
                            fields[i].Name, fields[i].FieldType);
                    }
                }
            }
        }
        else if (otype.IsEnum == true)
        {
            dict.Add(fieldname, o.ToString());
        }
        else if (otype.IsPrimitive == true || otype == typeof(string))
        {
            dict.Add(fieldname, o);
        }
        else if (otype.IsClass == true ||
            (otype.IsPrimitive == false && otype.IsValueType == true))
        {
            Dictionary<string, object> dicttemp = new Dictionary<string, object>();
            dict.Add(fieldname, dicttemp);

            FieldInfo[] fields = o.GetType().GetFields(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance
                | BindingFlags.GetField | BindingFlags.GetProperty);

            for (int i = 0; i < fields.Length; ++i)
            {
                SerializeRecursive(dicttemp, fields[i].GetValue(o), fields[i].Name,
                    fields[i].FieldType);
            }
        }
        else
        {
            Debug.Log("Unknown type : " + otype.FullName);
        }
    }

    public static Dictionary<string, object> Serialize(object obj)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        Type callertype = obj.GetType();
        {
            FieldInfo[] fields = callertype.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance
                | BindingFlags.GetField | BindingFlags.GetProperty);

            for (int i = 0; i < fields.Length; ++i)
            {
                if (fields[i].IsLiteral == true)
                {
                    continue;
                }

                if (fields[i].FieldType.FullName.StartsWith("UnityEngine.") && fields[i].FieldType.IsClass == true)
                {
                    continue;
                }

                SerializeRecursive(dict, fields[i].GetValue(obj), fields[i].Name,
                    fields[i].FieldType);
            }
        }
        return dict;
    }

    private static void DeserializeArray(List<object> list, ref object o, string fieldname,
                    Type otype)
    {
        Type etype = otype.GetElementType();
        Array temparray = Array.CreateInstance(etype, list.Count);

        o = temparray;

        for (int i = 0; i < list.Count; ++i)
        {
            object item = list[i];
            if (etype.IsEnum == true)
            {
                temparray.SetValue(Enum.Parse(etype, (string)item), i);
            }
            else if (etype.IsPrimitive == true || etype == typeof(string))
            {
                temparray.SetValue(item, i);
            }
            else if (item == null)
            {
                temparray.SetValue(null, i);
            }
            else if (etype.IsClass == true ||
                (etype.IsPrimitive == false && etype.IsValueType == true))
            {
                object newobj = Activator.CreateInstance(etype);
                temparray.SetValue(newobj, i);

                FieldInfo[] fields = etype.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance
                    | BindingFlags.GetField | BindingFlags.GetProperty);
                for (int j = 0; j < fields.Length; ++j)
                {
                    object fieldobj = fields[j].GetValue(newobj);

                    DeserializeRecursive(((Dictionary<string, object>)list[i]),
                        ref fieldobj, fields[j].Name, fields[j].FieldType);

                    if (fields[j].FieldType == typeof(int))
                    {
                        fields[j].SetValue(newobj, Convert.ToInt32(fieldobj));
                    }
                    else if (fields[j].FieldType == typeof(float))
                    {
                        fields[j].SetValue(newobj, Convert.ToSingle(fieldobj));
                    }
                    else
                    {
                        fields[j].SetValue(newobj, fieldobj);
                    }
                }
            }
        }
    }

    private static void DeserializeIList(List<object> list, ref object o, string fieldname,
                    Type otype)
    {
        object target = o;
        if (o == null)
        {
            target = Activator.CreateInstance(otype);
            o = target;
        }

        PropertyInfo pi = otype.GetProperty("Item", new Type[] { typeof(int) });
        Type etype = pi.PropertyType;

        for (int i = 0; i < list.Count; ++i)
        {
            object item = list[i];
            if (etype.IsEnum)
            {
                ((IList)target).Add(Enum.Parse(etype, (string)item));
            }
            else if (etype.IsPrimitive == true || etype == typeof(string))
            {
                ((IList)target).Add(Convert.ChangeType(item, etype));
            }
            else if (item == null)
            {
                ((IList)target).Add(null);
            }
            else if (etype.IsClass == true ||
                (etype.IsPrimitive == false && etype.IsValueType == true))
            {
                object newobj = Activator.CreateInstance(etype);

                FieldInfo[] fields = etype.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance
                    | BindingFlags.GetField | BindingFlags.GetProperty);
                for (int j = 0; j < fields.Length; ++j)
                {
                    object fieldobj = fields[j].GetValue(newobj);

                    DeserializeRecursive(((Dictionary<string, object>)list[i]),
                        ref fieldobj, fields[j].Name, fields[j].FieldType);

                    if (fields[j].FieldType == typeof(int))
                    {
                        fields[j].SetValue(newobj, Convert.ToInt32(fieldobj));
                    }
                    else if (fields[j].FieldType == typeof(float))
                    {
                        fields[j].SetValue(newobj, Convert.ToSingle(fieldobj));
                    }
                    else
                    {
                        fields[j].SetValue(newobj, fieldobj);
                    }
                }
                ((IList)target).Add(newobj);
            }
        }
    }

    private static void DeserializeRecursive(Dictionary<string, object> dict,
                        ref object o, string fieldname, Type otype)
    {
        if (dict.ContainsKey(fieldname) == false || dict[fieldname] == null)
        {
            o = null;
            return;
        }

        if (otype.FullName.StartsWith("UnityEngine.") && otype.IsClass == true)
        {
            return;
        }

#if true
        if (o is IDictionary || typeof(IDictionary).IsAssignableFrom(otype))
        {
            Debug.Log("Underconstruction(only <string,int>) : IDictionary" +
                "(" + otype.FullName + ", " + fieldname + ")");
            o = Activator.CreateInstance(otype);

            {
                IDictionary tmpdict = (IDictionary)dict[fieldname];

                foreach (object k in tmpdict.Keys)
                {
                    object v = tmpdict[k];
                    if (k.GetType().IsPrimitive == true || k.GetType() == typeof(string))
                    {
                        if (v.GetType().IsPrimitive == true || v.GetType() == typeof(string))
                        {
                            // only <string,int>
                            ((IDictionary)o).Add(Convert.ToString(k), Convert.ToInt32(v));
                        }
                    }
                }
            }
        }

        else
#endif
            if (otype.IsArray == true)
        {
            DeserializeArray((List<object>)dict[fieldname], ref o, fieldname, otype);
        }

        else if (o is IList || typeof(IList).IsAssignableFrom(otype))
        {
            DeserializeIList((List<object>)dict[fieldname], ref o, fieldname, otype);
        }
        else if (otype.IsEnum == true)
        {
            o = Enum.Parse(otype, (string)dict[fieldname]);
        }
        else if (otype.IsPrimitive == true || otype == typeof(string))
        {
            o = dict[fieldname];
        }
        else if (otype.IsClass == true ||
            (otype.IsPrimitive == false && otype.IsValueType == true))
        {
            if (o == null)
            {
                o = Activator.CreateInstance(otype);
            }
            FieldInfo[] fields = otype.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance
                            | BindingFlags.GetField | BindingFlags.GetProperty);
            for (int i = 0; i < fields.Length; ++i)
            {
                if (fields[i].IsLiteral == true)
                {
                    continue;
                }

                object fieldobj = o != null ? fields[i].GetValue(o) : null;
                DeserializeRecursive((Dictionary<string, object>)dict[fieldname], ref fieldobj,
                    fields[i].Name, fields[i].FieldType);

                if (fields[i].FieldType == typeof(int))
                {
                    fields[i].SetValue(o, Convert.ToInt32(fieldobj));
                }
                else if (fields[i].FieldType == typeof(float))
                {
                    fields[i].SetValue(o, Convert.ToSingle(fieldobj));
                }
                else
                {
                    fields[i].SetValue(o, fieldobj);
                }
            }
        }
        else
        {
            Debug.Log("Unknown type : " + otype.FullName);
        }
    }

    public static void Deserialize(ref object obj, Dictionary<string, object> dict)
    {
        Type objtype = obj.GetType();
        FieldInfo[] fields = objtype.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance
            | BindingFlags.GetField | BindingFlags.GetProperty);

        for (int i = 0; i < fields.Length; ++i)
        {
            if (fields[i].IsLiteral == true)
            {
                continue;
            }

            if (fields[i].FieldType.FullName.StartsWith("UnityEngine.") && fields[i].FieldType.IsClass == true)
            {
                continue;
            }

            object fieldobj = fields[i].GetValue(obj);
            if (fieldobj == null)
            {
                if (fields[i].FieldType == typeof(string))
                {
                    fieldobj = string.Empty;
                }
                else if (fields[i].FieldType.BaseType != typeof(Array))
                {
                    fieldobj = Activator.CreateInstance(fields[i].FieldType);
                }
            }

            DeserializeRecursive(dict, ref fieldobj, fields[i].Name, fields[i].FieldType);

            if (fields[i].FieldType == typeof(int))
            {
                fields[i].SetValue(obj, Convert.ToInt32(fieldobj));
            }
            else if (fields[i].FieldType == typeof(float))
            {
                fields[i].SetValue(obj, Convert.ToSingle(fieldobj));
            }
            else
            {
                fields[i].SetValue(obj, fieldobj);
            }
        }
    }
}
