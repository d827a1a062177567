/*
 * Drives a wizard that writes a bootable image to a USB drive. A settings page collects the image,
 * device, boot type and file system, and a progress page shows the run. When the progress page is
 * entered via Next, OnShowPage picks a path: Raspberry images go to WriteRaspImage on a new
 * thread. Other images first run a partition task, then a second thread waits for it and either
 * marks the partition and writes the image or closes the progress page as failed.
 * WriteUsbProgressCallbackHandler is set as the admin operations callback and forwards progress,
 * log, stage and cancel queries to that progress page, while CallbackHandlerDummy answers the same
 * callback contract with no-ops.
 */
namespace DotNetCommon.ViewModel.Wizards
{
  #region using
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;

  using DotNetCommon.Enums;
  using DotNetCommon.ViewModel.Wizards.Base;
  using DotNetCommon.ViewModel.Wizards.Pages;
  using DotNetCommon.Utils;

  using JalraLia.NET.Common;
  using JalraLia.NET.Common.Localization;
  using JalraLia.NET.Common.Utils;
  using JalraLia.NET.Common.View.SecondaryWindows.WaitDialog;
  using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;

  using EngineLib;

  using UacHelper.SharedClasses;

  using System.ServiceModel;
  using System.Windows;

  #endregion using

  /// <summary>
  /// Instance of this class is model for WriteBootImageToUSBWizard project.
  /// </summary>
  public class WriteBootImageToUSBWizard : DTWizardBase
  {
    #region Fields

    /// <summary>
    /// Page raw image to usb.
    /// </summary>
    private WriteBootImageToUSBVM _writeBootUsbPage;

    /// <summary>
    /// Page progress
    /// </summary>
    private ProgressPageVM _progressPageVM;

    /// <summary>
    /// If writing flash file image operation was cancelled during writting.
    /// </summary>
    private bool isOperationCancelled = false;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="WriteBootImageToUSBWizard" /> class.
    /// </summary>
    /// <param name="wizardModel">The wizard model.</param>
    public WriteBootImageToUSBWizard(DTWizardHostBase wizardModel)
      : base(wizardModel, ProjectType.WriteImageUSB)
    {
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Initializes view models for wizzard pages.
    /// </summary>
    protected override void CreatePages()
    {
      // Base pages are added first, so the USB settings page and then the progress page follow
      // them in the page list.
      base.CreatePages();

      this._writeBootUsbPage = new WriteBootImageToUSBVM(this);
      this.pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateBootableUSBPage(), this._writeBootUsbPage));

      this._progressPageVM = new ProgressPageVM(this);
      // Log entries are kept across refreshes; OnShowPage clears LogTextItems itself before each
      // run instead.
      this._progressPageVM.ClearLogOnRefresh = false;
      this.pages.Add(new WizardPageViewAndModel(WizardViewFactory.CreateProgressPage(), this._progressPageVM));
    }

