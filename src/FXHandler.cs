/*
 * Pools particle effects so that explosions, harvest effects and weapon effects reuse finished
 * instances instead of creating new ones. Each built-in effect has its own list: the first stopped
 * system is reused, otherwise a new one is created from the prefab under an "Effects" root object.
 * Weapon effects are pooled per prefab in a dictionary, and each entry can carry an auto-disable
 * countdown. Update runs that countdown only while the timerRunning flag is set, and the Get and
 * Stop methods set that flag.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Battlemass
{
	public class FXHandler : MonoBehaviour
	{
		public GameObject propExploFab;
		public GameObject specialExploFab;
		public GameObject harvestFab;
		public GameObject buildingExploFab;
		public GameObject unitExploFab;
		public Material blueExplosion;
		public Material redExplosion;
		private Transform parent;
		private bool timerRunning;
		private List<ParticleSystem> propExplosions = new List<ParticleSystem>();
		private List<ParticleSystem> specialExplosion = new List<ParticleSystem>();
		private List<ParticleSystem> harvest = new List<ParticleSystem>();
		private List<ParticleSystem> unitExplosions = new List<ParticleSystem>();
		private List<ParticleSystem> buildingExplosions = new List<ParticleSystem>();

		/// <summary>
		/// Pool entry for one weapon effect instance. A timer above zero counts down in Update, and
		/// the object is deactivated when the timer drops below zero.
		/// </summary>
		public class WeaponFXObject
		{
			public GameObject go;
			public ParticleSystem ps;
			public float timer;
		}
		//given a certain prefab, create and store handles to all copies of that prefab
		//later, we check for something inactive and reuse
		private Dictionary<GameObject, List<WeaponFXObject>> objects = new Dictionary<GameObject, List<WeaponFXObject>>();

		protected void Awake()
		{
			// Newly created copies of the built-in effects are placed under this object.
			GameObject go = new GameObject("Effects");
			parent = go.transform;
		}
		
		protected void Update()
		{
			// Clears the flag, then sets it again only if some timer is still positive, so the
			// loop stops once every countdown has finished. For example, a timer of 2 deactivates
			// its object after roughly 2 seconds of frames and is reset to 0.
			if(timerRunning)
			{
				timerRunning = false;
				foreach(var val in objects.Values)
				{
					for(int i=0; i<val.Count; i++)
					{
						if(val[i].timer > 0)
						{
							timerRunning = true;
							val[i].timer -= Time.deltaTime;
							if(val[i].timer < 0)
							{
								val[i].timer = 0;
								val[i].go.SetActive(false);
							}
						}
					}
				}
			}
		}

		public void StartUnitExplosion(Vector3 pos, bool isBlue)
		{
			ParticleSystem ps = null;
			for(int i=0; i<unitExplosions.Count; i++)
			{
				if(unitExplosions[i].isStopped)
				{
					ps = unitExplosions[i];
					// The reused system is turned off while it is moved, then turned on and
					// played.
					ps.gameObject.SetActive(false);
					break;
				}
			}
			if(ps == null)
			{
				GameObject go = (GameObject)GameObject.Instantiate(unitExploFab);
				go.SetActive(false);
				go.transform.parent = parent;
				ps = go.GetComponent<ParticleSystem>();
				unitExplosions.Add(ps);
			}
			// The same pooled instance can be either team colour, so the material is set on every
			// use.
			ps.renderer.material = isBlue ? blueExplosion : redExplosion;
			ps.transform.position = pos;
			ps.gameObject.SetActive(true);
			ps.Play();
		}

		public void StartBuildingExplosion(Vector3 pos, bool isBlue)
		{
			ParticleSystem ps = null;
			for(int i=0; i<buildingExplosions.Count; i++)
			{
				if(buildingExplosions[i].isStopped)
				{
					ps = buildingExplosions[i];
					ps.gameObject.SetActive(false);
					break;
				}
			}
			if(ps == null)
			{
				GameObject go = (GameObject)GameObject.Instantiate(buildingExploFab);
				go.SetActive(false);
				go.transform.parent = parent;
				ps = go.GetComponent<ParticleSystem>();
				buildingExplosions.Add(ps);
			}
			ps.renderer.material = isBlue ? blueExplosion : redExplosion;
			ps.transform.position = pos;
			ps.gameObject.SetActive(true);
			ps.Play();
		}

		public void StartPropExplosion(Vector3 pos)
		{
			// Raises prop and special explosions 0.3 units above the given point.
			pos.y += 0.3f;
			ParticleSystem ps = null;
			for(int i=0; i<propExplosions.Count; i++)
			{
				if(propExplosions[i].isStopped)
				{
					ps = propExplosions[i];
					ps.gameObject.SetActive(false);
					break;
				}
			}
			if(ps == null)
			{
				GameObject go = (GameObject)GameObject.Instantiate(propExploFab);
				go.SetActive(false);
				go.transform.parent = parent;
				ps = go.GetComponent<ParticleSystem>();
				propExplosions.Add(ps);
			}
			ps.transform.position = pos;
			ps.gameObject.SetActive(true);
			ps.Play();
		}

		public void StartSpecialExplosion(Vector3 pos)
		{
			pos.y += 0.3f;
			ParticleSystem ps = null;
			for(int i=0; i<specialExplosion.Count; i++)
			{
				if(specialExplosion[i].isStopped)
				{
					ps = specialExplosion[i];
					ps.gameObject.SetActive(false);
					break;
				}
			}
			if(ps == null)
			{
				GameObject go = (GameObject)GameObject.Instantiate(specialExploFab);
				go.SetActive(false);
				go.transform.parent = parent;
				ps = go.GetComponent<ParticleSystem>();
				specialExplosion.Add(ps);
			}
			ps.transform.position = pos;
			ps.gameObject.SetActive(true);
			ps.Play();
		}

		public void StartHarvestEffect(Vector3 pos)
		{
			ParticleSystem ps = null;
			for(int i=0; i<harvest.Count; i++)
			{
				if(harvest[i].isStopped)
				{
					ps = harvest[i];
					ps.gameObject.SetActive(false);
					break;
				}
			}
			if(ps == null)
			{
				GameObject go = (GameObject)GameObject.Instantiate(harvestFab);
				go.SetActive(false);
				go.transform.parent = parent;
				ps = go.GetComponent<ParticleSystem>();
				harvest.Add(ps);
			}
			ps.transform.position = pos;
			ps.gameObject.SetActive(true);
			ps.Play();
		}

		/// <summary>
		/// Reuses the first stopped system made from this prefab, otherwise creates one. The
		/// returned object is always inactive, so the caller must activate it. Any countdown starts
		/// right away, even before the object is activated.
		/// </summary>
		public ParticleSystem GetWeaponFXParticleSystem(GameObject fab, float autoDisable = 0)
		{
			//dictates we need to check and possibly disable an active fx
			if(autoDisable > 0)
			{
				timerRunning = true;
			}
			if(objects.ContainsKey(fab))
			{
				for(int i=0; i<objects[fab].Count; i++)
				{
					if(objects[fab][i].ps.isStopped)
					{
						objects[fab][i].timer = autoDisable;
						objects[fab][i].go.SetActive(false);
						return objects[fab][i].ps;
					}
				}
			}
			else
			{
				objects.Add(fab, new List<WeaponFXObject>());
			}
			GameObject go = (GameObject)GameObject.Instantiate(fab);
			go.SetActive(false);
			ParticleSystem ps = go.GetComponent<ParticleSystem>();
			objects[fab].Add(new WeaponFXObject() { go = go, ps = ps, timer = autoDisable});
			return ps;
		}

		public GameObject GetWeaponFXObject(GameObject fab, float autoDisable = 0)
		{
			//dictates we need to check and possibly disable an active fx
			if(autoDisable > 0)
			{
				timerRunning = true;
			}
			if(objects.ContainsKey(fab))
			{
				for(int i=0; i<objects[fab].Count; i++)
				{
					// This method checks whether the object is active, not whether its particles
					// have stopped, so an active object is never handed out twice, even if it has
					// no particle system.
					if(!objects[fab][i].go.activeSelf)
					{
						objects[fab][i].timer = autoDisable;
						objects[fab][i].go.SetActive(false);
						return objects[fab][i].go;
					}
				}
			}
			else
			{
				objects.Add(fab, new List<WeaponFXObject>());
			}
			GameObject go = (GameObject)GameObject.Instantiate(fab);
			go.SetActive(false);
			objects[fab].Add(new WeaponFXObject() { go = go, ps = go.GetComponent<ParticleSystem>(), timer = autoDisable});
			return go;
		}

		public void StopWeaponFX(ParticleSystem ps)
		{
			// Particles already emitted stay visible until the 1-second timer deactivates the
			// object. The GameObject overload waits only 0.1 seconds.
			ps.Stop();
			foreach(var val in objects.Values)
			{
				for(int i=0; i<val.Count; i++)
				{
					if(val[i].ps == ps)
					{
						timerRunning = true;
						val[i].timer = 1f;
						break;
					}
				}
			}
		}

		public void StopWeaponFX(GameObject go)
		{
			foreach(var val in objects.Values)
			{
				for(int i=0; i<val.Count; i++)
				{
					if(val[i].go == go)
					{
						timerRunning = true;
						val[i].timer = .1f;
						break;
					}
				}
			}
		}
	}
}
