/*
 * Gives the player's WobblyCube child one of four colour materials. The materials are loaded from
 * Resources in Awake, along with the cube lookup, so Game.player must exist by then. SetColor maps
 * a colour skin to its material. The static helpers pick a random colour skin and use SkinManager
 * to unequip every colour skin except one.
 */
using UnityEngine;

public class ColorChanger : MonoBehaviour
{
	public static ColorChanger instance;

	public enum AvailableColor { Yellow, Red, Green, Blue, Num_Colors };


	GameObject wobblyCube;

	Material yellowMat;
	Material redMat;
	Material greenMat;
	Material blueMat;

	void Awake()
	{
		instance = this;
		yellowMat = Resources.Load<Material>("YellowMat");
		redMat = Resources.Load<Material>("RedMat");
		greenMat = Resources.Load<Material>("GreenMat");
		blueMat = Resources.Load<Material>("BlueMat");
		wobblyCube = Game.player.transform.Find("WobblyCube").gameObject;

	}

	// Use this for initialization
	void Start()
	{

	}

	/// <summary>
	/// Random.Range with ints excludes the maximum, so this returns the four colour skins only;
	/// Sunglasses (0) is skipped.
	/// </summary>
	public static SkinManager.Skin GetRandomColor()
	{
		// 0 is skip
		int randomInt = Random.Range((int)SkinManager.Skin.Color_Yellow, (int)SkinManager.Skin.Color_Blue + 1);
		SkinManager.Skin color = (SkinManager.Skin)randomInt;

		return color;
	}

	public static void UnequipAllOtherColorsThan(SkinManager.Skin color)
	{
		// Assumes the four colour skins run from Color_Yellow to Color_Blue.
		for(int i = (int)SkinManager.Skin.Color_Yellow; i <= (int)SkinManager.Skin.Color_Blue; i++)
		{
			// Every skin value in the range except color itself is passed to EquipSkin with false,
			// true, so only the chosen colour is left untouched.
			if (i != (int)color)
			{
				SkinManager.instance.EquipSkin((SkinManager.Skin)i, false, true);
				print("Unequipping " + (SkinManager.Skin)i);
			}
		}
	}

	public void SetColor(SkinManager.Skin color)
	{
		// Skins outside the four colour cases leave the current material unchanged.
		switch (color)
		{
			case SkinManager.Skin.Color_Yellow:
				wobblyCube.GetComponent<Renderer>().material = yellowMat;
				break;
			case SkinManager.Skin.Color_Red:
				wobblyCube.GetComponent<Renderer>().material = redMat;
				break;
			case SkinManager.Skin.Color_Green:
				wobblyCube.GetComponent<Renderer>().material = greenMat;
				break;
			case SkinManager.Skin.Color_Blue:
				wobblyCube.GetComponent<Renderer>().material = blueMat;
				break;
		}

	}
}
