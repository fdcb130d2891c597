/*
 * Adds Get, which returns the stored value, or the type's default value when the key is absent.
 */
using System.Collections.Generic;

/// <summary>
/// Ditionary的扩展
/// </summary>
public static class IDictionaryEx
{

    public static TValue Get<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key)
    {
        if (dic.ContainsKey(key))
            return dic[key];
        return default(TValue);
    }

}
