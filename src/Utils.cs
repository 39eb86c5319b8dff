/*
 * Static helpers for Unity objects and display. They toggle particle emitters and renderers across
 * a GameObject's children, shrink sprite text to fit, and move a transform over time in
 * coroutines. They also build minute-based time strings, provide a clamped float Counter and dump
 * loaded textures and audio clips for debugging. A static constructor sets the retina flag from
 * the processor count before any member is used.
 */
using UnityEngine;
using System.Collections;
using System.Text;

public static class Utils
{
  static bool mIsLowEndDevice = false;
  static bool mIsRetinaDevice = false;

  //===============================
  static Utils()
  {
    // Two or more processor cores set the retina flag; a single core clears it.
    if (SystemInfo.processorCount >= 2)
    {
      mIsRetinaDevice = true;
    }
    else
    {
      mIsRetinaDevice = false;
    }
  }

  //=================================
  public static void SetParticleEmittersEnabled(this GameObject gob, bool enabled)
  {
    ParticleEmitter[] emitters = gob.GetComponentsInChildren<ParticleEmitter>(); 
    for (int i = 0; i < emitters.Length; i++)
    {
      emitters[i].enabled = enabled;
    }
  }

  //=================================
  public static void SetParticleEmittersEmit(this GameObject gob, bool emit)
  {
    ParticleEmitter[] emitters = gob.GetComponentsInChildren<ParticleEmitter>(); 
    for (int i = 0; i < emitters.Length; i++)
    {
      emitters[i].emit = emit;
    }
  }

  //=================================
  public static void SetGOBVisibility(GameObject gob, bool visible)  
  {
    // = this is better handled with a layer "Invisible" that has no camera rendering it.
    Renderer[] renderers = gob.GetComponentsInChildren<Renderer>();
    foreach (Renderer renderer in renderers)
      renderer.enabled = visible;
  }

  //===============================
  public static void ScaleSpriteText(SpriteText spText)
  {
    // A maxWidth of zero means there is no width limit, so the text is left as it is.
    if (spText.maxWidth == 0.0f)
      return;

    float w = spText.maxWidth - 0.01f; // effectivly adding 1 pixel
    float curW = spText.GetWidth(spText.PlainText);
    // Text only ever shrinks. For example, maxWidth 2.01 and a current width of 4 give w = 2.0 and
    // scale = 0.5, which halves the character size. Text already narrower than the limit gives a
    // scale above 1, so nothing changes.
    float scale = w / curW;
    if (scale < 1.0f)
      spText.SetCharacterSize(spText.characterSize * scale);
  }

  //===============================
  public static IEnumerator Transition(Transform tran, float time, Vector3 start, Vector3 end)
  {
    float percent;
    float timer = 0;

    while(true)
    {
      // percent passes 1 once the timer exceeds time. Vector3.Lerp clamps it, and the loop ends
      // only after setting the end position exactly.
      percent = timer/time;

      // A destroyed transform tests false, so positioning stops but the timer still runs to the
      // end.
      if(tran)
        tran.localPosition = Vector3.Lerp(start, end, percent);

      if(percent >= 1.0f)
        break;
      
      yield return new WaitForFixedUpdate();

      // Each wait lasts one fixed update, but the timer advances by Time.deltaTime.
      timer += Time.deltaTime;
    }
  }

  //===============================
  public static IEnumerator TransitionPopup(Popup popup, Transform tran, float time, Vector3 start, Vector3 end)
  {
    float percent;
    float timer = 0;

    while(true)
    {
      // = if this popup is no longer visible, wait for it to be so
      if((popup != null) && !popup.Visible)
      {
        yield return new WaitForFixedUpdate();
        continue;
      }

      // Time spent hidden is not counted, so the move resumes where it paused.
      percent = timer/time;

      if(tran)
        tran.localPosition = Vector3.Lerp(start, end, percent);

      if(percent >= 1.0f)
        break;

      yield return new WaitForFixedUpdate();
      timer += Time.deltaTime;
    }    
    // OnTransitionFinished runs once, after the transform reaches the end position.
    if (popup != null)
      popup.OnTransitionFinished();
  }
  
