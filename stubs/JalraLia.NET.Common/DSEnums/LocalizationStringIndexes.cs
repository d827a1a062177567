// Stand-in for the maker's shared WPF library (JalraLia.NET.Common): string ids of the helper-program messages.
namespace JalraLia.NET.Common.DSEnums
{
    public enum LocalizationStringIndexes
    {
        string_CantStart_0_ = 6527
    }

    public enum LocalizationUacHelperStringIndexes
    {
        string_CanNotConnectToUsbDrive = 8737
    }
}
