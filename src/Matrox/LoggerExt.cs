/*
 * Wraps an NLog Logger so that each message can carry the source file name, the calling member and
 * the line number, in the form "Updater.cs(42) | Run | started". The file name is captured once,
 * when the wrapper is constructed. The member name and line number are filled in by the compiler
 * at each call of Trace, Debug, Info, Warn, Error or Fatal. The Raw variants and the Is*Enabled
 * properties pass straight through to the wrapped logger.
 */
using System;
using NLog;
using System.Runtime.CompilerServices;

namespace Matrox
{
    public class LoggerExt
    {
        private readonly Logger log;
        /// <summary>
        /// Holds only the file name part of the constructor's caller path. Every prefixed message
        /// uses it, so it names the file where this wrapper was created, not the file of each
        /// logging call.
        /// </summary>
        private readonly String callerFilename;

        /// <summary>
        /// The compiler fills callSiteFilepath with the path of the source file that calls this
        /// constructor, unless a caller passes a value explicitly.
        /// </summary>
        public LoggerExt(Logger log, [CallerFilePath] String callSiteFilepath = "")
        {
            this.log = log;

            try
            {
                // Keeps only the text after the last backslash or slash, so "C:\src\Updater.cs"
                // and "/src/Updater.cs" give "Updater.cs". With neither, LastIndexOfAny returns -1
                // and the whole path is kept.
                callerFilename = callSiteFilepath.Substring(callSiteFilepath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            }
            catch(Exception e)
            {
                // Reached if an explicit null path is passed, since calling LastIndexOfAny on null
                // throws. Messages then start with just "(line)".
                callerFilename = String.Empty;
            }
        }

        #region Logging


        public bool IsTraceEnabled => log.IsTraceEnabled;


        public bool IsInfoEnabled => log.IsInfoEnabled;


        public bool IsWarnEnabled => log.IsWarnEnabled;


        public bool IsErrorEnabled => log.IsErrorEnabled;


        public bool IsFatalEnabled => log.IsFatalEnabled;


        /// <summary>
        /// Passes the message object to NLog without the file, member or line prefix.
        /// </summary>
        public void TraceRaw(Object message)
        {
            log.Trace(message);
        }

        public void Trace(Object message, [CallerMemberName] String callSite = "", [CallerLineNumber] Int32 lineNumber = 0)
        {
            log.Trace($"{callerFilename}({lineNumber}) | {callSite} | {message}");
        }

        /// <summary>
        /// The exception goes to NLog as its own argument, so NLog records it alongside the
        /// prefixed text rather than inside it.
        /// </summary>
        public void Trace(Object message, Exception exception, [CallerMemberName] String callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Trace(exception, $"{callerFilename}({lineNumber}) | {callSite} | {message}");
        }


        public void DebugRaw(Object message)
        {
            log.Debug(message);
        }

        public void Debug(Object message, [CallerMemberName] String callSite = "", [CallerLineNumber] Int32 lineNumber = 0)
        {
            log.Debug($"{callerFilename}({lineNumber}) | {callSite} | {message}");
        }

        public void Debug(Object message, Exception exception, [CallerMemberName] String callSite = "", [CallerLineNumber] Int32 lineNumber = 0)
        {
            log.Debug(exception, $"{callerFilename}({lineNumber}) | {callSite} | {message}");
        }


        public void ErrorRaw(Object message)
        {
            log.Error(message);
        }

        public void Error(Object message, [CallerMemberName] String callSite = "", [CallerLineNumber] Int32 lineNumber = 0)
        {
            log.Error($"{callerFilename}({lineNumber}) | {callSite} | {message}");
        }

        public void Error(Object message, Exception exception, [CallerMemberName] String callSite = "", [CallerLineNumber] Int32 lineNumber = 0)
        {
            log.Error(exception, $"{callerFilename}({lineNumber}) | {callSite} | {message}");
        }


        public void FatalRaw(Object message)
        {
            log.Fatal(message);
        }

        public void Fatal(Object message, [CallerMemberName] String callSite = "", [CallerLineNumber] Int32 lineNumber = 0)
        {
            log.Fatal($"{callerFilename}({lineNumber}) | {callSite} | {message}");
        }

        public void Fatal(Object message, Exception exception, [CallerMemberName] String callSite = "", [CallerLineNumber] Int32 lineNumber = 0)
        {
            log.Fatal(exception, $"{callerFilename}({lineNumber}) | {callSite} | {message}");
        }


        public void InfoRaw(Object message)
        {
            log.Info(message);
        }

        public void Info(Object message, [CallerMemberName] String callSite = "", [CallerLineNumber] Int32 lineNumber = 0)
        {
            log.Info($"{callerFilename}({lineNumber}) | {callSite} | {message}");
        }

        public void Info(Object message, Exception exception, [CallerMemberName] String callSite = "", [CallerLineNumber] Int32 lineNumber = 0)
        {
            log.Info(exception, $"{callerFilename}({lineNumber}) | {callSite} | {message}");
        }


        public void WarnRaw(Object message)
        {
            log.Warn(message);
        }

        public void Warn(Object message, [CallerMemberName] String callSite = "", [CallerLineNumber] Int32 lineNumber = 0)
        {
            log.Warn($"{callerFilename}({lineNumber}) | {callSite} | {message}");
        }

        public void Warn(Object message, Exception exception, [CallerMemberName] String callSite = "", [CallerLineNumber] Int32 lineNumber = 0)
        {
            log.Warn(exception, $"{callerFilename}({lineNumber}) | {callSite} | {message}");
        }
        #endregion
    }
}
