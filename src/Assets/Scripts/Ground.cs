/*
 * Scrolls a ground plane that follows the camera. Init sets the texture, the tiling and an
 * optional second overlay layer. Each Update moves the mesh under the camera and sets the texture
 * offsets from the camera position plus a growing flow amount, so the pattern tracks camera motion
 * while it drifts. _FlowOfst is the drift that both layers share.
 */
using UnityEngine;

public class Ground : MonoBehaviour 
{
	[System.Serializable]
	public struct Param
	{
		public float tiling;
		public float flow;
		public float yofst;
		public bool second_enable;
		public Vector2 second_flow;
		public float second_tiling;
		public float second_alpha;

		/// <summary>
		/// second_alpha is not a constructor argument and is always set to 0.25 here.
		/// </summary>
		public Param(float _tiling, float _flow, float _yofst, bool _scnd_enable, Vector2 _scnd_flow, float _scnd_tiling)
		{
			tiling = _tiling;
			flow = _flow;
			yofst = _yofst;
			second_flow = _scnd_flow;
			second_enable = _scnd_enable;
			second_tiling = _scnd_tiling;
			second_alpha = 0.25f;
		}
	}

	public Transform _Camera;
	
	public MeshRenderer _SecondMap;
	private MeshRenderer _Rndr;
	private Vector2 _UVUp;
	private Vector2 _UVRight;

	private float _FlowOfst;
	private Param _Param = new Param(0.5f, 0.01f, -1.75f, true, new Vector2(0.25f, 0.25f), 1f);

	void Awake()
	{
		_Rndr = GetComponent<MeshRenderer>();
		_UVUp = Globals.GetAngleVector2D(45);
		_UVRight = Globals.GetAngleVector2D(-45);
		_SecondMap.sortingOrder = -1;
	}
	
	public void Init(Texture2D tex, Param param)
	{
		// Writes go to sharedMaterial, so every renderer using that material changes too.
		GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_MainTex",tex);
		// The scale is 30 times tiling on both axes, so the default tiling of 0.5 gives 15
		// repeats.
		GetComponent<MeshRenderer>().sharedMaterial.SetTextureScale("_MainTex", new Vector2(30.0f * param.tiling, 30.0f * param.tiling));

		if(param.second_enable)
		{
			_SecondMap.gameObject.SetActive(true);
			_SecondMap.sharedMaterial.SetTexture("_MainTex",tex);
			_SecondMap.sharedMaterial.SetTextureScale("_MainTex", new Vector2(30.0f * param.second_tiling, 30.0f * param.second_tiling));
			_SecondMap.sharedMaterial.color = new Color(1,1,1,param.second_alpha);
		}
		else
		{
			_SecondMap.gameObject.SetActive(false);
		}

		_Param = param;
	}

	void Update()
	{
		Vector3 camera_pos = _Camera.position;
		transform.position = new Vector3(camera_pos.x, _Param.yofst, camera_pos.z);

		// The mesh still follows the camera while paused; only the texture offsets and the flow
		// stop advancing.
		if(World._Instance._Pause)
		{
			return;
		}

		Vector2 uvPos;
		// Projects camera x and z onto the two diagonal axes built in Awake and scales the result
		// by tiling.
		uvPos = ((camera_pos.x * _UVRight) + (camera_pos.z * _UVUp)) * _Param.tiling;
		uvPos.x += _FlowOfst;
		uvPos.y += _FlowOfst;
		_Rndr.sharedMaterial.SetTextureOffset("_MainTex",uvPos);

		if(_Param.second_enable)
		{
			uvPos = ((camera_pos.x * _UVRight) + (camera_pos.z * _UVUp)) * _Param.second_tiling;
			// The overlay drifts at second_flow times the main drift. With the defaults, after 100
			// frames _FlowOfst is 1.0, which shifts the main layer by 1.0 and the overlay by 0.25
			// on each axis.
			uvPos.x += _FlowOfst  * _Param.second_flow.x;
			uvPos.y += _FlowOfst  * _Param.second_flow.y;
			_SecondMap.sharedMaterial.SetTextureOffset("_MainTex",uvPos);
		}
		
		// Grows by flow once per unpaused frame, so the drift speed depends on the frame rate.
		_FlowOfst += _Param.flow;
	}
}
