/*
 * Constructing the Platform singleton sets up the Steam game API with Profile, Settings and Saves
 * file types.
 */
using UnityEngine;

using MeldeMex;

namespace DawnOfMan
{
	public class Platform : Singleton<Platform>
	{
		public Platform()
		{
			initGameApi();
		}

		private void initGameApi()
		{
			string[] fileTypes = new[] { "Profile", "Settings", "Saves" };
			var parameters = new GameApiSteam.ParamsSteam( fileTypes );
			var gameApi = new GameApiSteam( parameters );
		}
	}
}
