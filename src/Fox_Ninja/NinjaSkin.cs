/*
 * Serializable per-skin data: meshes for the Ninja's parts, plus tuning numbers with their
 * defaults.
 */
using UnityEngine;

[System.Serializable]
public class NinjaSkin
{
	public LangPack.TYPE name_idx;
	public GameObject[] spec_items;
	public Mesh body;
	public Mesh arm;
	public Mesh armL;
	public Mesh foot;
	public float rot_step = 0.25f;
	public float jump_width = 1.5f;
	public float spd_step = 0.0004f;
	public int atk_point = 125;
}
