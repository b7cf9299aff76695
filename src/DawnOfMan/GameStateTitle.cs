/*
 * Runs the title screen: init builds the title camera, the scene, the first title sub-state, the
 * lighting and the starting animals, then starts music. fixedUpdate counts down a spawn timer that
 * adds random animal groups and advances every character. Pausing with P in onGui stops spawning,
 * movement and achievement ticks, but rich presence keeps updating. update forwards to the active
 * TitleState and fades the camera background up from black. destroy clears the GUI and removes the
 * camera and the scene; the animals are parented to the scene and go with it.
 */
using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace DawnOfMan {
	public class GameStateTitle : GameState {
		private GameObject mTitleScene;
		private TitleState mTitleState;
		private List<Character> mCharacters = new List<Character>();
		private Camera mCamera;
		private RandomGenerator mRandom;
		/// <summary>
		/// Starts at zero, so the first fixed step with a positive timeStep drops below zero and
		/// spawns a group at once.
		/// </summary>
		private float mSpawnTimeLeft = 0.0f;
		private const float SpawnTime = 7.0f;
		private const float SpawnTimeVariance = 4.0f;
		/// <summary>
		/// Seconds accumulated by update; only drives the background fade.
		/// </summary>
		private float mTime = 0.0f;
		private bool mPaused = false;
		public GameStateTitle() {}
		public static GameObject createTitleCamera() {
			GameObject titleCamera = ResourceUtil.instantiate<GameObject>("Main/Camera/PrefabTitleCamera");
			return titleCamera;
		}
		public override void init() {
			// Camera
			GameObject cameraObject = createTitleCamera();
			// We need to set the Antialiasing setting before initializing the state, since that starts
			// rendering and Antialiasing will add another frame delay
			Antialiasing antialiasing = cameraObject.GetComponent<Antialiasing>();
			antialiasing.enabled = Singleton<Settings>.Instance.getAntiAliasing();
			mCamera = cameraObject.GetComponent<Camera>();
			mCamera.transform.rotation = UnityEngine.Quaternion.Euler(0.0f, 0.0f, 0.0f);
			// Scene
			mTitleScene = GameObject.Instantiate(Resources.Load<GameObject>("Main/Title/PrefabTitleScene"));
			mTitleScene.name = "Title Scene";
			// Create camera view and set views
			setTitleState(new TitleStateMain());
			// mRandom must exist before the animal spawning below, because playAnimation draws
			// from it.
			mRandom = new RandomGenerator();
			// Forest Settings
			updateLightingSettings();
			// Create animals
			InitialModel[] initialModels = TitleSceneSettings.Instance.InitialModels;
			for (int i = 0; i < initialModels.Length; i++) {
				spawnAnimal(initialModels[i].Prefab, initialModels[i].Position);
			}
			Singleton<MusicPlayer>.Instance.play(0, 0, 0);
		}
		public override bool isLoaded() {
			return true;
		}
		public override void destroy() {
			// Clear GUI
			Singleton<GuiManager>.Instance.clear();
			// Destroy camera
			GameObject.Destroy(mCamera.gameObject);
			// Spawned animals are children of the scene, so destroying it also removes them.
			GameObject.Destroy(mTitleScene);
		}
		public override void fixedUpdate(float timeStep, int frameIndex) {
			if (!mPaused) {
				// Spawn
				mSpawnTimeLeft -= timeStep;
				if (mSpawnTimeLeft < 0.0f) {
					// The next interval is SpawnTime plus a value drawn from mRandom.range(-4, 4),
					// so groups arrive roughly 3 to 11 seconds apart.
					mSpawnTimeLeft = SpawnTime + mRandom.range(-SpawnTimeVariance, SpawnTimeVariance);
					spawnAnimalGroup();
				}
				// Move
				for (int i = 0; i < mCharacters.Count; i++) {
					mCharacters[i].advance(timeStep);
				}
				// Achievements
				Singleton<AchievementManager>.Instance.tick();
			}
			// Rich presence
			Singleton<RichPresenceManager>.Instance.update();
		}
		private void spawnAnimalGroup() {
			// Every animal in one group shares this model.
			Model model = TitleSceneSettings.Instance.getRandomModel();
			int modelCount = mRandom.range(1, 4);
			for (int i = 0; i < modelCount; i++) {
				// Spawn x is drawn between -50 and -48 and z between 17.5 and 32.5, at the scene's
				// height; this Model overload adds no offset.
				spawnAnimal(model, new Vector3(mRandom.range(-48.0f, -50.0f), mTitleScene.transform.position.y, mRandom.range(17.5f, 32.5f)));
			}
			// Delete oldest
			while (mCharacters.Count > 40) {
				mCharacters[0].destroy();
				mCharacters.RemoveAt(0);
			}
		}
		/// <summary>
		/// Matches the prefab against the configured models and throws if none uses it. The offset
		/// adds the scene height to y rather than replacing it, and adds 25 to z.
		/// </summary>
		private void spawnAnimal(GameObject prefab, Vector3 position) {
			Model[] models = TitleSceneSettings.Instance.Models;
			for (int i = 0; i < models.Length; i++) {
				if (models[i].Prefab == prefab) {
					spawnAnimal(models[i], position + new Vector3(0.0f, mTitleScene.transform.position.y, 25.0f));
					return;
				}
			}
			throw new System.Exception("Can not find animal to spawn: " + prefab.name);
		}
		private void spawnAnimal(Model model, Vector3 pos) {
			GameObject gameObject = createPrefab(model);
			gameObject.transform.parent = mTitleScene.transform;
			gameObject.transform.position = pos;
			gameObject.transform.forward = Vector3.right;
			playAnimation(gameObject, "moving");
			// Speed varies by up to ±5%, e.g. a speed of 2 gives 1.9 to 2.1; this uses the shared
			// RandomGenerator rather than mRandom.
			float speed = model.Speed + Singleton<RandomGenerator>.Instance.range(-0.05f * model.Speed, 0.05f * model.Speed);
			mCharacters.Add(new Character(gameObject, speed));
		}
		private void updateLightingSettings() {
			TitleSceneSettings settings = TitleSceneSettings.Instance;
			RenderSettings.ambientLight = Constants.ColorBlack;
			RenderSettings.fog = false;
			RenderSettings.fogColor = settings.FogColor;
			RenderSettings.fogMode = settings.FogMode;
			RenderSettings.fogDensity = settings.FogDensity;
		}
		/// <summary>
		/// Adds an Animation to the root if no child has one, then loops only the first state it
		/// finds, with a random start time (0–1) and speed (0.9–1.1), so animals in a group do not
		/// animate in lockstep.
		/// </summary>
		private void playAnimation(GameObject gameObject, string name) {
			Animation animation = gameObject.GetComponentInChildren<Animation>();
			if (animation == null) {
				animation = gameObject.AddComponent<Animation>();
			}
			if (animation != null) {
				foreach (AnimationState animationState in animation) {
					animationState.wrapMode = WrapMode.Loop;
					animationState.time = mRandom.range(0.0f, 1.0f);
					animationState.speed = mRandom.range(0.9f, 1.1f);
					animation.Play(animationState.name);
					break;
				}
			}
		}
		/// <summary>
		/// Every skinned and plain mesh renderer gets the one title-character material through
		/// sharedMaterial, so all animals share it; a missing clip only raises a visual warning.
		/// </summary>
		private GameObject createPrefab(Model model) {
			// Instantiate model prefab
			GameObject gameObject = GameObject.Instantiate(model.Prefab);
			// Add animations
			Animation animation = gameObject.AddComponent<Animation>();
			if (model.Clip != null) {
				animation.AddClip(model.Clip, model.Clip.name);
			}
			else {
				ErrorManager.visualWarning("Model " + model.Prefab.name + ", is missing animation in title screen", 120);
			}
			// Set material
			Material material = GlobalResources.getMaterial(GlobalMaterial.TitleCharacters);
			SkinnedMeshRenderer[] skinnedMeshRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshRenderers) {
				skinnedMeshRenderer.sharedMaterial = material;
			}
			// Set material
			MeshRenderer[] meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer meshRenderer in meshRenderers) {
				meshRenderer.sharedMaterial = material;
			}
			return gameObject;
		}
		public override void update(float timeStep) {
			// Advance active view
			mTitleState.update(timeStep);
			// Change background color
			mTime += timeStep;
			// The fade reaches full after one second: at mTime 0.5 the grey is 0.05, and from 1.0
			// on it stays at 0.1.
			float backgroundColor = Mathf.Clamp01(mTime) * 0.1f;
			mCamera.backgroundColor = new Color(backgroundColor, backgroundColor, backgroundColor);
		}
		public override void onGui() {
			// GUI
			mTitleState.onGui();
			// Key input
			if (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.P) {
				setPaused(!mPaused);
			}
		}
		/// <summary>
		/// The flag gates fixedUpdate, and each character is told as well.
		/// </summary>
		private void setPaused(bool paused) {
			mPaused = paused;
			for (int i = 0; i < mCharacters.Count; i++) {
				mCharacters[i].setPaused(paused);
			}
		}

		/// <summary>
		/// The old state is destroyed before the swap, and the back-reference is set before init so
		/// that init can reach this game state.
		/// </summary>
		public void setTitleState(TitleState titleState) {
			// Deactivate old state
			if (mTitleState != null) {
				mTitleState.destroy();
			}
			// Replace
			mTitleState = titleState;
			mTitleState.setGameStateTitle(this);
			mTitleState.init();
		}
	}
}
