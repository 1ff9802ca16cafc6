/*
 * Holds tuning values: a torque and two force values, a tap count, a popup setting, and an array
 * of difficulty entries, each with obstacle counts, a shape object, scale, rotation, height offset
 * and background colour, plus a list of indexes.
 */
using UnityEngine;

public class GamePlayData : ScriptableObject {
	public float Torque;
	public float XForce;
	public float YForce;
	public float TapsPerLevel;
	public int ShowRateUsPopup;
	public DifficultyData[] DifficultyArray;
	public int[] RandomDifficultyIndexes;
}

[System.Serializable]
public class DifficultyData {
	public int ObstacleGenerationPerTap;
	public int MaxObstaclesPerRow;
	public GameObject ObstacleShape;
	public Vector2 Scale;
	public Vector3 ObstacleRotation;
	public float HeightOffset;
	public Color BackgroundColour;
}
