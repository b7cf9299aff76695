/*
 * Runs a blizzard as a particle effect kept in front of the camera, with its emission following
 * the manager's fade intensity, together with blizzard weather, strong wind and a low temperature.
 * init sets these up and destroy restores sunny weather and stops the particles. It is limited to
 * the first half of winter through getAllowedSeason and lasts 300 ± 60.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class DisasterBlizzard: Disaster
    {
        const float FadeTime = 10;
        const float ZOffset = 20;
        
        ParticleWrapper mBlizzardParticles;

        const float Temperature = -15;

        public DisasterBlizzard()
        {

        }

        public override void init()
        {
            base.init();

            GameCamera _camera = TransientSingleton<GameCamera>.CurrentInstance;
            mBlizzardParticles = TransientSingleton<ParticleManager>.CurrentInstance.create(GlobalResources.getParticles(GlobalParticles.Blizzard), _camera.getPosition() +
                _camera.getDirection() * ZOffset, ParticleTimeScale.Partial);
            // Emission starts at zero so the effect fades in through update rather than appearing
            // at full strength.
            mBlizzardParticles.setEmissionRatio(0);
            
            TransientSingleton<TerrainManager>.CurrentInstance.setWeather(Weather.Blizzard);
            TransientSingleton<TerrainManager>.CurrentInstance.setWind(Wind.VeryWindy);
            // init sets -10 here, and after that each tick sets Temperature (-15).
            TransientSingleton<SeasonManager>.CurrentInstance.setTemperature(-10);
            
        }

        public override void update(float timeStep)
        {
            GameCamera _camera = TransientSingleton<GameCamera>.CurrentInstance;
            // The particles are moved every frame to the camera position plus 20 units along the
            // view direction, so they stay around the view as it moves.
            mBlizzardParticles.setPosition(_camera.getPosition() + _camera.getDirection() * ZOffset);
            mBlizzardParticles.setEmissionRatio(
                TransientSingleton<DisasterManager>.CurrentInstance.getIntensity()
                );
        }

        public override void tick(float timeStep)
        {
            TransientSingleton<SeasonManager>.CurrentInstance.setTemperature(Temperature);
        }

        public override SfxDefinitionAmbient getAmbientSound()
        {
            return AudioList<AudioListGameAmbient>.Instance.Blizzard;
        }

        public override void destroy()
        {
            TransientSingleton<TerrainManager>.CurrentInstance.setWeather(Weather.Sunny);
            mBlizzardParticles.stop();
            mBlizzardParticles = null;
        }

        public override string getAllowedSeason()
        {
            return "Winter";
        }

        public override Texture2D getIcon()
        {
            return GlobalResources.getIcon(Icon.Blizzard);
        }

        public override float getTotalTime()
        {
            return 300;
        }

        public override float getTotalTimeVariance()
        {
            return 60;
        }
    }
}
