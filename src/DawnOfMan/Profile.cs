/*
 * Keeps player-wide progress in profile.sav through the GameApi file helper. This covers completed
 * scenarios with their mode, milestones per scenario and mode, the next hint index and a saved
 * camera pose. load resets the state and fills it through the onLoaded callback; a failed read
 * keeps the fresh defaults. Until onLoaded runs, the scenario, milestone and hint methods and save
 * throw through checkReady.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using MeldeMex;

namespace DawnOfMan
{
	public class Profile : Singleton<Profile>
	{
		private class MilestoneData
		{
			public string Id;
			public GameModeType GameModeType;

			public MilestoneData()
			{
			}

			public MilestoneData( string id, GameModeType gameModeType )
			{
				Id = id;
				GameModeType = gameModeType;
			}
		}

		private class ScenarioData
		{
			public string ScenarioId;
			/// <summary>
			/// Count matches no real mode, so a scenario entry created by a milestone alone reads
			/// as not completed.
			/// </summary>
			public GameModeType CompletedMode = GameModeType.Count;
			public List<MilestoneData> Milestones;

			public ScenarioData()
			{
			}

			public ScenarioData( string scenarioId )
			{
				ScenarioId = scenarioId;
				Milestones = new List<MilestoneData>();
			}
		}

		private class SaveState
		{
			public Vector3 SavedCameraPosition;
			public Quaternion SavedCameraRotation;

			public List<ScenarioData> Scenarios = new List<ScenarioData>();
			public int NextHint = 0;
		}

		private const string Filename = "profile.sav";

		private bool mReady;
		private SaveState mState;

		public Profile()
		{
		}

		public void save()
		{
			checkReady();

			var serializer = new Serializer();
			serializer.serialize( mState, new SerializerState() );
			serializer.close();

			var data = serializer.getData();
			GameApi.Instance.getFileHelper().save( "Profile", Filename, data, null );
		}

		public void load()
		{
			mReady = false;
			mState = new SaveState();

			GameApi.Instance.getFileHelper().load( "Profile", Filename, onLoaded );
		}

		private void onLoaded( FileOpResult result, byte[] data )
		{
			if( result == FileOpResult.Ok )
			{
				Deserializer.deserializeData( data, Filename, mState );
			}

			mReady = true;
		}

		public bool isReady()
		{
			return( mReady );
		}

		private void checkReady()
		{
			if( !mReady )
				throw new Exception( "Profile is not ready yet" );
		}


		public void completeScenario( string scenarioId, GameModeType gameModeType )
		{
			checkReady();

			var scenarioData = getScenarioData( scenarioId );
			if( scenarioData == null )
			{
				scenarioData = new ScenarioData( scenarioId );
				mState.Scenarios.Add( scenarioData );
			}

			// Once Hardcore is recorded it is never downgraded; any other completion overwrites
			// the mode.
			if( scenarioData.CompletedMode != GameModeType.Hardcore )
				scenarioData.CompletedMode = gameModeType;
		}

		public void unlockMilestone( string scenarioId, string milestoneId, GameModeType gameModeType )
		{
			checkReady();

			var scenarioData = getScenarioData( scenarioId );
			if( scenarioData == null )
			{
				scenarioData = new ScenarioData( scenarioId );
				mState.Scenarios.Add( scenarioData );
			}

			// A milestone already held at an equal or higher mode counts as unlocked. Unlocking in
			// Normal after Hardcore therefore keeps Hardcore.
			if( !isMilestoneUnlocked( scenarioId, milestoneId, gameModeType ) )
			{
				// An entry from a lower mode is raised to the new mode rather than duplicated.
				var existing = scenarioData.Milestones.Find( m => m.Id == milestoneId );
				if( existing != null )
					existing.GameModeType = gameModeType;
				else
					scenarioData.Milestones.Add( new MilestoneData( milestoneId, gameModeType ) );
			}
		}

		public bool isMilestoneUnlocked( string scenarioId, string milestoneId, GameModeType gameModeType )
		{
			checkReady();

			var scenarioData = getScenarioData( scenarioId );
			if( scenarioData != null )
			{
				for( int x = 0; x < scenarioData.Milestones.Count; ++x )
				{
					var milestone = scenarioData.Milestones[x];

					// Compares modes by the enum's numeric order.
					if( milestone.Id == milestoneId && milestone.GameModeType >= gameModeType )
					{
						gameModeType = milestone.GameModeType;
						return( true );
					}
				}
			}

			return( false );
		}

		private ScenarioData getScenarioData( string scenarioId )
		{
			checkReady();

			for( int x = 0; x < mState.Scenarios.Count; ++x )
			{
				var sd = mState.Scenarios[x];

				if( sd.ScenarioId == scenarioId )
					return( sd );
			}

			return( null );
		}

		/// <summary>
		/// Counts, across all scenarios, the milestones held at or above gameMode.
		/// </summary>
		public int getTotalMilestones( GameModeType gameMode = GameModeType.Normal )
		{
			checkReady();

			int count = 0;
			for( int x = 0; x < mState.Scenarios.Count; ++x )
			{
				var scenario = mState.Scenarios[x];
				for( int y = 0; y < scenario.Milestones.Count; ++y )
				{
					if( scenario.Milestones[y].GameModeType >= gameMode )
						++count;
				}
			}

			return( count );
		}

		public bool isCompleted( string id, GameModeType gameModeType = GameModeType.Normal )
		{
			checkReady();

			var scenarioData = getScenarioData( id );
			if( scenarioData != null )
			{
				// Exact mode match, plus a Hardcore completion also satisfying a Normal request.
				if( scenarioData.CompletedMode == gameModeType )
					return( true );

				// If completed in hardcore mode and normal mode is requested
				if( scenarioData.CompletedMode == GameModeType.Hardcore && gameModeType == GameModeType.Normal )
					return( true );
			}

			return( false );
		}

		/// <summary>
		/// Counts milestones in every mode.
		/// </summary>
		public int getMilestoneCount( string id )
		{
			checkReady();
			var scenarioData = getScenarioData( id );
			if( scenarioData != null )
				return( scenarioData.Milestones.Count );

			return( 0 );
		}

		public void incrementNextHint( int max )
		{
			checkReady();
			// Wraps to 0 at max, so 4 with max 5 becomes 0. A max of 0 makes the modulo throw.
			mState.NextHint = ( mState.NextHint + 1 ) % max;
		}

		public int getNextHint()
		{
			checkReady();
			return( mState.NextHint );
		}

		/// <summary>
		/// Not guarded by checkReady. load replaces mState, so a pose set before load is discarded.
		/// </summary>
		public void setSavedCameraTransform( Vector3 position, Quaternion rotation )
		{
			mState.SavedCameraPosition = position;
			mState.SavedCameraRotation = rotation;
		}

		public Vector3 getSavedCameraPosition()
		{
			return( mState.SavedCameraPosition );
		}

		public Quaternion getSavedCameraRotation()
		{
			return( mState.SavedCameraRotation );
		}

		/// <summary>
		/// True when the "tutorial" scenario was completed in Normal or Hardcore.
		/// </summary>
		public bool isTutorialCompleted()
		{
			return( isCompleted( "tutorial", GameModeType.Normal ) );
		}
	}
}
