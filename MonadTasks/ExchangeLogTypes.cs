using System;

namespace MonadTasks
{
    public class ExchangeLogTypes
    {
        // trace categories of the Exchange searcher
        public enum ExchSrchrCategoryConstants
        {
            EXCH_SRCH_CAT_AUTODISCOVERY = 0x00000002,
        }

        public enum AD_MiscError
        {
            ERROR_MISC_SUCCESS = 0,
            ERROR_MISC_INVLID_PARAM = 87,
        }
    }
}
