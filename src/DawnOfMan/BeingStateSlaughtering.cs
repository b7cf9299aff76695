/*
 * Has a Human kill a target Being. The attacking animation loops, and the countdown is set on
 * first init to one cycle of that animation. When the countdown reaches zero, the target is
 * slaughtered if it still exists and is active and alive. The human is then set to idle either
 * way. Slaughter plays effects, deals lethal damage, cancels tasks that target the victim, and
 * gives the human a fresh butchering task on it.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class BeingStateSlaughtering : BeingState
    {
        public static BeingStateSlaughtering create(Being being)
        {
            BeingStateSlaughtering slaughteringState = new BeingStateSlaughtering();
            slaughteringState.initState(being);
            return slaughteringState;
        }

        public BeingStateSlaughtering() => mSaveState.DerivedState = this.mSlaughteringSaveState;

        public void initState(Being being)
        {
            mSlaughteringSaveState.SlaughteredBeing = new EntityRef<Being>(being);
        }

        public override void onFirstInit()
        {
            // For example, a 1.2-second attack animation with 0.5 steps triggers on the third
            // update, when the countdown reaches -0.3.
            mSlaughteringSaveState.TimeLeft = mBeing.getAnimationTime(AnimationType.Attacking);
        }

        public override void onInit()
        {
            mBeing.playAnimation(AnimationType.Attacking, WrapMode.Loop, null);
        }

        public override void update(float timeStep)
        {
            base.update(timeStep);
            mSlaughteringSaveState.TimeLeft -= timeStep;
            if (mSlaughteringSaveState.TimeLeft <= 0.0)
            {
                Being slaughteredBeing = mSlaughteringSaveState.SlaughteredBeing.Value;
                if (slaughteredBeing != null && slaughteredBeing.isActive() && slaughteredBeing.isAlive())
                {
                    slaughter(slaughteredBeing);
                }

                // setIdle runs after slaughter, so it runs after the butcher task has been
                // assigned to the human.
                mBeing.setIdle(AnimationType.Count);
            }
        }

        private void slaughter(Being targetAnimal)
        {
            Human human = (Human)mBeing;
            ParticleWrapper particleWrapper = TransientSingleton<ParticleManager>.CurrentInstance.create(targetAnimal.getBeingType().getImpactParticles(), targetAnimal.getPosition(), mBeing.getRotation());
            // The impact particles are told to stop after 2 time units.
            particleWrapper.stop(2f);
            Singleton<SfxPlayer>.Instance.play3D(AudioList<AudioListGame>.Instance.MeleeWeaponHitBeing, targetAnimal.getPosition());
            // The damage is the current health plus 1, so it always exceeds what is left; for
            // example, 30 health takes 31 damage.
            targetAnimal.attackDamage(targetAnimal.getHealth().getValue() + 1f, mBeing);
            // Other tasks aimed at the victim are cancelled before the butcher task is created, so
            // the new task is not among those cancelled.
            TransientSingleton<TaskManager>.CurrentInstance.cancelTasks(new TaskTarget(targetAnimal));
            TaskButcher taskButcher = TransientSingleton<TaskManager>.CurrentInstance.createEntityTask<TaskButcher>(targetAnimal);
            // The current task is cleared before the butcher task is set, so the human ends up
            // holding just the new one.
            human.clearTask();
            human.setTask(taskButcher);
            Resource resource = mBeing.findTool(ResourceAttribute.Butchering);
            if (resource != null)
            {
                resource.onUsage(1);
            }
        }

        public override PhysicalEntity getTargetEntity()
        {
            return mSlaughteringSaveState.SlaughteredBeing.Value;
        }

        private SlaughteringSaveState mSlaughteringSaveState = new SlaughteringSaveState();

        /// <summary>
        /// Holds the target being and the time left before the blow lands.
        /// </summary>
        private class SlaughteringSaveState
        {
            public EntityRef<Being> SlaughteredBeing;
            public float TimeLeft = 0.0f;
        }
    }
}
