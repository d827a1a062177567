// Stand-in for the engine's COM type library (EngineLib): the disc, image and job kinds its callers name.
namespace EngineLib
{
    public enum DiskType
    {
        dtNO_MEDIA = 1,
        dtCDROM,
        dtCDR,
        dtCDRW,
        dtDVDR,
        dtDVDRW,
        dtDVDRAM,
        dtBDROM,
        dtBDRE
    }

    public enum DiskFileSystemType
    {
        fsAudioCD,
        fsISO9660,
        fsJoliet,
        fsUDF
    }

    public enum BurnType
    {
        btTAO,
        btDAO
    }

    public enum EraseDiskType
    {
        edQuick,
        edFull
    }

    public enum BootableImageOS
    {
        osWIN,
        osWINTOGO,
        osUbuntu
    }

    public enum MountResult
    {
        mrSuccess,
        mrFailed,
        mrInvalidPassword
    }

    public enum TEmulationType
    {
        etNoEmulation,
        etFloppy12,
        etFloppy144,
        etFloppy288,
        etHardDisk
    }

    public enum FieldType
    {
        ftFileName
    }

    public enum ImageValidation
    {
        ivValid,
        ivNetImage
    }

    public enum TMediaProcessLogMessageType
    {
    }

    public struct TSpeed
    {
    }
}
