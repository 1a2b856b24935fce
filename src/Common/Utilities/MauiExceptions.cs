/*
 * Merges .NET AppDomain and Android runtime unhandled exceptions into one static
 * UnhandledException event. The static constructor hooks both sources the first time the class is
 * used, and Android exceptions are always reported as terminating.
 */
using System;
using Android.Content;
using Android.Runtime;

namespace IxnoTo.EltaNix.Common.Utilities
{
    public static class MauiExceptions
    {
        public static event UnhandledExceptionEventHandler UnhandledException;
        static MauiExceptions()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                UnhandledException?.Invoke(sender, args);
            };
            
            AndroidEnvironment.UnhandledExceptionRaiser += (sender, args) =>
            {
                UnhandledException?.Invoke(sender, new UnhandledExceptionEventArgs(args.Exception, isTerminating: true));
            };
        }
    }
}
