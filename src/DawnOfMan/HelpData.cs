using System.Collections.Generic;

namespace DawnOfMan
{
	/// <summary>
	/// Every help topic by id, plus the main topic the help panel opens on.
	/// </summary>
	public class HelpData
	{
		private Dictionary<string, HelpTopic> mTopics = new Dictionary<string, HelpTopic>();
		private HelpTopic mMainTopic;

		/// <summary>
		/// A topic added under an existing id replaces the earlier one.
		/// </summary>
		public void addTopic(HelpTopic topic)
		{
			mTopics[topic.getId()] = topic;
		}

		/// <summary>
		/// Null when no topic has the id, as for a type without an id (a detail on the ground).
		/// </summary>
		public HelpTopic findTopic(string id)
		{
			HelpTopic topic = null;
			if (id != null)
			{
				mTopics.TryGetValue(id, out topic);
			}
			return topic;
		}

		public void setMainTopic(HelpTopic topic)
		{
			mMainTopic = topic;
		}

		public HelpTopic getMainTopic()
		{
			return mMainTopic;
		}
	}
}
