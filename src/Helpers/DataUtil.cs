/*
 * Widens a timestamp to its calendar day: midnight, and one tick before the next midnight.
 */
using System;

namespace FidelizaAjuWeb.Helpers
{
    public static class DataUtil
    {
        public static DateTime GetDataInicio(DateTime data)
        {
            return data.Date;
        }

        public static DateTime GetDataFim(DateTime data)
        {
            return data.Date.AddDays(1).AddTicks(-1);
        }
    }
}
