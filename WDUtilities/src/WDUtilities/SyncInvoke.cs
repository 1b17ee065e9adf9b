/*
 * Runs a delegate on a Dispatcher's thread and reports its return value through the Completed
 * event. When Invoke is called off that thread, the call is queued and Invoke returns before
 * result is set.
 */
using System;
using System.Windows.Threading;

namespace WDUtilities
{
    public class SyncInvoke
    {
        public Dispatcher disp;
        public Delegate d;
        public object[] args;
        public object result;
        public delegate void DelegateCompleted( SyncInvoke si );
        private delegate void DelegateExecute();
        public event DelegateCompleted Completed;

        public SyncInvoke( Dispatcher disp, Delegate d, params object[] args )
        {
            this.disp = disp;
            this.d = d;
            this.args = args;
        }

        public void Invoke()
        {
            // On the dispatcher thread the delegate runs inline, so result is ready when Invoke
            // returns.
            if (disp.CheckAccess())
            {
                Execute();
            }
            else
            {
                disp.BeginInvoke( new DelegateExecute( Execute ) );
            }
        }

        private void Execute()
        {
            // DynamicInvoke wraps anything the delegate throws in TargetInvocationException, and
            // Completed is then not raised.
            this.result = d.DynamicInvoke( args );
            if (Completed != null)
            {
                Completed( this );
            }
        }
    }
}
