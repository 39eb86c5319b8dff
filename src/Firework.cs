/*
 * Runs one clickable firecracker from fuse to fireworks display. Init parents it to a floor at a
 * random slot, and OnPlayerSelected lights the fuse. UpdateFirework is called once per frame by
 * its owner and moves a state machine through FuseDrain, Explode, Fireworks and Done; each
 * animated state waits until its clip stops playing, then SetState starts the next. Entering
 * Fireworks spawns the display, plays a sound, awards either a gem or a tip, and makes the floor's
 * citizens dance. Done destroys the objects, and UpdateFirework returns true so the owner can drop
 * it.
 */
using UnityEngine;

class Firework : MonoBehaviour
{
    public enum State
    {
        /// <summary>
        /// Active is the first member, so a new component starts here. UpdateFirework does nothing
        /// in this state until OnPlayerSelected moves it on.
        /// </summary>
        Active,
        FuseDrain,
        Explode,
        Fireworks,
        Done,
    }

    /// <summary>
    /// Counted in UpdateFirework calls made during Fireworks, not in seconds, so how long the
    /// firecracker stays visible depends on frame rate.
    /// </summary>
    private const int kHideFirecrackerFrame = 9;
    /// <summary>
    /// Length of the Fireworks state in seconds; the two sound cues play when the remaining time
    /// falls to 3.0 and then 2.47.
    /// </summary>
    private const float kFireworksTimer = 3.5f;

    // Instance Data
    private State mState;
    private Floor mFloor;

    GameObject mFirecrackerGob;
    GameObject mFireworksGob;

    Animation mAnimation;
    int mAnimDoneCounter;

    float mFireworksTimer = kFireworksTimer;
    /// <summary>
    /// One flag per timed sound cue, so each cue plays once.
    /// </summary>
    bool[] mPlayedSFX = new bool[2];

    //
    // Unity Methods
    //
    public void Awake()
    {
        // Caches the animation in Awake so that Play and IsPlaying have it before Init or any
        // update runs.
        mFirecrackerGob = gameObject;
        mAnimation = mFirecrackerGob.GetComponentInChildren<Animation>();
    }
    //
    // Public Methods
    //
    public void Init(int floorNumber)
    {
        mFloor = FloorManager.instance.GetFloor(floorNumber);
        mFirecrackerGob.transform.parent = mFloor.GetTransform;

        // Integer Random.Range leaves out its upper bound, giving 0 to 5; subtracting that from
        // 2.5 gives six local x slots: 2.5, 1.5, 0.5, -0.5, -1.5 and -2.5.
        float x = ((float)UnityEngine.Random.Range(0, 6));
		x = 2.5f - x;
        Vector3 newPos = new Vector3(x, 0.81f, -0.6f);

        mFirecrackerGob.transform.localPosition = newPos;
    }

    public void OnPlayerSelected()
    {
        // A second selection while the fuse burns or later is ignored.
        if (mState == State.Active)
        {
            SetState(State.FuseDrain);
        }
    }

    public bool UpdateFirework()
    {
        switch (mState)
        {
            case State.FuseDrain:
                if (!mAnimation.IsPlaying("fuse_drain"))
                {
                    SetState(State.Explode);
                }
                break;

            case State.Explode:
                if (!mAnimation.IsPlaying("explode"))
                {
                    SetState(State.Fireworks);
                }
                break;
            case State.Fireworks:
                // Hide the firecracker graphics after the fireworks have played awhile
                if (++mAnimDoneCounter == kHideFirecrackerFrame)
                {
                    mFirecrackerGob.transform.position = new Vector3(1000, 1000, 1000);
                }
                // The fireworks need to be removed after they've played for long enough
                mFireworksTimer -= UnityEngine.Time.deltaTime;
                // These branches form an else-if chain, so at most one runs per frame, and Done is
                // checked only in frames where no cue fires. Starting from 3.5, the first cue
                // plays after 0.5 s, the second after 1.03 s, and the state ends at 0.
                if(mFireworksTimer <= 3.0  && !mPlayedSFX[0])
                {
                    mPlayedSFX[0] = true;
                    AudioManager.PlayThemeEvent("SFXTheme_Princess", "Fireworks");

                }
                else if (mFireworksTimer <= 2.47 && !mPlayedSFX[1])
                {
                    mPlayedSFX[1] = true;
                    AudioManager.PlayThemeEvent("SFXTheme_Princess", "Fireworks");
                }
                else if(mFireworksTimer <= 0)
                {
                    SetState(State.Done);
                }
                break;
        }

        return mState == State.Done;
    }

    private void SetState(State newState)
    {
        switch (newState)
        {
            case State.FuseDrain:
                mAnimation.Play("fuse_drain");
                break;
            case State.Explode:
                mAnimation.Play("explode");
                break;

            case State.Fireworks:
                // Instantiate the fireworks
                mFireworksGob = GameObject.Instantiate(UIHelper.instance[UIHelper.SpritePrefab.Fireworks]) as GameObject;
                
                // Set the location of the fireworks to match the firecracker
                Vector3 pos = mFirecrackerGob.transform.position;
                mFireworksGob.transform.position = pos;

                AudioManager.PlayThemeEvent("SFXTheme_Princess", "Fireworks");
                // Rolls an integer from 1 to 100 and compares it with the percentage returned;
                // below it awards one gem with a dialog, otherwise a tip at the fireworks
                // position.
                if (UnityEngine.Random.Range(1, 101) < CitizenThought.GetPercentChanceThoughtGem())
                {
                    PlayerData.instance.AddHardMoney(1, PlayerData.HardMoneySource.Tip, "Fireworks", "CREDIT_IN_GAME_AWARD");
                    Popup gemPopup = Popup.CharacterDialog(GameText.GetString(GameText.ID.JesterPokeGem), null, Popup.CharacterDialogID.Gem);
                    // The timer still holds 3.5 here, because it counts down only in the Fireworks
                    // state, so the dialog's init delay equals the full display length.
                    gemPopup.mInitDelay = mFireworksTimer;
                }
                else
                {
                    CitizenThought.AwardTip(mFireworksGob.transform.position);
                }

                // Citizens dance
                CitizenDance();

                break;

            case State.Done:
                if (mFireworksGob != null)
                {
                    GameObject.Destroy(mFireworksGob);
                    mFireworksGob = null;
                }
                // mFirecrackerGob is this component's own GameObject, so the component goes with
                // it. mState is still set to Done afterward, so this call's UpdateFirework returns
                // true.
                UnityEngine.Object.Destroy(mFirecrackerGob);
                mFirecrackerGob = null;
                mAnimation = null;
                break;
        }

        mState = newState;

    }
    //
    // Private Methods
    //
    private void CitizenDance()
    {
        int numCitizens = mFloor.NumCitizens();
        for (int i = 0; i < numCitizens; i++)
        {
            Citizen citizen = mFloor.GetCitizen(i);
            // Only citizens whose CurrentFloor is this floor dance; the others listed by the floor
            // are skipped.
            if (citizen.CurrentFloor == mFloor)
            {
                citizen.Controller.PlayDanceAnim();
            }
        }
    }
}
