using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using PowerRegister;

namespace Tests
{
    /// <summary>
    /// The daltaza window as its Program makes it, and page calls through its bridge.
    /// </summary>
    public static class Daltaza
    {
        private static LTFrame frame;

        public static LTFrame Frame
        {
            get
            {
                if (frame == null)
                {
                    Type program = typeof(daltaza.KickstartJsManager).Assembly.GetType("daltaza.Program");
                    ApplicationContext context = (ApplicationContext)Activator.CreateInstance(program, true);
                    frame = (LTFrame)context.MainForm;
                }
                return frame;
            }
        }

        /// <summary>
        /// One page call, e.g. Call("getUserField", "name"); the answer as JSON text.
        /// </summary>
        public static string Call(string function, params object[] args)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string json = serializer.Serialize(new Dictionary<string, object>() { { "function", function }, { "params", args } });
            return Frame.Bridge.notify(json);
        }

        public static T Call<T>(string function, params object[] args)
        {
            return new JavaScriptSerializer().Deserialize<T>(Call(function, args));
        }
    }
}
