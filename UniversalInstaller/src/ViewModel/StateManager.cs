using System.Collections.Generic;

namespace UniversalInstaller.ViewModel
{
    /// <summary>
    /// Keeps the stack of states the user has gone through and tells its listeners each time the
    /// current state changes.
    /// </summary>
    public class StateManager
    {
        public enum UniversalInstallerState
        {
            EULA,
            PRINTER_SELECTION,
            MANUAL_SELECTION,
            SEARCH_FAILED,
            DISCOVERY_FAILED,
            QUEUE_DETAILS,
            INSTALLING,
            INSTALLATION_COMPLETE,
            ERROR,
            DUPLICATE_QUEUE,
            ABOUT,
        }

        private Stack<UniversalInstallerState> _states = new Stack<UniversalInstallerState>();
        private List<IStateChangedListener> _stateChangedListeners = new List<IStateChangedListener>();

        public void RegisterStateChangedListener(IStateChangedListener listener)
        {
            if (!_stateChangedListeners.Contains(listener))
                _stateChangedListeners.Add(listener);
        }

        /// <summary>
        /// Enters the state. With clearStack the states before it are forgotten, so that going back
        /// stops there.
        /// </summary>
        public void GoToState(UniversalInstallerState state, bool clearStack)
        {
            if (clearStack)
                _states.Clear();
            _states.Push(state);
            NotifyStateChangedListeners(state);
        }

        /// <summary>
        /// Returns to the state before the current one; the first state stays.
        /// </summary>
        public void GoToPreviousState()
        {
            if (_states.Count < 2)
                return;
            _states.Pop();
            NotifyStateChangedListeners(_states.Peek());
        }

        public UniversalInstallerState GetCurrentState()
        {
            return _states.Count > 0 ? _states.Peek() : UniversalInstallerState.EULA;
        }

        private void NotifyStateChangedListeners(UniversalInstallerState state)
        {
            foreach (IStateChangedListener listener in _stateChangedListeners)
                listener.OnStateChanged(state);
        }
    }
}
