// Stand-in for the desktop platform that the Studio application runs on: its product and
// plug-in contracts.
namespace Garletor.Core.PluginFramework
{
    /// <summary>
    /// Identifies a plug-in by name.
    /// </summary>
    public class PluginId
    {
        public PluginId(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public override string ToString()
        {
            return Id;
        }
    }
}

namespace Garletor.MultiTerm.Desktop.Platform
{
    using Garletor.Core.PluginFramework;

    /// <summary>
    /// A product the platform runs: the plug-ins it requires and whether others may load.
    /// </summary>
    public interface IProduct
    {
        PluginId[] RequiredPlugins { get; }

        bool AllowThirdPartyPlugins { get; }
    }
}

namespace Garletor.MultiTerm.Desktop.Platform.CommandBars
{
    /// <summary>
    /// A command of the product: the platform puts every one it finds in the product's assembly on
    /// its menu and runs Execute when it is chosen.
    /// </summary>
    public abstract class AbstractDynamicAction
    {
        protected AbstractDynamicAction(string id, string text)
        {
            Id = id;
            Text = text;
        }

        public string Id { get; }

        public string Text { get; }

        public abstract void Execute();
    }
}

namespace Garletor.MultiTerm.Desktop.Platform.Services
{
    using System;

    /// <summary>
    /// A named logger.
    /// </summary>
    public interface ILog
    {
        void Error(object message, Exception exception);
    }

    /// <summary>
    /// The platform's services.
    /// </summary>
    public static class GlobalServices
    {
        public static LoggingService LoggingService { get; } = new LoggingService();
    }

    /// <summary>
    /// Hands out loggers that write to the standard error stream.
    /// </summary>
    public class LoggingService
    {
        public ILog GetLogger(string name)
        {
            return new ConsoleLog(name);
        }

        private class ConsoleLog : ILog
        {
            private readonly string _name;

            public ConsoleLog(string name)
            {
                _name = name;
            }

            public void Error(object message, Exception exception)
            {
                Console.Error.WriteLine("ERROR {0}: {1}{2}", _name, message, exception);
            }
        }
    }
}
