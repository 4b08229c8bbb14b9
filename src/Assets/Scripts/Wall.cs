/*
 * Controls one rail tile. OnCreate numbers the tile from the static Count, records its direction
 * and spawns its coin, bonfire or Ashigaru. OnTileEnter launches shuriken when the ninja arrives.
 * FixedUpdate drops an empty tile's model ahead of the ninja and sinks tiles marked by SetDestroy
 * once the ninja is two tiles past them. The timing compares the tile's distance and seq with
 * Ninja's static distance and current wall sequence.
 */
using UnityEngine;

public class Wall : MonoBehaviour 
{
	/// <summary>
	/// Shared counter; each OnCreate takes the next value as seq, so seq orders tiles by creation.
	/// </summary>
	public static ulong Count = 0;
	public enum TYPE
	{
		NORMAL,
		EMPTY,
		BONFIRE,
		SHURIKEN,
		CHARM,
		DAISHURIKEN,
		ASHIGARU,
		ASHIGARU_SPEAR,
		END
	}

	public GameObject PrefabCoin;
	public GameObject PrefabBonfire;
	public GameObject PrefabShuriken;
	public GameObject PrefabAshigaru;
	public GameObject PrefabAshigaruSpear;
	public GameObject PrefabIconJump;

	public Sprite JumpDir2;

	public Wall.TYPE _type;
	public ulong seq;
	[HideInInspector] public bool is_right = true;
	[HideInInspector] public GameObject bestflag;

	private bool on_destroy;
	private bool on_falling;
	private float v_falling;
	private int distance;
	/// <summary>
	/// How many distance units ahead of the ninja an empty tile starts falling; a larger value
	/// means the tile falls earlier.
	/// </summary>
	private int empty_falling_offset = 5;

	private GameObject coin;
	
	private GameObject _model;
	private float _model_deg;
	private int _model_type;
	private ShurikenGen _shuriken_gen;
	[HideInInspector] public GameObject obstacle;

	private GameObject[] _Particles;
	private bool _ParticleEnable = true;

	/// <summary>
	/// Settings for a SHURIKEN tile: ratio scales the ninja's speed into the throw force, type is
	/// what GetShurikenType returns, and idx 1 spawns Preference's charm prefab instead of
	/// PrefabShuriken.
	/// </summary>
	public struct ShurikenGen
	{
		public float ratio;
		public int type;

		public int idx;

		public ShurikenGen(float _ratio, int _type, int _idx = 0)
		{
			ratio = _ratio;
			type =_type;
			idx = _idx;
		}
	}

	public struct CoinGen
	{
		public float pos;
		public int len;
	}

	public void OnCreate(TYPE wall_type, bool right, CoinGen _coin, object data = null)
	{
		seq = Count++;
		_type = wall_type;
		is_right = right;
		if(_coin.len > 0)
		{
			// The coin is made before the switch, so a CHARM tile still gets the default coin
			// height, because its type only changes later.
			CreateCoin(_coin.pos);
		}

		switch(_type)
		{
			case TYPE.EMPTY:
			empty_falling_offset = 5;
			int dist = Ninja._Distance;
			// Empty tiles start falling closer to the ninja as the run goes on: 5 below distance
			// 500, 4 below 1500, and 3 after that.
			if(dist < 500) empty_falling_offset = 5;
			else if(dist < 1500) empty_falling_offset = 4;
			else empty_falling_offset = 3;

			break;
			case TYPE.BONFIRE: CreateObstacle(); break;
			case TYPE.SHURIKEN:
			if(data != null)
			{
				// data is cast to a ShurikenGen here; without data the default is ratio 1, type 1,
				// idx 0.
				_shuriken_gen = (ShurikenGen)data;
			}
			else
			{
				_shuriken_gen = new ShurikenGen(1.0f, 1, 0);
			}

			break;
			case TYPE.CHARM: 
			// A CHARM is stored as a SHURIKEN with idx 1, so after OnCreate GetType does not
			// report CHARM.
			_shuriken_gen = new ShurikenGen(1.0f, 1, 1); 
			_type = TYPE.SHURIKEN;
			break;
			case TYPE.ASHIGARU:
			case TYPE.ASHIGARU_SPEAR:
			{
				GameObject prefab = _type == TYPE.ASHIGARU ? PrefabAshigaru : PrefabAshigaruSpear;
				GameObject prefab_ashigaru = Instantiate(prefab,transform.position, Quaternion.identity);
				Ashigaru ashigaru = prefab_ashigaru.GetComponent<Ashigaru>();
				Vector3 stand_pos = transform.position;
				stand_pos.y += 0.5f;
				// data is unboxed as an int that sets how far the Ashigaru walks: along right on
				// right-facing tiles, along forward otherwise.
				Vector3 target_pos = stand_pos + (right ? Vector3.right : Vector3.forward) * (int)data;
				float speed = 0.025f;
				ashigaru.OnCreate(stand_pos, target_pos, speed);

				obstacle = prefab_ashigaru;
				break;
			}
		}
	}

