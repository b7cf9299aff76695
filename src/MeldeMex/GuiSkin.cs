/*
 * Loads a skin's textures and materials from a folder path at construction and hands them out by
 * enum index, with font and sound slots that callers can replace. Textures are served scaled to
 * the current screen height relative to a 1080-pixel base, and each scaled copy is cached until
 * the target size changes. All five font slots start from the built-in Arial font in different
 * styles. Sound slots stay empty until setSkinSound fills them.
 */
using UnityEngine;
using System;

// Skin Texture class
namespace MeldeMex {
	public class GuiSkin
	{
		private string mSkinFolderPath;
		/// <summary>
		/// One slot per texture index from 0 to 38; the resized array caches the screen-scaled
		/// version of each, which may be the same object as the original.
		/// </summary>
		private Texture2D[] mOriginalTextures = new Texture2D[39];
		private Texture2D[] mResizedTextures = new Texture2D[39];
		private FontDefinition[] mFonts = new FontDefinition[5];
		private Material[] mMaterials = new Material[2];
		private SfxDefinition2D[] mSound = new SfxDefinition2D[3];
		/// <summary>
		/// Screen height at which textures are used at their original size.
		/// </summary>
		private int BaseResolutionheight = 1080;
		
		public GuiSkin(string skinFolderPath)
		{
			mSkinFolderPath = skinFolderPath;
			
			for (int i = 0; i < 39; i ++)
			{
				loadTexture((SkinTexture)i);
			}
			
			for (int i = 0; i < 2; i ++)
			{
				loadMaterial((SkinMaterial)i);
			}
			
			Font font = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
			mFonts[((uint)SkinFont.Small)] = new FontDefinition(font, FontStyle.Bold);
			mFonts[((uint)SkinFont.Normal)] = new FontDefinition(font, FontStyle.Normal);
			mFonts[((uint)SkinFont.Bold)] = new FontDefinition(font, FontStyle.Bold);
			mFonts[((uint)SkinFont.Italic)] = new FontDefinition(font, FontStyle.Italic);
			mFonts[((uint)SkinFont.Title)] = new FontDefinition(font, FontStyle.Bold);
		}
		
		/// <summary>
		/// Load a texture for the give skin texture
		/// </summary>
		private void loadTexture(SkinTexture skinTexture)
		{
			// The path is the skin folder, a Textures subfolder, and the enum name converted by
			// Util.camelCaseToLowerCase.
			mOriginalTextures[(int)skinTexture] = ResourceUtil.load<Texture2D>(mSkinFolderPath + "/Textures/" + Util.camelCaseToLowerCase(skinTexture.ToString()));
		}
		private void loadMaterial(SkinMaterial skinMaterial)
		{
			mMaterials[(int)skinMaterial] = ResourceUtil.load<Material>(mSkinFolderPath + "/Materials/Material" + skinMaterial.ToString());
		}
		
		/// <summary>
		/// Get the skin texture.
		/// This method will automatically resize the texture to match the height of the screen
		/// </summary>
		public Texture2D getTexture(SkinTexture skinTexture)
		{
			int textureIndex = (int)skinTexture;
			
			Texture2D originalTexture = mOriginalTextures[textureIndex];
			Texture2D resizedTexture = mResizedTextures[textureIndex];
			
			Vector2i textureSize = calculateTextureSize(skinTexture);
			
			// caching
			if (resizedTexture == null || textureSize.x != resizedTexture.width || textureSize.y != resizedTexture.height)
			{
				// The previous scaled copy is destroyed to release it, but never when it is the
				// original, which mOriginalTextures still holds.
				if (resizedTexture != null && resizedTexture != originalTexture)
				{
					UnityEngine.Object.Destroy(resizedTexture);
				}
				
				// At a screen height of exactly 1080 the target size equals the original size, so
				// the original is reused instead of being copied.
				if (textureSize.x == originalTexture.width && textureSize.y == originalTexture.height)
				{
					mResizedTextures[textureIndex] = originalTexture;
				}
				else
				{
					mResizedTextures[textureIndex] = Util.createResizedTexture(originalTexture, textureSize.x, textureSize.y);
				}
			}
			
			return mResizedTextures[textureIndex];
		}
		
		/// <summary>
		/// Calculate the new width of the texture of the give texture type
		/// New target size width is scaled by the screen height and the resolution
		/// </summary>
		private Vector2i calculateTextureSize(SkinTexture skinTexture)
		{
			// A texture slot left null makes getTexture throw here with the texture's name.
			Texture2D originalTexture = mOriginalTextures[(int)skinTexture];
			
			if (originalTexture == null)
			{
				throw new Exception("Could not find skin texture: " + skinTexture.ToString());
			}
			
			// Multiplying before dividing keeps precision, and integer division truncates: a
			// 64-pixel-wide texture on a 720-pixel-high screen becomes 64 * 720 / 1080 = 42
			// pixels.
			return new Vector2i((originalTexture.width * Screen.height) / BaseResolutionheight, (originalTexture.height * Screen.height) / BaseResolutionheight);
		}
		
		public FontDefinition getFontDefinition(SkinFont skinFont)
		{
			return mFonts[(int)skinFont];
		}
		
		public Material getMaterial(SkinMaterial skinMaterial)
		{
			return mMaterials[(int)skinMaterial];
		}
		
		public void setSkinFont(SkinFont skinFont, FontDefinition font)
		{
			mFonts[(int)skinFont] = font;
		}
		
		public void setSkinSound(SkinSound skinSound, SfxDefinition2D sfxDefinition)
		{
			mSound[(int)skinSound] = sfxDefinition;
		}
		
		/// <summary>
		/// Returns null for any sound that setSkinSound has not set, because the constructor fills
		/// no sound slots.
		/// </summary>
		public SfxDefinition2D getSound(SkinSound skinSound)
		{
			return mSound[(int)skinSound];
		}
	}
}
