/*
 * Defines the result codes and the WCF callback contract through which a write to a USB drive
 * reports messages, progress, stages and its end result back to the caller. One-way operations
 * return without waiting for the receiver. The cancel query and the confirmation request wait for
 * a reply.
 */
using System.ServiceModel;

namespace UacHelper.SharedClasses
{
    /// <summary>
    /// A name after '=' is a second name of the same result, so both sides of the pipe agree on
    /// the value whichever name they use.
    /// </summary>
    public enum WriteFlashResult
    {
        Succes, 
        Success = Succes,
        /// <summary>
        /// Implicit values count up from the previous member, so Failed is 1, Failed_VOLUME_IN_USE
        /// 2, Failed_ACCESS_DENIED 3 and Failed_UAC_REQUEST_DENIED 4.
        /// </summary>
        Failed,
        UnknownError = Failed,
        FormatCommonError = Failed,
        Failed_VOLUME_IN_USE,
        NeedRestart = Failed_VOLUME_IN_USE,
        Failed_ACCESS_DENIED,
        AccessDenied = Failed_ACCESS_DENIED,
        Failed_UAC_REQUEST_DENIED,
        DriveNotFound = Failed_UAC_REQUEST_DENIED,
        WriteFlashErrorWinFormat = Failed_UAC_REQUEST_DENIED,
        /// <summary>
        /// Follows WriteFlashErrorWinFormat (4), so it takes 5.
        /// </summary>
        NotEmptySectors
    }

    public interface IWriteUsbProgressCallback
    {

        [OperationContract(IsOneWay = true)]
        void OnBurnMessage(string Message, EngineLib.TMediaProcessLogMessageType MessageType);

        [OperationContract(IsOneWay = true)]
        void OnSetProgress(double nPercent);

        [OperationContract(IsOneWay = true)]
        void OnFinish(int hrResult);

        [OperationContract(IsOneWay = true)]
        void OnProgress(long nCurrentSector, long nTotalPos);

        [OperationContract(IsOneWay = true)]
        void OnSetLogEvent(string bsLogEvent);

        /// <summary>
        /// Two-way, so the caller blocks until the receiver answers.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        int GetIsCanceled();

        [OperationContract(IsOneWay = true)]
        void SetMaxStages(int nMaxStages);

        [OperationContract(IsOneWay = true)]
        void SetCurrentStage(int nStage);

        /// <summary>
        /// Also blocks, so the write process waits for the user's answer before it goes on.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool AskUserConfirmation(WriteFlashResult processStage);
    }
}
