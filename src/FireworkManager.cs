/*
 * Keeps at most one firework alive. While none exists, Update counts a random delay down and then
 * calls Spawn, which places a firecracker on a randomly chosen floor. While one exists, Update
 * drives it each frame and drops the reference once it reports Done. It is a plain class, not a
 * MonoBehaviour, so Update runs only when some caller invokes it each frame.
 */
using UnityEngine;

public class FireworkManager
{
    const int  kMinTime = 2;
    const int  kRandomMaxTime = 5;


    private float   mTimer = 0;
    private Firework mFirework = null;

    //
    // Singleton Pattern
    //
    private FireworkManager(){ResetTimer();}
    private static FireworkManager s_instance = null;
    public static FireworkManager instance
    {
        get
        {
            if (s_instance == null)
                s_instance = new FireworkManager();

            return (s_instance);
        }
    }
    //
    // Public Methods
    //
    public void Update()
    {
        if (mFirework != null)
        {
            if (mFirework.UpdateFirework())
            {
                mFirework = null;
            }
        }
        else
        {
            mTimer -= Time.deltaTime;
            if (mTimer <= 0)
                Spawn();
        }
    }

    //
    // Private Methods
    //
    void ResetTimer()
    {
        // Integer Random.Range gives 0 to 4; adding 2 gives 2 to 6, and multiplying by 60 makes
        // 120 to 360 seconds, counted down with deltaTime.
        mTimer = UnityEngine.Random.Range(0, kRandomMaxTime) + kMinTime;
        mTimer *= 60;
    }

    void Spawn()
    {
        if (mFirework == null)
        {
            int floorCount = FloorManager.instance.GetFloorCount();

            if (floorCount > FloorManager.kUserFloorStart)
            {
                int floorIndex = -1;
                // Makes up to ten random picks among floors from kUserFloorStart upward. If no
                // pick has a type below FloorLobby, nothing spawns this round and only the timer
                // restarts.
                for (int i = 0; i < 10; ++i)
                {
                    int rndFloor = UnityEngine.Random.Range(FloorManager.kUserFloorStart, floorCount);
                    if (FloorManager.instance.GetFloor(rndFloor).GetFloorType < Floor.FloorType.FloorLobby)
                    {
                        floorIndex = rndFloor;
                        break;
                    }
                }

                if (floorIndex != -1)
                {
                    GameObject fWork = GameObject.Instantiate(UIHelper.instance[UIHelper.SpritePrefab.Firecracker]) as GameObject;
                    mFirework = fWork.GetComponentInChildren<Firework>();
                    mFirework.Init(floorIndex);

                }

            }
        }

        ResetTimer();
    }
}
