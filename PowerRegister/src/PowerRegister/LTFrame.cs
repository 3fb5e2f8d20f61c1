using System;
using System.Windows.Forms;

namespace PowerRegister
{
    /// <summary>
    /// The program's window: a WebBrowser filling the form, with the bridge as the page's
    /// window.external and a manager of the given type answering the page's calls.
    /// </summary>
    public class LTFrame : Form
    {
        public WebBrowser Browser { get; private set; }
        public TalranixJsBridge Bridge { get; private set; }
        public LTJsManager Manager { get; private set; }

        /// <summary>
        /// The manager's type; its assembly is the program's (resources, version).
        /// </summary>
        public Type ManagerType { get; private set; }

        public LTFrame(string loadingHtml, Type managerType)
        {
            ManagerType = managerType;
            Browser = new WebBrowser();
            Bridge = new TalranixJsBridge();
            Controls.Add(Browser);

            Manager = (LTJsManager)Activator.CreateInstance(managerType, this, Browser, Bridge);
            Bridge.Manager = Manager;

            Browser.ObjectForScripting = Bridge;
            Browser.DocumentCompleted += OnDocumentCompleted;
            Browser.DocumentText = loadingHtml;
        }

        private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                Browser.Document.InvokeScript("eval", new object[] { Bridge.GetNamespaceScript() });
            }
            catch (Exception ex)
            {
                AppLog.Logger.Trace("Unable to add the {0} script object: {1}", TalranixJsBridge.AppNamespace, ex.Message);
            }
        }
    }
}
