namespace DotNetCommon.ViewModel.Wizards.Base
{
    /// <summary>
    /// One value per wizard. The names are used as text (help links, statistics, wizard events),
    /// so renaming a member changes what is sent.
    /// </summary>
    public enum ProjectType
    {
        AddDrive,
        AdvancedMount,
        BurnAudio,
        BurnData,
        BurnImage,
        CatchSettings,
        ConvertImage,
        CopyDisc,
        CreateAudioImage,
        CreateDataImage,
        CreateRAMDisc,
        CreateTrueCryptImage,
        CreateVHD,
        EditAudioImage,
        EditDataImage,
        EditFileBackup,
        EraseDisc,
        FilesBackup,
        GrabFormatUSB,
        GrabImage,
        ScanThisPC,
        WritableROM,
        WriteImageUSB,
        WriteProtectedData
    }
}
