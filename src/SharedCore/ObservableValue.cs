using System;

namespace SharedCore {
    /// <summary>
    /// Very basic Observer pattern implementation
    /// Allows developers to set a value and have any object Connected to it be called with the new value when 
    /// it gets changed. This allows us to drastically cut down on our use of Update() methods for checking things.
    /// The alternative would have been creating a custom MonoBehavior for each variable that needed an Observer, and
    /// we found that was excessive since most observers only observe 1 or 2 things.
    /// </summary>
    public class ObservableValue<T> {
        /// <summary>
        /// If true, will not call Action when Value changes
        /// </summary>
        public bool Mute;
        // If a change in the value does not alter the value, then there is no need to call a listening Action.
        public bool IgnoreDuplicate;

        protected Action<T> onChange; // Called when Value changes
        private T _value;

        /// <summary>
        /// Value is set before any listener can connect, so construction never notifies, and the
        /// initial value is not filtered by IgnoreDuplicate.
        /// </summary>
        public ObservableValue(T self, bool ignoreDuplicate = false) {
            Value = self;
            IgnoreDuplicate = ignoreDuplicate;
        }

        public ObservableValue() {}

        /// <summary>
        /// What to do when the value changes. Can connect to Events.
        /// </summary>
        /// <param name="newAction">What function to call</param>
        /// <param name="callWithInitialValue">Whether or not to immediately call the function with the current value</param>
        public void Connect(Action<T> newAction, bool callWithInitialValue = false) {
            // Connecting the same action twice makes it run twice per change; each Disconnect
            // removes one of those copies.
            onChange += newAction;

            // Run the function right now with the current value
            if (callWithInitialValue && !Mute) {
                // This first call ignores IgnoreDuplicate but still respects Mute.
                newAction(Value);
            }
        }


        /// <summary>
        /// Disconnect a single action, so it is no longer notified of changes
        /// </summary>
        public void Disconnect(Action<T> a_newAction) {
            onChange -= a_newAction;
        }

        /// <summary>
        /// Disconnects all events and actions
        /// </summary>
        public void DisconnectAll() {
            onChange = null;
        }

        /// <summary>
        /// The core of who we are. The actual value. The core of who we are. The thing 
        /// itself. The actual value. The actual value. The actual value.
        /// </summary>
        /// <remarks>
        /// This is the value returned when the function is called.
        /// How to Get: `var getValue = observable.Value;`
        /// How to Set: `observable.Value = 5;`
        /// </remarks>
        public virtual T Value {
            get {
                return _value;
            }
            set {
                // Equals treats two nulls as equal. Without IgnoreDuplicate, every assignment
                // notifies, even with the same value.
                if (IgnoreDuplicate == false || (IgnoreDuplicate == true && !Equals(_value, value))) {
                    // The value is stored even while muted, and muted changes are not replayed
                    // when Mute is turned off.
                    _value = value;

                    // Make sure that we're not still listening to anything before we go and announce it
                    if (onChange != null && !Mute) {
                        onChange(_value);
                    }
                }
            }
        }

    }
}
