using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PowerRegister;

namespace PageExample
{
    /// <summary>
    /// Does the page's part: starts daltaza through its own entry point, hands each line of
    /// standard input (a page call as JSON, {"function": "getUserField", "params": ["name"]})
    /// to the bridge of the open window on the window's thread and prints each answer on its
    /// own line. At the end of input it closes the program.
    /// </summary>
    class PageExample
    {
        static void Main(string[] args)
        {
            Thread program = new Thread(() => typeof(daltaza.KickstartJsManager).Assembly.EntryPoint.Invoke(null, new object[] { args }));
            program.SetApartmentState(ApartmentState.STA);
            program.Start();

            LTFrame frame = null;
            while (frame == null || !frame.IsHandleCreated)
            {
                Thread.Sleep(100);
                frame = Application.OpenForms.OfType<LTFrame>().FirstOrDefault();
            }

            string line;
            while ((line = Console.ReadLine()) != null && program.IsAlive)
            {
                if (line.Trim().Length > 0)
                {
                    // As a page's own call: in the window thread's context (its culture), not this one's.
                    using (ExecutionContext.SuppressFlow())
                    {
                        Console.WriteLine((string)frame.Invoke(new Func<string>(() => frame.Bridge.notify(line))));
                    }
                }
            }

            if (program.IsAlive)
            {
                frame.Invoke(new Action(Application.Exit));
            }
            program.Join();
        }
    }
}
