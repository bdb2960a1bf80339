// The fire asset the map places, one prefab for each fire category (ids 10 simple, 11 normal, 12 difficult), as
// IWFire reads it: the site as it stands unburned, its levels of detail with their burning points (flames, the
// collider the hose's water hits, the fire's sound), the steam where the water hits, and the trigger over the road
// by it that shows the fire button to the truck stopping there.
using UnityEngine;
using static Player.MenuScene;

namespace Player
{
	public static class FireSite
	{
		// Where the burning points stand on the site; level n burns at the first n + 1 of them (the fires' data
		// go up to level 1).
		static readonly Vector3[] Points = { Vector3.zero, new Vector3(4f, 0f, -6f) };

		public static GameObject Prefab(int id, FireCategory category)
		{
			return EngineHost.Prefab(() =>
			{
				GameObject go = new GameObject("FireSite" + id);
				IWFire fire = go.AddComponent<IWFire>();
				fire.PrefabId = id;
				fire.Type = IWAssetType.Building;
				fire.FireCat = category;
				fire.DefaultObject = WorldScene.Marker("Site", go);
				fire.Steam = Obj("Steam", go).AddComponent<ParticleSystem>();
				fire.Steam.gameObject.AddComponent<AudioSource>();
				// The site stands 10 units north and 12 west of its cell's centre: the trigger covers the crossing
				// and the west road by it, both lanes.
				GameObject trigger = Obj("Trigger", go);
				BoxCollider box = trigger.AddComponent<BoxCollider>();
				box.isTrigger = true;
				box.center = new Vector3(-10f, 2f, -4f);
				box.size = new Vector3(16f, 4f, 32f);
				trigger.AddComponent<FireTriggerHelper>();
				fire.Lods = new IWFire.FireLod[Points.Length];
				for (int lod = 0; lod < Points.Length; lod++)
				{
					GameObject level = Obj("Lod" + lod, go);
					level.SetActive(false);
					fire.Lods[lod] = new IWFire.FireLod { LodObject = level, Fires = new IWFire.Fire[lod + 1] };
					for (int i = 0; i <= lod; i++)
						fire.Lods[lod].Fires[i] = Burning(level, i);
				}
				return go;
			});
		}

		static IWFire.Fire Burning(GameObject level, int i)
		{
			GameObject go = Obj("Fire" + (i + 1), level);
			go.transform.localPosition = Points[i];
			ParticleSystem flames = go.AddComponent<ParticleSystem>();
			go.AddComponent<ParticleSystemRenderer>();
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.center = new Vector3(0f, 2f, 0f);
			box.size = new Vector3(3f, 4f, 3f);
			go.AddComponent<AudioSource>();
			return new IWFire.Fire { MinHealth = 100f, MaxHealth = 150f, FireCollider = go.AddComponent<WaterParticles>(), Particles = new[] { flames } };
		}
	}
}
