/*
 * Static error and warning display. setError logs the exception and keeps it, and visualWarning
 * logs a message and queues it with a lifetime in seconds. update counts those lifetimes down and
 * drops expired warnings. render lists the live warnings at the top left and, once an error is
 * stored, covers the screen in black with the error, its stack trace and the version passed to
 * init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Shows warnings for a while on screen, and a reported error over everything; once an error
	/// is set the game stops updating.
	/// </summary>
	public static class ErrorManager
	{
		private const float DefaultWarningTime = 10.0f;

		private static string mVersion = "";
		private static Exception mError;
		/// <summary>
		/// Runs parallel to mWarningTimes: every add and every removal touches both lists at the
		/// same index.
		/// </summary>
		private static List<string> mWarnings = new List<string>();
		private static List<float> mWarningTimes = new List<float>();
		private static GUIStyle mStyle;

		public static void init(string version)
		{
			mVersion = version;
		}

		public static void setError(Exception error)
		{
			Debug.LogError(error.Message + "\n" + error.StackTrace);
			mError = error;
		}

		public static bool hasErrorOcurred()
		{
			return mError != null;
		}

		public static void visualWarning(string message, float time = DefaultWarningTime)
		{
			Debug.LogWarning(message);
			mWarnings.Add(message);
			mWarningTimes.Add(time);
		}

		public static void update(float timeStep)
		{
			// Walks backwards so RemoveAt does not shift entries that have not been visited yet.
			for (int i = mWarnings.Count - 1; i >= 0; i--)
			{
				mWarningTimes[i] -= timeStep;
				// A warning added with zero or negative time still shows until the next update.
				if (mWarningTimes[i] <= 0.0f)
				{
					mWarnings.RemoveAt(i);
					mWarningTimes.RemoveAt(i);
				}
			}
		}

		public static void render()
		{
			// The style is built on the first render and reused on later frames.
			if (mStyle == null)
			{
				mStyle = new GUIStyle();
				mStyle.fontSize = 14;
				mStyle.wordWrap = true;
				mStyle.normal.textColor = Constants.ColorYellow;
			}

			float y = 0.0f;
			for (int i = 0; i < mWarnings.Count; i++)
			{
				// Rows are 20 px apart from y = 10, so the third warning is drawn at y = 50.
				GUI.Label(new Rect(10.0f, 10.0f + y, Screen.width - 20.0f, 20.0f), mWarnings[i], mStyle);
				y += 20.0f;
			}

			if (mError != null)
			{
				Rect screen = new Rect(0.0f, 0.0f, Screen.width, Screen.height);
				GUI.DrawTexture(screen, Constants.getBlackTexture());
				// The style is shared, so the error text switches it to white and then back to
				// yellow for the next frame's warnings.
				mStyle.normal.textColor = Constants.ColorWhite;
				GUI.Label(new Rect(20.0f, 20.0f, Screen.width - 40.0f, Screen.height - 40.0f),
				          "Error (version " + mVersion + "): " + mError.Message + "\n\n" + mError.StackTrace, mStyle);
				mStyle.normal.textColor = Constants.ColorYellow;
			}
		}
	}
}
