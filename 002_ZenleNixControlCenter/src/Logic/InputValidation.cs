using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using MicroMVVM;

namespace ZenleNix.ControlCenter.Logic
{
    /// <summary>
    /// Base of the edit view models: each property key holds at most one error message, which the
    /// bound controls show through INotifyDataErrorInfo.
    /// </summary>
    public class InputValidation : ObservableObject, INotifyDataErrorInfo
    {
        private Dictionary<string, string> Errors = new Dictionary<string, string>();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors
        {
            get { return Errors.Count > 0; }
        }

        /// <summary>
        /// No name gives the messages of all properties.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                return Errors.Values;

            string message;
            return Errors.TryGetValue(propertyName, out message) ? new[] { message } : null;
        }

        /// <summary>
        /// A passed check clears the key's error, a failed one sets it to the message.
        /// </summary>
        protected void CheckProperty(string propertyKey, bool ok, string message)
        {
            if (ok)
                Errors.Remove(propertyKey);
            else
                Errors[propertyKey] = message;

            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyKey));
        }
    }
}
