using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Web.Script.Serialization;

namespace PowerRegister
{
    /// <summary>
    /// The object the page reaches as window.external. The page sends one JSON text
    /// {"function": "getUserField", "params": ["name"]}; the manager's public method
    /// webview_ + the function name in lower case runs with those params, and its result
    /// comes back to the page as JSON.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class TalranixJsBridge
    {
        /// <summary>
        /// The script name the page reaches the program by, e.g. daltaza.call("getVersionString").
        /// </summary>
        public static string AppNamespace = "talranix";

        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();

        public LTJsManager Manager { get; set; }

        /// <summary>
        /// Script run on each loaded page so that AppNamespace.call(function, params...) reaches notify.
        /// </summary>
        public string GetNamespaceScript()
        {
            return "window['" + AppNamespace + "'] = { call: function (f) { var p = []; for (var i = 1; i < arguments.length; i++) p.push(arguments[i]); " +
                "return eval('(' + window.external.notify(JSON.stringify({ 'function': f, 'params': p })) + ')'); } };";
        }

        /// <summary>
        /// Runs one page call. A call that fails is logged and answered with null.
        /// </summary>
        public string notify(string json)
        {
            object result = null;
            try
            {
                LTJsonNotify call = new LTJsonNotify(json);
                MethodInfo method = Manager.GetType().GetMethod("webview_" + call.FunctionName.ToLowerInvariant());
                if (method == null)
                {
                    throw new MissingMethodException("No page function " + call.FunctionName);
                }
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = new object[call.Parameters.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    object value = call.Parameters[i];
                    bool wantsString = i < parameters.Length && parameters[i].ParameterType == typeof(string);
                    args[i] = (!wantsString || value == null || value is string) ? value
                        : (value is IConvertible) ? Convert.ToString(value, CultureInfo.InvariantCulture) : serializer.Serialize(value);
                }
                result = method.Invoke(Manager, args);
            }
            catch (Exception e)
            {
                Exception cause = (e is TargetInvocationException && e.InnerException != null) ? e.InnerException : e;
                AppLog.Logger.Trace("Page call {0} failed: {1}", json, cause.Message);
            }
            return serializer.Serialize(result);
        }
    }
}
