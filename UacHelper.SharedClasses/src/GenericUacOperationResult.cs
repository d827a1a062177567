namespace UacHelper.SharedClasses
{
    /// <summary>
    /// Result of a mount-point operation run through the elevated helper.
    /// </summary>
    public enum GenericUacOperationResult
    {
        GenericUacOk,
        GenericUacAccessDenied,
        GenericUacCantStart
    }
}
