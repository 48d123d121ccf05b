/*
 * Drives the tutorial's start scene and, after the player presses play, checks and downloads game
 * assets before handing over to the hard tutorial checkpoint. The scene handler arrives either
 * through assignMainUIHandler, in answer to the onAssignUIHandler broadcast, or through a
 * post-load scene lookup; either path opens the terms and conditions UI. ShowPlayButton starts the
 * resource check. If anything is missing, the player picks between two asset settings, and the
 * choice either downloads with this state as the downloader's delegate or changes the checkpoint
 * state directly. The download callbacks update the fade's progress bar and retry failed files
 * through a popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class StartSceneSeqState : TutorialSeqState, IMultiDownloader
{
    public enum ActionID
    {
        TermsAndCondition,
        LoginUI,
        Facebook,
        SetName,
        SelectCharacter,
        MainScren,
        DoNothing,
    }

    StartScene m_startSceneHandler;
    /// <summary>
    /// Kept in a field because the retry in AllDownloadComplete needs the downloader started by
    /// CheckResources.
    /// </summary>
    MultiDownloader m_downloader;

    /// <summary>
    /// Counts retries from the failure popup and goes back to 0 once a batch completes with no
    /// failures.
    /// </summary>
    private int m_retryCount;

    public StartSceneSeqState(TutorialCPstate tutorialState, int id, InstFSMManager FSM)
        : base(tutorialState, id, FSM)
    { }

    public override void onEnterState()
    {
        base.onEnterState();

        Service.Get<PopupService>().CloseAllPopups();

        // ugly for Async Loading to set GO, cannot rely on find because Scene is loaded at a same time.
        SceneService.OnPostSceneLoaded += onSceneLoaded;

        // Raised after the scene-load hook is in place, so both a handler supplied by a listener
        // and a later scene load lead to openTermAndCondition.
        UnityExtensions.DelegateExtensions.InvokeEvent(onAssignUIHandler);
    }

    public override void onExitState()
    {
        base.onExitState();

        setAction((int)ActionID.DoNothing);
    }

    public override void EndState()
    {
        // Does not call the base EndState; it changes the checkpoint state straight to the hard
        // tutorial checkpoint.
        Service.Get<TutorialService>().changeCPState((int)TutorialCPStateID.HardTutorialCheckpoint);
    }

    public override void assignMainUIHandler(object[] mainUiHandlers)
    {
        // The first element must be a StartScene; any other type gives null here, and
        // openTermAndCondition then calls a method on it.
        m_startSceneHandler = mainUiHandlers[0] as StartScene;

        openTermAndCondition();
    }

    void onSceneLoaded(object[] param)
    {
        m_startSceneHandler = GameObject.FindObjectOfType<StartScene>();

        openTermAndCondition();

    }

    public void openTermAndCondition()
    {
        m_startSceneHandler.InitTermsAndConditionUI();

        // Removing the hook here stops later scene loads from reopening the terms UI, whichever
        // path reached it first.
        SceneService.OnPostSceneLoaded -= onSceneLoaded;
    }

    public void ShowPlayButton()
    {
        Service.Get<PopupService>().CloseTopestPopup(true);

        m_startSceneHandler.JumpToTutorialScene();
        // The assets of the player's units are checked under the fade; the check ends the start scene.
        Service.Get<TutorialService>().StartTask(CheckHDAssetAvailable(GameUtility.GetAllObjectsFromGameState()));
    }

    public void openFacebookLoginUI()
    {
        m_startSceneHandler.DoFacebookLogin();
    }
    
    public void openSetNameUI()
    {
        m_startSceneHandler.InitPlayerNameUI();
    }

    IEnumerator CheckHDAssetAvailable(List<MBaseObject> metaObjects)
    {
        ResourceService resUtil = Service.Get<ResourceService>();
        List<Dictionary<string, object>> toDownload = new List<Dictionary<string, object>>();

        EvbeDorUtilities.ResetDeviceTypeKey();

        double time1 = EvbeDorUtilities.GetCurrentTime();

        MonoBehaviour mono = Service.Get<PopupService>().GetComponent<MonoBehaviour>();

        yield return mono.StartTask(resUtil.GetMissingResources(metaObjects, toDownload, false)).UntilDone;

        double time2 = EvbeDorUtilities.GetCurrentTime();

        Debug.Log("StartSceneSeqState ========== Resource Checking time is " + (time2 - time1));

        MultiDownloader downloader = resUtil.GetDownloaderForResources(toDownload);

        // A null downloader takes the else branch and finishes the start scene without asking the
        // player.
        if (downloader != null)
        {
            Service.Get<PopupService>().ShowGeneralConfirmPopup(LocalizationConstant.HD_DOWNLOAD_TITLE_TEXT,
                                                                LocalizationConstant.HD_DOWNLOAD_TEXT,
                                                                LocalizationConstant.YES_TEXT,
                                                                LocalizationConstant.NO_TEXT,
                                                                (action) => {
                                                                                // The yes choice stores its setting before the key
                                                                                // reset, then checks a wider set of objects in
                                                                                // CheckResources, which starts its own download.
                                                                                PlayerPrefs.SetString("ass-t", "hd");
                                                                                PlayerPrefs.Save();

                                                                                EvbeDorUtilities.ResetDeviceTypeKey();

                                                                                // The assets of the "DungeonSelect" game state and the
                                                                                // friends' and strangers' leaders are checked for the HD
                                                                                // download.
                                                                                var missingObjects = GameUtility.GetAllObjectsFromGameState("DungeonSelect");
                                                                                missingObjects.AddRange(GameUtility.GetOtherObjectsToDownload());
                                                                                mono.StartTask(CheckResources(missingObjects));
                                                                            },
                                                                (action) => {
                                                                                // The no choice clears the downloaded content data,
                                                                                // stores the other setting and moves straight to the
                                                                                // hard tutorial checkpoint without calling
                                                                                // SetStartSceneFinishState.
                                                                                GameUtility.ClearDLCData_DEBUG();

                                                                                PlayerPrefs.SetString("ass-t", "sd");
                                                                                PlayerPrefs.Save();

                                                                                EvbeDorUtilities.ResetDeviceTypeKey();
                                                                                Service.Get<TutorialService>().changeCPState((int)TutorialCPStateID.HardTutorialCheckpoint);
                                                                            },
                                                                true,
                                                                true);
        }
        else
        {
            Service.Get<TutorialService>().SetStartSceneFinishState();
        }
    }

    IEnumerator CheckResources(List<MBaseObject> metaObjects)
    {
        Debug.Log("StartSceneSeqState........ CheckResources called");
        ResourceService resUtil = Service.Get<ResourceService>();

        List<Dictionary<string, object>> toDownload = new List<Dictionary<string, object>>();

        double time1 = EvbeDorUtilities.GetCurrentTime();

        MonoBehaviour mono = Service.Get<PopupService>().GetComponent<MonoBehaviour>();

        yield return mono.StartTask(resUtil.GetMissingResources(metaObjects, toDownload, false)).UntilDone;

        double time2 = EvbeDorUtilities.GetCurrentTime();

        Debug.Log("StartSceneSeqState ========== Resource Checking time is " + (time2 - time1));

        // Unlike the first check, this downloader is stored and gets this state as its delegate,
        // so the callbacks below fire for it.
        m_downloader = resUtil.GetDownloaderForResources(toDownload);

        if (m_downloader != null)
        {
            Fade fade = Service.Get<PopupService>().Fade.GetComponentInChildren<Fade>();

            // Not awaited; the progress bar and loading text are set on the same fade right away.
            mono.StartTask(fade.FadeOutCoroutine(false, -1f));

            fade.SetProgressBarActive(true);
            fade.SetLoadingText(Service.Get<SqlText>().LoadSqlText(LocalizationConstant.DOWNLOADING_ASSETS_TEXT, null));

            m_downloader.SetDelegate(this);
            m_downloader.SetParallelTask(GameConstant.DLC_PARALLEL_TASK_COUNT, mono);
            // Keeps the coroutine alive until the batch ends; the start scene finishes from
            // AllDownloadComplete, not from this line.
            yield return m_downloader.StartDownloading(false).UntilDone;
            
        }
        else
        {
            Service.Get<TutorialService>().SetStartSceneFinishState();
        }
    }
   
    public void SingleDownloadSuccess(Downloader downloader, WWW www, string path)
    {
        var resUtil = Service.Get<ResourceService>();
        // Each file's version is saved as it arrives, so the successes in a batch that also has
        // failures are still recorded.
        resUtil.SaveAssetVersionLocally(downloader.GetFileName(), downloader.GetTag());
    }

    public void SingleDownloadFailed(Downloader downloader, WWW www)
    {
        D.Error("SINGLE Download Fail!");
    }

    public void AllDownloadComplete(int failCount)
    {
        D.Warn("Scene service = AllDownloadComplete and fail count is " + failCount);

        if (failCount > 0)
        {
            D.Error("StartSceneSeqState Going to show Downloading fail popup");

            Service.Get<PopupService>().ShowGeneralInfoTopestPopup(LocalizationConstant.POPUP_ERROR_TEXT, LocalizationConstant.POPUP_DOWNLOAD_FAILED_TEXT, LocalizationConstant.POPUP_DOWNLOAD_TEXT, true, (action) =>
            {
                m_retryCount++;
                // Retries only the failed requests of the downloader stored by CheckResources.
                m_downloader.retryFailedRequest(false);
            }, true);
        }
        else
        {
            m_retryCount = 0;
            Service.Get<TutorialService>().SetStartSceneFinishState();
        }
    }

    public void DownloadProgress(int completedCount, int failedCount, int totalCount)
    {
        Fade fade = Service.Get<PopupService>().Fade.GetComponentInChildren<Fade>();

        fade.SetLoadingText(Service.Get<SqlText>().LoadSqlText(LocalizationConstant.DOWNLOADING_ASSETS_TEXT, fade.gameObject), completedCount, totalCount);
        // Progress is completed over total as floats, so 30 of 120 gives 0.25; with a total of 0,
        // the division gives NaN or infinity instead of throwing.
        fade.SetProgress((float)(completedCount) / (float)totalCount);
    }
}
