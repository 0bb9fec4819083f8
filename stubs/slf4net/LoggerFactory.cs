// Stand-in for the slf4net package, which NuGet does not serve: only what PathTrimmingTextBlock calls.
using System;

namespace slf4net
{
    public static class LoggerFactory
    {
        /// <summary>
        /// Returns a logger named after the given type's full name.
        /// </summary>
        public static ILogger GetLogger(Type type)
        {
            return new Logger(type.FullName);
        }

        private sealed class Logger : ILogger
        {
            public Logger(string name)
            {
                Name = name;
            }

            public string Name { get; }
        }
    }
}
