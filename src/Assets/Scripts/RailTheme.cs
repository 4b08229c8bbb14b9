/*
 * Data-only component holding one theme's tiles, ground texture and Param, and light settings.
 */
using UnityEngine;

public class RailTheme : MonoBehaviour 
{
	public GameObject[] Tiles;
	public Texture2D GroundTex;
	public Ground.Param GroundParam;
	public Color LightColor;
	public Vector3 LightRotation;

}
