using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// A headed list of help topic ids. An empty name id gives a group without a heading.
	/// </summary>
	public class HelpLinkGroup
	{
		private string mName;
		private List<string> mLinks = new List<string>();

		/// <summary>
		/// The heading is the string nameId; the arguments, where given, fill its format.
		/// </summary>
		public HelpLinkGroup(string nameId, params object[] args)
		{
			if (nameId.Length > 0)
			{
				mName = StringList.get(nameId, args);
			}
		}

		/// <summary>
		/// Null when the group has no heading.
		/// </summary>
		public string getName()
		{
			return mName;
		}

		/// <summary>
		/// A topic already in the group is not added again: a recipe's outputs may also be listed
		/// on their own.
		/// </summary>
		public void addLink(string topicId)
		{
			if (!mLinks.Contains(topicId))
			{
				mLinks.Add(topicId);
			}
		}

		public string getLink(int index)
		{
			return mLinks[index];
		}

		public int getLinkCount()
		{
			return mLinks.Count;
		}
	}
}
