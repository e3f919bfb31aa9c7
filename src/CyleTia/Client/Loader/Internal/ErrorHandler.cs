/*
 * Turns an exception into an error code, a description and a user message, and formats a
 * plain-text report from them. The constructor unwraps one AggregateException and then walks the
 * inner-exception chain for the first service fault it can read. GetDetailedErrorInfo only reads
 * the values the constructor stored.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Text;

namespace CyleTia.Client.Loader.Internal
{
    class ErrorHandler
    {
        public ErrorHandler(Exception exc)
        {
            // If we got the AggregateException returned from Task.Wait() (which we often do)
            // we pay no attention to the exception container and instead look at the first inner exception instead.
			if(exc is AggregateException && exc.InnerException!=null) exc = exc.InnerException;
			Exception = exc;
            Time = DateTime.Now;
            // At each level a typed fault is tried before a plain one, and the loop stops at the
            // first match, so an outer fault wins over any inner one.
            do
            {
                if (exc is FaultException<QuataTro.CyleTia.Api.ExceptionMessage> smexc)
                {
                    // ErrorCode and InternalDescription are not delvered on HTTP contract
                    ErrorCode = smexc.Detail.ErrorCode;
                    InternalDescription = smexc.Detail.InternalDescription;
                    Message = smexc.Detail.Message;
                    break;
                }
                else if(exc is FaultException fexc && fexc.Code?.SubCode?.Name!=null && int.TryParse(fexc.Code.SubCode.Name, out int code))
                {
                    InternalDescription = fexc.Code.Name;
                    ErrorCode = code;
                    Message = fexc.Message;
                    break;
                }
                exc = exc.InnerException;
            } while (exc != null);
            // This is reached when no fault was found or a matched fault had an empty message.
            // Either way the code becomes 1000 and the outer exception's message fills both text
            // fields, replacing any fault values.
            if (String.IsNullOrEmpty(Message))
            {
                ErrorCode = 1000;
                Message = Exception.Message;
				InternalDescription = Exception.Message;
            }
        }

        public int ErrorCode { get; private set; }
        public string InternalDescription { get; private set; }
        public string Message { get; private set; }
        public Exception Exception { get; private set; }
        public DateTime Time { get; private set; }

        public string GetDetailedErrorInfo()
        {
			var info = new StringBuilder();
			info.Append($"{Time:yyyy-MM-dd HH:mm:ss} {Exception.GetType().Name}\r\n");
			info.Append($"  QuataTro CyleTia R4 Client error\r\n");
			info.Append($"  Application version {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}\r\n");
			info.Append($"  Error {ErrorCode}: {InternalDescription}\r\n\r\n");

			// Append public properties of _this_ class
			var myProps = this.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
			// Each public property is written via ToString, and a getter that throws is reported
			// inline rather than aborting the report.
			if(myProps.Length > 0)
			{	info.Append("Exception parameters:\r\n");
				foreach(var pi in myProps)
				{	if(pi.DeclaringType==typeof(Exception)) continue;
					string val;
					try { object o = pi.GetValue(this, null); if(o==null) val = "[null]"; else val = o.ToString(); }
					catch(Exception exc) { val = $"[Exception: {exc.Message}]"; }
					info.Append($"{pi.Name} = {val}\r\n");
				}
				info.Append("\r\n");
			}

			// Append any nested exceptions.
			string trace = Exception.StackTrace;
			// Walks the chain from the outer exception inward and keeps the first non-empty stack
			// trace, so a wrapper that was never thrown still yields a trace.
			Exception inner = Exception;
			while(inner != null)
			{	info.Append(inner.GetType().ToString() + ":\r\n");
				info.Append("-----------------------------------------------------------------------------\r\n");
				info.Append(inner.Message + "\r\n\r\n");

				inner = inner.InnerException;
				if(string.IsNullOrEmpty(trace) && inner!=null) trace = inner.StackTrace;
			}
			info.Append("Stack trace:\r\n");
			info.Append(trace);

			return info.ToString();
        }
    }
}
