/*
 * Copies matching public fields from one object to another by reflection.
 */
using UnityEngine;
using System.Reflection;
using System;

public class Reflect
{
    public static void CopyValuesAndStrings(object obj1, object obj2)
    {
        Type srcType = obj1.GetType();
        Type targetType = obj2.GetType();
        FieldInfo[] srcFields = srcType.GetFields();
        foreach (FieldInfo srcField in srcFields)
        {
            // Only value-type and string fields are copied, so reference fields are never shared;
            // a field is set only when the target has one with the same name and exact type.
            if ((srcField.FieldType.IsValueType) ||
                (srcField.FieldType == typeof(string)))
            {
                FieldInfo targetField = targetType.GetField(srcField.Name);
                if ((targetField != null) && (targetField.FieldType == srcField.FieldType))
                {
                    targetField.SetValue(obj2, srcField.GetValue(obj1));
                }
            }
        }
    }
}
