/*
 * Drive formatting settings: a read-only IsFormatting flag, a settable label and an HDDFS file
 * system.
 */
using DotNetCommon.Enums;

namespace DotNetCommon.Interfaces
{
	public interface IDriveFormatting
	{
		bool IsFormatting { get; }
		string DriveLabel { get; set; }
		HDDFS FileSystem { get; set; }
	}
}
