/*
 * Pools GameObject instances per prefab. Instantiate reuses the most recently pooled inactive
 * instance or creates a new one tagged with LazyAssetItem and kept across scene loads. Destroy
 * deactivates a tagged instance and returns it to its prefab's list, while untagged objects are
 * destroyed outright. Delayed destroys are queued, and Update counts them down in scaled time
 * before calling the same Destroy. Release and ReleaseAll really destroy the idle instances held
 * in the lists.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dravetor.Patterns {

	public class LazyAssetPoolManager : UnitySingleton<LazyAssetPoolManager> {

		/// <summary>
		/// Maps each prefab to its idle, inactive instances; instances in use are in no list.
		/// </summary>
		private Dictionary<GameObject, List<GameObject>> assets;

		private Dictionary<GameObject, List<GameObject>> Assets {
			get {
				if(assets == null){
					assets = new Dictionary<GameObject, List<GameObject>>();
				}

				return assets;
			}
		}

		private int objCreated;
		private int objReused;

		/// <summary>
		/// Collects expired entries first and removes them afterwards, so the index loop never
		/// skips items. Destroy here is the pool's own overload.
		/// </summary>
		public void Update(){
			toRemove.Clear();
			for(int i =0; i < timedDestroys.Count; i++){
				timedDestroys[i].accumTime += Time.deltaTime;
				if(timedDestroys[i].accumTime >= timedDestroys[i].time){
					toRemove.Add(timedDestroys[i]);
				}
			}
			for(int i =0; i < toRemove.Count; i++){
				Destroy(toRemove[i].gameObject);
				timedDestroys.Remove(toRemove[i]);
			}
		}

		public GameObject Instantiate(GameObject prefab) {
			return Instantiate(prefab, Vector3.zero, Quaternion.identity);
		}

		public GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation){
			if(!Assets.ContainsKey(prefab)){
				Assets.Add(prefab, new List<GameObject>());
			}

			var assetList = Assets[prefab];
            //drop pooled instances that were destroyed meanwhile
			assetList.RemoveAll(item=>item==null);
            GameObject instance;
            if (assetList.Count > 0){
				// Takes the last instance so removal needs no shifting.
				instance = assetList[assetList.Count - 1];
				assetList.RemoveAt(assetList.Count - 1);
				// Drop timed destroys queued during the instance's previous use.
				timedDestroys.RemoveAll(t => t.gameObject == instance);
				instance.transform.position = position;
				instance.transform.rotation = rotation;
				// Activated only after positioning, so it appears in place.
				instance.SetActive(true);

				objReused += 1;
			} else {
				instance = Object.Instantiate(prefab, position, rotation);

                //add
                LazyAssetItem lazyAssetItem = instance.AddComponent<LazyAssetItem>();
                // passing reference of gameobject to avoid "Destroyobject not working between 
                // time difference when DestroyObject is called and actual destruction of game object"
                lazyAssetItem.Prefab = prefab;
                // Survives scene loads so LazyAssetItem can return it to the pool.
                Object.DontDestroyOnLoad(instance);

				objCreated += 1;
			}

			return instance;
		}

		/// <summary>
		/// True only while the instance sits idle in its prefab's list.
		/// </summary>
		internal bool IsInstanceInPool(GameObject instance){
			LazyAssetItem lii = instance.GetComponent<LazyAssetItem>();

			return lii != null && lii.Prefab != null && Assets.ContainsKey(lii.Prefab) && Assets[lii.Prefab].Contains(instance);
		}


		/// <summary>
		/// afterTime is measured in seconds of Time.deltaTime, so time scaling affects it.
		/// </summary>
		public void Destroy(GameObject gameObject, float afterTime){
			timedDestroys.Add(new TimedGameObjectDestroy(gameObject, afterTime));
		}
		public void Destroy(GameObject gameObject) {
			if (gameObject == null) {
				return;
			}
			var lii = gameObject.GetComponent<LazyAssetItem>();
			if(lii == null){
				GameObject.Destroy(gameObject);
				return;
			}

			// A tagged instance whose prefab is no longer tracked, for example after ReleaseAll,
			// stays active and untouched.
			if(lii.Prefab == null || !Assets.ContainsKey(lii.Prefab)){
				return;
			}
			
			// Prevents the same instance from being pooled twice.
			if(Assets[lii.Prefab].Contains(gameObject)){
				return;
			}
			gameObject.SetActive(false);
			Assets[lii.Prefab].Add(gameObject);
		}

		/// <summary>
		/// Destroys only idle instances. Active ones survive, but their prefabs are no longer
		/// tracked afterwards.
		/// </summary>
		public void ReleaseAll(){
			foreach(var assetList in Assets.Keys){
				foreach(var item in Assets[assetList]){
					if(item != null){
						item.GetComponent<LazyAssetItem>().enabled = false;
						Object.Destroy(item);
					}
				}
				Assets[assetList].Clear();
			}

			assets.Clear();
		}


		public void Release(GameObject prefab) {
			if(!Assets.ContainsKey(prefab)){
				return;
			}

			foreach(var item in Assets[prefab]){
				if(item != null){
					item.GetComponent<LazyAssetItem>().enabled = false;
					Object.Destroy(item);
				}
			}
			Assets[prefab].Clear();
		}


		/// <summary>
		/// Reports idle instance totals per prefab, along with running created and reused counts.
		/// </summary>
		public string GetDebugInfo(){
			int count = 0;
			string info = string.Empty;
			foreach(var asset in Assets.Keys){
				count+= Assets[asset].Count;
				info+="\n" + asset.name + ": " + Assets[asset].Count;
			}
			return "Objects in pool: " + count + "\nTypes in pool:" + Assets.Count + " \nCreated: " + objCreated + " \nReused: " + objReused + info;
		}

		List<TimedGameObjectDestroy> timedDestroys = new List<TimedGameObjectDestroy>();
		List<TimedGameObjectDestroy> toRemove = new List<TimedGameObjectDestroy>();
		/// <summary>
		/// A pending delayed destroy: time is the delay, and accumTime is the elapsed time.
		/// </summary>
		class TimedGameObjectDestroy
		{
			public GameObject gameObject;
			public float time;
			public float accumTime;
			public TimedGameObjectDestroy (GameObject gameObject, float time)
			{
				this.gameObject = gameObject;
				this.time = time;
			}
		}
	}
}
