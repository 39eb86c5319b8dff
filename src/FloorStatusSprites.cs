/// <summary>
/// Creates and drives a floor's on-screen labels: a number text, a name text and, for residential
/// floors and the Luxury Suite special floor, a resident counter. The constructor projects world
/// positions through the main camera to place the texts. It takes horizontal screen coordinates
/// through Utils.ScreenXToOrthoCamX and vertical ones as a fraction of screen height, relative to
/// the flag. Update must run each frame with the label's y position, and it animates residents into
/// the counter one icon at a time. Delete destroys the created objects.
/// </summary>
public class FloorStatusSprites
{
	public FloorStatusSprites(Floor floor, UnityEngine.Transform flagTran, UnityEngine.Transform signParentTran)
	{
		// The type only decides whether a resident counter is made; Product and Num behave alike
		// here.
		Type type = Type.Num;
		Floor.FloorType getFloorType = floor.GetFloorType;
		if (getFloorType < Floor.FloorType.Residential)
		{
			type = Type.Product;
		}
		else if (getFloorType == Floor.FloorType.Special)
		{
			SpecialFloor.SpecialFloorType index = (SpecialFloor.SpecialFloorType)floor.GetFloorDetails().mIndex;
			if (index == SpecialFloor.SpecialFloorType.LuxurySuite)
			{
				type = Type.Residential;
			}
			else
			{
				type = Type.Num;
			}
		}
		else if (getFloorType == Floor.FloorType.Residential)
		{
			type = Type.Residential;
		}
		else
		{
			type = Type.Num;
		}
		mSpriteGob = UnityEngine.Object.Instantiate(UIHelper.instance[UIHelper.SpritePrefab.FloorText]) as UnityEngine.GameObject;
		mSpriteText = mSpriteGob.GetComponentsInChildren<SpriteText>();
		mSpriteTextTransform = mSpriteText[0].transform;
		mSpriteText[0].staticText = false;
		mSpriteText[0].Text = floor.GetFloorNumber.ToString();
		mSpriteText[0].Hide(true);
		// Construction floors leave the name text as the prefab has it.
		if (getFloorType != Floor.FloorType.Construction)
		{
			mSpriteText[1].color = floor.FloorTextColor;
			mSpriteText[1].Text = floor.GetFloorName;
			mSpriteText[1].maxWidth *= MenuManager.instance.MenuScale;
			Utils.ScaleSpriteText(mSpriteText[1]);
			mSpriteText[1].Hide(true);
		}
		UnityEngine.Vector3 position = flagTran.position;
		// The flag is projected at camera height so that only its screen x is used. Its y, as a
		// fraction of screen height, is the base for the offsets below.
		position.y = UIHelper.instance.mMainCamera.transform.position.y;
		UnityEngine.Vector3 position2 = UIHelper.instance.mMainCamera.WorldToScreenPoint(position);
		position2.x = Utils.ScreenXToOrthoCamX(position2.x);
		position2.y /= UnityEngine.Screen.height;
		UnityEngine.Vector3 position3 = mSpriteTextTransform.position;
		position3.x = position2.x;
		mSpriteTextTransform.position = position3;
		UnityEngine.Vector3 vector = UnityEngine.Vector3.zero;
		UnityEngine.Transform[] componentsInChildren = signParentTran.GetComponentsInChildren<UnityEngine.Transform>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			// Uses the first child whose name contains the sign name, and places the name text
			// relative to the label root. If no sign is found, the name text keeps its prefab
			// position, and vector stays zero for the resident counter below.
			if (componentsInChildren[i].name.Contains("floor_name_sign"))
			{
				vector = componentsInChildren[i].position;
				vector.y = vector.y - flagTran.position.y + UIHelper.instance.mMainCamera.transform.position.y;
				if (componentsInChildren[i].name == "PH_floor_name_sign")
				{
					vector.y -= 0.15f;
				}
				else
				{
					vector.x -= 0.1f;
				}
				UnityEngine.Vector3 vec = UIHelper.instance.mMainCamera.WorldToScreenPoint(vector);
				vec.x = Utils.ScreenXToOrthoCamX(vec.x) - position2.x;
				vec.y = vec.y / (float)UnityEngine.Screen.height - position2.y;
				position3 = mSpriteText[1].transform.localPosition;
				position3.x = vec.x;
				position3.y = vec.y;
				mSpriteText[1].transform.localPosition = position3;
				break;
			}
		}
		if (type == Type.Residential)
		{
			UnityEngine.GameObject gameObject = UnityEngine.Object.Instantiate(UIHelper.instance[UIHelper.SpritePrefab.Residents]) as UnityEngine.GameObject;
			mResidentCounter = gameObject.GetComponentInChildren<PackedSprite>();
			mResidentCounter.transform.parent = mSpriteGob.transform;
			// The counter sits at the sign's x and 0.5 above the floor's offset from the flag,
			// with the same shift to camera height.
			UnityEngine.Vector3 vector2 = new UnityEngine.Vector3(vector.x, UIHelper.instance.mMainCamera.transform.position.y + floor.transform.position.y - flagTran.position.y + 0.5f, position.z);
			UnityEngine.Vector3 vec2 = UIHelper.instance.mMainCamera.WorldToScreenPoint(vector2);
			vec2.x = Utils.ScreenXToOrthoCamX(vec2.x) - position2.x;
			vec2.y = vec2.y / (float)UnityEngine.Screen.height - position2.y;
			position3 = mResidentCounter.transform.localPosition;
			position3.x = vec2.x;
			position3.y = vec2.y;
			mResidentCounter.transform.localPosition = position3;
			mScaleTimer = new Utils.Counter[1];
			mScaleTimer[0] = new Utils.Counter(0.2f, 0.2f);
			mResidentCounter.PlayAnim(0);
			SetNumResidents(floor.NumCitizens(), true);
		}
	}

	public void SetNumResidents(int num, bool instant = false)
	{
		mNumCitTarget = num;
		// Instant jumps straight to the frame and drops any icon still animating. Otherwise only
		// the target changes, and Update steps toward it.
		if (instant && mResidentCounter != null)
		{
			mResidentCounter.SetCurFrame(num);
			mScaleTimer[0].SetZero();
			mNumCitizens = num;
			if (mResidentSprite != null)
			{
				UnityEngine.Object.Destroy(mResidentSprite.gameObject);
				mResidentSprite = null;
			}
		}
	}

	public void Update(float yPos)
	{
		UnityEngine.Vector3 position = mSpriteTextTransform.position;
		position.y = yPos;
		mSpriteTextTransform.position = position;
		if (mResidentCounter != null)
		{
			// While the timer runs, the flying icon shrinks from 3 to 0.5. Scale is 0.5 plus
			// Value/MaxValue times 2.5, so half the timer gives 1.75. When the timer reaches zero,
			// one resident is added to the counter frame.
			if (mScaleTimer[0].IsNotZero)
			{
				mScaleTimer[0].Decrement(UnityEngine.Time.deltaTime);
				if (mScaleTimer[0].IsZero)
				{
					mNumCitizens++;
					mResidentCounter.SetCurFrame(mNumCitizens);
					UnityEngine.Object.Destroy(mResidentSprite.gameObject);
					mResidentSprite = null;
					return;
				}
				float num = mScaleTimer[0].Value / mScaleTimer[0].MaxValue * 2.5f;
				mResidentSprite.transform.localScale = new UnityEngine.Vector3(0.5f + num, 0.5f + num, 0.5f + num);
			}
			else if (mNumCitizens < mNumCitTarget)
			{
				mScaleTimer[0].SetToMax();
				mResidentSprite = SpriteAtlasManager.CreateSimpleSprite(UnityEngine.Vector3.zero, SpriteAtlasManager.Atlas.Main, 226);
				UnityEngine.Transform transform = mResidentSprite.transform;
				transform.parent = mSpriteGob.transform;
				UnityEngine.Vector3 localPosition = mResidentCounter.transform.localPosition;
				localPosition.x += -0.047f + (float)mNumCitizens * 0.0235f;
				localPosition.z -= 0.01f;
				transform.localPosition = localPosition;
				transform.localScale = new UnityEngine.Vector3(3f, 3f, 3f);
				AudioManager.PlayThemeEvent("SFXTheme_UI", "ResidentIconFill", false);
			}
			else if (mNumCitizens > mNumCitTarget)
			{
				mResidentCounter.SetCurFrame(mNumCitTarget);
				mNumCitizens = mNumCitTarget;
			}
		}
	}

	public void Delete()
	{
		UnityEngine.Object.Destroy(mSpriteGob.gameObject);
		if (mResidentSprite != null)
		{
			UnityEngine.Object.Destroy(mResidentSprite.gameObject);
		}
	}

	public bool Hide
	{
		set
		{
			mSpriteText[0].Hide(value);
			mSpriteText[1].Hide(value);
			if (mResidentCounter != null)
			{
				mResidentCounter.Hide(value);
				// On showing, any pending animation is skipped and the counter jumps to the
				// target.
				if (mNumCitTarget != mNumCitizens && !value)
				{
					SetNumResidents(mNumCitTarget, true);
				}
			}
		}
	}

	private const float kPowerSignTextYOffset = 0.15f;

	private const float kNormalSignTextXOffset = 0.1f;

	private const float kResIconYOffset = 0.5f;

	public UnityEngine.GameObject mSpriteGob;

	public SpriteText[] mSpriteText;

	private UnityEngine.Transform mSpriteTextTransform;

	private Utils.Counter[] mScaleTimer;

	private int mNumCitizens;

	private int mNumCitTarget;

	private PackedSprite mResidentCounter;

	private SimpleSprite mResidentSprite;

	public enum Type
	{
		Residential,
		Product,
		Num
	}
}
