/*
 * Carries a fault message and an optional exception as a data contract, serialized through the
 * DataMember properties over the private fields. The exception constructor leaves Message empty
 * unless one is passed; it does not take the exception's own message.
 */
using System;
using System.Runtime.Serialization;
namespace ZenleNix.Core.Helper
{
    [DataContract]
    public class ServiceFault
    {

        private string _Message;
        private Exception _Exception;

        public ServiceFault(string message)
        {
            Message = message;
        }

        public ServiceFault(Exception ex, string message= "")
        {
            Exception = ex;
            Message = message;
        }


        [DataMember]
        public string Message
        {
            get { return _Message; }
            set
            {
                _Message = value;
            }
        }

        [DataMember]
        public Exception Exception
        {
            get { return _Exception; }
            set
            {
                _Exception= value;
            }
        }
    }
}
