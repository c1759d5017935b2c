/*
 * Picks the WPF flow direction once, at construction, from the current thread's UI culture and
 * exposes it read-only; if reading the culture throws, the default LeftToRight stays.
 */
using System.Windows;

namespace pdfconverter
{
    public class FlowDirectionContext
    {
        private FlowDirection flowDirection;

        public FlowDirectionContext()
        {
            try
            {
                this.flowDirection = System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft: FlowDirection.LeftToRight;
            }
            catch
            {

            }
        }

        public FlowDirection FlowDirection
        {
            get { return flowDirection; }
        }

    }
}
