/*
 * Blocks a waiting thread until another thread reports either a successful connect with an input
 * id or a close, through one auto-reset event.
 */
using System.Threading;

namespace Matrox.ProcessCommunication
{
    internal class MatrixConnectionHelper
    {
        private readonly AutoResetEvent _resetEvent;
        private int _inputId;
        private bool _connectSucceeded;

        public MatrixConnectionHelper()
        {
            _resetEvent = new AutoResetEvent(false);
            _inputId = -1;
            _connectSucceeded = false;
        }

        public void Connect(int inputId)
        {
            // The id and success flag are stored before Set, so the released waiter reads them.
            _inputId = inputId;
            _connectSucceeded = true;
            _resetEvent.Set();
        }

        public void Close()
        {
            _resetEvent.Set();
        }

        public int InputId => _inputId;

        public bool ConnectSucceeded => _connectSucceeded;

        public void WaitForConnect()
        {
            // Returns after Connect or Close. If only Close ran, ConnectSucceeded stays false and
            // InputId stays -1.
            _resetEvent.WaitOne();
        }
    }
}
