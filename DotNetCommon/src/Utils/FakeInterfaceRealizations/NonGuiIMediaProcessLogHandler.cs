/*
 * Implements the engine's media-process log callbacks without any user interface. Messages,
 * progress, buffer status, stages and message boxes are ignored. Cancellation is always reported
 * as not requested. Completion is passed on by raising OnActionFinished with the engine's result
 * code.
 */
using EngineLib;


namespace DotNetCommon.Utils.FakeInterfaceRealizations {
    class NonGuiIMediaProcessLogHandler : IMediaProcessLogHandler {

        public void OnBurnMessage(string Message, TMediaProcessLogMessageType MessageType) {
        }

        public void OnSetProgress(double nPercent) {
        }

        public void OnSetBuferStatus(int nPercent) {
        }

        public void OnMessageBox(string Message, int MessageType) {
        }

        /// <summary>
        /// Returning 0 tells the engine nothing was cancelled, so a run through this handler cannot
        /// be stopped from here.
        /// </summary>
        public void GetIsCanceled(out int pbIsCanceled) {
          pbIsCanceled = 0;
        }

        public void OnFinish(int hrResult) {
          FireOnActionFinished(hrResult);
        }

        public void SetMaxStages(int nMaxStages) {
        }

        public void SetCurrentStage(int nStage) {
        }

        /// <summary>
        /// The stage getters report a single stage that is always current, whatever SetMaxStages or
        /// SetCurrentStage received.
        /// </summary>
        public void GetMaxStages(out int pnMaxStages) {
          pnMaxStages = 1;
        }

        public void GetCurrentStage(out int pnStage) {
          pnStage = 1;
        }

        /// <summary>
        /// No edit dialog can be shown, so every prompt returns empty text and a zero return flag.
        /// </summary>
        public void OnMessageEdit(string Caption, string Label, out string Text, int TextSize, string ImageFile, int IsPassword, out int bRet) {
          Text = "";
          bRet = 0;
        }

        public event ActionFinishedHandler OnActionFinished;
        public delegate void ActionFinishedHandler(int result);

        public void FireOnActionFinished(int result)
        {
          if (OnActionFinished != null)
            OnActionFinished(result);
        }
    }
}
