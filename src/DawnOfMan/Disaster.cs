/*
 * Base for disasters run by DisasterManager, which calls init when one starts, update and tick
 * while it runs, and destroy when its time runs out, while the getters supply defaults that
 * subclasses override: 180 ± 20 duration, fade time 10, and no sound, season limit, icon or morale
 * loss.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public abstract class Disaster
    {
        protected Disaster() {

        }

        //init
        public virtual void init() {

        }
        public virtual void update(float intensity) {
                    
        }
        public virtual void tick(float intensity) {
                  
        }
        public virtual void destroy() {
            
        }

        public virtual float getTotalTime()
        {
            return 180;
        }

        public virtual float getTotalTimeVariance()
        {
            return 20;
        }

        public virtual float getFadeTime()
        {
            return 10;
        }

        public virtual SfxDefinitionAmbient getAmbientSound()
        {
            return null;
        }

        /// <summary>
        /// DisasterManager treats null as allowed in any season.
        /// </summary>
        public virtual string getAllowedSeason()
        {
            return null;
        }

        public virtual Texture2D getIcon()
        {
            return null;
        }

        public virtual float getMoraleDecrease()
        {
            return 0;
        }
    }
}
