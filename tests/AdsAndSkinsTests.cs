using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

/// <summary>J25 ads and J26 skins.</summary>
public class AdsAndSkinsTests : SceneTest
{
    [Fact]
    public void AnAdShowsAtMostOncePerMinuteAndStopsTimeWhileItShows()
    {
        StartArrival();
        Assert.False(AdManager.instance.inAd);
        var results = new List<ShowResult>();
        AdManager.instance.OnAdEnd += results.Add;
        Advertisement.result = ShowResult.Skipped;
        Seconds(61f);

        Game.RestartImmediately();
        Assert.True(AdManager.instance.inAd);
        Assert.Equal(0f, Time.timeScale);
        float stopped = Time.time;
        Frames(2);
        Assert.Equal(stopped, Time.time);

        Frames(2);
        Assert.False(AdManager.instance.inAd);
        Assert.Equal(new[] { ShowResult.Skipped }, results);

        Time.timeScale = 1f;
        Game.RestartImmediately();
        Frames(5);
        Assert.Single(results);
    }

    /// <summary>Ends as many ads with the given result as asked; counts the offers and gathers the skins offered.</summary>
    static int Offers(ShowResult result, int ads, List<SkinManager.Skin> offered)
    {
        int count = 0;
        for (int i = 0; i < ads; i++)
        {
            Time.timeScale = 0f;
            AdManager.instance.OnAdEnd(result);
            if (Time.timeScale == 0f)
            {
                count++;
                offered.Add((SkinManager.Skin)Scene.Get(SkinManager.instance, "skinObtained"));
                Object.FindObjectOfType<EquipPanel>().gameObject.SetActive(false);
            }
        }
        return count;
    }

    [Fact]
    public void ASkinIsOfferedAfterHalfTheWatchedAdsAndFewerSkippedOnesNeverSunglassesNorTheWornColour()
    {
        PlayerPrefs.SetInt("Equipped Red goof paint", 1);
        StartArrival();
        Random.InitState(26);
        var offered = new List<SkinManager.Skin>();

        int watched = Offers(ShowResult.Finished, 400, offered);
        int skipped = Offers(ShowResult.Skipped, 400, offered);

        Assert.InRange(watched, 160, 240);
        Assert.InRange(skipped, 36, 84);
        Assert.DoesNotContain(SkinManager.Skin.Sunglasses, offered);
        Assert.DoesNotContain(SkinManager.Skin.Color_Red, offered);
        Assert.Contains(SkinManager.Skin.Mustache, offered);
    }

    static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;

    [Fact]
    public void ThePopupShowsTheSkinNewOrAlreadyWorn()
    {
        EquipPanel.ShowEquipPopup(SkinManager.Skin.Mustache, out EquipPanel panel);
        Assert.EndsWith("wear\n\nA mustache", panel.GetComponentInChildren<Text>().text);
        Assert.Same(Resources.Load<GameInfo_SO>("GameInfo_SO").sprite_mustache, GameObject.Find("Skin Image").GetComponent<Image>().sprite);
        Assert.Equal(1, PlayerPrefs.GetInt("Obtained A mustache"));
        Assert.Equal("Equip", Text("EquipText"));
        Assert.Equal("No thanks", Text("NoEquipText"));
        Object.Destroy(panel.gameObject);
        Frames(1);

        PlayerPrefs.SetInt("Equipped A clown nose", 1);
        EquipPanel.ShowEquipPopup(SkinManager.Skin.ClownNose, out panel);
        Assert.StartsWith("You received a clown nose", panel.GetComponentInChildren<Text>().text);
        Assert.Equal("Yes!", Text("EquipText"));
        Assert.Equal("Take it off us!", Text("NoEquipText"));
    }

    [Theory]
    [InlineData(true, 1)]
    [InlineData(false, 0)]
    public void EquipOrDeclineStoresTheChoiceAndSetsTimeGoing(bool equip, int stored)
    {
        StartArrival();
        Random.InitState(3);
        var offered = new List<SkinManager.Skin>();
        while (offered.Count == 0)
        {
            Time.timeScale = 0f;
            AdManager.instance.OnAdEnd(ShowResult.Finished);
            if (Time.timeScale == 0f) offered.Add((SkinManager.Skin)Scene.Get(SkinManager.instance, "skinObtained"));
        }
        EquipPanel panel = Object.FindObjectOfType<EquipPanel>();

        panel.ClickEquipButton(equip);

        Assert.Equal(stored, PlayerPrefs.GetInt("Equipped " + SkinManager.GetNameFromSkin(offered[0]), -1));
        Assert.Equal(1f, Time.timeScale);
        Assert.False(panel.gameObject.activeInHierarchy);
    }

    [Fact]
    public void EquippedSkinsArePutOnAtLevelStartOneColourAtATime()
    {
        PlayerPrefs.SetInt("Equipped Sunglasses", 1);
        PlayerPrefs.SetInt("Equipped Red goof paint", 1);
        StartArrival();

        Transform wobbly = Game.player.transform.Find("WobblyCube");
        Assert.Equal("sunglasses(Clone)", wobbly.Find("sunglasses placeholder").GetChild(0).name);
        Assert.Same(Resources.Load<Material>("RedMat"), wobbly.GetComponent<Renderer>().material);

        SkinManager.instance.EquipSkin(SkinManager.Skin.Color_Blue);

        Assert.Same(Resources.Load<Material>("BlueMat"), wobbly.GetComponent<Renderer>().material);
        Assert.Equal(0, PlayerPrefs.GetInt("Equipped Red goof paint"));
        Assert.Equal(1, PlayerPrefs.GetInt("Equipped Blue goof paint"));
    }
}
