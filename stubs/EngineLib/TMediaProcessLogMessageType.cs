// Stand-in for the engine's COM type library (EngineLib): the kind of a media job's log line.
namespace EngineLib
{
    public enum TMediaProcessLogMessageType
    {
        mpmtInfo,
        mpmtWarning,
        mpmtError
    }
}
