/*
 * A serializable reference to an AI rule kept as its id string; getValue resolves the rule from
 * the being on first use and caches it, throwing if a non-empty id cannot be resolved.
 */
namespace DawnOfMan
{
	using MeldeMex;

	public struct AiRuleRef : StringSerializable
	{
		public static readonly AiRuleRef	Invalid = new AiRuleRef(null);

		private AiRule			mAiRule;
		private string			mId;

		public class State
		{
			public string EntityType;
		}

		public AiRuleRef(AiRule aiRule)
		{
			if (aiRule != null)
			{
				mAiRule	= aiRule;
				mId		= aiRule.getId();
			}
			else
			{
				mAiRule	= null;
				mId		= null;
			}
		}

		public string					toString()
		{
			return	mId;
		}
		
		public void						fromString(string str)
		{
			mId = null;

			// Null and empty strings both clear the id, so getValue then returns null.
			if (str != null && str.Length > 0)
			{
				mId = str;
			}
		}
		
		public AiRule					getValue(Being being)
		{
			if (mAiRule == null && mId != null)
			{
				mAiRule = being.getAiRule(mId);
				if (mAiRule == null)
				{
					throw new System.Exception("Could not find Ai rule: '" + mId + "' in " + being);
				}
			}
			return	mAiRule;
		}

		public string					getId()
		{
			return	mId;
		}

		public override string			ToString()
		{
			if (mAiRule != null)
			{
				return	mAiRule.getId() + ":" + mId;
			}
			else
			{
				return	"null:" + mId;
			}
		}
	}
}