	public void SetEmpty()
	{
		_type = TYPE.EMPTY;
		// The offset of 10 makes this tile drop sooner than one created as EMPTY.
		empty_falling_offset = 10;
	}

	public void OnRelease()
	{
		if(Application.isEditor)
		{
			DestroyImmediate(this.gameObject);
		}
		else
		{
			Destroy(this.gameObject);
		}
	}

	public void SetDistance(int dist)
	{
		distance = dist;
	}

	public void SetDestroy(float delay = 0.75f)
	{
		StartCoroutine(SetFalling(delay));
	}

	public bool IsEmpty()
	{
		return _type == TYPE.EMPTY;
	}

	private System.Collections.IEnumerator SetFalling(float delay)
	{
		yield return new WaitForSeconds(delay);
		// on_destroy only starts the sinking in FixedUpdate; the tile is not destroyed here.
		on_destroy = true;
	}
	
	public void SetModel(GameObject model_prefab, float deg, int type)
	{
		GameObject model = Instantiate(model_prefab, Vector3.zero, Quaternion.identity);
		// Parenting with worldPositionStays false keeps the model at the tile's origin; its yaw is
		// then set to deg in world space.
		model.transform.SetParent(this.transform, false);
		model.transform.eulerAngles = new Vector3(0,deg,0);

		_model = model;
		_model_deg = deg;
		_model_type = type;
		// Searches the wall's whole hierarchy, inactive children included, in two passes: the
		// first counts the systems tagged EffectParticle and the second collects them.
		ParticleSystem[] _pt_sys = GetComponentsInChildren<ParticleSystem>(true);
		if(_pt_sys.Length > 0)
		{
			int count = 0;
			for(int i=0; i<_pt_sys.Length; i++)
			{
				if(_pt_sys[i].CompareTag("EffectParticle")) count ++;
			}

			if(count > 0 )
			{
				_Particles = new GameObject[count];
				int idx = 0;
				for(int i=0; i<_pt_sys.Length; i++)
				{
					if(_pt_sys[i].CompareTag("EffectParticle")) _Particles[idx++] = _pt_sys[i].gameObject;
				}
			}
		}
	}

	private void EnableParticleSystem(bool enable)
	{
		// With no tagged particles the flag stays unchanged, so FixedUpdate calls this again on
		// every step.
		if(_Particles == null) return;
		for(int i=0; i<_Particles.Length; i++)
		{
			_Particles[i].SetActive(enable);
		}
		_ParticleEnable = enable;
	}

	public TYPE GetType()
	{
		return _type;
	}

	public int GetShurikenType()
	{
		switch(_type)
		{
			case TYPE.SHURIKEN:		return _shuriken_gen.type;
			case TYPE.DAISHURIKEN:	return 1;
		}
		return 0;
	}

	public float GetForwardDist(Vector3 pos)
	{
		return Vector3.Dot(Vector3.forward, pos - transform.position);
	}

	public float GetRightDist(Vector3 pos)
	{
		return Vector3.Dot(Vector3.right, pos - transform.position);
	}

	public float GetDist(Vector3 pos)
	{
		// Measures along the axis the tile faces, so the value is positive once pos is past the
		// tile's center in that direction.
		return is_right ? GetRightDist(pos) : GetForwardDist(pos);
	}

	private void CreateCoin(float coin_pos)
	{
		Vector3 pos = transform.position;
		pos.y += 0.5f;
		switch(_type)
		{
			default:
				// The coin sits 0.75 above the tile, or 1.75 above it on empty and bonfire tiles.
				pos.y += 0.25f;
				break;
			case TYPE.EMPTY:
			case TYPE.BONFIRE:
				pos.y += 1.25f;
				break;
		}
		coin = Instantiate(PrefabCoin, pos, Quaternion.Euler(90.0f, 0.0f, 0.0f));
		coin.transform.SetParent(transform);
	}

	private void CreateObstacle()
	{
		Vector3 pos = transform.position;
		pos.y += 0.5f;
		GameObject bonfire = Instantiate(PrefabBonfire, pos, Quaternion.identity);
		bonfire.transform.SetParent(transform);
		obstacle = bonfire;
	}

