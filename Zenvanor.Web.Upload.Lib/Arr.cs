/*
 * Static extension helpers that turn integer ranges into numeric or formatted arrays, and turn
 * loosely typed sequences into joined strings, typed lists, projections and dictionaries. Every
 * method is stateless and stands alone. The Join helpers share one pattern: they prefix each kept
 * item with the separator, then cut off the first separator. The ToDelimitedString overloads all
 * route into the three-argument form. Select, ToList and ToDictionary let code that holds only a
 * non-generic IEnumerable work with typed elements by casting or converting each item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Collections;

namespace Zenvanor.Web.Upload.Lib
{
    public static class Arr
    {
        /// <summary>
        /// Returns element 0 cast to T, or nullValue when the array is null or has no elements; the
        /// cast throws if element 0 is not a T.
        /// </summary>
        public static T First<T>(this Array arr,T nullValue)
        {
            if (arr == null || arr.Length < 1) return nullValue;
            return (T)arr.GetValue(0);
        }

        public static int[] BuildArrByInt(int start, int end)
        {
            // An inverted range yields an empty array rather than throwing, while start equal to
            // end yields one element.
            if (start > end) return new int[] { };

            // The range is inclusive at both ends, so BuildArrByInt(3, 5) gives length 3 and the
            // values 3, 4, 5.
            int[] arr = new int[end - start + 1];

            int len = arr.Length;
            for (int i = 0; i < len; i++)
            {
                arr[i] = start + i;
            }
            return arr;
        }

        public static string[] BuildArrByInt(int start, int end, string format)
        {
            if (start > end) return new string[] { };
            // A null or empty format falls back to the plain placeholder, so each cell is just the
            // number's default text; with "{0:D2}" and the range 8 to 10 the result is "08", "09",
            // "10".
            if (string.IsNullOrEmpty(format)) format = "{0}";

            string[] arr = new string[end - start + 1];

            int len = arr.Length;
            for (int i = 0; i < len; i++)
            {
                int cell = start + i;
                arr[i] = string.Format(format, cell);
            }
            return arr;
        }

        public static string[,] BuildArrByInt(int start, int end, string[] formats)
        {
            int cols = formats.Length;
            // An inverted range still returns a zero-row array whose column count matches formats,
            // so callers can rely on GetLength(1).
            if (start > end)
                return new string[0,formats.Length];
                
            for (int i = 0; i < cols; i++)
            {
                // Empty entries are replaced inside the caller's own formats array, so the caller
                // sees "{0}" there afterwards.
                if (string.IsNullOrEmpty(formats[i]))
                    formats[i] = "{0}";
            }

            // Row i holds start + i, and column j holds that number formatted with formats[j];
            // formats {"{0}", "No.{0}"} over 1 to 2 gives rows ("1", "No.1") and ("2", "No.2").
            string[,] arr = new string[end - start + 1,cols];

            int len = arr.GetLength(0);
            for (int i = 0; i < len; i++)
            {
                int cell = start + i;
                for (int j = 0; j < cols; j++)
                {
                    arr[i, j] = string.Format(formats[j], cell);
                }
            }
            return arr;
        }

        /// <summary>
        /// 把列表中的单元素连接成一个字符串，并以指定的符号分开
        /// </summary>
        /// <param name="separator">分隔符</param>
        /// <param name="ignore">是否忽略空字符串</param>
        public static string Join(this IEnumerable list, string separator, params bool[] ignore)
        {
            string result = "";
            // With no flag given, the default is to skip empty strings; only the first flag is
            // read.
            bool ignoreEmpty = ignore == null || ignore.Length == 0 || ignore[0];

            foreach (object obj in list)
            {
                // Null items are skipped whatever the flag says.
                if (obj == null) continue;
                string item = obj.ToString();
                if (ignoreEmpty == true && string.IsNullOrEmpty(item)) continue;

                // Each kept item is prefixed with the separator and the leading one is removed
                // afterwards, so {"a", "", "b"} with ", " ends as "a, b".
                result += separator + item;
            }
            if (result != "")
            {
                result = result.Substring(separator.Length);
            }
            return result;
        }

        /// <summary>
        /// 把列表中的单元素连接成一个字符串，并以指定的符号分开
        /// </summary>
        /// <param name="separator">分隔符</param>
        public static string Join(this IEnumerable list, string separator, string leftPart, string rightPart)
        {
            string v = "";
            foreach (object item in list)
            {
                // Null items are dropped, but empty ones are kept and still wrapped, so {1, 2}
                // with separator ",", left "[" and right "]" gives "[1],[2]".
                if (item != null)
                    v += separator + leftPart + item.ToString() + rightPart;
            }
            if (v != "")
            {
                v = v.Substring(separator.Length);
            }
            return v;
        }

        /// <summary>
        /// 返回分隔字符串，默认分隔符 为逗号(,)
        /// </summary>
        /// <param name="s">任意可枚举对象</param>
        public static string ToDelimitedString(this IEnumerable s)
        {
            return ToDelimitedString(s, ",", null);
        }
        /// <summary>
        /// 返回分隔字符串
        /// </summary>
        /// <param name="s">任意可枚举对象</param>
        /// <param name="vDelimeter">分割符</param>
        public static string ToDelimitedString(this IEnumerable s, string vDelimeter)
        {
            return ToDelimitedString(s, vDelimeter, null);
        }
        /// <summary>
        /// 返回带引号并以逗号(,)分隔的字符串
        /// </summary>
        /// <param name="s">任意可枚举对象</param>
        /// <param name="Quotation">引号</param>
        public static string ToDelimitedStringQuote(this IEnumerable s, string Quotation)
        {
            return ToDelimitedString(s, ",", Quotation);
        }

        /// <summary>
        /// 返回带引号的分隔字符串
        /// </summary>
        /// <param name="s">任意可枚举对象</param>
        /// <param name="Delimeter">分割符</param>
        /// <param name="Quotation">引号</param>
        public static string ToDelimitedString(this IEnumerable s, string Delimeter, string Quotation)
        {
            // splitStr starts empty and becomes the delimiter after the first item, so there is no
            // leading delimiter to trim, unlike Join. Empty items are kept, so {"a", "", "b"}
            // gives "a,,b".
            string str = string.Empty;
            string splitStr = string.Empty;
            foreach (object obj in s)
            {
                // A null or empty quotation means no quoting; with "'" the items a and b give
                // "'a','b'".
                if (!string.IsNullOrEmpty(Quotation))
                {
                    str += splitStr + Quotation + obj.ToString() + Quotation;
                }
                else
                {
                    str = str + splitStr + obj.ToString();
                }
                splitStr = Delimeter;
            }
            return str;
        }

        /// <summary>
        /// 将枚举的对象集合转换成强类型的List列表
        /// </summary>
        /// <typeparam name="T">返回的强类列表中的元素类型</typeparam>
        /// <param name="source">需要转换的任意对象集合</param>
        public static List<T> ToList<T>(this IEnumerable source)
        {
            List<T> list = new List<T>();
            Type vType = typeof(T);
            foreach (object item in source)
            {
                // A string headed for a Guid list is parsed with the Guid constructor, since
                // Convert.ChangeType does not convert strings to Guid.
                if (vType == typeof(Guid) && item is string)
                {
                    list.Add((T)(object)new Guid(item.ToString()));
                }
                else if (item is T)
                {
                    list.Add((T)item);
                }
                else
                {
                    list.Add((T)Convert.ChangeType(item, vType, CultureInfo.CurrentCulture));
                }
            }
            return list;
        }

        public static List<T> ToList<T>(this IEnumerable<T> source)
        {
            List<T> list = new List<T>();
            // Copies the items into a new list in enumeration order, reading the source once.
            foreach (T item in source)
            {
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Projects each element of a sequence into a new form.
        /// </summary>
        /// <typeparam name="TEntity">实体类型</typeparam>
        /// <typeparam name="TResult">目标类型</typeparam>
        /// <param name="source">源</param>
        public static IEnumerable<TResult> Select<TEntity, TResult>(this IEnumerable source, Func<TEntity, TResult> selector)
        {
            // Runs lazily: nothing is cast or selected until the result is enumerated, and an item
            // that is not a TEntity throws at that point.
            foreach (object item in source)
                yield return selector((TEntity)item);
            yield break;
        }

        /// <summary>
        /// Projects each element of a sequence into a new form.
        /// </summary>
        /// <param name="source">源</param>
        public static IEnumerable<TResult> Select<TEntity, TResult>
            (this IEnumerable<TEntity> source, Func<TEntity, TResult> selector)
        {
            // Also deferred, so each selector call happens only as the caller pulls the next item.
            foreach (TEntity item in source)
                yield return selector(item);
            yield break;

        }

        /// <summary>
        /// 将当前可枚举类型转换为字典(不处理键重复的情况)
        /// </summary>
        /// <typeparam name="TEntity">键值类型</typeparam>
        /// <typeparam name="TKey">键类型</typeparam>
        /// <typeparam name="TValue">值类型</typeparam>
        /// <param name="source">数组对象</param>
        /// <param name="keySelector">选择键的方法</param>
        /// <param name="valueSelector">选择值的方法</param>
        /// <returns>相应的字典</returns>
        public static Dictionary<TKey, TValue> ToDictionary<TEntity, TKey, TValue>
            (this IEnumerable source, Func<TEntity, TKey> keySelector, Func<TEntity, TValue> valueSelector)
        {
            Dictionary<TKey, TValue> dict = new Dictionary<TKey, TValue>();
            // The foreach casts each item to TEntity. Dictionary.Add throws ArgumentException when
            // two items give the same key, so keys must be unique.
            foreach (TEntity item in source)
            {
                dict.Add(keySelector(item), valueSelector(item));
            }
            return dict;
        }

        /// <summary>
        /// Performs a specified action on each element of a sequence.
        /// </summary>
        /// <typeparam name="T">序列元素数据类型</typeparam>
        /// <param name="source">源序列</param>
        /// <param name="action">方法</param>
        /// <returns>序列</returns>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // Unlike Select, this runs eagerly: the action is applied to every item before the
            // method returns. The same source is handed back for chaining, so a lazy source would
            // run again if enumerated later.
            foreach (T item in source)
            {
                action(item);
            }
            return source;
        }

        /// <summary>
        /// Performs a specified action on each element of a sequence.
        /// </summary>
        /// <typeparam name="T">序列元素数据类型</typeparam>
        /// <param name="source">源序列</param>
        /// <param name="action">方法</param>
        /// <returns>序列</returns>
        public static IEnumerable ForEach<T>(this IEnumerable source, Action<T> action)
        {
            // The foreach casts each item to T, so an item of another type throws partway through,
            // after earlier actions have already run.
            foreach (T item in source)
            {
                action(item);
            }
            return source;
        }

        public static string Join(this IEnumerable source, string separator)
        {
            string v = "";
            foreach (object item in source)
            {
                // Only null and the empty string are skipped. Equals("") is true only for a
                // string, so other objects whose text is empty are still added along with their
                // separator.
                if (item != null && item.Equals("") == false)
                    v += separator + item.ToString();
            }
            // The result starts with one separator, which is cut off; when nothing was kept, the
            // empty string comes back.
            if (v != "")
                return v.Substring(separator.Length);

            return "";
        }
    }
}
