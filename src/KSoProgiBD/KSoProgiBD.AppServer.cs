/*
 * Implements the IAppServer provider calls by forwarding each one to the WCF channel in com,
 * reshaping COM variants into the types the service contract expects. A service fault always
 * becomes a COMException that carries the fault's own message. Lost connections and timeouts are
 * handled differently per method. AS_ApplyUpdates and AS_GetRecords rebuild the session through
 * InicializaServer on either error and repeat the call once. AS_DataRequest, AS_GetProviderNames,
 * AS_GetParams and AS_RowRequest reconnect only on a CommunicationException. AS_Execute never
 * reconnects.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel;

namespace KSoProgiBD
{
    public partial class KSoProgi : IKSoProgi, IAppServer, IDisposable
    {
        /// <summary>
        /// Sends the client's change delta to the provider and returns the service's result, with
        /// ErrorCount and OwnerData filled by the service.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,  ref object OwnerData)
        {
            object result;
            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is turned into DBNull.Value so a COM caller receives a null
                // variant rather than an empty one.
                if (result == null) return DBNull.Value;
                return result;
            }
            catch (FaultException m)
            {
                throw new COMException(m.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel and replays the stored login, then repeats the call once.
                // This retry sits outside the try, so a second failure propagates as the raw
                // exception instead of a COMException.
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return DBNull.Value;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return DBNull.Value;
                return result;
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + m.Message);
            }
        }

        /// <summary>
        /// Fetches records from the provider after normalizing the COM arguments into the non-null
        /// string and object array the service contract requires.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] p;

            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull parameter becomes an empty string, so it is wrapped below as a one-element
            // array holding "".
            if (Params is DBNull)
            {
                Params = "";
            }

            // Arrays pass through unchanged; any other value is wrapped. For example, Params = 5
            // gives p = [5], and Params = DBNull gives p = [""].
            if (Params is object[] && !(Params is DBNull))
            {
                p = (object[])Params;
            }
            else
            {
                p = new object[1];
                p[0] = Params;
            }

            object result;

            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                // Params is reset to an empty string after the call, so the caller never receives
                // the parameter array the service may have returned through p.
                Params = "";
                return result;
            }
            catch (FaultException m)
            {
                throw new COMException(m.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + m.Message);
            }
        }

        /// <summary>
        /// Sends a custom request to the provider and returns the service's answer.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] P;
            if ((Data is DBNull))
            {
                P = new object[1];
                P[0] = "";
            }
            else
            {
                // The cast runs before the try, so a Data value that is neither DBNull nor an
                // object array throws InvalidCastException uncaught, not a COMException.
                P = (object[])Data;
            }
            try
            {
                return com.AS_DataRequest(ProviderName, P);
            }
            catch (FaultException m)
            {
                throw new COMException(m.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, P);
            }
            catch (TimeoutException m)
            {
                // A timeout here is not retried. The message is the type name followed by the
                // fixed inactivity text in the Message field, not the exception's own text.
                throw new COMException(m.GetType().FullName + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + m.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException m)
            {
                throw new COMException(m.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + m.Message);
            }
        }


        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException m)
            {
                throw new COMException(m.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + m.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException m)
            {
                throw new COMException(m.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + m.Message);
            }
        }

        /// <summary>
        /// Runs a command on the provider; OwnerData and Params come back by ref from the service.
        /// No branch reconnects, so a dropped connection reaches the caller as a COMException with
        /// the exception message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException m)
            {
                throw new COMException(m.Message);
            }
            catch (CommunicationException m)
            {
                throw new COMException(m.Message);
            }
            catch (TimeoutException m)
            {
                throw new COMException(m.GetType().FullName + Message);
            }
            catch (Exception m)
            {
                throw new COMException(m.GetType().FullName + m.Message);
            }
        }
    }
}
