// Stand-in for the Silverlight runtime: System.Windows.Browser, the bridge between the plug-in and its page.
using System;
using System.Collections.Generic;

namespace System.Windows.Browser
{
    /// <summary>Marks a member that page script may reach.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public sealed class ScriptableMemberAttribute : Attribute
    {
    }

    /// <summary>
    /// A page object: named properties, and, for a function, what calling it does.
    /// </summary>
    public class ScriptObject
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        readonly Func<object[], object> function;

        public ScriptObject()
        {
        }

        public ScriptObject(Func<object[], object> function)
        {
            this.function = function;
        }

        public object GetProperty(string name)
        {
            object value;
            return properties.TryGetValue(name, out value) ? value : null;
        }

        public void SetProperty(string name, object value)
        {
            properties[name] = value;
        }

        public object InvokeSelf(params object[] args)
        {
            return function == null ? null : function(args);
        }
    }

    /// <summary>
    /// The page: its window (with "location"), the plug-in element (with the page's functions) and
    /// the objects the plug-in registered for script. The host sets Window and Plugin.
    /// </summary>
    public static class HtmlPage
    {
        public static ScriptObject Window { get; set; }
        public static ScriptObject Plugin { get; set; }
        public static readonly Dictionary<string, object> ScriptableObjects = new Dictionary<string, object>();

        public static void RegisterScriptableObject(string scriptKey, object instance)
        {
            ScriptableObjects[scriptKey] = instance;
        }
    }

    public static class HttpUtility
    {
        public static string UrlEncode(string value)
        {
            return System.Net.WebUtility.UrlEncode(value);
        }
    }
}
