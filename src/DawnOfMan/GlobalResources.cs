/*
 * Loads textures, prefabs and materials into static arrays indexed by enum value, then hands them
 * out through getters. Seven texture groups each keep an array of loaded originals and a parallel
 * array of resized copies. Their getters go through getResizedTexture, which scales the original
 * to the size GuiConstants.getAdjustedSize gives and caches the result until that size changes.
 * Warning signs, models, particles, images and materials are returned exactly as loaded. init
 * fills every array once, and the getters only index into what it stored.
 */
using System;
using MeldeMex;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace DawnOfMan
{
	public static class GlobalResources
	{
		/// <summary>
		/// Fills every cache from resource paths built from enum names, so each enum value needs a
		/// matching resource file. Loops run up to each Num* (or Count) member, which therefore
		/// must stay last in its enum. Must run before any getter, which reads these arrays directly.
		/// </summary>
		public static void init()
		{
			// The icon path is the fixed prefix plus the enum name run through
			// Util.camelCaseToLowerCase, so the resource file name must match that converted form.
			for (int icon = 0; icon < (int)Icon.Count; ++icon)
			{
				loadIcon((Icon)icon, "Main/Icons/icon_" + Util.camelCaseToLowerCase(((Icon)icon).ToString()));
			}

			for (int marker = 0; marker < (int)TaskMarker.NumTaskMarkers; ++marker)
			{
				// Only the marker path is built here; loadTaskMarkerIcon derives the matching task
				// icon path from it.
				loadTaskMarkerIcon((TaskMarker)marker, "Main/TaskMarkers/marker_" + Util.camelCaseToLowerCase(((TaskMarker)marker).ToString()));
			}

			for (int subCategory = 0; subCategory < (int)SubCategory.Count; ++subCategory)
			{
				// Sub-category, context action and buildable category icons go through
				// ResourceUtil.tryLoad, while the other texture groups here use ResourceUtil.load.
				loadSubCategoryIcon((SubCategory)subCategory, "Main/Icons/icon_sub_category_" + Util.camelCaseToLowerCase(((SubCategory)subCategory).ToString()));
			}

			for (int action = 0; action < (int)ContextActionType.NumContexts; ++action)
			{
				loadContextIcon((ContextActionType)action, "Main/Icons/icon_context_action_" + Util.camelCaseToLowerCase(((ContextActionType)action).ToString()));
			}

			for (int image = 0; image < (int)UiImage.NumUiImages; ++image)
			{
				loadUiImage((UiImage)image, "Gui/Textures/" + Util.camelCaseToLowerCase(((UiImage)image).ToString()));
			}

			for (int sign = 0; sign < (int)WarningSign.Count; ++sign)
			{
				addWarningSign((WarningSign)sign, "Main/WarningSigns/warning_" + Util.camelCaseToLowerCase(((WarningSign)sign).ToString()));
			}

			for (int buildableCategory = 0; buildableCategory < (int)BuildableCategory.NumCategories; ++buildableCategory)
			{
				addBuildableCategoryIcon((BuildableCategory)buildableCategory, "Main/Icons/icon_buildable_category_" + Util.camelCaseToLowerCase(((BuildableCategory)buildableCategory).ToString()));
			}

			for (int particles = 0; particles < (int)GlobalParticles.NumParticles; ++particles)
			{
				// Particles and models use the raw enum name with no case conversion, twice: once
				// as the folder and once inside the prefab name, giving
				// "Main/Particles/<Name>/PrefabParticles<Name>".
				addParticle((GlobalParticles)particles, "Main/Particles/" + ((GlobalParticles)particles).ToString() + "/PrefabParticles" + ((GlobalParticles)particles).ToString());
			}

			for (int model = 0; model < (int)GlobalModel.NumModels; ++model)
			{
				addModel((GlobalModel)model, "Main/Models/" + ((GlobalModel)model).ToString() + "/Prefab" + ((GlobalModel)model).ToString());
			}

			for (int image = 0; image < (int)GlobalImage.NumGlobalImages; ++image)
			{
				addImage((GlobalImage)image, "Main/Images/" + Util.camelCaseToLowerCase((((GlobalImage)image )).ToString()));
			}

			for (int material = 0; material < (int)GlobalMaterial.NumMaterials; ++material)
			{
				// Concatenating the enum value calls its ToString, so the path ends in the raw
				// enum name right after "Material", with no case conversion.
				addMaterial((GlobalMaterial)material, "Main/Materials/Material" + ((GlobalMaterial)material));
			}
		}

		//-------------------------------------------------------------------------
		// Loading, private functions.
		//-------------------------------------------------------------------------
		private static void loadIcon(Icon icon, string file)
		{
			int index = (int)icon;
			mOriginalIcons[index] = ResourceUtil.load<Texture2D>(file);
		}

		private static void loadTaskMarkerIcon(TaskMarker marker, string file)
		{
			int index = (int)marker;
			mOriginalTaskMarkers[index] = ResourceUtil.load<Texture2D>(file);
			// string.Replace is case-sensitive and replaces every match, so
			// "Main/TaskMarkers/marker_x" becomes "Main/TaskMarkers/icon_x"; the capitalised
			// folder name is left alone.
			mOriginalTaskIcons[index] = ResourceUtil.load<Texture2D>(file.Replace("marker", "icon"));
		}

		private static void loadSubCategoryIcon(SubCategory subCategory, string file)
		{
			int index = (int)subCategory;
			// The result is stored as returned, and getResizedTexture returns null for a slot that
			// holds null.
			mOriginalSubCategoryIcons[index] = ResourceUtil.tryLoad<Texture2D>(file);
		}

		private static void loadContextIcon(ContextActionType action, string file)
		{
			int index = (int)action;
			mOriginalContextIcons[index] = ResourceUtil.tryLoad<Texture2D>(file);
		}

		private static void loadUiImage(UiImage image, string file)
		{
			int index = (int)image;
			mOriginalUiImages[index] = ResourceUtil.load<Texture2D>(file);
		}

		private static void addBuildableCategoryIcon(BuildableCategory structureCategory, string file)
		{
			int index = (int)structureCategory;
			mOriginalBuildableCategoryIcons[index] = ResourceUtil.tryLoad<Texture2D>(file);
		}

		private static void addWarningSign(WarningSign warningSign, string file)
		{
			mWarningSigns[(int)warningSign] = ResourceUtil.load<Texture2D>(file);
		}

		private static void addParticle(GlobalParticles particle, string file)
		{
			mParticles[(int)particle] = ResourceUtil.load<GameObject>(file);
		}

		private static void addModel(GlobalModel model, string file)
		{
			mModels[(int)model] = ResourceUtil.load<GameObject>(file);
		}

		private static void addImage(GlobalImage image, string file)
		{
			mImages[(int)image] = ResourceUtil.load<Texture2D>(file);
		}

		private static void addMaterial(GlobalMaterial material, string file)
		{
			mMaterials[(int)material] = ResourceUtil.load<Material>(file);
		}

		//-------------------------------------------------------------------------
		// Getters.
		//-------------------------------------------------------------------------
		public static Texture2D getIcon(Icon icon)
		{
			// Every group getter shares getResizedTexture but passes its own pair of arrays, so
			// each group keeps a separate resize cache.
			return getResizedTexture(mOriginalIcons, mResizedIcons, (int)icon);
		}

		public static Texture2D getTaskMarker(TaskMarker marker)
		{
			return getResizedTexture(mOriginalTaskMarkers, mResizedTaskMarkers, (int)marker);
		}

		public static Texture2D getTaskIcon(TaskMarker marker)
		{
			// Task icons use the same TaskMarker index as task markers but read from separate
			// arrays, so the two textures are cached independently.
			return getResizedTexture(mOriginalTaskIcons, mResizedTaskIcons, (int)marker);
		}

		public static Texture2D getContextIcon(ContextActionType action)
		{
			return getResizedTexture(mOriginalContextIcons, mResizedContextIcons, (int)action);
		}

		public static Texture2D getCategoryIcon(SubCategory category)
		{
			return getResizedTexture(mOriginalSubCategoryIcons, mResizedSubCategoryIcons, (int)category);
		}

		public static Texture2D getUiImage(UiImage image)
		{
			return getResizedTexture(mOriginalUiImages, mResizedUiImages, (int)image);
		}

		public static Texture2D getBuildableCategoryIcon(BuildableCategory category)
		{
			return getResizedTexture(mOriginalBuildableCategoryIcons, mResizedBuildableCategoryIcons, (int)category);
		}

		/// <summary>
		/// Returns null when nothing was loaded for the index. Otherwise it returns the cached
		/// texture, rebuilding it first if the cache is empty or the adjusted size no longer
		/// matches it.
		/// </summary>
		private static Texture2D getResizedTexture(Texture2D[] originalTextures, Texture2D[] resizedTextures, int index)
		{
			Texture2D original = originalTextures[index];
			if (original != null)
			{
				Texture2D resized = resizedTextures[index];
				// Each dimension is scaled separately and then rounded; for example, if
				// getAdjustedSize turned 64 into 80.4, the target would be 80 pixels.
				Vector2i size = new Vector2i(Mathf.RoundToInt(GuiConstants.getAdjustedSize(original.width)), Mathf.RoundToInt(GuiConstants.getAdjustedSize(original.height)));

				// A change in the size returned by getAdjustedSize shows up here as a mismatch
				// with the cached texture, which triggers a rebuild on the next call.
				if (resized == null || size.x != resized.width || size.y != resized.height)
				{
					// The cache can hold the original itself (see the branch below), and
					// destroying that would also destroy the texture kept in the originals array.
					// Only copies made by createResizedTexture are destroyed.
					if (resized != null && resized != original)
					{
						Object.Destroy(resized);
					}

					// When scaling leaves the size unchanged, the original is shared instead of
					// copied; for example, 48x48 mapped to 48x48 stores the loaded texture itself.
					if (size.x == original.width && size.y == original.height)
					{
						resizedTextures[index] = original;
					}
					else
					{
						// This new texture belongs to the cache and is destroyed above once a
						// later call needs a different size.
						resizedTextures[index] = Util.createResizedTexture(original, size.x, size.y);
					}
				}

				// While the adjusted size stays the same, repeated calls return this same texture
				// without allocating a new one.
				return resizedTextures[index];
			}

			return null;
		}

		public static Texture2D getWarningSign(WarningSign warningSign)
		{
			// Warning signs, materials, models, images and particles skip the resize cache and are
			// returned as loaded.
			return mWarningSigns[(int)warningSign];
		}

		public static Material getMaterial(GlobalMaterial material)
		{
			return mMaterials[(int)material];
		}

		public static GameObject getModel(GlobalModel model)
		{
			return mModels[(int)model];
		}

		public static Texture2D getImage(GlobalImage image)
		{
			return mImages[(int)image];
		}

		public static GameObject getParticles(GlobalParticles particles)
		{
			return mParticles[(int)particles];
		}

		private const int IconSize = 48;

		/// <summary>
		/// Each resized array matches its originals array in length and index. A resized entry is
		/// null until first requested, then holds either the original itself or a scaled copy.
		/// </summary>
		private static Texture2D[] mOriginalIcons = new Texture2D[(int)Icon.Count];
		private static Texture2D[] mResizedIcons = new Texture2D[(int)Icon.Count];

		private static Texture2D[] mOriginalTaskMarkers = new Texture2D[(int)TaskMarker.NumTaskMarkers];
		private static Texture2D[] mResizedTaskMarkers = new Texture2D[(int)TaskMarker.NumTaskMarkers];

		private static Texture2D[] mOriginalTaskIcons = new Texture2D[(int)TaskMarker.NumTaskMarkers];
		private static Texture2D[] mResizedTaskIcons = new Texture2D[(int)TaskMarker.NumTaskMarkers];

		private static Texture2D[] mOriginalContextIcons = new Texture2D[(int)ContextActionType.NumContexts];
		private static Texture2D[] mResizedContextIcons = new Texture2D[(int)ContextActionType.NumContexts];

		private static Texture2D[] mOriginalSubCategoryIcons = new Texture2D[(int)SubCategory.Count];
		private static Texture2D[] mResizedSubCategoryIcons = new Texture2D[(int)SubCategory.Count];

		private static Texture2D[] mOriginalUiImages = new Texture2D[(int)UiImage.NumUiImages];
		private static Texture2D[] mResizedUiImages = new Texture2D[(int)UiImage.NumUiImages];

		private static Texture2D[] mOriginalBuildableCategoryIcons = new Texture2D[(int)BuildableCategory.NumCategories];
		private static Texture2D[] mResizedBuildableCategoryIcons = new Texture2D[(int)BuildableCategory.NumCategories];

		/// <summary>
		/// Particle and model entries hold the loaded prefabs.
		/// </summary>
		private static GameObject[] mParticles = new GameObject[(int)GlobalParticles.NumParticles];

		private static GameObject[] mModels = new GameObject[(int)GlobalModel.NumModels];

		private static Texture2D[] mWarningSigns = new Texture2D[(int)WarningSign.Count];

		private static Material[] mMaterials = new Material[(int)GlobalMaterial.NumMaterials];

		private static Texture2D[] mImages = new Texture2D[(int)GlobalImage.NumGlobalImages];
	} // End of class GlobalResources.
} // End of namespace DawnOfMan.
