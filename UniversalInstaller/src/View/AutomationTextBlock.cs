/*
 * Provides a TextBlock whose automation peer always reports it as a control element, so UI
 * Automation clients see it in the control view wherever it is placed.
 */
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation;

namespace UniversalInstaller.View
{
    public class AutomationTextBlock : TextBlock
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ModifiedTextBlockAutomationPeer(this);
        }

        private class ModifiedTextBlockAutomationPeer : TextBlockAutomationPeer
        {
            public ModifiedTextBlockAutomationPeer(TextBlock textBlock)
                : base(textBlock)
            { }

            protected override bool IsControlElementCore()
            {

                return true;
            }
        }
    }
}
