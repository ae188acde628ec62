/*
 * Stores a single static IAddIn reference: the getter returns null until assigned, and once a
 * non-null value is held, any further assignment throws NotSupportedException.
 */
using ZenreZo;

namespace ZenreZo
{
    public class AddInGlobals
    {
        private static IAddIn _ThisAddIn = null;
        public static IAddIn ThisAddIn
        {
            get
            {
                return _ThisAddIn;
            }
            set
            {
                if (_ThisAddIn == null)
                {
                    _ThisAddIn = value;
                }
                else
                {
                    throw new System.NotSupportedException();
                }
            }
        }
    }
}