	public void OnTileEnter()
	{
		// 접근했을 경우
		if(bestflag != null) {bestflag.SetActive(false);}
		switch(_type)
		{
			case TYPE.SHURIKEN:
			Vector3 normal = is_right ? Vector3.right : Vector3.forward;
			float speed = World._Instance._Ninja._Speed * _shuriken_gen.ratio;
			float dist = 2.0f;
			// At speed 0 a fixed force of 0.095 is used; otherwise the force is twice the speed.
			// For example, a ninja speed of 0.0475 with ratio 1 also gives 0.095.
			float force = speed == 0.00f ? 0.095f : speed * dist;
			// span is 2*(1+2)-1.5 = 4.5, so the shuriken appears 4.5 units ahead along the tile
			// axis, 0.75 up and in line with the ninja on the other axis; it is then pushed back
			// along -normal.
			float span = 2.0f * (1 + dist) - 1.5f;
			Vector3 pos = transform.position + (normal * span);
			pos.y += 0.5f;
			Transform tf_ninja = World._Instance._Ninja.transform;
			if(is_right)
			{
				pos.z = tf_ninja.position.z;
			}
			else
			{
				pos.x = tf_ninja.position.x;
			}
			pos.y += 0.25f;
			GameObject shuriken = Instantiate((_shuriken_gen.idx == 1) ? Preference._Instance._Charm : PrefabShuriken, pos, Quaternion.Euler(0,0,0));
			shuriken.GetComponent<Shuriken>().OnCreate(-force * normal, 5.0f);
			break;
			case TYPE.DAISHURIKEN:
			Vector3 normal_dai = is_right ? Vector3.right : Vector3.forward;
			float speed_dai = World._Instance._Ninja._Speed;
			Vector3 pos_dai = transform.position + (normal_dai * 4.00f) + (Vector3.up * 0.75f);
			// Spawns 4 units ahead and 0.75 up, with a force along the tile axis equal to the
			// ninja's speed minus Preference's dai-shuriken speed.
			Vector3 force_dai = normal_dai * (speed_dai - Preference._Instance._Daishuriken_Speed);
			GameObject dai_shuriken = Instantiate(Preference._Instance._DaiShuriken, pos_dai, Quaternion.identity);
			DaiShuriken dai_shuriken_comp = dai_shuriken.GetComponent<DaiShuriken>();
			dai_shuriken_comp.OnCreate(force_dai, 10f);
			dai_shuriken_comp._ReverseForce = Preference._Instance._Daishuriken_ReverseForce;
			break;
			default:
			break;
		}
	}

	void FixedUpdate()
	{
		// 파티클 시스템 토글
		if(_ParticleEnable != Preference._EnableParticle)
		{
			EnableParticleSystem(Preference._EnableParticle);
		}

		if(_type == TYPE.EMPTY)
		{
			if(!on_falling)
			{
				// Falling starts when the tile is within empty_falling_offset of the ninja, or at
				// once while the ninja is in BALLOON state. For example, a tile at distance 100
				// with offset 5 starts falling at ninja distance 95.
				int dist = distance - Ninja._Distance;
				Ninja ninja = World._Instance._Ninja;
				if(dist <= empty_falling_offset || ninja._State == Ninja.STATE.BALLOON)
				{
					on_falling = true;
					// The jump icon is added only below distance 2000. Model type 1 uses the
					// JumpDir2 sprite, with a fixed orientation chosen by whether _model_deg is 0.
					if(Ninja._Distance < 2000)
					{
						Vector3 icon_pos = transform.position;
						icon_pos.y += 0.5f;
						GameObject iconObj = Instantiate(PrefabIconJump, icon_pos, transform.rotation);
						if(_model_type == 1)
						{
							iconObj.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = JumpDir2;
							if(_model_deg == 0)
							{
								iconObj.transform.eulerAngles = new Vector3(0,-90,0);
							}
							else
							{
								iconObj.transform.eulerAngles = new Vector3(0,180,0);
								iconObj.transform.localScale = new Vector3(-1,1,1);
							}
						}
						else
						{
							iconObj.transform.eulerAngles = new Vector3(0,-_model_deg,0);
						}
						
						iconObj.transform.SetParent(this.transform);
					}
				}
			}
			else
			{
				// v_falling is shared with the whole-tile sink below. Each step adds -0.003125 so
				// the fall accelerates, and an empty tile that is also sinking gets two decrements
				// per step.
				v_falling -= 0.05f * 0.0625f;
				Vector3 model_pos = _model.transform.position;
				model_pos.y += v_falling;
				_model.transform.position = model_pos;
			}

		}

		if(!on_destroy) {return;}


		if(World._Instance._State == World.STATE.PLAY)
		{
			ulong crnt = Ninja.CrntWallSeq;
			// Checking crnt <= seq first avoids unsigned wraparound in crnt - seq. For example,
			// seq 10 sinks once CrntWallSeq reaches 12; outside PLAY the tile sinks without
			// waiting.
			if(crnt <= seq || crnt - seq < 2) return;
		}

		v_falling -= 0.05f * 0.0625f;
		Vector3 pos = transform.position;
		pos.y += v_falling;
		transform.position = pos;
		
		// Below y -2 all child renderers are hidden; the object is kept and keeps falling until
		// OnRelease.
		if(pos.y < -2.0f)
		{
			Renderer[] rndrs = GetComponentsInChildren<Renderer>();
			foreach(Renderer rndr in rndrs)
			{
				rndr.enabled = false;
			}
		}
	}
}
