/*
 * Drives the startup scene. Awake keeps the screen awake, starts an UpdateSystem, builds a
 * spinning indicator in front of the camera and plays a logo movie sized to the screen. When
 * UpdateSystem reports Error or Finished, a DynamicValueGrabber that survives scene loads is
 * created. Once it reports initialized, Update runs a small state machine that Awake sets to
 * LoadLevel, which loads MainScene asynchronously.
 */
using UnityEngine;

public class IntroMovie : MonoBehaviour
{
    /// <summary>
    /// Each capsule is symmetric end to end, so three capsules at even angles read as six spokes.
    /// </summary>
    private const int kHalfNumPoints = 3;
    private const float kRotationsPerSec = 0.5f;
    /// <summary>
    /// The offset is added to the camera's world position, so the indicator sits one unit away
    /// along world +Z.
    /// </summary>
    private const float kZOffsetFromCam = 1f;

    private readonly Vector3 kMeshScale = new Vector3(0.03f, 0.1f, 0.03f);

    private DynamicValueGrabber mDynamicValueGrabber;
    private Camera              mCamera;
    private Transform           mGobTran;
    private State               mState;

    private float       mDelay = 0.2f;
    private GameObject  mIAPPopup;
    private readonly string kIAPWarningPref = "IAPWarningPref";
    private enum State
    {
        IAPPopup,
        IAPPopupDestroy,
        IAPPopupDelay,
        LoadLevel,
        Done
    }

    private void Awake()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;  // we want the screen to remain on at all times

        mCamera = Camera.main;

        CheckForIAPWarningPopup();

        GameObject _update_system = new GameObject("UpdateSystem");
        _update_system.AddComponent<UpdateSystem>();
        // The handler is attached to a static event and is not removed here.
        UpdateSystem.StateChangeHandler += OnUpdateSystemStateChange;

        mGobTran = new GameObject().transform;

        Vector3 temp = mCamera.transform.position;
        temp.z += kZOffsetFromCam;

        mGobTran.position = temp;

        int i;
        for (i = 0; i < kHalfNumPoints; ++i) {
            GameObject gob = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            if (gob) {
                Transform tran = gob.transform;
                tran.localScale = kMeshScale;
                // The angle is in radians: capsules 0, 1 and 2 are turned by 0, PI/3 and 2PI/3,
                // that is 0, 60 and 120 degrees.
                tran.RotateAroundLocal(Vector3.forward, i * Mathf.PI / kHalfNumPoints);

                tran.parent = mGobTran;
                tran.localPosition = Vector3.zero;
            }
        }

        bool cloudSaveAvailable = FileManager.CloudStorageAvailable;

        string resolution = "480x800";
        // Screens at least 1024 pixels tall get the 768x1024 movie; an 800-pixel-tall screen gets
        // the 480x800 file.
        if (Screen.height >= 1024) {
            resolution = "768x1024";
        }
        string movieName = "Zenmetor_logo_" + resolution + ".3gp";
        iPhoneUtils.PlayMovie(movieName, Color.black, iPhoneMovieControlMode.CancelOnTouch, iPhoneMovieScalingMode.AspectFill);

    }

    private void CreateDynamicValueGrabber()
    {
        GameObject gob = new GameObject("DynamicValueGrabber");

        mDynamicValueGrabber = gob.AddComponent<DynamicValueGrabber>();

        // DontDestroyOnLoad keeps the grabber alive after MainScene loads.
        DontDestroyOnLoad(gob);
    }

    private void OnUpdateSystemStateChange(object sender, UpdateSystem.StateChangeEventArgs e)
    {
        switch (e.State) {
            case UpdateSystem.UpdateState.DownloadBundle:
            break;
            case UpdateSystem.UpdateState.Error:
            CreateDynamicValueGrabber();
            break;
            case UpdateSystem.UpdateState.Finished:
            CreateDynamicValueGrabber();
            break;
        }
    }

    private void Update()
    {
        if (mGobTran != null) {
            // The indicator turns kRotationsPerSec full turns per second, so half a turn each
            // second.
            mGobTran.RotateAroundLocal(Vector3.forward, kRotationsPerSec * (Mathf.PI * 2) * Time.deltaTime);
        }

        // Only the spinner runs until the grabber exists and is initialized, so the scene load
        // waits for both the update check and the grabber.
        if (mDynamicValueGrabber == null || !mDynamicValueGrabber.IsInitialized) {
            return;
        }

        switch (mState) {
            case State.IAPPopup:
            ActivateIAPWarning(false);
            mState = State.Done;
            break;
            case State.IAPPopupDestroy:
            ActivateIAPWarning(true); // hide
            mState = State.IAPPopupDelay;
            break;
            // The delay counts down 0.2 seconds of frame time and is never refilled, so it applies
            // once.
            case State.IAPPopupDelay:
            mDelay -= Time.deltaTime;
            if (mDelay <= 0.0f) {
                mState = State.LoadLevel;
            }
            break;
            case State.LoadLevel:
            LoadMainScene();
            // Moving to Done right after the call keeps LoadLevelAsync from being started again on
            // later frames.
            mState = State.Done;
            break;
        }
    }

    private void LoadMainScene()
    {
        Application.LoadLevelAsync("MainScene");
    }

    private void CheckForIAPWarningPopup()
    {
        mState = State.LoadLevel;
    }

    /// <summary>
    /// Shows the popup by moving its x to 0.497 and hides it by shifting x a further 2 units.
    /// </summary>
    private void ActivateIAPWarning(bool hide)
    {
        Vector3 temp = mIAPPopup.transform.position;

        if (!hide) {
            temp.x = .497f;
        }
        else {
            temp.x += 2.0f; 
        }

        mIAPPopup.transform.position = temp;
    }

    private void InputDelegate_Exit(ref POINTER_INFO ptr)
    {
        // A tap stores the pref as 1 and moves to IAPPopupDestroy, which hides the popup, waits
        // out mDelay and then loads the main scene.
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
            PlayerPrefs.SetInt(kIAPWarningPref, 1);

            mState = State.IAPPopupDestroy;
        }
    }
}