  //===============================
  static public bool IsLowEndDevice
  {
    get { return mIsLowEndDevice; }
  }

  //===============================
  static public bool IsRetinaDevice
  {
    get { return mIsRetinaDevice; }
  }

  //===============================
  static public T CreateGameObject<T>() where T : Behaviour
  {
    var newGame = new GameObject(typeof(T).ToString());
    return newGame.AddComponent(typeof(T)) as T;
  }

  //=================================
  public static float ScreenXToOrthoCamX(float screenX)
  {
    // Maps a screen x so that the screen centre is 0.5 and one screen height spans 1 unit. For
    // example, on a 1024x768 screen the right edge, 1024, maps to 0.5 + 0.5 × 1.333 ≈ 1.167.
    return 0.5f + ((screenX / (float)Screen.width) - 0.5f) * ((float)Screen.width/(float)Screen.height);
  }

  //=================================
  public static string HoursToString(float time)
  {
    string timeString = null;
    // time is in minutes: 135 gives 2 hours. Zero hours returns null.
    int hours = (int)time/60;
    if (hours != 0f)
      timeString = hours.ToString() + GameText.GetString(GameText.ID.HoursInit);
    return timeString;
  }
  
  //=================================
  public static string MinutesToString(float time)
  {
    string timeString = null;
    // 135 gives 15. A whole number of hours leaves 0 minutes and returns null.
    int minutes = (int)time % 60;
    if (minutes != 0f)
      timeString = minutes.ToString() + GameText.GetString(GameText.ID.MinutesInit);
    return timeString;
  }
  
  //=================================
  public static string TimeToStringWithColons(float time, bool showSeconds = true)
  {
    // time is in minutes, with seconds as the fraction. For example, 125.5 gives 2 hours, 5
    // minutes and 30 seconds, shown as "2:05:30".
    int hours = (int)(time / 60);
    time -= hours * 60;
    int minutes = (int)time % 60;
    time -= minutes;
    int seconds = (int)(time * 60);

    // Under an hour, showSeconds is ignored and the form is minutes:seconds, so 5.5 gives "5:30".
    if(hours == 0)
    {
      // Is 0 hours
      if(minutes >= 10)
        return minutes.ToString("D2") + ":" + seconds.ToString("D2");
      else
        return minutes.ToString("D1") + ":" + seconds.ToString("D2");
    }
    else
    {
      // Is Greater than 0 hours
      if(hours >= 10)
      {
        // Is double digit hours
        if(showSeconds)
          return hours.ToString("D2") + ":" + minutes.ToString("D2") + ":" + seconds.ToString("D2");
        else
          return hours.ToString("D2") + ":" + minutes.ToString("D2");          
      }
      else
      {
        // Is single digit hours
        if(showSeconds)
          return hours.ToString("D1") + ":" + minutes.ToString("D2") + ":" + seconds.ToString("D2");
        else
          return hours.ToString("D1") + ":" + minutes.ToString("D2");
      }
    }
  }

  //=================================
  public static string TimeToString(float time, bool skipHoursIfZero)
  {
    string timeString = null;
    int hours = (int)time/60;
    // With skipHoursIfZero false, the hours part appears even when it is 0.
    if (hours != 0 || !skipHoursIfZero)
      timeString = hours.ToString() + GameText.GetString(GameText.ID.HoursInit);
    int minutes = (int)time % 60;
    // With skipping on, 0.5 gives "<1 " plus the minutes abbreviation and 60 gives only the hours
    // part. 75 gives the hours part, a space, then 15 with the minute suffix.
    if (minutes == 0 && timeString == null)
      timeString = "<1 "+ GameText.GetString(GameText.ID.MinutesAbbr);
    else if (minutes != 0)
    {
      if (timeString != null)
        timeString += " " + minutes.ToString() + GameText.GetString(GameText.ID.MinutesInit);
      else
        timeString = minutes.ToString() + GameText.GetString(GameText.ID.MinutesInit);
    }

    return timeString;
  }

  //==================================
  public class Counter
  {
    /// <summary>
    /// The Value setter, Increment and Decrement keep this within 0 to m_maxValue, but the
    /// constructor stores initVal unclamped.
    /// </summary>
    private float m_value;
    private float m_maxValue;

