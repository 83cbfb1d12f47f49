/*
 * Global switches and values kept in static fields; each flag starts false and each integer at
 * zero.
 */
using UnityEngine;

public class QuackTools {
	public static bool debug = false;
	public static bool fastSpawn = false;
	public static bool dontRespawn = false;
	public static bool victoryScreen = false;
	public static bool cheatScoreboard = false;
	public static int cheatSteps;
	public static int cheatBonus;
	public static int cheatScore;
}