    /// <summary>
    /// Starts wizard page.
    /// </summary>
    /// <param name="newPageViewAndModelPair">New model and page.</param>
    /// <param name="oldPageViewAndModelPair">Old model and page. Default is null.</param>
    public override void OnShowPage(WizardPageViewAndModel newPageViewAndModelPair, WizardPageViewAndModel oldPageViewAndModelPair = null)
    {
      // The write starts only when the progress page is entered via Next; reaching it any other
      // way just shows the page through the base call.
      if (this._progressPageVM == newPageViewAndModelPair.Model && BaseApp.NextPressed)
      {
        this._progressPageVM.LogTextItems.Clear();
        this._progressPageVM.ProgressFileText = null;

        // The media manager is fetched here and captured by the write thread for the media manager
        // path further down.
        IMediaManager mediaManager = Utils.EngineHelper.DaemonEngine.GetMediaManager();

        this._progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(8759), DateTime.Now.ToLongTimeString()));
        if (_writeBootUsbPage.IsRaspImage)
        {
          // Raspberry images skip partitioning and the bootable marker; WriteRaspImage does its
          // own service start and callback setup.
          new System.Threading.Thread(() => WriteRaspImage()).Start();
        }
        else
        {
          // One handler instance serves as the service callback, as the source of the
          // IsOperationCancelled flag read after CreatePartition, and as the OnFinish target when
          // a write call fails.
          WriteUsbProgressCallbackHandler WrUsbProgressCallbackHandler = new WriteUsbProgressCallbackHandler(ref _progressPageVM);
          BaseApp.AdminOperationsDecider.CallbackInstance = WrUsbProgressCallbackHandler;

          // Runs on the thread pool and returns true only when the service started and
          // CreatePartition returned 0; the write thread below waits on this task.
          Task<bool> createPartitionTask = Task<bool>.Factory.StartNew(() =>
          {
            bool bCreatePartitionResult = true;

            Tracer.TraceWrite("CreatePartition Thread Started", false);

            int createPartitionResult = 1;

            // bCreatePartitionResult is read right after this call, so a service that cannot be
            // started ends the task with false before any disk work.
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
              if (!BaseApp.AdminOperationsDecider.StartWCFServiceManualy())
              {
                bCreatePartitionResult = false;
                this._progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(8777), DateTime.Now.ToLongTimeString()));
                System.Threading.Thread.Sleep(200);
              }
            }, true);

            if (!bCreatePartitionResult)
            {
              return false;
            }

            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
              WaitDialog.ShowDialogStatic(DTLocalization.GetString(6061), null);
              this._progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(6061), DateTime.Now.ToLongTimeString()));
            }, true);

            System.Threading.Thread.Sleep(200);

            // Worked values: GPTUEFI gives "UEFI" with "GPT", MBRUEFI gives "UEFI" with "MBR", and
            // any other boot type gives "BIOS" with "MBR". Windows To Go then overrides this to
            // "UEFIBIOS" and forces NTFS before the call reads FileSystem.
            string bootConfiguration = this._writeBootUsbPage.BootTypeItem.Value
              == Enums.BootType.GPTUEFI || this._writeBootUsbPage.BootTypeItem.Value == Enums.BootType.MBRUEFI ? "UEFI" : "BIOS";

            if (_writeBootUsbPage.IsWindowsToGo)
            {
              _writeBootUsbPage.FileSystem = HDDFS.NTFS;
              bootConfiguration = "UEFIBIOS";
            }

            // The fourth argument is true for every image that is not a Linux image. The file
            // system is passed as its upper-cased enum name, e.g. NTFS as "NTFS".
            createPartitionResult = BaseApp.AdminOperationsDecider.CreatePartition(this._writeBootUsbPage.CurrentPhysicalDevice.Value.DeviceName,
              this._writeBootUsbPage.CurrentPhysicalDevice.Value.Letter.ToString(),
              this._writeBootUsbPage.DriveLabel, !_writeBootUsbPage.IsLinuxImage,
              this._writeBootUsbPage.BootTypeItem.Value == Enums.BootType.GPTUEFI ? "GPT" : "MBR",
              bootConfiguration,
              this._writeBootUsbPage.FileSystem.ToString().ToUpper(),
              (ulong)this._writeBootUsbPage.CurrentPhysicalDevice.Value.TotalSize);

            // Code 0 logs success and keeps true, and codes 2 and 4 log their own messages. Any
            // other code counts as a cancel if the callback handler saw the user decline,
            // otherwise a generic failure is logged. Every non-zero code makes the task return
            // false.
            ThreadHelper.ExecuteInMainDispatcher(() =>
            {
              if (createPartitionResult == 0)
              {
                this._progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(6062), DateTime.Now.ToLongTimeString()));
              }
              else if (createPartitionResult == 2)
              {
                this._progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(8810), DateTime.Now.ToLongTimeString()));
                bCreatePartitionResult = false;
              }
              else if (createPartitionResult == 4)
              {
                this._progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(8777), DateTime.Now.ToLongTimeString()));
                bCreatePartitionResult = false;
              }
              else if (WrUsbProgressCallbackHandler.IsOperationCancelled)
              {
                this._progressPageVM.IsCancelling = true;
                bCreatePartitionResult = false;
              }
              else
              {
                this._progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(6063), DateTime.Now.ToLongTimeString()));
                bCreatePartitionResult = false;
              }
            }, true);

            // Reached on both success and failure once CreatePartition has run, so the wait dialog
            // shown above is closed either way.
            WaitDialog.TryCloseWaitDialog();

            return bCreatePartitionResult;
          });

          // A dedicated thread blocks on the partition task so the UI thread is not held; the
          // marking and writing are then marshalled back to the dispatcher.
          new System.Threading.Thread(() =>
          {
            List<Task> tasksList = new List<Task>();
            if (createPartitionTask != null)
            {
              tasksList.Add(createPartitionTask);
            }
            Task.WaitAll(tasksList.ToArray());

            Tracer.TraceWrite("WriteImage Thread Started", false);

            JalraLia.NET.Common.Utils.ThreadHelper.ExecuteInMainDispatcher(() =>
            {
              // A failed partition step is shown as a finished single-stage run at 100% with
              // result 1, so the progress page leaves its running state.
              if (createPartitionTask != null && !createPartitionTask.Result)
              {
                this._progressPageVM.SetMaxStages(1);
                this._progressPageVM.SetCurrentStage(1);
                this._progressPageVM.OnSetProgress(100);
                this._progressPageVM.OnFinish(1);
              }
              else
              {
                int markerResult = 0;

                // GPT UEFI drives skip the bootable marker; every other boot type must set it. A
                // non-zero marker result logs an error, finishes with 1 and skips the write below.
                if (this._writeBootUsbPage.BootTypeItem.Value != Enums.BootType.GPTUEFI)
                {
                  markerResult = BaseApp.AdminOperationsDecider.SetMarkerOfBootablePartition(
                  this._writeBootUsbPage.CurrentPhysicalDevice.Value.Letter.ToString());

                  if (markerResult != 0)
                  {
                    this._progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(8777), DateTime.Now.ToLongTimeString()));
                    this._progressPageVM.OnFinish(1);
                  }
                }

                // uefi is passed to CreateBootableFlash as 1 or 0; e.g. MBRUEFI gives 1 and a BIOS
                // boot type gives 0.
                bool uefi = this._writeBootUsbPage.BootTypeItem.Value == Enums.BootType.GPTUEFI || this._writeBootUsbPage.BootTypeItem.Value == Enums.BootType.MBRUEFI;

                if (markerResult == 0)
                {
                  if (_writeBootUsbPage.IsLinuxImage)
                  {
                    // Linux images always go through the admin operations path as osUbuntu with
                    // index 0; a false return logs an error and finishes the run through the
                    // callback handler.
                    if (!BaseApp.AdminOperationsDecider.CreateBootableFlash(this._writeBootUsbPage.ImagePath,
                           this._writeBootUsbPage.CurrentPhysicalDevice.Value.Letter.ToString(),
                           this._writeBootUsbPage.Password,
                           BootableImageOS.osUbuntu,
                           Convert.ToInt32(uefi), 0, Convert.ToInt32(true)))
                    {
                      this._progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(8777), DateTime.Now.ToLongTimeString()));
                      WrUsbProgressCallbackHandler.OnFinish(1);
                    }
                  }
                  else
                  {
                    int nImgFixState = 0;
                    // nImgFixState decides the path below. A value of 0 (or Windows To Go) sends
                    // the image through the admin operations, and any other value through the
                    // media manager, which reports progress straight to the progress page.
                    mediaManager.CanCreateBootableFlash(this._writeBootUsbPage.CurrentPhysicalDevice.Value.Letter.ToString(), out nImgFixState);

                    EngineLib.BootableImageOS osType = EngineLib.BootableImageOS.osWIN;
                    // Index rules: plain Windows uses 0; Windows To Go uses the selected OS
                    // entry's index, or -1 when none is selected.
                    int index = 0;
                    if (_writeBootUsbPage.IsWindowsToGo)
                    {
                      osType = EngineLib.BootableImageOS.osWINTOGO;
                      index = -1;
                      if (_writeBootUsbPage.SelectedOS != null)
                      {
                        index = _writeBootUsbPage.SelectedOS.Value.Value.index;
                      }
                    }

                    if (nImgFixState == 0 || _writeBootUsbPage.IsWindowsToGo)
                    {
                      // Windows image is not compatible or it's a windows image with 'To Go'. Can't use COM Api here.
                      // A false return is logged and ends the write, as for Linux images.
                      if (!BaseApp.AdminOperationsDecider.CreateBootableFlash(this._writeBootUsbPage.ImagePath,
                              this._writeBootUsbPage.CurrentPhysicalDevice.Value.Letter.ToString(),
                              this._writeBootUsbPage.Password,
                              osType,
                              Convert.ToInt32(uefi), index, Convert.ToInt32(true)))
                      {
                        this._progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(8777), DateTime.Now.ToLongTimeString()));
                        WrUsbProgressCallbackHandler.OnFinish(1);
                      }
                    }
                    else
                    {
                      // uses COM Api
                      mediaManager.CreateBootableFlash(this._writeBootUsbPage.ImagePath,
                          this._writeBootUsbPage.CurrentPhysicalDevice.Value.Letter.ToString(),
                          this._writeBootUsbPage.Password,
                          osType,
                          Convert.ToInt32(uefi), index, this._progressPageVM, null, Convert.ToInt32(true));
                    }
                  }
                }
              }
            }, true);
          }).Start();
        }

        // Sent once per started run on either path, right after the work is launched and before it
        // completes.
        SendGA();
      }

      // Only the new page is passed on to the base, whatever oldPageViewAndModelPair held.
      base.OnShowPage(newPageViewAndModelPair);
    }

    /// <summary>
    /// Send data to GoogleAnalytics
    /// </summary>
    private void SendGA()
    {
      string osType = "Windows";
      // Linux is checked before Raspberry, so an image flagged as both is reported as Linux;
      // anything else is reported as Windows.
      if (_writeBootUsbPage.IsLinuxImage)
      {
        osType = "Linux";
      }
      else if (_writeBootUsbPage.IsRaspImage)
      {
        osType = "Raspberry";
      }

      SenderGoogleAnalytics sga = new SenderGoogleAnalytics();
      sga.SendMessageEvent("Application", "bootableOStype", osType);
    }

    /// <summary>
    /// Write Rasp Pi image.
    /// </summary>
    private void WriteRaspImage()
    {
      // A fresh handler bound to the same progress page replaces any earlier callback, so progress
      // from USBWriteImage reaches this run's page.
      BaseApp.AdminOperationsDecider.CallbackInstance = new WriteUsbProgressCallbackHandler(ref _progressPageVM);

      bool adminAccess = true;
      ThreadHelper.ExecuteInMainDispatcher(() =>
      {
        if (!BaseApp.AdminOperationsDecider.StartWCFServiceManualy())
        {
          adminAccess = false;
          this._progressPageVM.LogTextItems.Add(new LogTextItem(DTLocalization.GetString(8777), DateTime.Now.ToLongTimeString()));
          System.Threading.Thread.Sleep(200);
        }
      }, true);

      // With the service running, the image is written by USBWriteImage with a final argument of
      // true. Otherwise the page is closed out as a finished single-stage run with result 1, the
      // same as the partition-failure path.
      if (adminAccess)
      {
        BaseApp.AdminOperationsDecider.USBWriteImage(
          this._writeBootUsbPage.CurrentPhysicalDevice.Value.Letter.ToString(), this._writeBootUsbPage.ImagePath, _writeBootUsbPage.Password, true);
      }
      else
      {
        this._progressPageVM.SetMaxStages(1);
        this._progressPageVM.SetCurrentStage(1);
        this._progressPageVM.OnSetProgress(100);
        this._progressPageVM.OnFinish(1);
      }
    }

    /// <summary>
    /// Has no effect until CreatePages has built the settings page, since the field is null before
    /// that.
    /// </summary>
    public void SetImagePath(string imagePath)
    {
      if (_writeBootUsbPage != null)
        _writeBootUsbPage.ImagePath = imagePath;
    }

    #endregion Methods

    #region Properties

    /// <summary>
    /// Gets the storage item GUID.
    /// </summary>
    public override string FeatureGUID
    {
      get
      {
        // Fixed key this wizard reports as its feature identifier.
        return "usb";
      }
    }
    #endregion Properties
  } //class
} //namespace
namespace DotNetCommon.ViewModel.Wizards
{
  #region using
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;

