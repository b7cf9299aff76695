namespace MeldeMex
{
	/// <summary>
	/// One instance per game: the constructor makes it the current one and destroy clears it.
	/// </summary>
	public class TransientSingleton<T> where T : class
	{
		private static T mCurrentInstance;

		protected TransientSingleton()
		{
			mCurrentInstance = this as T;
		}

		public static T CurrentInstance
		{
			get
			{
				return mCurrentInstance;
			}
		}

		public virtual void destroy()
		{
			mCurrentInstance = null;
		}
	}
}
