/*
 * Builds the popup offered when a skin is awarded and relays the player's equip choice.
 * ShowEquipPopup instantiates the EquipUI prefab from Resources, fills in its message, button
 * labels and skin image, and hands back the popup's EquipPanel so the caller can subscribe to
 * OnEquipButtonClicked; ClickEquipButton then raises that event with the choice.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class EquipPanel : MonoBehaviour 
{
    /// <summary>
    /// Receives the panel that was clicked and true to equip or false to decline.
    /// </summary>
    public System.Action<EquipPanel,bool> OnEquipButtonClicked;

    public EquipPanel()
    {
    }

    void Awake()
    {
    }

    void Start()
    {
    }

    public static void ShowEquipPopup(SkinManager.Skin skin, out EquipPanel panel)
    {
        panel = null;

        GameInfo_SO gameInfo = Resources.Load<GameInfo_SO>("GameInfo_SO");
        GameObject equipUI          = Resources.Load<GameObject>("EquipUI");

        GameObject equipInstance = Instantiate(equipUI);
        // Activated before the GameObject.Find lookups below, which only return active objects.
        equipInstance.SetActive(true);

        string tempString = string.Empty;
        Sprite skinImage = null;

        // A stored value of 1 under "Equipped " plus the skin name selects the already-equipped
        // wording and relabels both buttons; any other value records the skin as obtained instead.
        if (PlayerPrefs.GetInt("Equipped " + SkinManager.GetNameFromSkin(skin)) == 1)
        {
            tempString = "You received " + SkinManager.GetNameFromSkin(skin).ToLower() + " for your heroic deeds, but already have that item equipped.\n\nDo you still want the item equipped?";

            GameObject.Find("EquipText").GetComponent<Text>().text = "Yes!";
            GameObject.Find("NoEquipText").GetComponent<Text>().text = "Take it off us!";
        }
        else
        {
            tempString = "For your heroic deeds you have been presented with the opportunity to wear\n\n" + SkinManager.GetNameFromSkin(skin);
            PlayerPrefs.SetInt("Obtained " + SkinManager.GetNameFromSkin(skin), 1);
        }

        // Writes the message to the first Text component found under the popup.
        equipInstance.transform.GetComponentInChildren<Text>().text = tempString;

        //Extended in case we get more
        switch (skin)
        {
            case SkinManager.Skin.Sunglasses:
                skinImage = gameInfo.sprite_sunglasses;
                break;
            case SkinManager.Skin.Color_Yellow:
                skinImage = gameInfo.sprite_yellowColor;
                break;
            case SkinManager.Skin.Color_Red:
                skinImage = gameInfo.sprite_redColor;
                break;
            case SkinManager.Skin.Color_Green:
                skinImage = gameInfo.sprite_greenColor;
                break;
            case SkinManager.Skin.Color_Blue:
                skinImage = gameInfo.sprite_blueColor;
                break;
            case SkinManager.Skin.ClownNose:
                skinImage = gameInfo.sprite_clownNose;
                break;
            case SkinManager.Skin.Mustache:
                skinImage = gameInfo.sprite_mustache;
                break;
        }

        // Skins without a case above leave this sprite null.
        GameObject.Find("Skin Image").GetComponent<Image>().sprite = skinImage;
        panel = equipInstance.GetComponent<EquipPanel>();
    }

    public void ClickEquipButton(bool equip)
    {        
        // Does nothing when no handler is subscribed.
        if (OnEquipButtonClicked != null)
        {
            OnEquipButtonClicked(this, equip);
        }
    }

    void Update()
    {
    }
}
