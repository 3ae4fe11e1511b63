// Stand-in for the maker's SelteRo.Common.Logging.eLogLevel: the log levels, named as log4net names them.
namespace SelteRo.Common.Logging
{
    public enum eLogLevel
    {
        All,
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
        Off
    }
}