    public Counter(float initVal = 0.0f, float maxVal = 0.0f)
    {
      m_value = initVal;
      m_maxValue = maxVal;
    }
    public float Value
    {
      get { return m_value; }
      set
      {
        m_value = value;
        // With the default maximum of 0, any value set here becomes 0.
        m_value = Mathf.Clamp(m_value, 0.0f, m_maxValue);
      }
    }
    public float MaxValue
    {
      get { return m_maxValue; }
      set
      {
        m_maxValue = value;
        // Raising the maximum leaves the value unchanged; only a lower maximum pulls it down.
        if (m_value > m_maxValue)
          m_value = m_maxValue;
      }
    }
    public bool IsZero { get { return m_value == 0.0f; } }
    public bool IsNotZero { get { return !IsZero; } }
    public bool IsMaxValue { get { return m_value == m_maxValue; } }
    public bool IsNotMaxValue { get { return !IsMaxValue; } }
    public void SetToMax() { m_value = m_maxValue; }
    public void SetZero() { m_value = 0.0f; }
    public Counter Decrement(float val)
    {
      m_value -= val;
      if (m_value < 0.0f) m_value = 0.0f;
      // Returns this so calls can chain, as in counter.Decrement(1).Increment(2).
      return this;
    }
    public Counter Increment(float val)
    {
      m_value += val;
      if (m_value > m_maxValue) m_value = m_maxValue;
      return this;
    }

    // End Class : Counter
  }

  //======================================
  static public long UsedHeapSize { get { return Profiler.usedHeapSize; } }
  static public long TotalHeapSize { get { return 1000; } }
  static public void Debug_DumpAssets()
  {
    StringBuilder sb = new StringBuilder(1024);
    
    // Textures
    Texture2D[] textures = Resources.FindObjectsOfTypeAll( typeof( Texture2D ) ) as Texture2D[];
    sb.Append("Texture Count:" + textures.Length + "\n");
    int texCountScann = 0;
    for (int i = 0; i < textures.Length; ++i)
    {
      // Estimates bytes from pixel count and format. For example, a 512 × 512 RGBA32 texture is
      // 262,144 × 4 = 1,048,576 bytes. 4-bit PVRTC halves the pixel count, 2-bit PVRTC quarters
      // it, and unlisted formats count as 0.
      int size = textures[i].width * textures[i].height;
      int byteSize = 0;
      switch (textures[i].format)
      {
        case TextureFormat.RGBA32:
        case TextureFormat.ARGB32:
          byteSize = size * 4;
          break;
        case TextureFormat.RGB24:
          byteSize = size * 3;
          break;
        case TextureFormat.Alpha8:
          byteSize = size;
          break;
        case TextureFormat.PVRTC_RGB4:
        case TextureFormat.PVRTC_RGBA4:
          byteSize = size / 2;
          break;
        case TextureFormat.PVRTC_RGB2:
        case TextureFormat.PVRTC_RGBA2:
          byteSize = size / 4;
          break;
        case TextureFormat.ARGB4444:
          byteSize = size * 2;
          break;
      }
      // Running total of the estimated bytes, printed after the texture list.
      texCountScann += byteSize;
      sb.Append( i + ":" + textures[i].ToString() + " SizeBytes:" + byteSize + " W:" + textures[i].width + " H:" + textures[i].height + " F:" + textures[i].format.ToString() + " ID:" + textures[i].GetInstanceID() + "\n");
    }
    sb.Append("End Textures [" + texCountScann + "]\n\n");

    // Sounds
    AudioClip[] sounds = Resources.FindObjectsOfTypeAll(typeof(AudioClip)) as AudioClip[];
    sb.Append("AudioClip Count:" + sounds.Length + "\n");
    for (int i = 0; i < sounds.Length; ++i)
    {
      sb.Append(i + ":" + sounds[i].ToString() + " ID:" + sounds[i].GetInstanceID() + "\n");
    }
    sb.Append("End AudioClip\n\n");

    Debug.Log(sb.ToString());
  }


} // End class : Utils
