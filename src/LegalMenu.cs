/*
 * Fills the about screen's scroll list with a build tag row and four localized legal text rows,
 * each cloned from a template item found in the menu prefab. Text sizes and line spacing are
 * adjusted for the device language before any row is created. The template is destroyed once all
 * rows exist.
 */
using UnityEngine;

public class LegalMenu : BaseMenu
{
    private float kTextSizeUsageAndCopyright = 0.038f;
    private float kTextSizeVersion = 0.045f;
    private float kTextSizeTitle = 0.06f;
    private float kTextLineSpaceMultiplier = 1f;
    private readonly Vector3 kLegalTextOffset = new Vector3(-0.31f, 0, -0.1f);
    public LegalMenu()
        : base(UIHelper.MenuPrefab.Credits)
    {
        switch (GetDeviceLanguageSet.getLanguage())
        {
            case GetDeviceLanguageSet.Language.TC:
            case GetDeviceLanguageSet.Language.SC:
            case GetDeviceLanguageSet.Language.JP:
                // For these languages every size shrinks to 70 percent, so 0.038 becomes 0.0266
                // and 0.06 becomes 0.042.
                kTextSizeUsageAndCopyright *= 0.7f;
                kTextSizeVersion *= 0.7f;
                kTextSizeTitle *= 0.7f;
                break;

            case GetDeviceLanguageSet.Language.DE:
                // Only the four legal rows apply this multiplier; the build tag row keeps the
                // template's line spacing.
                kTextLineSpaceMultiplier = 1.4f;
                break;
        }

        // Display game version, build #

        UIScrollList scrollList = mPrefabSprite.mGob.GetComponentInChildren<UIScrollList>();
        UIListItemContainer itemPrefab = mPrefabSprite.mGob.GetComponentInChildren<UIListItemContainer>();

        GameText.ID titleText = GameText.ID.SM_About;
        mPrefabSprite.SetText("Title", GameText.GetString(titleText));

        GameText.ID[] legalText = new GameText.ID[] { GameText.ID.Legal_Usage, GameText.ID.Legal_Copyright, GameText.ID.Legal_Version, GameText.ID.Legal_Title };

        // Create build_tag entry
        UIListItemContainer uglyHack = (UIListItemContainer)scrollList.CreateItem(itemPrefab.gameObject, 0);
        SpriteText buildtext = uglyHack.GetComponentInChildren<SpriteText>();
        if (buildtext != null)
        {
            buildtext.anchor = SpriteText.Anchor_Pos.Middle_Left;
            buildtext.alignment = SpriteText.Alignment_Type.Left;
            buildtext.transform.localPosition = kLegalTextOffset;
            buildtext.SetCharacterSize(kTextSizeUsageAndCopyright);       
            string buildType = Main.instance.build_tag;
            buildtext.Text = new Color(0, 0, 0) + buildType;
        }

        for (int i = 0; i < legalText.Length; i++)
        {
            uglyHack = (UIListItemContainer)scrollList.CreateItem(itemPrefab.gameObject, 0);

            SpriteText text = uglyHack.GetComponentInChildren<SpriteText>();

            if (text != null)
            {
                text.anchor = SpriteText.Anchor_Pos.Middle_Left;
                text.alignment = SpriteText.Alignment_Type.Left;
                text.transform.localPosition = kLegalTextOffset;
                text.lineSpacing *= kTextLineSpaceMultiplier;
                text.text = new Color(0, 0, 0) + GameText.GetString(legalText[i]);
                float textSize = kTextSizeUsageAndCopyright;
                // Indices 2 and 3 are Legal_Version and Legal_Title in legalText, so reordering
                // that array changes which row gets which size.
                if (i == 2)
                {
                    textSize = kTextSizeVersion;
                }
                else if (i == 3)
                {
                    // Set the title size if languages are changed.
                    textSize = kTextSizeTitle;
                }

                text.SetCharacterSize(textSize);
            }
        }

        // The template is removed only after every clone has been made from it.
        Object.Destroy(itemPrefab.gameObject);

        itemPrefab = null;
    }
}
