/*
 * Runs an action on the control's own thread, through a blocking Invoke when called from another
 * thread.
 */
using System.Windows.Forms;

namespace CaldaRex
    {
    public static class cInvoke
        {
        public static void InvokeIfRequired(this Control control, MethodInvoker action)
            {
            if (control.InvokeRequired)
                control.Invoke(action);
            else
                action();
            } 
        }
    }
