using System.Runtime.Serialization;

namespace UacHelper.SharedClasses
{
    /// <summary>
    /// One image file extension handed to the elevated helper for file association.
    /// </summary>
    [DataContract]
    public class ImageExtensionBase
    {
    }
}