  using EngineLib;
  using UacHelper.SharedClasses;

  using JalraLia.NET.Common;
  using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
  using JalraLia.NET.Common.Utils;
  using JalraLia.NET.Common.Localization;
  using DotNetCommon.ViewModel.Wizards.Pages;
  using DotNetCommon.Utils;
  using System.ServiceModel;

  #endregion using
  /// <summary>
  /// Handles callbacks from WPF to WPF service
  /// </summary>
  [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true)]
  public class WriteUsbProgressCallbackHandler : IWriteUsbProgressCallback, IMediaProcessLogHandler, IProgressEvents
  {
    /// <summary>
    /// Page progress.
    /// </summary>
    ProgressPageVM _progressPage;

    /// <summary>
    /// Did user call operation cancellation.
    /// </summary>
    public bool IsOperationCancelled = false;

    /// <summary>
    /// User confirmation message box.
    /// </summary>
    DTMessageBox userConformationMessageBox = null;
    
    /// <summary>
    /// The handler stores the reference the field holds at construction; a later reassignment of
    /// the caller's field is not followed.
    /// </summary>
    public WriteUsbProgressCallbackHandler(ref ProgressPageVM progressPage)
    {
      _progressPage = progressPage;
    }

    #region IMediaProcessLogHandler Members

    /// <summary>
    /// These callbacks are forwarded unchanged to the progress page. The callback behavior allows
    /// concurrent calls outside the UI synchronization context, so they may arrive on service
    /// threads.
    /// </summary>
    public void OnBurnMessage(string Message, TMediaProcessLogMessageType MessageType)
    {
      _progressPage.OnBurnMessage(Message, MessageType);
    }

    #endregion

    #region IProgressEvents Members

    public void OnSetProgress(double nPercent)
    {
      _progressPage.OnSetProgress(nPercent);
    }

    public void OnFinish(int hrResult)
    {
      _progressPage.OnFinish(hrResult);
    }

    /// <summary>
    /// The three cancel queries all return the same value, read fresh from the progress page
    /// through _isCanceled.
    /// </summary>
    public int GetIsCanceled()
    {
      return _isCanceled;
    }

    public void GetIsCanceled(out int pbIsCanceled)
    {
      pbIsCanceled = _isCanceled;
    }

    public void OnCheckCancel(out int pvbIsCancel)
    {
      pvbIsCancel = _isCanceled;
    }

    public void SetMaxStages(int nMaxStages)
    {
      _progressPage.SetMaxStages(nMaxStages);
    }

    public void SetCurrentStage(int nStage)
    {
      _progressPage.SetCurrentStage(nStage);
    }

    #endregion

    /// <summary>
    /// Ask user for confirmation.
    /// </summary>
    /// <param name="question">Question code.</param>
    /// <returns></returns>
    public bool AskUserConfirmation(WriteFlashResult question)
    {
      bool confirm = false;

      // The flag is reset on every question, so it reflects only the most recent answer.
      IsOperationCancelled = false;
      
      ThreadHelper.ExecuteInMainDispatcher(() =>
      {
        // Only NotEmptySectors shows a Yes/No box; any other question returns false without
        // marking the operation cancelled.
        if (question == WriteFlashResult.NotEmptySectors)
        {
          confirm = DTMessageBox.Show(System.Windows.Application.Current.MainWindow, DTLocalization.GetString(7524),
                    null,
                    System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes;

          // The partition step reads this flag to tell a declined overwrite apart from a generic
          // failure.
          if (!confirm)
          {
            this.IsOperationCancelled = true;
          }
        }
      }, true);
      // confirm is read right after the dispatcher call that sets it from the message box answer.
      return confirm;
    }

    public void GetMaxStages(out int pnMaxStages)
    {
      _progressPage.GetMaxStages(out pnMaxStages);
    }

    public void GetCurrentStage(out int pnStage)
    {
      _progressPage.GetCurrentStage(out pnStage);
    }

    public void OnProgress(long nCurrentSector, long nTotalPos)
    {
      _progressPage.OnProgress(nCurrentSector, nTotalPos);
    }

    public void OnSetLogEvent(string bsLogEvent)
    {
      _progressPage.OnSetLogEvent(bsLogEvent);
    }

    public void OnSetBuferStatus(int nPercent)
    {
      // Not used in WPF
    }

    public void OnMessageBox(string Message, int MessageType)
    {
      // Not used in WPF
    }

    /// <summary>
    /// Text input requests are answered with an empty string and bRet 0.
    /// </summary>
    public void OnMessageEdit(string Caption, string Label, out string Text, int TextSize, string ImageFile, int IsPassword, out int bRet)
    {
      Text = "";
      bRet = 0;
    }

    /// <summary>
    /// Is cancel value.
    /// </summary>
    private int _isCanceled
    {
      // Nothing is cached here; each read asks the progress page, so a cancel set on the page
      // shows up on the next query.
      get
      {
        int result = 0;
        _progressPage.GetIsCanceled(out result);
        return result;
      }
    }
  }

  /// <summary>
  /// Meets IWriteUsbProgressCallback with no effects: progress calls do nothing, GetIsCanceled
  /// reports 0 and AskUserConfirmation declines.
  /// </summary>
  public class CallbackHandlerDummy : IWriteUsbProgressCallback
  {
    #region IMediaProcessLogHandler Members

    public void OnBurnMessage(string Message, TMediaProcessLogMessageType MessageType)
    {
    }

    #endregion

    #region IProgressEvents Members

    public void OnSetProgress(double nPercent)
    {
    }

    public void OnFinish(int hrResult)
    {
    }

    #endregion

    #region IProgressEvents Members

    public void OnProgress(long nCurrentSector, long nTotalPos)
    {
    }

    #endregion

    #region IProgressEvents Members

    public void OnSetLogEvent(string bsLogEvent)
    {
    }

    #endregion

    #region IWriteUsbProgressCallback Members

    public void OnCancel()
    {
    }

    public int GetIsCanceled()
    {
      return 0;
    }

    public void SetMaxStages(int nMaxStages)
    {
    }

    public void SetCurrentStage(int nStage)
    {
    }

    /// <summary>
    /// Returning false declines every confirmation request, whatever the question.
    /// </summary>
    public bool AskUserConfirmation(WriteFlashResult question)
    {
      return false;
    }
    #endregion
  }
}
