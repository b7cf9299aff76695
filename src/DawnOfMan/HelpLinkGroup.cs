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
		/// The heading is the string nameId; the number, where given, is passed to the string as
		/// its format argument.
		/// </summary>
		public HelpLinkGroup(string nameId)
		{
			if (nameId.Length > 0)
			{
				mName = StringList.get(nameId);
			}
		}

		public HelpLinkGroup(string nameId, int number)
		{
			if (nameId.Length > 0)
			{
				mName = StringList.get(nameId, number);
			}
		}

		/// <summary>
		/// Null when the group has no heading.
		/// </summary>
		public string getName()
		{
			return mName;
		}

		public void addLink(string topicId)
		{
			mLinks.Add(topicId);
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
