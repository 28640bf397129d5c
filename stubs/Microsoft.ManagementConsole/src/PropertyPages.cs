// Stand-in for MMC 3.0's property sheets (Microsoft.ManagementConsole): the pages a scope node adds for
// the Properties verb. The console shows them as tabs of one sheet (PropertySheetForm in ConsoleWindow.cs)
// and calls OnInitialize when shown, OnApply on Apply and OK, OnCancel on Cancel, OnDestroy when closed.
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    public class PropertyPage
    {
        public string Title { get; set; }
        public Control Control { get; set; }

        protected virtual void OnInitialize()
        {
        }

        protected virtual bool OnApply()
        {
            return true;
        }

        protected virtual void OnCancel()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        internal void DoInitialize() { OnInitialize(); }
        internal bool DoApply() { return OnApply(); }
        internal void DoCancel() { OnCancel(); }
        internal void DoDestroy() { OnDestroy(); }
    }

    public sealed class PropertyPageCollection
    {
        internal readonly List<PropertyPage> Pages = new List<PropertyPage>();

        internal PropertyPageCollection()
        {
        }

        public void Add(PropertyPage page)
        {
            Pages.Add(page);
        }
    }
}
