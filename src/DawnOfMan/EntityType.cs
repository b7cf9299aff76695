/*
 * Base for types that load from a data file. load takes the id from the file name, builds a
 * type-prefixed string key and replaces the name with its localized text, loads optional large and
 * small icons, and then reads the shared State settings. Help, description and short-description
 * text come from StringList keys built from HelpId, which defaults to the id. init assigns the
 * type index after loading, and destroy frees a texture that rescaling created. Requirements are
 * tech types listed in the data file, shown in the requirements tooltip and queried with
 * hasRequirement.
 */
using System;
using System.IO;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public abstract class EntityType
    {
        /// <summary>
        /// Filled by Deserializer.deserializePath in load; HelpId is set to the id afterwards when
        /// the file left it null.
        /// </summary>
        private class State
        {
            public EntityTypeRef<TechType>[] Requirements = null;
            public EntityFlags Flags                 = EntityFlags.None;
            public int         TradeValue            = 0;
            public string      HelpId                = null;
            public StorageCategory StorageCategory   = StorageCategory.Count;
        }

        public  virtual         void    load(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            string dir = Path.GetDirectoryName(path);

            mId = name;
            mName = name;

            // GetType returns the runtime class even through base, so each subclass gets its own
            // prefix; Replace removes every "Type" in the class name, not only a trailing one.
            string camelCaseTypeName = base.GetType().Name.Replace("Type", "");
            string lowerCaseTypeName = Util.camelCaseToLowerCase(camelCaseTypeName);
            // e.g. with lower-case prefix "p" and file name "q", the key becomes "p_q"; a name
            // already starting with "p" is kept as it is.
            if( !mName.StartsWith(lowerCaseTypeName) )
            {
                mName = lowerCaseTypeName + "_" + mName;
            }

            // The key is swapped for its localized text, so getName returns display text, not the
            // key.
            mName = StringList.get(mName);            
            mDescription = "";

            // Both icons are optional and looked up beside the data file, as "icon_<name>" and
            // "icon_<name>_small".
            loadIcon(ref mIcon, ref mRescaledIcon, dir + "/icon_" + name);
            loadIcon(ref mSmallIcon, ref mRescaledSmallIcon, dir + "/icon_" + name + "_small");

            Deserializer.deserializePath(path, mState);

            // HelpId falls back to the id so the help text keys always have a base.
            if( mState.HelpId == null )
            {
                mState.HelpId = mId;
            }
        }

        /// <summary>
        /// icon becomes null when no texture exists at iconPath, and rescaledIcon is then left
        /// unchanged. When Util.rescaleIcon returns a different texture, both references point to
        /// it, so the caller can destroy the texture it created.
        /// </summary>
        public static void              loadIcon(ref Texture2D icon, ref Texture2D rescaledIcon, string iconPath)
        {
            icon = ResourceUtil.tryLoad<Texture2D>(iconPath);
            if( icon != null )
            {
                Texture2D newIcon = Util.rescaleIcon(icon);
                if( newIcon != icon )
                {
                    icon = newIcon;
                    rescaledIcon = newIcon; 
                }
            }
        }

        /// <summary>
        /// Stores the index read by getTypeIndex; until called it stays 0.
        /// </summary>
        public          void                    init(int typeIndex)
        {
            mTypeIndex = typeIndex;
        }

        public  virtual         void            destroy()
        {
            // Destroys the texture that rescaling created for the main icon.
            UnityEngine.Object.Destroy(mRescaledIcon);
        }
        
        public          string                  getId()
        {
            return mId;
        }

        public          string                  getName()
        {
            return mName;
        }

        public          string                  getDescription()
        {
            return mDescription;
        }

        public  virtual GuiLayout               getTooltipLayout()
        {
            GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
            layout.setOuterMargin(GuiConstants.getMargin());
            layout.add(GuiUtil.createEntityLabel(this));
            return layout;
        }

        /// <summary>
        /// Relies on element 0 of getTooltipLayout being the entity label, as the base version
        /// builds it, and swaps it for the localized upgrade text formatted with the name.
        /// Overrides must keep a first element that can be replaced.
        /// </summary>
        public GuiLayout getUpgradeLayout()
        {
            GuiLabel upgradeLabel = new GuiLabel(StringList.get("context_action_upgrade", getName()),
                                                 GuiElementSize.Medium,
                                                 GuiFlags.AutoSize,
                                                 float.MaxValue);
            upgradeLabel.setTextColor(GuiSettings.Instance.TextColor);

            GuiLayout nameLayout = getTooltipLayout();
            nameLayout.remove(0);
            nameLayout.insert(0, upgradeLabel);

            return nameLayout;
        }

        public  virtual GuiLayout               getTooltipRequirementsLayout()
        {
            GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
            layout.setOuterMargin(GuiConstants.getMargin());
            layout.add(GuiUtil.createEntityLabel(this));
            layout.add(new GuiSpacing(1.0f, GuiConstants.getMargin() * 0.5f));

            GuiLabel requireslabel = new GuiLabel(StringList.get("requires"), GuiElementSize.Small, GuiFlags.None, float.MaxValue);
            requireslabel.setTextColor(GuiSettings.Instance.TextColor);
            layout.add(requireslabel);

            // With no requirements, the tooltip shows only the name and the "requires" label.
            if( mState.Requirements != null  )
            {
                GuiGridLayout requiredEntitiesLayout = new GuiGridLayout(1, GuiFlags.None);
                requiredEntitiesLayout.setMargin(0.0f);

                for( int i=0; i<mState.Requirements.Length; ++i )
                {
                    EntityType requiredEntity = mState.Requirements[i].Value;
                    requiredEntitiesLayout.add(GuiUtil.createRequirementLabel(requiredEntity));
                }

                layout.add(requiredEntitiesLayout);
            }

            return layout;
        }

        public  virtual GuiLayout               getUnlockLayout()
        {
            return null;
        }

        public  virtual GuiLayout               getUnlockedLayout()
        {
            return null;
        }

        /// <summary>
        /// Reads key "&lt;HelpId&gt;_help_description" without an existence check, unlike
        /// getHelpContext.
        /// </summary>
        public                  string          getHelpDescription()
        {
            return StringList.get(mState.HelpId + "_help_description").Trim();
        }

        /// <summary>
        /// Returns null when "&lt;HelpId&gt;_help_context" has no localized entry, so callers must
        /// handle a missing context.
        /// </summary>
        public                  string          getHelpContext()
        {
            string helpContext = mState.HelpId + "_help_context";
            if( StringList.exists(helpContext) )
            {
                return StringList.get(helpContext).Trim();
            }

            return null;
        }

        public                  string          getShortDescription()
        {
            return StringList.get(mState.HelpId + "_short_description").Trim();
        }

        public  virtual         Texture2D       getIcon()
        {
            return mIcon;
        }

        /// <summary>
        /// Falls back to the large icon, which may itself be null.
        /// </summary>
        public                  Texture2D       getSmallIcon()
        {
            if( mSmallIcon != null )
            {
                return mSmallIcon;
            }

            return mIcon;
        }


        public  virtual         int             getLayer()
        {
            return 0;
        }

        public  virtual         bool            isEdible()
        {
            return false;
        }

        /// <summary>
        /// True if any bit of flags is set on this type; passing EntityFlags.None always gives
        /// false.
        /// </summary>
        public                  bool            hasAnyFlag(EntityFlags flags)
        {
            return (mState.Flags & flags) != EntityFlags.None;
        }

        public                  EntityFlags     getCategoryFlags()
        {
            // Keeps only the bits of Flags inside a fixed mask and clears the rest.
            return mState.Flags & (EntityFlags)31; 
        }

        public                  int             getRequirementCount()
        {
            if( mState.Requirements != null )
            {
                return mState.Requirements.Length;
            }

            return 0;
        }

        /// <summary>
        /// Assumes i is below getRequirementCount; it throws when there are no requirements.
        /// </summary>
        public                  TechType        getRequirement(int i)
        {
            return mState.Requirements[i].Value;
        }

        public                  bool            hasRequirement(TechType techType)
        {
            if( mState.Requirements != null )
            {
                int requirementCount = mState.Requirements.Length;
                for( int i=0; i<requirementCount; ++i )
                {
                    if( mState.Requirements[i].Value == techType )
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        public  override        string          ToString()
        {
            return mId;
        }

        public  virtual         int              getTradeValue()
        {
            return mState.TradeValue;
        }

        public  virtual         string           getHelpGroup()
        {
            return "";
        }

        public  virtual         Texture2D        getHelpGroupIcon()
        {
            return null;
        }

        public  virtual         int              getHelpGroupOrder()
        {
            return 0;
        }

        public                  StorageCategory  getStorageCategory()
        {
            return mState.StorageCategory;
        }

        public                  int              getTypeIndex()
        {
            return mTypeIndex;
        }

        public  virtual         bool             isAlignedToFloor()
        {
            return false;
        }

        public virtual          string           getHelpTopicId()
        {
            return mId;
        }

        protected    string             mId;
        protected    string             mName;
        protected    string             mDescription;
        /// <summary>
        /// Set by init.
        /// </summary>
        protected    int                mTypeIndex;

        protected    Texture2D          mIcon;
        /// <summary>
        /// Non-null only when rescaling produced a new texture; this is the one destroy frees.
        /// </summary>
        protected    Texture2D          mRescaledIcon;
        protected    Texture2D          mSmallIcon;
        protected    Texture2D          mRescaledSmallIcon;
        private      State              mState = new State();
    }
}
