/*
 * Hands out console loggers from one process-wide factory, each named after the type passed in.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Pegasus.Common.Utilities
{
    public static class CommonLogger
    {
        private static readonly ILoggerFactory Factory = LoggerFactory.Create(builder => builder.AddConsole());

        public static ILogger GetCurrent(Type type) => Factory.CreateLogger(type);
    }
}
