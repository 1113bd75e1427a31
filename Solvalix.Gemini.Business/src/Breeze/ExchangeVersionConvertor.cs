/*
 * Converts the application's Exchange version enum to the one the Exchange Web Services library
 * expects, as an extension method.
 */
using Microsoft.Exchange.WebServices.Data;

namespace Solvalix.Gemini.Business.Breeze
{
    public static class ExchangeVersionConvertor
    {
        public static ExchangeVersion ConvertToEWS(this Commons.Breeze.ExchangeVersion exchangeVersion)
        {
            switch (exchangeVersion)
            {
                case Commons.Breeze.ExchangeVersion.Exchange2007_SP1:
                case Commons.Breeze.ExchangeVersion.Exchange2010:
                case Commons.Breeze.ExchangeVersion.Exchange2010_SP1:
                case Commons.Breeze.ExchangeVersion.Exchange2010_SP2:
                case Commons.Breeze.ExchangeVersion.Exchange2013:
                    // A cast keeps the numeric value, so it works only where both enums give these
                    // versions the same numbers.
                    return (ExchangeVersion)exchangeVersion;
                case Commons.Breeze.ExchangeVersion.Exchange2013_SP1:
                case Commons.Breeze.ExchangeVersion.Exchange2016:
                case Commons.Breeze.ExchangeVersion.Exchange2019:
                    return ExchangeVersion.Exchange2013;
            }

            // Later versions and unlisted values all end up as Exchange2013.
            return ExchangeVersion.Exchange2013;
        }
    }
}
