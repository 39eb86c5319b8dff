/*
 * Shows a floating earnings label. Create spawns the prefab, positions and parents it, then Init
 * sets the lifetime and text. Update fades the label and drifts it upward until its life runs out,
 * then destroys it.
 */
using UnityEngine;

public class EarningsFadeOut : MonoBehaviour
{
	const float kPercentBeforeFade = 0.4f;
	
	Transform mTransform;
	float mTotalLife;
	float mRemainingLife;
	SpriteText mText;
	
	public static EarningsFadeOut Create(Vector3 pos, float lifeTime, string text, Transform parent = null)
	{
		EarningsFadeOut fader;
		GameObject earningsTextFader = Instantiate(UIHelper.instance.mSpritePrebs[(int)(UIHelper.SpritePrefab.EarningsFadeOut)]) as GameObject;
		earningsTextFader.transform.position = pos;
		earningsTextFader.transform.parent = parent;

		fader = earningsTextFader.GetComponent<EarningsFadeOut>();
		fader.Init(lifeTime, text);
		
		return fader;
	}
	
	void Awake()
	{
		mTransform = transform;
	}
	
	public void Init(float lifeTime, string text)
	{
		mTotalLife = lifeTime;
		mRemainingLife = lifeTime;
		mText = GetComponentInChildren<SpriteText>();
		mText.text = text;
	}
	
    void Update()
	{
		if (mRemainingLife > 0)
		{
			float percent = mRemainingLife / mTotalLife;
			Color color = mText.Color;
			// Alpha falls from 1.4 toward 0.4 as life runs out, so it stays at or above 1 for the
			// first 40% of life; with 60% of life left, alpha is exactly 1.0.
			color.a = kPercentBeforeFade + percent;
			mText.Color = color;
			
			mRemainingLife -= Time.deltaTime;

			// The label only rises, at 0.5 units per second, when it has no parent, so a parented
			// label stays where its parent puts it.
			if (mTransform.parent == null)
			{
				Vector3 position = mTransform.position;
				position.y += 0.5f * Time.deltaTime;
				mTransform.position = position;
			}
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
