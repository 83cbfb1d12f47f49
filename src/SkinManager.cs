/*
 * Persists cosmetic skins in `PlayerPrefs` under "Equipped " or "Obtained " plus the skin's
 * display name. Equipped skins are spawned on the player: props are parented to placeholders, and
 * colours are applied through an added `ColorChanger`. After an ad ends, a chance roll may offer a
 * random skin through an equip popup. Every path then respawns the equipped skins and sets the
 * time scale to 1. If an ad is running at Start, spawning waits for that ad to end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Advertisements;

public class SkinManager : MonoBehaviour {

    public static SkinManager instance;

    [SerializeField] GameObject prop_sunglasses;
    [SerializeField] Transform sunglassesPlaceholder;

    [SerializeField] GameObject prop_clownNose;
    [SerializeField] Transform clownNosePlaceholder;

    [SerializeField] GameObject prop_mustache;
    [SerializeField] Transform mustachePlaceholder;

    [SerializeField] GameObject prop_headband;
    [SerializeField] Transform headbandPlaceholder;

    [SerializeField] GameObject colorChanger;

    bool quitting;                      //"ApplicationIsQuitting", see function below

    public enum Skin {
        Sunglasses,
        Color_Yellow,
        Color_Red,
        Color_Green,
        Color_Blue,
        ClownNose,
        Mustache,

        /// <summary>
        /// `Num_Skins` is the count of real skins. It also serves as the "no skin" value.
        /// </summary>
        Num_Skins
    }

    /// <summary>
    /// Holds the skin offered by the current popup until the equip button is clicked.
    /// </summary>
    Skin skinObtained = Skin.Num_Skins;

    void Awake() {
        instance = this;
    }

    void Start() {

        // This subscription is undone in `OnDestroy`, except while the application quits.
        AdManager.instance.OnAdEnd += ShowItemPopupMaybe;

        if (!AdManager.instance.inAd) {
            InitiateSkinEquipment();
        }
    }

    void OnApplicationQuit() {
        //The game object will be destroyed when quitting the game, which
        //will explode if we're trying to remove a delegate from a singleton
        quitting = true;
    }

    void InitiateSkinEquipment() {

        // Walks every skin in enum order and spawns each one that is stored as equipped.
        for (int i = 0; i < (int)Skin.Num_Skins; i++) {

            if (HasEquippedSkin((Skin)i)) {
                InstantiateSkin((Skin)i);
            }

        }
    }


    void OnDestroy() {

        if (!quitting) {
            AdManager.instance.OnAdEnd -= ShowItemPopupMaybe;
        }

    }

    /// <summary>
    /// `Random.Range(0, 100)` gives 0 to 99. A finished ad shows the popup on 0 to 49, a 50%
    /// chance. A skipped ad shows it only on 0 to 14, a 15% chance.
    /// </summary>
    void ShowItemPopupMaybe(ShowResult showResult) {

        int chanceToShowItem = 50;

        if (showResult == ShowResult.Skipped) {
            chanceToShowItem = 15;
        }

        int rand = Random.Range(0, 100);

        if (rand < chanceToShowItem) {
            StartCoroutine(ShowItemPopupRoutine());
        } else {
            InitiateSkinEquipment();
            Time.timeScale = 1f;
        }

    }

    IEnumerator ShowItemPopupRoutine() {

        // Sunglasses are excluded from the offer. A colour offer is rerolled through
        // `ColorChanger.GetRandomColor` until it is a colour not already equipped.
        skinObtained = GetRandomSkin(Skin.Sunglasses);
        if (SkinIsColor(skinObtained)) {
            while (HasEquippedSkin(skinObtained)) {
                skinObtained = ColorChanger.GetRandomColor();
            }
        }

        EquipPanel.ShowEquipPopup(skinObtained, out EquipPanel panel);
        // The handler is attached to the panel returned through `out` by `ShowEquipPopup`.
        panel.OnEquipButtonClicked += OnEquipButtonClicked;



        yield return null;
    }


    void OnEquipButtonClicked(EquipPanel panel, bool clickedEquip) {
        panel.gameObject.SetActive(false);

        if (clickedEquip) {
            // Both choices only write the prefs, without instantiating. Declining stores 0 for the
            // skin. `InitiateSkinEquipment` below then spawns whatever is stored as equipped.
            instance.EquipSkin(skinObtained, false);
        } else {
            instance.EquipSkin(skinObtained, false, true);
        }


        InitiateSkinEquipment();

        Time.timeScale = 1f;
    }

    /// <summary>
    /// These strings also form the `PlayerPrefs` keys, so changing one makes stored state for that
    /// skin unreadable. Values outside the list map to "Invalid".
    /// </summary>
    public static string GetNameFromSkin(Skin skin) {
        switch (skin) {
            case Skin.Sunglasses: return "Sunglasses";

            case Skin.Color_Yellow: return "Yellow goof paint";
            case Skin.Color_Red: return "Red goof paint";
            case Skin.Color_Green: return "Green goof paint";
            case Skin.Color_Blue: return "Blue goof paint";

            case Skin.ClownNose: return "A clown nose";
            case Skin.Mustache: return "A mustache";
        }

        return "Invalid";
    }

    public static bool HasEquippedSkin(Skin skin) {
        
        // `PlayerPrefs.GetInt` returns 0 for a missing key, so a skin never saved counts as not
        // equipped.
        if (PlayerPrefs.GetInt("Equipped " + GetNameFromSkin(skin)) == 1) {
            return true;
        }

        return false;
    }


    public static Skin GetRandomSkin(params Skin[] exceptions) {
        Skin skin = Skin.Num_Skins;
        while (skin == Skin.Num_Skins) {
            // The integer `Random.Range` excludes its maximum, so `Num_Skins` is never drawn. The
            // loop repeats only when the draw matches an exception.
            skin = (Skin)Random.Range(0, (int)Skin.Num_Skins);

            for (int i = 0; i < exceptions.Length; i++) {
                if (skin == exceptions[i]) {
                    skin = Skin.Num_Skins;
                }
            }
        }

        return skin;
    }

    public void EquipSkin(Skin skin, bool instantiate = true, bool dequip = false) {

        // Colours are exclusive, so equipping one first unequips the others. Dequipping skips this
        // step.
        if (SkinIsColor(skin) && !dequip) {
            ColorChanger.UnequipAllOtherColorsThan(skin);
        }

        PlayerPrefs.SetInt("Equipped " + GetNameFromSkin(skin), dequip ? 0 : 1);
        if (instantiate) {
            InstantiateSkin(skin);
        }
    }

    public static void RemoveSkin(Skin skin) {
        PlayerPrefs.SetInt("Obtained " + GetNameFromSkin(skin), 0);
        PlayerPrefs.SetInt("Equipped " + GetNameFromSkin(skin), 0);
    }

    /// <summary>
    /// Each colour call adds another `ColorChanger` component. Sunglasses, clown nose and mustache
    /// are spawned as props. Any other skin produces nothing.
    /// </summary>
    void InstantiateSkin(Skin skin) {

        GameObject obj = null;

        if (SkinIsColor(skin)) {
            ColorChanger cc = gameObject.AddComponent<ColorChanger>();
            cc.SetColor(skin);

            return;
        }

        switch (skin) {
            case Skin.Sunglasses:
                obj = Instantiate(prop_sunglasses, sunglassesPlaceholder);
                break;

            case Skin.ClownNose:
                obj = Instantiate(prop_clownNose, clownNosePlaceholder);
                break;

            case Skin.Mustache:
                obj = Instantiate(prop_mustache, mustachePlaceholder);
                break;
        }

        if (obj != null) {
            // Local position and rotation are reset so the prop sits exactly on its placeholder.
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
        }
    }

    public static bool SkinIsColor(Skin skin) {
        // Relies on the enum order: the four colours run from Color_Yellow to Color_Blue.
        if (skin >= Skin.Color_Yellow && skin <= Skin.Color_Blue) {
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Clears both the obtained and equipped flags of every equipped skin, then marks yellow as
    /// equipped without instantiating anything.
    /// </summary>
    public static void RemoveAllSkinsProps() {
        for(int i = 0; i < (int)Skin.Num_Skins; i++) {
            if (HasEquippedSkin((Skin)i)) {
                RemoveSkin((Skin)i);
            }
        }

        PlayerPrefs.SetInt("Equipped " + GetNameFromSkin(Skin.Color_Yellow), 1);
    }

    /// <summary>
    /// Same as the other overload, but it also lists the skins it cleared in enum order. Yellow is
    /// set back to equipped afterwards without being listed.
    /// </summary>
    public static void RemoveAllSkinsProps(out List<Skin> removedSkins) {

        removedSkins = new List<Skin>();

        for (int i = 0; i < (int)Skin.Num_Skins; i++) {
            if (HasEquippedSkin((Skin)i)) {
                removedSkins.Add((Skin)i);
                RemoveSkin((Skin)i);
            }
        }

        PlayerPrefs.SetInt("Equipped " + GetNameFromSkin(Skin.Color_Yellow), 1);
    }
}
