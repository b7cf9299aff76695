/*
 * Base for AI behaviours: run reports whether the rule took charge of the being, arrival idles it,
 * and the id is the class name unless overridden.
 */
namespace DawnOfMan
{
	public abstract class AiRule
	{
		public abstract bool run(Being being);

		protected AiRule()
		{
		}

		public virtual void onTarget(Being being)
		{
			being.setIdle(AnimationType.Count, 0f);
		}

		public virtual string getId()
		{
			return	GetType().Name;
		}

		public virtual string getDescription()
		{
			return	null;
		}

		public virtual bool areTasksAllowed()
		{
			return	true;
		}
	}
}
