/*
 * Debug-only trace entry points that take a source object and a message, plus an optional
 * exception for the error variants, with the calling member name and line number filled in by the
 * compiler.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;


namespace CyleTia.AppLog
{
    public static class Tracing
    {
        /// <summary>
        /// Because of Conditional("DEBUG"), each call, including evaluation of its arguments, is
        /// removed from any caller compiled without the DEBUG symbol. member and line come from the
        /// call site unless they are passed explicitly.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Debug2(
            object className, string message,
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0)
        {
        }

        [Conditional("DEBUG")]
        public static void Verbose2(
            object className, string message,
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0)
        {
        }

        [Conditional("DEBUG")]
        public static void Warning2(
            object className, string message,
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0)
        {
        }

        [Conditional("DEBUG")]
        public static void Info2(
            object className, string message,
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0)
        {
        }

        /// <summary>
        /// exc defaults to null, so an error can be traced without an exception.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Error2(
            object className, string message,
            Exception exc = null,
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0)
        {
        }

        [Conditional("DEBUG")]
        public static void ErrorNoStack2(
            object className, string message,
            Exception exc = null,
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0)
        {
        }
    }
}
