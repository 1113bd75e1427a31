/*
 * Holds one shared log4net logger and loads log4net settings from the application configuration on
 * first use.
 */
using log4net;
using log4net.Config;

namespace Solvalix.Foundation.Utility.Logging
{
    public class Logger
    {
        public static readonly ILog Log;

        static Logger()
        {
            Log = LogManager.GetLogger(typeof(Logger));
            XmlConfigurator.Configure();
        }
    }
}
