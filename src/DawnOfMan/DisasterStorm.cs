/*
 * Runs a storm by setting stormy, windy weather and, while the manager's intensity is above 0.5,
 * striking lightning at random points on the terrain on a short random timer. Each strike
 * instantiates a prefab under one parent object, may kill a nearby being and plays a 3D sound.
 * destroy removes the parent and every strike along with it.
 */
using DigitalRuby.ThunderAndLightning;
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
    public class DisasterStorm : Disaster
    {
        List<GameObject> mThunders = new List<GameObject>();
        GameObject mThunderPrefab;
		GameObject mThunderParent;

		RandomGenerator mRandom;
        /// <summary>
        /// Countdown to the next strike. It starts at ThunderPeriod, so the first strike comes 2
        /// time units after intensity first exceeds 0.5.
        /// </summary>
        float mTime = ThunderPeriod;
        int mIndex = 0;
        float mThunderPeriod = 0;

        const float ThunderPeriod = 2.0f;
        const float ThunderVariance = 1.0f;
        const float ThunderRadius = 5.0f;
		
        public DisasterStorm()
        {

        }

        public override void init()
        {
			mThunderParent = new GameObject();
			mThunderParent.name = "Thunder";
            mThunderPeriod = ThunderPeriod;
            TransientSingleton<TerrainManager>.CurrentInstance.setWeather(Weather.Storm);
            TransientSingleton<TerrainManager>.CurrentInstance.setWind(Wind.VeryWindy);

			// Seeded with the elapsed game time rounded to an integer, so the strike sequence
			// depends on when the storm starts.
			mRandom = new RandomGenerator(Mathf.RoundToInt(
				(float) TransientSingleton<EventManager>.CurrentInstance.getGameTimeElapsed()));
			
			mThunderPrefab = ResourceUtil.load<GameObject>("Main/Prefabs/PrefabThunder");
        }

        public override void update(float timeStep)
        {
            float _intensity = TransientSingleton<DisasterManager>.CurrentInstance.getIntensity();
            if(_intensity > 0.5f)
            {
                mTime -= timeStep;
                if(mTime < 0)
                {
                    spawnThunder(_intensity);
                }
            }
        }

        public void spawnThunder(float stormIntensity)
        {
            mIndex++;
            float _terrainSize = TransientSingleton<TerrainManager>.CurrentInstance.getTerrainSize().x;

			float _margin = 200.0f;

            // x runs from 200 to the terrain width minus 200, and z from 0 to the terrain width
            // minus 200, both taken from the x of the terrain size. The height of 200 passes
            // through floorPosition before use.
            Vector3 _target = new Vector3(
                mRandom.range(_margin, _terrainSize - _margin),
                _margin,
                mRandom.range(0, _terrainSize - _margin));

            spawnThunder(_target);
            // Strikes happen only above intensity 0.5 and intensity never exceeds 1, so 2 -
            // intensity is at least 1 and clamps to 1, which gives a delay of 2 ± 1.
            mTime = mThunderPeriod * Mathf.Clamp01(2 - stormIntensity) + mRandom.range(-ThunderVariance, ThunderVariance);
        }

        public void spawnThunder(Vector3 target)
        {
            GameObject thunder = GameObject.Instantiate(mThunderPrefab);
            thunder.transform.parent = mThunderParent.transform;
			target = GameUtil.floorPosition(target);
			
			// If findThunderTarget returns a being within ThunderRadius (5) of the floored point,
			// the strike kills it.
			Being _target = TransientSingleton <EntityManager>.CurrentInstance.findThunderTarget(target, ThunderRadius);
			if(_target != null) 
			{
				_target.thunderKill();
			}
			
			thunder.transform.position = target;

            thunder.name = "Thunder " + mIndex;
			
            LightningBoltPrefabScript _script = thunder.GetComponentInChildren<LightningBoltPrefabScript>();
            _script.Destination = thunder;
            GameObject _thunderOrigin = new GameObject();
            _thunderOrigin.name = "ThunderSource";
            _thunderOrigin.transform.parent = thunder.transform;
            // The bolt runs from a child object 100 units above the strike point, shifted by
            // rangeFlatVector(50), down to the strike object itself.
            _thunderOrigin.transform.position = thunder.transform.position + 
				Vector3.up * 100 + mRandom.rangeFlatVector(50);

			_script.Source = _thunderOrigin;

            mThunders.Add(thunder);
            Singleton<SfxPlayer>.Instance.play3D(AudioList<AudioListGameAmbient>.Instance.Thunder, thunder.transform.position);
        }

        public void remove(GameObject thunder)
        {
            mThunders.Remove(thunder);
            GameObject.Destroy(thunder);
        }

        public override void destroy()
        {
            TransientSingleton<TerrainManager>.CurrentInstance.setWeather(Weather.Sunny);
			GameObject.Destroy(mThunderParent);
        }

        public override Texture2D getIcon()
        {
            return GlobalResources.getIcon(Icon.Storm);
        }

        public override float getMoraleDecrease()
        {
            // 0.2 divided by the inherited duration of 180, about 0.0011, because getTotalTime is
            // not overridden here.
            return GameplayConstants.MoraleDeathDecay / getTotalTime();
        }
    }
}
