/*
 * Enumerations for trace levels, trace bit flags and numbered log levels.
 */
using System.Diagnostics;
using EXCHTRACELib;

namespace MonadTasks
{
    public enum TraceLevel
    {
        TRC_INFO = 0,
        TRC_ERROR,
        TRC_WARNING,
        TRC_DEBUG,
        TRC_DEBUG_T,
        TRC_DEBUG_VT,
    }

    /// <summary>
    /// Each flag has its own bit, so flags can be combined with OR; for example, TRC_TO_LOG |
    /// TRC_MSG_ERROR is 0x01000001.
    /// </summary>
    public enum TraceFlag
    {
        TRC_TO_LOG = 0x00000001,
        TRC_TO_TRACE = 0x00000002,
        TRC_TO_BASE_ACTLOG = 0x00000004,
        TRC_TO_SKIP_REPORT = 0x00000008,
        TRC_MSG_BEGIN = 0x00000100,
        TRC_MSG_END = 0x00001000,
        TRC_MSG_INFO = 0x00010000,
        TRC_MSG_WARNING = 0x00100000,
        TRC_MSG_ERROR = 0x01000000,
    };


    /// <summary>
    /// This enum has no access modifier, so it is internal to the assembly, unlike the two public
    /// enums above.
    /// </summary>
    enum CALogLevel
    {
        CA_LOG_LEVEL_ALWAYS           =         0,
        CA_LOG_LEVEL_VERY_BRIEF       =         1,
        CA_LOG_LEVEL_BRIEF            =         2,
        CA_LOG_LEVEL_SHORT_SUMMARY    =         3,
        CA_LOG_LEVEL_SUMMARY          =         4,
        CA_LOG_LEVEL_EXTENDED_SUMMARY =         5,
        CA_LOG_LEVEL_DETAIL           =         6,
        CA_LOG_LEVEL_EXTENDED_DETAIL  =         7,
        CA_LOG_LEVEL_VERBOSE          =         8,
        CA_LOG_LEVEL_EXTENDED_VERBOSE =         9,
        CA_LOG_LEVEL_DEBUG            =        10,
        /// <summary>
        /// The sequence skips 11, so EXTENDED_DEBUG is 12 and not one past DEBUG.
        /// </summary>
        CA_LOG_LEVEL_EXTENDED_DEBUG   =        12,
        CA_LOG_LEVEL_TRACE            =        13,
        CA_LOG_LEVEL_EXTENDED_TRACE   =        14,
        CA_LOG_LEVEL_MAXIMUM          =        15
    }
     
}
