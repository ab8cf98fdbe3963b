// Stand-in for the form designer's shared library, which can't be had here: its logging wrapper,
// which hands on to the log4net package.
using System;

namespace LanlaNex.Designer.Shared.Functions.Log4Net
{
    public interface ILog
    {
        void Debug(object message);
        void DebugFormat(string format, params object[] args);
    }

    public static class LogManager
    {
        public static ILog GetLogger(Type type)
        {
            return new Logger(global::log4net.LogManager.GetLogger(type));
        }

        private class Logger : ILog
        {
            private readonly global::log4net.ILog _logger;

            public Logger(global::log4net.ILog logger)
            {
                _logger = logger;
            }

            public void Debug(object message)
            {
                _logger.Debug(message);
            }

            public void DebugFormat(string format, params object[] args)
            {
                _logger.DebugFormat(format, args);
            }
        }
    }
}
