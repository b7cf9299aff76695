using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// One page of the help panel: localised title, description and optional context text, an
	/// icon, and link groups shown in the order they were added. No caller reads the flags.
	/// </summary>
	public class HelpTopic
	{
		private string mId;
		private string mTitle;
		private string mDescription;
		private string mContext;
		private Texture2D mIcon;
		private List<HelpLinkGroup> mLinkGroups = new List<HelpLinkGroup>();

		public HelpTopic(string id, string title, string description, string context, Texture2D icon, HelpFlags flags)
		{
			mId = id;
			mTitle = title;
			mDescription = description;
			mContext = context;
			mIcon = icon;
		}

		public string getId()
		{
			return mId;
		}

		public string getTitle()
		{
			return mTitle;
		}

		public string getDescription()
		{
			return mDescription;
		}

		/// <summary>
		/// Null when the topic has no context text.
		/// </summary>
		public string getContext()
		{
			return mContext;
		}

		public Texture2D getIcon()
		{
			return mIcon;
		}

		public void addLinkGroup(HelpLinkGroup linkGroup)
		{
			mLinkGroups.Add(linkGroup);
		}

		public HelpLinkGroup getLinkGroup(int index)
		{
			return mLinkGroups[index];
		}

		public int getLinkGroupCount()
		{
			return mLinkGroups.Count;
		}
	}
}
